/*
 * Looks up game prefabs by name or by stable hash and returns either the GameObject itself or a
 * component T on it, optionally caching the result under both (name, type) and (hash, type). A
 * lookup by name normalizes the name, then tries the by-name cache, Jotunn's PrefabManager cache
 * and finally PrefabManager.Instance. A lookup by hash tries the by-hash cache, then ZNetScene,
 * then ObjectDB's item table. The caches are read and filled only while both the config flag and
 * useCache are on; ResetPrefabLookupCache empties both of them.
 */
using Jotunn.Managers;
using Object = UnityEngine.Object;

namespace Bravetix.Lib;

public static class GlobalStatic {

  private static readonly Dictionary<(int, Type), Object> CachePrefabByHash = [];
  private static readonly Dictionary<(string, Type), Object> CachePrefabByName = [];

  public static bool TryGetPrefab(string prefabName, out GameObject prefab, bool useCache = true) {
    return TryGetPrefab<GameObject>(prefabName, out prefab, useCache);
  }

  /// <summary>
  /// The assignment's value converts to bool through Unity's object truth test, so a null or
  /// destroyed result reports false while the out value still holds it.
  /// </summary>
  public static bool TryGetPrefab<T>(string prefabName, out T prefab, bool useCache = true) where T : Object {
    return prefab = GetPrefab<T>(prefabName, useCache);
  }

  public static bool TryGetPrefab<T>(int prefabHash, out T prefab, bool useCache = true) where T : Object {
    return prefab = GetPrefab<T>(prefabHash, useCache);
  }

  /// <summary>
  /// Unlike the generic hash overload, this one skips the cache and the ObjectDB fallback and asks
  /// only ZNetScene.
  /// </summary>
  public static bool TryGetPrefab(int prefabHash, out GameObject prefab) {
    return prefab = GetPrefab(prefabHash);
  }

  public static GameObject GetPrefab(int prefabHash) {
    return ZNetScene.instance.GetPrefab(prefabHash);
  }

  public static GameObject GetPrefab(string prefabName, bool useCache = true) {
    return GetPrefab<GameObject>(prefabName, useCache);
  }

  [Obsolete("Use TryGetPrefab<ItemDrop>(prefabName, out item, useCache) instead.")]
  public static bool TryGetPrefabItem(string prefabName, out ItemDrop item, bool useCache = true) {
    return TryGetPrefab(prefabName, out item, useCache);
  }

  [Obsolete("Use TryGetPrefab<Piece>(prefabName, out piece, useCache) instead.")]
  public static bool TryGetPrefabPiece(string prefabName, out Piece piece, bool useCache = true) {
    return TryGetPrefab(prefabName, out piece, useCache);
  }

  [Obsolete("Use GetPrefab<ItemDrop>(prefabName, useCache) instead.")]
  public static ItemDrop GetPrefabItem(string prefabName, bool useCache = true) {
    return GetPrefab<ItemDrop>(prefabName, useCache);
  }

  [Obsolete("Use GetPrefab<Piece>(prefabName, useCache) instead.")]
  public static Piece GetPrefabPiece(string prefabName, bool useCache = true) {
    return GetPrefab<Piece>(prefabName, useCache);
  }

  internal static void ResetPrefabLookupCache() {
    // Returns early when both caches are empty, so a reset with nothing cached logs nothing.
    if (CachePrefabByName.Count == 0 && CachePrefabByHash.Count == 0) {
      return;
    }

    if (IsEnabled) {
      Message($"Clearing prefab cache by name: {CachePrefabByName.Count} entities");
      foreach (var obj in CachePrefabByName.Values) {
        // Cached entries whose Unity objects were destroyed fail this test and are not listed.
        if (obj) {
          Info($"- Was cached: {obj.name}");
        }
      }

      Message($"Clearing prefab cache by hash: {CachePrefabByHash.Count} entities");
      foreach (var obj in CachePrefabByHash.Values) {
        if (obj) {
          Info($"- Was cached: {obj.name}");
        }
      }
    }

    CachePrefabByName.Clear();
    CachePrefabByHash.Clear();
  }

  public static T GetPrefab<T>(int prefabHash, bool useCache = true) where T : Object {
    // Hash 0 short-circuits to default without touching the caches or the scene.
    if (prefabHash == 0) {
      return default;
    }

    // A cache miss falls through to the scene's prefabs, then the item table, as the lookup by name
    // does.
    if (ModLib.Configs.EnablePrefabLookupCache.Value && useCache) {
      if (CachePrefabByHash.TryGetValue((prefabHash, typeof(T)), out var obj)) {
        return (T)obj;
      }

      if (IsEnabled) {
        Message($"Prefab not found in {typeof(T)} cache: {prefabHash}, fallback to component lookup");
      }
    }

    var prefab = ZNetScene.instance ? ZNetScene.instance.GetPrefab(prefabHash) : null;
    if (!prefab && !ObjectDB.instance.TryGetItemPrefab(prefabHash, out prefab)) {
      if (IsEnabled) {
        Warning($"Prefab is missing: {prefabHash}");
      }

      return default;
    }

    return GetComponent<T>(prefab, useCache);
  }

  public static T GetPrefab<T>(string prefabName, bool useCache = true) where T : Object {
    if (prefabName.IsNullOrWhiteSpace()) {
      return default;
    }

    prefabName = Utils.GetPrefabName(prefabName);

    if (ModLib.Configs.EnablePrefabLookupCache.Value && useCache) {
      if (CachePrefabByName.TryGetValue((prefabName, typeof(T)), out var obj)) {
        return (T)obj;
      }

      // A hit in Jotunn's cache is stored in ours at once; the `tobj` test also rejects a
      // destroyed object.
      if (PrefabManager.Cache.GetPrefab<T>(prefabName) is { } tobj && tobj) {
        return Cache(tobj, useCache);
      }

      if (IsEnabled) {
        Message($"Prefab not found in {typeof(T)} cache: {prefabName}, fallback to component lookup");
      }
    }

    var prefab = PrefabManager.Instance.GetPrefab(prefabName);
    if (!prefab) {
      if (IsEnabled) {
        Warning("Prefab is missing: " + prefabName);
      }

      return default;
    }

    return GetComponent<T>(prefab, useCache);
  }

  private static T GetComponent<T>(GameObject prefab, bool useCache) where T : Object {
    // GameObject is not a component, so it is returned as found; casting through object is what
    // lets a generic T accept it.
    if (typeof(T) == typeof(GameObject)) {
      return Cache((T)(object)prefab, useCache);
    }

    if (prefab.TryGetComponent(out T component)) {
      return Cache(component, useCache);
    }

    if (IsEnabled) {
      Warning($"{typeof(T)} is missing for prefab: {prefab.name}");
    }

    return default;
  }

  /// <summary>
  /// Stores each result under its name and under that name's stable hash, so a lookup by name
  /// primes the lookup by hash and the reverse. The type is part of both keys, so one prefab
  /// fetched as GameObject and as ItemDrop makes separate entries: an ItemDrop on prefab X is keyed
  /// (X, ItemDrop) and (hash of X, ItemDrop). Later stores overwrite earlier ones.
  /// </summary>
  private static T Cache<T>(T obj, bool useCache) where T : Object {
    if (!ModLib.Configs.EnablePrefabLookupCache.Value || !useCache) {
      return obj;
    }

    var type = typeof(T);

    var name = obj.name;
    var hash = name.GetStableHashCode();

    CachePrefabByName[(name, type)] = obj;
    CachePrefabByHash[(hash, type)] = obj;

    return obj;
  }
}
