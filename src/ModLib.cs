/*
 * Sets up the library's own plug-in when Unity wakes it: the base Awake runs first, then the
 * settings are bound, then this assembly's patches are applied, and last the alternate interact
 * input is registered. The order matters because the base Awake stores the instance, points the
 * shared config binder at this plug-in's file and creates the Harmony object named by the GUID,
 * and both Define and PatchAll depend on that. Configs holds each setting in a static field that
 * stays null until Define runs, and classes such as Logging and BravetixMod read those fields. A
 * static flag records when the application starts quitting.
 */
using BepInEx.Configuration;
using Bravetix.Lib.Config;
using Bravetix.Lib.Controls;
using LibConfig = Bravetix.Lib.Config.Config;

namespace Bravetix;

/// <summary>
/// The plug-in: binds the library's settings, applies every patch of this assembly and registers the
/// alternate interact input.
/// </summary>
[BepInPlugin(GUID, "ModLib", "1.0.0")]
public class ModLib : BravetixMod<ModLib> {
  /// <summary>
  /// This is also the id of the plug-in's Harmony object, since BravetixMod.Awake names it after
  /// the metadata GUID that this attribute sets, so the patches owned by this id are the library's.
  /// </summary>
  public const string GUID = "Bravetix.ModLib";

  /// <summary>
  /// Set once the application starts quitting, while the game's objects are being torn down.
  /// </summary>
  public static bool IsApplicationQuit { get; private set; }

  /// <summary>
  /// Goes through Logging, so it writes nothing until EnableLogging is bound and switched on;
  /// because it is declared new, the name Info inside this class means this method, not the
  /// inherited plug-in Info property.
  /// </summary>
  public static new void Info(string text, int indent = 0) => Logging<ModLib>.Info(text, indent);

  protected override void Awake() {
    // Must come first: without it Define would bind into whatever file the binder last pointed at,
    // and Harmony would still be null for PatchAll.
    base.Awake();
    Configs.Define();
    // Applies every patch class of this assembly, including BravetixMod's GameMoments hooks that
    // serve all Bravetix mods; they belong to ModLib's Harmony id, so the UnpatchAll in OnDestroy
    // removes them together with ModLib.
    Harmony.PatchAll(typeof(ModLib).Assembly);
    InteractAlt.Register();
  }

  /// <summary>
  /// Unity sends this before OnDestroy when quitting, and the example host's Chainloader.Shutdown
  /// sends it before destroying the plug-ins, so the flag is already set while they are torn down.
  /// </summary>
  private void OnApplicationQuit() => IsApplicationQuit = true;

  /// <summary>
  /// The fields are static and shared by all readers; before Define they are null, which is why
  /// Logging.IsEnabled reads EnableLogging with ?. and treats null as off.
  /// </summary>
  internal static class Configs {
    internal static ConfigEntry<bool> EnableLogging;
    internal static ConfigEntry<bool> EnablePrefabLookupCache;
    internal static ConfigEntry<int> ConfigThrashWarningLimit;

    internal static ConfigEntry<bool> ShowHelpInfo;
    internal static ConfigEntry<int> ShowHelpInfoIndex;
    internal static ConfigEntry<string> ShowHelpInfoPrefix;

    internal static ConfigEntry<bool> FixFuelLeak;
    internal static ConfigEntry<bool> FixGamepadDropLTriggerX;
    internal static ConfigEntry<bool> FixFireIsLit;
    internal static ConfigEntry<bool> FixRunAttackStaminaDrain;
    internal static ConfigEntry<bool> FixIconSwapTrophyAndAchievement;
    internal static ConfigEntry<StringList> FixWolfEatMeats;
    internal static ConfigEntry<StringList> RemoveRichTextFromTranslations;

    internal static ConfigEntry<bool> UpdateKeyHints;
    internal static ConfigEntry<GamepadRemap.RemapRule> GamepadRemapRule;
    internal static ConfigEntry<bool> GamepadRadialMenu;
    internal static ConfigEntry<float> GamepadRadialMenuDuration;
    internal static ConfigEntry<KeyCode> InteractAltKey;
    internal static ConfigEntry<bool> InteractAltUseShiftE;

    internal static ConfigEntry<bool> EnableHighlightOutline;
    internal static ConfigEntry<Color> DefaultHighlightColor;

    internal static ConfigEntry<bool> AdminAllowServerCommands;
    internal static ConfigEntry<bool> AdminLoginAutoDevCommandsMode;
    internal static ConfigEntry<bool> AdminLoginAutoGodMode;
    internal static ConfigEntry<bool> AdminLoginAutoGhostMode;
    internal static ConfigEntry<bool> AdminLoginAutoNoCostMode;
    internal static ConfigEntry<KeyCode> AdminMapTeleportKey;
    internal static ConfigEntry<bool> AdminProcessChatSlash;
    internal static ConfigEntry<bool> AdminEnterPrivateAreas;
    internal static ConfigEntry<bool> AdminUnencumberedGods;

