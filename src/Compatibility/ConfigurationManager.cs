using BepInEx.Bootstrap;

namespace Bravetix.Compatibility;

/// <summary>
/// The config manager plug-in (F1 window), when it is loaded.
/// </summary>
internal static class ConfigurationManager {
  private const string GUID = "com.bepis.bepinex.configurationmanager";

  internal static bool IsDisplayingWindow() =>
    Chainloader.PluginInfos.TryGetValue(GUID, out var info) && info.Instance &&
    info.Instance.GetType().GetProperty("DisplayingWindow")?.GetValue(info.Instance) is true;
}

/// <summary>
/// Tag of a config entry that the config manager and Jotunn read.
/// </summary>
internal sealed class ConfigurationManagerAttributes {
  public bool? IsAdminOnly;
}
