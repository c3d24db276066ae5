/*
 * Helpers on ItemDrop and ItemData: recipe lookup, null-tolerant type checks, prefab resolution,
 * names, icons, stable hashes, field-by-field equality, an extra tooltip string kept in custom
 * data, and crafting tooltip text scaled by the multicraft amount. GetPrefab is the base for
 * GetPrefabName, the ItemData hash and IsEqual, so an item whose prefab cannot be found makes
 * those throw.
 */
using System;
using HarmonyLib;
using Bravetix.Compatibility;

namespace Bravetix.Lib
{
    public static class ItemDataExt
    {
        /// <summary>
        /// Stored in m_customData, which IsEqual compares, so an item with extra tooltip text is
        /// not equal to an otherwise identical item without it.
        /// </summary>
        private const string KeyTooltipExtra = "Bravetix_Tooltip";
        
        public static bool TryGetRecipe(this ItemDrop itemDrop, out Recipe recipe)
        {
            return itemDrop.m_itemData.TryGetRecipe(out recipe);
        }

        public static bool TryGetRecipe(this ItemDrop.ItemData item, out Recipe recipe)
        {
            // The assignment inside the comparison fills the out parameter and yields the result
            // together, so recipe is null whenever false is returned.
            return (recipe = ObjectDB.instance.GetRecipe(item)) != null;
        }

        public static ItemDrop.ItemData.ItemType GetItemType(this ItemDrop.ItemData item)
        {
            return item?.m_shared.m_itemType ?? ItemDrop.ItemData.ItemType.None;
        }

        public static bool IsEquipped(this ItemDrop.ItemData item)
        {
            return item?.m_equipped ?? false;
        }

        public static bool IsItemType(this ItemDrop.ItemData item, ItemDrop.ItemData.ItemType type)
        {
            // A null item makes the left side null, and the lifted comparison then gives false for
            // any type.
            return item?.m_shared.m_itemType == type;
        }

        public static bool IsTowerShield(this ItemDrop.ItemData item)
        {
            // A shield counts as a tower shield when its timed block bonus is not positive, so a
            // bonus of 0 gives true and 1.5 gives false.
            return item is not null && item.IsShield() && !(item.m_shared.m_timedBlockBonus > 0.0);
        }

        public static bool IsShield(this ItemDrop.ItemData item)
        {
            return item is not null && item.IsItemType(ItemDrop.ItemData.ItemType.Shield);
        }

        public static bool IsArmor(this ItemDrop.ItemData item, bool includeTrinket = false)
        {
            // Chest, helmet, shoulder and legs always count, and trinkets only when includeTrinket
            // is set.
            return item is not null && (item.IsItemType(ItemDrop.ItemData.ItemType.Chest) || item.IsItemType(ItemDrop.ItemData.ItemType.Helmet) || item.IsItemType(ItemDrop.ItemData.ItemType.Shoulder) || item.IsItemType(ItemDrop.ItemData.ItemType.Legs) || (includeTrinket && item.IsItemType(ItemDrop.ItemData.ItemType.Trinket)));
        }

        public static bool IsTorch(this ItemDrop.ItemData itemData)
        {
            if (itemData == null)
            {
                return false;
            }

            return itemData.IsItemType(ItemDrop.ItemData.ItemType.Torch);
        }

        public static bool IsStackable(this ItemDrop.ItemData item)
        {
            return item.m_shared.m_maxStackSize > 1;
        }

        public static bool IsStackable(this ItemDrop item)
        {
            return item.m_itemData.m_shared.m_maxStackSize > 1;
        }

        public static string GetPrefabName(this ItemDrop itemDrop)
        {
            return Utils.GetPrefabName(itemDrop.name);
        }

        public static string GetPrefabName(this ItemDrop.ItemData item)
        {
            // Reads the resolved prefab's own name without Utils.GetPrefabName, and throws when
            // GetPrefab finds no prefab.
            return item.GetPrefab().name;
        }

        /// <summary>
        /// Tries the item's drop prefab first, then ObjectDB by shared data, then a search by
        /// display name through SanitizeData. Only the name fallback is logged, and when all three
        /// fail it throws.
        /// </summary>
        public static UnityEngine.GameObject GetPrefab(this ItemDrop.ItemData item)
        {
            if (item.m_dropPrefab)
            {
                return item.m_dropPrefab;
            }

            if (ObjectDB.instance.TryGetItemPrefab(item.m_shared, out var prefab))
            {
                return prefab;
            }

            ModLib.Info(
                $"Item does not have dropPrefab or sharedData index, fallback to using the item name to locate the prefab: {item.GetName()}"
            );

            if (SanitizeData.TryGetItemDropFromItemName(item.GetName(), out var itemDrop))
            {
                return itemDrop.gameObject;
            }

            throw new Exception("Unable to locate item prefab. Missing dropPrefab and sharedData index for " + item.GetName());
        }

