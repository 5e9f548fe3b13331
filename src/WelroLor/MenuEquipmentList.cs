/*
 * Lists the player's stashed gear for one equipment slot as a grid of cards and lets the player
 * pick one to equip or inspect. ManualStart must run once first: it builds a fixed pool of 150
 * hidden card slots and a separate contextual card. ShowMenu then loads and sorts the slot's gear,
 * reveals enough pool slots to fill the visible rows, and fills them in order, so card i always
 * shows m_gears[i]. Selecting a card opens a contextual menu that follows the card while
 * scrolling, and its Equip and Info actions find the gear through the selected index. HideMenu
 * resets the pool for the next opening.
 */
namespace WelroLor
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Events;
    using Rendavio;

    public class MenuEquipmentList : MonoBehaviourExtended
    {
        const string c_cardSlotName = "CardSlot";

        //-----------------------------------------------------
        // static data
        //-----------------------------------------------------
        public static Dictionary<GearSlot, string> s_gearLabels = new Dictionary<GearSlot, string>()
        {
            { GearSlot.Helmet, "Helmet" },
            { GearSlot.Shoulder, "Shoulder" },
            { GearSlot.Chest, "Chest" },
            { GearSlot.Gauntlets, "Gauntlets" },
            { GearSlot.Pants, "Pants" },
            { GearSlot.Boots, "Boots" },
            { GearSlot.MainHand, "MainHand" },
            { GearSlot.OffHand, "OffHand" },
            { GearSlot.GearSlots, "GearSlots" },
            { GearSlot.FullBody, "FullBody" },
        };
        /// <summary>
        /// Throws KeyNotFoundException for a slot that has no entry in s_gearLabels.
        /// </summary>
        public static string SlotName(GearSlot slot)
        {
            return s_gearLabels[slot];
        }
        //-----------------------------------------------------
        // quick accessor for scripting
        //-----------------------------------------------------
        private MightyPlayerProfile m_playerprofileRef
        {
            // Resolved on each access, so it follows whatever profile the global data singleton
            // holds at that moment.
            get { return SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile; }
        }

        //-----------------------------------------------------
        // members
        //-----------------------------------------------
        GearSlot m_displayedGearSlot;

        /// <summary>
        /// Sorted gear for the displayed slot, with the equipped piece first; both the selected
        /// index and the card pool index into it.
        /// </summary>
        List<Gear> m_gears = null;
        GridLayoutGroup m_layout = null;
        GearDetailsPopup m_detailPopupRef = null;

        [SerializeField]
        ContextualMenuButtonReferencesContainer m_contextualMenuButtonReferences;
        public ContextualMenuButtonReferencesContainer ContextualMenuButtonReferences { get { return m_contextualMenuButtonReferences; } }

        [SerializeField]
        GameObject m_contentContainer = null;
        [SerializeField]
        GameObject m_contextualMenu = null;

        /// <summary>
        /// Card shown inside the contextual menu, created once and refilled from the pressed card
        /// on each selection.
        /// </summary>
        MightyCard m_contextualMightyCard = null;
        [SerializeField]
        GameObject m_contextualCardHolder = null;
        [SerializeField]
        [Header("Texts")]
        Text m_titleText = null;
        [SerializeField]
        Text m_subtitleText = null;

        Animation m_ContextualMenuPopAnimation = null;

        //-----------------------------------------------
        // core
        //-----------------------------------------------
        public void ManualStart()
        {
            m_layout = GetComponentInChildren<GridLayoutGroup>();
            m_ContextualMenuPopAnimation = m_contextualMenu.GetComponent<Animation>();
            m_detailPopupRef = SingletonMonoBehaviour<GearDetailsPopup>.Instance;
            CreateContextualCard();
            PopulateContent();

            // Leaves the contextual menu hidden with no selection held.
            UnselectCard();
        }


        private void CreateContextualCard()
        {
            // Keeps a second contextual card from being built if ManualStart runs again.
            if (m_contextualMightyCard == null)
            {
                MightyCard card = MightyCardData.InstantiateMightyCard(null);
                GameObject go = card.gameObject;
                go.transform.SetParent(m_contextualCardHolder.transform, false);

                RectTransform cardTransform = go.transform as RectTransform;
                cardTransform.localPosition = Vector3.zero;

                m_contextualMightyCard = card;

                // Pressing the contextual card itself acts as a back button and closes the menu.
                m_contextualMightyCard.Buttonize(() =>
                {
                    SingletonMonoBehaviour<MightyMenuSystem>.Instance.MainMenuAudio.PlayBackButtonReleased();
                    UnselectCard();
                }
                );
            }
        }

        //-----------------------------------------------
        // scrollview content management
        //-----------------------------------------------
        List<MightyCard> m_cards = new List<MightyCard>();
        List<GameObject> m_cardSlots = new List<GameObject>();

        private void PopulateContent()
        {
            // Creates a fixed pool of 150 cards, matching the stash capacity shown in the
            // subtitle; Populate shows no more gears than the pool holds.
            int maxCount = 150;

            for (int i = 0; i < maxCount; ++i)
            {
                MightyCard mc = InstanciateCard();
                // A for loop shares one i across all iterations, so each lambda captures its own
                // copy; without it every card would report the final value.
                int copy = i;
                mc.SetCardUnknown();

                mc.Buttonize(() => OnCardPressed(copy, mc));

                // Pool cards stay blank and unpressable until Populate gives them gear.
                mc.Button.interactable = false;
            }
        }


        public void HideMenu()
        {
            if(gameObject.activeSelf)
            {
                gameObject.SetActive(false);

                Depopulate();

                // Stops listening to the detail popup that OnInfoPressed subscribed to.
                m_detailPopupRef.PopupClosedWatchers.Remove(OnDetailPopupExit);
            }
        }

        public void ShowMenu(GearSlot slot)
        {
            // The list must be rebuilt before Populate, which reads m_gears.
            UpdateGearsList(slot);
            m_displayedGearSlot = slot;
            gameObject.SetActive(true);

            ScrollRect scrollRect = m_contentContainer.GetComponentInParent<ScrollRect>();
            // A value of 1 is the top of a vertical scroll view, so each opening starts on the
            // first row.
            scrollRect.verticalNormalizedPosition = 1f;

            UnselectCard();
            Populate();
            m_titleText.text = SlotName(slot);

            MightyPlayerProfile profile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
            int stashMaxCapacity = 150;
            int currentStashCount = profile.Stash.StashCount;

            StringBuilder builder = new StringBuilder("Stash : ");
            // Pads both counts to three digits, so 42 stashed items gives "Stash : 042/150".
            builder.Append(currentStashCount.ToString("000")).Append("/").Append(stashMaxCapacity.ToString("000"));
            m_subtitleText.text = builder.ToString();
        }

        private void UpdateGearsList(GearSlot slot)
        {
            m_gears = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.GetStashedGears(slot);

            Gear equipedGearInThisSlot = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.GetEquippedGear(slot);

            //We want to remove the equipped gear from the list, if any, in order to put it back at the begining of the list
            if (equipedGearInThisSlot != null)
            {
                m_gears.Remove(equipedGearInThisSlot);
            }

            // Sorting happens while the equipped piece is out of the list, so it never competes in
            // the order.
            m_gears.Sort(Gear.CompareStatsLevelDescendingOrder);

            //We put the equipped gear (if any) back at the start of the list, to highlight it over other gears (but not in the sort)
            if (equipedGearInThisSlot != null)
            {
                m_gears.Insert(0, equipedGearInThisSlot);
            }
        }

        private MightyCard InstanciateCard()
        {
            GameObject cardSlot = new GameObject(c_cardSlotName, new System.Type[] { typeof(RectTransform) });
            MightyCard card = MightyCardData.InstantiateMightyCard(null);
            GameObject go = card.gameObject;

            cardSlot.transform.SetParent(m_contentContainer.transform, false);

            go.transform.SetParent(cardSlot.transform, false);

            RectTransform rt = cardSlot.transform.GetComponent<RectTransform>();
            RectTransform rt1 = go.GetComponent<RectTransform>();

            // Each slot takes one grid cell, and the card inside is scaled uniformly to the cell
            // width: a 200 wide cell holding a 400 wide card gives a scale of 0.5.
            rt.sizeDelta = m_contentContainer.GetComponent<GridLayoutGroup>().cellSize;
            rt1.localScale = Vector3.one * (rt.sizeDelta.x / rt1.sizeDelta.x);

            // Stays inactive until Populate turns it on, so unused slots take no place in the
            // grid.
            cardSlot.SetActive(false);

            m_cardSlots.Add(cardSlot);
            m_cards.Add(card);

            return card;
        }

        private void Populate()
        {
            int gearCount = m_gears.Count;
            int columnCount = m_layout.constraintCount;
            // Rounds the gear count up to a full row: 7 gears in 3 columns gives 7 - 1 + 3 = 9,
            // while 6 stays 6.
            int compositeCount = gearCount % columnCount == 0 ? gearCount : gearCount - (gearCount % columnCount) + columnCount;

            //Only Populate the lines that are touched by the displayable margin (5 lines without reposition), to reduce draw calls
            int minCardCount = 5 * columnCount;
            // At least five full rows are turned on even with little gear: 3 columns and 7 gears
            // gives 15 slots, and 22 gears uses the rounded 24.
            int test = minCardCount >= gearCount ? minCardCount : compositeCount;
            // Gear past the card pool is not shown.
            test = Mathf.Min(test, m_cards.Count);

            for (int i = 0; i < test; ++i)
            {
                m_cardSlots[i].SetActive(true);

                MightyCard card = m_cards[i];

                // Slots past the gear count keep the blank, unpressable state set by
                // PopulateContent or Depopulate.
                if (i < gearCount)
                {
                    Gear entryGear = m_gears[i];
                    card.SetCardData(entryGear, MightyCard.AdditionalFlag.None, CardType.Full, DropRarity.Common);
                    card.Button.interactable = true;
                }
            }
        }

        private void Depopulate()
        {
            // Resets the whole pool rather than only the shown part, so no gear data or active
            // slot is left over.
            for (int i = 0; i < m_cards.Count; ++i)
            {
                m_cards[i].SetCardUnknown();
                m_cards[i].Button.interactable = false;
                m_cardSlots[i].SetActive(false);
            }
        }

        //-----------------------------------------------
        // buttons events
        //-----------------------------------------------
        int m_selectedIndex = -1;
        MightyCard m_selectedCard = null;

        private void OnCardPressed(int index, MightyCard cardPressed)
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.MainMenuAudio.PlayButtonReleased(false);

            // Pressing the selected card again closes the menu, and any other card moves the
            // selection.
            if (index != m_selectedIndex)
            {
                SelectCard(index, cardPressed);
            }
            else
            {
                UnselectCard();
            }
        }

        /// <summary>
        /// Runs when the detail popup closes, since the gear may have changed there, and rebuilds
        /// the grid from the stash.
        /// </summary>
        private void OnDetailPopupExit()
        {
            UnselectCard();
            Depopulate();
            UpdateGearsList(m_displayedGearSlot);
            Populate();
        }

        private void SelectCard(int index, MightyCard card)
        {

            m_selectedIndex = index;
            m_selectedCard = card;

            m_contextualMenu.SetActive(true);
            // Copies the pressed card's look into the contextual card before placing the menu over
            // it.
            m_contextualMightyCard.CopyFromCard(card);
            PlaceContextualMenu();
            m_ContextualMenuPopAnimation.Play();
        }

        public void UnselectCard()
        {

            m_selectedCard = null;
            m_selectedIndex = -1;

            m_contextualMenu.SetActive(false);
        }

        private void PlaceContextualMenu()
        {
            // -1 means no selection, so there is no card to follow.
            if (m_selectedIndex > -1)
            {
                m_contextualMenu.transform.position = m_selectedCard.transform.position;
            }
        }

        public void OnScrollChanged()
        {

            PlaceContextualMenu();
        }

        public void OnEquipPressed()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.MainMenuAudio.PlayButtonReleased(false);

            if (m_selectedIndex > -1)
            {
                // The selected index is also the position in m_gears, because Populate fills card
                // i from m_gears[i].
                m_playerprofileRef.Stash.EquipStuff(m_gears[m_selectedIndex]);
                m_playerprofileRef.IsDirty = true;
                SingletonMonoBehaviour<SaveManager>.Instance.Save(m_playerprofileRef);
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.OnPlayerEquipmentChanged();
            }

            // Leaves this screen after Equip is pressed, whether or not a card was selected.
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.HistoryPop();            
        }

        public void OnInfoPressed()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.MainMenuAudio.PlayButtonReleased(false);

            if (m_selectedIndex > -1)
            {
                GearDetailsPopup.ShowGearPopup(m_gears[m_selectedIndex], 2, GearDetailsPopup.AvailableFeatures.All);
                m_detailPopupRef.PopupClosedWatchers.Add(OnDetailPopupExit);
            }
        }

        /////////////////////
        // tutorial stuffs //
        /////////////////////

        [NonSerialized]
        MightyTutorialWatcherComponent m_tutorialWatcherComponent = new MightyTutorialWatcherComponent();
        public MightyTutorialWatcherComponent TutorialWatcherComponent { get { return m_tutorialWatcherComponent; } }
        public Button GetCardButton(int cardIndex)
        {
            return m_cards[cardIndex].Button;
        }

        [Serializable]
        public struct ContextualMenuButtonReferencesContainer
        {
            public Button UpgradeButton;
            public Button EquipButton;
            public Button InfoButton;
        }
    }
}
