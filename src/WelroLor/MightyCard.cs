/*
 * Displays one item card (gear, material or currency) as a Unity UI widget. Callers store data
 * through one of the SetCardData overloads, SetCardUnknown or CopyFromCard, and each of these ends
 * by calling RefreshCardVisual. RefreshCardVisual hides every child widget, applies element
 * colors, then re-enables only the parts that fit the card type and drop type. Buttonize and
 * Unbuttonize attach and detach a click handler on a Button on the same GameObject. RevealCard
 * queues callbacks that OnCardRevealed runs once, and it relies on the Animator that Awake caches.
 * ComputeAdditionalFlag picks the equipped and better/worse markers by comparing metascores
 * against the player's equipped gear.
 */
#define MIGHTY_KEEP_WARNINGS

using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;


namespace WelroLor
{
	public class MightyCard : MonoBehaviour
	{
		/// <summary>
		/// Bit flags that callers combine with |. ShowMarkers reacts to the Equipped and Good bits,
		/// and ComputeAdditionalFlag returns the precombined arrow values below.
		/// </summary>
		public enum AdditionalFlag
		{
			None        = 0,
			Equipped    = 1 << 0,
			Good        = 1 << 1,
			Bad         = 1 << 2,
			AnimateArrow = 1 << 3,
		}
		
		
		[SerializeField]
		private CardType            m_cardType = CardType.Unknown;		public CardType 	CardType   { get { return m_cardType;   } set { m_cardType = value;   } }
		[SerializeField]
		private DropType 			m_dropType;

		[SerializeField]
		private DropRarity			m_dropRarity;

		[Header("Gear Parameters")]
		[SerializeField]
		private Sprite 				m_thumbnailSprite;
		[SerializeField]
		private GearType			m_gearType;
		[SerializeField]
		[Range(0, 999)]
		private int 				m_gearLevel;
		[Range(0, 10)]
		[SerializeField]
		private int 				m_stars = 1;
		[SerializeField]
		[Range(0, 10)]
		private int 				m_maxStars = 10;
		[SerializeField]
		[Range(0, 3)]
		private int 				m_affixLevel;
		[SerializeField]
		[Range(0, 3)]
		private int 				m_maxAffixLevel;
		[SerializeField]
		private GearElement 		m_gearElement;
		[SerializeField]
		private AdditionalFlag		m_additionalFlag;

		[Header("Material Parameters")]
		[SerializeField]
		private MaterialType 		m_materialType;
		[SerializeField]
		private MaterialElement 	m_materialElement;

		[Header("Currency Parameters")]
		[SerializeField]
		private MightyCurrencyType 	m_currencyType;
		[SerializeField]
		[Range(0, 999999)]
		private int 				m_currencyAmount;

		[Header("GUI Refs")]
		[SerializeField]
		private Image 				m_background;
		[SerializeField]
		private Image 				m_shadow;
		[SerializeField]
		private Text 				m_level;
		
		[Header("Generic Thumbnail")]
		[SerializeField]
		private GameObject 		m_genericGameObject;
		[SerializeField]
		private Image 				m_genericThumbnail;
		[SerializeField]
		private Image 				m_genericShadow;
		
		[Header("Thumbnail")]
		[SerializeField]
		private Image 				m_thumbnail;

		[Header("Markers")]
		[SerializeField]
		private Image 				m_equipMarker;
		[SerializeField]
		private Image 				m_betterMarker;

		[Header("Element")]
		[SerializeField]
		private Image 				m_elementThumbnail;

		[Header("Affixe")]
		[SerializeField]
		private Image 				m_affixThumbnail;

		[Header("Stars")]
		[SerializeField]
		private GameObject	 		m_starsGameObject;

		[SerializeField]
		private Image[] 			m_starImages = new Image[10];

		[Header("Corners")]
		[SerializeField]
		private CardCorners			m_cardCorners;

