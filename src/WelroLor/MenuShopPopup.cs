/*
 * Fills a shop purchase popup from a shop pack and passes buy presses on to the shop.
 * PriceComponent shows one price on a buy button and picks a currency sprite from the menu system
 * singleton. PurchaseInfoPopup needs one ManualStart call to cache child components and create one
 * card per slot. SetupFromPack then hides every optional section, records the pack and branches on
 * its type to fill the title, icon, description, cards and one or two price buttons. A button is
 * greyed when its price cannot be afforded. For a gacha pack still waiting, Update rewrites the
 * countdown until the timer button turns on.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace WelroLor
{
    /// <summary>
    /// Shows one price on a buy button: the amount to pay, an optional second price and a currency
    /// icon. m_label is public so the popup can set the button caption directly.
    /// </summary>
    public class PriceComponent : MonoBehaviour
    {
        [SerializeField]
        private Text m_originalPriceText;
        [SerializeField]
        private Text m_discountedPriceText;

        [SerializeField]
        private Image m_currencyIcon;

        [SerializeField]
        public Text m_label;
        
        public static string s_currentCurrencyDenominator = "$";

        /// <summary>
        /// currentPrice is shown as given, already formatted by the caller. A non-null
        /// originalPrice shows the second text; null hides it, so a reused button does not keep an
        /// old value. Each in-game currency turns the icon on with the matching menu system sprite,
        /// and IAP hides it. A currency value outside these cases leaves the icon's visibility and
        /// sprite as they were.
        /// </summary>
        public void SetPrice(ShopPackCurrency currency, string currentPrice, string originalPrice = null)
        {
            MightyMenuSystem menuSystem = Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance;

            m_discountedPriceText.text = currentPrice;

            if(originalPrice != null)
            {
                m_originalPriceText.gameObject.SetActive(true);
                m_originalPriceText.text = originalPrice;
            }
            else
            {
                m_originalPriceText.gameObject.SetActive(false);
            }

            switch(currency)
            {
                case ShopPackCurrency.SC:
                    m_currencyIcon.gameObject.SetActive(true);
                    m_currencyIcon.sprite = menuSystem.SoftCurrencyTexture;
                    break;
                case ShopPackCurrency.HC:
                    m_currencyIcon.gameObject.SetActive(true);
                    m_currencyIcon.sprite = menuSystem.HardCurrencyTexture;
                    break;
                case ShopPackCurrency.HardGachaKey:
                    m_currencyIcon.gameObject.SetActive(true);
                    m_currencyIcon.sprite = menuSystem.HardGachaKeyTexture;
                    break;
                case ShopPackCurrency.EventGachaKey:
                    m_currencyIcon.gameObject.SetActive(true);
                    m_currencyIcon.sprite = menuSystem.EventGachaKeyTexture;
                    break;
                case ShopPackCurrency.GuildGachaKey:
                    m_currencyIcon.gameObject.SetActive(true);
                    m_currencyIcon.sprite = menuSystem.GuildGachaKeyTexture;
                    break;
                case ShopPackCurrency.IAP:
                    m_currencyIcon.gameObject.SetActive(false);
                    break;
            }
        }
    }

    /// <summary>
    /// Popup describing one shop pack. ManualStart must run before SetupFromPack, because setup
    /// reads the component references and card list that ManualStart fills.
    /// </summary>
    public class PurchaseInfoPopup : MonoBehaviour
    {
        #region CONSTANT STRINGS

        const string c_buyText = "BUY";
        const string c_openText = "OPEN";
        const string c_singleOpeningText = "1 OPENING";
        /// <summary>
        /// Starts with a space because it is appended directly after a count.
        /// </summary>
        const string c_multipleOpeningsText = " OPENINGS";
        const string c_commonGainTitle = "You'll get";
        const string c_gatchaGainTitle = "Possible Gain";

        #endregion
        #region PRIVATE DATA

        [SerializeField]
        MenuShop m_menuShopReference;

        [SerializeField]
        Text m_title;

        [SerializeField]
        Image m_mainIcon;

        [SerializeField]
        private GameObject m_timerDisplay;
        [SerializeField]
        private GameObject m_descriptionCapsule;
        [SerializeField]
        private GameObject m_gainSection;
        [SerializeField]
        private Text m_gainTitle;
        [SerializeField]
        private GameObject m_buttonBuy1;
        [SerializeField]
        private GameObject m_buttonBuy2;
        [SerializeField]
        private GameObject m_buttonTimer;

        /// <summary>
        /// ManualStart creates one card in each slot, so the slot count caps how many rewards or
        /// possible gains can be shown at once.
        /// </summary>
        [SerializeField]
        private Transform[] m_cardSlots;

        /// <summary>
        /// Put on a button image to grey it out while its price is unaffordable or the timer runs;
        /// assigning null restores the default look.
        /// </summary>
        [SerializeField]
        private Material m_greyScaleMaterial;

        private Text m_timerText;
        private Text m_descriptionText;
        private Image m_descriptionIcon;
        private PriceComponent m_priceComponent1;
        private PriceComponent m_priceComponent2;
        private Button m_timerButtonComponent;
        private Button m_button1Component;
        private Button m_button2Component;
        private Image m_button1ImageComponent;
        private Image m_button2ImageComponent;
        private Image m_timerImageComponent;

        /// <summary>
        /// Parallel to m_cardSlots: index i holds the card parented under slot i.
        /// </summary>
        private List<MightyCard> m_possibleGainCards = new List<MightyCard>();

        /// <summary>
        /// Pack from the last SetupFromPack call; RefreshTimer and both buy handlers read it.
        /// </summary>
        private MenuShopPack m_displayedPack;
        private bool m_isInitialized = false;

        #endregion
        #region PUBLIC METHODS

		public void ManualStart()
		{
			// The guard makes repeated calls harmless, so no extra cards are created.
			if(m_isInitialized)
				return;

            m_isInitialized = true;

			m_timerText = m_buttonTimer.gameObject.GetComponentInChildren<Text> ();
			m_descriptionText = m_descriptionCapsule.GetComponentInChildren<Text> ();
			// The description icon is searched from the description text's parent, so the first
			// Image under that parent is used.
			m_descriptionIcon = m_descriptionText.transform.parent.GetComponentInChildren<Image> ();
			m_priceComponent1 = m_buttonBuy1.GetComponent<PriceComponent>();
			m_priceComponent2 = m_buttonBuy2.GetComponent<PriceComponent>();
			m_timerButtonComponent = m_buttonTimer.GetComponentInChildren<Button> (); 
			m_button1Component = m_buttonBuy1.GetComponentInChildren<Button> (); 
			m_button2Component = m_buttonBuy2.GetComponentInChildren<Button> (); 
			m_timerImageComponent = m_timerButtonComponent.GetComponent<Image>();
			m_button1ImageComponent = m_button1Component.GetComponent<Image>();
			m_button2ImageComponent = m_button2Component.GetComponent<Image>();

            for(int i = 0; i < m_cardSlots.Length; i++)
            {
                // Created without data; the setup methods assign card data later.
                MightyCard newCard = MightyCardData.InstantiateMightyCard(null);
                newCard.transform.SetParent(m_cardSlots[i]);
                newCard.transform.localPosition = Vector3.zero;
                newCard.transform.localScale = Vector3.one;
                m_possibleGainCards.Add(newCard);
            }
		}

        public void SetupFromPack(MenuShopPack pack)
        {
            // Clears sections left over from a previously shown pack. m_displayedPack is set
            // before the branch because the gacha path calls RefreshTimer, which reads it. Any
            // type other than Common or Gacha throws.
            HideAll();

            m_displayedPack = pack;
            switch(pack.GetShopPackType())
            {
                case ShopPackType.Common:
                    SetUpBasicPack(pack as CommonShopPack);
                    break;
                case ShopPackType.Gacha:
                    SetUpGachaPack((GachaShopPack)pack);
                    break; 
                default:
                    throw new ArgumentOutOfRangeException("Invalid shop pack type " + pack.GetShopPackType());
            }
        }

        #endregion
        #region PRIVATE METHODS

        /// <summary>
        /// Resets only the optional sections and buttons; the setup methods rewrite the title,
        /// icon, description and card slot visibility themselves.
        /// </summary>
        private void HideAll()
        {
            m_timerDisplay.SetActive(false);
            m_gainSection.SetActive(false);
            m_buttonBuy1.SetActive(false);
            m_buttonBuy2.SetActive(false);
            m_buttonTimer.SetActive(false);
        }

        private void SetUpBasicPack(CommonShopPack pack)
        {
            m_title.text = pack.m_packTitle;
            m_mainIcon.sprite = pack.m_packIcon;
            m_descriptionText.text = pack.m_packMainLabel;
            MightyMenuSystem menuSystem = Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            Sprite descriptionIcon = null;

            List<ProgressionReward> rewards = pack.m_rewardList;
            // The description icon gets a currency sprite only for a single hard or soft currency
            // reward. Any other reward type, or several rewards, leaves it hidden.
            if(rewards.Count == 1)
            {
                var reward = rewards[0];

                switch(reward.m_rewardType)
                {
                    case ProgressionReward.RewardType.HardCurrency:
                        descriptionIcon = menuSystem.HardCurrencyTexture;
                        break;
                    case ProgressionReward.RewardType.SoftCurrency:
                        descriptionIcon = menuSystem.SoftCurrencyTexture;
                        break;
                }
            }

            if(descriptionIcon != null)
            {
                m_descriptionIcon.gameObject.SetActive(true);
                m_descriptionIcon.sprite = descriptionIcon;
            }
            else
            {
                m_descriptionIcon.gameObject.SetActive(false);
            }

            m_buttonBuy1.SetActive(true);

            // A null result means no listed price is affordable, so the pack's last price is shown
            // on a greyed, non-interactable button. The other branch resets material and
            // interactable because the same button is reused across packs.
            ShopPackPrice price = ShopPack.GetFirstAffordablePrice(pack.m_prices);
            if(price == null)
            {
                //Use last price -> need more wallet to buy this
                price = pack.GetLastPrice();
                m_button1ImageComponent.material = m_greyScaleMaterial;
                m_button1Component.interactable = false;
            }
            else
            {
                m_button1ImageComponent.material = null;
                m_button1Component.interactable = true;
            }

            // In-game currencies show the raw amount. For IAP, the store's formatted price for the
            // pack's sku replaces it; an sku unknown to ShopManager keeps the raw amount and logs
            // an error.
            string priceString = price.Amount.ToString();
            if(price.Currency == ShopPackCurrency.IAP)
            {
                ShopManager shopManager = Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.ShopManager;
                string sku = pack.GetSku();
                var storeIAP  = shopManager.GetStoreIAP(sku);
                if(storeIAP != null)
                {
                    var iapPriceString = storeIAP.FormatedPrice;
                    priceString = iapPriceString;
                }
                else
                {
                    Debug.LogErrorFormat("Trying to buy an unkown sku : {0}",sku);
                }
            }

            m_priceComponent1.SetPrice(price.Currency, priceString);
            m_priceComponent1.m_label.text = c_buyText;

            List<ProgressionReward> rewardList = pack.m_rewardList;
            // Cards appear only for two or more rewards, because a single reward is covered by the
            // description. Example with 3 slots and 2 rewards: slots 0 and 1 show their rewards
            // and slot 2 is hidden. Rewards beyond the slot count are not shown.
            if(rewardList.Count > 1)
            {
                m_gainSection.SetActive(true);
                m_gainTitle.text = c_commonGainTitle;

                int slotCount = m_possibleGainCards.Count;
                int rewardCount = rewardList.Count;

                for(int i = 0; i < slotCount; i++)
                {
                    MightyCard card = m_possibleGainCards[i];

                    if(i < rewardCount)
                    {
                        m_cardSlots[i].gameObject.SetActive(true);

                        var reward = rewardList[i];
                        // Only hard and soft currency rewards set card data; any other type keeps
                        // whatever the card showed before, while its slot stays visible.
                        switch(reward.m_rewardType)
                        {
                            case ProgressionReward.RewardType.HardCurrency:
                                card.SetCardData(MightyCurrencyType.Hard, (uint) reward.m_numberValue, CardType.Full);
                                break;
                            case ProgressionReward.RewardType.SoftCurrency:
                                card.SetCardData(MightyCurrencyType.Soft, (uint) reward.m_numberValue, CardType.Full);
                                break;
                        }
                    }
                    else
                    {
                        m_cardSlots[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                m_gainSection.SetActive(false);
            }
        }

        
        /// <summary>
        /// While HoursToWait is positive, only the greyed timer button is shown and RefreshTimer
        /// writes the countdown. Otherwise the possible gains and the single-opening button appear,
        /// plus the multiple-openings button when MultipleGachaData exists. Prices here are always
        /// raw amounts, without the IAP lookup used for common packs.
        /// </summary>
        private void SetUpGachaPack(GachaShopPack pack)
        {
            m_title.text = pack.m_packTitle;
            m_mainIcon.sprite = pack.m_packIcon;
            m_descriptionText.text = pack.m_packMainLabel;
            m_descriptionIcon.gameObject.SetActive(false);

            if(pack.HoursToWait > 0)
            {
                m_buttonTimer.SetActive(true);
                
                m_timerButtonComponent.interactable = false;
                m_timerImageComponent.material = m_greyScaleMaterial;
                RefreshTimer();
            }
            else
            {
                m_buttonBuy1.gameObject.SetActive(true);
                
                m_gainSection.SetActive(true);
                m_gainTitle.text = c_gatchaGainTitle;

                GachaData gachaData = pack.GachaData;

                // Each card slot shows one best gear drop, so BestGearDrops needs at least as many
                // entries as there are slots.
                for(int i = 0; i < m_possibleGainCards.Count; i++)
                {
                    MightyCard card = m_possibleGainCards[i];
                    m_cardSlots[i].gameObject.SetActive(true);
                    card.SetCardData(WelroLor.Drop.GetDrop(gachaData.BestGearDrops[i], 1));
                }

                ShopPackPrice price = ShopPack.GetFirstAffordablePrice(pack.m_prices);
                if(price == null)
                {
                    //Use last price -> need more wallet to buy this
                    price = pack.GetLastPrice();
                    m_button1ImageComponent.material = m_greyScaleMaterial;
                    m_button1Component.interactable = false;
                }
                else
                {
                    m_button1ImageComponent.material = null;
                    m_button1Component.interactable = true;
                }

                m_priceComponent1.SetPrice(price.Currency, price.Amount.ToString());
                m_priceComponent1.m_label.text = c_singleOpeningText;

                if(pack.MultipleGachaData != null)
                {
                    m_buttonBuy2.SetActive(true);

                    // Uses the separate MultiplePrices list and the same fallback to the last
                    // price, with its own button's grey state.
                    price = ShopPack.GetFirstAffordablePrice(pack.MultiplePrices);
                    if(price == null)
                    {
                        //Use last price -> need more wallet to buy this
                        price = pack.GetLastMultiplePrice();
                        m_button2ImageComponent.material = m_greyScaleMaterial;
                        m_button2Component.interactable = false;
                    }
                    else
                    {
                        m_button2ImageComponent.material = null;
                        m_button2Component.interactable = true;
                    }

                    m_priceComponent2.SetPrice(price.Currency, price.Amount.ToString());
                    // The caption is the count followed by the suffix, e.g. a MultipleIndex of 10
                    // gives "10 OPENINGS".
                    m_priceComponent2.m_label.text = pack.MultipleIndex + c_multipleOpeningsText;
                }
            }
        }

        private void RefreshTimer()
        {
            // Acts only for a gacha pack that is waiting and whose timer button is still disabled.
            // At zero it enables the button, clears the grey material and shows OPEN; the
            // interactable check then stops further updates. The text uses TimeSpan's default
            // format, e.g. 1 hour 5 minutes 3 seconds gives 01:05:03, with fractional seconds
            // appended when present.
            if(m_displayedPack.GetShopPackType() == ShopPackType.Gacha)
            {
                GachaShopPack gachaShopPack = m_displayedPack as GachaShopPack;
                if(gachaShopPack.HoursToWait > 0 && !m_timerButtonComponent.interactable)
                {
                    var timeSpan = gachaShopPack.GetTimeSpan();
                    if(timeSpan > TimeSpan.Zero)
                    {
                        m_timerText.text = timeSpan.ToString();
                    }
                    else
                    {
                        m_timerButtonComponent.interactable = true;
                        m_timerImageComponent.material = null;
                        m_timerText.text = c_openText;
                    }
                }
            }
        }

        #endregion

        #region HISTORY (NAVIGATION)

        public void AskOpenPopup()
        {
            // Only an inactive popup is opened, so a second press does not push a second history
            // entry. ClosePopup is registered with that entry.
            if (!gameObject.activeSelf)
            {
                OpenPopup();
                MightyMenuSystem menuSystem = Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance;
                menuSystem.HistoryPush (0, ClosePopup);
            }
        }

        public void AskClosePopup()
        {
            // Pops the menu history instead of calling ClosePopup, keeping it in step with the
            // entry pushed by AskOpenPopup. Does nothing when the popup is already inactive.
            if (gameObject.activeSelf)
            {
                MightyMenuSystem menuSystem = Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance;
                menuSystem.HistoryPop ();
            }
        }

        private void OpenPopup()
        {
            gameObject.SetActive (true);
        }

        public void ClosePopup()
        {
            gameObject.SetActive (false);
        }

        #endregion

        #region BUTTONS

        public void SingleBuyPressed()
        {
            m_menuShopReference.OnBuyPack(m_displayedPack);
        }

        public void MultipleBuyPressed()
        {
            // The pack is cast with as, so a common pack would reach OnBuyMultiplePack as null.
            // Only gacha packs with MultipleGachaData show the second button.
            m_menuShopReference.OnBuyMultiplePack(m_displayedPack as GachaShopPack);
        }
        #endregion

        #region IAP STUFF

        /// <summary>
        /// Closes the popup through the history once an IAP transaction has finished.
        /// </summary>
        public void NoitfyIapTransactionEnded()
        {
            //also hide this one
            AskClosePopup();
        }

        #endregion

        public void Update()
        {
            // Polls the countdown every frame. RefreshTimer reads m_displayedPack, so
            // SetupFromPack must have run before the popup becomes active.
            RefreshTimer();
        }
    }
}
