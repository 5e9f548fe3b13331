/*
 * Drop manager for story levels. After the base drop generation, it re-splits the total coin
 * amount into currency drops, adds a separate set of bonus coin packs scaled from that total, and
 * ranks gear and material drops against the quest's best-drop lists to set their rarity. Session
 * copies of the drops and bonus coins then go to a DropDistributor, which serves packs by source
 * type and holds the best-drops pack spawned on level completion.
 */
using Rendavio;
using System;
using System.Collections.Generic;
using UnityEngine;

using SplitSizeType = System.UInt32;


namespace WelroLor
{
    [Serializable]
    public sealed class StoryDropManager : GameDropManager
    {
        [Header("Story drop settings")]
        [SerializeField]
        private DropDistributor m_dropDistributor;

        /// <summary>
        /// Bonus packs rebuilt on each GenerateDrops. The session list is the copy handed to the
        /// distributor.
        /// </summary>
        private List<Drop> m_bonusCoins = new List<Drop>();
        private List<Drop> m_bonusCoinsSession;
        /// <summary>
        /// The number of bonus packs, and also the minimum total of bonus coins.
        /// </summary>
        public UInt32 BonusCoinsPackCount = 10;

        [Range(0.0f, 1.0f)]
        public float BonusCoinsFactor = 0.25f;

        /// <summary>
        /// Percentages passed with the coin total to DropTools.GenerateDroppedCurrencyList when
        /// coins are re-split.
        /// </summary>
        [SerializeField]
        private UInt32 m_currencyRareAmountPercentage = 21;

        [SerializeField]
        private UInt32 m_currencyUncommonAmountPercentage = 11;

        /// <summary>
        /// Rank thresholds in percent, used by AssignDropRarity.
        /// </summary>
        [SerializeField]
        private UInt32 m_itemRarePercentage = 5;

        [SerializeField]
        private UInt32 m_itemUncommonPercentage = 35;

        public  StoryDropManager()
        {

        }

        public DropDistributor DropDistributor
        {
            get
            {
                return m_dropDistributor;
            }
        }

        /// <summary>
        /// The bonus session is restored from m_bonusCoins before redistribution, so the same bonus
        /// packs are distributed again.
        /// </summary>
        public override void ResetDrops()
        {
            base.ResetDrops();

            ResetSessionBonusDrops();
            this.DropDistributor.Reset();
            DistributeDrops();
        }

        /// <summary>
        /// The order matters. The coin total is read before the coins are re-split, bonus packs are
        /// scaled from that same total, and the session copies are made only after every list is
        /// final.
        /// </summary>
        public override void GenerateDrops(Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            base.GenerateDrops(dropResults);

            UInt32 amount = GetSoftCurrencyDropAmount();
            SplitSoftCurrencyDrops(amount);
            GenerateBonusDrops(amount);

            RegroupMaterialDrops();

            AssignDropRarity();

            ResetSessionUndistributedDrops();

            ResetSessionBonusDrops();

        }

        private UInt32 GetSoftCurrencyDropAmount()
        {
            List<Drop> currencyDrops = UndistributedDrops[(int)DropType.Coins];
            UInt32 amount = 0;

            // Each element is cast to CurrencyDrop, so any other drop type in the coin list throws
            // InvalidCastException.
            foreach (CurrencyDrop drop in currencyDrops)
            {
                amount += drop.Quantity;
            }

            return amount;
        }

        private void SplitSoftCurrencyDrops(UInt32 amount)
        {
            List<Drop> currencyDrops = UndistributedDrops[(int)DropType.Coins];
            currencyDrops.Clear();
            // The existing coin drops are discarded and replaced by new currency drops generated
            // from the total.
            DropTools.GenerateDroppedCurrencyList(ref currencyDrops, amount, 5, 20, 40, m_currencyRareAmountPercentage, m_currencyUncommonAmountPercentage, RNG);
        }

        private void ResetSessionBonusDrops()
        {
            if (null == m_bonusCoinsSession)
            {
                m_bonusCoinsSession = new List<Drop>(m_bonusCoins.Count);
            }

            m_bonusCoinsSession.Clear();

            for (int i = 0; i < m_bonusCoins.Count; ++i)
            {
                m_bonusCoinsSession.Add(m_bonusCoins[i]);
            }
        }

        private void GenerateBonusDrops(SplitSizeType amount)
        {
            float bonusFactor = this.BonusCoinsFactor;
            SplitSizeType count = this.BonusCoinsPackCount;

            // The bonus total is the larger of the pack count and the truncated factor times the
            // amount. With 200 coins and a factor of 0.25, the total is 50. With 20 coins it would
            // be 5, which is raised to 10.
            amount = Math.Max(count, (UInt32)(((float)amount) * bonusFactor));


            this.m_bonusCoins.Clear();
            List<UInt32> list = new List<UInt32>((int)count);
            DropTools.GenerateDroppedCurrencyList(ref list, amount, (int)count, 20.0f , RNG);

            for (int  i = 0; i < list.Count; ++i)
            {
                // Every bonus pack is Common and uses this manager's currency type.
                this.m_bonusCoins.Add( new CurrencyDrop(list[i], this.m_currencyType, DropRarity.Common) );
            }
        }

