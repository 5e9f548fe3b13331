/*
 * Keeps per-session copies of the collectible distributors and the list of live collectibles.
 * Initialize clones and initializes each configured distributor. Drop asks each distributor how
 * many of its collectible to spawn, then takes a pooled Collectible for each one and sends it to a
 * random point removed from the shared destination list. Collectibles add and remove themselves
 * through Register/UnregisterCollectible, and that list is what ManualUpdate ticks. OnFloorLoaded
 * is forwarded to every distributor.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendavio;
using System;

namespace WelroLor
{
    /// <summary>
    /// Central point for collectibles creation and management.
    /// </summary>
    [System.Serializable]
    public class CollectibleManager
    {
        /// <summary>
        /// Filled only by Initialize, which appends without clearing, so each call adds another
        /// copy of every distributor.
        /// </summary>
        private List<CollectibleDistributor> m_CollectibleDistributors = new List<CollectibleDistributor>();

        // Generator used for all random operations
        private System.Random m_RNG = new System.Random();

        /// <summary>
        /// Live collectibles exist only at runtime, so they are kept out of serialization.
        /// </summary>
        [System.NonSerialized]
        private List<Collectible> m_Collectibles = new List<Collectible>();

        //---------------------------------------------------------------------

        public void Initialize(List<CollectibleDistributorData> collectibleDistributorsData)
        {
            // With null data no distributors are added, so EvaluateDropCount returns 0 and Drop
            // spawns nothing.
            if (null == collectibleDistributorsData)
            {
                return;
            }

            for (int i = 0; i < collectibleDistributorsData.Count; ++i)
            {
                // Cloning gives this manager its own distributor, so per-floor counters such as
                // HealPotionDistributor's potion count are not written into the shared data asset.
                CollectibleDistributor iDistributor = collectibleDistributorsData[i].m_CollectibleDistributor.Clone();
                iDistributor.Initialize();

                m_CollectibleDistributors.Add(iDistributor);
            }
        }

        //---------------------------------------------------------------------

        public System.Random RNG
        {
            get { return m_RNG; }
        }

        /// <summary>
        /// Called by collectibles when they're getting back from the pool
        /// </summary>
        public void RegisterCollectible(Collectible collectible)
        {
            m_Collectibles.Add(collectible);
        }

        /// <summary>
        /// Called by collectibles when they're going back to the pool
        /// </summary>
        public void UnregisterCollectible(Collectible collectible)
        {
            m_Collectibles.Remove(collectible);
        }

        public void ManualUpdate()
        {
            // Iterating backwards keeps the loop valid if an entry leaves the list while it is
            // being updated.
            for (int i = m_Collectibles.Count - 1; i >= 0; --i)
            {
                m_Collectibles[i].ManualUpdate();
            }
        }

        /// <summary>
        /// Sums the estimate of every distributor; for example, two distributors returning 1 and 0
        /// give 1.
        /// </summary>
        public int EvaluateDropCount(GameplayElementType sourceType)
        {
            int ioDropCount = 0;

            for (int i = 0; i < m_CollectibleDistributors.Count; ++i)
            {
                ioDropCount += m_CollectibleDistributors[i].EvaluateDropCount(sourceType);
            }

            return ioDropCount;
        }

        /// <summary>
        /// Every distributor draws from the same destination list, so points used by one are no
        /// longer available to the next.
        /// </summary>
        public void Drop(GameplayElementType sourceType, Vector3 position, ref List<Vector3> dropDestinations)
        {
            for (int i = 0; i < m_CollectibleDistributors.Count; ++i)
            {
                Drop(m_CollectibleDistributors[i], sourceType, position, ref dropDestinations);
            }
        }

        public void Drop(CollectibleDistributor collectibleDistributor, GameplayElementType sourceType, Vector3 position, ref List<Vector3> dropDestinations)
        {
            int iDropCount;
            GameObject iCollectiblePoolPrefab;
            collectibleDistributor.DropCollectibles(sourceType, out iDropCount, out iCollectiblePoolPrefab);

            for (int i = 0; i < iDropCount; ++i)
            {
                // Next returns an index in [0, Count), and the point is removed so no two
                // collectibles share a destination; the list needs at least iDropCount entries.
                int index = m_RNG.Next(0, dropDestinations.Count);
                Vector3 iDestination = dropDestinations[index];
                dropDestinations.RemoveAt(index);

                Collectible iCollectible = MightyPoolManager.GetFreeElement<Collectible>(iCollectiblePoolPrefab);
                iCollectible.Reset(position, iDestination);
            }
        }

        public void OnFloorLoaded()
        {
            for (int i = 0; i < m_CollectibleDistributors.Count; ++i)
            {
                m_CollectibleDistributors[i].OnFloorLoaded();
            }
        }
    }
}
