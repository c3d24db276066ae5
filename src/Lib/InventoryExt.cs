/*
 * Helpers over an Inventory: stack totals grouped by a caller-chosen key, item lookup by full
 * equality or by prefab name, adding a copy of a prefab's item, and swapping two items between
 * inventories. Every method reads items through GetAllItems. SwapItem also moves equipped status
 * onto the incoming item for the local player when the two items are of a compatible kind.
 */
using System;
using System.Linq;
using Bravetix.Extensions.Tools;

namespace Bravetix.Lib
{
    public static class InventoryExt
    {
        /// <summary>
        /// Each item's key comes from the callback, and stacks with the same key accumulate, so
        /// stacks of 20 and 30 with one name give 50 under that name.
        /// </summary>
        public static Tally SumItems(this Inventory inv, Func<ItemDrop.ItemData, string> callback)
        {
            var sum = new Tally();
            foreach (var item in inv.GetAllItems())
            {
                sum[callback(item)] += item.m_stack;
            }

            return sum;
        }

        public static Tally SumItemsByName(this Inventory inv)
        {
            return SumItems(inv, item => item.GetName());
        }

        public static Tally SumItemsByPrefabName(this Inventory inv)
        {
            return SumItems(inv, item => item.GetPrefabName());
        }

        /// <summary>
        /// Compares with IsEqual rather than by reference, so a different instance with the same
        /// prefab, name, variant, quality, durability and custom data also counts as present.
        /// </summary>
        public static bool HaveItemData(this Inventory inventory, ItemDrop.ItemData itemData)
        {
            foreach (var item in inventory.GetAllItems())
            {
                if (item.IsEqual(itemData))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each item lands in the other's original grid slot. When only one of the two was
        /// equipped, that item is unequipped without effects, and the incoming item is equipped
        /// only if both share an item type or both are weapons. For example, an equipped sword
        /// swapped with an unequipped axe leaves the axe equipped.
        /// </summary>
        public static void SwapItem(
            this Inventory thisInv,
            ItemDrop.ItemData thisItem,
            Inventory otherInv,
            ItemDrop.ItemData otherItem
        )
        {
            // Positions and equipped flags are captured before any removal, because the items are
            // moved and re-equipped below.
            var thisPos = thisItem.m_gridPos;
            var otherPos = otherItem.m_gridPos;

            var thisEquipped = thisItem.m_equipped;
            var otherEquipped = otherItem.m_equipped;

            // Both items are removed before either is added, so each target slot is empty when
            // AddItem places the other item into it.
            thisInv.RemoveItem(thisItem);
            otherInv.RemoveItem(otherItem);

            thisInv.AddItem(otherItem, thisPos);
            otherInv.AddItem(thisItem, otherPos);

            // Equipment changes always go through the local player, whichever inventories are
            // involved.
            var player = Player.m_localPlayer;

            // When both items were equipped, both stay equipped.
            if (thisEquipped && !otherEquipped)
            {
                player.UnequipItem(thisItem, triggerEquipEffects: false);
                if (thisItem.m_shared.m_itemType == otherItem.m_shared.m_itemType || (thisItem.IsWeapon() && otherItem.IsWeapon()))
                {
                    player.EquipItem(otherItem, false);
                }
            }
            else if (otherEquipped && !thisEquipped)
            {
                player.UnequipItem(otherItem, triggerEquipEffects: false);
                if (thisItem.m_shared.m_itemType == otherItem.m_shared.m_itemType || (thisItem.IsWeapon() && otherItem.IsWeapon()))
                {
                    player.EquipItem(thisItem, false);
                }
            }
        }

        public static bool ContainsItemByPrefab(this Inventory inventory, string prefabName)
        {
            return inventory.GetAllItems().Any(item => item.GetPrefabName() == prefabName);
        }

        public static bool ContainsItemByPrefab(this Inventory inventory, UnityEngine.GameObject prefab)
        {
            // The GameObject name goes through Utils.GetPrefabName so it compares in the same form
            // as the string overload.
            return inventory.ContainsItemByPrefab(Utils.GetPrefabName(prefab.name));
        }

        /// <summary>
        /// Works on the result of Clone, not on the prefab's own item data, and returns it in item
        /// even when AddItem fails. The stack is capped at the max stack size, so amount 150 with a
        /// max of 100 adds 100, and the other 50 is not reported.
        /// </summary>
        public static bool TryAddItem(this Inventory inventory, UnityEngine.GameObject prefab, int amount, out ItemDrop.ItemData item)
        {
            item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = UnityEngine.Mathf.Min(amount, item.m_shared.m_maxStackSize);
            item.m_worldLevel = Game.m_worldLevel;
            return inventory.AddItem(item);
        }
    }
}
