/*
 * Runs the hero page of the main menu. It has an intro screen with skill icons, the total
 * metascore and an Optimize button, and an equipment screen with one button per gear slot. Start
 * caches each slot anchor's button, icon and better-gear arrow into an EquipUI, registers the page
 * with the menu system and hides it. Each ShowMenu recomputes from the stash which slots have
 * better gear waiting, and listens for skill changes until HideMenu. Slot buttons hand off to the
 * equipment list through the menu system's history, whose pushed callbacks bring the page back.
 */
namespace WelroLor
{
    using System.Collections.Generic;

    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Events;

    using Rendavio;
    using System;

    public class MenuHero : MonoBehaviourExtended
    {
        /// <summary>
        /// Hashed once so every arrow animator fires the same trigger by id.
        /// </summary>
        static int c_arrowAnimationHash = Animator.StringToHash("GoodStat");

        CanvasGroup m_mainCanvasGroup;

        [Header("IntroScreen")]
        [SerializeField]
        GameObject m_introSceen;
        CanvasGroup m_introGroup;

        [SerializeField]
        Button m_equipButton;
        public Button EquipButton { get { return m_equipButton; } }

        [SerializeField]
        GameObject m_betterEquipIndicator;

        [SerializeField]
        Text m_optimzeMetaScoreLabel;
        

        [Space]
        [Header("EquipScreen")]
        [SerializeField]
        GameObject m_equippedStuffScreen;
        CanvasGroup m_equipmentGroup;

        [SerializeField]
        GameObject m_anchorHelmet = null;
        [SerializeField]
        GameObject m_anchorChest = null;
        [SerializeField]
        GameObject m_anchorGauntlet = null;
        [SerializeField]
        GameObject m_anchorMainHand = null;
        [SerializeField]
        GameObject m_anchorShoulder = null;
        [SerializeField]
        GameObject m_anchorPants = null;
        [SerializeField]
        GameObject m_anchorBoot = null;
        [SerializeField]
        GameObject m_anchorOffHand = null;

        /// <summary>
        /// A struct, so copies share the referenced components but not field changes; _FillField
        /// therefore fills each one by ref.
        /// </summary>
        struct EquipUI
        {
            public Button Button;
            public Image Icon;
            public GameObject BetterIndicator;
            public Animator IndicatorAnimator;
            public GearSlot Slot;
        }


        EquipUI m_helmetUI;
        EquipUI m_chestUI;
        EquipUI m_gauntletUI;
        EquipUI m_mainHandUI;
        EquipUI m_shoulderUI;
        EquipUI m_pantsUI;
        EquipUI m_bootsUI;
        EquipUI m_offHandUI;

        public GameObject AnchorChest { get { return m_anchorChest; } }
        public GameObject AnchorHandLeft { get { return m_anchorMainHand; } }

        [SerializeField]
        Sprite m_lockedskillIcon;

        [SerializeField]
        Animation m_skillUnlockedAnimation;

        [SerializeField]
        List<EquipmentTextureEquivalent> m_equivalenceTable = new List<EquipmentTextureEquivalent>();

        [Serializable]
        public struct EquipmentTextureEquivalent
        {
            public GearType Slot;
            public Sprite Sprite;
        }


        private void FillEquipmentFields()
        {
            _FillField(m_anchorHelmet, ref m_helmetUI, GearSlot.Helmet);
            _FillField(m_anchorChest, ref m_chestUI, GearSlot.Chest);
            _FillField(m_anchorGauntlet, ref m_gauntletUI, GearSlot.Gauntlets);
            _FillField(m_anchorMainHand, ref m_mainHandUI, GearSlot.MainHand);
            _FillField(m_anchorShoulder, ref m_shoulderUI, GearSlot.Shoulder);
            _FillField(m_anchorPants, ref m_pantsUI, GearSlot.Pants);
            _FillField(m_anchorBoot, ref m_bootsUI, GearSlot.Boots);
            _FillField(m_anchorOffHand, ref m_offHandUI, GearSlot.OffHand);
        }

