/*
 * Tests the config definition helpers, StringList parsing and conversion, prefab lookup with and
 * without its cache, hot-load tracking and messages between mods. The prefab tests build a
 * ZNetScene on an inactive GameObject, add the prefabs and then activate it. Leave puts the saved
 * ZNetScene.instance back and destroys the test scene. Test items enter ObjectDB's item list
 * through Item and leave it through Remove in finally blocks. Config values changed by a test are
 * saved first and restored at its end.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Bravetix;
using Bravetix.Compatibility;
using Bravetix.Interop;
using Bravetix.Lib;
using Bravetix.Lib.Config;
using UnityEngine;
using Xunit;
using LibConfig = Bravetix.Lib.Config.Config;
using Object = UnityEngine.Object;

namespace ModLib.Tests;

public class LibraryTests : GameTest {
  [Fact]
  public void J33_ConfigHelpersDefineClampAndStringListsRoundTrip() {
    var plain = LibConfig.Define(false, "Library", "Plain", 1);
    // The first argument marks an entry admin-only: its description gets an "[Admin] " prefix and
    // an IsAdminOnly tag.
    var admin = LibConfig.Define(true, "Library", "Admin", "x", "desc");
    // Out-of-range defaults are corrected on read: 50 under AcceptRange(0, 10) reads as 10, and
    // "z" under AcceptList("a", "b") reads as "a".
    var range = LibConfig.Define(false, "Library", "Range", 50, LibConfig.AcceptRange(0, 10), "");
    var list = LibConfig.Define(false, "Library", "List", "z", LibConfig.AcceptList("a", "b"), "");
    // Every entry lands in the config file of the last BravetixMod component on the BepInEx
    // manager object.
    var file = Chainloader.ManagerObject.GetComponents<BravetixMod>().Last().Config;
    Assert.All(new ConfigEntryBase[] { plain, admin, range, list }, e => Assert.Same(file, e.ConfigFile));
    Assert.Equal("[Admin] desc", admin.Description.Description);
    Assert.True(admin.Description.Tags.OfType<ConfigurationManagerAttributes>().Single().IsAdminOnly);
    Assert.Equal((10, "a"), (range.Value, list.Value));
    // -3 is clamped to 0, and the file on disk already shows the clamped value.
    range.Value = -3;
    Assert.Contains("Range = 0", File.ReadAllText(file.ConfigFilePath));

    // A random temp folder keeps the file unique; one ConfigFile writes and a second reads, so the
    // list goes through its saved text and back.
    var (path, saved) = (Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "list.cfg"), "LibWood:2:1, LibStone:3:0:false");
    new ConfigFile(path, false).Bind("S", "K", StringList.Empty).Value = StringList.Parse(saved);
    var read = new ConfigFile(path, false).Bind("S", "K", StringList.Empty).Value;
    Directory.Delete(Path.GetDirectoryName(path), true);
    // Parsing counts accesses per string in AccessCount; this entry is dropped so the counts below
    // start from their own string.
    StringList.AccessCount.Remove(saved);
    Assert.Equal(["LibWood:2:1", "LibStone:3:0:false"], read);
    // ToDictionary keys on the text before the first colon and keeps the next field, so
    // "LibWood:2:1" gives LibWood → "2".
    Assert.Equal(new() { ["LibWood"] = "2", ["LibStone"] = "3" }, read.ToDictionary());
    // Entries are read as name:amount:perLevel:recover, and recover is true when left out, as in
    // "LibWood:2:1".
    Assert.Equal([("LibWood", 2, 1, true), ("LibStone", 3, 0, false)],
      read.ToRequirementConfigs().Select(c => (c.Item, c.Amount, c.AmountPerLevel, c.Recover)));
    // ToRequirements finds items through ObjectDB, so the two are registered just for this check.
    var items = new[] { Item("LibWood"), Item("LibStone") };
    try {
      Assert.Equal([(items[0].GetComponent<ItemDrop>(), 2, 1, true), (items[1].GetComponent<ItemDrop>(), 3, 0, false)],
        read.ToRequirements().Select(r => (r.m_resItem, r.m_amount, r.m_amountPerLevel, r.m_recover)));
    } finally {
      Array.ForEach(items, Remove);
    }

    Assert.True(read.Contains("LibWood:2:1"));
    // Contains answers from a cache built on the first call: the added "x" is missed until unique:
    // false bypasses the cache or ClearCache drops it.
    read.Add("x");
    Assert.False(read.Contains("x"));
    Assert.True(read.Contains("x", unique: false));
    read.ClearCache();
    Assert.True(read.Contains("x"));

    var limit = Bravetix.ModLib.Configs.ConfigThrashWarningLimit;
    // Console output is captured because the thrash warning is written there.
    var (old, stdout, log, text) = (limit.Value, Console.Out, new StringWriter(), "LibThrash:" + Guid.NewGuid());
    Console.SetOut(log);
    try {
      limit.Value = 2;
      // Trace: with the limit at 2, three conversions count 1, 2 and 3, and only the third warns
      // ("access count 3 > 2"); the fourth, with the limit at 0, neither counts nor warns, so the
      // count stays 3.
      for (var i = 0; i < 3; i++) TomlTypeConverter.ConvertToValue(text, typeof(StringList));
      limit.Value = 0;
      TomlTypeConverter.ConvertToValue(text, typeof(StringList));
    } finally {
      Console.SetOut(stdout);
      limit.Value = old;
    }
    Assert.Equal(3, StringList.AccessCount[text]);
    StringList.AccessCount.Remove(text);
    Assert.Single(log.ToString().Split('\n'), line => line.Contains("access count 3 > 2"));
    Assert.DoesNotContain("access count 1", log.ToString());
    Assert.DoesNotContain("access count 2", log.ToString());
  }

  [Fact]
  public void StringList_ParsesNullBlanksAndRejectsBadRequirements() {
    Assert.Empty(StringList.Parse(null));
    // Parsing trims each entry and drops blank ones; a null string gives an empty list.
    Assert.Equal(["a", "b"], StringList.Parse(" a ,, , b,"));
    // An entry needs a numeric amount and, if one is given, a readable recover flag, or it yields
    // no config.
    Assert.Empty(StringList.Parse("LibWood").ToRequirementConfigs());
    Assert.Empty(StringList.Parse("LibWood:two").ToRequirementConfigs());
    Assert.Empty(StringList.Parse("LibWood:2:1:maybe").ToRequirementConfigs());
    // A repeated key or an entry with no value leaves the whole dictionary empty, not just the bad
    // entry.
    Assert.Empty(StringList.Parse("a:1, a:2").ToDictionary());
    Assert.Empty(StringList.Parse("a").ToDictionary());
    // Names not found among the prefabs give no requirement.
    Assert.Empty(StringList.Parse("LibMissing:1").ToRequirements());
  }

  [Fact]
  public void J34_PrefabLookupByNameHashAndComponent() {
    var prefab = new GameObject("LibPiece", typeof(Piece));
    var item = Item("LibItem");
    var (old, scene) = (ZNetScene.instance, WakeScene(prefab));
    var cache = Bravetix.ModLib.Configs.EnablePrefabLookupCache;
    var enabled = cache.Value;
    try {
      // Each lookup is checked with the cache on and off; the bool argument passes the same choice
      // to the generic lookups.
      foreach (var on in new[] { true, false }) {
        cache.Value = on;
        // A "(Clone)" suffix is ignored, so a spawned copy's name finds its prefab.
        Assert.Same(prefab, GlobalStatic.GetPrefab("LibPiece(Clone)"));
        Assert.Same(prefab.GetComponent<Piece>(), GlobalStatic.GetPrefab<Piece>("LibPiece", on));
        Assert.Same(prefab, GlobalStatic.GetPrefab("LibPiece".GetStableHashCode()));
        Assert.Same(prefab.GetComponent<Piece>(), GlobalStatic.GetPrefab<Piece>("LibPiece".GetStableHashCode(), on));
        Assert.True(GlobalStatic.TryGetPrefab("LibItem".GetStableHashCode(), out ItemDrop drop, on));
        Assert.Same(item.GetComponent<ItemDrop>(), drop);
        Assert.False(GlobalStatic.TryGetPrefab("LibNothing", out _));
        // A prefab without the requested component returns null rather than the GameObject.
        Assert.Null(GlobalStatic.GetPrefab<ItemDrop>("LibPiece"));
      }
    } finally {
      cache.Value = enabled;
      Leave(old, scene);
      Remove(item);
      Object.Destroy(prefab);
    }
  }

  [Fact]
  public void GlobalStatic_CacheKeepsPrefabsUntilReset() {
    var item = Item("LibCached");
    var (drop, hash) = (item.GetComponent<ItemDrop>(), "LibCached".GetStableHashCode());
    var cache = Bravetix.ModLib.Configs.EnablePrefabLookupCache;
    var enabled = cache.Value;
    try {
      cache.Value = true;
      // Reset empties the cache so the hash lookup below fills it from the live ObjectDB entry.
      GlobalStatic.ResetPrefabLookupCache();
      Assert.Same(drop, GlobalStatic.GetPrefab<ItemDrop>(hash));
      // Once the item is out of ObjectDB and renamed, only the cache can still find it under its
      // old name or hash.
      ObjectDB.instance.m_items.Remove(item);
      item.name = "LibGone";
      Assert.Same(drop, GlobalStatic.GetPrefab<ItemDrop>("LibCached"));
      Assert.Same(drop, GlobalStatic.GetPrefab<ItemDrop>(hash));
      // The cached hit belongs to the ItemDrop lookup; asking for a GameObject with the same hash
      // misses and finds nothing live.
      Assert.Null(GlobalStatic.GetPrefab<GameObject>(hash));
      // Passing false skips the cache, so the live lookup fails.
      Assert.Null(GlobalStatic.GetPrefab<ItemDrop>("LibCached", false));
      Assert.Null(GlobalStatic.GetPrefab<ItemDrop>(hash, false));
      // With the setting off, the cache is bypassed for both name and hash lookups.
      cache.Value = false;
      Assert.Null(GlobalStatic.GetPrefab<ItemDrop>("LibCached"));
      Assert.Null(GlobalStatic.GetPrefab<ItemDrop>(hash));
      cache.Value = true;
      // Only a reset makes the enabled cache forget the item.
      GlobalStatic.ResetPrefabLookupCache();
      Assert.Null(GlobalStatic.GetPrefab<ItemDrop>("LibCached"));
      Assert.Null(GlobalStatic.GetPrefab<ItemDrop>(hash));
    } finally {
      cache.Value = enabled;
      Remove(item);
    }
  }

  [Fact]
  public void J35_HotLoadRunsOnceTracksAndRestores() {
    var mod = TestMod.Instance;
    var (hot, piece) = (mod.HotPrefab, mod.HotPiece);
    // The test mod's prefab set-up ran once at load, and waking a new scene does not run it again.
    Assert.Equal(1, mod.PrefabInits);
    Assert.True(hot && piece);
    var (old, scene) = (ZNetScene.instance, WakeScene());
    try {
      Assert.Equal(1, mod.PrefabInits);
      Assert.True(hot);
      // RestoreAll destroys the tracked objects, which the Unity bool check then shows.
      mod.HotLoad.RestoreAll();
      Assert.False(hot || piece);
    } finally {
      Leave(old, scene);
      // The hot objects are recreated and tracked again so later tests find them in place.
      if (!mod.HotPrefab) mod.HotLoad.Track(mod.HotPrefab = new GameObject("TestHotPrefab"));
      if (!mod.HotPiece) mod.HotLoad.Track(mod.HotPiece = new GameObject("TestHotPiece"));
    }
  }

  [Fact]
  public void J38_InteropReachesThePluginAndHoverItem() {
    var (mod, icons) = (TestMod.Instance, HoverItemMod.Instance.Icons);
    // The current list length is saved so only the icons added here are checked and removed
    // afterwards.
    var (received, count, sprite) = (mod.Received, icons.Count, new Sprite());
    try {
      Message.Send(TestMod.GUID, "Echo", "hi");
      Assert.Equal("hi", mod.Received);
      // Request returns the plugin's reply, here the value sent to Echo, and null when no plugin
      // has the GUID.
      Assert.Equal(42, Message.Request(TestMod.GUID, "Echo", 42));
      Assert.Null(Message.Request("Lib.Nobody", "Echo", 1));
      Assert.True(HoverItem.IsLoaded);
      HoverItem.UpdateIcons(sprite, "a");
      HoverItem.UpdateIcons("LibWood", "b");
      HoverItem.UpdateIcons("x", "y", "z");
      // Each UpdateIcons call appends one entry: a sprite or item name paired with its text, or
      // the plain array of strings.
      Assert.Equal([(sprite, "a"), ("LibWood", "b"), new[] { "x", "y", "z" }], icons.Skip(count));
    } finally {
      mod.Received = received;
      icons.RemoveRange(count, icons.Count - count);
    }
  }

  /// <summary>A new scene wakes with these prefabs: the game's prefab moment.</summary>
  private static ZNetScene WakeScene(params GameObject[] prefabs) {
    var root = new GameObject("LibScene");
    // The object is inactive so the component's Awake waits until the prefabs are in its list;
    // activating it runs Awake.
    root.SetActive(false);
    var scene = root.AddComponent<ZNetScene>();
    scene.m_prefabs.AddRange(prefabs);
    root.SetActive(true);
    return scene;
  }

  private static void Leave(ZNetScene old, ZNetScene scene) {
    // Puts back the instance saved before waking, then destroys the test scene.
    ZNetScene.instance = old;
    Object.Destroy(scene.gameObject);
  }

  private static GameObject Item(string name) {
    var item = new GameObject(name, typeof(ItemDrop));
    // Registered so name and hash lookups see it; Remove undoes both steps.
    ObjectDB.instance.m_items.Add(item);
    return item;
  }

  private static void Remove(GameObject item) {
    ObjectDB.instance.m_items.Remove(item);
    Object.Destroy(item);
  }
}
