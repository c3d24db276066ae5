/*
 * Checks how the help page a mod returns from GetHelpInfo joins the game's texts dialog under the
 * ShowHelpInfo settings, and how HelpInfo.Format renders one config entry as rich text. Each test
 * changes shared state, such as the test mod's page, the three config entries and a temporary
 * config file, and puts it back in finally.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Bravetix.Lib;
using Bravetix.Lib.Config;
using UnityEngine;
using Xunit;
using Configs = Bravetix.ModLib.Configs;
using Object = UnityEngine.Object;

namespace ModLib.Tests;

public class HelpInfoTests : GameTest {
  [Fact]
  public void J32_HelpPagesJoinTheTextsList() {
    // The spawned player becomes the local player, so the one before it is kept and restored in
    // finally.
    var previous = Player.m_localPlayer;
    var player = Game.instance.SpawnPlayer(Vector3.zero);
    player.m_knownTexts["Lore A"] = "a";
    player.m_knownTexts["Lore B"] = "b";
    var dialog = GameHost.Main.GetComponent<TextsDialog>();
    // UpdateTextsList runs on every query so each assertion sees the list rebuilt under the
    // current settings.
    string[] Topics() {
      dialog.UpdateTextsList();
      return dialog.m_texts.Select(text => text.m_topic).ToArray();
    }
    TestMod.Instance.Help = new HelpInfo("Test", "How to");
    try {
      Assert.Equal(["Lore A", "Lore B", "Mod: Test"], Topics());
      Assert.Equal("How to", dialog.m_texts[2].m_text);
      Configs.ShowHelpInfoIndex.Value = 1;
      Configs.ShowHelpInfoPrefix.Value = " ";
      Assert.Equal(["Lore A", "Test", "Lore B"], Topics());
      Configs.ShowHelpInfo.Value = false;
      Assert.Equal(["Lore A", "Lore B"], Topics());
    } finally {
      Configs.ShowHelpInfo.Value = true;
      Configs.ShowHelpInfoIndex.Value = -1;
      Configs.ShowHelpInfoPrefix.Value = "Mod:";
      TestMod.Instance.Help = null;
      Object.Destroy(player.gameObject);
      Player.m_localPlayer = previous;
    }
  }

  /// <summary>
  /// The description "Does it (really)\nwell [x]" comes out as "Does it well": the parenthesised
  /// and bracketed parts go and the line break becomes a space. A key's " - ..." suffix is cut, the
  /// General section is left out of the heading while Ship is kept, false shows as Off, and
  /// showValue false leaves the value out.
  /// </summary>
  [Fact]
  public void FormatBuildsHeadingsAndShowsValues() {
    // A random folder keeps the throwaway config file apart from the plug-in's own, and finally
    // removes it.
    var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    var file = new ConfigFile(Path.Combine(dir, "help.cfg"), false);
    string Show<T>(string section, string key, T value, bool showValue = true) =>
      HelpInfo.Format(file.Bind(section, key, value, new ConfigDescription("Does it (really)\nwell [x]")), showValue);
    try {
      Assert.Equal("\n<color=#FFA500>Toggle: <color=#FFC34D>Off</color></color>\n<margin=10>Does it well</margin>",
        Show("General", "Toggle - Enabled", false));
      Assert.StartsWith("\n<color=#FFA500>Ship: Speed</color>\n", Show("Ship", "Speed - Disable", 3, false));
      Assert.EndsWith("well <color=#FFC34D>[a, b]</color></margin>", Show("General", "List", new StringList(["a", "b"])));
      Assert.Contains(": <color=#FFC34D>Right mouse button</color>", Show("General", "Mouse", KeyCode.Mouse1));
      Assert.Contains(": <color=#FFC34D>1 2.5 0</color>", Show("General", "Spot", new Vector3(1, 2.5f, 0)));
      Assert.Contains(": <color=#FFC34D>3</color>", Show("General", "Count", 3));
    } finally {
      if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }
  }
}
