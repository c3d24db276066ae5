/*
 * Tests the key-hint helpers through the game's KeyHints object. Hints are created under a hint
 * bar's Keyboard and Gamepad nodes, the event set for a hint type runs when KeyHints.UpdateHints
 * picks that type, and removal by assembly destroys the nodes this assembly made. Each test spawns
 * a local player, and in a finally block Restore removes the assembly's hints, destroys that
 * player and puts the previous one back. Update steps the frame clock by 0.3 seconds before
 * calling UpdateHints so the update is not skipped; the second test steps smaller amounts to show
 * when it is.
 */
using Bravetix.Lib;
using TMPro;
using UnityEngine;
using Xunit;
using Configs = Bravetix.ModLib.Configs;
using Object = UnityEngine.Object;

namespace ModLib.Tests;

public class KeyHintTests : GameTest {
  [Fact]
  public void J31_HintsActForTheActiveTypeAndGoOnUnload() {
    // Saved so Restore can make it the local player again once the spawned one is destroyed.
    var previous = Player.m_localPlayer;
    var player = Game.instance.SpawnPlayer(Vector3.zero);
    // A bow in the right hand makes the update pick the Bow type, so the Bow event runs and the
    // Combat one does not, giving the (1, 0) counts below.
    player.m_rightItem = new ItemDrop.ItemData { m_shared = { m_itemType = ItemDrop.ItemData.ItemType.Bow } };
    var combat = KeyHints.instance.m_combatHints.transform;
    var (bow, melee) = (0, 0);
    try {
      // With the setting off, Create adds nothing, so no OffHint node appears.
      Configs.UpdateKeyHints.Value = false;
      KeyHint.Create(HintType.Bow, "OffHint");
      Assert.Null(combat.Find("Keyboard/OffHint"));
      Configs.UpdateKeyHints.Value = true;

      // The 0 puts the hint first under Keyboard, which GetChild(0) relies on; both its keyboard
      // and gamepad nodes start hidden.
      KeyHint.Create(HintType.Bow, "TestHint", 0);
      var key = combat.Find("Keyboard").GetChild(0).gameObject;
      // The gamepad node is named "Text - " plus the hint name.
      var pad = combat.Find("Gamepad/Text - TestHint").GetComponent<TMP_Text>();
      Assert.Equal("TestHint", key.name);
      Assert.False(key.activeSelf || pad.gameObject.activeSelf);

      // The Bow event also shows the hint, so the visibility checks after Update prove the event
      // ran.
      KeyHint.SetEvent(HintType.Bow, () => { bow++; KeyHint.SetVisible("TestHint", true); });
      KeyHint.SetEvent(HintType.Combat, () => melee++);
      // The one-frame label reaches both nodes on the next update; the gamepad text carries the
      // label followed by an mspace tag.
      KeyHint.SetLabelOneFrame("TestHint", "Shoot");
      Update();
      Assert.Equal((1, 0), (bow, melee));
      Assert.True(key.activeSelf && pad.gameObject.activeSelf);
      Assert.Equal("Shoot", key.transform.Find("Text").GetComponent<TMP_Text>().text);
      Assert.StartsWith("Shoot<mspace", pad.text);
      // Hiding by type and name turns off the keyboard and gamepad nodes together.
      KeyHint.SetVisible(HintType.Bow, "TestHint", false);
      Assert.False(key.activeSelf || pad.gameObject.activeSelf);

      // A skipped update keeps the type; gamepad labels follow the given type, the container's come after the key; a
      // hint without a keyboard node still sets its gamepad node; the built-in name overload records this mod.
      Frame.Step(0.05f);
      KeyHints.instance.UpdateHints();
      KeyHint.SetVisible("TestHint", false);
      var container = KeyHints.instance.m_inventoryWithContainerHints.transform;
      KeyHint.Create(HintType.Container, "Stash");
      KeyHint.SetLabel(HintType.Container, "Stash", "Keep");
      KeyHint.SetLabel(HintType.Container, HintName.Transfer, "Move");
      Assert.EndsWith(">Keep", container.Find("Gamepad/Text - Stash").GetComponent<TMP_Text>().text);
      Assert.EndsWith(">Move", container.Find("Gamepad/Text - Transfer").GetComponent<TMP_Text>().text);
      KeyHint.SetVisible(HintType.Build, "Copy Default", false);
      Assert.False(KeyHints.instance.m_buildHints.transform.Find("Gamepad/Text - Copy Default").gameObject.activeSelf);
      KeyHint.Create(HintType.Bow, HintName.Block, 0);
      // Kept only to check below that RemoveAll also destroys hints made under built-in names.
      var block = combat.Find("Keyboard").GetChild(0).gameObject;

      // The game shows the fishing, barber and radial bars.
      var shown = "";
      // Each lambda captures its own loop variable, so it appends its own type name and the string
      // records which type each Update picked.
      foreach (var type in new[] { HintType.Fishing, HintType.Barber, HintType.Radial })
        KeyHint.SetEvent(type, () => shown += type);
      // The rod stays equipped for all three updates, so Barber and then Radial showing up means
      // those states win over Fishing.
      player.m_rightItem.m_shared.m_animationState = ItemDrop.ItemData.AnimationState.FishingRod;
      Update();
      PlayerCustomizaton.m_barberGuiVisible = true;
      Update();
      (PlayerCustomizaton.m_barberGuiVisible, Hud.instance.m_radialOpen) = (false, true);
      Update();
      Assert.Equal("FishingBarberRadial", shown);

      // With the setting off, an Update runs no events, so bow stays at 1.
      Configs.UpdateKeyHints.Value = false;
      Update();
      Assert.Equal(1, bow);
      Configs.UpdateKeyHints.Value = true;
      KeyHint.RemoveAll(typeof(KeyHintTests).Assembly);
      // Unity's bool conversion is false for destroyed objects, so this proves all three nodes are
      // gone.
      Assert.False(key || pad.gameObject || block);
      // With the nodes removed, the Bow event no longer runs even with the setting back on.
      Update();
      Assert.Equal(1, bow);
    } finally {
      // Reset here so a failed assertion does not leave hints off or the barber or radial flags
      // set for later tests.
      Configs.UpdateKeyHints.Value = true;
      Hud.instance.m_radialOpen = PlayerCustomizaton.m_barberGuiVisible = false;
      Restore(player, previous);
    }
  }

