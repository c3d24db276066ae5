using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Bravetix;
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
    GameHost.Start();
  }
}

/// <summary>
/// The start's test unloads the plug-in, so it runs after every other test.
/// </summary>
public class UnloadLast : ITestCollectionOrderer {
  public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
    collections.OrderBy(collection => collection.DisplayName.EndsWith(nameof(StartTests)));
}
