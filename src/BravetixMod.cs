using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using Bravetix.FixVanilla;
using Bravetix.Lib.Controls;

namespace Bravetix;

/// <summary>
/// Base of every Bravetix plug-in. Each mod registers itself by GUID when it wakes, owns its patches,
/// inputs, key hints and hot-loaded objects, and gives them all back when it is destroyed.
/// </summary>
public abstract class BravetixMod : BaseUnityPlugin {
  public static readonly Dictionary<string, BravetixMod> Instances = [];

  /// <summary>
  /// Follows ModLib's RemapRule setting; Automatic remaps when any loaded mod asks for it.
  /// </summary>
  public static bool RequireGamepadRemap => ModLib.Configs.GamepadRemapRule.Value switch {
    GamepadRemap.RemapRule.Always => true,
    GamepadRemap.RemapRule.Never => false,
    _ => Instances.Values.Any(mod => mod.IsGamepadRemapRequested),
  };

  /// <summary>
  /// A mod that is built for the extended gamepad layout asks for the remap here.
  /// </summary>
  protected virtual bool IsGamepadRemapRequested => false;

  public HotLoad HotLoad { get; } = new();

  /// <summary>
  /// Raised each time the game resets its button map, so mods add their buttons again.
  /// </summary>
  public event Action RegisterInputs;

  protected Harmony Harmony { get; private set; }

  internal ManualLogSource Log => Logger;

  public virtual HelpInfo GetHelpInfo() => null;

  /// <summary>
  /// Config.Define binds into the config file of the mod that woke last, so a mod defines its entries
  /// right after this.
  /// </summary>
  protected virtual void Awake() {
    Instances[Info.Metadata.GUID] = this;
    Lib.Config.Config.File = Config;
    Harmony = new Harmony(Info.Metadata.GUID);
  }

  protected virtual void OnDestroy() {
    var assembly = GetType().Assembly;
    KeyHint.RemoveAll(assembly);
    ActionString.Shutdown(assembly);
    HotLoad.RestoreAll();
    Harmony.UnpatchAll(Harmony.Id);
    Instances.Remove(Info.Metadata.GUID);
  }

  /// <summary>
  /// Routes "GUID::message" to the method named message on the plug-in with that GUID; other names
  /// go to Unity's SendMessage.
  /// </summary>
  public new void SendMessage(string methodName, object value, SendMessageOptions options) {
    var separator = methodName.IndexOf(Interop.Message.Separator, StringComparison.Ordinal);
    if (separator < 0) {
      base.SendMessage(methodName, value, options);
      return;
    }

    if (!Instances.TryGetValue(methodName[..separator], out var mod)) return;
    var message = methodName[(separator + Interop.Message.Separator.Length)..];
    mod.GetType()
      .GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?
      .Invoke(mod, [value]);
  }

  /// <summary>
  /// The game's moments that start the parts nothing else calls.
  /// </summary>
  [HarmonyPatch]
  private static class GameMoments {
    /// <summary>
    /// The button map is rebuilt at set-up and when the controls are reset.
    /// </summary>
    [HarmonyPostfix, HarmonyPatch(typeof(ZInput), nameof(ZInput.Reset))]
    private static void ZInput_Reset() {
      foreach (var mod in Instances.Values.ToArray()) mod.RegisterInputs?.Invoke();
      GamepadRemap.SetupControls();
    }

    [HarmonyPostfix, HarmonyPatch(typeof(Localization), nameof(Localization.SetupLanguage))]
    private static void Localization_SetupLanguage(Localization __instance) {
      foreach (var mod in Instances.Values) ActionString.TranslateAll(mod.GetType().Assembly);
      __instance.RemoveRichTextTags();
    }

    [HarmonyPostfix, HarmonyPatch(typeof(Terminal), nameof(Terminal.InitTerminal))]
    private static void Terminal_InitTerminal() => ServerAdmin.AdjustTerminalCommands();

    /// <summary>
    /// The prefabs are registered anew with each world; hot-loaded prefabs are made only once.
    /// </summary>
    [HarmonyPostfix, HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
    private static void ZNetScene_Awake() {
      GlobalStatic.ResetPrefabLookupCache();
      foreach (var mod in Instances.Values.Where(mod => !mod.HotLoad.IsPrefabInitInvoked).ToArray()) {
        mod.HotLoad.PrefabInitInvoke();
      }

      FixWolfEatMeat.InitPrefab();
    }
  }
}

public abstract class BravetixMod<T> : BravetixMod where T : BravetixMod<T> {
  public static T Instance { get; private set; }

  protected override void Awake() {
    Instance = (T)this;
    base.Awake();
  }
}
