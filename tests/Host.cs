using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Bravetix;
using Bravetix.Lib;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("ModLib.Tests.UnloadLast", "ModLib.Tests")]

namespace ModLib.Tests;

/// <summary>
/// Loads the plug-in once, as the start does: the chainloader loads it from its assembly, then the game
/// runs its start-up moments. The config file of an earlier run is removed first.
/// </summary>
public abstract class GameTest {
  static GameTest() {
    if (Directory.Exists(Paths.ConfigPath)) Directory.Delete(Paths.ConfigPath, true);
    Chainloader.Load(typeof(Bravetix.ModLib).Assembly);
    Chainloader.Load(typeof(TestMod).Assembly);
    GameHost.Start();
  }
}

/// <summary>
/// Another Bravetix mod, loaded beside ModLib: it can ask for the gamepad remap, give a help page,
/// receive interop messages, and two handlers hot-load one prefab each at the prefab moment.
/// </summary>
[BepInPlugin(GUID, "Test mod", "1.0.0")]
public class TestMod : BravetixMod<TestMod> {
  public const string GUID = "ModLib.Tests.TestMod";
  public bool AsksForRemap;
  public HelpInfo Help;
  public object Received;
  public int PrefabInits;
  public GameObject HotPrefab, HotPiece;

  protected override bool IsGamepadRemapRequested => AsksForRemap;

  public override HelpInfo GetHelpInfo() => Help;

  protected override void Awake() {
    base.Awake();
    HotLoad.PrefabInit += () => {
      PrefabInits++;
      return [HotPrefab = new GameObject("TestHotPrefab")];
    };
    HotLoad.PrefabInit += () => [HotPiece = new GameObject("TestHotPiece")];
  }

  /// <summary>Keeps what it is sent; a request's array gets its argument back as the reply.</summary>
  private void Echo(object arg) {
    Received = arg;
    if (arg is object[] request) request[1] = request[0];
  }
}

/// <summary>The hover item mod that HoverItem sends its icons to.</summary>
[BepInPlugin("RenvoTro.BravetixHoverItem", "Hover item", "1.0.0")]
public class HoverItemMod : BravetixMod<HoverItemMod> {
  public readonly List<object> Icons = new();

  private void UpdateIcons(object payload) => Icons.Add(payload);
}

/// <summary>
/// The start's test unloads the plug-in, so it runs after every other test.
/// </summary>
public class UnloadLast : ITestCollectionOrderer {
  public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
    collections.OrderBy(collection => collection.DisplayName.EndsWith(nameof(StartTests)));
}
