/*
 * Tests game-behaviour changes that each depend on a ModLib config entry or on the quit state. The
 * tests call the patched game methods directly and compare results with the setting on and off.
 * Each test saves the config value or game singleton it touches and restores it in a finally
 * block. WithScene wakes two fresh ZNetScenes over the same prefabs, so a change made at scene
 * wake-up is seen after two world loads, then restores the game's scene and resets the prefab
 * lookup cache. PressAndUpdate holds an input for one InventoryGui update.
 */
using System.Linq;
using BepInEx.Bootstrap;
using Bravetix.Lib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Configs = Bravetix.ModLib.Configs;

namespace ModLib.Tests;

public class VanillaFixesMoreTests : GameTest {
  [Fact]
  public void J13_AttackingCharacterDoesNotRun() {
    // Running is set while an attack is in progress: CheckRun refuses with the setting on and
    // allows running with it off.
    var character = new GameObject("attacker").AddComponent<Humanoid>();
    character.m_run = true;
    character.m_currentAttack = new Attack();
    var fix = Configs.FixRunAttackStaminaDrain.Value;
    try {
      Configs.FixRunAttackStaminaDrain.Value = true;
      Assert.False(character.CheckRun(Vector3.forward, 0.02f));
      Configs.FixRunAttackStaminaDrain.Value = false;
      Assert.True(character.CheckRun(Vector3.forward, 0.02f));
    } finally {
      Configs.FixRunAttackStaminaDrain.Value = fix;
      Object.Destroy(character.gameObject);
    }
  }

  [Fact]
  public void J14_ShieldEffectToggleSkippedOnceQuitting() {
    var shield = new GameObject("shield").AddComponent<ShieldDomeImageEffect>();
    try {
      ShieldDomeImageEffect.ToggleActiveImageEffect(false);
      Assert.False(shield.enabled);
      // The quit message goes to the BepInEx manager object; after it, turning the effect on is
      // skipped and the shield stays disabled.
      Chainloader.ManagerObject.SendMessage("OnApplicationQuit", null, SendMessageOptions.DontRequireReceiver);
      ShieldDomeImageEffect.ToggleActiveImageEffect(true);
      Assert.False(shield.enabled);
    } finally {
      Object.Destroy(shield.gameObject);
    }
  }

  [Fact]
  public void J15_ChairsInShipPrefabsAreInShip() {
    var ship = new GameObject("Karve", typeof(Ship));
    var seat = new GameObject("seat", typeof(Chair));
    // Only the seat is under the ship, so it alone is marked in-ship; the standalone bench is not.
    seat.transform.SetParent(ship.transform);
    var bench = new GameObject("bench", typeof(Chair));
    WithScene([ship, bench], () => {
      Assert.True(seat.GetComponent<Chair>().m_inShip);
      Assert.False(bench.GetComponent<Chair>().m_inShip);
    });
  }

  [Fact]
  public void J16_DodgeHintFollowsAltDodgeBinding() {
    var hints = KeyHints.instance;
    var dodge = hints.m_combatHints.transform.Find("Keyboard/Dodge");
    var key = dodge.Find("key_bkg/Key").GetComponent<TMP_Text>();
    var altDodge = ZInput.instance.GetButtonDef("AltDodge");
    try {
      // Binding AltDodge to V shows "V" on the dodge hint and hides its third and fourth children;
      // clearing the binding brings back "RIGHTBUTTON" and both children.
      altDodge.Rebind("<Keyboard>/v");
      hints.ApplySettings();
      Assert.Equal("V", key.text);
      Assert.False(dodge.GetChild(2).gameObject.activeSelf || dodge.GetChild(3).gameObject.activeSelf);
    } finally {
      altDodge.Rebind("");
      hints.ApplySettings();
    }

    Assert.Equal("RIGHTBUTTON", key.text);
    Assert.True(dodge.GetChild(2).gameObject.activeSelf && dodge.GetChild(3).gameObject.activeSelf);
  }

  [Fact]
  public void J17_InfoPanelIconsSwapByConfig() {
    // With the setting on, the achievements slot shows the trophies sprite; with it off, the slot
    // keeps its own sprite.
    Assert.Equal("trophies", AchievementIcon(true));
    Assert.Equal("achievements", AchievementIcon(false));
  }

  [Fact]
  public void J18_InventoryKeyClosesTextInputAndBWaits() {
    var root = InventoryGui.instance.m_inventoryRoot;
    var panel = TextInput.instance.m_panel;
    try {
      root.SetActive(true);
      panel.SetActive(true);
      // Gamepad B with text input open leaves both panels up; the keyboard Tab key closes both.
      PressAndUpdate("<Gamepad>/buttonEast");
      Assert.True(InventoryGui.IsVisible() && TextInput.IsVisible());
      PressAndUpdate("<Keyboard>/tab");
      Assert.False(InventoryGui.IsVisible() || TextInput.IsVisible());
    } finally {
      root.SetActive(false);
      panel.SetActive(false);
    }
  }

