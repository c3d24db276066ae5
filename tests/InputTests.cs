/*
 * Drives the library's input layer through simulated key and gamepad presses: the optional gamepad
 * remap, the alternate-interaction control and its prompt, registered control actions,
 * press-length detection and the ZInput extension helpers. ZInput.Press and Release hold controls
 * while Frame.Step advances game time, and each test resets ZInput, its configs and its player in
 * finally.
 */
using System.Linq;
using Bravetix;
using Bravetix.Lib;
using Bravetix.Lib.Controls;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Valheim.SettingsGui;
using Xunit;
using Configs = Bravetix.ModLib.Configs;

namespace ModLib.Tests;

public class InputTests : GameTest {
  private const string AltName = "Bravetix_ModLib_InteractAlt";
  private const string North = "<Gamepad>/buttonNorth", L1 = "<Gamepad>/leftShoulder", LAlt = "<Keyboard>/leftAlt";
  private const string Use = "[<color=yellow><b>$KEY_Use</b></color>] Use";
  /// <summary>
  /// Prompt lines as a hovered target would give them. The game's own alternate line pairs AltPlace
  /// with Use, and the library writes it as its single action.
  /// </summary>
  private const string Alt = "[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] Alt";
  private const string AltNew = "[<color=yellow><b>$KEY_" + AltName + "</b></color>] Alt";

  /// <summary>
  /// xUnit builds a new instance for each test, so this holds the local player from before the
  /// test, and Despawn puts it back.
  /// </summary>
  private readonly Player previous = Player.m_localPlayer;

  /// <summary>
  /// Hover target whose text the tests set. Alt records the alt flag of the last Interact, and
  /// tests clear it to null to see whether a press reached it.
  /// </summary>
  public class Target : MonoBehaviour, Hoverable, Interactable {
    public string Text;
    public bool? Alt;
    public string GetHoverText() => Localization.instance.Localize(Text);
    public bool Interact(Humanoid user, bool hold, bool alt) => (Alt = alt).Value;
  }

  /// <summary>
  /// Without the remap, JoyGP sits on the right stick press. A mod asking for the remap changes
  /// nothing under Never. Under Automatic, JoyGP and JoyRadial move onto North, JoyHide onto dpad
  /// down and JoySit onto start; JoyGP and JoySit become alt keys and JoyChat is removed.
  /// </summary>
  [Fact]
  public void J28_GamepadRemapMovesControlsAndChangesPlay() {
    var player = Game.instance.SpawnPlayer(Vector3.zero);
    try {
      ZInput.InputLayout = InputLayout.buttons_normal;
      ZInput.GamepadActive = true;
      ZInput.instance.Reset();
      Assert.Equal("<Gamepad>/rightStickPress", Path("JoyGP"));
      TestMod.Instance.AsksForRemap = true;
      Configs.GamepadRemapRule.Value = GamepadRemap.RemapRule.Never;
      ZInput.instance.Reset();
      Assert.NotNull(Def("JoyChat"));
      Configs.GamepadRemapRule.Value = GamepadRemap.RemapRule.Automatic;
      ZInput.instance.Reset();
      Assert.Equal([North, North, "<Gamepad>/dpad/down", "<Gamepad>/start"],
        new[] { "JoyGP", "JoyRadial", "JoyHide", "JoySit" }.Select(Path));
      Assert.True(Def("JoyGP").AltKey && Def("JoySit").AltKey);
      Assert.Null(Def("JoyChat"));

      // A 0.6 s hold on North does not open the inventory, but a short tap does. Held together
      // with L1, the tap uses the guardian power instead, setting its 5 s cooldown, and start
      // gives the sit emote only while L1 is held.
      Tap(North, 0.6f);
      InventoryGui.instance.Update();
      Assert.False(InventoryGui.IsVisible());
      Tap(North);
      InventoryGui.instance.Update();
      Assert.True(InventoryGui.IsVisible());
      InventoryGui.instance.Hide();

      player.m_guardianSE = new StatusEffect { m_cooldown = 5f };
      ZInput.Press(L1);
      Tap(North);
      InventoryGui.instance.Update();
      Assert.False(InventoryGui.IsVisible());
      Assert.Equal(5f, player.m_guardianPowerCooldown);
      Tap("<Gamepad>/start");
      player.HandleRadialInput();
      Assert.Equal("sit", player.m_emote);
      ZInput.Release(L1);
      player.m_emote = "";
      Tap("<Gamepad>/start");
      player.HandleRadialInput();
      Assert.Equal("", player.m_emote);

      player.m_buildPieces = new PieceTable();
      Hit("<Gamepad>/dpad/down", player.Update);
      Assert.True(player.m_hideHandItems);

      // With a 1 s radial duration, the radial is still closed after 0.8 s of holding North and
      // open after 1.2 s.
      Configs.GamepadRadialMenuDuration.Value = 1f;
      ZInput.Press(North);
      Frame.Step(0.8f);
      player.HandleRadialInput();
      Assert.False(Hud.instance.m_radialOpen);
      Frame.Step(0.4f);
      player.HandleRadialInput();
      Assert.True(Hud.instance.m_radialOpen);

      ZInput.Release(North);
      Hud.instance.m_radialOpen = false;
      Configs.GamepadRadialMenuDuration.Value = 0.1f;
      Hit(North, () => { Frame.Step(0.25f); player.HandleRadialInput(); });
      Assert.False(Hud.instance.m_radialOpen);
      // With the radial menu off, its control is gone, yet L1 and North still use the guardian
      // power and leave the inventory closed. The cooldown is zeroed first so that the 5 shows a
      // new use.
      Configs.GamepadRadialMenu.Value = false;
      ZInput.instance.Reset();
      Assert.Null(Def("JoyRadial"));
      player.m_guardianPowerCooldown = 0f;
      ZInput.Press(L1);
      Hit(North, InventoryGui.instance.Update);
      Assert.Equal((false, 5f), (InventoryGui.IsVisible(), player.m_guardianPowerCooldown));
    } finally {
      ZInput.Release(L1);
      ZInput.Release(North);
      Hud.instance.m_radialOpen = false;
      TestMod.Instance.AsksForRemap = false;
      Configs.GamepadRemapRule.Value = GamepadRemap.RemapRule.Automatic;
      Configs.GamepadRadialMenu.Value = true;
      Configs.GamepadRadialMenuDuration.Value = 0.5f;
      ZInput.InputLayout = InputLayout.Default;
      ZInput.GamepadActive = false;
      ZInput.instance.Reset();
      Despawn(player);
    }
  }

