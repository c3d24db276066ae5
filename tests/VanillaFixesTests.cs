/*
 * Tests more game-behaviour changes, with xUnit making a new instance for each test. The
 * constructor saves the local player, the cheat flag, the gamepad state and four config values.
 * Dispose releases the gamepad buttons the tests press, hides text input and the inventory,
 * destroys every object made through Make and any spawned player, and restores the saved values,
 * so tests can change these settings freely. Most tests compare a game method's result with the
 * relevant setting on and off.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using Splatform;
using TMPro;
using UnityEngine;
using Valheim.UI;
using Xunit;
using Configs = Bravetix.ModLib.Configs;
using Object = UnityEngine.Object;

namespace ModLib.Tests;

public class VanillaFixesTests : GameTest, System.IDisposable {
  /// <summary>
  /// Static because Harmony calls Refreshed as a static postfix, with no test instance.
  /// </summary>
  private static int _refreshes;
  /// <summary>
  /// Every object made through Make; Dispose destroys them.
  /// </summary>
  private readonly List<GameObject> _made = new();
  private readonly Player _player;
  private readonly bool _cheat, _gamepad;
  private readonly ConfigEntry<bool>[] _configs;
  private readonly bool[] _values;

  public VanillaFixesTests() {
    (_player, _cheat, _gamepad) = (Player.m_localPlayer, Terminal.m_cheat, ZInput.GamepadActive);
    // The entries the tests change; Dispose writes back the values saved beside them, in the same
    // order.
    _configs = [Configs.FixFuelLeak, Configs.FixGamepadDropLTriggerX, Configs.FixFireIsLit, Configs.EnableLogging];
    _values = System.Array.ConvertAll(_configs, entry => entry.Value);
  }

  public void Dispose() {
    foreach (var key in new[] { "leftTrigger", "buttonWest", "buttonEast", "leftStickPress" }) ZInput.Release("<Gamepad>/" + key);
    TextInput.instance.Hide();
    InventoryGui.instance.Hide();
    // Spawning replaced the local player, so that player is destroyed too.
    if (Player.m_localPlayer != _player) _made.Add(Player.m_localPlayer.gameObject);
    _made.ForEach(Object.Destroy);
    Player.m_localPlayer = _player;
    Terminal.m_cheat = _cheat;
    ZInput.GamepadActive = _gamepad;
    for (var i = 0; i < _configs.Length; i++) _configs[i].Value = _values[i];
  }

  private T Make<T>(params System.Type[] types) where T : Component {
    // The extra component types are added ahead of T.
    var go = new GameObject(typeof(T).Name, [.. types, typeof(T)]);
    _made.Add(go);
    return go.GetComponent<T>();
  }

  private static Player Spawn() => Game.instance.SpawnPlayer(Vector3.zero);

  private static void Refreshed() => _refreshes++;

  [Fact]
  public void J02_FuelingClaimsUnownedOrBodilessZdoWithConfigOn() {
    var player = Spawn();
    var wood = Make<ItemDrop>();
    wood.m_itemData.m_shared.m_name = "$item_wood";
    var item = wood.m_itemData.Clone();
    item.m_stack = 20;
    player.GetInventory().AddItem(item);
    var smelter = Make<Smelter>(typeof(Rigidbody), typeof(ZNetView));
    var fire = Make<Fireplace>(typeof(ZNetView));
    fire.m_fuelItem = wood;
    // Sets the ZDO owner, runs the fuel action and reports the owner the ZDO ends with.
    long Owner(ZNetView view, long owner, System.Func<bool> fuel) {
      view.m_zdo.m_owner = owner;
      fuel();
      return view.m_zdo.m_owner;
    }

    // Trace: with the setting off, the unowned smelter stays at 0 and the fireplace owned by 2
    // stays at 2; with it on, both end owned by 1.
    foreach (var on in new[] { false, true }) {
      Configs.FixFuelLeak.Value = on;
      Assert.Equal(on ? 1 : 0, Owner(smelter.m_nview, 0, () => smelter.OnAddFuel(null, player, item)));
      Assert.Equal(on ? 1 : 0, Owner(smelter.m_nview, 0, () => smelter.OnAddOre(null, player, item)));
      Assert.Equal(on ? 1 : 2, Owner(fire.m_nview, 2, () => fire.Interact(player, false, false)));
      Assert.Equal(on ? 1 : 2, Owner(fire.m_nview, 2, () => fire.UseItem(player, item)));
    }

    // The smelter has a Rigidbody and the fireplace has none: with the setting on, the fireplace
    // owned by 2 was claimed, but a smelter owned by 2 keeps its owner.
    Assert.Equal(2, Owner(smelter.m_nview, 2, () => smelter.OnAddFuel(null, player, item)));
    Assert.Equal(1f, smelter.m_nview.GetZDO().GetFloat(ZDOVars.s_fuel));
  }

  [Fact]
  public void J03_GamepadMoveWithLTriggerXDoesNotDropWithoutContainer() {
    var inventory = Spawn().GetInventory();
    var gui = InventoryGui.instance;
    var chest = Make<Container>(typeof(ZNetView));
    var item = new ItemDrop.ItemData();
    // With LTrigger and X held, a Move selection counts as acting when it starts a drag or takes
    // the item out of the inventory.
    bool Runs(bool on, bool gamepad, Container container) {
      Configs.FixGamepadDropLTriggerX.Value = on;
      ZInput.GamepadActive = gamepad;
      gui.Show(container);
      inventory.RemoveItem(item);
      inventory.AddItem(item);
      (item.m_stack, gui.m_dragItem) = (1, null);
      gui.OnSelectedItem(gui.m_playerGrid, item, item.m_gridPos, InventoryGrid.Modifier.Move);
      return gui.m_dragItem == item || !inventory.m_inventory.Contains(item);
    }

    ZInput.Press("<Gamepad>/leftTrigger");
    ZInput.Press("<Gamepad>/buttonWest");
    // Only the setting on, an active gamepad and no container together make the move do nothing.
    Assert.False(Runs(true, true, null));
    Assert.True(Runs(true, false, null));
    Assert.True(Runs(true, true, chest));
    Assert.True(Runs(false, true, null));
  }

  [Fact]
  public void J04_KeyHintsAwakeHidesExitMenuHint() {
    var previous = KeyHints.instance;
    var hints = Make<KeyHints>().m_inventoryHints.transform;
    // The game's KeyHints is put back; the new one's Awake has already hidden both ExitMenu nodes
    // while Use stays shown.
    KeyHints.instance = previous;
    Assert.False(hints.Find("Keyboard/ExitMenu").gameObject.activeSelf);
    Assert.False(hints.Find("Gamepad/Text - ExitMenu").gameObject.activeSelf);
    Assert.True(hints.Find("Keyboard/Use").gameObject.activeSelf);
  }

  [Fact]
  public void J05_InventoryChangesRefreshCraftingPanelOnce() {
    var player = Spawn();
    var inventory = player.GetInventory();
    var container = Make<Container>(typeof(ZNetView));
    var chest = container.GetInventory();
    var other = new Inventory("other", null, 1, 1);
    var gui = InventoryGui.instance;
    var item = new ItemDrop.ItemData { m_stack = 5 };
    var harmony = new Harmony("ModLib.Tests.Crafting");
    harmony.Patch(AccessTools.Method(typeof(InventoryGui), nameof(InventoryGui.UpdateCraftingPanel)),
      postfix: new HarmonyMethod(typeof(VanillaFixesTests), nameof(Refreshed)));
    // Counts the UpdateCraftingPanel runs caused by one change, through the postfix patched in
    // above.
    int Refreshes(System.Action change) {
      _refreshes = 0;
      change();
      return _refreshes;
    }

    try {
      gui.Show(container);
      inventory.AddItem(item);
      // With the inventory shown, each change refreshes the crafting panel once.
      Assert.Equal(1, Refreshes(gui.OnTakeAll));
      Assert.Equal(1, Refreshes(gui.OnStackAll));
      Assert.Equal(1, Refreshes(() => chest.MoveItemToThis(inventory, item)));
      Assert.Equal(1, Refreshes(() => inventory.MoveItemToThis(chest, item)));
      // Dropping zero items does not refresh.
      Assert.Equal(0, Refreshes(() => player.DropItem(inventory, item, 0)));
      Assert.Equal(1, Refreshes(() => player.DropItem(inventory, item, 1)));
      gui.m_dragItem = item;
      gui.m_dragInventory = inventory;
      Assert.Equal(1, Refreshes(gui.OnDropOutside));
      // Moving into an inventory that is neither the player's nor the open container's does not
      // refresh.
      Assert.Equal(0, Refreshes(() => other.MoveItemToThis(inventory, item)));
      // With the inventory hidden, no change refreshes.
      gui.Hide();
      Assert.Equal(0, Refreshes(() => inventory.MoveItemToThis(other, item)));
      Assert.Equal(0, Refreshes(() => player.DropItem(inventory, item, 1)));
    } finally {
      harmony.UnpatchAll(harmony.Id);
    }
  }

  [Fact]
  public void J06_ShowResetsContainerGridAlignment() {
    Spawn();
    // Show sets the flag back to true.
    InventoryGui.instance.m_firstContainerUpdate = false;
    InventoryGui.instance.Show(null);
    Assert.True(InventoryGui.instance.m_firstContainerUpdate);
  }

  [Fact]
  public void J07_TextInputKeepsInventoryOpenAndGamepadBClosesIt() {
    Spawn();
    InventoryGui.instance.Show(null);
    TextInput.instance.m_panel.SetActive(true);
    // While text input is open, the inventory stays up through Hide.
    InventoryGui.instance.Hide();
    Assert.True(InventoryGui.IsVisible());
    ZInput.Press("<Gamepad>/buttonEast");
    // Gamepad B handled by TextInput closes it, after which Hide closes the inventory.
    TextInput.instance.Update();
    Assert.False(TextInput.IsVisible());
    InventoryGui.instance.Hide();
    Assert.False(InventoryGui.IsVisible());
  }

  [Fact]
  public void J08_BurningAreaCountsOnlyWhileItsEffectAreaWorks() {
    var go = Make<Transform>().gameObject;
    go.SetActive(false);
    var area = go.AddComponent<EffectArea>();
    area.m_type = EffectArea.Type.Burning;
    var point = go.transform.position = new Vector3(900f, 0f, 900f);
    try {
      // Trace: the active area counts with the setting either way; once inactive, it counts only
      // with the setting off.
      foreach (var on in new[] { true, false }) {
        Configs.FixFireIsLit.Value = on;
        go.SetActive(true);
        Assert.True(EffectArea.IsPointPlus025InsideBurningArea(point));
        go.SetActive(false);
        Assert.Equal(!on, EffectArea.IsPointPlus025InsideBurningArea(point));
      }

      // The loop ended with the setting off, so the destroyed area still counts until the setting
      // is turned on.
      Object.Destroy(go);
      Assert.True(EffectArea.IsPointPlus025InsideBurningArea(point));
      Configs.FixFireIsLit.Value = true;
      Assert.False(EffectArea.IsPointPlus025InsideBurningArea(point));
    } finally {
      // Destroying the object leaves its entry in s_BurningAreas, as the check above shows, so the
      // entry is removed here.
      EffectArea.s_BurningAreas.RemoveAll(pair => ReferenceEquals(pair.Value, area));
    }
  }

  [Fact]
  public void J09_GamepadAltPlaceTogglesOnlyInBuildMode() {
    var player = Spawn();
    ZInput.GamepadActive = true;
    // The stick press toggles alternate placement only once a piece table puts the player in build
    // mode.
    ZInput.Press("<Gamepad>/leftStickPress");
    player.Update();
    Assert.False(player.m_altPlace);
    player.m_buildPieces = new PieceTable();
    player.Update();
    Assert.True(player.m_altPlace);
  }

  [Fact]
  public void J10_PlatformUserIdLogsOnlyWithLogging() {
    var console = System.Console.Out;
    var log = new System.IO.StringWriter();
    System.Console.SetOut(log);
    try {
      foreach (var on in new[] { false, true }) {
        Configs.EnableLogging.Value = on;
        _ = new PlatformUserID("Steam_" + on);
        // The parse line reaches the console only when logging is on.
        Assert.Equal(on, log.ToString().Contains("Parsed platform user id: Steam_" + on));
      }
    } finally {
      System.Console.SetOut(console);
    }
  }

  [Fact]
  public void J11_PlayerIdsAndHostNamesShowOnlyToAdmins() {
    var entry = GameHost.Main.GetComponent<SessionPlayerListEntry>();
    var panel = GameHost.Main.GetComponent<ConnectPanel>();
    var players = ZNet.instance.m_players;
    var server = ZNet.instance.m_isServer;
    players.Add(new ZNet.PlayerInfo { m_name = "Ann", m_host = "10.0.0.1" });
    try {
      foreach (var admin in new[] { false, true }) {
        // Being the server counts as admin here: the player id text and the hostname field are
        // both enabled only then.
        ZNet.instance.m_isServer = admin;
        entry.SetValues("Ann", new PlatformUserID("Steam_1"));
        panel.Update();
        Assert.Equal(admin, entry._platformUserIdText.enabled);
        // Ann is the last player added, so her element is at the last index.
        Assert.Equal(admin, panel.m_playerListElements[players.Count - 1].transform.Find("hostname").GetComponent<TMP_Text>().enabled);
      }
    } finally {
      ZNet.instance.m_isServer = server;
      players.RemoveAt(players.Count - 1);
    }
  }

  [Fact]
  public void J12_SingleIngredientRecipeWithoutItemUsesQuality1() {
    var resin = Make<ItemDrop>();
    resin.m_itemData.m_shared.m_name = "$item_resin";
    // Trace: with no resin in the inventory, the amount is 2 at quality 1; with quality 3 resin
    // present, it is 2 × 3 = 6.
    var recipe = new Recipe { m_amount = 2, m_requireOnlyOneIngredient = true, m_resources = [new Piece.Requirement { m_resItem = resin }] };
    var item = resin.m_itemData.Clone();
    item.m_quality = 3;
    Spawn();
    Assert.Equal(2, recipe.GetAmount(1, out _, out _));
    Player.m_localPlayer.GetInventory().AddItem(item);
    Assert.Equal(6, recipe.GetAmount(1, out _, out _));
  }
}
