// Stand-in for Valheim's input and language parts (the game, a host program): ZInput keeps buttons
// bound to control paths and the host presses paths; Localization resolves $words from its table and
// $KEY_<button> from the bound key.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Valheim.SettingsGui;

public enum GamepadInput {
  None, ButtonSouth, ButtonEast, ButtonWest, JoyButtonY, JoyButtonDown, JoyButtonStart, JoyButtonSelect,
  JoyLStickPress, JoyRStickPress, L1, R1, L2, R2,
}

public enum InputLayout { Default, buttons_normal, trigger_swapped }

public enum GamepadType { Unknown, Xbox, DualShock, DualSense, SwitchPro }

namespace Valheim.SettingsGui {
  public enum GamepadGlyphs { Auto, Xbox, PlayStation }
}

public static class PlayerController {
  public static float m_takeInputDelay;

  public static void SetTakeInputDelay(float delayTime) => m_takeInputDelay = delayTime;
}

public class ZInput {
  public static ZInput instance { get; private set; }
  public static bool GamepadActive { get; set; }
  public static InputLayout InputLayout { get; set; }
  public static bool SwapTriggers { get; set; }
  public static GamepadGlyphs CurrentGlyph { get; set; }
  public static GamepadType ConnectedGamepadType { get; set; }
  public static Vector3 pointerPosition { get; set; }

  public static readonly Dictionary<GamepadInput, string> s_gamepadInputPathMap = new() {
    [GamepadInput.ButtonSouth] = "<Gamepad>/buttonSouth",
    [GamepadInput.ButtonEast] = "<Gamepad>/buttonEast",
    [GamepadInput.ButtonWest] = "<Gamepad>/buttonWest",
    [GamepadInput.JoyButtonY] = "<Gamepad>/buttonNorth",
    [GamepadInput.JoyButtonDown] = "<Gamepad>/dpad/down",
    [GamepadInput.JoyButtonStart] = "<Gamepad>/start",
    [GamepadInput.JoyButtonSelect] = "<Gamepad>/select",
    [GamepadInput.JoyLStickPress] = "<Gamepad>/leftStickPress",
    [GamepadInput.JoyRStickPress] = "<Gamepad>/rightStickPress",
    [GamepadInput.L1] = "<Gamepad>/leftShoulder",
    [GamepadInput.R1] = "<Gamepad>/rightShoulder",
    [GamepadInput.L2] = "<Gamepad>/leftTrigger",
    [GamepadInput.R2] = "<Gamepad>/rightTrigger",
  };

  /// <summary>Sprite names per gamepad key and glyph platform.</summary>
  public static readonly Dictionary<string, Dictionary<string, string>> s_gamepadSpriteMap = new() {
    ["ButtonSouth"] = new() { ["xbox"] = "a", ["ps5"] = "cross" },
    ["ButtonEast"] = new() { ["xbox"] = "b", ["ps5"] = "circle" },
    ["ButtonWest"] = new() { ["xbox"] = "x", ["ps5"] = "square" },
    ["JoyButtonY"] = new() { ["xbox"] = "y", ["ps5"] = "triangle" },
    ["L1"] = new() { ["xbox"] = "lb", ["ps5"] = "l1" },
    ["R1"] = new() { ["xbox"] = "rb", ["ps5"] = "r1" },
    ["JoyLStickPress"] = new() { ["xbox"] = "ls", ["ps5"] = "l3" },
  };

  private static readonly string[] DefaultButtons = [
    "Use", "<Keyboard>/e", "JoyUse", "<Gamepad>/buttonSouth",
    "AltPlace", "<Keyboard>/leftShift", "JoyAltPlace", "<Gamepad>/leftStickPress",
    "AltKeys", "<Keyboard>/leftCtrl", "JoyAltKeys", "<Gamepad>/leftShoulder",
    "AutoRun", "<Keyboard>/q", "Inventory", "<Keyboard>/tab", "AltDodge", "", "MouseRight", "<Mouse>/rightButton",
    "JoyButtonY", "<Gamepad>/buttonNorth", "JoyButtonB", "<Gamepad>/buttonEast", "JoyButtonX", "<Gamepad>/buttonWest",
    "JoyLTrigger", "<Gamepad>/leftTrigger", "JoyRTrigger", "<Gamepad>/rightTrigger",
    "JoyLBumper", "<Gamepad>/leftShoulder", "JoyRBumper", "<Gamepad>/rightShoulder", "JoyLStick", "<Gamepad>/leftStickPress",
    "JoyGP", "<Gamepad>/rightStickPress", "JoyCrouch", "<Gamepad>/rightStickPress", "JoyHide", "<Gamepad>/dpad/up",
    "JoySit", "<Gamepad>/select", "JoyChat", "<Gamepad>/start", "JoyRadial", "<Gamepad>/dpad/left",
    "JoyRadialInteract", "<Gamepad>/buttonSouth", "JoyRadialBack", "<Gamepad>/buttonEast",
    "JoyRadialClose", "<Gamepad>/start", "JoyRadialSecondaryInteract", "<Gamepad>/buttonWest",
  ];