		/// <summary>
		/// Precombined values returned by ComputeAdditionalFlag, so a better or worse item carries
		/// both its direction bit and the arrow bit.
		/// </summary>
		static AdditionalFlag		s_goodAnimatedArrow = AdditionalFlag.Good | AdditionalFlag.AnimateArrow;
		static AdditionalFlag		s_badAnimatedArrow = AdditionalFlag.Bad | AdditionalFlag.AnimateArrow;

		// Animation
		static string 				s_revealCardTrigger = "Reveal";
		/// <summary>
		/// Hashed once when the class loads, so RevealCard does not hash the trigger name on every
		/// call.
		/// </summary>
		static int					s_revealCardTriggerHash = Animator.StringToHash(s_revealCardTrigger);
		Animator 					m_animator;

		// A delegate that will be call when the card was reveal, in case of data nested information
		public delegate void		OnCardRevealedDelegate(MightyCard card);
		/// <summary>
		/// Not serialized, so Unity keeps it out of the saved component data. It only holds
		/// callbacks waiting for the current reveal and is emptied once they run.
		/// </summary>
		[NonSerialized]
		private List<OnCardRevealedDelegate>	m_cardRevealedWatchers = new List<OnCardRevealedDelegate>();		public List<OnCardRevealedDelegate> 			CardRevealedWatchers { get { return m_cardRevealedWatchers; } }

		// Other											
		Button 						m_cardButton;

		static string				s_goodArrowAnimatorTrigger = "GoodStat";
		static string				s_badArrowAnimatorTrigger = "BadStat";

		/// <summary>
		/// Result of GetStarState: stars fully below the fractional fill, the star being filled,
		/// and stars above it.
		/// </summary>
		enum StarState
		{
			Ranked,
			Filling,
			Unranked,
		}
		
		
		// Structures
		[System.Serializable]
		struct CardCorner
		{
			public Image        Corner;
		}
		
		/// <summary>
		/// Groups the two corner images. HideAll hides both and ApplyCardColors tints both, but
		/// only the top-left one is ever shown again.
		/// </summary>
		[System.Serializable]
		struct CardCorners
		{
			public CardCorner	TopLeft;
			public CardCorner	BottomRight;
		};


		#region Unity Methods

		/// <summary>
		/// RevealCard needs this cached Animator. If the GameObject has no Animator, GetComponent
		/// returns null and the first reveal throws.
		/// </summary>
		public void Awake()
		{
			m_animator = gameObject.GetComponent<Animator>();
		}

		#endregion

		#region Button
		public Button	Button { get { return m_cardButton; } }

		/// <summary>
		/// Looks for a button in three places: the cached one first, then an existing Button
		/// component, and finally a newly added one. Each call adds another listener, so calling it
		/// twice without Unbuttonize runs both delegates on each click.
		/// </summary>
		public Button Buttonize(UnityEngine.Events.UnityAction onClickDelegate)
		{
			Button cardButton = m_cardButton;
			
			// Make sure to create a button on the holder GO
			if (cardButton == null)
			{
				cardButton = gameObject.GetComponent<Button>();
			}
			
			if (cardButton != null)
			{
				// The warning also fires when the button was cached by an earlier Buttonize or
				// left disabled by Unbuttonize, since both are found here.
				Debug.LogWarning("There is already a button on this MightyCard, adding delegate to the listeners...", null);
			}
			else
			{
				cardButton = gameObject.AddComponent<Button>();
				var colors = ColorBlock.defaultColorBlock;
				// A white disabled color leaves the background untinted when the button is not
				// interactable.
				colors.disabledColor = Color.white;
				cardButton.colors = colors;
			}
			m_cardButton = cardButton;
			cardButton.enabled = true;
			
			// Add the UnityAction
			cardButton.onClick.AddListener(onClickDelegate);
			// The background is the graphic that receives the button's color transitions.
			cardButton.targetGraphic = m_background;
			
			return cardButton;
		}
		
