/*
 * Spawns an effect prefab, found by name through GlobalStatic, at a MonoBehaviour's transform or
 * at a given pose. The transform overloads funnel into the pose overload, which logs an error and
 * returns null when the name is unknown.
 */
namespace Bravetix.Lib;

public static class FX {
  public static GameObject PlayFX(this MonoBehaviour target, string fxPrefabName) {
    return Play(fxPrefabName, target);
  }

  public static GameObject Play(string fxPrefabName, MonoBehaviour target) {
    var transform = target.transform;
    return Play(fxPrefabName, transform.position, transform.rotation);
  }

  public static GameObject Play(string fxPrefabName, Vector3 position, Quaternion rotation) {
    if (!GlobalStatic.TryGetPrefab(fxPrefabName, out GameObject prefab)) {
      Error("fx prefab missing: " + fxPrefabName);
      return null;
    }

    return UnityEngine.Object.Instantiate(prefab, position, rotation);
  }
}
