/*
 * Keeps the player's gear as a list of stashed items plus a fixed array of equipped items indexed
 * by slot number minus one. Equipping enforces hand rules: a two-handed weapon conflicts with an
 * off-hand item, so gear is unequipped or the best fitting item is pulled from the stash. The
 * optimizer compares each equipped slot with the best-scoring stashed item for that slot, and the
 * equipped hand pair with the best stash combo. It then either only reports that an improvement
 * exists or equips it. Equipping does not remove an item from the stash list, so stash searches
 * can return gear already worn.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace WelroLor
{
	[Serializable]
	public class MightyPlayerStash
	{
		#region Public properties

		public List<Gear> StashedGear
		{
			get { return m_stashedGear; }
		}

		/// <summary>
		/// True once the stash holds MightyStashMaxSize items.
		/// </summary>
		public bool IsFull { get { return StashCount >= MightyStashMaxSize; } }

		public int StashCount { get { return m_stashedGear.Count; } }

		#endregion Public properties
		#region Public Methods
		/// <summary>
		/// Appends without checking IsFull or whether the item is already present.
		/// </summary>
		public void AddStuffToStash(Gear gear)
		{
			m_stashedGear.Add(gear);
		}

		public void RemoveStuffFromStash(Gear gearDescription)
		{
			m_stashedGear.Remove(gearDescription);
		}

		public float GetEquippedGearMetascore()
		{
			float sum = 0.0f;
			for (int i = 0; i < m_equippedStuff.Length; i++)
			{
				Gear gc = m_equippedStuff[i];
				if (gc != null)
				{
					sum += gc.Metascore;
				}
			}

			return sum;
		}

		/// <summary>
		/// With a non-neutral element, gear of another element counts at elementalReduction of its
		/// score. Fire 100 and water 80, with element fire and reduction 0.5, sum to 140.
		/// </summary>
		public float GetEquippedGearMetascore(GearElement element, float elementalReduction)
		{
			if (element == GearElement.Neutral)
			{
				return GetEquippedGearMetascore();
			}

			float sum = 0.0f;
			for (int i = 0; i < m_equippedStuff.Length; i++)
			{
				Gear gc = m_equippedStuff[i];
				if (gc != null)
				{
					float reduction = 1.0f;
					if (element != gc.Element)
					{
						reduction = elementalReduction;
					}

					sum += gc.Metascore * reduction;
				}
			}

			return sum;
		}

		public void CloneEquippedStuff(out Gear[] equippedStuff)
		{
			// Clone copies the array but not the Gear objects, so the caller gets its own slot
			// array holding the same items.
			equippedStuff = (Gear[])m_equippedStuff.Clone();
		}

		public void EquipStuff(Gear gear)
		{
			// Slots are numbered from 1, so slot value n is stored at index n-1.
			Gear unequipGear = m_equippedStuff[((int)gear.GearSlot) - 1];

			if (unequipGear != null)
			{
				// Unequip gear
				UnequipStuff(unequipGear);

				// When equipping a single hand weapon while using a 2hand one in main hand
				if (unequipGear.EquipmentType.IsTwoHandsWeapon() && (gear.EquipmentType.IsTwoHandsWeapon() == false))
				{
					// Equip a shield if any
					Gear bestShield = this.GetBestGearFromStash(GearType.Shield, GearType.Shield);
					if (bestShield != null)
					{
						// This recursive call runs the full equip rules for the shield before the
						// new gear is placed.
						EquipStuff(bestShield);
					}
				}
			}

			if (gear.GearSlot == GearSlot.OffHand)
			{
				Gear mainHand = GetEquippedGear(GearSlot.MainHand);
				// Types ordered at or after TwoHandsHammer count as two-handed here. The
				// one-handed replacement is searched from OneHandSword through OneHandWand.
				if (mainHand != null && mainHand.EquipmentType >= GearType.TwoHandsHammer)
				{
					// Main hand is a two handed gear while adding something in offhand : we need to remove it and equip something else
					UnequipStuff(mainHand);
					// Equip the best one handed weapon if any
					Gear bestOneHand = this.GetBestGearFromStash(GearType.OneHandSword, GearType.OneHandWand);
					if (bestOneHand != null)
					{
						EquipStuff(bestOneHand);
					}
				}
			}

			// Unequip shield when adding a two handed weapon
			if (gear.EquipmentType >= GearType.TwoHandsHammer)
			{
				// Equipping a two-handed weapon empties the off hand.
				unequipGear = m_equippedStuff[(int)GearSlot.OffHand - 1];
				if (unequipGear != null)
				{
					UnequipStuff(unequipGear);
				}
			}

			// Equip gear
			m_equippedStuff[(int)gear.GearSlot - 1] = gear;

			// Track equip
			MightyTrackingManager.GearEquipEvent(string.Empty, gear.FullPotentialStatsLevel, gear.VisualGUID, gear.GearSlot, string.Empty, 0);
		}

		public void UnequipStuff(Gear gear)
		{
			// Clears the slot the gear belongs to, whatever item is currently in that slot.
			int index = (int)gear.GearSlot - 1;

			Gear gc = m_equippedStuff[index];
			m_equippedStuff[index] = null;
		}


		private void _AppendStashedGears(GearType gt, List<Gear> gearList)
		{
			for (int i = 0; i < m_stashedGear.Count; i++)
			{
				if (m_stashedGear[i].EquipmentType == gt)
				{
					gearList.Add(m_stashedGear[i]);
				}
			}
		}
		public List<Gear> GetStashedGears(GearType gt)
		{
			List<Gear> gearList = new List<Gear>();
			_AppendStashedGears(gt, gearList);
			return gearList;
		}

		public List<Gear> GetStashedGears(GearSlot slot)
		{
			List<Gear> gearList = new List<Gear>();
			_GetStashedGears(slot, gearList);
			return gearList;
		}

		private void _GetStashedGears(GearSlot slot, List<Gear> result)
		{
			Gear gd;
			for (int i = 0; i < m_stashedGear.Count; i++)
			{
				gd = m_stashedGear[i];
				if (gd.GearSlot == slot)
				{
					result.Add(gd);
				}
			}
		}

		public bool IsStuffEquipped(Gear gear)
		{
			Gear equippedGear = m_equippedStuff[((int)gear.GearSlot) - 1];

			return equippedGear == gear;
		}

		public Gear GetEquippedGear(GearSlot slot)
		{
			return m_equippedStuff[((int)slot) - 1];
		}

		public void GetEquippedMetascoreAndStats(GearSlot slot, out float metascore, ref StatsComponent stats)
		{
			// The slot must hold gear, because an empty slot would throw on the Metascore read.
			Gear gear = m_equippedStuff[((int)slot) - 1];
			metascore = gear.Metascore;
			stats.Reset(gear.Stats);
		}

		public bool HasAnyBetterUnequippedGear()
		{
			// Runs the optimizer with a no-op action, so this only reports whether an improvement
			// exists.
			return _Optimize(s_noActionOnBestGear);
		}

		public bool OptimizeEquipedStuff()
		{
			return _Optimize(EquipStuff);
		}

		public float ComputeBestMainHandOffHandCombo(out Gear bestComboMainHand, out Gear bestComboOffHand)
		{
			Gear bestShield = this.GetBestGearFromStash(GearType.Shield, GearType.Shield);
			Gear bestOneHand = this.GetBestGearFromStash(GearType.OneHandSword, GearType.OneHandWand);
			// Two-handed candidates are limited to the TwoHandsHammer type.
			Gear bestTwoHand = this.GetBestGearFromStash(GearType.TwoHandsHammer, GearType.TwoHandsHammer);

			float metascoreBestTwoHand = bestTwoHand != null ? bestTwoHand.Metascore : 0.0f;

			float metascoreOneHandAndShield = 0.0f;
			if (bestOneHand != null)
			{
				metascoreOneHandAndShield += bestOneHand.Metascore;
			}

			if (bestShield != null)
			{
				metascoreOneHandAndShield += bestShield.Metascore;
			}

			// The comparison is strict, so a tie goes to one hand plus shield. Two-hand 90 against
			// sword 50 plus shield 45 (95) picks the sword and shield. With nothing stashed, both
			// outputs are null and 0 is returned.
			bool twoHandBetter = metascoreBestTwoHand > metascoreOneHandAndShield;

			bestComboMainHand = twoHandBetter ? bestTwoHand : bestOneHand;
			bestComboOffHand = twoHandBetter ? null : bestShield;

			return twoHandBetter ? metascoreBestTwoHand : metascoreOneHandAndShield;
		}

		private bool _Optimize(BestGearAction bestGearAction)
		{
			bool optimized = false;
			Gear bestGear;

			// One scratch list is reused for every slot, and GetBestGearFromStash clears it each
			// time.
			List<Gear> gearList = new List<Gear>();

            // Slots from Helmet up to, but not including, MainHand are compared one at a time. The
            // hands are handled together by the combo check below.
            for (GearSlot index = GearSlot.Helmet; index < GearSlot.MainHand; index++)
			{
				Gear equippedGear = GetEquippedGear(index);
				bestGear = GetBestGearFromStash(index, gearList);

				float equippedMetascore = equippedGear != null ? equippedGear.Metascore : 0.0f;
				float bestMetascore = bestGear != null ? bestGear.Metascore : 0.0f;

				// The test is strictly greater, so a tie keeps the equipped item. This also stops
				// a worn item that is still in the stash from replacing itself.
				if (bestMetascore > equippedMetascore)
				{
					bestGearAction(bestGear);
					optimized = true;
				}
			}

			Gear bestMainHand = null;
			Gear bestOffHand = null;

			// Get recommanded combo (2handed gear from stash VS 1handed + shield from stash)
			float comboMetascore = ComputeBestMainHandOffHandCombo(out bestMainHand, out bestOffHand);
			float comboMainHandMetascore = bestMainHand != null ? bestMainHand.Metascore : 0.0f;
			float comboOffHandMetascore = bestOffHand != null ? bestOffHand.Metascore : 0.0f;
			bool comboMainHandIs2Handed = bestMainHand != null ? bestMainHand.EquipmentType >= GearType.TwoHandsHammer : false;
			// Get current combo (2handed gear equipped VS 1handed + shield equipped)
			Gear equippedMainHand;
			Gear equippedOffHand;
			float equippedComboScore = GetEquippedMainHandOffHandCombo(out equippedMainHand, out equippedOffHand);
			float equippedMainHandMetascore = equippedMainHand != null ? equippedMainHand.Metascore : 0.0f;
			float equippedOffHandMetascore = equippedOffHand != null ? equippedOffHand.Metascore : 0.0f;
			bool equippedComboMainHandIs2Handed = equippedMainHand != null ? equippedMainHand.EquipmentType >= GearType.TwoHandsHammer : false;

			// Check if the combo is optimized
			if (comboMetascore > equippedComboScore)
			{
				if (bestMainHand != null && (comboMainHandMetascore > equippedMainHandMetascore || comboMainHandIs2Handed != equippedComboMainHandIs2Handed))
				{
					bestGearAction(bestMainHand);
				}

				if (comboOffHandMetascore > equippedOffHandMetascore)
				{
					bestGearAction(bestOffHand);
				}

				optimized = true;
			}

			return optimized;
		}

		public float GetEquippedMainHandOffHandCombo(out Gear equippedMainHand, out Gear equippedOffHand)
		{
			float equippedComboScore = 0.0f;
			equippedMainHand = GetEquippedGear(GearSlot.MainHand);
			equippedOffHand = GetEquippedGear(GearSlot.OffHand);

			if (equippedMainHand != null)
			{
				equippedComboScore += equippedMainHand.Metascore;
			}

			if (equippedOffHand != null)
			{
				equippedComboScore += equippedOffHand.Metascore;
			}

			return equippedComboScore;
		}

		public Gear GetBestGearFromStash(GearType gearTypeMin, GearType gearTypeMax, List<Gear> gearList = null)
		{
			if (gearList == null)
			{
				gearList = new List<Gear>();
			}
			else
			{
				gearList.Clear();
			}

			// Both ends of the type range are included. gearList is cleared and refilled, so the
			// caller can reuse it and read the candidates afterwards.
			for (GearType gt = gearTypeMin; gt <= gearTypeMax; gt++)
			{
				_AppendStashedGears(gt, gearList);
			}

			return _GetBestGearFromList(gearList);
		}

		public Gear GetBestGearFromStash(GearSlot gs, List<Gear> gearList = null)
		{
			if (gearList == null)
			{
				gearList = new List<Gear>();
			}
			else
			{
				gearList.Clear();
			}

			_GetStashedGears(gs, gearList);

			return _GetBestGearFromList(gearList);
		}

		private static Gear _GetBestGearFromList(List<Gear> gearList)
		{
			Gear bestGear = null;

			foreach (Gear gear in gearList)
			{
				// The strict comparison keeps the first item on ties, and an empty list gives
				// null.
				if (bestGear == null || gear.Metascore > bestGear.Metascore)
				{
					bestGear = gear;
				}
			}

			return bestGear;
		}

		#endregion Public Methods
		#region Setup

		public void SetupDefaultStash(MightyPlayerStash defaultStash)
		{
			// Setup default (equipped) stuff
			for (int i = 0; i < defaultStash.m_equippedStuff.Length; i++)
			{
				// A default entry that is null or has an empty VisualGUID leaves the slot empty.
				// Any other entry is equipped and added to the stash once.
				if (defaultStash.m_equippedStuff[i] != null && defaultStash.m_equippedStuff[i].VisualGUID != string.Empty)
				{
					if (!m_stashedGear.Contains(defaultStash.m_equippedStuff[i]))
					{
						m_stashedGear.Add(defaultStash.m_equippedStuff[i]);
					}

					m_equippedStuff[i] = defaultStash.m_equippedStuff[i];
				}
				else
				{
					m_equippedStuff[i] = null;
				}
			}
		}

		public void UpdateAllGears()
		{
			foreach (var g in m_stashedGear)
			{
				g.UpdateGearScores();
			}
		}

		#endregion Setup
		#region Defines
		private delegate void BestGearAction(Gear gear);
		#endregion Defines
		#region Statics
		private static BestGearAction s_noActionOnBestGear = delegate (Gear gear)
		{ };
		#endregion Statics
		#region Fields

		/// <summary>
		/// The array is sized by the OffHand slot value, so OffHand is the highest slot it holds.
		/// </summary>
		[SerializeField]
		private Gear[] m_equippedStuff = new Gear[(int)GearSlot.OffHand];

		[SerializeField]
		private List<Gear> m_stashedGear = new List<Gear>();

		public const int MightyStashMaxSize = 150;

		#endregion Fields
	}
}
