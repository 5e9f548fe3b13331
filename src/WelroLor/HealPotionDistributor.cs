/*
 * A collectible distributor that hands out at most one potion per drop request from an Enemy
 * source, up to m_HealPotionCountPerFloor per floor. DropCollectibles adds each granted count to a
 * running total, EvaluateDropCount checks that total against the cap, and OnFloorLoaded sets the
 * total back to zero. Initialize pre-creates the pool for the potion prefab, sized to the
 * per-floor count.
 */
using UnityEngine;
using System;

namespace WelroLor
{
    /// <summary>
    /// Distributes health potions on defeated enemies.
    /// </summary>
    [Serializable]
    public sealed class HealPotionDistributor : CollectibleDistributor
    {
        //---------------------------------------------------------------------

        [SerializeField]
        public int m_HealPotionCountPerFloor;

        /// <summary>
        /// A runtime counter that Clone does not copy, so every clone starts at 0.
        /// </summary>
        [NonSerialized]
        private int m_DistributedPotionCount;

        //---------------------------------------------------------------------

        public override void Initialize()
        {
            MightyPoolManager._CreatePoolIfNeeded(m_CollectiblePoolPrefab, null, Rendavio.PoolEmptyStrategy.Extend_Double, m_HealPotionCountPerFloor);
        }

        //---------------------------------------------------------------------

        public override CollectibleDistributor Clone()
        {
            // Creates a fresh ScriptableObject, copying only the prefab and the per-floor count.
            HealPotionDistributor iClone = ScriptableObject.CreateInstance<HealPotionDistributor>();
            iClone.m_CollectiblePoolPrefab = m_CollectiblePoolPrefab;
            iClone.m_HealPotionCountPerFloor = m_HealPotionCountPerFloor;

            return iClone;
        }

        //---------------------------------------------------------------------

        protected override int DropCollectibles(GameplayElementType sourceType)
        {
            // Example: with a cap of 2, the first two Enemy drops return 1 and raise the count to
            // 2, and the third returns 0 until OnFloorLoaded.
            int iCountToDrop = EvaluateDropCount(sourceType);

            m_DistributedPotionCount += iCountToDrop;

            return iCountToDrop;
        }

        //---------------------------------------------------------------------

        public override int EvaluateDropCount(GameplayElementType sourceType)
        {
            // Non-enemy sources, a reached cap, or a cap of 0 or less all give 0.
            if (sourceType != GameplayElementType.Enemy || m_DistributedPotionCount >= m_HealPotionCountPerFloor)
            {
                return 0;
            }

            return 1;
        }

        //---------------------------------------------------------------------

        public override void OnFloorLoaded()
        {
            m_DistributedPotionCount = 0;
        }
    }
}