        private void _FillField(GameObject src, ref EquipUI container, GearSlot slot)
        {
            container.Slot = slot;
            container.Button = src.GetComponent<Button>();
            // Each anchor must have its icon Image as child 0 and its arrow, carrying an Animator,
            // as child 1.
            Transform iconTransform = src.transform.GetChild(0);
            container.Icon = iconTransform.GetComponent<Image>();
            container.BetterIndicator = src.transform.GetChild(1).gameObject;
            container.IndicatorAnimator = container.BetterIndicator.GetComponent<Animator>();

            _SetupBtn(container.Button, slot);
        }

        private void _SetupBtn(Button btn, GearSlot slot)
        {
            var btnEvent = btn.onClick;
            // Clearing first keeps repeated setup from stacking handlers; the slot travels as an
            // int and is cast back in OnEquipmentSlotPressed.
            btnEvent.RemoveAllListeners();
            btnEvent.AddListener(() => OnEquipmentSlotPressed((int)slot));
        }

        void Start()
        {
            m_mainCanvasGroup = GetComponent<CanvasGroup>();

            SingletonMonoBehaviour<MightyMenuSystem>.Instance.RegisterHeroPage(this);

            m_introGroup = m_introSceen.GetComponent<CanvasGroup>();
            m_equipmentGroup = m_equippedStuffScreen.GetComponent<CanvasGroup>();

            FillEquipmentFields();
            // The page starts hidden, and ShowMenu is what fills it.
            HideMenu();
        }

        public void HideMenu()
        {
            // Paired with the registration in ShowMenu, so a hidden page is not refreshed on skill
            // changes.
            SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.UnregisterSkillChangedWatcher(RefreshSkillsIcon);
            gameObject.SetActive(false);
        }
        public void ShowMenu(bool stayOnScreen = false)
        {
            gameObject.SetActive(true);
            SetUpFromStash();

            // Passing true keeps whichever sub-screen is already showing instead of going back to
            // the intro.
            if (!stayOnScreen)
                SwitchToIntroScreen();

            SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.RegisterSkillChangedWatcher(RefreshSkillsIcon);
        }

        private void SetCard(MightyCard card, Gear gear, GearType defaultGearType, MightyCard.AdditionalFlag cardAdditionalFlag)
        {
            card.SetCardData(gear, cardAdditionalFlag, CardType.Full, DropRarity.Common);
        }

        private Sprite GetTextureForGearType(GearType gt)
        {
            Sprite result = m_equivalenceTable[0].Sprite;

            // Linear scan that stops at the first entry of the matching type; with no match the
            // first entry is kept.
            for(int i = 0, imax = m_equivalenceTable.Count;i < imax;++i)
            {
                if(m_equivalenceTable[i].Slot == gt)
                {
                    result = m_equivalenceTable[i].Sprite;
                    break;
                }
            }
            return result;
        }