		public void Unbuttonize()
		{
			// The Button component stays on the GameObject, only disabled. A later Buttonize finds
			// it through GetComponent and enables it again.
			if (m_cardButton)
			{
				m_cardButton.enabled = false;
				// This removes every listener on the button, including ones added outside
				// Buttonize.
				m_cardButton.onClick.RemoveAllListeners();
				m_cardButton = null;
			}
		}
		#endregion
		
		#region Card Revealed watching
		
		/// <summary>
		/// The callback is stored before the trigger fires. Several calls made before the reveal
		/// finishes each add their callback, and all of them run once together.
		/// </summary>
		public void RevealCard(OnCardRevealedDelegate onCardRevealedDelegate)
		{
			// Keep a reference to the script who call this method
			CardRevealedWatchers.Add(onCardRevealedDelegate);

			// The animation will call this script back when it's done
			m_animator.SetTrigger(s_revealCardTriggerHash);
		}

		/// <summary>
		/// Callbacks run in the order they were registered, and then the list is emptied. A
		/// callback that calls RevealCard while this loop runs changes the list during the foreach,
		/// which throws InvalidOperationException.
		/// </summary>
		void OnCardRevealed()
		{
			// Call back the script
			foreach (var delegateFunction in CardRevealedWatchers)
			{
				delegateFunction(this);
			}

			// Clear the list
			CardRevealedWatchers.Clear();
		}
		#endregion

		#region Set Card Data
		public void SetCardData(Drop drop)
		{
			// Drops always produce preview cards. Card type and rarity are set before the switch,
			// so an unsupported drop type throws after those two fields have already changed, and
			// no refresh happens.
			m_cardType = CardType.Preview;
			m_dropType = drop.GetDropType();

            m_dropRarity = drop.DropRarity;

			switch (m_dropType)
			{
				case DropType.Gear:
					SetCardGear((GearDrop)drop);
					break;
				case DropType.Material:
					SetCardMaterial((MaterialDrop)drop);
					break;
				default:
					throw new ArgumentOutOfRangeException("Cannot preview this type of drop " + m_dropType);
			}

			RefreshCardVisual();
		}

		/// <summary>
		/// Stars and affix level are reset to zero, so the preview shows every rank slot up to the
		/// maximum as an empty star.
		/// </summary>
		void SetCardGear(GearDrop drop)
		{
			m_gearType = drop.GearType;
			m_gearElement = drop.Element;
			m_stars = 0;
			m_maxStars = drop.RankLevelMax;
			m_affixLevel = 0;
			m_maxAffixLevel = drop.AffixLevelMax;
		}

		void SetCardMaterial(MaterialDrop drop)
		{
			m_materialType = drop.MaterialType;
			m_materialElement = drop.MaterialElement;
		}

		public void SetCardUnknown()
		{
			m_cardType = CardType.Unknown;

			RefreshCardVisual();
		}

		public void SetCardData(Gear gear, AdditionalFlag flag = AdditionalFlag.None, CardType cardType = CardType.Full, DropRarity dropRarity = DropRarity.Common)
		{
			m_cardType = cardType;

			m_dropType = DropType.Gear;
			m_dropRarity = DropRarity.Common;

			// The displayed level is offset by one; for example, an UpgradeLevel of 4 shows "5".
			m_gearLevel = gear.UpgradeLevel + 1;
			m_gearType = gear.EquipmentType;
			m_gearElement = gear.Element;
			m_stars = gear.RankLevel;
			m_maxStars = gear.RankLevelMax;
			m_affixLevel = gear.AffixLevel;
			m_maxAffixLevel = gear.AffixLevelMax;

			m_thumbnailSprite = StuffVisual.LoadStuffVisual(gear.VisualGUID).m_thumbnailSprite;

			// None means "work it out". ComputeAdditionalFlag then picks Equipped or an arrow, so
			// passing None cannot force a card with no markers.
			if (flag == AdditionalFlag.None)
			{
				m_additionalFlag = ComputeAdditionalFlag(gear);
			}
			else
			{
				m_additionalFlag = flag;
			}

			RefreshCardVisual();
		}
		
