using Rendavio;
using System;
using System.Collections.Generic;
using UnityEngine;

using Random = System.Random;

namespace WelroLor
{
    /// <summary>
    /// Spreads a level's generated drops over its drop sources. The level's spawners say how many
    /// enemies, chests and destructibles it holds; each of them gets one DropsPack, retrieved in
    /// spawn order. A drop goes to a source type drawn with weight (picking chance x source count),
    /// then to one of its packs at random. Rare gear and materials, and drops no source can take,
    /// go to the best pack, dropped at the level's end. Mimics drop the bonus pack.
    /// </summary>
    [Serializable]
    public class DropDistributor
    {
        private static readonly GameplayElementType[] s_sourceTypes =
        {
            GameplayElementType.Enemy,
            GameplayElementType.Chest,
            GameplayElementType.Destructible,
            GameplayElementType.Mimic,
        };

        [SerializeField]
        private DistributionData m_distributionData = CreateDefaultDistributionData();

        [NonSerialized]
        private Random m_RNG;

        [NonSerialized]
        private DropSourceCount m_dropSourceCount;

        [NonSerialized]
        private Dictionary<GameplayElementType, List<DropsPack>> m_dropsPacks;

        [NonSerialized]
        private Dictionary<GameplayElementType, int> m_retrievedPackCounts;

        [NonSerialized]
        private DropsPack m_bestDropsPack = new DropsPack();

        [NonSerialized]
        private DropsPack m_bonusDropsPack = new DropsPack();

        public Random RNG
        {
            set { m_RNG = value; }
        }

        public DropsPack BestDropsPack
        {
            get
            {
                if (m_bestDropsPack == null)
                {
                    m_bestDropsPack = new DropsPack();
                }
                return m_bestDropsPack;
            }
        }