  /// <summary>
  /// Setting the alt key to Q moves AutoRun from Q to caps lock. On keyboard, then gamepad, then
  /// keyboard again, the prompt's alternate line is rewritten to the library's action, and pressing
  /// its key calls Interact with alt true.
  /// </summary>
  [Fact]
  public void J29_InteractAltRegistersRewritesPromptAndInteracts() {
    var player = Game.instance.SpawnPlayer(Vector3.zero);
    var target = new GameObject("target").AddComponent<Target>();
    player.m_hovering = target.gameObject;
    try {
      Assert.Equal(LAlt, Path(AltName));
      Assert.Equal("<Gamepad>/buttonEast", Path("Joy" + AltName));
      Configs.InteractAltKey.Value = KeyCode.Q;
      ZInput.instance.Reset();
      Assert.Equal(["<Keyboard>/q", "<Keyboard>/capsLock"], new[] { AltName, "AutoRun" }.Select(Path));
      Configs.InteractAltKey.Value = KeyCode.LeftAlt;
      ZInput.instance.Reset();

      foreach (var pad in new[] { false, true, false }) {
        ZInput.GamepadActive = pad;
        Assert.Equal(Text("Chest", Use, AltNew), Crosshair(player, target, "Chest", Alt, Use));
        target.Alt = null;
        Hit(pad ? "<Gamepad>/buttonEast" : LAlt, player.Update);
        Assert.True(target.Alt);
      }
      Assert.Contains("alone fires the alternate interaction", Configs.InteractAltKey.Description.Description);
      // With no key set, the prompt stays as the game wrote it, and a prompt without an alternate
      // line makes the alt key do nothing.
      Configs.InteractAltKey.Value = KeyCode.None;
      Assert.Equal(Text("Chest", Alt, Use), Crosshair(player, target, "Chest", Alt, Use));
      Configs.InteractAltKey.Value = KeyCode.LeftAlt;
      target.Alt = null;
      Crosshair(player, target, "Chest", Use);
      Hit(LAlt, player.Update);
      Assert.Null(target.Alt);

      // Shift with E gives a normal interaction until InteractAltUseShiftE is on.
      ZInput.Press("<Keyboard>/leftShift");
      Hit("<Keyboard>/e", player.Update);
      Assert.False(target.Alt);
      Configs.InteractAltUseShiftE.Value = true;
      Hit("<Keyboard>/e", player.Update);
      Assert.True(target.Alt);
    } finally {
      ZInput.GamepadActive = false;
      ZInput.Release("<Keyboard>/leftShift");
      Configs.InteractAltKey.Value = KeyCode.LeftAlt;
      Configs.InteractAltUseShiftE.Value = false;
      ZInput.instance.Reset();
      Despawn(player);
      Object.Destroy(target.gameObject);
    }
  }