        /// <summary>
        /// Rarity is assigned only when gear or material drops exist and the current level has a
        /// quest. Otherwise the existing rarities stay.
        /// </summary>
        private void AssignDropRarity()
        {
            if (GearDropCount > 0 || MaterialDropCount > 0)
            {
                if (SingletonMonoBehaviour<MightyGlobalData>.IsCreated () &&
                    SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc != null &&
                    SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc.Quest != null)
                {

                    LevelDescriptor levelDescriptor = SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc;
                    QuestData quest = levelDescriptor.Quest;
                    StoryCastleDifficulty difficulty = levelDescriptor.CastleDifficulty;

                    if (GearDropCount > 0)
                    {
                        string[] bestDropIds = quest.GetBestGearDrops(difficulty);
                        List<Drop> gearDrops = UndistributedDrops[(int)DropType.Gear];
                        AssignDropRarity(bestDropIds, gearDrops);
                    }

                    if (MaterialDropCount > 0)
                    {
                        string[] bestDropIds = quest.GetBestMaterialDrops(difficulty);
                        List<Drop> materialDrops = UndistributedDrops[(int)DropType.Material];
                        AssignDropRarity(bestDropIds, materialDrops);
                    }

                    // Currency takes all rarity, never modified
                }
            }
        }

        /// <summary>
        /// Rank is the drop's 1-based position in the best list, as a percentage of the list
        /// length, and a drop not in the list ranks 0. With 20 IDs and the defaults of 5 and 35:
        /// the first ID gives 5, which is Rare; the third gives 15, which is Uncommon; the eighth
        /// gives 40, which is Common. An empty list gives 0/0, which is NaN, and both comparisons
        /// fail, so the drop is Rare.
        /// </summary>
        private void AssignDropRarity(string[] bestDropIds, List<Drop> drops)
        {
            foreach (Drop drop in drops)
            {
                string dropId = drop.ToString();
                float rank = 0.0f;
                for (int i = 0; i < bestDropIds.Length; ++i)
                {
                    string bestDropId = bestDropIds[i];
                    if (bestDropId == dropId)
                    {
                        rank = i + 1;
                        break;
                    }
                }
                rank = 100 * (rank / bestDropIds.Length);

                DropRarity rarity = DropRarity.Rare;
                if (rank > m_itemRarePercentage)
                {
                    rarity = DropRarity.Uncommon;
                }

                if (rank > m_itemUncommonPercentage)
                {
                    rarity = DropRarity.Common;
                }

                drop.DropRarity = rarity;
            }

        }


        /// <summary>
        /// Returns early when the best pack has no drop list. Otherwise it needs the last tracked
        /// object and its transform, and spawns one drop per point found on the navmesh around that
        /// position.
        /// </summary>
        public override void OnLevelComplete(ITrackedObject lastTrackedObject)
        {
            base.OnLevelComplete(lastTrackedObject);

            if (null == DropDistributor.BestDropsPack.Drops)
            {
                return ;
            }

            if (null == lastTrackedObject)
            {
                throw new System.ArgumentNullException("lastTrackedObject");
            }

            List<Vector3> spawnPoints = new List<Vector3>();
            Transform objectTransform = lastTrackedObject.GetLinkedTransform();

            if (null == objectTransform)
            {
                throw new System.NullReferenceException("lastTrackedObject doesn't have a linked transform!");
            }

            // get postions to spawn drops
            UPMUtilities.ComputeSurroundingPositionsInNavmesh(ref spawnPoints, DropDistributor.BestDropsPack.Drops.Count, objectTransform.position);

            DropAll(DropDistributor.BestDropsPack, objectTransform.position, ref spawnPoints);
        }

        /// <summary>
        /// Same sequence as the rift manager, followed by handing the bonus coin session to the
        /// distributor.
        /// </summary>
        public override void DistributeDrops()
        {
            m_dropDistributor.Initialize();
            m_dropDistributor.ComputeDropSourceCount();
            m_dropDistributor.RNG = RNG;
            m_dropDistributor.DistributeDrops(ref m_undistributedDropsSession);
            m_dropDistributor.DistributeBonusDrops(ref m_bonusCoinsSession);
        }

        public override DropsPack RetrieveDropsPack(GameplayElementType sourceType)
        {
            return m_dropDistributor.RetrieveDropsPack(sourceType);
        }
    }
}
