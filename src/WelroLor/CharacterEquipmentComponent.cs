/*
 * Tracks the gear worn in each slot and keeps a StatsComponent with their summed stats. Every
 * equip or unequip call rebuilds the totals from scratch in RecomputeStats. That method reads the
 * current level's castle from the global data singleton. In a non-neutral castle, each piece whose
 * element differs from the castle's has its stats scaled by a factor chosen by difficulty before
 * they are added.
 */
using UnityEngine;
using System.Collections.Generic;

// component storing stats
namespace WelroLor
{
    public class CharacterEquipmentComponent : CharacterBaseComponent
    {
        StatsComponent m_equipmentStats;
        Dictionary<GearSlot, Gear> m_gearEquipment;

        public CharacterEquipmentComponent(BaseCharacter character) : base(character)
        {
            m_equipmentStats = new StatsComponent();
            m_gearEquipment = new Dictionary<GearSlot, Gear>();
            // Seeds GearSlot values 0 to 8 with null, so those keys exist from construction and an
            // empty slot shows as a null value.
            for (int i = 0; i < 9; i++)
            {
                m_gearEquipment.Add((GearSlot)i, null);
            }
        }

        public StatsComponent EquipmentStats { get { return m_equipmentStats; } }
        public Dictionary<GearSlot, Gear> GearEquipment { get { return m_gearEquipment; } }

        /// <summary>
        /// Clears the slot and rebuilds the totals at once.
        /// </summary>
        public void UnEquipSlot(GearSlot slot)
        {
            m_gearEquipment[slot] = null;
            RecomputeStats();
        }

        public void EquipStuff(GearSlot slot, Gear item)
        {
            m_gearEquipment[slot] = item;
            RecomputeStats();
        }

        /// <summary>
        /// Null entries are skipped, so they leave their slot as it was instead of clearing it.
        /// Each item goes to its own GearSlot, so a later item for the same slot replaces an
        /// earlier one. Stats are rebuilt once after the whole array.
        /// </summary>
        public void EquipStuff(Gear[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                Gear item = items[i];

                if (item != null)
                {
                    m_gearEquipment[item.GearSlot] = item;
                }
            }
            RecomputeStats();
        }

        void RecomputeStats()
        {
            // Totals start from zero because every equipped piece is added again below.
            m_equipmentStats.Reset();

            LevelDescriptor levelDescriptor = Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.LevelDescriptor;
            // With no castle data these defaults apply, so the element check below is skipped and
            // every piece counts at full value.
            GearElement currentCastleElement = GearElement.Neutral;
            StoryCastleDifficulty currentCastleDifficulty = StoryCastleDifficulty.NORMAL;
            if (levelDescriptor.CastleData)
            {
                currentCastleElement = levelDescriptor.CastleData.Element;
                currentCastleDifficulty = levelDescriptor.CastleDifficulty;
            }

            using (Dictionary<GearSlot, Gear>.Enumerator it = m_gearEquipment.GetEnumerator())
            {
                while (it.MoveNext())
                {
                    KeyValuePair<GearSlot, Gear> k = it.Current;
                    if (k.Value != null)
                    {
                        // Called on each equipped piece before its stats are read.
                        k.Value.UpdateGearScores();

						// A factor of 1 keeps full stats. It changes only in a non-neutral castle,
						// for pieces of another element, and a difficulty outside the three cases
						// also keeps 1.
						float elementalReduction = 1.0f;
							
						if(currentCastleElement != GearElement.Neutral)
                        {
                            if (currentCastleElement != k.Value.Element)
                            {
                                switch (currentCastleDifficulty)
                                {
                                    case StoryCastleDifficulty.NORMAL:
                                        elementalReduction = Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.GearElementalReductions.Normal;
                                        break;
                                    case StoryCastleDifficulty.HARD:
                                        elementalReduction = Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.GearElementalReductions.Hard;
                                        break;
                                    case StoryCastleDifficulty.VERYHARD:
                                        elementalReduction = Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.GearElementalReductions.VeryHard;
                                        break;
                                }
                            }
                        }

                        // For example, if the Hard factor were 0.5, a mismatched piece with 100 of
                        // a stat would add 50.
                        m_equipmentStats.AddInPlace(k.Value.Stats * elementalReduction);
                    }
                }
            }
        }
    }
}