    /// <summary>
    /// Each call binds one entry into the current config file; the first argument is true only for
    /// the Admin section's entries and false for all the others.
    /// </summary>
    internal static void Define() {
      EnableLogging = LibConfig.Define(false, "General", "Logging - Enable", false,
        "Write the library's info and debug lines to the log");
      EnablePrefabLookupCache = LibConfig.Define(false, "General", "Prefab lookup cache - Enable", true,
        "Remember prefabs found by name or hash until the next world load");
      ConfigThrashWarningLimit = LibConfig.Define(false, "General", "Config thrash warning limit", 100,
        LibConfig.AcceptRange(0, 100000),
        "Warn when one config text is converted more often than this (0 turns the warning off)");

      ShowHelpInfo = LibConfig.Define(false, "Help", "Help pages - Enable", true,
        "Add each Bravetix mod's help page to the game's help list");
      ShowHelpInfoIndex = LibConfig.Define(false, "Help", "Help pages index", -1,
        "Position of the help pages in the list (-1 adds them at the end, in topic order)");
      ShowHelpInfoPrefix = LibConfig.Define(false, "Help", "Help pages prefix", "Mod:",
        "Text put before each help page's topic");

      FixFuelLeak = LibConfig.Define(false, "Fixes", "Fuel leak - Enable", true,
        "Claim a smelter's or fire's network object before fuelling it, so fuel is not lost");
      FixGamepadDropLTriggerX = LibConfig.Define(false, "Fixes", "Gamepad drop on LTrigger+X - Enable", true,
        "Do not drop the selected item when LTrigger and X are held with no container open");
      FixFireIsLit = LibConfig.Define(false, "Fixes", "Burning area needs a lit fire - Enable", true,
        "A destroyed or inactive fire no longer counts as a burning area");
      FixRunAttackStaminaDrain = LibConfig.Define(false, "Fixes", "Run attack stamina drain - Enable", true,
        "Do not count as running while attacking");
      FixIconSwapTrophyAndAchievement = LibConfig.Define(false, "Fixes", "Trophy and achievement icons - Enable", true,
        "Swap the trophy and achievement icons of the inventory's info panel");
      // The default list is written as one comma-separated text and parsed into three prefab
      // names.
      FixWolfEatMeats = LibConfig.Define(false, "Fixes", "Wolf foods", StringList.Parse("HareMeat, ChickenMeat, SerpentMeat"),
        "Prefab names of the foods that tamed wolves eat as well");
      RemoveRichTextFromTranslations = LibConfig.Define(false, "Fixes", "Translations without rich text", StringList.Empty,
        "Patterns of translation keys whose texts lose their rich text tags");

      UpdateKeyHints = LibConfig.Define(false, "Controls", "Key hints - Enable", true,
        "Let mods add, hide and relabel key hints");
      // With Automatic, BravetixMod.RequireGamepadRemap is true only when some registered mod
      // overrides IsGamepadRemapRequested to return true; Always and Never skip that check, and
      // RequireGamepadRemap reads this value each time it is asked.
      GamepadRemapRule = LibConfig.Define(false, "Controls", "Gamepad remap", GamepadRemap.RemapRule.Automatic,
        "Move the gamepad controls to the extended layout: always, never, or when a loaded mod asks for it");
      GamepadRadialMenu = LibConfig.Define(false, "Controls", "Gamepad radial menu - Enable", true,
        "Keep the radial menu inputs (turning them on again needs a restart)");
      GamepadRadialMenuDuration = LibConfig.Define(false, "Controls", "Gamepad radial menu hold time", 0.5f,
        LibConfig.AcceptRange(0.3f, 3f), "Seconds to hold the button that opens the radial menu");
      InteractAltKey = LibConfig.Define(false, "Controls", "Interact alt key", KeyCode.LeftAlt,
        "Key that alone fires the alternate interaction of the hovered object (None turns it off)");
      InteractAltUseShiftE = LibConfig.Define(false, "Controls", "Interact alt keeps Shift+E", false,
        "Keep the game's Shift+E alternate placement while the interact alt key is set");

      EnableHighlightOutline = LibConfig.Define(false, "Highlight", "Outline - Enable", true,
        "Let mods outline pieces");
      DefaultHighlightColor = LibConfig.Define(false, "Highlight", "Outline colour", Color.yellow,
        "Colour of an outline when a mod names none");

      AdminAllowServerCommands = LibConfig.Define(true, "Admin", "Server commands - Enable", true,
        "Let admins in cheat mode use server commands and permissions");
      AdminLoginAutoDevCommandsMode = LibConfig.Define(true, "Admin", "Log-in devcommands", false,
        "Turn on devcommands at an admin's first spawn");
      AdminLoginAutoGodMode = LibConfig.Define(true, "Admin", "Log-in god mode", false,
        "Turn on god mode at an admin's first spawn");
      AdminLoginAutoGhostMode = LibConfig.Define(true, "Admin", "Log-in ghost mode", false,
        "Turn on ghost mode at an admin's first spawn");
      AdminLoginAutoNoCostMode = LibConfig.Define(true, "Admin", "Log-in no cost mode", false,
        "Turn on no cost building at an admin's first spawn");
      AdminMapTeleportKey = LibConfig.Define(true, "Admin", "Map teleport key", KeyCode.LeftControl,
        "Key held with a middle click on the map to teleport there");
      AdminProcessChatSlash = LibConfig.Define(true, "Admin", "Chat slash commands - Enable", true,
        "Let admins in cheat mode run any command from the chat");
      AdminEnterPrivateAreas = LibConfig.Define(true, "Admin", "Private areas - Enable", true,
        "Let admins in cheat mode open private containers and use warded areas");
      AdminUnencumberedGods = LibConfig.Define(true, "Admin", "Unencumbered gods - Enable", true,
        "Never count as encumbered in god mode");
    }
  }
}