  [Fact]
  public void J19_DamageIsDefaultWithoutGame() {
    var item = new ItemDrop.ItemData { m_shared = { m_damage = 10f } };
    var game = Game.instance;
    Assert.Equal(10f, item.GetDamage());
    try {
      // Without a Game instance, GetDamage gives 0 instead of the item's 10.
      Game.instance = null;
      Assert.Equal(0f, item.GetDamage());
    } finally {
      Game.instance = game;
    }
  }

  [Fact]
  public void J20_HiddenHudIgnoresPlaceMode() {
    var player = new GameObject("builder").AddComponent<Player>();
    // A piece table puts the player in place mode, where the camera rotates unless the user has
    // hidden the HUD.
    player.m_buildPieces = new PieceTable();
    var hidden = Hud.instance.m_userHidden;
    try {
      Hud.instance.m_userHidden = false;
      Assert.True(player.AlwaysRotateCamera());
      Hud.instance.m_userHidden = true;
      Assert.False(player.AlwaysRotateCamera());
    } finally {
      Hud.instance.m_userHidden = hidden;
      Object.Destroy(player.gameObject);
    }
  }

  [Fact]
  public void J21_TurretMessageEndsInOneSpace() {
    var localization = Localization.instance;
    var text = localization.m_translations["msg_turretotherammo"];
    // The stock text ends in one trailing space, and a replacement's trailing space also survives
    // Localize.
    Assert.Equal("Already loaded with ", localization.Localize("$msg_turretotherammo"));
    try {
      localization.AddWord("msg_turretotherammo", "Loaded ");
      Assert.Equal("Loaded ", localization.Localize("$msg_turretotherammo"));
    } finally {
      localization.AddWord("msg_turretotherammo", text);
    }
  }

  [Fact]
  public void J22_WolfGainsEachFoodOnce() {
    var foods = Configs.FixWolfEatMeats.Value.ToArray();
    var wolf = new GameObject("Wolf", typeof(MonsterAI));
    // The wolf and one prefab per configured food wake twice; each food must appear exactly once
    // in the wolf's list, in config order.
    WithScene([wolf, .. foods.Select(food => new GameObject(food, typeof(ItemDrop)))], () =>
      Assert.Equal(foods, wolf.GetComponent<MonsterAI>().m_consumeItems.Select(item => item.name)));
  }

  /// <summary>
  /// Builds a fresh InventoryGui under the chosen setting and reads the sprite name its info panel
  /// got; the saved InventoryGui.instance is put back before the temporary one is destroyed.
  /// </summary>
  private static string AchievementIcon(bool fix) {
    var gui = InventoryGui.instance;
    var was = Configs.FixIconSwapTrophyAndAchievement.Value;
    var go = new GameObject("gui");
    try {
      Configs.FixIconSwapTrophyAndAchievement.Value = fix;
      return go.AddComponent<InventoryGui>().m_infoPanel.Find("Achievements/Image").GetComponent<Image>().sprite.name;
    } finally {
      Configs.FixIconSwapTrophyAndAchievement.Value = was;
      InventoryGui.instance = gui;
      Object.Destroy(go);
    }
  }

  private static void PressAndUpdate(string path) {
    ZInput.Press(path);
    InventoryGui.instance.Update();
    // Released only after the update, so the press is held while InventoryGui reads it.
    ZInput.Release(path);
    Frame.Step();
  }

  /// <summary>Wakes a new ZNetScene with the prefabs twice, as two world loads do, then puts the game's scene back.</summary>
  private static void WithScene(GameObject[] prefabs, System.Action check) {
    var game = ZNetScene.instance;
    var scenes = new GameObject[2];
    try {
      for (var i = 0; i < scenes.Length; i++) {
        scenes[i] = new GameObject("scene");
        // Inactive so ZNetScene's Awake runs with the prefabs already listed, as in a world load.
        scenes[i].SetActive(false);
        scenes[i].AddComponent<ZNetScene>().m_prefabs.AddRange(prefabs);
        scenes[i].SetActive(true);
      }

      check();
    } finally {
      ZNetScene.instance = game;
      // The cache keeps prefabs until reset, so clearing it stops later lookups from returning
      // these destroyed test objects.
      GlobalStatic.ResetPrefabLookupCache();
      foreach (var obj in scenes.Concat(prefabs)) Object.Destroy(obj);
    }
  }
}