  /// <summary>
  /// The alternate line moves to just below the Use line from either side, and the other lines keep
  /// their order. An AltKeys line with no Use line is rewritten in place, and a prompt without one
  /// is left alone.
  /// </summary>
  [Fact]
  public void InteractAlt_PromptMovesRightUnderThePrimaryOne() {
    var player = Game.instance.SpawnPlayer(Vector3.zero);
    var target = new GameObject("target").AddComponent<Target>();
    player.m_hovering = target.gameObject;
    try {
      Assert.Equal(Text(Use, AltNew), Crosshair(player, target, Use, Alt));
      Assert.Equal(Text("N", Use, AltNew, "X"), Crosshair(player, target, "N", Use, "X", Alt));
      Assert.Equal(Text(Use, AltNew, "X", "Y"), Crosshair(player, target, Use, "X", Alt, "Y"));
      Assert.Equal(Text("X", Use, AltNew), Crosshair(player, target, Alt, "X", Use));
      Assert.Equal(Text(Use, AltNew, "Y"), Crosshair(player, target, Alt, Use, "Y"));
      Assert.Equal(Text("X", AltNew), Crosshair(player, target, "X", Alt.Replace("AltPlace", "AltKeys")));
      Assert.Equal(Text("X", Use), Crosshair(player, target, "X", Use));
    } finally {
      Despawn(player);
      Object.Destroy(target.gameObject);
    }
  }

  /// <summary>
  /// The gamepad button lands under the Joy name and the mouse button under the plain name, which
  /// G, added afterwards, does not replace. A rebindable key takes the f binding stored in
  /// PlayerPrefs over G.
  /// </summary>
  [Fact]
  public void J30_ControlsRegisterAliasTranslateAndRemove() {
    var action = ControlInputs.Create("$button_space");
    var keys = ControlInputs.Create("Keys");
    try {
      action.AddButton(GamepadInput.L1);
      action.AddButton(MouseButton.Right);
      action.AddButton(KeyCode.G);
      Assert.Equal([L1, "<Mouse>/rightButton"], new[] { "Joy" + action.Name, action.Name }.Select(Path));
      PlayerPrefs.SetString("kbmBinding_" + keys.Name, "<Keyboard>/f");
      keys.AddButton(Key.G, rebindable: true);
      Assert.Equal("<Keyboard>/f", Path(keys.Name));
      keys.RemoveButtons();
      keys.AddButton(KeyCode.G);
      Assert.Equal("<Keyboard>/g", Path(keys.Name));

      // ToString gives the name for the active device, with Joy in front on gamepad, until an
      // alias for that device replaces it.
      Assert.Equal(action.Name, action.ToString());
      ZInput.GamepadActive = true;
      Assert.Equal("Joy" + action.Name, action.ToString());
      action.Alias("JoyUse");
      Assert.Equal("JoyUse", action.ToString());
      ZInput.GamepadActive = false;
      action.Alias("Use");
      Assert.Equal("Use", action.ToString());

      // The $button_space label translates to Space under both the action name and its settings_
      // key.
      Localization.instance.SetupLanguage("English");
      Assert.Equal("Space", Localization.instance.m_translations[action.Name]);
      Assert.Equal("Space", Localization.instance.m_translations["settings_" + action.Name.ToLower()]);

      action.RemoveButtons();
      Assert.Null(Def(action.Name) ?? Def("Joy" + action.Name));
    } finally {
      ZInput.GamepadActive = false;
      PlayerPrefs.SetString("kbmBinding_" + keys.Name, "");
      action.RemoveButtons();
      keys.RemoveButtons();
    }
  }

  /// <summary>
  /// A name joins the assembly name with dots as underscores, the label with spaces and punctuation
  /// dropped and cut to 20 characters, and a four-digit counter for each assembly. A second
  /// unlabelled action takes the next number.
  /// </summary>
  [Fact]
  public void Controls_ActionNamesCountPerAssembly() {
    var first = ControlInputs.Create("Open every travel bag now!");
    var second = ControlInputs.Create();
    Assert.Matches(@"^ModLib_Tests_Openeverytravelbagno_\d{4}$", first.Name);
    Assert.Equal($"ModLib_Tests__{int.Parse(first.Name[^4..]) + 1:0000}", second.Name);
    Assert.Equal("xunit_assert_x_0000", new ActionString(typeof(Assert).Assembly, "x").Name);
    Assert.Equal(AltName, InteractAlt.InputAction.Name);
  }