  [Fact]
  public void UpdatesWaitTheDelayUnlessAUiIsOpen() {
    var previous = Player.m_localPlayer;
    var player = Game.instance.SpawnPlayer(Vector3.zero);
    var runs = 0;
    KeyHint.SetEvent(HintType.Combat, () => runs++);
    KeyHint.SetEvent(HintType.Inventory, () => runs++);
    try {
      // Trace: the first update after 0.3 s runs the Combat event (runs 1); after 0.15 s more it
      // is skipped (still 1); after another 0.15 s, 0.3 s in all since the last run, it runs again
      // (runs 2).
      Update();
      Frame.Step(0.15f);
      KeyHints.instance.UpdateHints();
      Assert.Equal((1, HintType.Combat), (runs, KeyHint.ActiveType));
      Frame.Step(0.15f);
      KeyHints.instance.UpdateHints();
      Assert.Equal((2, HintType.Combat), (runs, KeyHint.ActiveType));

      // With the inventory open, two updates in a row with no time stepped both run, taking runs
      // from 2 to 4 and switching the type to Inventory.
      InventoryGui.instance.Show(null);
      KeyHints.instance.UpdateHints();
      KeyHints.instance.UpdateHints();
      Assert.Equal((4, HintType.Inventory), (runs, KeyHint.ActiveType));
    } finally {
      InventoryGui.instance.Hide();
      Restore(player, previous);
    }
  }

  /// <summary>
  /// 0.3 s is long enough since the previous run for UpdateHints to act, as the second test's trace
  /// shows.
  /// </summary>
  private static void Update() {
    Frame.Step(0.3f);
    KeyHints.instance.UpdateHints();
  }

  private static void Restore(Player player, Player previous) {
    KeyHint.RemoveAll(typeof(KeyHintTests).Assembly);
    Object.Destroy(player.gameObject);
    Player.m_localPlayer = previous;
  }
}
