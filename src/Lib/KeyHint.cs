using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Bravetix.Lib.Controls;
using Object = UnityEngine.Object;

namespace Bravetix.Lib;

/// <summary>
/// Patches the game's key-hint bar so mods can add, hide and relabel their own hints. Each calling
/// assembly keeps its own hints and update callbacks.
/// </summary>
[HarmonyPatch]
public static class KeyHint
{
    /// <summary>
    /// Placeholder in ControlPaths that Set replaces with the hint name to build the child path to
    /// look up.
    /// </summary>
    private const string Section = "_SECTION_";
    /// <summary>
    /// Minimum seconds between two processed updates while no UI is open. With an open UI, every
    /// update is processed.
    /// </summary>
    private const double UpdateDelay = 0.2;
    private static double _lastUpdateTime;
    /// <summary>
    /// Set when a one-frame label has been applied. The next processed update re-localizes the
    /// active hint root and then clears it.
    /// </summary>
    private static bool _isLabelOneFrameDirty;

    /// <summary>
    /// Every public entry point returns early when this config is off, so nothing is created or
    /// changed.
    /// </summary>
    public static bool IsFeatureEnabled => ModLib.Configs.UpdateKeyHints.Value;
    /// <summary>
    /// Resolved in the UpdateHints postfix. It is None when the feature or the hints are off, or
    /// when no hint root is shown. Overloads without a HintType act on this value.
    /// </summary>
    public static HintType ActiveType { get; private set; }
    /// <summary>
    /// Handlers run once on the next processed update and are then dropped. The update postfix sets
    /// it to null after invoking it.
    /// </summary>
    private static event Action? LabelOneFrame;

    /// <summary>
    /// Maps the built-in hints to their child node names under the hint roots. The names vary in
    /// spacing and case, so they must match the node names exactly. A HintName missing here throws
    /// KeyNotFoundException in the overloads that index it.
    /// </summary>
    private static readonly Dictionary<HintName, string> HintNodeNames = new()
    {
        [HintName.Place] = "Place",
        [HintName.CloseBuildMenu] = "Close Build Menu",
        [HintName.Remove] = "Remove",
        [HintName.BuildMenu] = "Build Menu",
        [HintName.AltPlace] = "Alt Place",
        [HintName.Snap] = "Snap",
        [HintName.Copy] = "Copy",

        [HintName.PrimaryAttack] = "PrimaryAttack",
        [HintName.BowDraw] = "BowDraw",
        [HintName.SecondaryAttack] = "Secondary attack",
        [HintName.Block] = "Block",
        [HintName.Dodge] = "Dodge",
        [HintName.Move] = "Move",

        [HintName.ExitMenu] = "ExitMenu",
        [HintName.Use] = "Use",
        [HintName.Split] = "Split",
        [HintName.Drop] = "Drop",
        [HintName.Multicraft] = "Multicraft",
        [HintName.Transfer] = "Transfer",
        [HintName.Look] = "Look",
    };

    /// <summary>
    /// The keyboard hint text sits at Keyboard/&lt;name&gt;/Text. The gamepad hint is a sibling
    /// node named "Text - &lt;name&gt;" directly under Gamepad. Create names the nodes it makes to
    /// fit these paths.
    /// </summary>
    private static readonly string[] ControlPaths =
    [
        $"Keyboard/{Section}/Text",
        $"Gamepad/Text - {Section}"
    ];

    /// <summary>
    /// The gamepad text is "&lt;label&gt;   &lt;mspace...&gt;key&lt;/mspace&gt;". On the Container
    /// root the label sits right of the last '&gt;', so only that trailing part is replaced. On
    /// other roots only the part before the first '&lt;' is replaced.
    /// </summary>
    private static readonly Regex GamepadLabelRight = new("[^>]+$");
    private static readonly Regex GamepadLabelLeft = new("^[^<]+");

