// Stand-in for BepInEx (the plug-in loader, a host): the plug-in base class, its metadata and paths,
// and the console log source.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
  [AttributeUsage(AttributeTargets.Class)]
  public class BepInPlugin : Attribute {
    public string GUID { get; }
    public string Name { get; }
    public Version Version { get; }

    public BepInPlugin(string GUID, string Name, string Version) {
      this.GUID = GUID;
      this.Name = Name;
      this.Version = System.Version.Parse(Version);
    }
  }

  public class PluginInfo {
    public BepInPlugin Metadata { get; internal set; }
    public BaseUnityPlugin Instance { get; internal set; }
  }

  public static class Paths {
    public static string GameRootPath => AppContext.BaseDirectory;
    public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
  }

  public abstract class BaseUnityPlugin : MonoBehaviour {
    public PluginInfo Info { get; }
    protected ManualLogSource Logger { get; }
    public ConfigFile Config { get; }

    protected BaseUnityPlugin() {
      var metadata = GetType().GetCustomAttribute<BepInPlugin>();
      Info = Chainloader.PluginInfos.TryGetValue(metadata.GUID, out var info) ? info : new PluginInfo { Metadata = metadata };
      Info.Instance = this;
      Logger = new ManualLogSource(metadata.Name);
      Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false);
    }
  }

  public static class Utility {
    public static bool IsNullOrWhiteSpace(this string self) => string.IsNullOrWhiteSpace(self);
  }
}

namespace BepInEx.Logging {
  public class ManualLogSource {
    public string SourceName { get; }

    public ManualLogSource(string sourceName) => SourceName = sourceName;

    public void LogDebug(object data) => Write("Debug", data);
    public void LogInfo(object data) => Write("Info", data);
    public void LogMessage(object data) => Write("Message", data);
    public void LogWarning(object data) => Write("Warning", data);
    public void LogError(object data) => Write("Error", data);

    private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
  }
}