        public DropsPack BonusDropsPack
        {
            get
            {
                if (m_bonusDropsPack == null)
                {
                    m_bonusDropsPack = new DropsPack();
                }
                return m_bonusDropsPack;
            }
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Starts a new distribution: no packs, nothing retrieved, best and bonus packs empty (the
        /// same pack objects are kept, so holders of the bonus pack see its new content).
        /// </summary>
        public void Initialize()
        {
            if (m_dropsPacks == null)
            {
                m_dropsPacks = new Dictionary<GameplayElementType, List<DropsPack>>();
                m_retrievedPackCounts = new Dictionary<GameplayElementType, int>();
            }

            for (int i = 0; i < s_sourceTypes.Length; ++i)
            {
                GameplayElementType sourceType = s_sourceTypes[i];
                List<DropsPack> packs;
                if (m_dropsPacks.TryGetValue(sourceType, out packs))
                {
                    packs.Clear();
                }
                else
                {
                    m_dropsPacks[sourceType] = new List<DropsPack>();
                }
                m_retrievedPackCounts[sourceType] = 0;
            }

            BestDropsPack.Clear();
            BonusDropsPack.Clear();
        }

        /// <summary>
        /// Empties every pack (those already handed to sources too) before a retry.
        /// </summary>
        public void Reset()
        {
            if (m_dropsPacks != null)
            {
                foreach (List<DropsPack> packs in m_dropsPacks.Values)
                {
                    for (int i = 0; i < packs.Count; ++i)
                    {
                        packs[i].Clear();
                    }
                }

                for (int i = 0; i < s_sourceTypes.Length; ++i)
                {
                    m_retrievedPackCounts[s_sourceTypes[i]] = 0;
                }
            }

            BestDropsPack.Clear();
            BonusDropsPack.Clear();
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Counts the current level's drop sources (from its dungeon's spawners) and makes one empty
        /// pack for each enemy, chest and destructible.
        /// </summary>
        public void ComputeDropSourceCount()
        {
            if (m_dropsPacks == null)
            {
                Initialize();
            }

            m_dropSourceCount = new DropSourceCount();
            if (SingletonMonoBehaviour<MightyBaseGame>.IsCreated())
            {
                EmptyMightyLevel level = SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel;
                if (level != null && level.Dungeon != null)
                {
                    level.Dungeon.GetDropSourceCount(ref m_dropSourceCount);
                }
            }

            for (int i = 0; i < s_sourceTypes.Length; ++i)
            {
                GameplayElementType sourceType = s_sourceTypes[i];
                if (sourceType == GameplayElementType.Mimic)
                {
                    continue;
                }

                List<DropsPack> packs = m_dropsPacks[sourceType];
                packs.Clear();
                int count = m_dropSourceCount.GetSourceCount(sourceType);
                for (int j = 0; j < count; ++j)
                {
                    packs.Add(new DropsPack());
                }
            }
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Moves every drop of the lists into a pack; the lists are left empty.
        /// </summary>
        public void DistributeDrops(ref Dictionary<int, List<Drop>> undistributedDrops)
        {
            if (undistributedDrops == null)
            {
                return;
            }

            if (m_dropsPacks == null)
            {
                Initialize();
            }

            foreach (List<Drop> drops in undistributedDrops.Values)
            {
                for (int i = 0; i < drops.Count; ++i)
                {
                    Drop drop = drops[i];
                    if (drop == null)
                    {
                        continue;
                    }

                    DropsPack pack = IsBestDrop(drop) ? null : PickDropsPack(drop.GetDropType());
                    if (pack == null)
                    {
                        pack = BestDropsPack;
                    }
                    pack.AddDrop(drop);
                }
                drops.Clear();
            }
        }

        /// <summary>
        /// Moves the bonus drops into the bonus pack (a mimic's loot); the list is left empty.
        /// </summary>
        public void DistributeBonusDrops(ref List<Drop> bonusDrops)
        {
            if (bonusDrops == null)
            {
                return;
            }

            for (int i = 0; i < bonusDrops.Count; ++i)
            {
                if (bonusDrops[i] != null)
                {
                    BonusDropsPack.AddDrop(bonusDrops[i]);
                }
            }
            bonusDrops.Clear();
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// The next pack of a source type, for a source being set up; an empty pack once every
        /// counted source has its pack. Mimics get the bonus pack. A type that holds no drops
        /// throws KeyNotFoundException.
        /// </summary>
        public DropsPack RetrieveDropsPack(GameplayElementType sourceType)
        {
            if (sourceType == GameplayElementType.Mimic)
            {
                return BonusDropsPack;
            }

            if (Array.IndexOf(s_sourceTypes, sourceType) < 0)
            {
                throw new KeyNotFoundException("No drops pack for drop source type " + sourceType.ToString());
            }

            if (m_dropsPacks == null)
            {
                return new DropsPack();
            }

            List<DropsPack> packs = m_dropsPacks[sourceType];
            int index = m_retrievedPackCounts[sourceType];
            if (index >= packs.Count)
            {
                return new DropsPack();
            }

            m_retrievedPackCounts[sourceType] = index + 1;
            return packs[index];
        }

        //---------------------------------------------------------------------

        private static bool IsBestDrop(Drop drop)
        {
            DropType dropType = drop.GetDropType();
            return drop.DropRarity == DropRarity.Rare && (dropType == DropType.Gear || dropType == DropType.Material);
        }

        /// <summary>
        /// Draws the pack for a drop of this type, or null when no counted source may take it.
        /// </summary>
        private DropsPack PickDropsPack(DropType dropType)
        {
            float totalWeight = 0.0f;
            float[] weights = new float[s_sourceTypes.Length];
            for (int i = 0; i < s_sourceTypes.Length; ++i)
            {
                weights[i] = GetSourceWeight(s_sourceTypes[i], dropType);
                totalWeight += weights[i];
            }

            if (totalWeight <= 0.0f)
            {
                return null;
            }

            Random rng = m_RNG != null ? m_RNG : DropTools.DefaultRNG;
            double pick = rng.NextDouble() * totalWeight;
            int typeIndex = s_sourceTypes.Length - 1;
            for (int i = 0; i < s_sourceTypes.Length; ++i)
            {
                if (weights[i] > 0.0f && pick < weights[i])
                {
                    typeIndex = i;
                    break;
                }
                pick -= weights[i];
            }

            // The last type may be reached with a zero weight through rounding: take the last
            // weighted one instead.
            while (weights[typeIndex] <= 0.0f)
            {
                --typeIndex;
            }

            GameplayElementType sourceType = s_sourceTypes[typeIndex];
            if (sourceType == GameplayElementType.Mimic)
            {
                return BonusDropsPack;
            }

            List<DropsPack> packs = m_dropsPacks[sourceType];
            return packs[rng.Next(0, packs.Count)];
        }

        private float GetSourceWeight(GameplayElementType sourceType, DropType dropType)
        {
            int count = m_dropSourceCount.GetSourceCount(sourceType);
            if (count <= 0)
            {
                return 0.0f;
            }

            float chance;
            try
            {
                chance = m_distributionData.GetSourcePickingData(sourceType).GetDropChance(dropType);
            }
            catch (Exception)
            {
                // A drop type the picking data does not know never drops from a source.
                chance = 0.0f;
            }

            return Mathf.Max(0.0f, chance) * count;
        }

        /// <summary>
        /// What a new distributor starts with: enemies and chests drop everything, destructibles
        /// only currency, mimics only their bonus.
        /// </summary>
        private static DistributionData CreateDefaultDistributionData()
        {
            DistributionData data = new DistributionData();

            data.Enemy.CurrencyDrop.CanDropProbability = 1.0f;
            data.Enemy.ItemDrop.CanDropProbability = 1.0f;
            data.Enemy.ItemDrop.DropChances.Gear = 1.0f;
            data.Enemy.ItemDrop.DropChances.Material = 1.0f;

            data.Chest.CurrencyDrop.CanDropProbability = 1.0f;
            data.Chest.ItemDrop.CanDropProbability = 1.0f;
            data.Chest.ItemDrop.DropChances.Gear = 1.0f;
            data.Chest.ItemDrop.DropChances.Material = 1.0f;

            data.Destructible.CurrencyDrop.CanDropProbability = 1.0f;

            return data;
        }
    }
}
