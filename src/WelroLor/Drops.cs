/*
 * Turns drop id strings into typed loot drops and holds the tuning data for deciding what drops,
 * and from where. Drop.GetDrop resolves an id by trying gear data, then material data, then the
 * currency code table, and builds a GearDrop, MaterialDrop or CurrencyDrop. Each constructor
 * assigns DropRarity last; its setter caches a collectible key that uses the subclass's
 * GetDropType, so any field GetDropType reads must be set first. DropDescription is one weighted
 * drop-table entry: serialized rules plus runtime counters. The picking-chance structs map drop
 * types and gameplay source types to probabilities and counts, and DropsPack gathers drops into a
 * lazily created list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
namespace WelroLor
{
	[Serializable]
	public abstract class Drop
	{
		/// <summary>
		/// Maps the short currency codes used as drop ids to currency types. Lookups are
		/// case-sensitive, so "HC" gives Hard but "hc" matches nothing. CurrencyDrop.ToString scans
		/// this table the other way, so a currency type missing from it cannot be written back as a
		/// code.
		/// </summary>
		protected static Dictionary<string, MightyCurrencyType> s_currencyTypeIds = new Dictionary<string, MightyCurrencyType>
				{
						{ "SC", MightyCurrencyType.Soft },
						{ "HC", MightyCurrencyType.Hard },
						{ "SH", MightyCurrencyType.Shard },
						{ "XP", MightyCurrencyType.Experience },

						{ "Key_Gacha_HC", MightyCurrencyType.HardGachaKey },
						{ "Key_Gacha_Event", MightyCurrencyType.EventGachaKey },
						{ "Key_Gacha_Guild", MightyCurrencyType.GuildGachaKey },
						{ "Raid_Tickets", MightyCurrencyType.RaidTicket },
				};

		private DropRarity m_dropRarity;
		/// <summary>
		/// Stays null until DropRarity is first assigned. Every constructor shown here assigns
		/// DropRarity, so a constructed drop always has a key.
		/// </summary>
		private string m_collectibleDropKey;

		public DropRarity DropRarity
		{
			get { return m_dropRarity; }
			// The key is rebuilt from the current GetDropType on each assignment, so the fields
			// that GetDropType depends on must already hold their final values.
			set 
			{
				m_dropRarity = value;
				m_collectibleDropKey = CreateCollectibleDropKey(this.GetDropType(), value);
			}
		}
		
		/// <summary>
		/// Enum names are formatted in, so Gear with Common gives "CollectibleDrop_Gear_Common".
		/// </summary>
		public static string CreateCollectibleDropKey(DropType dropType, DropRarity dropRarity)
		{
			return string.Format("CollectibleDrop_{0}_{1}", dropType, dropRarity);
		}

		public string GetCollectibleDropKey()
		{
			return m_collectibleDropKey;
		}

		// Get the drop type from the drop
		public abstract DropType GetDropType();

		/// <summary>
		/// Order matters. An id that matches gear data is never tried as a material or a currency.
		/// Quantity is ignored for gear. The result is null when no category recognizes the id.
		/// </summary>
		public static Drop GetDrop(string id, uint quantity)
		{
			Drop drop = null;

			// Test if it is a Gear type		  
			drop = GetGearDrop(id);
			if (drop != null)
				return drop;

			// Test if it is a Material type		 
			drop = GetMaterialDrop(id, quantity);
			if (drop != null)
				return drop;

			// Test if it is a Currency type 
			drop = GetCurrencyDrop(id, quantity);
			return drop;
		}

		public static Drop GetGearDrop(string id)
		{
			GearType gearType;
			int rankLevelMax, affixLevelMax;
			GearElement element;
			// A false return means the id is not gear, and the caller moves on to the material
			// check.
			if (!Gear.GetGearDataFromID(id, out gearType, out rankLevelMax, out affixLevelMax, out element))
				return null;

			// The levels are narrowed to byte, so values above 255 wrap. A rank of 0 makes the
			// GearDrop constructor throw.
			return new GearDrop(gearType, (byte)rankLevelMax, (byte)affixLevelMax, element, DropRarity.Common);
		}

		public static Drop GetMaterialDrop(string id, uint quantity)
		{
			MaterialType materialType;
			MaterialElement materialElement;
			if (!GearMaterial.GetMaterialDataFromID(id, out materialType, out materialElement))
				return null;

			return new MaterialDrop(quantity, materialType, materialElement, DropRarity.Common);
		}
		
		/// <summary>
		/// For example, ("XP", 50) gives a CurrencyDrop of 50 Experience with Common rarity. An
		/// unknown code gives null.
		/// </summary>
		public static Drop GetCurrencyDrop(string id, uint quantity)
		{
			if (!s_currencyTypeIds.ContainsKey(id))
				return null;

			MightyCurrencyType currencyType = s_currencyTypeIds[id];
			return new CurrencyDrop(quantity, currencyType, DropRarity.Common);
		}
	}
	
	#region GearDrop
	[Serializable]
	public class GearDrop : Drop, IComparable<GearDrop>
	{
		public GearType GearType = GearType.Chest;
		public byte RankLevelMax = 1;
		public byte AffixLevelMax;
		public GearElement Element;

		public GearDrop(GearType gearType, byte rankLevelMax, byte affixLevelMax, GearElement element, DropRarity dropRarity)
		{
			// A rank below 1 is rejected. Because the level is a byte, this means only a rank of
			// exactly 0 fails.
			if (rankLevelMax < 1)
				throw new ArgumentOutOfRangeException("rankLevelMax must be >= 1");

			GearType = gearType;
			RankLevelMax = rankLevelMax;
			AffixLevelMax = affixLevelMax;
			Element = element;
			DropRarity = dropRarity;
		}

		public override string ToString()
		{
			// For example, a Helmet with rank 3, affix level 2 and element Fire gives
			// "Gear_Helmet_SR_3_QU_2_Fire".
			return string.Format("Gear_{0}_SR_{1}_QU_{2}_{3}", GearType.ToString(), RankLevelMax, AffixLevelMax, Element.ToString());
		}

		public override DropType GetDropType()
		{
			return DropType.Gear;
		}

		/// <summary>
		/// Neutral gear ranks below elemental gear only when exactly one of the two is neutral.
		/// Otherwise it orders by rank, then affix level, then gear type name. The name comparison
		/// starts from other, so names sort in reverse. Example: Fire rank 2 against Ice rank 3
		/// skips the element branch, because neither is neutral, and returns -1.
		/// </summary>
		public int CompareTo(GearDrop other)
		{
			if (other == null)
				return 1;

			// if one is neutral and not the other
			if (
					(Element != other.Element) && 
					((Element == GearElement.Neutral) || (other.Element == GearElement.Neutral))
				)
			{
				// 'other' is neutral and not 'this'
				if (other.Element == GearElement.Neutral)
					return 1;
				else
					return -1;
			}
			else // either we are the same, or neither is neutral
			{
				// different upgrade level
				if (RankLevelMax != other.RankLevelMax)
					return RankLevelMax > other.RankLevelMax ? 1 : -1;

				// different augment level
				if (AffixLevelMax != other.AffixLevelMax)
					return AffixLevelMax > other.AffixLevelMax ? 1 : -1;

				// same level, use name for comparison
				return other.GearType.ToString().CompareTo(this.GearType.ToString());
			}
		}
	}
	#endregion

	#region ResourceDrop
	[Serializable]
	public abstract class ResourceDrop : Drop
	{
		public uint Quantity; 
		public ResourceDrop(uint quantity)
		{
			Quantity = quantity;
		}
	}
	#endregion

	#region CurrencyDrop
	[Serializable]
	public class CurrencyDrop : ResourceDrop
	{
		public MightyCurrencyType CurrencyType;

		/// <summary>
		/// CurrencyType must be set before DropRarity, because the DropRarity setter calls
		/// GetDropType, which reads CurrencyType.
		/// </summary>
		public CurrencyDrop(uint quantity, MightyCurrencyType currencyType, DropRarity dropRarity) : base(quantity)
		{
			CurrencyType = currencyType;
			DropRarity = dropRarity;
		}

		/// <summary>
		/// Reverse lookup through the code table, so Hard gives "HC". A type with no code in the
		/// table reaches the throw.
		/// </summary>
		public override string ToString()
		{
			foreach (var nameToCurrencyType in s_currencyTypeIds)
			{
				if (nameToCurrencyType.Value == CurrencyType)
					return nameToCurrencyType.Key;
			}

			throw new ArgumentOutOfRangeException("Could not convert this CurrencyDrop with CurrencyType = " + CurrencyType.ToString());
		}

		public override DropType GetDropType()
		{
			// The mapping from currency type to drop type is delegated to DropManager.
			return DropManager.GetDropType(CurrencyType);
		}
	}
	#endregion

	#region MaterialDrop
	[Serializable]
	public class MaterialDrop : ResourceDrop, IComparable<MaterialDrop>
	{
		public MaterialType MaterialType;
		public MaterialElement MaterialElement;
		public MaterialDrop(uint quantity, MaterialType materialType, MaterialElement element, DropRarity dropRarity) : base(quantity)
		{
			MaterialElement = element;
			MaterialType = materialType;
			DropRarity = dropRarity;
		}

		public override string ToString()
		{
			return string.Format("Materials_{0}_{1}", MaterialType.ToString(), MaterialElement.ToString());
		}

		public override DropType GetDropType()
		{
			return DropType.Material;
		}

		/// <summary>
		/// Different material types order by GearMaterial.GetRarity. The result is 1 only when this
		/// type's rarity is strictly higher, and -1 otherwise. Within the same type, element names
		/// are compared with other first, so they sort in reverse.
		/// </summary>
		public int CompareTo(MaterialDrop other)
		{
			if (other == null)
				return 1;

			if (MaterialType != other.MaterialType)
			{
				return (GearMaterial.GetRarity(MaterialType) > GearMaterial.GetRarity(other.MaterialType)) ? 1 : -1;
			}

			return other.MaterialElement.ToString().CompareTo(MaterialElement.ToString());
		}
	}
	#endregion

	#region DropDescription
	/// <summary>
	/// One weighted entry in a drop table. Public fields without NonSerialized carry the configured
	/// rules, and the NonSerialized fields hold runtime state that the constructor resets.
	/// </summary>
	[Serializable]
	public class DropDescription
	{
		public string ID;
		public uint Amount;
		public int Weight;
		/// <summary>
		/// Working weight used during draws. It starts equal to Weight.
		/// </summary>
		[NonSerialized]
		public float CurrentWeight;
		[NonSerialized]
		public bool ConditionFullfiled;

		// Rule to compute replacement dif weight
		public int ReplacementDiffWeight;
		public DropTableRefreshRule ReplacementRefreshRule;
		[NonSerialized]
		public DateTime ReplacementTime;
		[NonSerialized]
		public int PickedCount;

		// Rule to compuete guaranted drop
		public int RollsNeededToGuarantee;
		public DropTableRefreshRule GuarantedRefreshRule;
		[NonSerialized]
		public DateTime GuarantedTime;
		[NonSerialized]
		public int DrawCountSincePicked;

		// Rule to compute conditionnal draw
		public DropTableConditionalRule ConditionalRule;
		public int ConditionalParameter1;
		public int ConditionalParameter2;

		/// <summary>
		/// Besides copying the rule parameters, this puts the runtime state at its starting point:
		/// condition fulfilled, current weight equal to Weight, both times at DateTime.MinValue,
		/// and both counters at zero.
		/// </summary>
		public DropDescription(
			string id, uint amount, int weight,
			int diffWeight = 0, DropTableRefreshRule replacementRefreshRule = DropTableRefreshRule.CurrentDraw, 
			int rollsNeededToGuaranted = 0, DropTableRefreshRule guarantedRefreshRule = DropTableRefreshRule.CurrentDraw,
			DropTableConditionalRule conditionalRule = DropTableConditionalRule.TutorialFinished, int conditionalParam1 = 0, int conditionalParam2 = 0)
		{
			ID = id;
			Amount = amount;
			Weight = weight;

			ReplacementDiffWeight = diffWeight;
			ReplacementRefreshRule = replacementRefreshRule;
			RollsNeededToGuarantee = rollsNeededToGuaranted;
			GuarantedRefreshRule = guarantedRefreshRule;

			ConditionalRule = conditionalRule;
			ConditionalParameter1 = conditionalParam1;
			ConditionalParameter2 = conditionalParam2;

			ConditionFullfiled = true;
			CurrentWeight = Weight;
			ReplacementTime = DateTime.MinValue;
			PickedCount = 0;
			GuarantedTime = DateTime.MinValue;
			DrawCountSincePicked = 0;
		}

		public void ComputeReplacementRule()
		{
		}

		public override string ToString()
		{
			return string.Format("ID = {0}, Amount = {1}, Weight = {2}, ReplacementDiffWeight = {3}, ReplacementTime = {4}, RollsNeededToGuarantee = {5}, GuarantedTime = {6}, ConditionalRule = {7}, ConditionalParameter1 = {8}, ConditionalParameter2 = {9}",
				ID, Amount, Weight, ReplacementDiffWeight, ReplacementRefreshRule.ToString(), RollsNeededToGuarantee, GuarantedRefreshRule.ToString(), ConditionalRule, ConditionalParameter1, ConditionalParameter2);
		}
	}
	#endregion

		#region DropPickingChances

		[Serializable]
		public struct ItemDropChances
		{
			public float Gear;
			public float Material;

			/// <summary>
			/// Only Gear and Material have a chance here. Any other drop type throws.
			/// </summary>
			public float GetDropChances(DropType dropType)
			{
				switch(dropType)
				{
				case DropType.Gear:
					return this.Gear;
				case DropType.Material:
					return this.Material;
				}

				throw new Exception("DropType \"" + dropType.ToString() + "\" is not valid for ItemDropChances.");
			}
		}

		[Serializable]
		public struct CurrencyPickingChances : IPickingChance
		{
			public float CanDropProbability;

			/// <summary>
			/// Coins and Shards both return CanDropProbability unchanged. Other types throw.
			/// </summary>
			public float GetDropChance(DropType dropType)
			{
				switch(dropType)
				{
				case DropType.Coins:
					return 1 * this.CanDropProbability;
				case DropType.Shards:
					return 1 * this.CanDropProbability;
				}
				
				throw new Exception("DropType \"" + dropType.ToString() + "\" is not valid for CoinsPickingChances.");
			}
		}
		
		[Serializable]
		public struct ItemPickingChances : IPickingChance
		{
			public float CanDropProbability;
			public ItemDropChances DropChances;

			/// <summary>
			/// The per-type chance is scaled by the overall chance. For example, Gear 0.25 with
			/// CanDropProbability 0.8 gives 0.2.
			/// </summary>
			public float GetDropChance(DropType dropType)
			{
				return DropChances.GetDropChances(dropType) * CanDropProbability;
			}
		}

		[Serializable]
		public struct SourcePickingData
		{
			public CurrencyPickingChances CurrencyDrop;
			public ItemPickingChances ItemDrop;

			/// <summary>
			/// Item types go to ItemDrop and Coins/Shards go to CurrencyDrop. The listed
			/// currency-like types return 0 instead of throwing. Any other value throws.
			/// </summary>
			public float GetDropChance(DropType dropType)
			{
				switch (dropType)
				{
				case DropType.Gear:
					return ItemDrop.GetDropChance(dropType);
				case DropType.Material:
					return ItemDrop.GetDropChance(dropType);
				case DropType.Coins:
					return CurrencyDrop.GetDropChance(dropType);
				case DropType.Shards:
					return CurrencyDrop.GetDropChance(dropType);

				case DropType.Experience:
				case DropType.Hard:
				case DropType.HardGachaKey:
				case DropType.EventGachaKey:
				case DropType.GuildGachaKey:
				case DropType.RaidTicket:
					return 0;
				}
				
				throw new Exception("DropType \"" + dropType.ToString() + "\" is not valid for SourcePickingData.");
			}
		}

		[Serializable]
		public struct DistributionData
		{
			public SourcePickingData Enemy;
			public SourcePickingData Chest;
			public SourcePickingData Destructible;
			public SourcePickingData Mimic;

			/// <summary>
			/// The struct is returned by value, so changes to the result do not reach the stored
			/// field.
			/// </summary>
			public SourcePickingData GetSourcePickingData(GameplayElementType dropSourceType)
			{
				switch (dropSourceType)
				{
				case GameplayElementType.Enemy:
					return Enemy;
				case GameplayElementType.Chest:
					return Chest;
				case GameplayElementType.Destructible:
					return Destructible;
				case GameplayElementType.Mimic:
					return Mimic;
				}

				throw new Exception("DropSourceType \"" + dropSourceType.ToString() + "\" is not valid for DistributionData.");
			}
		}

		[Serializable]
		public struct DropSourceCount
		{
			public int Enemy;
			public int Chest;
			public int Destructible;
			public int Mimic;

			public int GetSourceCount(GameplayElementType dropSourceType)
			{
				switch (dropSourceType)
				{
				case GameplayElementType.Enemy:
					return Enemy;
				case GameplayElementType.Chest:
					return Chest;
				case GameplayElementType.Destructible:
					return Destructible;
				case GameplayElementType.Mimic:
					return Mimic;
				}
				throw new Exception("DropSourceType \"" + dropSourceType.ToString() + "\" is not valid for DropSourceCount.");
			}

			/// <summary>
			/// This mutates the struct, so calling it on a copy, such as a value returned from a
			/// method, leaves the original count unchanged.
			/// </summary>
			public void AddToSourceCount(GameplayElementType dropSourceType, int value)
			{
				switch (dropSourceType)
				{
				case GameplayElementType.Enemy:
					Enemy += value;
					break;
				case GameplayElementType.Chest:
					Chest += value;
					break;
				case GameplayElementType.Destructible:
					Destructible += value;
					break;
				case GameplayElementType.Mimic:
					Mimic += value;
					break;
				default:
					throw new Exception("DropSourceType \"" + dropSourceType.ToString() + "\" is not valid for DropSourceCount.");
				}
			}
		}

		#endregion

	public class DropsPack
	{
		/// <summary>
		/// Stays null until the first AddDrop, and Clear sets it back to null, so readers must
		/// handle null as well as an empty list.
		/// </summary>
		public List<Drop> Drops = null;

		public void AddDrop(Drop currentDrop)
		{
			if (null == Drops)
				Drops = new List<Drop>();

			Drops.Add(currentDrop);
		}

		public void Clear()
		{
			if (null != Drops)
				Drops = null;
		}
	}
}
