using Rendavio;
using System;
using System.Collections.Generic;

namespace WelroLor
{
    /// <summary>
    /// Base of the drop managers (game, story, rift, gacha, recycle). It loads the drop tables named
    /// by MightyDropDefinitions, draws each of them once with its own RNG and keeps the result as
    /// undistributed drops: one list per DropType value, keyed by (int)DropType, so key i always
    /// exists for i in [0, Count[.
    /// </summary>
    [Serializable]
    public abstract class DropManager
    {
        [NonSerialized]
        protected Random m_RNG = null;

        [NonSerialized]
        protected Dictionary<int, List<Drop>> m_undistributedDrops = new Dictionary<int, List<Drop>>();

        /// <summary>
        /// Every table loaded so far (the roots and the tables they nest), by table ID.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, MightyDropTable> m_dropTables = new Dictionary<string, MightyDropTable>();

        /// <summary>
        /// IDs of the tables named by the last LoadDropTables call, in order; each is drawn once.
        /// </summary>
        [NonSerialized]
        private List<string> m_rootDropTableIds = new List<string>();

        public Random RNG
        {
            get
            {
                if (m_RNG == null)
                {
                    m_RNG = new Random();
                }
                return m_RNG;
            }
        }

        public Dictionary<int, List<Drop>> UndistributedDrops
        {
            get { return m_undistributedDrops; }
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Creates the RNG on first use (it is kept afterwards, so a sequence of draws continues),
        /// gives every drop type an empty list and forgets the loaded tables.
        /// </summary>
        public virtual void Initialize()
        {
            if (m_RNG == null)
            {
                m_RNG = new Random();
            }

            if (m_undistributedDrops == null)
            {
                m_undistributedDrops = new Dictionary<int, List<Drop>>();
            }
            ClearUndistributedDrops();

            if (m_dropTables == null)
            {
                m_dropTables = new Dictionary<string, MightyDropTable>();
            }
            m_dropTables.Clear();

            if (m_rootDropTableIds == null)
            {
                m_rootDropTableIds = new List<string>();
            }
            m_rootDropTableIds.Clear();
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Loads each definition's table and the tables it nests (with the player's saved table
        /// progress). The definitions replace the ones of an earlier call; a name with no table in
        /// Resources is skipped with a warning.
        /// </summary>
        public void LoadDropTables(MightyDropDefinition[] dropDefinitions)
        {
            if (m_dropTables == null || m_rootDropTableIds == null)
            {
                Initialize();
            }

            m_rootDropTableIds.Clear();
            if (dropDefinitions == null)
            {
                return;
            }

            for (int i = 0; i < dropDefinitions.Length; ++i)
            {
                MightyDropDefinition definition = dropDefinitions[i];
                if (definition == null || string.IsNullOrEmpty(definition.DropTableName))
                {
                    continue;
                }

                string tableId = definition.DropTableName;
                MightyDropTable.RecursiveLoadFromId(tableId, ref m_dropTables);
                if (!m_dropTables.ContainsKey(tableId))
                {
                    Debug.LogWarning("DropManager: no drop table \"" + tableId + "\" in Resources.");
                    continue;
                }

                m_rootDropTableIds.Add(tableId);
            }
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Writes the daily state of every loaded table to the player profile (needs MightyGlobalData).
        /// </summary>
        public void SaveDropTables()
        {
            if (m_dropTables == null || !SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
            {
                return;
            }

            foreach (MightyDropTable dropTable in m_dropTables.Values)
            {
                dropTable.Save();
            }
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Replaces the undistributed drops with a new draw: the rules of every loaded table are
        /// refreshed, then each root table is drawn once (its entries' amounts say how many times a
        /// nested table is drawn). When dropResults is given, it counts the picks of each entry.
        /// </summary>
        public virtual void GenerateDrops(Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            if (m_undistributedDrops == null || m_dropTables == null)
            {
                Initialize();
            }

            ClearUndistributedDrops();

            foreach (MightyDropTable dropTable in m_dropTables.Values)
            {
                dropTable.RefreshRules();
            }

            for (int i = 0; i < m_rootDropTableIds.Count; ++i)
            {
                string tableId = m_rootDropTableIds[i];
                MightyDropTable dropTable = GetDropTable(tableId);
                if (dropTable == null)
                {
                    continue;
                }

                if (dropResults != null && !dropResults.ContainsKey(tableId))
                {
                    MightyDropTable.RecursiveGetDropsFromId(tableId, ref dropResults);
                }

                dropTable.GenerateDrops(m_undistributedDrops, 1, this, dropResults);
            }
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Merges the material drops of one type and element into a single drop whose quantity is
        /// their sum; the first drop of each kind is kept (with its rarity) in its place.
        /// </summary>
        protected virtual void RegroupMaterialDrops()
        {
            List<Drop> materialDrops;
            if (m_undistributedDrops == null || !m_undistributedDrops.TryGetValue((int)DropType.Material, out materialDrops))
            {
                return;
            }

            List<Drop> regrouped = new List<Drop>(materialDrops.Count);
            for (int i = 0; i < materialDrops.Count; ++i)
            {
                MaterialDrop materialDrop = materialDrops[i] as MaterialDrop;
                if (materialDrop == null)
                {
                    regrouped.Add(materialDrops[i]);
                    continue;
                }

                MaterialDrop sameKind = null;
                for (int j = 0; j < regrouped.Count; ++j)
                {
                    MaterialDrop candidate = regrouped[j] as MaterialDrop;
                    if (candidate != null && candidate.MaterialType == materialDrop.MaterialType && candidate.MaterialElement == materialDrop.MaterialElement)
                    {
                        sameKind = candidate;
                        break;
                    }
                }

                if (sameKind != null)
                {
                    sameKind.Quantity += materialDrop.Quantity;
                }
                else
                {
                    regrouped.Add(materialDrop);
                }
            }

            materialDrops.Clear();
            materialDrops.AddRange(regrouped);
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// A loaded table, loading it (and its nested tables) on first request; null when Resources
        /// has no such table.
        /// </summary>
        public MightyDropTable GetDropTable(string id)
        {
            if (m_dropTables == null)
            {
                m_dropTables = new Dictionary<string, MightyDropTable>();
            }

            MightyDropTable dropTable;
            if (!m_dropTables.TryGetValue(id, out dropTable))
            {
                MightyDropTable.RecursiveLoadFromId(id, ref m_dropTables);
                m_dropTables.TryGetValue(id, out dropTable);
            }

            return dropTable;
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Hands every undistributed drop to the reward pack, in drop type order.
        /// </summary>
        public void FillRewardPack(RewardPack rewardPack)
        {
            if (m_undistributedDrops == null)
            {
                return;
            }

            int count = GetDropListCount();
            for (int i = 0; i < count; ++i)
            {
                List<Drop> drops;
                if (!m_undistributedDrops.TryGetValue(i, out drops))
                {
                    continue;
                }

                for (int j = 0; j < drops.Count; ++j)
                {
                    rewardPack.GatherDrop(drops[j]);
                }
            }
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// The drop type of a currency: soft currency drops as Coins, shards as Shards, the others
        /// under their own name.
        /// </summary>
        public static DropType GetDropType(MightyCurrencyType currencyType)
        {
            switch (currencyType)
            {
                case MightyCurrencyType.Soft:
                    return DropType.Coins;
                case MightyCurrencyType.Hard:
                    return DropType.Hard;
                case MightyCurrencyType.Shard:
                    return DropType.Shards;
                case MightyCurrencyType.Experience:
                    return DropType.Experience;
                case MightyCurrencyType.HardGachaKey:
                    return DropType.HardGachaKey;
                case MightyCurrencyType.EventGachaKey:
                    return DropType.EventGachaKey;
                case MightyCurrencyType.GuildGachaKey:
                    return DropType.GuildGachaKey;
                case MightyCurrencyType.RaidTicket:
                    return DropType.RaidTicket;
            }

            throw new ArgumentOutOfRangeException("currencyType", "No drop type for currency " + currencyType.ToString());
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Number of drop lists: one per DropType.
        /// </summary>
        private static int GetDropListCount()
        {
            return (int)DropType.Count;
        }

        private void ClearUndistributedDrops()
        {
            int count = GetDropListCount();
            for (int i = 0; i < count; ++i)
            {
                List<Drop> drops;
                if (m_undistributedDrops.TryGetValue(i, out drops))
                {
                    drops.Clear();
                }
                else
                {
                    m_undistributedDrops[i] = new List<Drop>();
                }
            }
        }
    }
}
