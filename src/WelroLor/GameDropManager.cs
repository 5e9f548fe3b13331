/*
 * Turns drops produced by DropManager into pooled CollectibleDrop objects in the world and tracks
 * them until they are collected. GenerateDrops records how many gear and material drops are
 * waiting. Drop and DropAll take drops from the front of a DropsPack and spawn each one at a
 * random destination removed from the shared list. Each spawn gets an auto-collect duration read
 * from a curve using the distance between the human player and the destination. The registered
 * CollectibleDrop list drives ManualUpdate, ForceCollectDrops and StartCollectingWithTransform,
 * and ResetDrops snapshots the undistributed drop lists into a session dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WelroLor
{
    public class GameDropManager : DropManager
    {
        /// <summary>
        /// Maps the distance from player to destination onto an auto-collect duration, which
        /// SpawnDropPrefab clamps to 0.1–10.
        /// </summary>
        [SerializeField]
        private AnimationCurve m_autoCollectDurationPerDistance;

        [Header("Basic drop prefabs")]
        [SerializeField]
        protected GameObject m_CollectiblePoolPrefab_Currency;

        /// <summary>
        /// Keyed by the index of each list in UndistributedDrops; it stays null until the first
        /// ResetSessionUndistributedDrops call.
        /// </summary>
        protected Dictionary<int, List<Drop>> m_undistributedDropsSession = null;

        [SerializeField]
        protected MightyCurrencyType m_currencyType;

        public MightyCurrencyType CurrencyType
        {
            get { return m_currencyType; }
        }

        /// <summary>
        /// The byte casts in GenerateDrops keep only the low 8 bits, so a list of 256 drops would
        /// be recorded as 0.
        /// </summary>
        private byte m_gearDropCount;
        public byte GearDropCount { get { return m_gearDropCount; } set { m_gearDropCount = value; } }

        private byte m_materialDropCount;
        public byte MaterialDropCount { get { return m_materialDropCount; } set { m_materialDropCount = value; } }

        /// <summary>
        /// Byte operands are promoted to int, so 200 gear and 100 material drops give 300 with no
        /// wrap.
        /// </summary>
        public int DropCounts
        {
            get { return GearDropCount + MaterialDropCount; }
        }

        //---------------------------------------------------------------------

        public virtual void OnLevelComplete(ITrackedObject lastTrackedObject)
        {
            SaveDropTables();
        }

        //---------------------------------------------------------------------

        public virtual void ResetDrops()
        {
            ResetSessionUndistributedDrops();
        }

        //---------------------------------------------------------------------

        public override void GenerateDrops(Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            base.GenerateDrops(dropResults);

            // DropType values are cast to int and used as indices into the undistributed drop
            // lists.
            GearDropCount = (byte)m_undistributedDrops[(int)DropType.Gear].Count;
            MaterialDropCount = (byte)m_undistributedDrops[(int)DropType.Material].Count;
        }

        //---------------------------------------------------------------------

        protected override void RegroupMaterialDrops()
        {
            // With no material drops the base regrouping is skipped entirely.
            if (MaterialDropCount == 0)
                return;

            base.RegroupMaterialDrops();

            // The count is read again from the list after the base call, rather than kept from
            // before it.
            MaterialDropCount = (byte)UndistributedDrops[(int)DropType.Material].Count;
        }

        //---------------------------------------------------------------------

        // Called by the drop UI to immediately collect all drops
        public void ForceCollectDrops()
        {
            // The loop ends only if each ReturnToPool removes the entry from m_collectibleDrops,
            // as UnregisterCollectibleDrop does.
            while (m_collectibleDrops.Count > 0)
            {
                var dropCoin = m_collectibleDrops[0];
                // Entries without drop data are returned to the pool without being collected.
                if (dropCoin.m_drop != null)
                {
                    dropCoin.Collect();
                }
                dropCoin.ReturnToPool();
            }
        }

        public void StartCollectingWithTransform(Transform transform)
        {
            // Changing m_collectibleDrops during this foreach would throw, so
            // StartCollectingWithTransform must not register or unregister drops.
            foreach (var drop in m_collectibleDrops)
            {
                if (drop.m_drop != null)
                {
                    drop.StartCollectingWithTransform(transform);
                }
            }
        }

        //---------------------------------------------------------------------

        public void Drop(DropsPack dropsPack, Vector3 position, ref List<Vector3> dropDestinations)
        {
            // Spawns only the first drop in the pack; a null or empty pack does nothing.
            if (dropsPack.Drops == null || dropsPack.Drops.Count == 0)
                return;

            // Find collectible
            Drop drop = dropsPack.Drops[0];
            SpawnDropPrefab(drop, position, ref dropDestinations);

            // Removing the drop after spawning shrinks the pack by one on each call.
            dropsPack.Drops.RemoveAt(0);
        }

        //---------------------------------------------------------------------

        public void DropAll(DropsPack dropsPack, Vector3 position, ref List<Vector3> dropDestinations)
        {
            // Loops until the pack is empty and needs one destination point for every drop in it.
            if (dropsPack.Drops == null)
                return;

            while (0 < dropsPack.Drops.Count)
            {
                // Find collectible
                Drop drop = dropsPack.Drops[0];
                SpawnDropPrefab(drop, position, ref dropDestinations);

                dropsPack.Drops.RemoveAt(0);
            }
        }

        //---------------------------------------------------------------------

        private void SpawnDropPrefab(Drop drop, Vector3 position, ref List<Vector3> dropDestinations)
        {
            string poolName = drop.GetCollectibleDropKey();

            // Spawn it to a random available destination point
            int index = m_RNG.Next(0, dropDestinations.Count);
            Vector3 destination = dropDestinations[index];
            dropDestinations.RemoveAt(index);

            // Requires a human player to exist, since its position sets the travel distance.
            Vector3 playerPosition = WelroLorEntitiesManager.Instance.HumanPlayer.transform.position;

            Vector3 wayVector = (destination - playerPosition);
            // For example, if the curve gives 0.02 the duration is raised to 0.1, and if it gives
            // 30 it is capped at 10.
            float autoCollectDuration = m_autoCollectDurationPerDistance.Evaluate(wayVector.magnitude);
            autoCollectDuration = Mathf.Clamp(autoCollectDuration, 0.1f, 10.0f);

            var element = MightyPoolManager.GetFreeElement<CollectibleDrop>(poolName);
            element.Reset(drop, position, destination, autoCollectDuration);
        }

        //---------------------------------------------------------------------

        protected void ResetSessionUndistributedDrops()
        {
            // The dictionary is created once, sized to the number of undistributed lists, and
            // reused on later resets.
            if (m_undistributedDropsSession == null)
                m_undistributedDropsSession = new Dictionary<int, List<Drop>>(UndistributedDrops.Count);

            m_undistributedDropsSession.Clear();
            for (int i = 0; i < UndistributedDrops.Count; ++i)
            {
                var undistributedDrops = UndistributedDrops[i];
                // Because the dictionary was just cleared, this check finds no key and a new list
                // is created for every index.
                if (!m_undistributedDropsSession.ContainsKey(i))
                    m_undistributedDropsSession[i] = new List<Drop>(undistributedDrops.Count);

                var undistributedDropsSession = m_undistributedDropsSession[i];
                undistributedDropsSession.Clear();
                for (int j = 0; j < undistributedDrops.Count; ++j)
                {
                    // Copies references into separate lists, so later changes to
                    // UndistributedDrops do not change the session lists, although the Drop
                    // objects themselves are shared.
                    undistributedDropsSession.Add(undistributedDrops[j]);
                }
            }
        }
        /// <summary>
        /// Empty in this class; derived managers supply the distribution.
        /// </summary>
        public virtual void DistributeDrops()
        {

        }
        /// <summary>
        /// The base returns null, so a caller that passes the result to Drop needs an override.
        /// </summary>
        public virtual DropsPack RetrieveDropsPack(GameplayElementType sourceType)
        {
            return null;
        }

        List<CollectibleDrop> m_collectibleDrops = new List<CollectibleDrop>();
        //---------------------------------------------------------------------

        /// <summary>
        /// Called by collectibles when they're getting back from the pool
        /// </summary>
        public void RegisterCollectibleDrop(CollectibleDrop collectibleDrop)
        {
            m_collectibleDrops.Add(collectibleDrop);
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Called by collectibles when they're going back to the pool
        /// </summary>
        public void UnregisterCollectibleDrop(CollectibleDrop collectibleDrop)
        {
            m_collectibleDrops.Remove(collectibleDrop);
        }

        public void ManualUpdate()
        {
            // Iterating backwards keeps the loop valid if a drop unregisters while it is being
            // updated.
            for (int i = m_collectibleDrops.Count - 1; i >= 0; --i)
            {
                m_collectibleDrops[i].ManualUpdate();
            }
        }
    }
}