    /// <summary>
    /// Keyed by the calling assembly, so each mod's hints and callbacks can be removed together by
    /// RemoveAll.
    /// </summary>
    private static readonly Dictionary<Assembly, KeyHintInstance> Instances = new();

    /// <summary>
    /// Per-assembly state: one callback list per hint type, and the UI pairs that assembly created.
    /// </summary>
    private class KeyHintInstance
    {
        public event Action? UpdateBuildHints;
        public event Action? UpdateCombatHints;
        public event Action? UpdateBowHints;
        public event Action? UpdateInventoryHints;
        public event Action? UpdateContainerHints;
        public event Action? UpdateBarberHints;
        public event Action? UpdateFishingHints;
        public event Action? UpdateRadialHints;

        // Key is the name, value is the Keyboard and Gamepad hint nodes
        public readonly Dictionary<(string, HintType), (GameObject, GameObject)> HintUI = [];

        /// <summary>
        /// Runs the callbacks of every assembly for the current ActiveType only. With None, nothing
        /// runs.
        /// </summary>
        public static void InvokeEvents()
        {
            if (!IsFeatureEnabled) return;
            foreach (var instance in Instances.Values)
            {
                var updateAction = ActiveType switch
                {
                    HintType.None => null,
                    HintType.Build => instance.UpdateBuildHints,
                    HintType.Inventory => instance.UpdateInventoryHints,
                    HintType.Container => instance.UpdateContainerHints,
                    HintType.Combat => instance.UpdateCombatHints,
                    HintType.Bow => instance.UpdateBowHints,
                    HintType.Barber => instance.UpdateBarberHints,
                    HintType.Fishing => instance.UpdateFishingHints,
                    HintType.Radial => instance.UpdateRadialHints,
                    _ => throw new ArgumentOutOfRangeException()
                };
                updateAction?.Invoke();
            }
        }

        
    }

    private static KeyHintInstance GetInstance(Assembly assembly)
    {
        // Creates the entry on first use. A SetEvent call alone is enough to register an assembly.
        return Instances.TryGetValue(assembly, out var instance)
            ? instance
            : Instances[assembly] = new KeyHintInstance();
    }

    /// <summary>
    ///     Create a key hint.
    /// </summary>
    /// <param name="hintType">KeyHint parent</param>
    /// <param name="action">The hint action</param>
    /// <param name="index">Position in the key hint, -1 is the end</param>
    /// <param name="startVisible">Start as visible, defaults to not visible</param>
    public static void Create(HintType hintType, ActionString action, int index = -1, bool startVisible = false)
    {
        // GetCallingAssembly must be read here, in the public method. Read one frame deeper, it
        // would return this library.
        Create(Assembly.GetCallingAssembly(), hintType, action.Name, index, startVisible);
    }

    /// <summary>
    ///     Create a key hint.
    /// </summary>
    /// <param name="hintType">KeyHint parent</param>
    /// <param name="hintName">A built-in hint</param>
    /// <param name="index">Position in the key hint, -1 is the end</param>
    /// <param name="startVisible">Start as visible, defaults to not visible</param>
    public static void Create(HintType hintType, HintName hintName, int index = -1, bool startVisible = false)
    {
        Create(Assembly.GetCallingAssembly(), hintType, HintNodeNames[hintName], index, startVisible);
    }

    /// <summary>
    ///     Create a key hint.
    /// </summary>
    /// <param name="hintType">KeyHint parent</param>
    /// <param name="hintName">The Localization key to add</param>
    /// <param name="index">Position in the key hint, -1 is the end</param>
    /// <param name="startVisible">Start as visible, defaults to not visible</param>
    public static void Create(HintType hintType, string hintName, int index = -1, bool startVisible = false)
    {
        Create(Assembly.GetCallingAssembly(), hintType, hintName, index, startVisible);
    }