		public void SetCardData(MaterialType type, MaterialElement element, CardType cardType = CardType.Full, DropRarity dropRarity = DropRarity.Common)
		{
			m_cardType = cardType;

			m_dropType = DropType.Material;
			m_dropRarity = dropRarity;

			m_materialType = type;
			m_materialElement = element;

			RefreshCardVisual();
		}

		public void SetCardData(MightyCurrencyType type, uint amount, CardType cardType = CardType.Full)
		{
			m_dropRarity = DropRarity.Common;

			m_cardType = cardType;

			m_currencyType = type;
			// The uint is cast to int. In an unchecked context, amounts above int.MaxValue come
			// out negative.
			m_currencyAmount = (int)amount;

			// Maps each currency to its drop type, which RefreshFullCard uses to reach the
			// currency branch. An unmapped currency throws after the card type and amount are
			// already stored, and no refresh happens.
			switch (type)
			{
				case MightyCurrencyType.Soft:
					m_dropType = DropType.Coins;
					break;

				case MightyCurrencyType.Hard:
					m_dropType = DropType.Hard;
					break;

				case MightyCurrencyType.HardGachaKey:
					m_dropType = DropType.HardGachaKey;
					break;

				case MightyCurrencyType.EventGachaKey:
					m_dropType = DropType.EventGachaKey;
					break;

				case MightyCurrencyType.GuildGachaKey:
					m_dropType = DropType.GuildGachaKey;
					break;

				case MightyCurrencyType.RaidTicket:
					m_dropType = DropType.RaidTicket;
					break;

				default:
					throw new ArgumentOutOfRangeException(string.Format("This currency type {0} is not yet handled.", type.ToString()));
			}

			RefreshCardVisual();
		}
		#endregion
		
		#region Refresh Visualization

		/// <summary>
		/// The order matters. Hiding first lets each branch enable only what it needs. Colors come
		/// before the Show calls because ShowElement overwrites the top-left corner color that
		/// ApplyCardColors sets.
		/// </summary>
		public void RefreshCardVisual()
		{
			// First hide everything...
			HideAll();
			
			ApplyCardColors();
			
			switch (m_cardType)
			{
				case CardType.Full:
					ShowTopLeftCorner();
					ShowShadow();
					RefreshFullCard();
					break;
					
				case CardType.Preview:
					ShowTopLeftCorner();
					ShowShadow();
					RefreshPreviewCard();
					break;
					
				case CardType.Unknown:
					RefreshUnknownCard();
					break;
					
				default:
					throw new ArgumentOutOfRangeException("Unknown CardType " + m_cardType);
			}
		}

		/// <summary>
		/// For gear, this shows the stored sprite, level, element, stars and markers. Materials
		/// show a rarity-based star row, and currencies show their sprite with the amount in the
		/// level text.
		/// </summary>
		void RefreshFullCard()
		{
			switch (m_dropType)
			{
				case DropType.Gear:
					ShowThumbnail(m_thumbnailSprite);
					ShowLevel(m_gearLevel);
					ShowElement(m_gearElement);
					ShowStars(m_stars, m_maxStars);
					ShowAffix(m_affixLevel, m_maxAffixLevel);
					ShowMarkers(m_additionalFlag);
					break;
					
				case DropType.Material:
					ShowThumbnail(MightyCardData.GetMaterialThumbnail(m_materialType, m_materialElement));
					int materialRarity = GearMaterial.GetRarity(m_materialType);
					// Filled and maximum stars are both the rarity, so a rarity of 3 shows three
					// full stars and no empty ones.
					ShowStars(materialRarity, materialRarity);
					ShowElement(m_materialElement);
					break;
					
				case DropType.Coins:
				case DropType.Hard:
				case DropType.HardGachaKey:
				case DropType.EventGachaKey:
				case DropType.GuildGachaKey:
				case DropType.RaidTicket:
					ShowThumbnail(MightyCardData.GetThumbnailSprite(m_currencyType));
					ShowLevel(m_currencyAmount);
					break;

				default:
					throw new ArgumentOutOfRangeException("Unknown DropType \"" + m_dropType + "\".");
			}
		}
		
