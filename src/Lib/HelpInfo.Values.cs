using System.Collections;
using BepInEx.Configuration;

namespace Bravetix.Lib;

/// <summary>
/// How Format shows a config entry's value; each gives null when the entry is not of its kind.
/// </summary>
public partial class HelpInfo {
  private static bool IsBoolean<T>(ConfigEntry<T> config, out string value) {
    value = config.Value is bool enabled ? enabled ? "On" : "Off" : null;
    return value != null;
  }

  /// <summary>
  /// Lists show their items separated by commas, so Format puts them after the text.
  /// </summary>
  private static bool IsEnumerable<T>(ConfigEntry<T> config, out string value) {
    value = config.Value is IEnumerable list and not string ? string.Join(", ", list.Cast<object>()) : null;
    return value != null;
  }

  private static bool IsMouseButton<T>(ConfigEntry<T> config, out string value) {
    value = config.Value is KeyCode key && key.ToString().StartsWith("Mouse") ? key.ToDisplayText() : null;
    return value != null;
  }

  private static bool IsVector3<T>(ConfigEntry<T> config, out string value) {
    value = config.Value is Vector3 v ? $"{v.x:0.##} {v.y:0.##} {v.z:0.##}" : null;
    return value != null;
  }
}