    /// <summary>
    /// Clones the first existing child of each bar as a template, then retargets its text to
    /// "$&lt;name&gt;" and "$KEY_&lt;name&gt;" localization keys.
    /// </summary>
    private static void Create(Assembly assembly, HintType hintType, string hintName, int index = -1,
        bool startVisible = false)
    {
        if (!IsFeatureEnabled) return;
        Logging<ModLib>.Info($"Create KeyHint for {hintType}/{hintName}");
        var root = GetHintRoot(hintType);
        GameObject ui, gamepad;

        // keyboard bars setup
        var keyboardHint = root.transform.Find("Keyboard");
        // The first child must already exist. An empty Keyboard or Gamepad bar throws here.
        ui = Object.Instantiate(keyboardHint.GetChild(0).gameObject, keyboardHint);
        // With -1 or any negative index, the clone stays at the end, where Instantiate put it.
        if (index >= 0) ui.transform.SetSiblingIndex(index);
        ui.name = hintName;
        // change text to Localize your string
        ui.transform.Find("Text").GetComponent<TMP_Text>().text = $"${hintName}";
        // change button's text to Localize custom key/mouse button
        ui.transform.Find("key_bkg/Key").GetComponent<TMP_Text>().text = $"$KEY_{hintName}";
        // Hidden by default. Callers usually show it from a SetEvent callback or with SetVisible.
        ui.SetActive(startVisible);

        // gamepad bars setup
        var gamepadHint = root.transform.Find("Gamepad");
        gamepad = Object.Instantiate(gamepadHint.GetChild(0).gameObject, gamepadHint);
        if (index >= 0) gamepad.transform.SetSiblingIndex(index);
        gamepad.name = $"Text - {hintName}";
        // You need to localize a gamepad/xbox
        gamepad.GetComponent<TMP_Text>().text = hintType == HintType.Container
            ? $"<mspace=0.6em>$KEY_Joy{hintName}</mspace>   ${hintName}"
            : $"${hintName}   <mspace=0.6em>$KEY_Joy{hintName}</mspace>";
        // Gamepad paths go through Transform.Find, where '/' separates levels. Any child name
        // holding '/' could never be found, so '/' is replaced with '-' on every sibling.
        foreach (Transform gamepadChild in gamepadHint)
            gamepadChild.name = gamepadChild.name.Replace("/", "-");
        gamepad.SetActive(startVisible);

        GetInstance(assembly).HintUI.Add((hintName, hintType), (ui, gamepad));
        // Localizes the whole root so the new "$..." keys are turned into text at once.
        Localization.instance.Localize(root.transform);
    }

    /// <summary>
    /// Destroys every node this assembly created and forgets the assembly, including its callbacks.
    /// </summary>
    internal static void RemoveAll(Assembly assembly)
    {
        if (!IsFeatureEnabled) return;

        var instance = GetInstance(assembly);

        // The values are copied to an array first, so the dictionary is not enumerated while it is
        // cleared afterwards.
        foreach (var (uiObject, gamepadObject) in instance.HintUI.Keys.Select(k => instance.HintUI[k])
                     .ToArray())
        {
            Object.Destroy(uiObject);
            Object.Destroy(gamepadObject);
        }

        instance.HintUI.Clear();
        Instances.Remove(assembly);
    }

    /// <summary>
    /// Bow has no root of its own. It shares the combat hints and is told apart only by
    /// GetActiveType.
    /// </summary>
    private static GameObject GetHintRoot(HintType hintType)
    {
        return hintType switch
        {
            HintType.Build => KeyHints.instance.m_buildHints,
            HintType.Combat => KeyHints.instance.m_combatHints,
            HintType.Bow => KeyHints.instance.m_combatHints,
            HintType.Inventory => KeyHints.instance.m_inventoryHints,
            HintType.Container => KeyHints.instance.m_inventoryWithContainerHints,
            HintType.Barber => KeyHints.instance.m_barberHints,
            HintType.Fishing => KeyHints.instance.m_fishingHints,
            HintType.Radial => KeyHints.instance.m_radialHints,
            _ => throw new ArgumentOutOfRangeException(nameof(hintType), hintType, null)
        };
    }

