/*
 * Extensions on ItemStand: a boss stone check plus direct reads of the stand's flags, its
 * orientation count and the prefab of its attached item.
 */
namespace Bravetix.Lib
{
    public static class ItemStandExt
    {
        public static bool IsBossStone(this ItemStand itemStand)
        {
            if (itemStand.m_guardianPower)
            {
                // A stand with a guardian power counts when a BossStone exists among its parents,
                // and the component converts to bool through Unity's check.
                return itemStand.GetComponentInParent<BossStone>();
            }

            var root = itemStand.transform.root.name;
            var prefabName = Utils.GetPrefabName(root);
            // A stand without a guardian power counts only under a root named "StartPlatform" that
            // also has a BossStone parent.
            return prefabName == "StartPlatform" && itemStand.GetComponentInParent<BossStone>();
        }

        public static bool IsAutoAttach(this ItemStand itemStand)
        {
            return itemStand.m_autoAttach;
        }

        public static bool CanBeRemoved(this ItemStand itemStand)
        {
            return itemStand.m_canBeRemoved;
        }

        public static bool HasOrientations(this ItemStand itemStand)
        {
            // More than one orientation setting is needed for the stand to have a choice.
            return itemStand.m_orientationSettings.Count > 1;
        }

        public static bool TryGetAttachedItem(this ItemStand itemStand, out ItemDrop prefab)
        {
            return GlobalStatic.TryGetPrefab<ItemDrop>(itemStand.GetAttachedItem(), out prefab);
        }
    }
}