  private static readonly HashSet<string> PressedPaths = new();

  public readonly Dictionary<string, ButtonDef> m_buttons = new();
  public readonly Dictionary<LayoutButton, ButtonPresentation> m_presentationButtons = new();

  public static void Initialize() {
    instance = new ZInput();
    instance.Reset();
  }

  /// <summary>Sets the button map back to the game's defaults, as at start-up and when the controls are reset.</summary>
  public void Reset() {
    m_buttons.Clear();
    m_presentationButtons.Clear();
    for (var i = 0; i < DefaultButtons.Length; i += 2) AddButton(DefaultButtons[i], DefaultButtons[i + 1]);
  }

  public ButtonDef AddButton(string name, string path, bool altKey = false, bool showHints = true, bool rebindable = true,
    float repeatDelay = 0f, float repeatInterval = 0f) {
    var def = new ButtonDef(name, path) {
      AltKey = altKey, Rebindable = rebindable, m_repeatDelay = repeatDelay, m_repeatInterval = repeatInterval,
    };
    m_buttons[name] = def;
    m_presentationButtons[new LayoutButton(InputLayout, name)] = new ButtonPresentation(name, path, altKey, showHints);
    return def;
  }

  public ButtonDef GetButtonDef(string name) => m_buttons.GetValueOrDefault(name);

  public void UnsubscribeButton(ButtonDef def) => def.Release();

  public string MapKeyFromPath(string path) => s_gamepadInputPathMap.FirstOrDefault(pair => pair.Value == path).Key.ToString();

  public string GetBoundActionString(GamepadInput input) => MapKeyFromPath(s_gamepadInputPathMap[input]);

  /// <summary>The bound key as the game shows it: a sprite tag for gamepad keys, the key's name otherwise.</summary>
  public string GetBoundKeyString(string name) {
    var path = GetButtonDef(name)?.GetActionPath() ?? "";
    if (!path.StartsWith("<Gamepad>")) return path.Length == 0 ? "" : path[(path.LastIndexOf('/') + 1)..].ToUpperInvariant();
    var key = MapKeyFromPath(path);
    // This stub always uses the Xbox sprite set, whatever CurrentGlyph or ConnectedGamepadType
    // hold, while the game picks the glyphs that match the gamepad in use.
    return s_gamepadSpriteMap.TryGetValue(key, out var sprites) ? $"<sprite=\"xbox\" name=\"{sprites["xbox"]}\">" : key;
  }

  public static bool IsGamepadActive() => GamepadActive;
  public static bool IsNonClassicFunctionality() => InputLayout != InputLayout.Default;

  public static bool GetButton(string name) => Find(name)?.m_pressed == true;
  public static bool GetButtonDown(string name) => Find(name) is { m_pressed: true } def && def.m_pressedFrame == Time.frameCount;
  public static bool GetButtonUp(string name) => Find(name) is { m_pressed: false } def && def.m_releasedFrame == Time.frameCount;
  public static float GetButtonPressedTimer(string name) => Find(name) is { m_pressed: true } def ? Time.time - def.m_pressedTime : 0f;
  public static float GetButtonLastPressedTimer(string name) => Find(name)?.m_lastPressedTimer ?? 0f;

  public static void ResetButtonStatus(string name) {
    if (Find(name) is not { } def) return;
    def.m_pressedFrame = def.m_releasedFrame = -1;
    def.m_lastPressedTimer = 0f;
  }

  public static bool GetKey(KeyCode key) => PressedPaths.Contains(KeyCodeToPath(key));

  /// <summary>The host presses a control path; every button bound to it is pressed.</summary>
  public static void Press(string path) {
    PressedPaths.Add(path);
    foreach (var def in instance.m_buttons.Values.Where(def => def.GetActionPath() == path && !def.m_pressed)) {
      def.m_pressed = true;
      def.m_pressedTime = Time.time;
      def.m_pressedFrame = Time.frameCount;
    }
  }

  public static void Release(string path) {
    PressedPaths.Remove(path);
    foreach (var def in instance.m_buttons.Values.Where(def => def.GetActionPath() == path)) def.Release();
  }

  public static string KeyCodeToPath(KeyCode key) => key switch {
    KeyCode.Mouse0 => "<Mouse>/leftButton",
    KeyCode.Mouse1 => "<Mouse>/rightButton",
    KeyCode.Mouse2 => "<Mouse>/middleButton",
    KeyCode.LeftControl => "<Keyboard>/leftCtrl",
    KeyCode.RightControl => "<Keyboard>/rightCtrl",
    KeyCode.Return => "<Keyboard>/enter",
    _ => "<Keyboard>/" + char.ToLowerInvariant(key.ToString()[0]) + key.ToString()[1..],
  };