        public void SetUpFromStash()
        {
            bool hasFoundBetterEquiment = false;

            MightyGlobalData globalData = SingletonMonoBehaviour<MightyGlobalData>.Instance;
            MightyPlayerStash stash = globalData.PlayerProfile.Stash;

            // The call is written before || so it runs for every slot; with the flag first, later
            // slots would be skipped once one had a hit and their arrows would go stale.
            hasFoundBetterEquiment = _SetUpBetterIcon(m_helmetUI, stash) || hasFoundBetterEquiment;
            hasFoundBetterEquiment = _SetUpBetterIcon(m_chestUI, stash) || hasFoundBetterEquiment;
            hasFoundBetterEquiment = _SetUpBetterIcon(m_gauntletUI, stash) || hasFoundBetterEquiment;
            hasFoundBetterEquiment = _SetUpBetterIcon(m_shoulderUI, stash) || hasFoundBetterEquiment;
            hasFoundBetterEquiment = _SetUpBetterIcon(m_pantsUI, stash) || hasFoundBetterEquiment;
            hasFoundBetterEquiment = _SetUpBetterIcon(m_bootsUI, stash) || hasFoundBetterEquiment;

            // Rounded to the nearest whole number, then formatted with separators.
            uint currentMetaScore = (uint)Mathf.RoundToInt(stash.GetEquippedGearMetascore());
            m_optimzeMetaScoreLabel.text = NumberFormatter.Format(currentMetaScore, NumberFormatter.NumberFormat.Separators);

            Gear mainHand = stash.GetEquippedGear(GearSlot.MainHand);
            Gear offHand = stash.GetEquippedGear(GearSlot.OffHand);

            Gear bestMainHand = null;
            Gear bestOffHand = null;

            Sprite mainHandSprite = GetTextureForGearType(mainHand.EquipmentType);
            m_mainHandUI.Icon.sprite = mainHandSprite;

            //Scenario : Left hand equipped with a two hands weapon in right hand => duplicate icon
            if(offHand != null)
            {
                Sprite temp = GetTextureForGearType(offHand.EquipmentType);
                m_offHandUI.Icon.sprite = temp;
            }
            else if(mainHand.EquipmentType.IsTwoHandsWeapon())
            {
                m_offHandUI.Icon.sprite = mainHandSprite;
            }
            else
            {
                m_offHandUI.Icon.sprite = GetTextureForGearType(GearType.Shield);
            }

            // The hands are judged as a pair rather than slot by slot, with the best combination
            // and its total score coming from the stash.
            float maxComboScore = stash.ComputeBestMainHandOffHandCombo(out bestMainHand, out bestOffHand);

            float leftScore = mainHand != null ? mainHand.Metascore : 0f;
            float rightScore = offHand != null ? offHand.Metascore : 0f;
            float offHandScore = bestOffHand != null ? bestOffHand.Metascore : 0f;


            float currentScore = leftScore + rightScore;
            float bmhScore = (bestMainHand != null) ? bestMainHand.Metascore : 0f;
            bool leftIsBetter = (bmhScore > leftScore);
            bool rightIsBetter = (offHandScore > rightScore);

            // Arrows appear only if the best pair beats the current total, and each hand then gets
            // its own arrow when its best piece scores higher. With a current 100 + 50 = 150 and a
            // best pair of 120 + 50 = 170, only the main hand arrow lights.
            if (maxComboScore > currentScore)
            {
                m_mainHandUI.BetterIndicator.SetActive(leftIsBetter);
                if(leftIsBetter)
                {
                    m_mainHandUI.IndicatorAnimator.SetTrigger(c_arrowAnimationHash);
                }
                m_offHandUI.BetterIndicator.SetActive(rightIsBetter);
                if (rightIsBetter)
                {
                    m_offHandUI.IndicatorAnimator.SetTrigger(c_arrowAnimationHash);
                }
                hasFoundBetterEquiment = true;
            }
            else
            {
                m_mainHandUI.BetterIndicator.SetActive(false);
                m_offHandUI.BetterIndicator.SetActive(false);
            }

            m_betterEquipIndicator.SetActive(hasFoundBetterEquiment);
            if (hasFoundBetterEquiment)
            {
                m_betterEquipIndicator.GetComponent<Animator>().SetTrigger(c_arrowAnimationHash);
            }
        }

        static private bool _SetUpBetterIcon(EquipUI ui, MightyPlayerStash stash)
        {
            bool betterThere = _IsBetterStuffEquipped(ui.Slot, stash);
            ui.BetterIndicator.SetActive(betterThere);

            if(betterThere)
                ui.IndicatorAnimator.SetTrigger(c_arrowAnimationHash);

            return betterThere;
        }

        static private void _AnimateIconIfNeeded(EquipUI ui)
        {
            if(ui.BetterIndicator.activeSelf)
            {
                ui.IndicatorAnimator.SetTrigger(c_arrowAnimationHash);
            }
        }

        /// <summary>
        /// Returns true when the stash's best piece has a higher metascore than the equipped one,
        /// or when the slot is empty and the stash holds anything; equal scores give false.
        /// </summary>
        static private bool _IsBetterStuffEquipped(GearSlot slot, MightyPlayerStash stash)
        {
            Gear equipped = stash.GetEquippedGear(slot);
            Gear stashedBest = stash.GetBestGearFromStash(slot, null);

            if (equipped == null)
            {
                return !(stashedBest == null);
            }
            if (stashedBest == null)
            {
                return false;
            }

            return (equipped.Metascore < stashedBest.Metascore);
        }

