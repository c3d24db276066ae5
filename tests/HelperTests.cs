/*
 * Exercises the library's extension helpers inside one started game: outline highlights, inventory
 * grid events, player state, text formatting, item lookups and swaps, and world helpers for ZDOs,
 * peers and effects. Each test borrows shared singletons such as ObjectDB, ZNet and Localization,
 * and restores what it changed in finally.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bravetix.Components;
using Bravetix.Lib;
using Bravetix.Lib.Config;
using Bravetix.Lib.Controls;
using Bravetix.Lib.Events;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Xunit;
using Biome = Heightmap.Biome;
using Configs = Bravetix.ModLib.Configs;
using Item = ItemDrop.ItemData;
using Object = UnityEngine.Object;
using Type = ItemDrop.ItemData.ItemType;

namespace ModLib.Tests;

public class HelperTests : GameTest {
  /// <summary>
  /// A timed selection keeps the outline on for its full second and then calls onFinish once. With
  /// the true flag the outline is already off after half a second, and Unselect keeps it off. None
  /// empties the selection, a destroyed piece leaves the count, and with EnableHighlightOutline off
  /// a selection no longer lights the outline.
  /// </summary>
  [Fact]
  public void J36_HighlightOutlinesForItsTimeBlinksAndCleansUp() {
    var piece = new GameObject("piece").AddComponent<Piece>();
    var other = new GameObject("other").AddComponent<Piece>();
    var enabled = Configs.EnableHighlightOutline.Value;
    var finished = 0;
    try {
      Highlight.Select(piece, 1f, false, onFinish: () => finished++);
      var outline = piece.GetComponent<QuickOutline>();
      Assert.True(outline.enabled && outline.OutlineColor == Configs.DefaultHighlightColor.Value);
      Frame.Step(0.5f);
      Assert.True(outline.enabled);
      Frame.Step(0.5f);
      Assert.True(!outline.enabled && finished == 1);

      Highlight.Select(piece, true, Color.white);
      Assert.True(outline.enabled && outline.OutlineColor == Color.white);
      Frame.Step(0.5f);
      Assert.False(outline.enabled);
      Highlight.Unselect(piece);
      Frame.Step(0.5f);
      Assert.False(outline.enabled);

      Highlight.Select(piece, true);
      Highlight.Select(other, 5f, false);
      Highlight.None();
      Assert.True(Highlight.Count == 0 && !outline.enabled);
      Highlight.Select(other, true);
      Object.Destroy(other.gameObject);
      Assert.Equal(0, Highlight.Count);

      Configs.EnableHighlightOutline.Value = false;
      Highlight.Select(piece, true);
      Assert.False(outline.enabled);
    } finally {
      Configs.EnableHighlightOutline.Value = enabled;
      Object.Destroy(piece.gameObject);
    }
  }

  /// <summary>
  /// The grid is 2 wide and 1 high, with the item in the second cell. Growing it to 2 rows and
  /// redrawing makes 4 elements. The clear event sees 0 elements both times, and the update event
  /// reports the occupied element (e[1], item) first, then the empty ones in index order with a
  /// null item.
  /// </summary>
  [Fact]
  public void J37_UpdateGuiRaisesClearAndElementEvents() {
    var grid = new GameObject("grid").AddComponent<InventoryGrid>();
    grid.m_inventory = new Inventory("bag", null, 2, 1);
    var item = new Item();
    grid.m_inventory.AddItem(item, new Vector2i(1, 0));
    var cleared = new List<int>();
    var updated = new List<(InventoryElement, Item)>();
    void OnClear(InventoryGrid g) => cleared.Add(g.m_elements.Count);
    void OnUpdate(InventoryGrid g, InventoryElement e, Item i) => updated.Add((e, i));
    InventoryUI.ClearGridElements += OnClear;
    InventoryUI.UpdateGridElement += OnUpdate;
    try {
      grid.UpdateGui(null, null);
      grid.m_inventory.m_height = 2;
      updated.Clear();
      grid.UpdateGui(null, null);
      var e = grid.m_elements;
      Assert.Equal([0, 0], cleared);
      Assert.Equal([(e[1], item), (e[0], null), (e[2], null), (e[3], null)], updated);
    } finally {
      InventoryUI.ClearGridElements -= OnClear;
      InventoryUI.UpdateGridElement -= OnUpdate;
      Object.Destroy(grid.gameObject);
    }
  }

  [Fact]
  public void J39_PlayerHelpersReadAndChangeThePlayer() {
    var local = Player.m_localPlayer;
    var player = Game.instance.SpawnPlayer(Vector3.forward * 50f);
    var ward = new GameObject("ward").AddComponent<PrivateArea>();
    var controls = new GameObject("ship").AddComponent<ShipControlls>();
    var culture = CultureInfo.CurrentCulture;
    try {
      // German culture uses a comma as the decimal separator, so reading 1.5 back under it checks
      // that the stored float does not depend on the current culture.
      CultureInfo.CurrentCulture = new CultureInfo("de-DE");
      player.AddUniqueKeyValue("invrows", 6);
      player.AddUniqueKeyValue("speed", 1.5f);
      player.RefreshInventorySize();
      Assert.Equal(6, player.GetInventory().GetHeight());
      Assert.True(player.TryGetUniqueKeyFloat("speed", out var speed) && speed == 1.5f);
      Assert.False(player.HaveUniqueKeyValueAny("none"));

      // The unknown $biome_nowhere entry yields no biome, so KnownBiomes gives just Meadows and
      // Swamp. IsBiomeKnown accepts Biome.All here but not Biome.None.
      player.m_knownBiome.UnionWith(["$biome_swamp", "$biome_meadows", "$biome_nowhere"]);
      Assert.Equal([Biome.Meadows, Biome.Swamp], player.KnownBiomes().Order());
      Assert.True(player.IsBiomeKnown(Biome.All) && player.IsBiomeKnown(Biome.Swamp));
      Assert.False(player.IsBiomeKnown(Biome.None) || player.IsBiomeKnown(Biome.Plains));

      player.SetGodMode(true);
      Assert.True(player.Is(player) && player.IsGodMode());

      // IsShipCaptain and GetControlled look through the player's doodad controller, here ship
      // controls holding a Ship.
      controls.m_ship = controls.gameObject.AddComponent<Ship>();
      player.m_doodadController = controls;
      Assert.True(player.IsShipCaptain());
      Assert.Same(controls.m_ship, player.GetControlled<Ship>());

      var torch = new Item { m_shared = { m_itemType = Type.Torch } };
      player.GetInventory().AddItem(torch);
      Assert.Same(torch, player.GetTorch());

      // The chest sits on the ward's object at the origin and passes the access check until
      // m_checkGuardStone is set. A check at the origin fails as well, while the player, spawned
      // 50 units away, passes.
      var chest = ward.gameObject.AddComponent<Container>();
      Assert.True(player.CanAccessWard(false) && chest.CanAccessWard(false));
      chest.m_checkGuardStone = true;
      Assert.False(chest.CanAccessWard(false) || Vector3.zero.CanAccessWard(false));

      player.m_health = 0f;
      Assert.True(player.IsNot(player));
    } finally {
      foreach (var go in new[] { player.gameObject, ward.gameObject, controls.gameObject }) Object.Destroy(go);
      Player.m_localPlayer = local;
      CultureInfo.CurrentCulture = culture;
    }
  }

  /// <summary>
  /// ToHumanString keeps numbers under 10000 as they are and rounds larger ones to the nearest
  /// whole with a suffix (12345 gives 12K, 2600000 gives 3M); 1000000000 gives the infinity sign.
  /// </summary>
  [Fact]
  public void J40_TextHelpersFormatAndStripConfiguredRichText() {
    Assert.Equal(["9999", "10K", "12K", "1M", "3M", "∞"],
      new[] { 9999, 10000, 12345, 1000000, 2600000, 1000000000 }.Select(n => n.ToHumanString()));
    // Truncate turns null into an empty string. ToProperCase(false) upper-cases the first letter
    // without lowering the rest, and a blank string becomes empty.
    Assert.Equal(["abc", "ab", ""], new[] { "abcdef", "ab", null }.Select(s => s.Truncate(3)));
    Assert.Equal(["Hello", "HELLO", ""], new[] { "hELLO".ToProperCase(), "hELLO".ToProperCase(false), " ".ToProperCase() });

    const string glyph = "[<color=yellow><b><sprite=\"xbox\" name=\"a\"></b></color>]";
    // L2 has no sprite and gives an empty string. With no gamepad active, a plain GlyphFix leaves
    // the bracketed glyph as it is, while passing false swaps it for the South button sprite.
    var sprite = GamepadInput.ButtonSouth.ToSpriteString();
    Assert.Equal("", GamepadInput.L2.ToSpriteString());
    Assert.Equal(glyph, glyph.GlyphFix());
    Assert.Equal(sprite, glyph.GlyphFix(false));
    Assert.Equal("Left Shift", KeyCode.LeftShift.ToDisplayText());

    var pad = ZInput.GamepadActive;
    var action = InteractAlt.InputAction;
    var label = AccessTools.Field(typeof(ActionString), "_label");
    var oldLabel = label.GetValue(action);
    var keys = Configs.RemoveRichTextFromTranslations;
    var oldKeys = keys.Value;
    var lang = Localization.instance;
    try {
      ZInput.GamepadActive = true;
      Assert.Equal(sprite, glyph.GlyphFix());
      action.Label = "<b>Alt</b> use";
      // With a pattern matching keys that begin with settings_, rebuilding English strips rich
      // text only from the action's settings_ entry; the entry under the action's own name keeps
      // its tags.
      keys.Value = StringList.Parse("^settings_");
      lang.SetupLanguage("English");
      Assert.Equal("<b>Alt</b> use", lang.m_translations[action.Name]);
      Assert.Equal("Alt use", lang.m_translations["settings_" + action.Name.ToLower()]);
    } finally {
      ZInput.GamepadActive = pad;
      label.SetValue(action, oldLabel);
      keys.Value = oldKeys;
      lang.SetupLanguage("English");
    }
  }

  [Fact]
  public void J41_ItemHelpersSwapFindAndRestoreTheGui() {
    var local = Player.m_localPlayer;
    var player = Game.instance.SpawnPlayer(Vector3.zero);
    var db = ObjectDB.instance;
    var wood = new GameObject("TestWood").AddComponent<ItemDrop>();
    wood.m_itemData.m_shared = new() { m_name = "$wood", m_maxStackSize = 50 };
    var bench = new GameObject("piece_workbench").AddComponent<CraftingStation>();
    var recipe = new Recipe { m_item = wood };
    var grid = new GameObject("grid").AddComponent<InventoryGrid>();
    var stand = new GameObject("stand").AddComponent<ItemStand>();
    db.m_items.AddRange([wood.gameObject, bench.gameObject]);
    db.m_recipes.Add(recipe);
    try {
      var inv = player.GetInventory();
      // Asking for 80 against a stack size of 50 yields one full stack of 50. The sum of 57 after
      // adding 7 more shows that only those 50 went in.
      Assert.True(inv.TryAddItem(wood.gameObject, 80, out var stack) && stack.m_stack == 50);
      inv.AddItem(new Item { m_shared = wood.m_itemData.m_shared, m_stack = 7 });
      Assert.Equal(57, inv.SumItemsByName()["$wood"]);
      Assert.Equal("TestWood", inv.GetAllItems()[1].GetPrefabName());
      Assert.True(inv.ContainsItemByPrefab(wood.gameObject) && inv.HaveItemData(stack.Clone()));
      var blessed = stack.Clone();
      // The tooltip extra makes the clone differ, so HaveItemData no longer matches it.
      blessed.SetTooltipExtra("Blessed");
      Assert.False(inv.HaveItemData(blessed));
      Assert.Same(recipe, db.GetRecipe(wood));
      Assert.Same(bench, PrefabManager.Instance.GetCraftingStation("Workbench"));

      // Swapping the equipped sword for an axe in another inventory moves the axe into the sword's
      // slot (7, 3) and equips it instead. Swapping back re-equips the sword. A swap with the
      // unequippable wood leaves neither item equipped, while an equipped sword and shield stay
      // equipped after trading places.
      var sword = new Item { m_shared = { m_itemType = Type.OneHandedWeapon } };
      var axe = new Item { m_shared = { m_itemType = Type.OneHandedWeapon } };
      var chest = new Inventory("chest", null, 3, 2);
      inv.AddItem(sword, new Vector2i(7, 3));
      player.EquipItem(sword);
      chest.AddItem(axe, new Vector2i(2, 1));
      inv.SwapItem(sword, chest, axe);
      Assert.True(player.RightItem == axe && !sword.m_equipped);
      Assert.Equal(new Vector2i(7, 3), axe.m_gridPos);
      chest.SwapItem(sword, inv, axe);
      Assert.Same(sword, player.RightItem);
      inv.SwapItem(sword, inv, stack);
      Assert.False(sword.m_equipped || stack.m_equipped);
      var shield = new Item { m_shared = { m_itemType = Type.Shield } };
      inv.AddItem(shield);
      player.EquipItem(sword);
      player.EquipItem(shield);
      inv.SwapItem(sword, inv, shield);
      Assert.True(sword.m_equipped && shield.m_equipped);

      // The (Clone) suffix is stripped from the prefab name. IsBossStone needs the BossStone on
      // the parent and also a parent named StartPlatform.
      var pile = new GameObject("wood_pile(Clone)").AddComponent<Piece>();
      pile.transform.SetParent(bench.transform);
      Assert.True(pile.IsStackOrPile() && pile.GetPrefabName() == "wood_pile");
      stand.transform.SetParent(bench.transform);
      bench.gameObject.AddComponent<BossStone>();
      Assert.False(stand.IsBossStone());
      bench.name = "StartPlatform";
      Assert.True(stand.IsBossStone());

      grid.m_inventory = new Inventory("grid", null, 2, 1);
      grid.UpdateGui(player, null);
      var amounts = grid.m_elements.Select(e => e.m_amount.gameObject).ToArray();
      // Hiding the amount at (1, 0) takes effect only after a frame, and then only the first
      // element still shows its amount. Indices 2 and -2 lie outside the two elements and throw
      // instead of wrapping.
      grid.ShowAmountText(false, new Vector2i(1, 0));
      Assert.True(amounts[1].activeSelf);
      Frame.Step();
      Assert.True(amounts[0].activeSelf && !amounts[1].activeSelf);
      Assert.All(new[] { 2, -2 }, i => Assert.Throws<System.ArgumentOutOfRangeException>(() => grid.ShowAmountText(true, i)));

      var gui = InventoryGui.instance;
      var button = gui.m_stackAllButton.gameObject;
      gui.m_inventoryRoot.SetActive(true);
      // The stack-all button stays hidden after a frame, and it returns once the inventory is
      // hidden and another half second has passed.
      gui.ShowStackAllButton(false);
      Frame.Step();
      Assert.False(button.activeSelf);
      gui.Hide();
      Frame.Step();
      Frame.Step(0.5f);
      Assert.True(button.activeSelf);
    } finally {
      foreach (var go in new[] { player.gameObject, wood.gameObject, bench.gameObject, grid.gameObject }) Object.Destroy(go);
      db.m_items.RemoveAll(go => !go);
      db.m_recipes.Remove(recipe);
      Player.m_localPlayer = local;
    }
  }

  [Fact]
  public void J42_WorldHelpersPairIdsAgeZdosAndReachPeers() {
    // Each of the 36 coordinates built from negatives, zero and ±30000 gets a distinct Cantor ID,
    // and FromCantorID maps every ID back to its coordinate.
    int[] values = [-30000, -2, -1, 0, 1, 30000];
    var coords = (from x in values from y in values select new Vector2i(x, y)).ToArray();
    var ids = coords.Select(c => c.GetCantorID()).ToArray();
    Assert.Equal(7ul, new Vector2i(1, -1).GetCantorID());
    Assert.Equal(coords.Length, ids.Distinct().Count());
    Assert.Equal(coords, ids.Select(id => id.FromCantorID()));

    var net = ZNet.instance;
    var time = net.m_netTime;
    var hud = MessageHud.instance;
    var message = hud.m_messageText.text;
    var blade = new GameObject("TestBlade").AddComponent<ItemDrop>();
    var view = new GameObject("TestFx").AddComponent<ZNetView>();
    GameObject fx = null;
    ObjectDB.instance.m_items.Add(blade.gameObject);
    try {
      // The owned ZDO keeps its first epoch of 100, so at time 150 its age is 50; the ZDO owned by
      // peer 2 reports 150. AccelerateAge adds seconds (50 + 30 = 80), but adding 500 more stops
      // at 150, the whole net time.
      var zdo = new ZDO { m_owner = ZNet.GetUID() };
      var foreign = new ZDO { m_owner = 2 };
      net.m_netTime = 100;
      zdo.InitEpoch();
      net.m_netTime = 150;
      zdo.InitEpoch();
      foreign.InitEpoch();
      Assert.Equal([50d, 150d], new[] { zdo.GetAgeSeconds(), foreign.GetAgeSeconds() });
      zdo.AccelerateAge(30);
      Assert.Equal(80d, zdo.GetAgeSeconds());
      zdo.AccelerateAge(500);
      Assert.Equal(150d, zdo.GetAgeSeconds());
      // A double far beyond float range comes back unchanged, and a missing key gives the default
      // that was passed in.
      zdo.Set("rate", 1e300 / 3);
      Assert.Equal([1e300 / 3, 2.5], new[] { zdo.GetDouble("rate"), zdo.GetDouble("none", 2.5) });

      // With a stack of 5 stored under index 0, GetItemData builds a TestBlade item. A zero hash
      // gives null, and an unknown hash throws MissingItemException.
      zdo.Set("0stack".GetStableHashCode(), 5L);
      var item = zdo.GetItemData("TestBlade".GetStableHashCode(), 0);
      Assert.True(item.m_stack == 5 && item.m_dropPrefab == blade.gameObject);
      Assert.Null(zdo.GetItemData(0));
      Assert.Throws<MissingItemException>(() => zdo.GetItemData(12345));

      net.m_players.Add(new ZNet.PlayerInfo { m_name = "Ann", m_characterID = new ZDOID(7, 1) });
      // Player names match regardless of case, and an unknown name gives UID 0.
      Assert.Equal([7L, 0L], new[] { net.GetPlayerUID("ANN"), net.GetPlayerUID("Bob") });
      Assert.True(view.TryGetZDO(out var viewZdo) && viewZdo == view.m_zdo);

      var rpc = ZRoutedRpc.instance;
      rpc.Register<int, string>("TestRpc", (_, _, _) => { });
      rpc.Unregister("TestRpc");
      Assert.False(rpc.m_functions.ContainsKey("TestRpc".GetStableHashCode()));
      // Only the message addressed to this peer's UID is shown; the one for UID 99 leaves the text
      // at Hello.
      hud.ShowMessage(ZNet.GetUID(), MessageHud.MessageType.Center, "Hello");
      hud.ShowMessage(99, MessageHud.MessageType.Center, "Other");
      Assert.Equal("Hello", hud.m_messageText.text);

      blade.transform.position = new Vector3(1f, 2f, 3f);
      // The effect spawns at the item's position, an unknown effect name gives null, and
      // SetGlow(2) sets the emission color to white times 2.
      fx = blade.PlayFX("TestFx");
      Assert.Equal(blade.transform.position, fx.transform.position);
      Assert.Null(FX.Play("NoSuchFx", blade));
      var material = new Material();
      material.SetGlow(2f);
      Assert.Equal(Color.white * 2f, material.GetColor(Shader.PropertyToID("_EmissionColor")));
    } finally {
      net.m_netTime = time;
      net.m_players.RemoveAll(p => p.m_name == "Ann");
      hud.m_messageText.text = message;
      foreach (var go in new[] { blade.gameObject, view.gameObject, fx }) Object.Destroy(go);
      ObjectDB.instance.m_items.RemoveAll(go => !go);
      GlobalStatic.ResetPrefabLookupCache();
    }
  }
}