  public static string KeyToPath(Key key) => "<Keyboard>/" + char.ToLowerInvariant(key.ToString()[0]) + key.ToString()[1..];

  public static string MouseButtonToPath(MouseButton button) => button switch {
    MouseButton.Left => "<Mouse>/leftButton",
    MouseButton.Right => "<Mouse>/rightButton",
    MouseButton.Middle => "<Mouse>/middleButton",
    _ => "<Mouse>/" + char.ToLowerInvariant(button.ToString()[0]) + button.ToString()[1..] + "Button",
  };

  private static ButtonDef Find(string name) => instance?.GetButtonDef(name);

  public class ButtonDef {
    private string m_path;
    public string Name { get; }
    public bool AltKey { get; set; }
    public bool Rebindable { get; set; }
    public float m_repeatDelay;
    public float m_repeatInterval;
    internal bool m_pressed;
    internal float m_pressedTime, m_lastPressedTimer;
    internal int m_pressedFrame = -1, m_releasedFrame = -1;

    public ButtonDef(string name, string path) {
      Name = name;
      m_path = path;
    }

    public string GetActionPath(bool overridePath = false) => m_path;

    public void Rebind(string newPath) {
      Release();
      m_path = newPath;
    }

    internal void Release() {
      if (!m_pressed) return;
      m_pressed = false;
      m_releasedFrame = Time.frameCount;
      m_lastPressedTimer = Time.time - m_pressedTime;
    }
  }

  public record LayoutButton(InputLayout Layout, string Name);

  public record ButtonPresentation(string Name, string Path, bool AltKey, bool ShowHints);
}

public class Localization {
  private static readonly Regex Word = new(@"\$([A-Za-z0-9_]+)");

  /// <summary>
  /// This stub's table has only a few entries, far fewer than the game's English texts, so most
  /// $words resolve to their bracketed key here.
  /// </summary>
  private static readonly Dictionary<string, string> English = new() {
    ["button_mouse0"] = "Left mouse button",
    ["button_mouse1"] = "Right mouse button",
    ["button_mouse2"] = "Middle mouse button",
    ["menu_none"] = "None",
    ["button_space"] = "Space",
    ["button_return"] = "Enter",
    ["button_lshift"] = "Left Shift",
    ["button_rshift"] = "Right Shift",
    ["button_lalt"] = "Left Alt",
    ["button_ralt"] = "Right Alt",
    ["button_lctrl"] = "Left Ctrl",
    ["button_rctrl"] = "Right Ctrl",
    ["msg_turretotherammo"] = "Already loaded with",
  };

  private static Localization m_instance;

  public static Localization instance {
    get {
      if (m_instance != null) return m_instance;
      m_instance = new Localization();
      m_instance.SetupLanguage("English");
      return m_instance;
    }
  }

  public readonly Dictionary<string, string> m_translations = new();

  /// <summary>
  /// The language argument is ignored in this stub, and the English table is always loaded; the
  /// game loads the texts of the language it is given.
  /// </summary>
  public bool SetupLanguage(string language) {
    m_translations.Clear();
    foreach (var (key, text) in English) m_translations[key] = text;
    return true;
  }

  public void AddWord(string key, string text) => m_translations[key] = text;

  /// <summary>A gamepad key shows as a bare sprite tag, without the yellow bold brackets written around it.</summary>
  public string Localize(string text) => Word.Replace(text, match => Translate(match.Groups[1].Value))
    .Replace("[<color=yellow><b><sprite=", "<sprite=").Replace("\"></b></color>]", "\">");

  public string Localize(string text, params string[] words) {
    for (var i = 0; i < words.Length; i++) text = text.Replace("$" + (i + 1), Localize(words[i]));
    return Localize(text);
  }

  public void Localize(Transform root) {
    foreach (var text in root.GetComponentsInChildren<TMP_Text>()) text.text = Localize(text.text);
  }

  public void ReLocalizeVisible(Transform root) {
    foreach (var text in root.GetComponentsInChildren<TMP_Text>().Where(text => text.isActiveAndEnabled)) {
      text.text = Localize(text.text);
    }
  }

  private string Translate(string word) {
    if (!word.StartsWith("KEY_")) return m_translations.TryGetValue(word, out var text) ? text : "[" + word + "]";
    var button = word[4..];
    if (ZInput.IsGamepadActive() && ZInput.instance.GetButtonDef("Joy" + button) != null) button = "Joy" + button;
    return ZInput.instance.GetBoundKeyString(button);
  }
}
