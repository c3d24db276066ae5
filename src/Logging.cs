using BepInEx.Logging;

namespace Bravetix;

/// <summary>
/// Log lines of a Bravetix mod, written through that mod's plug-in log. Info and Debug lines are
/// written only while the logging switch in ModLib's config is on.
/// </summary>
public class Logging<T> where T : BravetixMod<T> {
  /// <summary>
  /// Lines written before the plug-in exists go to a log source of the same name.
  /// </summary>
  private static readonly ManualLogSource EarlyLog = new(typeof(T).Name);

  private static ManualLogSource Log => BravetixMod<T>.Instance?.Log ?? EarlyLog;

  public static bool IsEnabled => ModLib.Configs.EnableLogging?.Value == true;

  public static void Info(string text, int indent = 0) {
    if (IsEnabled) Log.LogInfo(new string(' ', indent * 2) + text);
  }

  public static void Debug(string text) {
    if (IsEnabled) Log.LogDebug(text);
  }

  public static void Message(string text) => Log.LogMessage(text);

  public static void Warning(string text) => Log.LogWarning(text);

  public static void Error(string text) => Log.LogError(text);
}
