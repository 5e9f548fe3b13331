/*
 * Shows a singleton popup for one piece of gear: a card, its element, its non-zero stats compared
 * with the equipped gear, and buttons to upgrade or rank up, equip and sell. ShowGearPopup fills
 * every view from the gear through RefreshPopup, then turns each feature on or greys it out from
 * the caller's flags. It also pushes a history entry whose callback hides the popup. Each action
 * changes the player profile, redraws the popup and notifies FeatureUsedWatchers. Closing saves
 * the profile, notifies PopupClosedWatchers and clears both watcher lists, so callers must
 * register again each time the popup opens.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// Represents the UI for the UI that displays the gear details (or, 'gear popup').
    /// </summary>
    public class GearDetailsPopup : SingletonMonoBehaviour<GearDetailsPopup>
    {
        //-------------------------------------------------------------------------
        // CONSTS
        private const string c_metascoreTextFormat = "{0}";

        //-------------------------------------------------------------------------
        // DELEGATES
        public delegate void OnPopupClosedDelegate();
        /// <summary>
        /// Receives the single feature that was just used: Equip, Upgrade or Sell, never All.
        /// </summary>
        public delegate void OnFeatureUsed(AvailableFeatures feature);

        //-------------------------------------------------------------------------
        // PUBLIC
        // List of Delegates
        public List<OnPopupClosedDelegate> PopupClosedWatchers = new List<OnPopupClosedDelegate>();
        /// <summary>
        /// Notified after an equip, upgrade, rank-up or confirmed sale; the list is emptied
        /// whenever the popup hides.
        /// </summary>
        public List<OnFeatureUsed> FeatureUsedWatchers = new List<OnFeatureUsed>();

        //-------------------------------------------------------------------------
        // USE TYPES
        public enum AvailableFeatures
        {
            /// <summary>
            /// The values are bit flags so a caller can combine them. All is -1, which has every
            /// bit set, so each (flags &amp; X) &gt; 0 test in ShowGearPopup passes for it.
            /// </summary>
            Equip = 1 << 0,
            Upgrade = 1 << 1,
            Sell = 1 << 2,
            All = -1,
        }

        //-------------------------------------------------------------------------
        // GEAR STATISTIC
        // Inner helper class
        private class GearStatistic
        {
            //-------------------------------------------------------------------------
            // PUBLIC
            public GameObject GearStatisticGo;
            /// <summary>
            /// The row's UI component, fetched once when the row is created so reuse needs no extra
            /// lookup.
            /// </summary>
            public GearStatisticUI GearStatisticUI;

            //-------------------------------------------------------------------------
            // RUN TIME
            public void Update(string name, Sprite thumbNail, string text)
            {
                // Only the thumbnail and the formatted text reach the UI.
                GearStatisticUI.Refresh(thumbNail, text);
            }
        };

        //-------------------------------------------------------------------------
        // PUBLIC
        public GameObject[] ChildrenToHide;
        /// <summary>
        /// Both Background and QuitButton are wired in Start to pop the menu history, which leads
        /// to the same close path.
        /// </summary>
        public UnityEngine.UI.Button Background;
        public UnityEngine.UI.Button QuitButton;

        public GameObject MightyCardPrefab;
        public GameObject GearStatisticPrefab;
        public Transform CardContainer;
        public Text PopupTitleText;
        public Text MetascoreText;
        public Transform StatsLayout;
        public Button SellButton;

        /// <summary>
        /// Used by MakeStatText: stat differences above zero get this colour and those below zero
        /// get m_badStatColor, as hex rich-text tags.
        /// </summary>
        public Color m_goodStatColor = new Color(0, 1, 0);
        public Color m_badStatColor = new Color(1, 0, 0);

        //-------------------------------------------------------------------------
        // SERIALIZED
        [SerializeField] private Material m_greyElementMaterial;

        /// <summary>
        /// Shows the gear's type name, looked up from its equipment type in UpdatePopupName.
        /// </summary>
        [SerializeField] private Text m_gearTypeText;

        /// <summary>
        /// The upgrade button prefab is created under this anchor on the first refresh and
        /// stretched to fill it.
        /// </summary>
        [SerializeField] private RectTransform UpgradeButtonAnchor;
        /// <summary>
        /// Rebuilt on every refresh, holding either the next-level preview or one button per
        /// rank-up material.
        /// </summary>
        [SerializeField] private Transform UpgradeInfoLayout;
        [SerializeField] private GameObject UpgradeButtonPrefab;
        [SerializeField] private GameObject m_gearUpgradeResultPrefab;
        [SerializeField] private GameObject m_rankUpMaterialButtonPrefab;
        /// <summary>
        /// Shown in place of the upgrade button once the gear can neither upgrade nor rank up.
        /// </summary>
        [SerializeField] private Text m_gearLevelMaxLabel;

        //-------------------------------------------------------------------------
        // RUN TIME
        [NonSerialized] private GearUpgradeButton UpgradeButtonComponent;

        /// <summary>
        /// Cached delegate shared by UpgradeGear and RankUpGear, so both paths run the same redraw
        /// and notification.
        /// </summary>
        private OnFeatureUsed m_onGearUpgradePerformed;

        // Gear Element
        [SerializeField] private GameObject m_gearElementRootUI;
        [SerializeField] private Image m_gearElementIcon;

        public Button EquipButton;

        //-------------------------------------------------------------------------
        // PRIVATE

        // Model
        private Gear m_gear;

        //View model
        private MightyCard m_mightyCard;
        /// <summary>
        /// Both values are written by GearGenerator.GetItemInfo in UpdateStats.
        /// </summary>
        private float m_metascore;
        private StatsComponent m_stats;

        /// <summary>
        /// Pool of inactive stat rows; UseGearStatistics pops from it and ClearStatistics pushes
        /// rows back.
        /// </summary>
        private Stack<GearStatistic> m_UnusedGearStatistics = new Stack<GearStatistic>();

        // Used gear statistics
        private List<GearStatistic> m_UsedGearStatistics = new List<GearStatistic>();

        // DELEGATES
        private UnityEngine.Events.UnityAction m_equipDelegate;
        /// <summary>
        /// Created once in the constructor, so the same delegate instances are removed and added
        /// again on each refresh.
        /// </summary>
        private UnityEngine.Events.UnityAction m_sellDelegate;

        // Stuff visual for icon localization
        private StuffVisual m_stuffVisual;

        /// <summary>
        /// Static buffer that GearSystemData.GetRankUpCost fills by ref on each rank-up refresh, so
        /// a new pack is not allocated every time.
        /// </summary>
        private static MightyResourcesPack s_rankUpCost = new MightyResourcesPack();

        /// <summary>
        /// Set by UpdateUpgradeButton and read by ShowGearPopup after the refresh, to decide
        /// whether the Upgrade feature may be enabled.
        /// </summary>
        private bool m_upgradeMaxReached;

        //-------------------------------------------------------------------------
        // STATIC
        private static HistoryCallback m_historyCallback = null;

        /// <summary>
        /// The refresh must run first, because it computes m_upgradeMaxReached, which the Upgrade
        /// line below reads. Each feature is set on its own because SetFeatureActive rejects All.
        /// Sell also needs the profile's recycling rule for this gear. For example, passing Equip
        /// alone greys out both Sell and Upgrade.
        /// </summary>
        public static void ShowGearPopup(Gear gear, int historyLevel, AvailableFeatures availableFeatures = AvailableFeatures.All)
        {
            SingletonMonoBehaviour<GearDetailsPopup>.Instance._ShowGearPopup(gear);
            bool hasRecyclingRule = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.CanRecycleGear(gear);
            SingletonMonoBehaviour<GearDetailsPopup>.Instance.SetFeatureActive(AvailableFeatures.Sell, hasRecyclingRule && (availableFeatures & AvailableFeatures.Sell) > 0);
            SingletonMonoBehaviour<GearDetailsPopup>.Instance.SetFeatureActive(AvailableFeatures.Upgrade, !SingletonMonoBehaviour<GearDetailsPopup>.Instance.m_upgradeMaxReached && (availableFeatures & AvailableFeatures.Upgrade) > 0);
            SingletonMonoBehaviour<GearDetailsPopup>.Instance.SetFeatureActive(AvailableFeatures.Equip, (availableFeatures & AvailableFeatures.Equip) > 0);

            // The history callback is the one assigned in Start, which hides the popup when this
            // entry is popped.
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.HistoryPush(historyLevel, m_historyCallback);
        }

        //-------------------------------------------------------------------------
        // CALL BACKS
        // Constructor
        public GearDetailsPopup() : base()
        {
            // Binding the handlers here means each one has a single delegate instance for the
            // popup's lifetime.
            m_equipDelegate = EquipGear;
            m_sellDelegate = SellGear;
            m_onGearUpgradePerformed = new OnFeatureUsed(OnGearUpgradePerformed);
        }

        //-------------------------------------------------------------------------
        // Start
        private void Start()
        {
            // The card and the stat pool depend on layout objects that are assigned in the
            // inspector, so they are built in Start rather than per popup.
            InstantiateMightyCard();
            InstantiateGearStatistics();

            // Existing listeners are removed first so that the history pop is registered only
            // once.
            Background.onClick.RemoveAllListeners();
            Background.onClick.AddListener(SingletonMonoBehaviour<MightyMenuSystem>.Instance.HistoryPop);

            QuitButton.onClick.RemoveAllListeners();
            QuitButton.onClick.AddListener(SingletonMonoBehaviour<MightyMenuSystem>.Instance.HistoryPop);

            // Hides the popup at startup. This runs the full close path, including the profile
            // save and the clearing of the watcher lists.
            _HideGearPopup();

            m_historyCallback = new HistoryCallback(OnUserWantsToQuit);
        }

        //-------------------------------------------------------------------------
        private void OnUserWantsToQuit()
        {
            // Runs when the popup's history entry is popped, whether from Back, Background or
            // QuitButton.
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.MainMenuAudio.PlayBackButtonReleased();
            _HideGearPopup();
        }

        //-------------------------------------------------------------------------
        // InstantiateMightyCard
        private void InstantiateMightyCard()
        {
            // The card must be built only once; a second call throws instead of creating a
            // duplicate.
            if (null != m_mightyCard)
            {
                throw new Exception("MightyCard already set! wtf");
            }

            GameObject card = Instantiate(MightyCardPrefab);
            card.transform.SetParent(CardContainer, false);

            RectTransform cardPanelRectTransform = CardContainer.GetComponent<RectTransform>();
            RectTransform cardRectTransform = card.GetComponent<RectTransform>();

            // Scales the card evenly so its height fills the container; for example, a 600-unit
            // container and a 300-unit card give a scale of 2.
            Vector3 scale = Vector3.one * (cardPanelRectTransform.rect.size.y / cardRectTransform.rect.size.y);
            cardRectTransform.localScale = scale;

            m_mightyCard = card.GetComponent<MightyCard>();

            // The card stays hidden until UpdateMightyCard gives it data.
            card.SetActive(false);
            return;
        }

        //-------------------------------------------------------------------------
        // InstantiateGearStatistics
        private void InstantiateGearStatistics()
        {
            // Four rows are built ahead of time; UseGearStatistics adds more if a gear shows more
            // stats than that.
            const ushort gearStatisticPoolSize = 4; // 4 preinstantiated! 

            for (ushort i = 0; i < gearStatisticPoolSize; ++i)
            {
                _CreateNewGearStatistic();
            }
        }

        private void _CreateNewGearStatistic()
        {
            GearStatistic gearStatistic = new GearStatistic();

            gearStatistic.GearStatisticGo = Instantiate(GearStatisticPrefab);
            gearStatistic.GearStatisticUI = gearStatistic.GearStatisticGo.GetComponent<GearStatisticUI>();

            // Passing false keeps local values, so the zero offsets set below stretch the row to
            // fill its parent.
            gearStatistic.GearStatisticGo.transform.SetParent(StatsLayout, false);

            RectTransform transform = gearStatistic.GearStatisticGo.GetComponent<RectTransform>();
            transform.anchorMin = Vector2.zero;
            transform.anchorMax = Vector2.one;
            transform.offsetMin = Vector2.zero;
            transform.offsetMax = Vector2.zero;

            gearStatistic.GearStatisticGo.SetActive(false);

            // New rows start inactive in the unused pool.
            m_UnusedGearStatistics.Push(gearStatistic);
        }

        //-------------------------------------------------------------------------
        // _HideGearPopup
        private void _HideGearPopup()
        {
            foreach (GameObject go in ChildrenToHide)
            {
                go.SetActive(false);
            }

            ClearStatistics();

            // Every close saves the profile, so any upgrade, equip or sale done while the popup
            // was open is written out.
            SingletonMonoBehaviour<SaveManager>.Instance.Save(SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile);

            foreach (OnPopupClosedDelegate onGearUpgradeReceived in PopupClosedWatchers)
            {
                onGearUpgradeReceived();
            }

            // Watchers are cleared only after PopupClosedWatchers have been called, so each
            // registration lasts one opening.
            FeatureUsedWatchers.Clear();
            PopupClosedWatchers.Clear();
        }

        private void ClearStatistics()
        {
            // Moves every used row back to the pool and deactivates it, taking rows from the front
            // until the list is empty.
            while (m_UsedGearStatistics.Count > 0)
            {
                m_UnusedGearStatistics.Push(m_UsedGearStatistics[0]);
                m_UsedGearStatistics[0].GearStatisticGo.SetActive(false);
                m_UsedGearStatistics.RemoveAt(0);
            }
        }

        //-------------------------------------------------------------------------
        // ShowGearPopup
        private void _ShowGearPopup(Gear gear)
        {
            foreach (GameObject go in ChildrenToHide)
            {
                go.SetActive(true);
            }

            m_gear = gear;

            // Every view is rebuilt from m_gear, so this is also the path used after each change.
            RefreshPopup();
        }

        //-------------------------------------------------------------------------
        private void RefreshPopup()
        {
            UpdateUpgradeButton();


            UpdateGearElement();

            // UpdateMightyCard must run before UpdatePopupName, because it loads m_stuffVisual,
            // which the title reads.
            UpdateMightyCard();

            UpdatePopupName();

            UpdateStats();
        }

        //-------------------------------------------------------------------------
        private void UpdateGearElement()
        {
            // Display gear's elemental power.
            GearElement element = m_gear.Element;

            // Neutral gear shows no element icon; any other element shows the sprite for that
            // element.
            if (GearElement.Neutral != element)
            {
                m_gearElementRootUI.SetActive(true);
                m_gearElementIcon.sprite = MightyCardData.GetGearElementSprite(element);
            }
            else
            {
                // Hide UI for Neutral.
                m_gearElementRootUI.SetActive(false);
            }
        }

        //-------------------------------------------------------------------------
        // UpdateUpgradeButton
        private void UpdateUpgradeButton()
        {
            // The upgrade button is created once on the first refresh and reused after that.
            if (null == UpgradeButtonComponent)
            {
                GameObject upgradeButtonGo = Instantiate(UpgradeButtonPrefab);
                upgradeButtonGo.transform.SetParent(UpgradeButtonAnchor.transform, false);


                RectTransform upgradeButtonRectTransform = upgradeButtonGo.GetComponent<RectTransform>();
                upgradeButtonRectTransform.anchorMin = Vector2.zero;
                upgradeButtonRectTransform.anchorMax = Vector2.one;
                upgradeButtonRectTransform.offsetMin = Vector2.zero;
                upgradeButtonRectTransform.offsetMax = Vector2.zero;

                UpgradeButtonComponent = upgradeButtonGo.GetComponent<GearUpgradeButton>();
            }


            // Clears the previous upgrade preview or material buttons before they are rebuilt for
            // the current gear state.
            TransformHelper.DestroyChildren(UpgradeInfoLayout);

            bool canUpgrade = m_gear.CanUpgrade();
            // Rank-up is checked only when a normal upgrade is not possible. If neither is
            // possible, the gear has reached its maximum.
            bool canRankUp = !canUpgrade && m_gear.CanRankUp();
            m_upgradeMaxReached = !canUpgrade && !canRankUp;

            if (!m_upgradeMaxReached)
            {
                UnityEngine.Events.UnityAction callback = null;

                // The profile's error code is passed to the button in both branches, so the button
                // can show why an upgrade is blocked.
                MightyPlayerProfile.CanUpgradeGearError errorCode = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.CanUpgradeGear(m_gear);

                if (canUpgrade)
                {
                    if (errorCode == MightyPlayerProfile.CanUpgradeGearError.None)
                    {
                        callback = UpgradeGear;
                    }
                    else
                    {
                        // Gear Upgrade UI button will handle call backs available...
                    }

                    // Previews the level after one upgrade, so a gear at level 4 shows level 5
                    // with a bonus of 1.
                    AddGearUpgradeResultUI(UpgradeInfoLayout, m_gearUpgradeResultPrefab, m_gear.UpgradeLevel, 1);
                }
                else if (canRankUp)
                {
                    GearSystemData.GetRankUpCost(m_gear, ref s_rankUpCost);

                    // The rank-up action is bound only when the player holds the full cost;
                    // otherwise the button gets a null callback.
                    if (SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources.Contains(s_rankUpCost))
                    {
                        callback = RankUpGear;
                    }
                    else
                    {
                        // Gear Upgrade UI button will handle call backs available...
                    }

                    // Walks every material type and element pair and adds a button only where the
                    // cost is above zero. Each button shows the required amount next to the amount
                    // the player holds.
                    for (int iMaterialType = 0; iMaterialType < (int)MaterialType.Count; ++iMaterialType)
                    {
                        for (int iMaterialElement = 0; iMaterialElement < (int)MaterialElement.Count; ++iMaterialElement)
                        {
                            uint requiredResource = s_rankUpCost.Materials[iMaterialType, iMaterialElement];
                            uint playerResource = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources.Materials[iMaterialType, iMaterialElement];
                            if (requiredResource > 0)
                            {
                                AddRankUpMaterialButton(UpgradeInfoLayout, m_rankUpMaterialButtonPrefab, (MaterialType)iMaterialType, (MaterialElement)iMaterialElement, requiredResource, playerResource);
                            }
                        }
                    }
                }

                // A null callback leaves the button with no action from this popup; the button
                // handles that state itself.
                UpgradeButtonComponent.Initialize(m_gear, errorCode, callback);
            }
            
            m_gearLevelMaxLabel.gameObject.SetActive(m_upgradeMaxReached);
            UpgradeButtonComponent.gameObject.SetActive(!m_upgradeMaxReached);

            // This turns Upgrade on as a default. ShowGearPopup then sets it again from the
            // caller's flags.
            if (!m_upgradeMaxReached)
            {
                SetFeatureActive(AvailableFeatures.Upgrade, true);
            }
        }

        private void SetFeatureActive(AvailableFeatures feature, bool active)
        {
            switch (feature)
            {
                case AvailableFeatures.Upgrade:
                    // This combines with the button's own Enabled state, so it can never activate
                    // a button the button itself has disabled.
                    UpgradeButtonComponent.SetButtonActive(UpgradeButtonComponent.Enabled && active);
                    break;
                case AvailableFeatures.Sell:
                    SellButton.enabled = active;
                    // A null material restores the default image look; otherwise the button is
                    // greyed with m_greyElementMaterial as well as disabled.
                    SellButton.image.material = active ? null : m_greyElementMaterial;
                    break;
                case AvailableFeatures.Equip:
                    EquipButton.enabled = active;
                    EquipButton.image.material = active ? null : m_greyElementMaterial;
                    break;
                // All has to be split into single features by the caller; only the three single
                // flags are handled here.
                case AvailableFeatures.All: throw new ArgumentOutOfRangeException("invalid argument");
                default:
                    throw new NotImplementedException("feature : " + feature);
            }
        }

        //-------------------------------------------------------------------------
        // UpgradeGear
        private void UpgradeGear()
        {
            // The upgrade rule is checked again at click time, because the profile may have
            // changed since the button was bound. The call throws rather than upgrading when the
            // check fails.
            MightyPlayerProfile.CanUpgradeGearError canUpgradeError = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.CanUpgradeGear(m_gear);

            bool canUpgradeGear = (canUpgradeError == MightyPlayerProfile.CanUpgradeGearError.None);
            if (canUpgradeGear)
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.MainMenuAudio.PlayButtonReleased(false);

                SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.UpgradeGear(m_gear);
                m_onGearUpgradePerformed(AvailableFeatures.Upgrade);
            }
            else
            {
                throw new Exception("Gear upgrade error : " + canUpgradeError);
            }
        }

        //-------------------------------------------------------------------------
        // RankUpGear
        private void RankUpGear()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.MainMenuAudio.PlayButtonReleased(false);

            // This path does not repeat the resource check; the callback is bound only when
            // UpdateUpgradeButton found the cost covered.
            SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.RankUpGear(m_gear);
            m_onGearUpgradePerformed(AvailableFeatures.Upgrade);
        }

        //-------------------------------------------------------------------------
        // AddGearUpgradeResultUI
        private static void AddGearUpgradeResultUI(Transform upgradeInfoLayout, GameObject gearUpgradeResultPrefab, ushort currentGearLevel, int upgradeBonus)
        {
            GameObject gearUpgradeResult = UnityEngine.Object.Instantiate(gearUpgradeResultPrefab, upgradeInfoLayout, false);

            GearUpgradeResultUI gearUpgradeResultUi = gearUpgradeResult.GetComponent<GearUpgradeResultUI>();
            // ushort + 1 gives an int, so the result is cast back to the ushort that SetLevel
            // takes.
            gearUpgradeResultUi.SetLevel((ushort)(currentGearLevel + 1), upgradeBonus);
        }

        //-------------------------------------------------------------------------
        // AddRankUpMaterialButton
        private static void AddRankUpMaterialButton(Transform upgradeInfoLayout, GameObject rankUpMaterialButtonPrefab, MaterialType iMaterialType, MaterialElement iMaterialElement, uint requiredResource, uint playerResource)
        {
            GameObject rankUpMaterialButton = UnityEngine.Object.Instantiate(rankUpMaterialButtonPrefab, upgradeInfoLayout, false);

            RankUpMaterialButton rankUpMaterialButtonUi = rankUpMaterialButton.GetComponent<RankUpMaterialButton>();
            rankUpMaterialButtonUi.Initialize(requiredResource, playerResource, iMaterialType, iMaterialElement);
        }

        //-------------------------------------------------------------------------
        // OnGearUpgradePerformed
        private void OnGearUpgradePerformed(AvailableFeatures feature)
        {
            // Redraws the popup first, so the new level or rank and its next cost are shown before
            // the watchers run.
            RefreshPopup();
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.UpdateCurrencyUI();
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.OnPlayerEquipmentChanged();

            // Marks the profile dirty so the change is written out by the save that happens when
            // the popup closes.
            SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsDirty = true;

            foreach (OnFeatureUsed onGearUpgradeReceived in FeatureUsedWatchers)
            {
                onGearUpgradeReceived(feature);
            }
        }

        //-------------------------------------------------------------------------
        // UpdatePopupName
        private void UpdatePopupName()
        {
            // The title is the localization ID of the loaded stuff visual, passed through the
            // "{0}" format.
            PopupTitleText.text = string.Format(c_metascoreTextFormat, m_stuffVisual.m_localizationID);

            m_gearTypeText.text = GearSystemData.GearTypeNameDictionary.GetTypeName(m_gear.EquipmentType);
        }

        //-------------------------------------------------------------------------
        // MakeStatText
        private string MakeStatText(string format, float value, float diff, bool asInteger)
        {
            // Builds the base text, then appends a coloured difference only when it reaches the
            // threshold: 1 for integer stats and 0.01 otherwise. For example, an integer diff of
            // 0.6 adds nothing.
            string text = GearStatUiDescription.ComputeText(value, format, asInteger);

            bool wasImproved = false;

            if (asInteger)
            {
                wasImproved = Mathf.Abs(diff) >= 1.0f;
            }
            else
            {
                wasImproved = Mathf.Abs(diff) >= 0.01f;
            }


            if (wasImproved)
            {
                bool isPositiveDiff = diff > 0.0f;
                string colorName = isPositiveDiff ? ColorUtility.ToHtmlStringRGB(m_goodStatColor) : ColorUtility.ToHtmlStringRGB(m_badStatColor);

                string diffText;

                if (asInteger)
                {
                    // CeilToInt rounds toward positive infinity, so +2.3 shows as (+3) and -2.7
                    // shows as (-2).
                    diffText = string.Format(format, (Mathf.CeilToInt(diff)).ToString("D"));
                }
                else
                {
                    diffText = string.Format(format, diff.ToString("F2"));
                }

                // Only positive differences get an explicit "+", because negative numbers already
                // carry their own minus sign. For example, a float diff of 0.5 becomes "(+0.50)"
                // inside a colour tag.
                string detailText = " <Color=#" + colorName + ">" + "(" + ((isPositiveDiff) ? "+" : string.Empty) + diffText + ")</color>";

                return text + detailText;
            }
            else
            {
                return text;
            }
        }

        //-------------------------------------------------------------------------
        // UpdateStats
        private void UpdateStats()
        {
            // Fills m_metascore and m_stats for this gear; the stat differences below are measured
            // against the equipped gear.
            GearGenerator.Instance.GetItemInfo(m_gear, out m_metascore, out m_stats);
            float metascoreComparedToEquipped = m_gear.CompareMetascoreToEquipped();

            var gearStatsImprovement = m_gear.ComputeStatisticsDifferenceWithEquipped();

            MetascoreText.text = GearStatUiDescription.ComputeText(m_metascore, c_metascoreTextFormat, true);

            ListGearStatsUiDescription statsUIDescription = SingletonMonoBehaviour<MightyMenuSystem>.Instance.GearStatsUiDescriptionList;

            // Returns the previous gear's rows to the pool before the new rows are taken.
            ClearStatistics();

            // Only stats above zero get a row. Rows are added in this fixed order, and
            // SetAsLastSibling keeps that order in the layout.
            if (m_stats.HP > 0)
            {
                UseGearStatistics(statsUIDescription.HP, m_stats.HP, gearStatsImprovement.HP);
            }

            if (m_stats.STR > 0)
            {
                UseGearStatistics(statsUIDescription.STR, m_stats.STR, gearStatsImprovement.STR);
            }

            if (m_stats.DEF > 0)
            {
                UseGearStatistics(statsUIDescription.DEF, m_stats.DEF, gearStatsImprovement.DEF);
            }

            if (m_stats.CHD > 0)
            {
                UseGearStatistics(statsUIDescription.CHD, m_stats.CHD, gearStatsImprovement.CHD);
            }

            if (m_stats.CHC > 0)
            {
                UseGearStatistics(statsUIDescription.CHC, m_stats.CHC, gearStatsImprovement.CHC);
            }

            if (m_stats.BLOCK > 0)
            {
                UseGearStatistics(statsUIDescription.BLOCK, m_stats.BLOCK, gearStatsImprovement.BLOCK);
            }

            // Listeners are removed before the cached delegates are added, so repeated refreshes
            // never stack duplicate handlers.
            EquipButton.onClick.RemoveAllListeners();
            EquipButton.onClick.AddListener(m_equipDelegate);

            SellButton.onClick.RemoveAllListeners();
            SellButton.onClick.AddListener(m_sellDelegate);
        }

        //-------------------------------------------------------------------------
        // EquipGear
        private void EquipGear()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.MainMenuAudio.PlayButtonReleased(false);

            // After equipping, the popup is redrawn so the stat differences compare against the
            // newly equipped gear.
            SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.EquipStuff(m_gear);

            RefreshPopup();

            SingletonMonoBehaviour<MightyMenuSystem>.Instance.OnPlayerEquipmentChanged();

            SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsDirty = true;

            // Watchers are notified before the history pop, so they run while the list still holds
            // them.
            foreach (OnFeatureUsed onGearUpgradeReceived in FeatureUsedWatchers)
            {
                onGearUpgradeReceived(AvailableFeatures.Equip);
            }

            // Leaves through the history after equipping, which ends in the same close path as
            // Back.
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.HistoryPop();
        }

        //-------------------------------------------------------------------------
        // OnSellPopupClosed
        private void OnSellPopupClosed(bool sold)
        {
            // A cancelled sale changes nothing and leaves the popup open.
            if (!sold)
            {
                return;
            }

            SingletonMonoBehaviour<MightyMenuSystem>.Instance.UpdateCurrencyUI();

            SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsDirty = true;

            foreach (OnFeatureUsed onGearUpgradeReceived in FeatureUsedWatchers)
            {
                onGearUpgradeReceived(AvailableFeatures.Sell);
            }

            // Closes through the history, so Back is not left with this popup's entry.
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.HistoryPop();
        }

        //-------------------------------------------------------------------------
        // SellGears
        private void SellGear()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.MainMenuAudio.PlayButtonReleased(false);

            // The sale itself is handled by the sell popup, which reports back through
            // OnSellPopupClosed.
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.GearSellPopupUI.ShowPopup(m_mightyCard, m_gear, OnSellPopupClosed);
        }

        //-------------------------------------------------------------------------
        // UseGearStatistics
        private void UseGearStatistics(GearStatUiDescription desc, float value, float diff)
        {
            // When the pool is empty, one row is created and the call retries. The retry always
            // finds that row, so it recurses only once.
            if (m_UnusedGearStatistics.Count <= 0)
            {
                _CreateNewGearStatistic();
                UseGearStatistics(desc, value, diff);
                return;
            }

            GearStatistic gearStatistic = m_UnusedGearStatistics.Pop();
            m_UsedGearStatistics.Add(gearStatistic);

            gearStatistic.GearStatisticGo.SetActive(true);
            // Moving the row to the end keeps the rows in the order UseGearStatistics is called.
            gearStatistic.GearStatisticGo.transform.SetAsLastSibling();

            // The value and the diff are scaled by the same factor; for example, with a factor of
            // 100, a value of 0.05 shows as 5.
            float displayValue = value * desc.displayFactor;
            diff *= desc.displayFactor;

            string text = MakeStatText(desc.GetDisplayFormat(), displayValue, diff, desc.isInteger);

            gearStatistic.Update(desc.name, desc.icon, text);
        }

        //-------------------------------------------------------------------------
        // UpdateMightyCard
        private void UpdateMightyCard()
        {
            m_stuffVisual = StuffVisual.LoadStuffVisual(m_gear.VisualGUID);

            // The card is always drawn as Common and as a full card, whatever the gear is.
            DropRarity rarity = DropRarity.Common;
            m_mightyCard.SetCardData(m_gear, MightyCard.AdditionalFlag.None, CardType.Full, rarity);
            m_mightyCard.gameObject.SetActive(true);
        }

        /// <summary>
        /// Stays null until the first popup refresh creates the button.
        /// </summary>
        public GearUpgradeButton UpgradeButtonComponentReference
        {
            get { return UpgradeButtonComponent; }
        }
    }
}