    /// <summary>
    ///     Set a method to be called when the key hints of the given type are updated.
    ///     
    ///     If the key hints are not to your liking, this is for you.
    /// </summary>
    /// <param name="hintType">KeyHint parent</param>
    /// <param name="action">
    ///    The method to be called
    /// </param>
    public static void SetEvent(HintType hintType, Action action)
    {
        // Subscribes the handler under the caller's assembly. The same handler added twice runs
        // twice.
        var ownInstance = GetInstance(Assembly.GetCallingAssembly());

        switch (hintType)
        {
            case HintType.Build:
                ownInstance.UpdateBuildHints += action;
                return;
            case HintType.Combat:
                ownInstance.UpdateCombatHints += action;
                return;
            case HintType.Bow:
                ownInstance.UpdateBowHints += action;
                return;
            case HintType.Inventory:
                ownInstance.UpdateInventoryHints += action;
                return;
            case HintType.Container:
                ownInstance.UpdateContainerHints += action;
                return;
            case HintType.Barber:
                ownInstance.UpdateBarberHints += action;
                return;
            case HintType.Fishing:
                ownInstance.UpdateFishingHints += action;
                return;
            case HintType.Radial:
                ownInstance.UpdateRadialHints += action;
                return;
            case HintType.None:
                throw new ArgumentOutOfRangeException(nameof(hintType), hintType, "Cannot set event for None hint type.");
            default:
                throw new ArgumentOutOfRangeException(nameof(hintType), hintType, "Unknown hint type.");
        }
    }

    /// <summary>
    ///     Set visibility of a specific hint
    /// </summary>
    /// <remarks>Visibility updates take effect the next time Game updates key hints.</remarks>
    /// <param name="action">
    ///     The hint action;
    ///     eg. ZInput.instance.BindButton.Config.Name
    /// </param>
    /// <param name="isVisible">true to show, false to hide</param>
    public static void SetVisible(ActionString action, bool isVisible)
    {
        // ActiveType is None while no hint root is shown, and GetHintRoot throws for None.
        SetVisible(ActiveType, action.Name, isVisible);
    }

    /// <summary>
    ///     Set visibility of a specific hint
    /// </summary>
    /// <remarks>Visibility updates take effect the next time Game updates key hints.</remarks>
    /// <param name="hintName">
    ///     The Localization key to change
    /// </param>
    /// <param name="isVisible">true to show, false to hide</param>
    public static void SetVisible(HintName hintName, bool isVisible)
    {
        SetVisible(HintNodeNames[hintName], isVisible);
    }

    /// <summary>
    ///     Set visibility of a specific hint
    /// </summary>
    /// <remarks>Visibility updates take effect the next time Game updates key hints.</remarks>
    /// <param name="hintName">
    ///     The Localization key to change
    /// </param>
    /// <param name="isVisible">true to show, false to hide</param>
    public static void SetVisible(string hintName, bool isVisible)
    {
        SetVisible(ActiveType, hintName, isVisible);
    }

    /// <summary>
    ///     Set visibility of a specific hint
    /// </summary>
    /// <remarks>Visibility updates take effect the next time Game updates key hints.</remarks>
    /// <param name="hintType">KeyHint parent</param>
    /// <param name="hintName">
    ///     The hint affected
    /// </param>
    /// <param name="isVisible">true to show, false to hide</param>
    public static void SetVisible(HintType hintType, HintName hintName, bool isVisible)
    {
        SetVisible(hintType, HintNodeNames[hintName], isVisible);
    }

    /// <summary>
    ///     Set visibility of a specific hint
    /// </summary>
    /// <remarks>Visibility updates take effect the next time Game updates key hints.</remarks>
    /// <param name="hintType">KeyHint parent</param>
    /// <param name="hintName">
    ///     The Localization key to change
    /// </param>
    /// <param name="isVisible">true to show, false to hide</param>
    public static void SetVisible(HintType hintType, string hintName, bool isVisible)
    {
        Set(hintType, hintName, isVisible, null);
    }

