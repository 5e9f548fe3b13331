/*
 * A Unity singleton component that holds inspector-assigned card visuals: the card prefab,
 * colours, element and currency sprites, and gear and material thumbnails. Every static accessor
 * first checks that the singleton exists and throws if not. It then maps an enum value onto one of
 * these fields, throwing ArgumentOutOfRangeException for values it does not map. Neutral and
 * Universal element sprites come back as null. InstantiateMightyCard clones the prefab and can
 * copy state from an existing card.
 */
using Rendavio;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
		public class MightyCardData : SingletonMonoBehaviour<MightyCardData>
		{
			/// <summary>
			/// Groups sprites by affix count, from one to three.
			/// </summary>
			[Serializable]
			public struct AffixeSprites 
			{
				public Sprite OneAffixe;
				public Sprite TwoAffixes;
				public Sprite ThreeAffixes;
			}
			
			/// <summary>
			/// Card-back colours per drop rarity; GetBackCardColor picks from these.
			/// </summary>
			[Serializable]
			public struct BackCardColors
			{
				public BackCardColor Common;
				public BackCardColor Uncommon;
				public BackCardColor Rare;
			}

			[Serializable]
			public struct BetterMarkerSprites
			{
				public Sprite Better;
				public Sprite Worst;
			}
	
			[Serializable]
			public struct ElementSprites
			{
				public Sprite Fire;
				public Sprite Nature;
				public Sprite Ice;
				
				public Sprite Darkness;
				public Sprite Light;
			}
			
			/// <summary>
			/// Colour sets per element. Material colours read these, and gear corner colours read
			/// them for non-neutral elements.
			/// </summary>
			[Serializable]
			public struct ElementalColors
			{
				public CardColors Neutral;
				public CardColors Fire;
				public CardColors Ice;
				public CardColors Nature;
                public CardColors Darkness;
                public CardColors Light;
			}

			/// <summary>
			/// One generic thumbnail per gear type; GetGenericThumbnail maps all fourteen fields.
			/// </summary>
			[Serializable]
			public struct GenericThumbnails
			{
				public GenericThumbnail Boots;
				public GenericThumbnail Chest;
				public GenericThumbnail Gauntlets;
				public GenericThumbnail Helmet;
				public GenericThumbnail Pants;
				public GenericThumbnail Shield;
				public GenericThumbnail Shoulder;
				public GenericThumbnail OneHandAxe;
				public GenericThumbnail OneHandHammer;
				public GenericThumbnail TwoHandsHammer;
				public GenericThumbnail OneHandSpear;
				public GenericThumbnail OneHandStaff;
				public GenericThumbnail OneHandSword;
				public GenericThumbnail OneHandWand;
			}

			/// <summary>
			/// Binds a sprite to a material type and element pair; GetMaterialThumbnail searches a
			/// list of these.
			/// </summary>
			[Serializable]
			public struct MaterialThumbnail
			{
				public MaterialType Type;
				public MaterialElement Element;
				public Sprite Sprite;
			}

			public GameObject m_mightyCardPrefab;
			public CardColors m_cardColors;
			public ElementalColors m_elementalColors;
			public ElementSprites m_elementSprites;
			public BackCardColors m_backCardColors;
			public BetterMarkerSprites m_betterMarkerSprites;
			public AffixeSprites m_affixeSprites;
			public GenericThumbnails m_genericThumbnails;
			/// <summary>
			/// Searched linearly by GetMaterialThumbnail. If a type and element pair appears twice,
			/// only the first entry is returned.
			/// </summary>
			public List<MaterialThumbnail> m_materialThumbnails;
			public Sprite m_softCurrencySprite;
			public Sprite m_hardCurrencySprite;
			public Sprite m_hardGachaKeySprite;
			public Sprite m_eventGachaKeySprite;
			public Sprite m_guildGachaKeySprite;
			public Sprite m_raidTicketSprite;
			public UnityEngine.Color m_emptyStarColor;
			public UnityEngine.Color m_fullStarColor;
			
			/// <summary>
			/// Awake this instance.
			/// </summary>
			public override void Awake()
			{
				base.Awake();
				CheckMaterialThumbnails();
			}

			private void CheckMaterialThumbnails()
			{
				for (int i = 0; i < m_materialThumbnails.Count; i++)
				{
					MaterialThumbnail mainThumbnail = m_materialThumbnails[i];
					if (!GearMaterial.IsUniversal(mainThumbnail.Type))
						continue;

					for (int j = i + 1; j < m_materialThumbnails.Count; j++)
					{
						MaterialThumbnail otherThumbnail = m_materialThumbnails[j];
					}
				}
			}

			/// <summary>
			/// Each step throws its own message when it fails: missing singleton, unassigned
			/// prefab, failed instantiation, or no MightyCard component on the clone. With a null
			/// cardToCopy, the fresh prefab card is returned as is.
			/// </summary>
			public static MightyCard InstantiateMightyCard(MightyCard cardToCopy = null)
			{
				if (!MightyCardData.IsCreated())
					throw new Exception("MightyCardData is not created!");
					
				if (null == MightyCardData.Instance.m_mightyCardPrefab)
					throw new Exception("m_mightyCardPrefab is null!");
			
				GameObject card = GameObject.Instantiate(MightyCardData.Instance.m_mightyCardPrefab) as GameObject;
				
				if (null == card)
					throw new Exception("Instance of m_mightyCardPrefab is null!");
				
				MightyCard mightyCard = card.GetComponent<MightyCard>();
				
				if (null == mightyCard)
					throw new Exception("MightyCard component not found!");

				if (null != cardToCopy)
					mightyCard.CopyFromCard(cardToCopy);
				
				return mightyCard;
			}

			/// <summary>
			/// Returns the single shared m_cardColors; the element argument is not consulted.
			/// </summary>
			public static CardColors GetCardColors(GearElement element)
			{
				if (!MightyCardData.IsCreated())
					throw new Exception("MightyCardData is not created!");
				return MightyCardData.Instance.m_cardColors;
			}

			/// <summary>
			/// Neutral uses the base m_cardColors corner, while Fire, Nature and Ice use their
			/// elemental sets. Any other element, Darkness and Light included, reaches the throw.
			/// </summary>
			public static Color GetGearCornerElementColor(GearElement element)
			{
				if (!MightyCardData.IsCreated())
					throw new Exception("MightyCardData is not created!");
			
				switch (element)
				{
				case GearElement.Neutral:
					return MightyCardData.Instance.m_cardColors.CornerColor;
				case GearElement.Fire:
					return MightyCardData.Instance.m_elementalColors.Fire.CornerColor;
				case GearElement.Nature:
					return MightyCardData.Instance.m_elementalColors.Nature.CornerColor;
				case GearElement.Ice:
					return MightyCardData.Instance.m_elementalColors.Ice.CornerColor;
				}
			
				throw new ArgumentOutOfRangeException("Can't find GearElement " + element.ToString());
			}

			/// <summary>
			/// Universal and Neutral share the neutral colour set. Other unlisted elements throw.
			/// </summary>
			public static CardColors GetCardColors(MaterialElement element)
			{
				if (!MightyCardData.IsCreated())
					throw new Exception("MightyCardData is not created!");
				
				switch (element)
				{
				case MaterialElement.Universal: 
				case MaterialElement.Neutral:
					return MightyCardData.Instance.m_elementalColors.Neutral;
				case MaterialElement.Fire:
					return MightyCardData.Instance.m_elementalColors.Fire;
				case MaterialElement.Nature:
					return MightyCardData.Instance.m_elementalColors.Nature;
				case MaterialElement.Ice:
					return MightyCardData.Instance.m_elementalColors.Ice;
				}
				
				throw new ArgumentOutOfRangeException("Can't find MaterialElement " + element.ToString());
			}

			/// <summary>
			/// Only Common, Uncommon and Rare are mapped. Any other rarity throws.
			/// </summary>
			public static BackCardColor GetBackCardColor(DropRarity rarity)
			{
				if (!MightyCardData.IsCreated())
					throw new Exception("MightyCardData is not created!");
				
				switch (rarity)
				{
				case DropRarity.Common:
					return MightyCardData.Instance.m_backCardColors.Common;
				case DropRarity.Uncommon:
					return MightyCardData.Instance.m_backCardColors.Uncommon;
				case DropRarity.Rare:
					return MightyCardData.Instance.m_backCardColors.Rare;
				}
				
				throw new ArgumentOutOfRangeException("Can't find DropRarity " + rarity.ToString());
			}
	
			/// <summary>
			/// Returns the first thumbnail matching both type and element, or null when none
			/// matches, so callers must handle a missing sprite.
			/// </summary>
			public static Sprite GetMaterialThumbnail(MaterialType type, MaterialElement element)
			{
				if (!MightyCardData.IsCreated())
					throw new Exception("MightyCardData is not created!");
				
				Sprite sprite = null;
				for (int i = 0; i < MightyCardData.Instance.m_materialThumbnails.Count; i++)
				{
					MaterialThumbnail materialThumbnail = MightyCardData.Instance.m_materialThumbnails[i];

					if ((materialThumbnail.Type == type) && (materialThumbnail.Element == element))
					{
						sprite = materialThumbnail.Sprite;
						break;
					}
				}
				
				return sprite;
			}
	
			/// <summary>
			/// Neutral gives null, meaning no element icon. Unlisted elements throw.
			/// </summary>
			public static Sprite GetGearElementSprite(GearElement gearElement)
			{
				if (!MightyCardData.IsCreated())
					throw new Exception("MightyCardData is not created!");
		
				switch (gearElement)
				{
					case GearElement.Neutral:
						return null;
					case GearElement.Fire:
						return MightyCardData.Instance.m_elementSprites.Fire;
					case GearElement.Nature:
						return MightyCardData.Instance.m_elementSprites.Nature;
					case GearElement.Ice:
						return MightyCardData.Instance.m_elementSprites.Ice;
					default:
						throw new ArgumentOutOfRangeException("Unknown GearElement \"" + gearElement + "\".");
				}
			}
		
			/// <summary>
			/// Universal and Neutral both give null. Fire, Nature and Ice reuse the gear element
			/// sprites.
			/// </summary>
			public static Sprite GetMaterialElementSprite(MaterialElement materialElement)
			{
				if (!MightyCardData.IsCreated())
					throw new Exception("MightyCardData is not created!");
		
				switch (materialElement)
				{
					case MaterialElement.Universal:
					case MaterialElement.Neutral:
						return null;
					case MaterialElement.Fire:
						return MightyCardData.Instance.m_elementSprites.Fire;
					case MaterialElement.Nature:
						return MightyCardData.Instance.m_elementSprites.Nature;
					case MaterialElement.Ice:
						return MightyCardData.Instance.m_elementSprites.Ice;
					default:
						throw new ArgumentOutOfRangeException("Unknown MaterialElement \"" + materialElement + "\".");
				}
			}

			/// <summary>
			/// Only the six listed currencies have thumbnails. Others, such as Shard and
			/// Experience, throw.
			/// </summary>
			public static Sprite GetThumbnailSprite(MightyCurrencyType currencyType)
			{
				if (!MightyCardData.IsCreated())
					throw new Exception("MightyCardData is not created!");
				
				switch (currencyType)
				{
					case MightyCurrencyType.Soft:
						return MightyCardData.Instance.m_softCurrencySprite;
					case MightyCurrencyType.Hard:
						return MightyCardData.Instance.m_hardCurrencySprite;
					case MightyCurrencyType.HardGachaKey:
						return MightyCardData.Instance.m_hardGachaKeySprite;
					case MightyCurrencyType.EventGachaKey:
						return MightyCardData.Instance.m_eventGachaKeySprite;
					case MightyCurrencyType.GuildGachaKey:
						return MightyCardData.Instance.m_guildGachaKeySprite;
					case MightyCurrencyType.RaidTicket:
						return MightyCardData.Instance.m_raidTicketSprite;
					default:
						throw new ArgumentOutOfRangeException("Invalid currency " + currencyType.ToString());
				}
			}

			public static GenericThumbnail GetGenericThumbnail(GearType gearType)
			{
				if (!MightyCardData.IsCreated())
					throw new Exception("MightyCardData is not created!");

				switch (gearType)
				{
					case GearType.Helmet:
						return MightyCardData.Instance.m_genericThumbnails.Helmet;
					case GearType.Shoulder:
						return MightyCardData.Instance.m_genericThumbnails.Shoulder;
					case GearType.Chest:
						return MightyCardData.Instance.m_genericThumbnails.Chest;
					case GearType.Gauntlets:
						return MightyCardData.Instance.m_genericThumbnails.Gauntlets;
					case GearType.Pants:
						return MightyCardData.Instance.m_genericThumbnails.Pants;
					case GearType.Boots:
						return MightyCardData.Instance.m_genericThumbnails.Boots;
					case GearType.Shield:
						return MightyCardData.Instance.m_genericThumbnails.Shield;
					case GearType.OneHandSword:
						return MightyCardData.Instance.m_genericThumbnails.OneHandSword;
					case GearType.OneHandHammer:
						return MightyCardData.Instance.m_genericThumbnails.OneHandHammer;
					case GearType.OneHandAxe:
						return MightyCardData.Instance.m_genericThumbnails.OneHandAxe;
					case GearType.OneHandSpear:
						return MightyCardData.Instance.m_genericThumbnails.OneHandSpear;
					case GearType.OneHandStaff:
						return MightyCardData.Instance.m_genericThumbnails.OneHandStaff;
					case GearType.OneHandWand:
						return MightyCardData.Instance.m_genericThumbnails.OneHandWand;
					case GearType.TwoHandsHammer:
						return MightyCardData.Instance.m_genericThumbnails.TwoHandsHammer;
					default:
						throw new ArgumentOutOfRangeException("Unknown MaterialElement \"" + gearType + "\".");
				}
			}
     }
}
