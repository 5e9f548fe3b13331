/*
 * Runs the reward sequence that follows a dungeon. It takes the next pending reward pack from the
 * player profile. It credits the pack's gear and materials to the profile, plus currencies and
 * experience outside the level-complete flow, and saves. It then plays a staged scene in which a
 * chest falls, opens and ejects one card per reward into grid slots before the cards are revealed.
 * The MonoBehaviour owns the scene objects, the card pool and the collected rewards. The nested
 * MightyDropOpeningFSM drives the sequence from ManualUpdate, camera animation completions, chest
 * animation events and a fade callback. Cards are pooled across openings and capped at the number
 * of card slots, so rewards beyond that are still credited but shown on no card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class MightyDropOpening : SingletonMonoBehaviour<MightyDropOpening>, IAnimationEventListener, IManualUpdatable
    {
        /// <summary>
        /// Static fields initialise in textual order, so these callback fields must stay above
        /// s_initialFade; placed below it, the FadeData would capture null callbacks.
        /// </summary>
        private static FadeCallback s_emptyFadeCallback = EmptyFunction;
        private static FadeCallback s_initialFadeOutComplete = InitialFadeOutComplete;

        /// <summary>
        /// Fade used when an opening starts: no closed wait, 0.5 s of fading and 0.8 opacity when
        /// open. Only onClosing does anything: it sets m_fadeOutComplete, which the WaitFadeOut
        /// state polls before the player is spawned.
        /// </summary>
        private static FadeData s_initialFade = new FadeData(
            closedWaitTime   : 0.0f,
            fadingTime       : 0.5f,
            opactityAtOpened : 0.8f,
            onClosed         : s_emptyFadeCallback,
            onOpened         : s_emptyFadeCallback,
            onOpening        : s_emptyFadeCallback,
            onClosing        : s_initialFadeOutComplete);

       /// <summary>
       /// Setting a non-null pack also resolves RewardSource from the asset database by the pack's
       /// source GUID; setting null leaves RewardSource as it was.
       /// </summary>
       public RewardPack RewardPack
        {
            get
            {
                return m_rewardPack;
            }
            set
            {
                m_rewardPack = value;
                if (m_rewardPack != null)
                {
                    RewardSource = (RewardSource)MightyDatabase<string, string, MightyScriptableObject>.GetAsset(m_rewardPack.m_rewardSourceGUID, "Data/AssetDatabase");
                }
            }
        }

        /// <summary>
        /// Sources whose packs count as a level completion; TryStartDropOpening compares GUIDs
        /// against these to choose the level-complete flow.
        /// </summary>
        public RewardSource[] LevelCompleteRewardSources;

        /// <summary>
        /// Seconds between entering SpawnPlayer and the player fall VFX appearing.
        /// </summary>
        public float PlayerVFX_Fall_TimeTrigger = 0.2f;

        /// <summary>
        /// Seconds the SpawnPlayer state lasts before it moves on by itself.
        /// </summary>
        public float WaitAfterPlayerSpawn = 1.0f;
        public GameObject MightyCardPrefab;
        public Button FullScreenTapButton;
        public GameObject GatchaScene3D;
        public GameObject GatchaAltar;
        public GameObject GatchaChest;
        public GameObject GatchaChest_VFX_Opening;
        public GameObject GatchaChest_VFX_Felt;
        public GameObject Player_VFX_Fall;
        public Button SkipButton;
        public GameObject CardsLayout;
        /// <summary>
        /// Grid slots for cards, in display order; their count caps how many cards one opening can
        /// show.
        /// </summary>
        public Transform[] CardSlots;
        /// <summary>
        /// World position and scale that ejected cards start from.
        /// </summary>
        public RectTransform EjectStart;
        public Button NextButton;
        public Button RetryButton;
        public Transform PlayerSpawnPoint;
        public Transform PlayerChestOpenedSpot;
        public EjectCardAnimationParameters m_ejectCardAnimationParameters;
        public GameObject LevelCompleteText;
        public MightyMetagame m_mightyMetagame;

        [NonSerialized]
        private RewardPack m_rewardPack = null;

        [NonSerialized]
        private RewardSource RewardSource = null;


        // GATCHA
        private Animator GatchaAltarAnimator;

        private Animator GatchaChestAnimator;

        private VfxComponentBase GatchaChest_VFX_Opening_Component;

        private VfxComponentBase GatchaChest_VFX_Felt_Component;

        private VfxComponentBase Player_VFX_Fall_Component;

        /// <summary>
        /// True when the current pack came from a level-complete source; it gates the
        /// level-complete UI, the level-complete text, and whether currency and experience are
        /// credited in ResolveDrops.
        /// </summary>
        private bool ShouldShowLevelComplete = true;
        /// <summary>
        /// Pool of cards created so far, reused across openings; it never grows past
        /// CardSlots.Length.
        /// </summary>
        List<MightyCard> m_instantiatedCards = new List<MightyCard>();

        /// <summary>
        /// Next pool entry to hand out; ResolveDrops resets it to 0 for each opening.
        /// </summary>
        int m_instantiatedCardsIndex;

        // DROP REWARDS
        private List<MightyCard> MightyCards = new List<MightyCard>();

        /// <summary>
        /// Maps each card to its RectTransform, filled once when a pooled card is created.
        /// </summary>
        private Dictionary<MightyCard,RectTransform> MapCardRectTransform = new Dictionary<MightyCard,RectTransform>();

        private System.Random m_RNG = new System.Random();

        private MightyPlayerProfile PlayerProfile;
        private GearDetailsPopup.OnPopupClosedDelegate m_onGearDetailsPopupClosedDelegate;
        private GearDetailsPopup.OnFeatureUsed m_onGearDetailsFeatureUsed;

        /// <summary>
        /// Gears generated by the current opening, in the same order as their cards.
        /// </summary>
        private List<Gear> m_collectedGears = new List<Gear>();

        /// <summary>
        /// Quantity per material, keyed by CantorPairing(element, type), so drops with the same
        /// element and type share one entry and one card.
        /// </summary>
        private Dictionary<int,uint> m_collectedMaterials = new Dictionary<int,uint>();

        /// <summary>
        /// Set by the initial fade's onClosing callback and reset by StartDropOpening.
        /// </summary>
        private bool m_fadeOutComplete = false;


        /// <summary>
        /// Maps two non-negative ints to one distinct int. Example: a=2, b=1 gives 3*4/2+1 = 7.
        /// </summary>
        private static int CantorPairing(int a, int b)
        {
            return (a + b) * (a + b + 1) / 2 + b;
        }

        /// <summary>
        /// Inverse of CantorPairing. For z=7, w = floor((-1+sqrt(57))/2) = floor(3.27) = 3. Then a
        /// = 3*6/2-7 = 2 and b = 7-3*4/2 = 1, which gives back (2, 1).
        /// </summary>
        private static void ReverseCantor(int z, ref int a, ref int b)
        {
            int w = Mathf.FloorToInt ((-1f + Mathf.Sqrt (1f + 8f * z)) * 0.5f);
            a = w * (w + 3) / 2 - z;
            b = z - w * (w + 1) / 2;
        }
        
        /// <summary>
        /// Throws rather than returning null when the menu system does not exist yet.
        /// </summary>
        private LevelCompleteUI m_levelCompleteUI
        {
            get
            {
                if (!MightyMenuSystem.IsCreated())
                {
                    throw new Exception("MightyMenuSystem not created!");
                }
                return MightyMenuSystem.Instance.LevelCompleteUI;
            }
        }

        /// <summary>
        /// The FSM must exist before TryStartDropOpening, which hands its
        /// OnDungeonCompleteFlowEnded to the level-complete UI and starts it through
        /// StartDropOpening. The delegates are stored once so the same instances are added as popup
        /// watchers.
        /// </summary>
        void Start()
        {
            m_onGearDetailsPopupClosedDelegate = OnGearDetailsPopupClosedDelegate;
            m_onGearDetailsFeatureUsed = OnGearDetailsFeatureUsed;

            // Get gatcha-esque components
            GetGatchaComponents();

            // Init FSM
            m_FSM = new MightyDropOpeningFSM(this);

            // Start drop-opening controller
            TryStartDropOpening();

            TutorialWatcherComponent.OnTutorialMilestoneReached();
        }

        /// <summary>
        /// True once Start has built the FSM; callers can poll this before driving the opening.
        /// </summary>
        public bool IsStartInitializationDone()
        {
            return m_FSM != null;
        }

        /// <summary>
        /// Takes the oldest pending pack from the profile and removes it from the queue. With none
        /// pending, RewardPack keeps its current value. ResolveDrops sets it back to null after
        /// each opening, so with nothing queued the menu is hidden.
        /// </summary>
        public void TryStartDropOpening()
        {
            if(MightyGlobalData.Instance.PlayerProfile.RewardPacks.Count > 0)
            {
                RewardPack = MightyGlobalData.Instance.PlayerProfile.RewardPacks[0];
                MightyGlobalData.Instance.PlayerProfile.RewardPacks.RemoveAt(0);
            
            }

            if(RewardPack != null)
            {
                ShouldShowLevelComplete = false;
                // The level-complete flow is chosen only when the pack's source GUID matches one
                // of LevelCompleteRewardSources; with an empty array it is never chosen.
                for(int i = 0; i<LevelCompleteRewardSources.Length;i++)
                {
                    if (LevelCompleteRewardSources[i].Guid == RewardSource.Guid)
                    {
                        ShouldShowLevelComplete = true;
                        break;
                    }
                }
                if (ShouldShowLevelComplete)
                {
                    // The level-complete UI receives the FSM callback it must call once its flow
                    // ends, which moves the FSM from LevelComplete to the chest zoom.
                    m_levelCompleteUI.StartLevelComplete(RewardPack, m_FSM.OnDungeonCompleteFlowEnded);
                }

                StartDropOpening();

            }
            else
            {
                HideMenu();
            }
        }

        /// <summary>
        /// The altar and chest are required and throw if unassigned. The three VFX objects are
        /// optional, and their components are searched in the object and its children only when the
        /// object is assigned.
        /// </summary>
        private void GetGatchaComponents()
        {
            if (null == GatchaAltar)
            {
                throw new Exception ("No GatchaAltar?!");
            }

            if (null == GatchaChest)
            {
                throw new Exception ("No GatchaChest?!");
            }

            GatchaAltarAnimator = GatchaAltar.GetComponent<Animator>();
            GatchaChestAnimator = GatchaChest.GetComponent<Animator>();

            if (null != GatchaChest_VFX_Opening)
            {
                GatchaChest_VFX_Opening_Component = GatchaChest_VFX_Opening.GetComponentInChildren<VfxComponentBase>();
            }
            if (null != GatchaChest_VFX_Felt)
            {
                GatchaChest_VFX_Felt_Component = GatchaChest_VFX_Felt.GetComponentInChildren<VfxComponentBase>();
            }

            if (null != Player_VFX_Fall)
            {
                Player_VFX_Fall_Component = Player_VFX_Fall.GetComponentInChildren<VfxComponentBase>();
            }
        }

        /// <summary>
        /// Replaces the pack with a test pack holding three chest gears with random affix levels, a
        /// random soft currency amount and 25 experience.
        /// </summary>
        private void DEBUG_AddSomeDrops()
        {
            // Empty the RewardPack just in case
            RewardPack = new RewardPack();
            // Must follow the RewardPack assignment, because the setter resolves RewardSource from
            // the new pack's GUID and this line then overwrites it.
            RewardSource = new RewardSource();
            
            // Add a couple of Chests
            for (int i = 0; i < 3; ++i)
            {
                byte[] data = new byte[4];
                m_RNG.NextBytes(data);

                GearType gearType = GearType.Chest;
                byte vitalityPotential = 2;
                // Reduces a random byte into 0..AffixLevelMax inclusive; with a max of 5, a byte
                // of 200 gives 200 % 6 = 2.
                byte affixLevel = (byte)(data[1] % (Singleton<GearSystemData>.Instance.AffixLevelMax + 1));
                GearElement element = GearElement.Neutral;

                GearDrop gearDrop = new GearDrop(gearType, vitalityPotential, affixLevel, element, DropRarity.Common);
                RewardPack.GatherDrop( gearDrop );
            }
            
            // Add some soft currency and experience
            RewardPack.GatherDrop(new CurrencyDrop((uint)(m_RNG.Next(9000)), MightyCurrencyType.Soft, DropRarity.Common));
            RewardPack.RewardExperience(25);
        }

        /// <summary>
        /// Called by the menu system only while registered, from OnInitialized until the Done
        /// state.
        /// </summary>
        public override void ManualUpdate()
        {
            m_FSM.ManualUpdate();
        }

        /// <summary>
        /// Static entry point on the singleton: it activates the object, resets the fade flag,
        /// starts the initial fade and starts the FSM. Throws when the global data has no fade
        /// overlay.
        /// </summary>
        public static void StartDropOpening()
        {
            MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;
            dropOpening.gameObject.SetActive(true);
            dropOpening.m_fadeOutComplete = false;
            if (null == SingletonMonoBehaviour<MightyGlobalData>.Instance.FadeOverlay)
            {
                throw new Exception("FadeOverlay not defined on GlobalData, there might be a bad singleton access order.");
            }
            SingletonMonoBehaviour<MightyGlobalData>.Instance.FadeOverlay.StartFade(s_initialFade);

            
            dropOpening.m_FSM.Start();
        }

        /// <summary>
        /// Deactivating the object also fires OnDisable, which runs CleanMenu.
        /// </summary>
        public static void HideMenu()
        {
            
            SingletonMonoBehaviour<MightyDropOpening>.Instance.GatchaScene3D.SetActive(false);
            SingletonMonoBehaviour<MightyDropOpening>.Instance.LevelCompleteText.SetActive(false);
            SingletonMonoBehaviour<MightyDropOpening>.Instance.gameObject.SetActive(false);
        }

        private void OnStartDropOpening()
        {
            MightyMenuSystem.Instance.RegisterUpdatable(this);
        }

        private void OnLeaveDropOpening()
        {
            MightyMenuSystem.Instance.UnregisterUpdatable(this);
        }

        /// <summary>
        /// Runs whenever the object is deactivated, including through HideMenu.
        /// </summary>
        public void OnDisable()
        {
            CleanMenu();
        }

        /// <summary>
        /// Hides the card layout and every revealed card. m_FSM is null until Start has run, hence
        /// the check.
        /// </summary>
        public void CleanMenu()
        {
            if (null != CardsLayout)
            {
                CardsLayout.SetActive(false);
            }

            if(m_FSM!=null)
            {
                foreach(MightyCard mc in m_FSM.RevealedCards)
                {
                    mc.gameObject.SetActive(false);
                }
            }
        }
        
        private static void EmptyFunction()
        {
        }

        /// <summary>
        /// Static because FadeData holds a static delegate; it reaches the instance through the
        /// singleton.
        /// </summary>
        private static void InitialFadeOutComplete()
        {
            SingletonMonoBehaviour<MightyDropOpening>.Instance.m_fadeOutComplete = true;
        }
        
        /// <summary>
        /// Listeners are removed before being added so repeated openings do not stack handlers;
        /// SkipButton loses all listeners until WaitInput_CardsDone adds its own.
        /// </summary>
        private void OnInitialized()
        {
            OnStartDropOpening();

            SkipButton.onClick.RemoveAllListeners();
            NextButton.onClick.RemoveListener(OnNextButtonReleased);
            RetryButton.onClick.RemoveListener(OnRetryButtonReleased);
            NextButton.onClick.AddListener(OnNextButtonReleased);
            RetryButton.onClick.AddListener(OnRetryButtonReleased);
        }

        /// <summary>
        /// Animation events are handed to the FSM, which acts only on names that match its current
        /// state.
        /// </summary>
        public void OnAnimationEvent(string eventName)
        {
            m_FSM.OnAnimationEvent(eventName);
        }

        /// <summary>
        /// Waits in scaled time, then shows and starts the VFX. With PlayerVFX_Fall_TimeTrigger at
        /// 0.2, the fall VFX starts 0.2 s after SpawnPlayer is entered.
        /// </summary>
        private IEnumerator VFXCoroutine(GameObject VFX_GameObject, VfxComponentBase VFX, float timer)
        {
            yield return new WaitForSeconds(timer);
            VFX_GameObject.SetActive(true);
            VFX.ActivateVFX();
        }

        private void StartVFXAfterTime(GameObject VFX_GameObject, VfxComponentBase VFX_Component, float timer)
        {
            StartCoroutine(VFXCoroutine(VFX_GameObject, VFX_Component, timer));
        }

        /// <summary>
        /// Called when a camera animator state finishes; runs the callback set by the last
        /// StartAnimationOnCamera, if any.
        /// </summary>
        public void OnCameraAnimatorStateComplete()
        {
            if(m_FSM.OnAnimationComplete!=null)
            {
                m_FSM.OnAnimationComplete();
            }
        }

        /// <summary>
        /// Restarts the level that was just played.
        /// </summary>
        private void OnRetryButtonReleased()
        {
            MightyMenuSystem.Instance.MainMenuAudio.PlayButtonReleased(false);

            LevelDescriptor levelDesc = MightyGlobalData.Instance.CurrentLevelDesc;
            MightyMenuSystem.Instance.StartQuest(levelDesc);
        }

        /// <summary>
        /// Opens the briefing for the story level that follows the current one.
        /// </summary>
        private void OnNextButtonReleased()
        {
            MightyMenuSystem.Instance.MainMenuAudio.PlayButtonReleased(false);

            LevelDescriptor current  = MightyGlobalData.Instance.CurrentLevelDesc;
            LevelDescriptor next     = m_mightyMetagame.StoryData.GetNextLevel(current);

            MightyMenuSystem.Instance.ShowStoryQuestBriefing(next);
        }

        private void OnGearDetailsPopupClosedDelegate()
        {
            RefreshOpenedCards();
        }

        /// <summary>
        /// Any feature other than Sell redraws the gear cards from their gears.
        /// </summary>
        private void OnGearDetailsFeatureUsed(GearDetailsPopup.AvailableFeatures feature)
        {
            if (feature == GearDetailsPopup.AvailableFeatures.Sell)
            {
                // SELLING IS FORBIDEN
            }
            else
            {
                RefreshOpenedCards();
            }
        }

        /// <summary>
        /// Called after the gear popup closes or a feature is used; redraws every gear card in Full
        /// form from its current gear.
        /// </summary>
        private void RefreshOpenedCards()
        {

            // Gear cards are created before any other card in ResolveDrops, so index i in
            // MightyCards is the card for gear i. This pairing breaks if anything is instantiated
            // before the gear loop. Gears past the card slots have no card.
            for (int i = 0; i < m_collectedGears.Count && i < MightyCards.Count; ++i)
            {
                MightyCard mightyCard = MightyCards[i];
                Gear gear = m_collectedGears[i];
                UpdateGearMightyCard(mightyCard, gear, CardType.Full);
            }
        }

        /// <summary>
        /// Runs on entering Initialize. It credits the whole pack to the profile, builds the cards
        /// in slot order (gears, then materials, then currencies), saves the profile and drops the
        /// pack. Crediting is independent of card creation, so drops that get no card still reach
        /// the profile.
        /// </summary>
        private void ResolveDrops()
        {
            PlayerProfile = MightyGlobalData.Instance.PlayerProfile;
            MightyMenuSystem menuSystem = MightyMenuSystem.Instance;

            if (ShouldShowLevelComplete)
            {
                m_levelCompleteUI.OpenRewardPack();
            }

            m_collectedGears.Clear();
            m_collectedMaterials.Clear();
            MightyCards.Clear();

            m_instantiatedCardsIndex = 0;

            StuffVisual visual;

            // GEARS
            foreach (GearDrop gearDrop in RewardPack.GearDrops)
            {
                // Each gear is generated from its drop with the shared RNG and the pack's source,
                // then stored in the stash before its card is built.
                Gear gear = Singleton<GearGenerator>.Instance.GenerateNewGear(gearDrop, m_RNG, out visual, RewardSource);

                PlayerProfile.Stash.AddStuffToStash(gear);

                m_collectedGears.Add(gear);

                MightyCard mc = InstantiateMightyCard();
                // A drop past the card slots is credited but gets no card.
                if (mc != null)
                {
                    UpdateGearMightyCard(mc, gear, CardType.Preview, visual);

                    // The click handler opens the gear popup and registers the stored watcher
                    // delegates, so closing the popup or using a feature redraws the cards.
                    Button button = mc.Buttonize(()=>{
                        MightyMenuSystem.Instance.MainMenuAudio.PlayButtonReleased(false);
                        GearDetailsPopup.ShowGearPopup(gear, 0, GearDetailsPopup.AvailableFeatures.Equip);
                        SingletonMonoBehaviour<GearDetailsPopup>.Instance.PopupClosedWatchers.Add(m_onGearDetailsPopupClosedDelegate);
                        SingletonMonoBehaviour<GearDetailsPopup>.Instance.FeatureUsedWatchers.Add(m_onGearDetailsFeatureUsed);
                    });

                    // The button stays disabled until OnCardRevealed enables it, so the gear
                    // cannot be opened before its card is revealed.
                    button.enabled = false;
                }

                MightyTrackingManager.LootEvent("dungeon", gear.FullPotentialStatsLevel, gear.VisualGUID, "Gear", gear.GearSlot);
            }

            // MATERIALS
            foreach (MaterialDrop materialDrop in RewardPack.MaterialDrops)
            {
                int hash = CantorPairing((int)materialDrop.MaterialElement, (int)materialDrop.MaterialType);

                // Example: two drops with the same element and type, of 3 and 5, end as one entry
                // of 8.
                if (m_collectedMaterials.ContainsKey(hash))
                {
                    m_collectedMaterials[hash] += materialDrop.Quantity;
                }
                else
                {
                    m_collectedMaterials.Add(hash, materialDrop.Quantity);
                }
                
                // The profile is credited per drop, with the array indexed by type then element,
                // while the dictionary key puts element first.
                PlayerProfile.Resources.Materials[(int)materialDrop.MaterialType, (int)materialDrop.MaterialElement] += materialDrop.Quantity;

                MightyTrackingManager.LootEvent("dungeon", GearMaterial.GetRarity(materialDrop.MaterialType), materialDrop.MaterialType.ToString(), "Material", GearSlot.None);
            }
            
            foreach(var kv in m_collectedMaterials)
            {
                int materialTypeInt = 0;
                int materialElementInt = 0;
                // Unpacks in the same argument order CantorPairing used, element first, so the
                // enum casts line up.
                ReverseCantor(kv.Key, ref materialElementInt, ref materialTypeInt);
                
                MightyCard mc = InstantiateMightyCard();
                if (mc != null)
                {
                    // The card receives only the material's type and element, not the summed
                    // quantity.
                    mc.SetCardData((MaterialType)materialTypeInt, (MaterialElement)materialElementInt, CardType.Full);
                }
            }

            // CURRENCIES
            // Do not display current currencies if flow is starting with level
            if (!ShouldShowLevelComplete)
            {
                // Currency amounts are indexed by MightyCurrencyType value, and only non-zero ones
                // get a card and are credited. This whole block, experience included, is skipped
                // in the level-complete flow.
                for (int i = 0; i < RewardPack.Resources.Currencies.Length; ++i)
                {
                    uint currencyValue = RewardPack.Resources.Currencies[i];
                    if (currencyValue > 0)
                    {
                        MightyCurrencyType currencyType = (MightyCurrencyType)i;
                        MightyCard mc = InstantiateMightyCard();

                        if (mc != null)
                        {
                            mc.SetCardData(currencyType, currencyValue, CardType.Preview);
                        }

                        PlayerProfile.Resources.AddCurrency(currencyType, currencyValue);

                        MightyTrackingManager.LootEvent("dungeon", (int)currencyValue, string.Empty, currencyType.ToString(), GearSlot.None);
                    }
                }

                // The level is read before experience is added, so rewards for every level passed
                // in between can be unlocked.
                ushort oldLevel = PlayerProfile.Experience.CurrentLevel;
                PlayerProfile.Experience.RewardExperience(RewardPack.Experience);
                menuSystem.UnlockLevelUpRewards(oldLevel, PlayerProfile.Experience.CurrentLevel);
            }

            // The pack is emptied and, after saving, nulled, so TryStartDropOpening hides the menu
            // unless a new pack is queued; RewardSource stays set.
            RewardPack.Clear();

            PlayerProfile.IsDirty = true;

            SaveManager.Instance.Save(PlayerProfile);

            RewardPack = null;
        }

        /// <summary>
        /// Flags come from the gear with the Equipped bit cleared by AND-ing its complement, so the
        /// card never carries that flag.
        /// </summary>
        private void UpdateGearMightyCard(MightyCard mc, Gear gear, CardType cardType, StuffVisual visual = null)
        {
            MightyCard.AdditionalFlag additionalFlag = MightyCard.ComputeAdditionalFlag(gear);
            additionalFlag &= ~MightyCard.AdditionalFlag.Equipped;
            mc.SetCardData(gear, additionalFlag, cardType);
        }


        /// <summary>
        /// Cards are pooled across openings. The index walks the pool and creates new cards only
        /// while free slots remain, and each card is parented to the slot that matches its position
        /// in MightyCards. Once every slot is taken there is no card, and null is returned.
        /// </summary>
        private MightyCard InstantiateMightyCard()
        {
            MightyCard mightyCard = null;
            Transform transform = null;
            if(m_instantiatedCardsIndex>=m_instantiatedCards.Count)
            {
                // Once the pool is used up and every slot is taken, mightyCard stays null.
                if(m_instantiatedCardsIndex<CardSlots.Length)
                {
                    GameObject go = GameObject.Instantiate(MightyCardPrefab);
                    // Within one ResolveDrops, MightyCards.Count equals m_instantiatedCardsIndex,
                    // because both start at zero and grow together, so the slot matches the card's
                    // position.
                    transform = CardSlots[MightyCards.Count];
                    RectTransform parentRT = transform.GetComponent<RectTransform>();
                    RectTransform cardRT = go.GetComponent<RectTransform>();
                    GridLayoutGroup grid = parentRT.parent.GetComponent<GridLayoutGroup>();
                    // Scales the card so its width fills a grid cell: a 200-wide cell and a
                    // 400-wide card give a scale of 0.5.
                    cardRT.localScale = Vector3.one * grid.cellSize.x / cardRT.sizeDelta.x;
                    // New cards start hidden; OnCastCardTick shows each one when it is ejected.
                    go.SetActive(false);
                    mightyCard = go.GetComponent<MightyCard>();
                    MapCardRectTransform.Add(mightyCard, cardRT);
                    m_instantiatedCards.Add(mightyCard);

                }
            }
            else
            {
                mightyCard = m_instantiatedCards[m_instantiatedCardsIndex];
            }
            if(mightyCard==null)
            {
                return null;
            }
            if(transform==null)
            {
                transform = CardSlots[MightyCards.Count];
            }
            
            // worldPositionStays is false, so the card takes its local pose relative to the slot.
            // Unbuttonize drops any button left from a previous opening.
            mightyCard.gameObject.transform.SetParent(transform, false);
            mightyCard.Unbuttonize();
            
            MightyCards.Add(mightyCard);

            m_instantiatedCardsIndex++;

            return mightyCard;
        }
        /// <summary>
        /// Curves and duration for a card flying from EjectStart to its slot; curve values are used
        /// as interpolation factors over normalised time, and Duration must be above zero.
        /// </summary>
        [Serializable]
        public class EjectCardAnimationParameters 
        {
            public AnimationCurve PositionCurve;
            public AnimationCurve SizeCurve;
            public AnimationCurve AlphaCurve;
            public float Duration = 1.0f;
        }

        #region FlexibleFSM
        private MightyDropOpeningFSM m_FSM;

        /// <summary>
        /// Sequence of the opening. Handlers are named OnEnter, OnUpdate or OnLeave plus a
        /// DropOpeningStates member. Transitions happen by assigning State from updates, camera
        /// completion callbacks, animation events and the level-complete callback.
        /// </summary>
        private sealed class MightyDropOpeningFSM : FlexibleFSM
        {
            /// <summary>
            /// Hidden so the FSM is always built with its owner.
            /// </summary>
            private MightyDropOpeningFSM() : base() { }

            /// <summary>
            /// Creates one state per DropOpeningStates member and starts in Initialize.
            /// </summary>
            public MightyDropOpeningFSM(MightyDropOpening mightyDropOpening)
            {
                CreateStatesFromEnum(typeof(DropOpeningStates));
                InitialState = (int)DropOpeningStates.Initialize;

                m_mightyDropOpening = mightyDropOpening;
            }

            public override void ManualUpdate()
            {
                base.ManualUpdate();
            }

            public void OnAnimationEvent(string eventName)
            {
                // The SpawnPlayer event shows the chest's landing VFX and jumps straight to the
                // chest zoom. The ChestOpened event plays the opening VFX and starts ejecting
                // cards. Any other name, or a name arriving in another state, is ignored.
                switch ((DropOpeningStates)State)
                {
                    case DropOpeningStates.SpawnPlayer:
                        if (eventName == "SpawnPlayer")
                        {

                            m_mightyDropOpening.GatchaChest_VFX_Felt.SetActive(true);
                            m_mightyDropOpening.GatchaChest_VFX_Felt_Component.ActivateVFX();
                            State = (int)DropOpeningStates.Transition_ZoomOnChest;
                        }
                        break;
                    case DropOpeningStates.OpenChest:
                        if (eventName == "ChestOpened")
                        {
                            m_mightyDropOpening.GatchaChest_VFX_Opening.SetActive(true);
                            m_mightyDropOpening.GatchaChest_VFX_Opening_Component.ActivateVFX();

                            State = (int)DropOpeningStates.CastCards;
                        }
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// The chest and altar receive the same trigger so their animations stay in step.
            /// </summary>
            private void StartAnimationOnGatchaObjects(string trigger)
            {
                m_mightyDropOpening.GatchaChestAnimator.SetTrigger(trigger);
                m_mightyDropOpening.GatchaAltarAnimator.SetTrigger(trigger);
            }

            /// <summary>
            /// Overwrites OnAnimationComplete even when endDelegate is null. When two camera
            /// triggers start together, the one with the callback must go last, as in
            /// Transition_FromHome and Transition_VictoryFinalCamera. Layer 1 carries the retry and
            /// next button animations.
            /// </summary>
            private void StartAnimationOnCamera(string trigger, OnAnimationCompleteDelegate endDelegate = null, int layer = 0)
            {
                OnAnimationComplete = endDelegate;
                MightyMenuSystem.Instance.SetTriggerOnAnimators(trigger, layer);
            }

            #region Callbacks

            #region miscellaneous
            /// <summary>
            /// Drops are resolved before anything is shown, so the cards exist by the time
            /// CastCards runs; the scene appears with the tap button, skip button and card layout
            /// hidden.
            /// </summary>
            private void OnEnterInitialize()
            {
                m_mightyDropOpening.ResolveDrops();
                
                m_mightyDropOpening.OnInitialized();

                m_mightyDropOpening.GatchaScene3D.SetActive(true);
                m_mightyDropOpening.FullScreenTapButton.gameObject.SetActive(false);
                m_mightyDropOpening.SkipButton.gameObject.SetActive(false);
                m_mightyDropOpening.CardsLayout.SetActive(false);
            }
            /// <summary>
            /// Leaves Initialize on its first update, after preparing the level-complete resource
            /// UI when that flow is active.
            /// </summary>
            private void OnUpdateInitialize()
            {
                if (m_mightyDropOpening.ShouldShowLevelComplete)
                {
                    m_mightyDropOpening.m_levelCompleteUI.InitializeResourcesUIBeforeFlow();
                }
                State = (int)DropOpeningStates.Transition_FromHome;
            }
            #endregion

            #region Transition_FromHome
            /// <summary>
            /// The chest stays hidden until SpawnPlayer drops it in.
            /// </summary>
            private void OnEnterTransition_FromHome()
            {
                m_mightyDropOpening.GatchaChest.SetActive(false);
                StartAnimationOnCamera("DropOpening_HideRetryNextButton",null,1);
                StartAnimationOnCamera("DropOpening_Start",OnTransition_FromHomeComplete);
            }

            private void OnTransition_FromHomeComplete()
            {
                State = (int)DropOpeningStates.WaitFadeOut;
                OnAnimationComplete = null;
            }

            /// <summary>
            /// Waits for the initial fade's onClosing callback before spawning.
            /// </summary>
            private void OnUpdateWaitFadeOut()
            {
                if (m_mightyDropOpening.m_fadeOutComplete)
                {
                    State = (int)DropOpeningStates.SpawnPlayer;
                }
            }
            #endregion

            #region SpawnPlayer
            private void OnEnterSpawnPlayer()
            {
                MightyMenuSystem.Instance.Player.VisualComponent.StartSpawn();
                m_mightyDropOpening.StartVFXAfterTime(m_mightyDropOpening.Player_VFX_Fall, m_mightyDropOpening.Player_VFX_Fall_Component, m_mightyDropOpening.PlayerVFX_Fall_TimeTrigger);
                m_mightyDropOpening.GatchaChest.SetActive(true);
                StartAnimationOnGatchaObjects("StartFall");
            }

            /// <summary>
            /// The player is reparented every frame with local pose, which snaps it to the spawn
            /// point. With WaitAfterPlayerSpawn at 1.0, the state ends after a second unless the
            /// SpawnPlayer animation event moves it on earlier.
            /// </summary>
            private void OnUpdateSpawnPlayer()
            {
                MightyMenuSystem.Instance.Player.transform.SetParent(m_mightyDropOpening.PlayerSpawnPoint, false);

                if (ElapsedTimeInState > m_mightyDropOpening.WaitAfterPlayerSpawn)
                {
                    State = (int)DropOpeningStates.Show_LevelComplete;
                }
            }
            #endregion

            #region LevelComplete
            /// <summary>
            /// Passes straight through to Transition_Victory.
            /// </summary>
            private void OnEnterShow_LevelComplete()
            {
                State = (int)DropOpeningStates.Transition_Victory;
            }

            private void OnEnterTransition_Victory()
            {
                StartAnimationOnCamera("DropOpening_MoveToVictory",OnTransition_VictoryCompleted);
                if (m_mightyDropOpening.ShouldShowLevelComplete)
                {
                    m_mightyDropOpening.LevelCompleteText.SetActive(true);
                }
            }

            private void OnTransition_VictoryCompleted()
            {
                State = (int)DropOpeningStates.LevelComplete;
            }

            /// <summary>
            /// Without the level-complete flow the FSM ends this state itself; with it, the
            /// level-complete UI calls OnDungeonCompleteFlowEnded when its flow is done.
            /// </summary>
            private void OnEnterLevelComplete()
            {
                if (m_mightyDropOpening.ShouldShowLevelComplete)
                {
                    m_mightyDropOpening.m_levelCompleteUI.StartFlow();
                }
                else
                {
                    m_mightyDropOpening.m_FSM.OnDungeonCompleteFlowEnded();
                }
            }

            /// <summary>
            /// Throws unless the FSM is in LevelComplete, so it may only be called from that state,
            /// once per opening.
            /// </summary>
            public void OnDungeonCompleteFlowEnded()
            {
                if (State != (int)DropOpeningStates.LevelComplete)
                {
                    throw new Exception("invalid state change! " + DropOpeningStates.LevelComplete + " != " + (DropOpeningStates)State);
                }
                State = (int)DropOpeningStates.Transition_ZoomOnChest;
                m_mightyDropOpening.LevelCompleteText.SetActive(false);
            }
            #endregion

            #region SpawnChest
            /// <summary>
            /// Shows the chest and starts its fall on both gatcha animators.
            /// </summary>
            private void OnEnterChestFall()
            {
                m_mightyDropOpening.GatchaChest.SetActive(true);
                StartAnimationOnGatchaObjects("StartFall");
            }

            private void OnEnterTransition_ZoomOnChest()
            {
                StartAnimationOnCamera("DropOpening_ZoomOnChest",OnTransition_ZoomOnChestCompleted);
            }

            private void OnTransition_ZoomOnChestCompleted()
            {
                State = (int)DropOpeningStates.Transition_PlaceForOpening;
            }
            #endregion

            #region ValidateChest
            private void OnEnterTransition_PlaceForOpening()
            {
                StartAnimationOnCamera("DropOpening_PlaceForOpening",OnTransition_PlaceForOpeningCompleted);
            }

            /// <summary>
            /// Clears the callback after leaving the state, so a late camera completion cannot run
            /// it again.
            /// </summary>
            private void OnTransition_PlaceForOpeningCompleted()
            {
                State = (int)DropOpeningStates.OpenChest;
                OnAnimationComplete = null;
            }
            #endregion

            #region OpenChest
            /// <summary>
            /// Triggers the chest opening; the ChestOpened animation event then moves on to
            /// CastCards.
            /// </summary>
            private void OnEnterOpenChest()
            {
                StartAnimationOnGatchaObjects("StartOpen");
                m_mightyDropOpening.TutorialWatcherComponent.OnTutorialMilestoneReached();
            }
            #endregion

            #region CastCard

            /// <summary>
            /// Queues every card of this opening for ejection; a zero cooldown means the first card
            /// leaves on the next update.
            /// </summary>
            private void OnEnterCastCards()
            {
                m_mightyDropOpening.CardsLayout.SetActive(true);

                m_CastCards.Clear();
                m_UncastCards.Clear();

                foreach (MightyCard mc in m_mightyDropOpening.MightyCards)
                {
                    m_UncastCards.Add(mc);
                }
                m_CastTickRemainingCooldown = 0f;
            }

            public List<MightyCard> RevealedCards
            {
                get
                {
                    return m_RevealedCards;
                }
            }

            /// <summary>
            /// One card leaves every 0.33 s and each takes Duration to land. Five cards with
            /// Duration 1.0 start near 0, 0.33, 0.66, 0.99 and 1.32 s, so the last lands near 2.32
            /// s. The state ends once nothing is waiting or in flight, which with no cards is the
            /// first update.
            /// </summary>
            private void OnUpdateCastCards()
            {
                float dt = Time.deltaTime;
                m_CastTickRemainingCooldown -= dt;

                if (0.0f >= m_CastTickRemainingCooldown)
                {
                    OnCastCardTick();
                }

                // Iterates backwards so finished cards can be removed in place.
                for (int i = m_CastCards.Count - 1; i >= 0; --i)
                {
                    MightyCard mc = m_CastCards[i];
                    CardEjectAnimation eja = m_CardEjectAnimations[mc];
                    RectTransform rt = m_mightyDropOpening.MapCardRectTransform[mc];
                    if (eja.Animate(dt, ref rt))
                    {
                        m_CastCards.RemoveAt(i);
                        m_PlacedCards.Add(mc);
                    }
                }

                if (0 == m_UncastCards.Count && 0 == m_CastCards.Count)
                {
                    OnCardsPlaced();
                }
            }

            /// <summary>
            /// The cooldown resets to the full interval rather than carrying the overshoot, so
            /// ejections are at least 0.33 s apart, rounded up to whole frames.
            /// </summary>
            private void OnCastCardTick()
            {
                m_CastTickRemainingCooldown = c_CastTickCooldown;

                if (m_UncastCards.Count > 0)
                {
                    MightyCard mc = m_UncastCards[0];
                    m_UncastCards.RemoveAt(0);
                    RectTransform rt = m_mightyDropOpening.MapCardRectTransform[mc];

                    // Reparents the card to the opening root, keeping its world position, so the
                    // grid no longer positions it while it flies.
                    mc.transform.SetParent(m_mightyDropOpening.transform);

                    CardEjectAnimation eja = null;
                    // An animation is made once per card and reused in later openings, so the slot
                    // pose it holds is the one captured here, before the card first moves.
                    if(!m_CardEjectAnimations.ContainsKey(mc))
                    {
                        eja = new CardEjectAnimation(m_mightyDropOpening.EjectStart, rt, m_mightyDropOpening.m_ejectCardAnimationParameters);
                        m_CardEjectAnimations.Add(mc,eja);
                    }
                    else
                    {
                        eja = m_CardEjectAnimations[mc];
                    }
                    eja.Reset();
                    // Applies the t = 0 pose before the card is shown, so it does not appear for a
                    // frame at its slot.
                    eja.Animate(0f,ref rt);
                    mc.gameObject.SetActive(true);
                    m_CastCards.Add(mc);
                }
            }

            private void OnCardsPlaced()
            {
                State = (int)DropOpeningStates.PlacePlayerForOpenedChest;
            }
            #endregion

            #region OpenedChestFromCards

            /// <summary>
            /// Snaps the player to the opened-chest spot, then goes straight to the unzoom.
            /// </summary>
            private void OnEnterPlacePlayerForOpenedChest()
            {
                MightyMenuSystem.Instance.Player.transform.SetParent(m_mightyDropOpening.PlayerChestOpenedSpot, false);
                State = (int)DropOpeningStates.Transition_UnzoomFromChest;
            }

            private void OnEnterTransition_UnzoomFromChest()
            {
                StartAnimationOnCamera("DropOpening_UnzoomFromChest", OnTransition_UnzoomFromChestCompleted);
            }

            private void OnTransition_UnzoomFromChestCompleted()
            {
                State = (int)DropOpeningStates.RevealCards;
                OnAnimationComplete = null;
            }
            #endregion
            #region RevealCards

            /// <summary>
            /// Starts the reveal of each placed card; each card reports back through
            /// OnCardRevealed.
            /// </summary>
            private void OnEnterRevealCards()
            {
                MightyCard.OnCardRevealedDelegate onRevealCard = OnCardRevealed;
                foreach (MightyCard mc in m_PlacedCards)
                {
                    mc.RevealCard(onRevealCard);
                }
            }

            /// <summary>
            /// Waits until every placed card has reported its reveal, then gives rotation control
            /// to the player.
            /// </summary>
            private void OnUpdateRevealCards()
            {

                if (m_PlacedCards.Count > 0)
                {
                    return;
                }

                EnablePlayerRotationInput();

                State = (int)DropOpeningStates.Transition_VictoryFinalCamera;
            }

            /// <summary>
            /// Throws for a card that is not placed, so a card reported twice is rejected. A
            /// revealed card switches to Full and has its button enabled when it has one, which
            /// unlocks the gear popup on gear cards.
            /// </summary>
            private void OnCardRevealed(MightyCard mc)
            {
                if (!m_PlacedCards.Contains(mc))
                {
                    throw new ArgumentOutOfRangeException("card not in PlacedCards");
                }

                mc.CardType = CardType.Full;
                mc.RefreshCardVisual();

                Button button = mc.Button;
                if (null != button)
                {
                    button.enabled = true;
                }

                m_PlacedCards.Remove(mc);
                m_RevealedCards.Add(mc);
            }

            private void EnablePlayerRotationInput()
            {
                MightyMenuSystem.Instance.SetRotationControllerTarget(MightyMenuSystem.Instance.Player);
            }

            private void DisablePlayerRotationInput()
            {
                MightyMenuSystem.Instance.SetRotationControllerTarget(null);
            }

            /// <summary>
            /// Gives rotation control to the player and shows the skip button, wired to the final
            /// camera move.
            /// </summary>
            private void OnEnterWaitInput_CardsDone()
            {
                EnablePlayerRotationInput();

                m_mightyDropOpening.SkipButton.gameObject.SetActive(true);

                m_mightyDropOpening.SkipButton.onClick.RemoveAllListeners();
                m_mightyDropOpening.SkipButton.onClick.AddListener(OnSkipButtonReleased);
                m_mightyDropOpening.TutorialWatcherComponent.OnTutorialMilestoneReached();
            }

            private void OnLeaveWaitInput_CardsDone()
            {
                m_mightyDropOpening.SkipButton.onClick.RemoveAllListeners();
                m_mightyDropOpening.SkipButton.gameObject.SetActive(false);
            }

            private void OnSkipButtonReleased()
            {
                MightyMenuSystem.Instance.MainMenuAudio.PlayButtonReleased(false);
                OnMoveToVictoryScreen();
            }

            private void OnMoveToVictoryScreen()
            {
                State = (int)DropOpeningStates.Transition_VictoryFinalCamera;
            }
            #endregion

            #region Transition_VictoryFinalCamera
            /// <summary>
            /// Refreshes the currency display after the credits from ResolveDrops; the retry and
            /// next animation starts first so that the final camera callback is the one kept.
            /// </summary>
            private void OnEnterTransition_VictoryFinalCamera()
            {
                MightyMenuSystem.Instance.UpdateCurrencyUI();
                if (m_mightyDropOpening.ShouldShowLevelComplete)
                {
                    StartAnimationOnCamera("DropOpening_ShowRetryNextButton", null, 1);
                }
                StartAnimationOnCamera("DropOpening_Final",OnTransition_FinalCameraCompleted);
            }

            private void OnTransition_FinalCameraCompleted()
            {
                State = (int)DropOpeningStates.Done;
            }
            #endregion

            #region Done

            /// <summary>
            /// Unregistering from the menu system stops ManualUpdate from reaching the FSM.
            /// </summary>
            private void OnEnterDone()
            {
                m_mightyDropOpening.TutorialWatcherComponent.OnTutorialMilestoneReached();
                m_mightyDropOpening.OnLeaveDropOpening();
                if(m_mightyDropOpening.ShouldShowLevelComplete)
                {
                    m_mightyDropOpening.LevelCompleteText.SetActive(true);
                }
            }
            #endregion

            #endregion

            /// <summary>
            /// Member order does not set the flow, because each handler assigns the next state
            /// explicitly; that is why WaitFadeOut sits last yet runs right after
            /// Transition_FromHome.
            /// </summary>
            private enum DropOpeningStates : int
            {
                Initialize = 0,
                Transition_FromHome,
                SpawnPlayer,
                Show_LevelComplete,
                Transition_Victory,
                LevelComplete,
                Transition_ZoomOnChest,
                Transition_PlaceForOpening,
                OpenChest,
                CastCards,
                PlacePlayerForOpenedChest,
                Transition_UnzoomFromChest,
                RevealCards,
                WaitInput_CardsDone,
                Transition_VictoryFinalCamera,
                Done,
                WaitFadeOut,
            }
            
            public delegate void OnAnimationCompleteDelegate();
            /// <summary>
            /// Pending camera completion callback, set by StartAnimationOnCamera and run by
            /// OnCameraAnimatorStateComplete.
            /// </summary>
            public OnAnimationCompleteDelegate OnAnimationComplete;

            private MightyDropOpening m_mightyDropOpening;

            /// <summary>
            /// A card moves from uncast to cast when ejected, to placed when it lands, and to
            /// revealed when its reveal reports back.
            /// </summary>
            private List<MightyCard> m_UncastCards = new List<MightyCard>();
            private List<MightyCard> m_CastCards = new List<MightyCard>();
            private List<MightyCard> m_PlacedCards = new List<MightyCard>();
            private List<MightyCard> m_RevealedCards = new List<MightyCard>();
            /// <summary>
            /// Eject animations cached per card and kept across openings.
            /// </summary>
            private Dictionary<MightyCard,CardEjectAnimation> m_CardEjectAnimations = new Dictionary<MightyCard, CardEjectAnimation>();

            private const string c_TriggerTransition_FromHome = "DropOpening_Start";
            private const string c_TriggerTransition_ZoomOnChest = "DropOpening_ZoomOnChest";
            private const string c_TriggerTransition_PlaceForOpening = "DropOpening_PlaceForOpening";
            private const string c_TriggerTransition_UnzoomFromChest = "DropOpening_UnzoomFromChest";
            private const string c_TriggerTransition_Victory = "DropOpening_MoveToVictory";
            private const string c_TriggerTransition_VictoryFinalCamera = "DropOpening_Final";
            private const string c_TriggerTransition_HideRetryNextButton = "DropOpening_HideRetryNextButton";
            private const string c_TriggerTransition_ShowRetryNextButton = "DropOpening_ShowRetryNextButton";

            private const string c_StartFallTrigger = "StartFall";
            private const string c_StartOpenTrigger = "StartOpen";

            /// <summary>
            /// Seconds between two card ejections.
            /// </summary>
            private const float c_CastTickCooldown = 0.33f;
            private float m_CastTickRemainingCooldown = 0f;

            /// <summary>
            /// Moves a card between two pose snapshots taken at construction, using curve values as
            /// interpolation factors.
            /// </summary>
            private class CardEjectAnimation
            {
                /// <summary>
                /// Copies world position and scale by value, so later moves of the source or target
                /// leave the animation unchanged.
                /// </summary>
                struct RectTransformPositionAndSize
                {
                    public Vector3 position;
                    public Vector2 localScale;

                    public RectTransformPositionAndSize(RectTransform rectTransform)
                    {
                        position = rectTransform.position;
                        localScale = rectTransform.localScale;
                    }
                }

                private RectTransformPositionAndSize RecSourceCopy;
                private RectTransformPositionAndSize RecTargetCopy;
                private EjectCardAnimationParameters AnimationParameters;

                private float Timer;
                private float InvertDuration = 1f;

                public CardEjectAnimation(RectTransform rectTransformSource, RectTransform rectTransformTarget, EjectCardAnimationParameters animParam)
                {
                    if (animParam.Duration <= 0)
                    {
                        throw new Exception("Duration must be strictly positive!");
                    }
                    RecSourceCopy = new RectTransformPositionAndSize(rectTransformSource);
                    RecTargetCopy = new RectTransformPositionAndSize(rectTransformTarget);
                    // Stored as a reciprocal; the check above keeps it finite.
                    InvertDuration = 1.0f / animParam.Duration;
                    AnimationParameters = animParam;
                }

                public void Reset()
                {
                    Timer = 0.0f;
                }

                /// <summary>
                /// t is Timer / Duration clamped to 0..1. With Duration 1.0 and 0.4 s elapsed, t =
                /// 0.4, and each curve's value at 0.4 blends source and target; Vector3.Lerp clamps
                /// that value too. Returns true once t reaches 1.
                /// </summary>
                public bool Animate(float dt, ref RectTransform rectTransform)
                {
                    Timer += dt;

                    float t = Mathf.Clamp01(Timer * InvertDuration);

                    float valueSize = AnimationParameters.SizeCurve.Evaluate(t);
                    rectTransform.localScale = Vector3.Lerp(RecSourceCopy.localScale, RecTargetCopy.localScale, valueSize);

                    float valuePosition = AnimationParameters.PositionCurve.Evaluate(t);
                    rectTransform.position = Vector3.Lerp(RecSourceCopy.position, RecTargetCopy.position, valuePosition);

                    return (t >= 1);
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the live list, so its contents change with the next opening.
        /// </summary>
        public List<MightyCard> MightyCardButtons
        {
            get
            {
                return MightyCards;
            }
        }

        /// <summary>
        /// Returns the live list of the current opening's gears, replaced on the next opening.
        /// </summary>
        public List<Gear> CollectedGears
        {
            get
            {
                return m_collectedGears;
            }
        }

        /// <summary>
        /// Created with the component; Start, OpenChest, WaitInput_CardsDone and Done report
        /// milestones to it.
        /// </summary>
        [NonSerialized] private MightyTutorialWatcherComponent m_tutorialWatcherComponent = new MightyTutorialWatcherComponent();
        public MightyTutorialWatcherComponent TutorialWatcherComponent { get { return m_tutorialWatcherComponent; } }

    }

    
}