		/// <summary>
		/// Gear previews use the generic thumbnail for the gear type instead of a specific sprite.
		/// The currency and other drop types add nothing beyond the corner and shadow that
		/// RefreshCardVisual already shows.
		/// </summary>
		void RefreshPreviewCard()
		{
			switch (m_dropType)
			{
				case DropType.Gear:
					ShowGenericThumbnail(MightyCardData.GetGenericThumbnail(m_gearType));
					ShowStars(m_stars, m_maxStars);
					ShowElement(m_gearElement);
					ShowAffix(m_affixLevel, m_maxAffixLevel);
					break;
					
				case DropType.Material:
					ShowThumbnail(MightyCardData.GetMaterialThumbnail(m_materialType, m_materialElement));
					int materialRarity = GearMaterial.GetRarity(m_materialType);
					ShowStars(materialRarity, materialRarity);
					ShowElement(m_materialElement);
					break;
					
				case DropType.Coins:
					break;
					
				case DropType.Shards:
					break;
					
				case DropType.Experience:
					break;
					
				case DropType.Hard:
					break;
					
				case DropType.Count:
					break;
					
				default:
					break;
			}
		}

		void RefreshUnknownCard()
		{
		}

		/// <summary>
		/// Every star is reset to the empty color here, and ShowStars relies on this for the stars
		/// past the filled count.
		/// </summary>
		void HideAll()
		{
			m_shadow.gameObject.SetActive(false);
			m_thumbnail.gameObject.SetActive(false);

			m_genericGameObject.SetActive(false);

			m_level.gameObject.SetActive(false);

			m_starsGameObject.SetActive(false);

			for (int i = 0; i < m_starImages.Length; ++i)
			{
				m_starImages[i].color = SingletonMonoBehaviour<MightyCardData>.Instance.m_emptyStarColor;
				m_starImages[i].gameObject.SetActive(false);
			}

			m_elementThumbnail.gameObject.SetActive(false);

			m_affixThumbnail.gameObject.SetActive(false);

			m_equipMarker.gameObject.SetActive(false);
			m_betterMarker.gameObject.SetActive(false);

			m_cardCorners.TopLeft.Corner.gameObject.SetActive(false);
			m_cardCorners.BottomRight.Corner.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Currency cards fall through to the neutral gear colors. Gear and material cards use
		/// their element's colors, and Unknown cards use the neutral material colors.
		/// </summary>
		void ApplyCardColors()
		{
			switch (m_cardType)
			{
				case CardType.Full:
				case CardType.Preview:
				{
					CardColors cardColors = MightyCardData.GetCardColors(GearElement.Neutral);
					switch (m_dropType)
					{
						case DropType.Gear:
							cardColors = MightyCardData.GetCardColors(m_gearElement);
							break;
							
						case DropType.Material:
							cardColors = MightyCardData.GetCardColors(m_materialElement);
							break;
					}
					
					ApplyCardColors(cardColors);
					break;
				}
					
				case CardType.Unknown:
					ApplyCardColors(MightyCardData.GetCardColors(MaterialElement.Neutral));
					break;
			}
		}
		
		/// <summary>
		/// Tints the background, both corners and the generic shadow.
		/// </summary>
		void ApplyCardColors(CardColors colors)
		{
			m_background.color = colors.BackgroundColor;
			m_cardCorners.TopLeft.Corner.color = colors.CornerColor;
			m_cardCorners.BottomRight.Corner.color = colors.CornerColor;
			m_genericShadow.color = colors.ShadowColor;
		}
		
		void ShowTopLeftCorner()
		{
			m_cardCorners.TopLeft.Corner.gameObject.SetActive(true);
		}
		
		void ShowShadow()
		{
			m_shadow.gameObject.SetActive(true);
		}

		void ShowThumbnail(Sprite thumbnail)
		{
			m_thumbnail.gameObject.SetActive(true);
			m_thumbnail.sprite = thumbnail;
		}
		
		void ShowGenericThumbnail(GenericThumbnail genericThumbnail)
		{
			m_genericGameObject.SetActive(true);
			m_genericThumbnail.sprite = genericThumbnail.Thumbnail;
			m_genericShadow.sprite = genericThumbnail.Shadow;
		}

		void ShowLevel(int level)
		{
			m_level.gameObject.SetActive(true);
			m_level.text = level.ToString();
		}

		/// <summary>
		/// The first loop colors and shows the filled stars. The second loop only activates the
		/// rest, which keep the empty color set by HideAll. For example, stars 2 and maxStars 5
		/// give full indices 0–1 and empty indices 2–4.
		/// </summary>
		void ShowStars(int stars, int maxStars)
		{
			m_starsGameObject.SetActive(true);

			for (int i = 0; i < stars; ++i)
			{
				m_starImages[i].color = SingletonMonoBehaviour<MightyCardData>.Instance.m_fullStarColor;
				m_starImages[i].gameObject.SetActive(true);
			}

			for (int i = stars; i < maxStars; ++i)
			{
				m_starImages[i].gameObject.SetActive(true);
			}
		}

		void ShowElement(GearElement element)
		{
			// A null sprite means the element icon stays hidden and the corner keeps the color
			// ApplyCardColors gave it.
			Sprite elementSprite = MightyCardData.GetGearElementSprite(element);

			if (elementSprite == null)
			{
				// It's potentially a neutral item so we will not display the element
				return;
			}
			m_elementThumbnail.sprite = elementSprite;
			m_elementThumbnail.gameObject.SetActive(true);
			m_cardCorners.TopLeft.Corner.color = MightyCardData.GetGearCornerElementColor(element);
		}

		void ShowElement(MaterialElement element)
		{
			Sprite elementSprite = MightyCardData.GetMaterialElementSprite(element);

			if (elementSprite == null)
			{
				// It's potentially a neutral item so we will not display the element
				return;
			}

			m_elementThumbnail.sprite = elementSprite;
			m_elementThumbnail.gameObject.SetActive(true);
			// The material corner color comes from the element's card colors, while gear uses a
			// separate corner-color lookup.
			m_cardCorners.TopLeft.Corner.color = MightyCardData.GetCardColors(element).CornerColor;
		}

		void ShowAffix(int level, int maxLevel)
		{
		}

		void ShowMarkers(AdditionalFlag flag)
		{
			// Each bit is tested on its own, so one flag value can show both the equip marker and
			// the better marker.
			if ((flag & AdditionalFlag.Equipped) > 0)
			{
				m_equipMarker.gameObject.SetActive(true);
			}

			if ((flag & AdditionalFlag.Good) > 0)
			{
				m_betterMarker.gameObject.SetActive(true);
				m_betterMarker.sprite = SingletonMonoBehaviour<MightyCardData>.Instance.m_betterMarkerSprites.Better;
			}
		}

		/// <summary>
		/// The currency type and amount are copied too, so a currency card copied this way shows
		/// the same currency data as the other card.
		/// </summary>
		public void CopyFromCard(MightyCard other)
		{
			// Only data fields are copied. The other card's watchers, button and animator stay
			// with it.
			m_cardType = other.m_cardType;
			m_dropType = other.m_dropType;
			m_dropRarity = other.m_dropRarity;
			m_materialType = other.m_materialType;
			m_materialElement = other.m_materialElement;
			m_currencyType = other.m_currencyType;
			m_currencyAmount = other.m_currencyAmount;
			m_gearLevel = other.m_gearLevel;
			m_gearType = other.m_gearType;
			m_gearElement = other.m_gearElement;
			m_stars = other.m_stars;
			m_maxStars = other.m_maxStars;
			m_affixLevel = other.m_affixLevel;
			m_maxAffixLevel = other.m_maxAffixLevel;
			m_additionalFlag = other.m_additionalFlag;
			m_thumbnailSprite = other.m_thumbnailSprite;

			RefreshCardVisual();
		}

		/// <summary>
		/// Classifies a star by the floor and ceiling of a fractional fill. With 2.4, stars 0 and 1
		/// are Ranked, star 2 is Filling and star 3 onward is Unranked. With a whole number such as
		/// 3.0, the floor equals the ceiling, so no star is Filling.
		/// </summary>
		static StarState GetStarState(float starFilling, int starId)
		{
			int entireStar = Mathf.FloorToInt(starFilling);

			if (starId < entireStar)
			{
				// The star is fully ranked
				return StarState.Ranked;
			}

			int nextStar = Mathf.CeilToInt(starFilling);

			if (starId >= entireStar && starId < nextStar)
			{
				// This star is filling actually
				return StarState.Filling;
			}

			return StarState.Unranked;
		}

		public static AdditionalFlag ComputeAdditionalFlag(Gear gear)
		{
			// Compares the gear against whatever is equipped in the same slot. An empty slot
			// counts as a metascore of 0, so any gear with a positive metascore counts as better.
			Gear equippedGear = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.GetEquippedGear(gear.GearSlot);

			float currentMetascore = 0.0f;

			if (equippedGear != null)
			{
				currentMetascore = equippedGear.Metascore;
			}

			float newMetascore = gear.Metascore;

	        // In case it is a two-handed weapon, we need to deal with the off hand and main hand score
	        if (gear.EquipmentType >= GearType.First2HandedWeapon)
	        {
	            Gear mainHand;
	            Gear offHand;
	            // Two-handed weapons are compared against the combined score the stash returns for
	            // the equipped main hand and off hand. Only a tie falls back to Equipped or None.
	            float totalWeaponScore = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.GetEquippedMainHandOffHandCombo(out mainHand, out offHand);

	            if (newMetascore > totalWeaponScore)
	            {
	                return s_goodAnimatedArrow;
	            }

	            if (newMetascore < totalWeaponScore)
	            {
	                return s_badAnimatedArrow;
	            }

				return gear.IsEquipped ? AdditionalFlag.Equipped : AdditionalFlag.None;
	        }

	        // A shield gets no marker while a two-handed weapon is in the main hand, even if the
	        // shield itself is equipped.
	        if (gear.EquipmentType >= GearType.ShieldMin && gear.EquipmentType < GearType.ShieldMax)
	        {
	            Gear mainHand = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.GetEquippedGear(GearSlot.MainHand);

	            if (mainHand != null && mainHand.EquipmentType >= GearType.First2HandedWeapon)
	            {
	                return AdditionalFlag.None;
	            }
	        }
			// Being equipped takes precedence over any comparison. Otherwise a higher or lower
			// metascore picks an arrow, and a tie gives None. For example, with 100 equipped and
			// 120 offered, the result is Good with AnimateArrow.
			AdditionalFlag additionalFlag = AdditionalFlag.None;

			bool isEquipped = gear.IsEquipped;

			if (isEquipped)
			{
				additionalFlag |= AdditionalFlag.Equipped;
			}
			else if (newMetascore > currentMetascore)
			{
				additionalFlag |= s_goodAnimatedArrow;
			}
			else if (newMetascore < currentMetascore)
			{
				additionalFlag |= s_badAnimatedArrow;
			}

			return additionalFlag;
		}

		#endregion
	  
	}
}
