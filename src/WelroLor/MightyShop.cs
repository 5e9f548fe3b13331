/*
 * Builds and runs the shop screen. Each time it is shown, it rebuilds the list from the serialized
 * sections, giving each section a title and rows of up to three pack widgets. Every widget opens
 * the purchase info popup when clicked. Buying with in-game currency spends it, grants the pack,
 * refreshes currencies and the list, and pops the menu history. IAP prices go to the shop manager
 * and finish later through the IAP listener callbacks. Gacha packs with a wait show a countdown
 * that Update ticks every frame until the pack is ready.
 */
using Rendavio;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class MenuShop : MonoBehaviour, IAPManager.IAPListener
    {
        /// <summary>
        /// Subtitle format for a single-reward pack, so an amount of 50 shows "x50".
        /// </summary>
        const string c_subtitlePattern = "x{0}";
        const string c_packReadyLabel = "READY";

        [Header("Prefabs")]
        [SerializeField]
        private GameObject m_SectionTitlePrefab;
        [SerializeField]
        private GameObject m_sectionSmallPackRow;
        [SerializeField]
        private GameObject m_SmallPackPrefab;
        [SerializeField]
        private Transform m_ContentTransform;

        [SerializeField]
        private PurchaseInfoPopup m_purchaseInfoPopup;
        [SerializeField]
        private ShopErrorPopup m_errorPopup;

        ShopManager m_shopManager;
        /// <summary>
        /// Pack widgets per row, and InstanciateSection starts a new row once this many packs have
        /// been counted.
        /// </summary>
        private int m_packPerRow = 3;

        [Header("Content")]
        [SerializeField]
        private List<MenuShopSection> m_sectionList = new List<MenuShopSection>();

        /// <summary>
        /// Gacha widgets whose countdown is still running, filled by SetupGatchaPack and drained by
        /// UpdateTimedPack.
        /// </summary>
        private List<GUISmallPack> m_timedPackList = new List<GUISmallPack>();

        void Awake()
        {
            MightyMenuSystem.Instance.RegisterMenuShop(this);

            m_purchaseInfoPopup.ClosePopup();
            // Falls back to a standalone ShopManager when the global data object does not exist.
            if (MightyGlobalData.IsCreated())
            {
                m_shopManager = MightyGlobalData.Instance.ShopManager;
            }
            else
            {
                m_shopManager = new ShopManager();
            }

            // The shop starts hidden until ShowShop activates it.
            gameObject.SetActive(false);
            m_errorPopup.Initialize();
            m_errorPopup.ClosePopup();
        }

        void OnEnable()
        {
            m_shopManager.RegisterToEvents(this);
        }
        void OnDisable()
        {
            m_shopManager.UnregisterToEvents(this);
        }

        private void Update()
        {
            UpdateTimedPack();
        }

        private void PopulateShopList()
        {
            int shopSectionNum = m_sectionList.Count;
            for (int i = 0; i < shopSectionNum; i++)
            {
                MenuShopSection pack = m_sectionList[i];
                // Sections with no available pack are skipped, so no empty title or row is
                // created.
                if (pack.GetActivePackNumber() > 0)
                {
                    InstanciateSection(pack);
                }
            }
        }

        private void ClearShopList()
        {
            // Cleared first so UpdateTimedPack never touches widgets that are being destroyed.
            m_timedPackList.Clear();

            int currentChild = m_ContentTransform.childCount;
            for (int i = 0; i < currentChild; i++)
            {
                GameObject child = m_ContentTransform.GetChild(i).gameObject;
                // Unity defers Destroy to the end of the frame. childCount and the indices
                // therefore stay valid through this loop, and the old children linger until then
                // alongside those PopulateShopList adds.
                GameObject.Destroy(child);
            }
        }

        private void RefreshList()
        {
            ClearShopList();
            PopulateShopList();
        }

        private void InstanciateSection(MenuShopSection descriptor)
        {
            //Add section Title
            if (descriptor.SectionLabel != null && descriptor.SectionLabel != string.Empty)
            {
                // Reached only for a non-empty label, so a null or empty label adds no title row.
                GameObject sectionTitle = GameObject.Instantiate(m_SectionTitlePrefab) as GameObject;
                sectionTitle.transform.SetParent(m_ContentTransform, false);
                Text text = sectionTitle.GetComponentInChildren<Text>();
                text.text = descriptor.SectionLabel;
            }

            //Add row to host packs
            GameObject currentRow = GameObject.Instantiate(m_sectionSmallPackRow) as GameObject;
            currentRow.transform.SetParent(m_ContentTransform, false);
            int packNum = descriptor.PackList.Count;
            int currentPackIndex = 0;
            // Rows hold three slots, so seven packs fill rows of 3, 3 and 1. The counter advances
            // for every listed pack, including unavailable ones that InstanciateGUIPack skips, so
            // a row can show fewer widgets.
            for (int i = 0; i < packNum; i++)
            {
                if (currentPackIndex >= m_packPerRow)
                {
                    currentRow = GameObject.Instantiate(m_sectionSmallPackRow) as GameObject;
                    currentRow.transform.SetParent(m_ContentTransform, false);
                    currentPackIndex = 0;
                }
                InstanciateGUIPack(currentRow.transform, m_SmallPackPrefab, descriptor.PackList[i]);
                ++currentPackIndex;
            }
        }

        private void InstanciateGUIPack(Transform packParent, GameObject guiPackPREFAB, MenuShopPack pack)
        {
            // Unavailable packs get no widget and no listener.
            if (pack.IsPackAvailable())
            {
                // The click listener added below captures this pack and widget per call, so each
                // widget opens info for its own pack.
                GameObject guiPackGO = GameObject.Instantiate(guiPackPREFAB) as GameObject;
                guiPackGO.transform.SetParent(packParent, false);
                GUISmallPack guiPack = guiPackGO.GetComponent<GUISmallPack>();

                //Set common data
                guiPack.m_labelText.text = pack.m_packTitle;
                // UpdateTimedPack later reads this reference back as a GachaShopPack.
                guiPack.m_pack = pack;
                // A pack without an icon hides the icon image rather than keeping the prefab's
                // sprite.
                if (pack.m_packIcon != null)
                {
                    guiPack.IconImage.sprite = pack.m_packIcon;
                }
                else
                {
                    guiPack.IconImage.gameObject.SetActive(false);
                }

                //Set data according to type
                switch (pack.GetShopPackType())
                {
                    case ShopPackType.Common:
                        SetupCommonPack(guiPack, pack as CommonShopPack);
                        break;
                    case ShopPackType.Gacha:
                        SetupGatchaPack(guiPack, pack as GachaShopPack);
                        break;
                    default:
                        break;
                }

                //add button callback
                guiPack.m_button.onClick.AddListener(
                    delegate { OnPackPressed(pack, guiPackGO); }
                    );
            }
        }

        private void SetupCommonPack(GUISmallPack guiPack, CommonShopPack pack)
        {
            MightyMenuSystem menuSystem = MightyMenuSystem.Instance;

            //show what you'll get if there's only one reward, otherwise don't display anything on this layer
            if (pack.m_rewardList.Count == 1)
            {
                ProgressionReward reward = pack.m_rewardList[0];
                guiPack.m_subtitleText.gameObject.SetActive(true);
                guiPack.m_subtitleText.text = string.Format(c_subtitlePattern, reward.m_numberValue);
                Sprite subtitleIcon = null;

                // Only soft and hard currency rewards get an icon, and other reward types set the
                // sprite to null.
                switch (reward.m_rewardType)
                {
                    case ProgressionReward.RewardType.SoftCurrency:
                        subtitleIcon = menuSystem.SoftCurrencyTexture;
                        break;
                    case ProgressionReward.RewardType.HardCurrency:
                        subtitleIcon = menuSystem.HardCurrencyTexture;
                        break;
                    default:
                        break;
                }
                guiPack.m_subtitleIcon.sprite = subtitleIcon;
            }
            else
            {
                // Packs with zero or several rewards hide both the subtitle and its icon.
                guiPack.m_subtitleIcon.gameObject.SetActive(false);
                guiPack.m_subtitleText.gameObject.SetActive(false);
            }

            ShopPackPrice price = pack.GetFirstPrice();
            guiPack.SetPrice(price, pack.GetSku());
        }

        private void SetupGatchaPack(GUISmallPack guiPack, GachaShopPack pack)
        {
            guiPack.m_subtitleIcon.gameObject.SetActive(false);
            guiPack.m_subtitleText.gameObject.SetActive(false);

            // Gacha packs with a wait show a countdown or READY in place of a price.
            if (pack.HoursToWait > 0)
            {
                TimeSpan timer = pack.GetTimeSpan();
                if (timer > TimeSpan.Zero)
                {
                    guiPack.m_mainPrice.text = timer.ToString();
                    guiPack.m_mainPriceIcon.gameObject.SetActive(false);
                    // Tracked so Update can keep the countdown text current.
                    m_timedPackList.Add(guiPack);
                }
                else
                {
                    guiPack.m_mainPrice.text = c_packReadyLabel;
                }
            }
            else
            {
                // Without a wait, the first price the player can afford is shown, or the last
                // price when none is affordable.
                ShopPackPrice price = ShopPack.GetFirstAffordablePrice(pack.m_prices);
                if (price == null)
                {
                    price = pack.GetLastPrice();
                }

                string sku = pack.GetSku();
                guiPack.SetPrice(price, sku);
            }
        }

        private void UpdateTimedPack()
        {
            int packCount = m_timedPackList.Count;
            // Walks backwards so RemoveAt on a finished timer does not skip the next entry.
            for (int i = packCount - 1; i > -1; --i)
            {
                GUISmallPack guiPack = m_timedPackList[i];
                GachaShopPack pack = guiPack.m_pack as GachaShopPack;
                TimeSpan timer = pack.GetTimeSpan();
                if (timer > TimeSpan.Zero)
                {
                    guiPack.m_mainPrice.text = timer.ToString();
                }
                else
                {
                    // Once the wait is over, the widget shows READY and is no longer updated.
                    guiPack.m_mainPrice.text = c_packReadyLabel;
                    m_timedPackList.RemoveAt(i);
                }
            } //for (int i = packCount - 1; i > -1; --i)
        }

        void OnPackPressed(MenuShopPack pack, GameObject GUIObject)
        {
            DisplayPackInfo(pack);
        }

        private void DisplayPackInfo(MenuShopPack pack)
        {
            m_purchaseInfoPopup.SetupFromPack(pack);
            m_purchaseInfoPopup.AskOpenPopup();
        }

        //
        // Actual Buy mechanics
        //
        private bool TryBuyPack(ShopPack pack, ShopPackPrice[] prices)
        {
            // Only the first affordable price is considered. With none, nothing is bought and
            // false is returned.
            ShopPackPrice price = ShopPack.GetFirstAffordablePrice(prices);
            if (price != null)
            {
                if (price.Currency == ShopPackCurrency.IAP)
                {
                    // An IAP purchase only starts here. Returning false stops the caller from
                    // granting the pack now, and OnIAPSuccess grants it when the store reports
                    // back.
                    m_shopManager.BuyThroughIAP(pack);
                    return false;
                }
                MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
                MightyResourcesPack playerResources = playerProfile.Resources;
                // Currency is spent before the pack is granted, with the amount cast to uint, and
                // the profile is flagged dirty.
                playerResources.SpendCurrency(ShopPack.ConvertCurrencyType(price.Currency), (uint)price.Amount);
                playerProfile.IsDirty = true;
                return true;
            }
            return false;
        }

        public void OnBuyPack(MenuShopPack pack)
        {
            if (TryBuyPack(pack, pack.m_prices))
            {
                OnPackBought(pack);
                // The history entry is popped after a currency purchase; the IAP success path does
                // not pop it.
                MightyMenuSystem.Instance.HistoryPop();
            }
        }

        public void OnBuyMultiplePack(GachaShopPack pack)
        {
            // Same flow as OnBuyPack, but with the gacha's multiple-pull prices and grant.
            if (TryBuyPack(pack, pack.MultiplePrices))
            {
                OnMultiplePackBought(pack);
                MightyMenuSystem.Instance.HistoryPop();
            }
        }

        private void AfterPackBought()
        {
            MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
            // Currency totals change after any purchase, and the list is rebuilt so availability,
            // prices and timers reflect the new state.
            menuSystem.UpdateCurrencyUI();

            RefreshList();
        }

        public void OnPackBought(ShopPack pack)
        {
            pack.GivePack();
            AfterPackBought();
        }
        public void OnMultiplePackBought(GachaShopPack pack)
        {
            pack.GiveMultiplePack();
            AfterPackBought();
        }

        public void ShowShop()
        {
            // Guarded so a repeated call does not rebuild the list or report another visit while
            // the shop is already open.
            if (gameObject.activeSelf == false)
            {
                gameObject.SetActive(true);
                RefreshList();
                m_purchaseInfoPopup.AskClosePopup();
                MightyGlobalData.Instance.ShopManager.NotifyShopVisited();
            }
        }
        public void HideShop()
        {
            if (gameObject.activeSelf == true)
            {
                gameObject.SetActive(false);
                m_purchaseInfoPopup.ClosePopup();
            }
        }

        private ShopPack GetShopPackFromSku(string sku)
        {
            // Linear search by sku over every pack of every section. The first match wins, and no
            // match logs an error and returns null.
            int shopSectionNum = m_sectionList.Count;
            for (int i = 0; i < shopSectionNum; i++)
            {
                MenuShopSection pack = m_sectionList[i];
                int packCount = pack.PackList.Count;
                for (int j = 0; j < packCount; j++)
                {
                    if (pack.PackList[j].GetSku() == sku)
                        return pack.PackList[j];
                }
            }
            global::Debug.LogError("No sku found");
            return null;
        }

        public void OnIAPSuccess(IIapPack pack)
        {
            // The IAP pack is cast straight to ShopPack and granted through the same path as
            // currency purchases, then the popup is told the transaction ended.
            ShopPack shopPack = (ShopPack)pack;
            OnPackBought(shopPack);

            m_purchaseInfoPopup.NoitfyIapTransactionEnded();
        }
        public void OnIAPFail(IIapPack pack)
        {
            // A failure grants nothing, and the error popup receives the info popup's
            // transaction-ended method.
            m_errorPopup.AskOpenPopup(m_purchaseInfoPopup.NoitfyIapTransactionEnded);
        }
    }


    [Serializable]
    public class MenuShopSection
    {
        [SerializeField]
        public string SectionLabel = "Default";

        [SerializeField]
        public List<MenuShopPack> PackList = new List<MenuShopPack>();

        /// <summary>
        /// Counts the packs that report IsPackAvailable, and PopulateShopList skips a section whose
        /// count is zero.
        /// </summary>
        public int GetActivePackNumber()
        {
            int activePackNum = 0;
            int packNum = PackList.Count;
            for (int i = 0; i < packNum; i++)
            {
                if (PackList[i].IsPackAvailable())
                {
                    ++activePackNum;
                }
            }

            return activePackNum;
        }
    }
}
