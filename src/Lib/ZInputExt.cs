/*
 * Extends the game's ZInput in three ways: it turns keys, mouse buttons and gamepad inputs into
 * binding path strings, it removes or remaps button definitions and rebuilds their presentation
 * entries, and it builds sprite tags for gamepad glyphs. Presentation entries are keyed by layout
 * button and found by matching the button's name, so removing or remapping a button touches every
 * layout with that name. Both RemapTo overloads resolve the input to a path and hand it to
 * RemapToPath.
 */
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Valheim.SettingsGui;
using Bravetix.Lib.Controls;

namespace Bravetix.Lib;

public static class ZInputExt {

  public static string Path(this GamepadInput g) {
    // The map's indexer throws for an input that has no path entry.
    return ZInput.s_gamepadInputPathMap[g];
  }

  public static string Path(this MouseButton m) {
    return ZInput.MouseButtonToPath(m);
  }

  public static string Path(this KeyCode k) {
    return ZInput.KeyCodeToPath(k);
  }

  public static string Path(this Key k) {
    return ZInput.KeyToPath(k);
  }

  private static ZInput.LayoutButton[] GetLayouts(this ZInput.ButtonDef def) {
    // Scans every presentation key by name and logs the count on each call.
    var result = ZInput.instance.m_presentationButtons.Keys.Where(layout => layout.Name == def.Name).ToArray();
    Info($"Button {def.Name}, layouts: {result.Length}");
    return result;
  }

  private static ZInput.ButtonPresentation GetPresentation(this ZInput.LayoutButton layout) {
    return ZInput.instance.m_presentationButtons[layout];
  }

  private static ZInput.ButtonPresentation[] GetPresentations(this ZInput.ButtonDef def) {
    var result = ZInput.instance.m_presentationButtons.Values
      .Where(p => p.Name == def.Name).ToArray();
    Info($"Button {def.Name}, layouts: {result.Length}");
    return result;
  }

  internal static void UpdatePresentation(this ZInput.ButtonDef def,
    string path = null, bool? altKey = null, bool? showHints = null) {
    // With nothing to change, returns before touching the definition or scanning layouts.
    if (path == null && altKey == null && showHints == null) {
      return;
    }

    def.AltKey = altKey ?? def.AltKey;

    foreach (var layout in def.GetLayouts()) {
      var p = layout.GetPresentation();
      // GetLayouts returns an array, so replacing dictionary values inside this loop disturbs no
      // live enumeration; each null argument keeps the old entry's value.
      ZInput.instance.m_presentationButtons[layout] = new(p.Name,
        path ?? p.Path,
        altKey ?? p.AltKey,
        showHints ?? p.ShowHints);
    }
  }

  public static ZInput.ButtonDef GetButtonDef(this ZInput self, ActionString actionString) {
    return self.GetButtonDef(actionString.Name);
  }

  public static bool RemoveButton(this ZInput self, string name) {
    if (!self.m_buttons.TryGetValue(name, out var def)) {
      return false;
    }

    Info($"Remove Button: {name}", 1);
    // Unsubscribes before dropping the definition; the layouts are still found afterwards because
    // GetLayouts matches presentation entries by name, not through m_buttons.
    self.UnsubscribeButton(def);
    self.m_buttons.Remove(def.Name);

    foreach (var layout in def.GetLayouts()) {
      self.m_presentationButtons.Remove(layout);
    }

    return true;
  }

  private static bool RemapToPath(this ZInput.ButtonDef self, string newPath, bool? altKey = null,
    bool? showHints = null, bool? rebindable = null, float? repeatDelay = null, float? repeatInterval = null) {
    // Reports no change only when the path matches exactly (ordinal, unlike IsMappedTo) and every
    // given option matches too; showHints must match on all presentations, and the two floats
    // compare with Mathf.Approximately.
    if (self.GetActionPath() == newPath) {
      if ((altKey == null || altKey == self.AltKey) &&
        (showHints == null || self.GetPresentations().All(p => p.ShowHints == showHints)) &&
        (rebindable == null || rebindable == self.Rebindable) &&
        (repeatDelay == null || Mathf.Approximately(repeatDelay.Value, self.m_repeatDelay)) &&
        (repeatInterval == null || Mathf.Approximately(repeatInterval.Value, self.m_repeatInterval))) {
        // Remap is the same, so return false to signal nothing was done
        return false;
      }
    }

    // Remap
    self.Rebind(newPath);
    // A non-null path means the presentations are always rebuilt here.
    self.UpdatePresentation(newPath, altKey, showHints);
    if (rebindable != null) {
      self.Rebindable = rebindable.Value;
    }

    if (repeatDelay != null) {
      self.m_repeatDelay = repeatDelay.Value;
    }

    if (repeatInterval != null) {
      self.m_repeatInterval = repeatInterval.Value;
    }

    return true;
  }

  /// <summary>
  /// True when the button's path is the key's path, whatever the case.
  /// </summary>
  public static bool IsMappedTo(this ZInput.ButtonDef def, KeyCode input) {
    return string.Equals(def.GetActionPath(), input.Path(), StringComparison.OrdinalIgnoreCase);
  }

  public static bool RemapTo(this ZInput.ButtonDef def, KeyCode newInput,
    bool? altKey = null, bool? showHints = null, bool? rebindable = null,
    float? repeatDelay = null, float? repeatInterval = null) {
    return def.RemapToPath(newInput.Path(), altKey, showHints, rebindable, repeatDelay, repeatInterval);
  }

  public static bool RemapTo(this ZInput.ButtonDef def, GamepadInput newInput,
    bool? altKey = null, bool? showHints = null, bool? rebindable = null,
    float? repeatDelay = null, float? repeatInterval = null) {
    return def.RemapToPath(newInput.Path(), altKey, showHints, rebindable, repeatDelay, repeatInterval);
  }

  public static string GetGamepadPlatform(this ZInput zi) {
    // Auto follows the connected pad: DualSense and DualShock map to "ps5", while a Switch Pro or
    // any other pad maps to "xbox"; an unrecognized glyph setting also falls back to "xbox".
    return ZInput.CurrentGlyph switch {
      GamepadGlyphs.Auto => ZInput.ConnectedGamepadType switch {
        GamepadType.SwitchPro => "xbox",
        GamepadType.DualSense or GamepadType.DualShock => "ps5",
        _ => "xbox",
      },
      GamepadGlyphs.Xbox => "xbox",
      GamepadGlyphs.PlayStation => "ps5",
      _ => "xbox",
    };
  }

  public static string GetGamepadSpriteName(this ZInput zi, GamepadInput gamepadInput, string platform) {
    // The input maps to a path, the path to a key, and then key and platform index the sprite
    // table; a missing entry throws.
    var key = zi.MapKeyFromPath(ZInput.s_gamepadInputPathMap[gamepadInput]);
    return ZInput.s_gamepadSpriteMap[key][platform];
  }

  public static string GetSpriteTag(this ZInput zi, GamepadInput gamepadInput) {
    var platform = zi.GetGamepadPlatform();
    var name = zi.GetGamepadSpriteName(gamepadInput, platform);
    // For platform "ps5" and sprite name N this yields <sprite="ps5" name="N">.
    return $"<sprite=\"{platform}\" name=\"{name}\">";
  }
}
