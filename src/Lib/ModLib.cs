/*
 * Extension helpers for players, Jotunn's PrefabManager, strings and ward checks. Player numbers
 * pass through the player's unique key-value store as strings; floats are written and parsed in
 * the invariant culture so they read back correctly. Ward overloads on objects, components and
 * containers all reduce to PrivateArea.CheckAccess at a position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace Bravetix.Lib;

public static class PlayerExt {

  /// <summary>
  /// Only the key's presence matters and its stored value is ignored; a null or destroyed player
  /// gives false.
  /// </summary>
  public static bool HaveUniqueKeyValueAny(this Player player, string key) {
    return player && player.TryGetUniqueKeyValue(key, out _);
  }

  public static void AddUniqueKeyValue(this Player player, string key, int value) {
    player.AddUniqueKeyValue(key, value.ToString());
  }

  /// <summary>
  /// Formats with the invariant culture, as TryGetUniqueKeyFloat reads.
  /// </summary>
  public static void AddUniqueKeyValue(this Player player, string key, float value, string format = "F") {
    // The default "F" format keeps two decimals in the invariant culture, so 1.239f is stored as
    // "1.24".
    player.AddUniqueKeyValue(key, value.ToString(format, CultureInfo.InvariantCulture));
  }

  public static bool TryGetUniqueKeyInt(this Player player, string key, out int value) {
    value = default;
    return
      player && player.TryGetUniqueKeyValue(key, out var text) &&
      int.TryParse(text, out value);
  }

  public static bool TryGetUniqueKeyFloat(this Player player, string key, out float value) {
    value = default;
    return
      player && player.TryGetUniqueKeyValue(key, out var text) &&
      float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
  }

  public static void RefreshInventorySize(this Player player) {
    if (player && player.TryGetUniqueKeyInt("invrows", out var value)) {
      player.SetInventorySize(value);
    }
  }

  public static HashSet<Heightmap.Biome> KnownBiomes(this Player player) {
    HashSet<Heightmap.Biome> result = new();

    if (player.m_knownBiome == null) {
      return result;
    }

    // Names that no biome translates to are skipped, and each call returns a fresh set.
    foreach (var name in player.m_knownBiome) {
      if (BiomeExt.TryGetBiomeFromTranslationName(name, out var biome)) {
        result.Add(biome);
      }
    }

    return result;
  }

  public static bool IsBiomeKnown(this Player player, Heightmap.Biome biome) {
    // None is never known and All is always known; only the other values reach the sector check.
    return biome switch {
      Heightmap.Biome.None => false,
      Heightmap.Biome.All => true,
      _ => player.IsBiomeKnown(new BiomeSector(null, biome)),
    };
  }

  public static bool IsReady(this Player player) {
    return player && !player.IsDead() && !player.IsTeleporting();
  }

  public static bool Is(this Player player, Character other) {
    // Because readiness is checked first, a dead or teleporting player never `Is` anyone, and
    // IsNot is then true even for that player's own character.
    return player.IsReady() && player == other;
  }

  public static bool IsGodMode(this Player player) {
    return player && player.InGodMode();
  }

  public static bool IsNot(this Player player, Character other) {
    return player.Is(other) == false;
  }

  public static void SelectRepairTool(this Player player) {
    player.SetSelectedPiece(Vector2Int.zero);
  }

  public static void RemoveGuardianPower(this Player player) {
    player.m_guardianPower = string.Empty;
    player.m_guardianPowerHash = 0;
    player.m_guardianSE = null;
  }

  public static bool IsShipCaptain(this Player player) {
    return player.GetControlledShip();
  }

  public static T GetControlled<T>(this Player player) where T : MonoBehaviour {
    var controller = player.GetDoodadController();
    if (controller == null || !controller.IsValid()) {
      return default;
    }

    // Returns the controller itself when it is a T, otherwise its controlled component as T, and
    // null when neither matches.
    return controller as T ?? controller.GetControlledComponent() as T;
  }

  /// <summary>
  /// The search order is equipped left, equipped right, hidden left, hidden right, then the
  /// inventory in grid order; the first torch found wins.
  /// </summary>
  public static ItemDrop.ItemData GetTorch(this Player player) {
    if (player.LeftItem.IsTorch()) {
      return player.LeftItem;
    }

    if (player.RightItem.IsTorch()) {
      return player.RightItem;
    }

    if (player.m_hiddenLeftItem.IsTorch()) {
      return player.m_hiddenLeftItem;
    }

    if (player.m_hiddenRightItem.IsTorch()) {
      return player.m_hiddenRightItem;
    }

    foreach (var item in player.GetInventory().GetAllItemsInGridOrder()) {
      if (item.IsTorch()) {
        return item;
      }
    }

    return null;
  }
}

public static class PrefabManagerExt {
  public static CraftingStation GetCraftingStation(this PrefabManager prefabManager, string stationName) {
    var internalName = CraftingStations.GetInternalName(stationName);
    var prefab = prefabManager.GetPrefab(internalName);
    // Null when the internal name has no prefab, and also when the prefab carries no
    // CraftingStation.
    return !prefab ? null : prefab.GetComponent<CraftingStation>();
  }
}

public static class StringExt {
  public static string ToHumanString(this int num) {
    // Thresholds are checked from the top down: 9999 stays "9999", 12345 becomes "12K", and 999999
    // rounds to 1000 thousands and prints "1000K"; from one billion up it prints the infinity
    // sign.
    return num switch {
      >= 1000000000 => "∞", // Use the infinite symbol for large numbers
      >= 1000000 => $"{Mathf.Round(num / 1000000f):0}M", // Millions
      >= 10000 => $"{Mathf.Round(num / 1000f):0}K", // Thousands, from 10K
      _ => num.ToString(),
    };
  }

  public static string Truncate(this string s, int length) {
    return s?.Length > length ? s[..length] : s ?? string.Empty;
  }

  public static string Localize(this string s, params string[] words) {
    return Localization.instance.Localize(s ?? string.Empty, words);
  }

  public static string Localize(this string s) {
    return Localization.instance.Localize(s ?? string.Empty);
  }

  public static string ToProperCase(this string str, bool forceLower = true) {
    // Only the first character is uppercased; with forceLower the rest is lowered, so "hELLO"
    // becomes "Hello".
    if (str == null || str.IsNullOrWhiteSpace()) {
      return "";
    }

    var start = str[..1].ToUpper();
    var end = str[1..];

    return start + (forceLower ? end.ToLower() : end);
  }

  public static string RegexPattern(this string pattern, bool localize = true) {
    return pattern.RegexPattern(_ => _, localize);
  }

  public static string RegexPattern(this string pattern, Func<string, string> func, bool localize = true) {
    // The transform runs on the localized or raw text before escaping, so its output is matched
    // literally: "a.b" becomes "a\.b".
    return Regex.Escape(func(localize ? pattern.Localize() : (pattern ?? string.Empty)));
  }

  public static string GlyphFix(this string s, bool onlyIfGamepad = true) {
    if (!ZInput.IsGamepadActive() && onlyIfGamepad) {
      return s;
    }

    // Removes the yellow bold bracket wrapper around sprite tags, leaving only the bare sprite
    // tag.
    return s
      .Replace("[<color=yellow><b><sprite=", "<sprite=")
      .Replace("\"></b></color>]", "\">");
  }

  public static string Repeat(this string s, int n) {
    // Inserts n copies at once into a builder already sized for them; n of 0 gives an empty
    // string.
    return new StringBuilder(s.Length * n).Insert(0, s, n).ToString();
  }
}

public static class WardAccessExt {

  public static bool CanAccessWard(this GameObject self, bool flash) {
    return self.transform.position.CanAccessWard(flash);
  }

  public static bool CanAccessWard(this MonoBehaviour self, bool flash) {
    return self.transform.position.CanAccessWard(flash);
  }

  public static bool CanAccessWard(this Container self, bool flash) {
    // Containers that do not check guard stones skip the ward test.
    return !self.m_checkGuardStone || self.transform.position.CanAccessWard(flash);
  }

  public static bool CanAccessWard(this Vector3 self, bool flash) {
    return PrivateArea.CheckAccess(self, 0, flash);
  }
}
