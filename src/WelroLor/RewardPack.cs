/*
 * Accumulates what a player collects from one reward source: experience, gear drops, material
 * drops and currencies. GatherDrop routes each drop by type into these stores, and each addition
 * notifies the matching watcher callbacks, which are kept only in memory. A watcher registered
 * late is first replayed the current state, so it also sees earlier drops. Clear resets the stored
 * rewards but leaves the watchers and the source id in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class RewardPack
    {
        public uint Experience;

        public List<GearDrop> GearDrops = new List<GearDrop>();

        public List<MaterialDrop> MaterialDrops = new List<MaterialDrop>();

        public MightyResourcesPack Resources = new MightyResourcesPack();

        // this variable store the guid of the RewardSource that was the initial origin of the RewardPack
        public string m_rewardSourceGUID;

        /// <summary>
        /// Starts true and becomes false on any gather or reward call, even one with zero quantity;
        /// only Clear sets it back. Not saved.
        /// </summary>
        [NonSerialized]
        private bool m_isEmpty = true;

        /// <summary>
        /// The watcher lists are not serialized and are emptied only by ClearWatchers.
        /// </summary>
        [NonSerialized]
        private List<OnGearDropGathered> m_GearDropWatchers = new List<OnGearDropGathered>();

        [NonSerialized]
        private List<OnMaterialDropGathered> m_MaterialDropWatchers = new List<OnMaterialDropGathered>();

        [NonSerialized]
        private List<OnCurrencyGathered> m_CurrencyDropWatchers = new List<OnCurrencyGathered>();

        [NonSerialized]
        private List<OnExperienceGathered> m_ExperienceDropWatchers = new List<OnExperienceGathered>();

        public bool IsEmpty
        {
            get { return m_isEmpty; }
        }

        /// <summary>
        /// Adds the watcher, then calls it once per existing gear drop index; with three drops
        /// already stored, it receives 0, 1 and 2 before any new drop.
        /// </summary>
        public void RegisterGearDropWatcher(OnGearDropGathered watcher)
        {
            m_GearDropWatchers.Add(watcher);

            for (int i = 0; i < GearDrops.Count; ++i)
            {
                watcher.Invoke(i);
            }
        }

        public void RegisterMaterialDropWatcher(OnMaterialDropGathered watcher)
        {
            m_MaterialDropWatchers.Add(watcher);

            for (int i = 0; i < MaterialDrops.Count; ++i)
            {
                watcher.Invoke(i);
            }
        }

        /// <summary>
        /// Calls the new watcher at once with the current soft currency total, cast to int. Later
        /// notifications also pass the running total, not the amount just added.
        /// </summary>
        public void RegisterCurrencyDropWatcher(OnCurrencyGathered watcher)
        {
            m_CurrencyDropWatchers.Add(watcher);

            watcher.Invoke((int)Resources.SoftCurrency);
        }

        public void RegisterExperienceDropWatcher(OnExperienceGathered watcher)
        {
            m_ExperienceDropWatchers.Add(watcher);

            watcher.Invoke((int)Experience);
        }

        public void ClearWatchers()
        {
            m_GearDropWatchers.Clear();
            m_MaterialDropWatchers.Clear();
            m_CurrencyDropWatchers.Clear();
            m_ExperienceDropWatchers.Clear();
        }

        /// <summary>
        /// Called with the index of the drop just appended, so watchers can read GearDrops at that
        /// index.
        /// </summary>
        public void OnGearDropGathered(int gearDropIndex)
        {
            for (int i = 0; i < m_GearDropWatchers.Count; ++i)
            {
                m_GearDropWatchers[i].Invoke(gearDropIndex);
            }
        }

        public void OnMaterialDropGathered(int materialDropIndex)
        {
            for (int i = 0; i < m_MaterialDropWatchers.Count; ++i)
            {
                m_MaterialDropWatchers[i].Invoke(materialDropIndex);
            }
        }

        public void OnCurrencyGathered()
        {
            for (int i = 0; i < m_CurrencyDropWatchers.Count; ++i)
            {
                m_CurrencyDropWatchers[i].Invoke((int)Resources.SoftCurrency);
            }
        }

        /// <summary>
        /// Hard currency is stored by RewardCurrency but triggers no watcher.
        /// </summary>
        public void OnHardDropGathered()
        {
        }

        public void OnExperienceDropGathered()
        {
            for (int i = 0; i < m_ExperienceDropWatchers.Count; ++i)
            {
                m_ExperienceDropWatchers[i].Invoke((int)Experience);
            }
        }

        /// <summary>
        /// The empty flag is cleared before the type switch, so it is already false even when an
        /// unknown type throws.
        /// </summary>
        public void GatherDrop(Drop drop)
        {
            m_isEmpty = false;

            var dropType = drop.GetDropType();

            switch (dropType)
            {
                case DropType.Gear:
                    {
                        GearDrops.Add(drop as GearDrop);
                        OnGearDropGathered(GearDrops.Count - 1);
                        break;
                    }

                case DropType.Material:
                    {
                        MaterialDrops.Add(drop as MaterialDrop);
                        OnMaterialDropGathered(MaterialDrops.Count - 1);
                        break;
                    }

                case DropType.Experience:
                    {
                        // Experience drops are read as CurrencyDrop for their quantity, but the
                        // amount goes to Experience, not Resources.
                        RewardExperience((drop as CurrencyDrop).Quantity);
                        break;
                    }

                // All these currency kinds go through RewardCurrency with the drop's own currency
                // type.
                case DropType.Coins:
                case DropType.Shards:
                case DropType.Hard:
                case DropType.HardGachaKey:
                case DropType.EventGachaKey:
                case DropType.GuildGachaKey:
                case DropType.RaidTicket:
                    {
                        var currencyDrop = (CurrencyDrop)drop;
                        RewardCurrency(currencyDrop.CurrencyType, currencyDrop.Quantity);
                        break;
                    }

                default:
                    throw new ArgumentOutOfRangeException("Invalid drop type " + dropType.ToString());
            }
        }

        public void RewardExperience(uint experience)
        {
            m_isEmpty = false;

            // A zero amount marks the pack non-empty but adds nothing and notifies no watcher.
            if (experience == 0)
            {
                return;
            }

            this.Experience += experience;

            OnExperienceDropGathered();
        }

        public void RewardCurrency(MightyCurrencyType type, uint quantity)
        {
            m_isEmpty = false;

            if (quantity == 0)
            {
                return;
            }

            this.Resources.AddCurrency(type, quantity);

            // Soft and Shard both notify the currency watchers, which receive the soft currency
            // total. Hard goes to the empty hook, and any other type notifies no one.
            switch (type)
            {
                case MightyCurrencyType.Soft:
                    OnCurrencyGathered();
                    break;

                case MightyCurrencyType.Hard:
                    OnHardDropGathered();
                    break;

                case MightyCurrencyType.Shard:
                    OnCurrencyGathered();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Rejects a null source, then stores its Guid; the string overload stores whatever id it
        /// is given, including null.
        /// </summary>
        public void Initialize(RewardSource rewardSource)
        {
            if (null == rewardSource)
            {
                throw new ArgumentNullException("RewardSource");
            }

            Initialize(rewardSource.Guid);
        }

        public void Initialize(String rewardSourceGUID)
        {
            m_rewardSourceGUID = rewardSourceGUID;
        }

        /// <summary>
        /// StoryRewardPack overrides this to also reset its objective bits; watchers and the source
        /// id survive a Clear.
        /// </summary>
        public virtual void Clear()
        {
            m_isEmpty = true;

            Experience = 0;
            GearDrops.Clear();
            MaterialDrops.Clear();
            Resources.Reset();
        }

        /// <summary>
        /// Builds a multi-line debug listing in which each gear and material drop uses its own
        /// ToString.
        /// </summary>
        public override String ToString()
        {
            String debugString = "Collected drops:";

            debugString += "\nGears:";

            foreach (var gearDrop in GearDrops)
            {
                debugString += "\n- " + gearDrop.ToString();
            }

            debugString += "\nMaterials:";

            foreach (var materialDrop in MaterialDrops)
            {
                debugString += "\n- " + materialDrop.ToString();
            }

            debugString += "\nResources:" + Resources.ToString();

            debugString += "\nExperience: " + Experience.ToString() + " xp";

            return debugString;
        }
    }
}