        public void RefreshSkillsIcon()
        {
            MightyPlayerProfile pp = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
            SkillData[] skills = pp.EquippedSkills;

            // Driven by the icon count, so EquippedSkills must have at least as many entries; an
            // empty entry shows the locked icon.
            for(int i=0; i<m_skillsIcons.Length; i++)
            {
                if(skills[i] == null)
                {
                    m_skillsIcons[i].sprite = m_lockedskillIcon;
                }
                else
                {
                    m_skillsIcons[i].sprite = skills[i].m_icon;
                }
            }

            if (SingletonMonoBehaviour<MightyMenuSystem>.Instance.HasUnlockedSkill)
            {
                m_skillUnlockedAnimation.Play();
                // Looping keeps the unlock marker playing, while Once lets it finish its current
                // cycle and stop.
                m_skillUnlockedAnimation.wrapMode = WrapMode.Loop;
            }
            else
            {
                m_skillUnlockedAnimation.wrapMode = WrapMode.Once;
            }
        }

        public void RefreshSkillUnlockedMarker()
        {
            m_skillUnlockedAnimation.wrapMode = WrapMode.Once;
        }

        private void OnEquipmentSlotPressed(int gearSlot)
        {
            MightyMenuSystem msys = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            msys.MainMenuAudio.PlayButtonReleased(false); 

            msys.SetTriggerOnAnimators("Equip", 0);
            HideMenu();

            // The history entry lets a back action return here through FromStashToEquiped.
            msys.HistoryPush(1, FromStashToEquiped);
            GearSlot gSlot = (GearSlot)gearSlot;

            // This is for the case where the player left hand is empty and the main hand have a two hands weapon equipped
            if (gSlot == GearSlot.OffHand)
            {
                MightyPlayerStash stash = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash;
                if (stash.GetEquippedGear(gSlot) == null &&
                    stash.GetEquippedGear(GearSlot.MainHand).EquipmentType.IsTwoHandsWeapon())
                {
                    // The two handed weapon sits in the main hand slot, so the list opens on that
                    // slot.
                    gSlot = GearSlot.MainHand;
                }
            }

            msys.GoToEquipmentScreen(gSlot);
        }

        public void OnEquipedButtonPressed()
        {
            MightyMenuSystem msys = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            SwitchToEquipedStuff();
            msys.MainMenuAudio.PlayButtonReleased(false);
            // Records the intro screen as the step a back action returns to.
            msys.HistoryPush(0, SwitchToIntroScreen);
        }

        public void OnStashButtonPressed()
        {
            global::Debug.LogError("Not Implemented !", null);
        }

        private void SwitchToEquipedStuff()
        {

            m_introSceen.SetActive(false);
            m_equippedStuffScreen.SetActive(true);

            // Replays the arrow animation on each indicator that SetUpFromStash left active.
            _AnimateIconIfNeeded(m_helmetUI);
            _AnimateIconIfNeeded(m_chestUI);
            _AnimateIconIfNeeded(m_gauntletUI);
            _AnimateIconIfNeeded(m_mainHandUI);
            _AnimateIconIfNeeded(m_shoulderUI);
            _AnimateIconIfNeeded(m_pantsUI);
            _AnimateIconIfNeeded(m_bootsUI);
            _AnimateIconIfNeeded(m_offHandUI);
        }

        private void SwitchToIntroScreen()
        {

            m_introSceen.SetActive(true);
            m_equippedStuffScreen.SetActive(false);
            RefreshSkillsIcon();

            // The summary arrow is replayed only if SetUpFromStash found better gear somewhere.
            if(m_betterEquipIndicator.activeSelf)
            {
                m_betterEquipIndicator.GetComponent<Animator>().SetTrigger(c_arrowAnimationHash);
            }
        }

        private void FromStashToEquiped()
        {
            MightyMenuSystem msys = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            msys.GoFromEquipToHero();
        }

        public void OnOptimizePressed()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.MainMenuAudio.PlayButtonReleased(false);

            bool metaScoreIncreased = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.OptimizeEquipedStuff();
            // Saves and refreshes only when the optimization raised the metascore.
            if (metaScoreIncreased)
            {
                SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsDirty = true;
                SingletonMonoBehaviour<SaveManager>.Instance.Save(SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile);

                SetUpFromStash();
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.OnPlayerEquipmentChanged();
            }
        }


        [Space]
        [Header("Skills")]
        [SerializeField]
        Image[] m_skillsIcons = new Image[3];
    }
}
