/*
 * Runs the end-of-level screen. OpenRewardPack records the player's gold, experience and level,
 * credits the reward pack to the profile, then sets the HUD counters back to the old values so the
 * screen can count them up. StartLevelComplete builds the objectives panel and a nested state
 * machine, and StartFlow registers for manual updates and starts that machine. The machine reveals
 * objective buttons one at a time, counts gold and then experience up in fixed ticks while queuing
 * level-up popups, waits for the popup to settle, may wait for Next, and then invokes the end
 * callback. StartLevelComplete must come before both StartFlow and OpenRewardPack, and
 * OpenRewardPack must come before the experience count.
 */
using Rendavio;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class LevelCompleteUI : MonoBehaviour, IManualUpdatable
    {
        [SerializeField]
        private GameObject StoryObjectivesPrefab;
        [SerializeField]
        private Transform ObjectivesTransform;

        [HeaderAttribute("Rewards")]
        [SerializeField] private Transform RewardsLayout;
        [SerializeField] private Sprite m_rewardIconExperience;
        [SerializeField] private Sprite m_rewardIconSoftCurrency;
        [SerializeField] private Sprite m_rewardIconHardCurrency;
        [SerializeField] private GameObject m_rewardPrefab;
        
        [SerializeField] private Button m_nextButton;

        /// <summary>
        /// Set by StartLevelComplete. OpenRewardPack reads its experience and currency amounts, so
        /// it must be assigned before that call.
        /// </summary>
        [NonSerialized] public RewardPack RewardPack;
        /// <summary>
        /// Values recorded in OpenRewardPack before the profile is credited, and the starting
        /// points of the count-ups. The experience animation also moves m_oldLevel forward as
        /// levels are crossed.
        /// </summary>
        private uint m_oldGold;
        private uint m_oldHard;
        private uint m_oldExp;
        private uint m_oldLevel;
        /// <summary>
        /// Gained amounts copied from the reward pack in OpenRewardPack. The gold and experience
        /// states count these up and show them in the reward rows.
        /// </summary>
        private uint m_collectedSoftCurrency;
        private uint m_collectedHard;
        private uint m_collectedExperience;

        [NonSerialized] public MenuStoryQuestObjectives m_menuStoryQuestObjectives;
        /// <summary>
        /// Filled by SetupObjectives from the current level's quest. Its count decides how many
        /// objective buttons the reveal state shows.
        /// </summary>
        [NonSerialized] public List<StoryObjective> StoryObjectives;

        /// <summary>
        /// Assigned only in OpenRewardPack. InitializeResourcesUIBeforeFlow and the experience
        /// count-up both dereference it.
        /// </summary>
        private MightyPlayerProfile PlayerProfile;
        private DungeonCompleteFSM m_dungeonCompleteFSM;
        /// <summary>
        /// Invoked from OnFlowEnded once the machine enters Done.
        /// </summary>
        private Action m_endCallback;

        /// <summary>
        /// Prepares the screen without animating. The objective buttons start hidden and disabled,
        /// the machine sits in Idle, and Next is disabled. InstantiateStoryObjectives must run
        /// before SetupObjectives because SetupObjectives refreshes the panel it creates.
        /// </summary>
        public void StartLevelComplete(RewardPack rewardPack, Action endCallback)
        {
            RewardPack = rewardPack;
            m_endCallback = endCallback;
            InstantiateStoryObjectives();
            // The constructor throws if the menu system does not exist yet, and it caches the menu
            // system's level-up popup.
            m_dungeonCompleteFSM = new DungeonCompleteFSM(this);
            m_dungeonCompleteFSM.Start();
            SetupObjectives();
            m_nextButton.enabled = false;
        }

        /// <summary>
        /// Registration lets the menu system call ManualUpdate, which forwards to the machine. The
        /// machine must already exist, so StartLevelComplete comes first.
        /// </summary>
        public void StartFlow()
        {
            MightyMenuSystem.Instance.RegisterUpdatable(this);
            m_dungeonCompleteFSM.StartFlow();
        }

        /// <summary>
        /// Reached from the Done state. The screen unregisters from manual updates before running
        /// the callback.
        /// </summary>
        private void OnFlowEnded()
        {
            MightyMenuSystem.Instance.UnregisterUpdatable(this);
            m_endCallback?.Invoke();
        }

        public void ManualUpdate()
        {
            m_dungeonCompleteFSM.ManualUpdate();
        }

        /// <summary>
        /// Runs the end-of-level animation. States follow the enum order, except that
        /// WaitForLevelUpToStabilize goes straight to Done after any level-up, which skips the Next
        /// wait. The level-up has already hidden the screen by then.
        /// </summary>
        private sealed class DungeonCompleteFSM : FlexibleFSM
        {
            /// <summary>
            /// Seconds between revealing two objective buttons. The countdown starts at zero, so
            /// the first button appears on the first update.
            /// </summary>
            private const float c_objectiveRevealTickDuration = 0.33f;

            enum DungeonCompleteStates
            {
                Idle,
                Show_ObjectivesCompleted,
                Animate_ReceivedCoins,
                Animate_ReceivedExperience,
                WaitForLevelUpToStabilize,
                WaitForObjectivesPopupInput,
                Done
            };

            private LevelCompleteUI m_levelCompleteUI;
            private LevelUpPopup m_levelUpPopup;
            private int m_currentObjectiveButtonIndex;
            private float m_timeRemainingBeforeObjectiveButtonReveal;
            private float m_resourceAmountPerTick;
            private float m_temporaryResourceCounter;
            private float m_remainingResourceToDistribute;
            private float m_remainingTimeBeforeResourceDistributionTick;
            private uint m_targetResourceAmount;
            private UpdateResourceCounter m_updateResourceCounterDelegate;

            public DungeonCompleteFSM(LevelCompleteUI dungeonCompleteFlow)
            {
                if (!MightyMenuSystem.IsCreated())
                {
                    throw new Exception("MightyMenuSystem not created!");
                }

                CreateStatesFromEnum(typeof(DungeonCompleteStates));
                InitialState = (int)DungeonCompleteStates.Idle;

                m_levelCompleteUI = dungeonCompleteFlow;

                m_levelUpPopup = MightyMenuSystem.Instance.LevelUpPopup;
            }

            /// <summary>
            /// Each resource counts up in 15 ticks spread over 1.2 seconds, so one tick lasts 1.2 /
            /// 15 = 0.08 s.
            /// </summary>
            static float s_ResourceDistributionDuration = 1.2f;
            static int s_NbResourceDistributionTicks = 15;
            static float s_ResourceDistributionTickDuration = s_ResourceDistributionDuration / s_NbResourceDistributionTicks;

            /// <summary>
            /// Listeners are cleared first, so a reused button calls only this machine's handler.
            /// </summary>
            public void StartFlow()
            {
                m_levelCompleteUI.m_nextButton.onClick.RemoveAllListeners();
                m_levelCompleteUI.m_nextButton.onClick.AddListener(OnPopupNextTapped);

                State = (int)DungeonCompleteStates.Show_ObjectivesCompleted;
            }

            #region ObjectivesCompleted

            private void OnEnterShow_ObjectivesCompleted()
            {
                m_levelCompleteUI.gameObject.SetActive(true);
            }

            private void OnUpdateShow_ObjectivesCompleted()
            {
                m_timeRemainingBeforeObjectiveButtonReveal -= Time.deltaTime;
                if (m_timeRemainingBeforeObjectiveButtonReveal <= 0.0f)
                {
                    RevealObjectiveButton(m_currentObjectiveButtonIndex);

                    // Leaves after revealing the last objective. When StoryObjectives is null,
                    // only index 0 is revealed before leaving. An empty list also leaves after
                    // revealing index 0.
                    if (m_levelCompleteUI.StoryObjectives == null || m_currentObjectiveButtonIndex >= m_levelCompleteUI.StoryObjectives.Count - 1)
                    {
                        State = (int)DungeonCompleteStates.Animate_ReceivedCoins;
                    }
                    else
                    {
                        m_currentObjectiveButtonIndex++;
                        // Adding rather than assigning carries over any overshoot from a long
                        // frame. This keeps the reveals on a 0.33 s rhythm on average.
                        m_timeRemainingBeforeObjectiveButtonReveal += c_objectiveRevealTickDuration;
                    }
                }
            }

            /// <summary>
            /// Only activates the button. The buttons stay non-interactive until the Next-input
            /// state enables them.
            /// </summary>
            private void RevealObjectiveButton(int storyObjectiveIndex)
            {
                m_levelCompleteUI.m_menuStoryQuestObjectives.ObjectiveButtons[storyObjectiveIndex].gameObject.SetActive(true); ;
            }

            #endregion

            #region WaitForObjectivesPopupInput

            /// <summary>
            /// Objective buttons become interactive only here, together with Next. This is the only
            /// state in which OnPopupNextTapped advances the machine.
            /// </summary>
            private void OnEnterWaitForObjectivesPopupInput()
            {
                m_levelCompleteUI.m_menuStoryQuestObjectives.EnableButtons();

                m_levelCompleteUI.m_nextButton.enabled = true;
            }

            /// <summary>
            /// Leaving this state also hides the whole end-of-level screen before Done runs the
            /// callback.
            /// </summary>
            private void OnLeaveWaitForObjectivesPopupInput()
            {
                MightyMenuSystem.Instance.HideToolTip();
                m_levelCompleteUI.m_nextButton.enabled = false;

                m_levelCompleteUI.gameObject.SetActive(false);
            }

            #endregion

            #region Reawrd

            /// <summary>
            /// Adds one reward row under RewardsLayout. The prefab's first child must carry an
            /// Image for the icon and its second child a Text for the amount, formatted as a big
            /// number.
            /// </summary>
            public void AddPrefab(Sprite rewardIcon, uint value)
            {
                var rewardGameobject = Instantiate(m_levelCompleteUI.m_rewardPrefab, m_levelCompleteUI.RewardsLayout, false);
                Transform icon = rewardGameobject.transform.GetChild(0);
                Image spriteIcon = icon.GetComponent<Image>();
                spriteIcon.sprite = rewardIcon;

                Transform valueTransform = rewardGameobject.transform.GetChild(1);
                Text textValue = valueTransform.GetComponent<Text>();
                textValue.text = Rendavio.NumberFormatter.Format(value, NumberFormatter.NumberFormat.BigNumber);
            }

            #endregion

            #region ResourcesDistribution

            /// <summary>
            /// Sets up a count-up from oldResourceAmount to oldResourceAmount +
            /// resourceAmountToDistribute in 15 equal float steps. For example, a gain of 30 gives
            /// 2 per tick. The timer starts at zero, so the first update ticks at once.
            /// </summary>
            private void InitializeResourceDistribution(uint oldResourceAmount, uint resourceAmountToDistribute, UpdateResourceCounter updateResourceCounterDelegate)
            {
                m_updateResourceCounterDelegate = updateResourceCounterDelegate;
                m_temporaryResourceCounter = oldResourceAmount;
                m_remainingResourceToDistribute = resourceAmountToDistribute;
                m_targetResourceAmount = oldResourceAmount + resourceAmountToDistribute;
                m_resourceAmountPerTick = m_remainingResourceToDistribute / s_NbResourceDistributionTicks;
                m_remainingTimeBeforeResourceDistributionTick = 0.0f;
            }

            /// <summary>
            /// Returns true on the frame the count finishes. Once the remainder is no more than one
            /// tick's worth, a last tick is forced in the same frame, and the delegate then
            /// receives the exact uint target. With 30 gained at 2 per tick, the 14th tick leaves
            /// 2, and the forced 15th tick brings the counter to old + 30. With nothing gained, the
            /// per-tick amount is 0, so the count finishes on the first update.
            /// </summary>
            private bool UpdateResourceDistribution(float dt)
            {
                m_remainingTimeBeforeResourceDistributionTick -= dt;
                if (m_remainingTimeBeforeResourceDistributionTick <= 0.0f)
                {
                    _ResourceDistributionTick();
                }

                if (m_remainingResourceToDistribute <= m_resourceAmountPerTick)
                {
                    // Setting the remainder to exactly one tick makes the forced tick leave it at
                    // zero.
                    m_remainingResourceToDistribute = m_resourceAmountPerTick;
                    _ResourceDistributionTick();
                    m_updateResourceCounterDelegate(m_targetResourceAmount, 0);

                    return true;
                }

                return false;
            }

            /// <summary>
            /// Moves the displayed value one step and resets the 0.08 s timer. Values are cut to
            /// uint only for the delegate; the float counter keeps the fraction.
            /// </summary>
            private void _ResourceDistributionTick()
            {
                m_remainingTimeBeforeResourceDistributionTick = s_ResourceDistributionTickDuration;
                m_temporaryResourceCounter += m_resourceAmountPerTick;
                m_remainingResourceToDistribute -= m_resourceAmountPerTick;
                m_updateResourceCounterDelegate((uint)m_temporaryResourceCounter, (uint)m_remainingResourceToDistribute);
            }

            /// <summary>
            /// Receives the displayed total and the amount still to hand out. Neither the gold
            /// handler nor the experience handler reads the second value.
            /// </summary>
            private delegate void UpdateResourceCounter(uint playerResourceValue, uint gainedValue);

            #endregion

            #region AnimateReceivedCoins

            /// <summary>
            /// The reward row shows the full gained amount at once, while the HUD counts up from
            /// the old gold.
            /// </summary>
            private void OnEnterAnimate_ReceivedCoins()
            {
                uint oldGold = m_levelCompleteUI.m_oldGold;
                uint collectedGold = m_levelCompleteUI.m_collectedSoftCurrency;
                AddPrefab(m_levelCompleteUI.m_rewardIconSoftCurrency, m_levelCompleteUI.m_collectedSoftCurrency);

                InitializeResourceDistribution(oldGold, collectedGold, UpdateGoldCounters);
            }

            private void UpdateGoldCounters(uint playerGold, uint gainedGold)
            {
                MightyMenuSystem.Instance.UpdateGoldCounter(playerGold);
            }

            private void OnUpdateAnimate_ReceivedCoins()
            {
                if (UpdateResourceDistribution(Time.deltaTime))
                {
                    State = (int)DungeonCompleteStates.Animate_ReceivedExperience;
                }
            }

            private void OnLeaveAnimate_ReceivedCoins()
            {
            }

            #endregion

            #region AnimateReceivedExperience

            /// <summary>
            /// Set when the experience count crosses any level. It decides whether the flow waits
            /// for Next afterwards.
            /// </summary>
            private bool m_anyLevelUp;

            private void OnEnterAnimate_ReceivedExperience()
            {
                m_anyLevelUp = false;
                uint oldExp = m_levelCompleteUI.m_oldExp;
                uint collectedExp = m_levelCompleteUI.m_collectedExperience;
                AddPrefab(m_levelCompleteUI.m_rewardIconExperience, m_levelCompleteUI.m_collectedExperience);

                InitializeResourceDistribution(oldExp, collectedExp, UpdateExperienceCounters);
            }

            /// <summary>
            /// Called with the running total, starting from the old experience. Each time the total
            /// reaches the current level's requirement, that requirement is taken from both the
            /// total and the target, the level rises, a popup is queued, the screen hides, and the
            /// counter restarts from the remainder. Example: at level 3 needing 100, with old 80
            /// and a gain of 45, the total reaches 101, level becomes 4, the counter resets to 1,
            /// the target drops from 125 to 25, and the count ends at 25. Levels stop at
            /// ExperiencePerLevel.Length.
            /// </summary>
            private void UpdateExperienceCounters(uint playerXP, uint gainedXP)
            {
                uint playerExperience = playerXP;

                ushort playerLevel = (ushort)m_levelCompleteUI.m_oldLevel;

                while (playerExperience >= m_levelCompleteUI.PlayerProfile.Experience.GetExperienceRequiredToLevelUp(playerLevel)
                    && playerLevel < MightyGlobalData.Instance.ExperiencePerLevel.Length)
                {
                    m_targetResourceAmount -= m_levelCompleteUI.PlayerProfile.Experience.GetExperienceRequiredToLevelUp(playerLevel);
                    playerExperience -= m_levelCompleteUI.PlayerProfile.Experience.GetExperienceRequiredToLevelUp(playerLevel);
                    playerLevel++;
                    // The popup throws if the same level is already queued. Because m_oldLevel
                    // carries progress between calls, each level here is higher than any queued
                    // before it in this flow.
                    m_levelUpPopup.LevelUp(playerLevel);
                    m_levelCompleteUI.gameObject.SetActive(false);
                    m_temporaryResourceCounter = playerExperience;
                    m_anyLevelUp = true;
                }

                // Keeping the level reached lets the next tick continue from it instead of
                // replaying the earlier level-ups. The target value passed at the end is rebased
                // by the experience consumed in level-ups.
                m_levelCompleteUI.m_oldLevel = playerLevel;

                MightyMenuSystem.Instance.UpdateExperienceCounter(playerExperience, m_levelCompleteUI.PlayerProfile.Experience.GetExperienceRequiredToLevelUp(playerLevel));
                MightyMenuSystem.Instance.UpdatePlayerLevelText(playerLevel);
            }

            private void OnUpdateAnimate_ReceivedExperience()
            {
                if (UpdateResourceDistribution(Time.deltaTime))
                {
                    MightyMenuSystem.Instance.UpdateExperienceUI();
                    State = (int)DungeonCompleteStates.WaitForLevelUpToStabilize;
                }
            }

            private void OnLeaveAnimate_ReceivedExperience()
            {
            }

            #endregion

            #region WaitForLevelUpToStabilize
            /// <summary>
            /// IsStable is true only when no levels are queued and the popup is hidden. This state
            /// therefore waits until every level-up popup has been dismissed before refreshing
            /// currencies.
            /// </summary>
            private void OnUpdateWaitForLevelUpToStabilize()
            {
                if (m_levelUpPopup.IsStable)
                {
                    MightyMenuSystem.Instance.UpdateCurrencyUI();
                    if (m_anyLevelUp)
                    {
                        State = (int)DungeonCompleteStates.Done;
                    }
                    else
                    {
                        State = (int)DungeonCompleteStates.WaitForObjectivesPopupInput;
                    }
                }
            }

            #endregion

            #region Done

            /// <summary>
            /// Handler for the Next button. Taps in any other state are ignored.
            /// </summary>
            public void OnPopupNextTapped()
            {
                if (State == (int)DungeonCompleteStates.WaitForObjectivesPopupInput)
                {
                    State = (int)DungeonCompleteStates.Done;
                }
            }

            private void OnEnterDone()
            {
                m_levelCompleteUI.OnFlowEnded();
            }

            #endregion
        }

        /// <summary>
        /// Builds the objectives panel as a child stretched over ObjectivesTransform, with anchors
        /// 0 to 1 and zero offsets. It then disables and hides every objective button so the reveal
        /// state can show them one by one. Throws if either serialized reference is unassigned.
        /// </summary>
        private void InstantiateStoryObjectives()
        {
            if (null == StoryObjectivesPrefab)
            {
                throw new Exception("No StoryObjectivesPrefab?");
            }

            if (null == ObjectivesTransform)
            {
                throw new Exception("no ObjectivesTransform?");
            }

            GameObject storyObjectivesInstance = Instantiate<GameObject>(StoryObjectivesPrefab);
            storyObjectivesInstance.transform.SetParent(ObjectivesTransform, false);
            RectTransform rectTransform = storyObjectivesInstance.GetComponent<RectTransform>();
            
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;

            m_menuStoryQuestObjectives = storyObjectivesInstance.GetComponent<MenuStoryQuestObjectives>();
            m_menuStoryQuestObjectives.DisableButtons();

            foreach (var button in m_menuStoryQuestObjectives.ObjectiveButtons)
            {
                button.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Leaves StoryObjectives unchanged when there is no current level or no quest.
        /// </summary>
        private void SetupObjectives()
        {
            LevelDescriptor levelDescriptor = MightyGlobalData.Instance.CurrentLevelDesc;

            if (levelDescriptor != null && levelDescriptor.Quest != null)
            {
                StoryObjectives = levelDescriptor.Quest.DungeonObjectives;

                m_menuStoryQuestObjectives.Refresh(levelDescriptor.CastleId, levelDescriptor.QuestIndex, levelDescriptor.CastleDifficulty, levelDescriptor.Quest.DungeonObjectives);
            }
        }

        /// <summary>
        /// Sets the HUD back to the recorded values, because OpenRewardPack has already credited
        /// the profile. The count-ups then start from these numbers.
        /// </summary>
        public void InitializeResourcesUIBeforeFlow()
        {
            MightyMenuSystem.Instance.UpdateGoldCounter(m_oldGold);
            MightyMenuSystem.Instance.UpdateExperienceCounter(m_oldExp, PlayerProfile.Experience.GetExperienceRequiredToLevelUp((ushort)m_oldLevel));
            MightyMenuSystem.Instance.UpdatePlayerLevelText((ushort)m_oldLevel);
        }

        /// <summary>
        /// The values are recorded before the profile is credited, so they are the pre-reward
        /// starting points of each count-up.
        /// </summary>
        public void OpenRewardPack()
        {
            PlayerProfile = MightyGlobalData.Instance.PlayerProfile;
            MightyMenuSystem mightyMenuSystem = MightyMenuSystem.Instance;

            m_oldGold = PlayerProfile.Resources.SoftCurrency;
            m_oldHard = PlayerProfile.Resources.HardCurrency;
            m_oldExp = PlayerProfile.Experience.CurrentExperience;
            m_oldLevel = PlayerProfile.Experience.CurrentLevel;

            m_collectedExperience = RewardPack.Experience;
            m_collectedSoftCurrency = RewardPack.Resources.SoftCurrency;
            m_collectedHard = RewardPack.Resources.HardCurrency;

            PlayerProfile.Experience.RewardExperience(m_collectedExperience);
            PlayerProfile.Resources.AddResources(RewardPack.Resources);

            // Unlocks the rewards for the levels crossed by this grant, from the old level to the
            // profile's new level.
            mightyMenuSystem.UnlockLevelUpRewards((int)m_oldLevel, (int)PlayerProfile.Experience.CurrentLevel);
            InitializeResourcesUIBeforeFlow();
        }
    }
}
