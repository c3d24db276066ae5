/*
 * Checks the library plugin end to end. BepInEx's Chainloader holds it, each of its config entries
 * is written to its config file, it owns exactly one Harmony patch per patch method and target,
 * and its input button, console command and translation are registered. After Chainloader.Shutdown
 * the test checks that the application counts as quitting, the patches, the button, a key hint and
 * a hot-loaded object made just before are gone, and the plugin has left BravetixMod.Instances.
 * PatchMethodsWithTargets gives the expected patch count by reflection.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Bravetix;
using Bravetix.Lib;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ModLib.Tests;

public class StartTests : GameTest {
  /// <summary>
  /// One name serves as both the input button and its translation key.
  /// </summary>
  private const string InteractAltButton = "Bravetix_ModLib_InteractAlt";

  [Fact]
  public void J01_PluginLoadsPatchesJoinsAndUnloadsClean() {
    var plugin = Bravetix.ModLib.Instance;
    Assert.Same(plugin, Chainloader.ManagerObject.GetComponent<Bravetix.ModLib>());
    Assert.True(Chainloader.PluginInfos.ContainsKey(Bravetix.ModLib.GUID));

    // Entries come from Configs' static non-public fields by reflection, so a new entry is checked
    // without being listed here.
    var entries = typeof(Bravetix.ModLib.Configs).GetFields(BindingFlags.Static | BindingFlags.NonPublic)
      .Select(field => (ConfigEntryBase)field.GetValue(null)).ToArray();
    var file = File.ReadAllText(Path.Combine(BepInEx.Paths.ConfigPath, "Bravetix.ModLib.cfg"));
    Assert.All(entries, entry => Assert.Contains($"{entry.Definition.Key} = ", file));
    Assert.All(entries.Where(entry => entry.Definition.Section == "Admin"),
      entry => Assert.StartsWith("[Admin] ", entry.Description.Description));

    // Sums, over every patched method, the prefixes, postfixes, transpilers and finalizers owned
    // by the plugin's GUID.
    var owned = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
      .Sum(info => new[] { info.Prefixes, info.Postfixes, info.Transpilers, info.Finalizers }
        .Sum(patches => patches.Count(patch => patch.owner == Bravetix.ModLib.GUID)));
    Assert.Equal(PatchMethodsWithTargets(), owned);

    // The start-up moments reached the joins.
    Assert.True(ZInput.instance.m_buttons.ContainsKey(InteractAltButton));
    // listkeys is registered as a local command, not a remote one.
    Assert.False(Terminal.commands["listkeys"].RemoteCommand);
    Assert.True(Localization.instance.m_translations.ContainsKey(InteractAltButton));

    KeyHint.Create(HintType.Inventory, HintName.Use);
    var hint = KeyHints.instance.m_inventoryHints.transform.Find("Keyboard").Cast<Transform>().Last().gameObject;
    var hotLoaded = new GameObject("hot-loaded");
    plugin.HotLoad.Track(hotLoaded);

    Chainloader.Shutdown();

    Assert.True(Bravetix.ModLib.IsApplicationQuit);
    Assert.DoesNotContain(Harmony.GetAllPatchedMethods(),
      method => Harmony.GetPatchInfo(method).Owners.Contains(Bravetix.ModLib.GUID));
    Assert.False(ZInput.instance.m_buttons.ContainsKey(InteractAltButton));
    // Unity's bool conversion is false once an object is destroyed.
    Assert.False(hint);
    Assert.False(hotLoaded);
    Assert.DoesNotContain(Bravetix.ModLib.GUID, BravetixMod.Instances.Keys);
  }

  /// <summary>Every patch method of the assembly, once for each method it targets.</summary>
  private static int PatchMethodsWithTargets() {
    // Trace: a patch class that declares Prefix and Postfix and whose TargetMethods returns three
    // methods counts 2 × 3 = 6; without TargetMethods it counts 2. A method counts when it is
    // named for a patch kind or carries a HarmonyPrefix-style attribute.
    var kinds = new[] { "Prefix", "Postfix", "Transpiler", "Finalizer" };
    return typeof(Bravetix.ModLib).Assembly.GetTypes().Where(type => type.IsDefined(typeof(HarmonyPatch))).Sum(type => {
      var targets = AccessTools.Method(type, "TargetMethods") is { } method ? ((System.Collections.IEnumerable)method.Invoke(null, null)).Cast<object>().Count() : 1;
      return AccessTools.GetDeclaredMethods(type).Count(m => kinds.Contains(m.Name) ||
        m.GetCustomAttributes().Any(a => kinds.Any(kind => a.GetType().Name == "Harmony" + kind))) * targets;
    });
  }
}