    /// <summary>
    ///     Set label of a specific action
    /// </summary>
    /// <remarks>Label updates take effect the next time Game updates key hints.</remarks>
    /// <param name="action">
    ///     The hint action;
    ///     eg. ZInput.instance.BindButton.Config.Name
    /// </param>
    /// <param name="label">The Localization key to use</param>
    public static void SetLabel(ActionString action, string label)
    {
        SetLabel(ActiveType, action.Name, label);
    }

    /// <summary>
    ///     Set label of a specific hint
    /// </summary>
    /// <remarks>Label updates take effect the next time Game updates key hints.</remarks>
    /// <param name="hintName">The Localization key in to change</param>
    /// <param name="label">
    ///     The Localization key to use
    /// </param>
    public static void SetLabel(HintName hintName, string label)
    {
        SetLabel(HintNodeNames[hintName], label);
    }

    /// <summary>
    ///     Set label of a specific hint
    /// </summary>
    /// <remarks>Label updates take effect the next time Game updates key hints.</remarks>
    /// <param name="hintName">The Localization key in to change</param>
    /// <param name="label">
    ///     The Localization key to use
    /// </param>
    public static void SetLabel(string hintName, string label)
    {
        SetLabel(ActiveType, hintName, label);
    }

    /// <summary>
    ///     Set label of a specific hint
    /// </summary>
    /// <remarks>Label updates take effect the next time Game updates key hints.</remarks>
    /// <param name="hintType">KeyHint parent</param>
    /// <param name="hintName">The hint affected</param>
    /// <param name="label">
    ///     The Localization key to use
    /// </param>
    public static void SetLabel(HintType hintType, HintName hintName, string label)
    {
        SetLabel(hintType, HintNodeNames[hintName], label);
    }

    /// <summary>
    ///     Set label of a specific hint
    /// </summary>
    /// <remarks>Label updates take effect the next time Game updates key hints.</remarks>
    /// <param name="hintType">KeyHint parent</param>
    /// <param name="hintName">The Localization key in to change</param>
    /// <param name="label">
    ///     The Localization key to use
    /// </param>
    public static void SetLabel(HintType hintType, string hintName, string label)
    {
        // A label change always makes the hint visible.
        Set(hintType, hintName, true, label);
    }

    /// <summary>
    ///     Set label of a specific hint for one frame
    /// </summary>
    /// <remarks>The call will automatically be dispatched in the next update</remarks>
    /// <param name="hintName">The hint affected</param>
    /// <param name="label">
    ///     The Localization key to use
    /// </param>
    public static void SetLabelOneFrame(HintName hintName, string label)
    {
        SetLabelOneFrame(HintNodeNames[hintName], label);
    }

    /// <summary>
    ///     Call SetLabel for the one frame
    /// </summary>
    /// <remarks>The call will automatically be dispatched in the next update</remarks>
    /// <param name="hintName">The Localization key in to change</param>
    /// <param name="label">
    ///     The Localization key to use
    /// </param>
    public static void SetLabelOneFrame(string hintName, string label)
    {
        if (!IsFeatureEnabled) return;
        // The handler does not run now. It is queued, so the label is applied after this frame's
        // callbacks, with ActiveType current.
        LabelOneFrame += () =>
        {
            SetLabel(hintName, label);
            _isLabelOneFrameDirty = true;
        };
    }

