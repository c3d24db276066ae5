// Stand-in for Jotunn (a modding library that is not served): a small working replacement with only
// the members the project calls, answering from the game's own prefabs, objects and admin list.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jotunn.Managers {
  public class PrefabManager {
    public static PrefabManager Instance { get; } = new();

    /// <summary>The game's registered prefabs by name: the scene's first, then the item table's.</summary>
    public GameObject GetPrefab(string name) {
      var hash = name.GetStableHashCode();
      var prefab = ZNetScene.instance ? ZNetScene.instance.GetPrefab(hash) : null;
      return prefab ? prefab : ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(hash) : null;
    }

    public static class Cache {
      /// <summary>A loaded object of type T with that name.</summary>
      public static T GetPrefab<T>(string name) where T : Object =>
        Object.FindObjectsOfType<T>().FirstOrDefault(obj => obj.name == name);
    }
  }

  public class SynchronizationManager {
    public static SynchronizationManager Instance { get; } = new();

    /// <summary>The server counts as admin; a client when the game's admin list holds the local user.</summary>
    public bool PlayerIsAdmin =>
      ZNet.instance && (ZNet.instance.IsServer() || ZNet.instance.ListContainsId(ZNet.instance.m_adminList, ZNet.instance.m_localUserId));
  }
}

namespace Jotunn.Configs {
  public class RequirementConfig {
    public string Item { get; set; }
    public int Amount { get; set; }
    public int AmountPerLevel { get; set; }
    public bool Recover { get; set; }

    public RequirementConfig(string item = "", int amount = 1, int amountPerLevel = 0, bool recover = false) {
      Item = item;
      Amount = amount;
      AmountPerLevel = amountPerLevel;
      Recover = recover;
    }
  }

  public static class CraftingStations {
    private static readonly Dictionary<string, string> InternalNames = new() {
      ["Workbench"] = "piece_workbench",
      ["Forge"] = "forge",
      ["Stonecutter"] = "piece_stonecutter",
      ["Cauldron"] = "piece_cauldron",
    };

    public static string GetInternalName(string name) =>
      name != null && InternalNames.TryGetValue(name, out var internalName) ? internalName : name;
  }
}
