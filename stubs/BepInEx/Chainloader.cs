// Stand-in for the BepInEx chainloader (a host): puts every [BepInPlugin] type of an assembly on one
// manager object, and on shutdown sends OnApplicationQuit and destroys the plug-ins.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap {
  public static class Chainloader {
    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
    public static GameObject ManagerObject { get; private set; }

    public static void Load(Assembly assembly) {
      HarmonyX.Install();
      ManagerObject ??= new GameObject("BepInEx_Manager");
      foreach (var type in assembly.GetTypes().Where(type => type.GetCustomAttribute<BepInPlugin>() != null)) {
        var metadata = type.GetCustomAttribute<BepInPlugin>();
        PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata };
        ManagerObject.AddComponent(type);
      }
    }

    public static void Shutdown() {
      ManagerObject.SendMessage("OnApplicationQuit", null, SendMessageOptions.DontRequireReceiver);
      foreach (var plugin in ManagerObject.GetComponents<BaseUnityPlugin>()) {
        Object.Destroy(plugin);
        PluginInfos.Remove(plugin.Info.Metadata.GUID);
      }
    }
  }
}