    /// <summary>
    /// Applies visibility and an optional label to both the keyboard and the gamepad node.
    /// searchPaths limits this to one path for the recursive Copy case.
    /// </summary>
    private static void Set(HintType hintType, string hintName, bool isVisible, string? label,
        string[]? searchPaths = null)
    {
        if (!IsFeatureEnabled) return;
        foreach (var controlPath in searchPaths ?? ControlPaths)
        {
            var isGamepad = controlPath.StartsWith("Gamepad");

            // On gamepad, Copy has two nodes. The one shown depends on
            // ZInput.IsNonClassicFunctionality, and the other is hidden. The return skips the
            // paths after this one, though Gamepad is already the last default path.
            if (isGamepad && hintName == "Copy")
            {
                Set(hintType, "Copy Alt1-2", isVisible && ZInput.IsNonClassicFunctionality(),
                    label, [controlPath]);
                Set(hintType, "Copy Default", isVisible && !ZInput.IsNonClassicFunctionality(),
                    label, [controlPath]);
                return;
            }

            var path = controlPath.Replace(Section, hintName);

            var hintRoot = GetHintRoot(hintType);
            var hintNode = hintRoot.transform.Find(path);
            // A missing node is skipped, and the paths after it are still set.
            if (!hintNode)
            {
                Logging<ModLib>.Warning($"{hintName} node not found: {path}");
                continue;
            }

            if (isGamepad)
            {
                if (label != null)
                {
                    var regex = hintType == HintType.Container ? GamepadLabelRight : GamepadLabelLeft;
                    var hintText = hintNode.GetComponent<TMP_Text>();
                    hintText.text = regex.Replace(hintText.text, label);
                }

                hintNode.gameObject.SetActive(isVisible);
            }
            else
            {
                // The keyboard path ends at the Text child. The label and the visibility apply to
                // its parent hint entry.
                if (label != null)
                    hintNode.parent.Find("Text").GetComponent<TMP_Text>().text = label;
                hintNode.parent.gameObject.SetActive(isVisible);
            }
        }
    }

    // Called after KeyHints.UpdateHints
    // Use the PostFix to make sure that the Key Hints are visible/correct
    [HarmonyPostfix]
    [HarmonyPatch(typeof(KeyHints), nameof(KeyHints.UpdateHints))]
    private static void KeyHints_UpdateHints()
    {
        if (!IsFeatureEnabled) return;

        // Don't process anything if key hints are disabled
        if (!KeyHints.instance.m_keyHintsEnabled)
        {
            ActiveType = HintType.None;
            return;
        }

        // Don't do any more than what is already being done
        if (!UI.IsOpen && Time.timeAsDouble < _lastUpdateTime + UpdateDelay) return;

        // The timer only advances on processed updates. Skipped updates keep the last processed
        // ActiveType.
        _lastUpdateTime = Time.timeAsDouble;
        ActiveType = GetActiveType();

        // Runs before this frame's LabelOneFrame handlers, so it re-localizes labels set on the
        // previous processed update. Texts like "$key" are then turned into words.
        if (_isLabelOneFrameDirty && ActiveType != HintType.None)
        {
            var hintRoot = GetHintRoot(ActiveType);
            Localization.instance.ReLocalizeVisible(hintRoot.transform);
            _isLabelOneFrameDirty = false;
        }

        KeyHintInstance.InvokeEvents();

        // Invoked after the callbacks, so one-frame labels override what the callbacks set this
        // update.
        LabelOneFrame?.Invoke();
        LabelOneFrame = null;
    }

    /// <summary>
    /// The first active root wins, in this order. Build is checked before Inventory and Container.
    /// </summary>
    private static HintType GetActiveType()
    {
        if (KeyHints.instance.m_buildHints.activeSelf) return HintType.Build;
        if (KeyHints.instance.m_inventoryHints.activeSelf) return HintType.Inventory;
        if (KeyHints.instance.m_inventoryWithContainerHints.activeSelf) return HintType.Container;
        // Ranged weapons get Bow callbacks, but they edit the same combat root.
        if (KeyHints.instance.m_combatHints.activeSelf)
            return Player.m_localPlayer.IsUsingRangedWeapon()
                ? HintType.Bow
                : HintType.Combat;
        if (KeyHints.instance.m_fishingHints.activeSelf) return HintType.Fishing;
        if (KeyHints.instance.m_barberHints.activeSelf) return HintType.Barber;
        if (KeyHints.instance.m_radialHints.activeSelf) return HintType.Radial;
        return HintType.None;
    }
}
