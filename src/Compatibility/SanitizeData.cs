namespace Bravetix.Compatibility;

internal static class SanitizeData {
  /// <summary>
  /// Finds the item prefab whose shared name is the given one, e.g. "$item_wood".
  /// </summary>
  internal static bool TryGetItemDropFromItemName(string itemName, out ItemDrop itemDrop) {
    itemDrop = ObjectDB.instance.m_items
      .Select(prefab => prefab.GetComponent<ItemDrop>())
      .FirstOrDefault(drop => drop && drop.m_itemData.m_shared.m_name == itemName);
    return itemDrop;
  }
}