  /// <summary>
  /// A 0.2 s press counts as quick on release and is reported only once. A 0.6 s press counts as
  /// long while held and not as quick when released.
  /// </summary>
  [Fact]
  public void Controls_QuickAndLongPressesAreToldApart() {
    const string west = "<Gamepad>/buttonWest", button = "JoyButtonX";
    try {
      ZInput.Press(west);
      Frame.Step(0.2f);
      Assert.False(ControlInputs.GetButtonPressLong(button));
      ZInput.Release(west);
      Assert.True(ControlInputs.GetButtonPressQuick(button));
      Assert.False(ControlInputs.GetButtonPressQuick(button));
      Frame.Step();
      ZInput.Press(west);
      Frame.Step(0.6f);
      Assert.True(ControlInputs.GetButtonPressLong(button));
      ZInput.Release(west);
      Assert.False(ControlInputs.GetButtonPressQuick(button));
    } finally {
      ZInput.Release(west);
      Frame.Step();
    }
  }

  /// <summary>
  /// AutoRun starts on Q. Remapping to the binding it already has returns false, for both the key
  /// and the repeated gamepad remap. The gamepad remap with altKey stores a matching presentation
  /// entry, and RemoveButton drops the definition with its presentation entries, returning false
  /// the second time.
  /// </summary>
  [Fact]
  public void J43_ZInputExtRemapsRemovesAndBuildsSpriteTags() {
    var zi = ZInput.instance;
    try {
      var def = zi.GetButtonDef("AutoRun");
      Assert.True(def.IsMappedTo(KeyCode.Q));
      Assert.False(def.RemapTo(KeyCode.Q));
      Assert.True(def.RemapTo(KeyCode.Space) && !def.IsMappedTo(KeyCode.E));
      Assert.True(def.RemapTo(KeyCode.LeftAlt) && def.IsMappedTo(KeyCode.LeftAlt));
      Assert.True(def.RemapTo(GamepadInput.L1, altKey: true, showHints: false));
      Assert.False(def.IsMappedTo(KeyCode.Q));
      Assert.Equal(new ZInput.ButtonPresentation("AutoRun", L1, true, false),
        zi.m_presentationButtons[new ZInput.LayoutButton(ZInput.InputLayout, "AutoRun")]);
      Assert.True(def.AltKey);
      Assert.False(def.RemapTo(GamepadInput.L1, altKey: true));
      Assert.True(zi.RemoveButton("AutoRun"));
      Assert.Null(Def("AutoRun"));
      Assert.DoesNotContain(zi.m_presentationButtons.Keys, layout => layout.Name == "AutoRun");
      Assert.False(zi.RemoveButton("AutoRun"));

      // A DualSense picks ps5 sprites, a Switch Pro falls back to xbox, and the PlayStation glyph
      // setting forces ps5 whatever the pad is.
      ZInput.ConnectedGamepadType = GamepadType.DualSense;
      Assert.Equal("<sprite=\"ps5\" name=\"l1\">", zi.GetSpriteTag(GamepadInput.L1));
      ZInput.ConnectedGamepadType = GamepadType.SwitchPro;
      Assert.Equal("xbox", zi.GetGamepadPlatform());
      ZInput.CurrentGlyph = GamepadGlyphs.PlayStation;
      Assert.Equal("ps5", zi.GetGamepadPlatform());
      Assert.Equal("<sprite=\"ps5\" name=\"triangle\">", GamepadInput.JoyButtonY.ToSpriteString());
      Assert.Equal("Left Alt", KeyCode.LeftAlt.ToDisplayText());
    } finally {
      ZInput.CurrentGlyph = GamepadGlyphs.Auto;
      ZInput.ConnectedGamepadType = GamepadType.Unknown;
      zi.Reset();
    }
  }

  private static ZInput.ButtonDef Def(string name) => ZInput.instance.GetButtonDef(name);

  private static string Path(string name) => Def(name).GetActionPath();

  private static string Text(params string[] lines) => Localization.instance.Localize(string.Join("\n", lines));

  /// <summary>
  /// Sets the target's hover lines, lets the HUD redraw the crosshair for the player and returns
  /// the hover text it shows.
  /// </summary>
  private static string Crosshair(Player player, Target target, params string[] lines) {
    target.Text = string.Join("\n", lines);
    Hud.instance.UpdateCrosshair(player, 0f);
    return Hud.instance.m_hoverName.text;
  }

  /// <summary>Holds a control for a while, then releases it in a new frame.</summary>
  private static void Tap(string path, float hold = 0.1f) {
    // The press starts in a fresh frame, so the hold time counts from it.
    Frame.Step();
    ZInput.Press(path);
    Frame.Step(hold);
    ZInput.Release(path);
  }

  /// <summary>Presses a control and runs the game's moment in the frame of the press.</summary>
  private static void Hit(string path, System.Action moment) {
    Frame.Step();
    ZInput.Press(path);
    moment();
    ZInput.Release(path);
  }

  private void Despawn(Player player) {
    Object.Destroy(player.gameObject);
    Player.m_localPlayer = previous;
  }
}