        public static ItemDrop GetPrefabItemDrop(this ItemDrop.ItemData item)
        {
            return GlobalStatic.GetPrefab<ItemDrop>(item.GetPrefabName(), true);
        }

        public static string GetName(this ItemDrop.ItemData item)
        {
            // A null shared name gives an empty string, so name comparisons do not meet null.
            return item.m_shared.m_name ?? string.Empty;
        }

        public static string GetName(this ItemDrop item)
        {
            return item.m_itemData.m_shared.m_name ?? string.Empty;
        }

        public static UnityEngine.Sprite GetIcon(this ItemDrop.ItemData item, int variant)
        {
            // variant is used directly as an index into m_icons, so it must be in range.
            return item.m_shared.m_icons[variant];
        }

        public static UnityEngine.Sprite GetIcon(this ItemDrop item)
        {
            return item.m_itemData.GetIcon();
        }

        public static UnityEngine.Sprite GetIcon(this ItemDrop item, int variant)
        {
            return GetIcon(item.m_itemData, variant);
        }

        public static int GetPrefabHash(this ItemDrop.ItemData item)
        {
            // A null item gives 0. A non-null item goes through GetPrefabName, which throws rather
            // than return null when no prefab is found.
            return item?.GetPrefabName()?.GetStableHashCode() ?? 0;
        }

        public static int GetPrefabHash(this ItemDrop itemDrop)
        {
            // The Unity bool check makes a missing or destroyed ItemDrop give 0.
            return itemDrop ? itemDrop.GetPrefabName().GetStableHashCode() : 0;
        }

        public static bool IsEqual(this ItemDrop.ItemData item, ItemDrop.ItemData other)
        {
            // Stack size and equipped state are not compared, so stacks of 5 and 10 of the same
            // item are equal. Durability matches within Mathf.Approximately tolerance.
            if (item.GetPrefabName() == other.GetPrefabName()
                && item.GetName() == other.GetName()
                && item.m_variant == other.m_variant
                && item.m_quality == other.m_quality
                && UnityEngine.Mathf.Approximately(item.m_durability, other.m_durability)
                && item.m_customData.Count == other.m_customData.Count
            )
            {
                // Every custom data entry of item must exist with the same value on other; with the
                // counts equal, other has no keys of its own either.
                foreach (var pair in item.m_customData)
                {
                    if (!other.m_customData.TryGetValue(pair.Key, out var value))
                    {
                        return false;
                    }

                    // Custom data values are strings here, so this compares their contents.
                    if (value != pair.Value)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        public static void SetTooltipExtra(this ItemDrop.ItemData item, string text)
        {
            // Null or empty text removes the key, so no empty entry is left behind to affect
            // IsEqual.
            if (string.IsNullOrEmpty(text))
            {
                item.m_customData.Remove(KeyTooltipExtra);
            }
            else
            {
                item.m_customData[KeyTooltipExtra] = text;
            }
        }

        public static string GetTooltipExtra(this ItemDrop.ItemData item)
        {
            return item.m_customData.TryGetValue(KeyTooltipExtra, out var value)
                ? value
                : string.Empty;
        }

        /// <summary>
        /// A stackOverride of -1 means the amount comes from GetCraftAmount, so the tooltip follows
        /// whether multicraft is held.
        /// </summary>
        public static string GetTooltipCrafting(this ItemDrop.ItemData item, int stackOverride = -1, bool appending = false)
        {
            if (stackOverride == -1)
            {
                stackOverride = item.GetCraftAmount();
            }

            return ItemDrop.ItemData.GetTooltip(item, item.m_quality, true, Game.m_worldLevel, stackOverride, appending);
        }

        /// <summary>
        /// With a stack of 2 and multicraft held at an amount of 5 the result is 10, and with
        /// multicraft not held it is 2. Reads InventoryGui.instance, so that instance must exist.
        /// </summary>
        public static int GetCraftAmount(this ItemDrop.ItemData item)
        {
            var instance = InventoryGui.instance;
            var stack = instance.IsMulticraftPressed() ? instance.m_multiCraftAmount : 1;

            return item.m_stack * stack;
        }
    }
}
