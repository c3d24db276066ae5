/*
 * Creates named input actions for each calling assembly and registers their keyboard, mouse and
 * gamepad bindings with ZInput. Keyboard and mouse bindings go under Name and gamepad bindings
 * under a "Joy"-prefixed name. Converting an instance to a string returns whichever name fits the
 * device in use at that moment. Instances are grouped by assembly so one assembly's actions can be
 * translated or removed together: construct first, then add buttons or aliases, then call
 * TranslateAll, and finally Shutdown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using UnityEngine;
using UnityEngine.InputSystem.LowLevel;

namespace Bravetix.Lib.Controls;

/// <summary>
///   String structure that can be used in place of a fixed string
/// </summary>
public class ActionString
{
    /// <summary>
    /// Each assembly's list order sets the zero-based index that ends each generated Name.
    /// </summary>
    private static readonly Dictionary<Assembly, List<ActionString>> Instances = new();
    private ZInput.ButtonDef _kbmAlias;
    private ZInput.ButtonDef _joyAlias;
    private readonly string _joyName;
    private string _label = string.Empty;

    /// <summary>
    /// The conversion goes through ToString, so the same instance can give different names
    /// depending on whether a gamepad is active when it is converted.
    /// </summary>
    public static implicit operator string(ActionString input) => input.ToString();

    /// <summary>
    ///   The internal (non-translatable) name of this ActionString
    /// </summary>
    public string Name { get; }

    /// <summary>
    ///   The "display name" for the controls binding menu - localizable text
    /// </summary>
    public string Label
    {
        get => _label.Localize();
        set => _label = value;
    }

    internal ActionString(Assembly assembly, string label = null, string nameOverride = null)
    {
        // \w keeps letters, digits and underscores; every other character becomes "_" in the
        // prefix and is dropped from the suffix, so "My.Mod" gives "My_Mod" and "Open Map!" gives
        // "OpenMap".
        var notAlnum = new Regex("[^\\w]");
        var prefix = notAlnum.Replace(assembly.GetName().Name, "_");
        var suffix = notAlnum.Replace(label ?? string.Empty, "").Truncate(20);
        if (!Instances.TryGetValue(assembly, out var list))
        {
            Instances[assembly] = list = new List<ActionString>();
        }

        // The instance is added before Name is built, so Count - 1 is its own index. A name
        // override still uses up an index.
        list.Add(this);

        if (nameOverride != null)
        {
            Logging<ModLib>.Info($"Using name override: {nameOverride}");
        }

        // For example, the third action of "My.Mod" labelled "Open Map!" becomes
        // "My_Mod_OpenMap_0002".
        Name = nameOverride ?? $"{prefix}_{suffix}_{list.Count - 1:0000}";
        _joyName = $"Joy{Name}";
        Label = label ?? string.Empty;
    }

    private void UpdateLabelTranslations()
    {
        // Label returns localized text, so an empty or whitespace label registers no words.
        if (Label.IsNullOrWhiteSpace()) return;
        Logging<ModLib>.Info($"Update translation: {Name} {Label}");
        Localization.instance.AddWord(Name, Label);
        // The same text is also stored under the lower-cased "settings_" key used by the settings
        // menu.
        Localization.instance.AddWord($"settings_{Name.ToLower()}", Label);
    }

    private static void AddButtonInternal(string name, string path, bool altKey, bool showHints, bool rebindable,
        float repeatDelay, float repeatInterval)
    {
        // The first registration of a name wins; later AddButton calls for that name change
        // nothing.
        if (ZInput.instance.m_buttons.TryGetValue(name, out var def))
        {
            Logging<ModLib>.Info($"Skip existing button: {def.GetActionPath(true)}\t{def.Name}");
            return;
        }

        if (rebindable)
        {
            // Only keyboard and mouse paths are replaced by a saved "kbmBinding_" preference, and
            // only when that preference is not blank.
            if (path.StartsWith("<Keyboard>") || path.StartsWith("<Mouse>"))
            {
                var binding = PlayerPrefs.GetString($"kbmBinding_{name}");
                if (!binding.IsNullOrWhiteSpace()) path = binding;
            }
        }

        Logging<ModLib>.Info($"Add Button: {path}\t{name}");
        ZInput.instance.AddButton(name, path, altKey, showHints, rebindable, repeatDelay, repeatInterval);
    }


    /// <summary>
    ///   Add a gamepad control
    /// </summary>
    public void AddButton(GamepadInput input, bool altKey = false, bool showHints = false,
        bool rebindable = false, float repeatDelay = 0f, float repeatInterval = 0f)
    {
        AddButtonInternal(_joyName, input.Path(), altKey, showHints, rebindable, repeatDelay, repeatInterval);
    }

    /// <summary>
    ///   Add a mouse control
    /// </summary>
    public void AddButton(MouseButton input, bool altKey = false, bool showHints = false,
        bool rebindable = false, float repeatDelay = 0f, float repeatInterval = 0f)
    {
        AddButtonInternal(Name, input.Path(), altKey, showHints, rebindable, repeatDelay, repeatInterval);
    }

    /// <summary>
    ///   Add a keyboard control
    /// </summary>
    public void AddButton(KeyCode input, bool altKey = false, bool showHints = false,
        bool rebindable = false, float repeatDelay = 0f, float repeatInterval = 0f)
    {
        AddButtonInternal(Name, input.Path(), altKey, showHints, rebindable, repeatDelay, repeatInterval);
    }

    /// <summary>
    ///   Add a keyboard control from the modern keyboard/legacy mixed API
    /// </summary>
    public void AddButton(UnityEngine.InputSystem.Key input, bool altKey = false, bool showHints = false,
        bool rebindable = false, float repeatDelay = 0f, float repeatInterval = 0f)
    {
        AddButtonInternal(Name, input.Path(), altKey, showHints, rebindable, repeatDelay, repeatInterval);
    }

    /// <summary>
    ///   Add aliases for this button based on another already-registered button.
    /// </summary>
    /// <param name="existingName">Name of the existing button definition</param>
    public void Alias(string existingName)
    {
        var def = ZInput.instance.GetButtonDef(existingName);
        var path = def.GetActionPath(true);
        // The alias slot is picked from the existing binding's path prefix. Any other prefix
        // leaves both slots unchanged, but the alias is still logged.
        if (path.StartsWith("<Gamepad>"))
        {
            _joyAlias = def;
        }
        else if (path.StartsWith("<Keyboard>") || path.StartsWith("<Mouse>"))
        {
            _kbmAlias = def;
        }

        Logging<ModLib>.Info($"Alias: {def.GetActionPath(true)}\t{existingName} -> {Name}");
    }

    /// <summary>
    /// A stored alias replaces this action's own name for its device type, so callers query the
    /// existing button instead.
    /// </summary>
    public override string ToString() => ZInput.IsGamepadActive()
        ? _joyAlias != null ? _joyAlias.Name : _joyName
        : _kbmAlias != null ? _kbmAlias.Name : Name;

    /// <summary>
    ///   Remove a specific instance of an ActionString from use.
    /// </summary>
    public void RemoveButtons()
    {
        Logging<ModLib>.Info($"Remove ActionString Buttons: {Name}");
        // Both names are removed whether or not a button was ever added under each.
        ZInput.instance.RemoveButton(Name);
        ZInput.instance.RemoveButton(_joyName);
    }

    private static void RemoveAll(Assembly assembly)
    {
        if (!Instances.TryGetValue(assembly, out var list)) return;
        foreach (var value in list)
        {
            value.RemoveButtons();
        }

        // The list is cleared after removal, so a later TranslateAll on the same assembly does
        // nothing.
        list.Clear();
    }

    internal static void Shutdown(Assembly assembly)
    {
        RemoveAll(assembly);
        Instances.Remove(assembly);
    }

    internal static void TranslateAll(Assembly assembly)
    {
        if (!Instances.TryGetValue(assembly, out var list)) return;
        foreach (var value in list)
        {
            value.UpdateLabelTranslations();
        }
    }
}
