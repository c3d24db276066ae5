using System;
using System.Collections.Generic;

using BepInEx.Configuration;

using UnityEngine;

namespace Bravetix.Lib;

/// <summary>Prefab hot-loading</summary>
public class HotLoad {
  internal HotLoad() { }

  /// <summary>
  /// Handlers return the objects they create; each is tracked so RestoreAll can destroy it.
  /// </summary>
  public event Func<IEnumerable<UnityEngine.Object>> PrefabInit;

  internal bool IsPrefabInitInvoked { get; private set; }

  private readonly HashSet<UnityEngine.Object> _hotloadObjects = [];

  public void Track(UnityEngine.Object obj) {
    Logging<ModLib>.Info($"Track: {obj.name} << {obj.GetType()}");

    _hotloadObjects.Add(obj);
  }

  public void Untrack(UnityEngine.Object obj) {
    if (!_hotloadObjects.Contains(obj)) return;

    Logging<ModLib>.Debug($"Untrack: {obj.name} @ {obj.GetType()}");

    _hotloadObjects.Remove(obj);
  }

  internal void RestoreAll() {
    Logging<ModLib>.Info("Restoring all hot-tracked modded objects to their original state");

    // Destroyed objects stay in the set; another RestoreAll calls Destroy on them again.
    foreach (var obj in _hotloadObjects) {
      Logging<ModLib>.Info($"Remove: {obj.name} >> {obj.GetType()}");
      UnityEngine.Object.Destroy(obj);
    }
  }

  internal void PrefabInitInvoke() {
    // Runs once per instance; a second call throws instead of creating and tracking duplicate
    // prefabs.
    if (IsPrefabInitInvoked)
      throw new Exception("PrefabInitInvoke already invoked");

    Logging<ModLib>.Info("Prefab Init");

    // With no subscribers nothing is tracked, but the method still counts as invoked. Each handler
    // is called on its own, so the objects of every handler are tracked.
    foreach (Func<IEnumerable<UnityEngine.Object>> handler in PrefabInit?.GetInvocationList() ?? [])
      foreach (var piece in handler() ?? []) Track(piece);

    IsPrefabInitInvoked = true;
  }
}
