/*
 * Extends ZDO with a creator check, an epoch start stored as a double from which age is measured,
 * and item data rebuilt from a prefab hash. Doubles are kept as raw bit patterns in long fields.
 * Epoch writes require ownership of the ZDO and log an error otherwise.
 */
namespace Bravetix.Lib;

public static class ZdoExt {

  public static bool IsPlayerCreated(this ZDO zdo) {
    return zdo.IsValid() && zdo.GetLong(ZDOVars.s_creator) != 0;
  }

  private static readonly int ZdoKeyEpochStart = "Bravetix_EpochStart".GetStableHashCode();

  private static bool HasEpoch(this ZDO zdo) {
    return zdo.GetEpoch() != 0d;
  }

  private static double GetEpoch(this ZDO zdo) {
    return zdo.GetDouble(ZdoKeyEpochStart);
  }

  public static double GetAgeSeconds(this ZDO zdo) {
    // A ZDO without an epoch reads 0, so its age is the whole network time.
    return ZNet.instance.GetTimeSeconds() - zdo.GetEpoch();
  }

  public static void AccelerateAge(this ZDO zdo, double seconds) {
    if (!zdo.IsOwner()) {
      Error("Cannot age this ZDO, not owner.");
      return;
    }

    // The result is clamped at 0, which reads as no epoch: epoch 100 aged by 300 becomes 0, and a
    // later InitEpoch then restarts it at the current time.
    var epoch = Math.Max(zdo.GetEpoch() - seconds, 0);
    zdo.Set(ZdoKeyEpochStart, epoch);
  }

  public static void RemoveEpoch(this ZDO zdo) {
    if (!zdo.IsOwner()) {
      Error("Cannot remove epoch time because not owner of this ZDO.");
      return;
    }

    zdo.Set(ZdoKeyEpochStart, 0d);
  }

  public static void InitEpoch(this ZDO zdo) {
    if (!zdo.IsOwner()) {
      Error("Cannot init epoch time because not owner of this ZDO.");
      return;
    }

    // Only an absent epoch is set, so repeated calls keep the original start.
    if (!zdo.HasEpoch()) {
      zdo.Set(ZdoKeyEpochStart, ZNet.instance.GetTimeSeconds());
    }
  }

  public static string GetPrefabName(this ZDO zdo) {
    return !GlobalStatic.TryGetPrefab(zdo.GetPrefab(), out var prefab)
      ? throw new Exception($"ZDO is missing prefab for hash at location: {zdo.GetPosition().XZY()}")
      : prefab.name;
  }

  public static double GetDouble(this ZDO zdo, string name, double defaultValue = 0) {
    return zdo.GetDouble(name.GetStableHashCode(), defaultValue);
  }

  public static double GetDouble(this ZDO zdo, int hash, double defaultValue = 0) {
    // The long holds the double's raw bits; the pattern for 0.0 is 0L, so this branch only spares
    // a conversion.
    return BitConverter.Int64BitsToDouble(zdo.GetLong(hash, defaultValue == 0 ? 0L :
      BitConverter.DoubleToInt64Bits(defaultValue)));
  }

  public static void Set(this ZDO zdo, string name, double value) {
    zdo.Set(name.GetStableHashCode(), value);
  }

  public static void Set(this ZDO zdo, int hash, double value) {
    zdo.Set(hash, BitConverter.DoubleToInt64Bits(value));
  }

  public static ItemDrop.ItemData GetItemData(this ZDO zdo, int prefabHash, int index = -1) {
    if (prefabHash == 0) {
      return null;
    }

    // Hash 0 returns null above, but an unknown hash throws with the ZDO's position.
    if (!GlobalStatic.TryGetPrefab(prefabHash, out ItemDrop component)) {
      throw new MissingItemException($"ItemHash: {prefabHash}", zdo.GetPosition());
    }

    // Reuses the prefab's shared data, then LoadFromZDO fills this instance from the ZDO at index.
    ItemDrop.ItemData itemData = new() {
      m_dropPrefab = component.gameObject, m_shared = component.m_itemData.m_shared
    };
    ItemDrop.LoadFromZDO(itemData, zdo, index);
    return itemData;
  }
}
