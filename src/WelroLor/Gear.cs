/*
 * Serializable piece of equipment: type, element, visual id, upgrade, rank and affix levels with
 * their caps, and stored fuse points. Stats and metascore are derived fields that are not
 * serialized, and UpdateGearScores refills them from GearGenerator. Upgrade and RankUp call it
 * after changing levels. Upgrade raises UpgradeLevel up to the rank's maximum. RankUp needs that
 * maximum, then resets UpgradeLevel and raises RankLevel. Fuse points raise AffixLevel toward
 * AffixLevelMax. Static helpers parse gear IDs and convert gear to and from base64 JSON.
 */
using Rendavio;
using System;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public class Gear
	{
		[SerializeField]
		public string VisualGUID; // Visual ID of this equipment in the Visual Database.

		[SerializeField]
		public GearElement Element;

		[SerializeField]
		public GearType EquipmentType;

		[SerializeField]
		public ushort UpgradeLevel;

		[SerializeField]
		public byte RankLevel;

		[SerializeField]
		public byte AffixLevel;

		[SerializeField]
		public float Alignment = 0.5f;

		[SerializeField]
		public byte RankLevelMax = 1;

		[SerializeField]
		public byte AffixLevelMax;

		[SerializeField]
		ushort m_fusePoints;

		[NonSerialized]
		StatsComponent m_stats;
		[NonSerialized]
		StatsComponent m_fullPotentialStats;
		[NonSerialized]
		float m_metascore;

		public StatsComponent Stats { get { return m_stats;} }
		public float Metascore { get { return m_metascore;} }
		public bool IsEquipped { get { return MightyGlobalData.Instance.PlayerProfile.Stash.IsStuffEquipped(this); } }
		public GearSlot GearSlot { get { return GearSystemData.GetSlotFromGearType(EquipmentType); } }
		public int FullPotentialStatsLevel { get { return GearSystemData.ComputePotentialStatsLevel(RankLevelMax, AffixLevelMax); } }
		public int StatsLevel { get { return GearSystemData.ComputeStatsLevel(RankLevel, UpgradeLevel, AffixLevelMax); } }
		public StatsComponent FullPotentialStats { get { return m_fullPotentialStats; } }
		public float UpgradeRatio { 
			get { 
				// The divisor is one above the rank's max upgrade; a max upgrade of 4 gives 5, so
				// UpgradeLevel 2 yields 0.4.
				int maxLevel = 1 + GearSystemData.GetMaxUpgrade(RankLevel);
				if(UpgradeLevel > maxLevel)
					throw new Exception("UpgradeLevel > maxLevel !");
				return (float)UpgradeLevel/maxLevel; 
			} 
		}

		public ushort RequiredFusePoints
		{
			get
			{
				if (!CanUpgradeQuality())
				{
					throw new Exception("Cannot upgrade quality!");
				}
				return Singleton<GearSystemData>.Instance.GetFuseRequirement(this);
			}
		}

		public ushort FusePoints
		{
			get
			{
				return m_fusePoints;
			}
			set
			{
				// Raising the value goes through AddFusePoints so that crossing a requirement
				// raises AffixLevel, and this throws at max quality. Lowering the value or setting
				// it equal assigns it directly.
				if (value > m_fusePoints)
				{
					AddFusePoints((ushort)(value - m_fusePoints));
				}
				else
				{
					m_fusePoints = value;
				}
			}
		}

		public void UpdateGearScores()
		{
			if (AffixLevel > AffixLevelMax) throw new Exception("AffixLevel > AffixLevelMax! : "+AffixLevel+">"+AffixLevelMax);
			Singleton<GearGenerator>.Instance.GetItemInfo(this, out m_metascore, out m_stats);
		}

		public bool CanUpgradeQuality()
		{
			return AffixLevel < AffixLevelMax;
		}

		public bool AddFusePoints(ushort grantedFP)
		{
			if (!CanUpgradeQuality())
			{
				throw new Exception("Can't upgrade quality!");
			}

			bool overflow = false;
			int calculatedFusePoints = grantedFP;

			// Points carry over across several affix levels. The requirement is re-read each pass
			// because AffixLevel changed. Example: 30 stored, 100 granted, requirements 50 then
			// 80. 130 reaches 50, so AffixLevel rises and 80 carries over. 80 reaches 80, so
			// AffixLevel rises again and the loop ends with 0 stored, returning true.
			while (calculatedFusePoints != 0)
			{
				int totalFusePoints = m_fusePoints + calculatedFusePoints;
				int fuseRequirement = RequiredFusePoints;

				if (totalFusePoints >= fuseRequirement)
				{
					// AffixUpgrade !
					AffixLevel++;
					calculatedFusePoints = totalFusePoints - fuseRequirement;
					m_fusePoints = 0;
					overflow = true;

					// At max quality the method returns at once and any leftover carried points
					// are dropped.
					if (!CanUpgradeQuality())
					{
						return overflow;
					}
				}
				else
				{
					// No AffixUpgrade :(
					calculatedFusePoints = 0;
					m_fusePoints = (ushort)totalFusePoints; // Will not overflow as it is lower than uint16.max. Leaving for code clarity.
				}
			}

			return overflow;
		}

		public bool CanUpgrade()
		{
			return UpgradeLevel < GearSystemData.GetMaxUpgrade(RankLevel);
		}

		public void Upgrade()
		{
			if (!CanUpgrade())
			{
				throw new InvalidOperationException("CanUpgrade returned false!");
			}
			UpgradeLevel++;
			UpdateGearScores();
			MightyGlobalData.Instance.RemoteNotifyProgression(TrackedProgressionValue.ItemUpgraded, null, false);
		}

		public bool CanRankUp()
		{
			// Rank up needs the rank below both caps in GetBestRankUpLevel and UpgradeLevel
			// exactly at this rank's max upgrade.
			return RankLevel < GetBestRankUpLevel() && UpgradeLevel == GearSystemData.GetMaxUpgrade(RankLevel);
		}

		public void RankUp()
		{
			if (!CanRankUp())
			{
				throw new InvalidOperationException("CanRankUp returned false!");
			}
			UpgradeLevel = 0;
			RankLevel++;
			UpdateGearScores();
		}

		public byte GetBestRankUpLevel()
		{
			return Math.Min(RankLevelMax, Singleton<GearSystemData>.Instance.BestAvailableRank);
		}

		public float ComputeFullPotential()
		{
			int statsLevel = FullPotentialStatsLevel;
			float currMetascore;
			// Only m_fullPotentialStats is stored; the returned metascore does not replace
			// m_metascore.
			Singleton<GearGenerator>.Instance.GetItemInfo(this, out currMetascore, out m_fullPotentialStats, statsLevel);
			return currMetascore;
		}

		public float CompareMetascoreToEquipped()
		{
			// Equipped gear compares as zero. If the slot is empty, the gear's own metascore is
			// the whole difference.
			if (IsEquipped)
			{
				return 0.0f;
			}

			Gear equippedGear = MightyGlobalData.Instance.PlayerProfile.Stash.GetEquippedGear(this.GearSlot);
			if (equippedGear == null)
				return m_metascore;
			return m_metascore - equippedGear.m_metascore;
		}

		public StatsComponent ComputeStatisticsDifferenceWithEquipped()
		{
			if (IsEquipped)
			{
				return new StatsComponent();
			}

			StatsComponent statisticsDifference = null;
			Gear equippedGear = MightyGlobalData.Instance.PlayerProfile.Stash.GetEquippedGear(this.GearSlot);
			if (equippedGear == null)
			{
				statisticsDifference = new StatsComponent(m_stats);
			}
			else
			{
				statisticsDifference = m_stats - equippedGear.Stats;
			}

			return statisticsDifference;
		}
		
		/// <summary>
		/// Groups: 1 is the gear type name, 2 is the rank max and 3 is the affix max (each a single
		/// digit), and 4 is the element name.
		/// </summary>
		static Regex s_gearRegex = new Regex(@"Gear_(\S+)_SR_(\d)_QU_(\d)_(\S+)");

		public static bool GetGearDataFromID(string id, out GearType gearType, out int rankMaxLevel, out int affixMaxLevel, out GearElement gearElement)
		{
			var matches = s_gearRegex.Matches(id);
			// Defaults values
			gearType = GearType.Helmet;
			rankMaxLevel = 0;
			affixMaxLevel = 0;
			gearElement = GearElement.Neutral;
			if (matches.Count == 0)
				return false;
			// Parses
			var groupCollection = matches[0].Groups;
			string type = groupCollection[1].Value;
			string element = groupCollection[4].Value;
			// Groups 2 and 3 match exactly one digit, so these parses succeed once the regex has
			// matched.
			bool result = Int32.TryParse(groupCollection[2].Value, out rankMaxLevel);
			result = Int32.TryParse(groupCollection[3].Value, out affixMaxLevel);
			try
			{
				gearType = (GearType)Enum.Parse(typeof(GearType), type);
			}
			catch (ArgumentException)
			{
				throw new ArgumentException(string.Format("Wrong format for id {0} : unknown gear type {1}", id, type));
			}
			try
			{
				gearElement = (GearElement)Enum.Parse(typeof(GearElement), element);
			}
			catch
			{
				throw new ArgumentException(string.Format("Wrong format for id {0} : unknown gear element {1}", id, element));
			}
			return true;
		}

		public static Comparison<Gear> CompareStatsLevelDescendingOrder = _CompareStatsLevelDescendingOrder;
		/// <summary>
		/// Returns a positive value when y has the higher StatsLevel, so sorting puts higher levels
		/// first.
		/// </summary>
		static int _CompareStatsLevelDescendingOrder(Gear x, Gear y)
		{
			return y.StatsLevel - x.StatsLevel;
		}

		public static Gear UrlToGear(string encodedUrl)
		{
			// A malformed base64 string throws here, outside the try. Only JSON parse failures
			// return null.
			byte[] decodedBytes = Convert.FromBase64String(encodedUrl);
			string decodedText = System.Text.Encoding.ASCII.GetString(decodedBytes);

			try
			{
				return JsonUtility.FromJson<Gear>(decodedText);
			}
			catch
			{
			}

			return null;
		}

		public static string GearToUrl(Gear gear)
		{
			// JsonUtility skips the NonSerialized fields, so a decoded gear has no stats or
			// metascore until UpdateGearScores runs.
			string dataAsJson = JsonUtility.ToJson(gear);
			byte[] textAsBytes = System.Text.Encoding.UTF8.GetBytes(dataAsJson);
			string encodedData = Convert.ToBase64String(textAsBytes);

			return encodedData;
		}
	}
}
