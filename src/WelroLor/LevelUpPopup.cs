/*
 * Shows level-up popups, one queued level at a time, each as a series of steps. LevelUp queues a
 * level and opens the popup if it is hidden. OnNextTapped moves through the current level's steps,
 * then to the next queued level, then hides the popup. For each level, Refresh asks the level-up
 * manager for rewards and builds one step per unlocked skill plus one step for all unlocked
 * features, or else a single rewards step. Each step first applies a layout that sets the popup's
 * height and disables listed objects, after restoring those the previous layout disabled.
 */
using Rendavio;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class LevelUpPopup : MonoBehaviour
    {
        private enum PopupConfigurationType
        {
            Default,
            NewSkill,
            Features
        }

        #region Configuration

        [SerializeField]
        private Color m_newFeatureNameColor = Color.yellow;

        [SerializeField] [Header("Configurations")]
        private PopupConfiguration m_configurationDefault = new PopupConfiguration();

        [SerializeField]
        private PopupConfiguration m_configurationNewSkill = new PopupConfiguration();

        [SerializeField] private PopupConfiguration m_configurationFeatures = new PopupConfiguration();

        #endregion

        #region References

        [SerializeField]
        private Text m_levelText;

        [SerializeField]
        private Transform m_rewardsLayout;

        [SerializeField]
        private GameObject m_rewardPrefab;

        [SerializeField]
        private Sprite m_rewardIconExperience;

        [SerializeField]
        private Sprite m_rewardIconSoftCurrency;

        [SerializeField]
        private Sprite m_rewardIconHardCurrency;

        [SerializeField]
        private GameObject m_newSkillPrefab;

        [SerializeField]
        private Transform m_newSkillRoot;

        [SerializeField]
        private Transform m_newFeaturesLayout;

        [SerializeField]
        private GameObject m_newFeatureTextPrefab;

        [SerializeField]
        private GameObject m_footer;

        [SerializeField]
        private RectTransform m_popupRectTransform;

        [SerializeField] [Header("Tutorial requirements:")] 
        private Button m_nextButton;

        #endregion

        private Action m_onDoneDelegate;
        /// <summary>
        /// The footer's active state, saved by Refresh and restored by HidePopup or when the popup
        /// is shown again.
        /// </summary>
        private bool m_footerActiveState = true;
        /// <summary>
        /// Maps each object disabled by the current layout to its activeInHierarchy before
        /// disabling. These are restored when the next layout is applied.
        /// </summary>
        private Dictionary<GameObject, bool> m_activityModifiedObjects = new Dictionary<GameObject, bool>();
        /// <summary>
        /// Steps left for the level on screen. Cleared on every Refresh.
        /// </summary>
        private Queue<LevelUpStep> m_remainingSteps = new Queue<LevelUpStep>();
        /// <summary>
        /// Levels waiting for the popup. The level on screen has already been dequeued.
        /// </summary>
        private Queue<uint> m_levelUps = new Queue<uint>();
        private string m_newFeatureNameColorHexa;
        [NonSerialized] private MightyTutorialWatcherComponent m_tutorialWatcherComponent= new MightyTutorialWatcherComponent();

        /// <summary>
        /// False while the popup is shown, even when the queue is empty. The end-of-level flow
        /// polls this before continuing.
        /// </summary>
        public bool IsStable => m_levelUps.Count == 0 && !gameObject.activeInHierarchy;

        public MightyTutorialWatcherComponent TutorialWatcherComponent { get => m_tutorialWatcherComponent; }
        public Button NextButton { get => m_nextButton; }

        /// <summary>
        /// Throws if the level is already waiting. The level shows at once when the popup is
        /// hidden; otherwise it waits until OnNextTapped runs out of steps. The tutorial is
        /// notified on every call, whether the level is queued or shown.
        /// </summary>
        public void LevelUp(uint level)
        {
            if (m_levelUps.Contains(level))
            {
                throw new Exception($"level {level} already in queue!");
            }

            m_levelUps.Enqueue(level);

            if(!gameObject.activeInHierarchy)
            {
                StartNextLevelUp();
            }

            TutorialWatcherComponent.OnTutorialMilestoneReached();      //Warn tutorial that player level up
        }

        private void StartNextLevelUp()
        {
            // No completion callback is passed, so HidePopup invokes nothing for levels shown from
            // the queue.
            uint newLevel = m_levelUps.Dequeue();
            ShowPopup(newLevel, null);
        }

        /// <summary>
        /// Each call replaces any pending onDone. The popup is active before Refresh builds and
        /// starts the steps, and the hex colour is ready for the feature step.
        /// </summary>
        public void ShowPopup(uint newLevel, Action onDone)
        {
            m_onDoneDelegate = onDone;
            m_newFeatureNameColorHexa = ColorUtility.ToHtmlStringRGB(m_newFeatureNameColor);
            // Shown again while up, the footer gets back its saved state first, so Refresh saves
            // that state again rather than the popup's own hiding.
            if (null != m_footer && gameObject.activeInHierarchy)
            {
                m_footer.SetActive(m_footerActiveState);
            }
            gameObject.SetActive(true);
            Refresh(newLevel);
            MightyMenuSystem.Instance.UpdateCurrencyUI();
        }

        /// <summary>
        /// Rewards come back through the passed containers; currencies is indexed by
        /// CurrencyID.Type. With two skills and one game mode, the queue holds skill, skill,
        /// features, so Next is tapped twice to reach the features step. Every step also repeats
        /// the currency rows.
        /// </summary>
        private void Refresh(uint newLevel)
        {
            if (null != m_footer)
            {
                // Saved before hiding, so HidePopup can restore it.
                m_footerActiveState = m_footer.activeInHierarchy;
                m_footer.SetActive(false);
            }

            m_levelText.text = newLevel.ToString();

            m_remainingSteps.Clear();

            MightyLevelUpManager levelUpManager = MightyMenuSystem.Instance.LevelUpManager;
            uint[] currencies = new uint[8];
            List<SkillData> unlockedSkills = new List<SkillData>();
            List<GameModeId> unlockedGameModes = new List<GameModeId>();
            levelUpManager.GetLevelUpRewards((int)newLevel, currencies, unlockedSkills, unlockedGameModes);

            bool newSkill = unlockedSkills.Count > 0;
            int newFeaturesCount = unlockedGameModes.Count;
            bool newFeature = newFeaturesCount > 0;

            if (newSkill || newFeature)
            {
                foreach (var skill in unlockedSkills)
                {
                    AddStep(new LevelUpStep_UnlockedSkill(this, PopupConfigurationType.NewSkill, currencies, skill));                    
                }

                if (newFeature)
                {
                    string[] featureNames = new string[newFeaturesCount];
                    for (int i = 0; i < newFeaturesCount; i++)
                    {
                        featureNames[i] = unlockedGameModes[i].ToString();
                    }
                    AddStep(new LevelUpStep_UnlockedFeatures(this, PopupConfigurationType.Features, currencies, featureNames));
                }
            }
            else
            {
                AddStep(new LevelUpStep_LevelRewards(this, PopupConfigurationType.Default, currencies));
            }

            StartNextStep();
        }

        private void AddStep(LevelUpStep step)
        {
            m_remainingSteps.Enqueue(step);
        }
        
        /// <summary>
        /// The callback is cleared after one call, so a later hide cannot fire it again. Objects
        /// disabled by the last layout are restored only when the next layout is applied, not here.
        /// </summary>
        public void HidePopup()
        {
            if(null != m_footer)
            {
                m_footer.SetActive(m_footerActiveState);
            }

            gameObject.SetActive(false);

            if (null != m_onDoneDelegate)
            {
                m_onDoneDelegate();
                m_onDoneDelegate = null;
            }
        }

        /// <summary>
        /// Order: remaining steps of this level, then the next queued level, then hide.
        /// </summary>
        public void OnNextTapped()
        {
            if (m_remainingSteps.Count > 0)
            {
                StartNextStep();
            }
            else if (m_levelUps.Count > 0)
            {
                StartNextLevelUp();
            }
            else
            {
                HidePopup();
            }
        }

        /// <summary>
        /// Throws when empty. Refresh always enqueues at least one step before calling this.
        /// </summary>
        private void StartNextStep()
        {
            if (m_remainingSteps.Count <= 0)
            {
                throw new Exception("No remaining steps!");
            }

            LevelUpStep step = m_remainingSteps.Dequeue();
            step.Start();
        }


        /// <summary>
        /// Base step that applies its layout. Subclasses call base.Start first and then fill their
        /// own content.
        /// </summary>
        abstract class LevelUpStep
        {
            protected LevelUpPopup m_levelUpPopup;

            public LevelUpStep(LevelUpPopup levelUpPopup, PopupConfigurationType popupConfiguration)
            {
                m_levelUpPopup = levelUpPopup;
                m_popupConfiguration = popupConfiguration;
            }

            private PopupConfigurationType m_popupConfiguration;

            public virtual void Start()
            {
                m_levelUpPopup.ApplyConfiguration(m_popupConfiguration);
            }
        }

        /// <summary>
        /// Maps the step kind to its serialized layout. Any other value throws.
        /// </summary>
        private void ApplyConfiguration(PopupConfigurationType popupConfiguration)
        {
            switch (popupConfiguration)
            {
                case PopupConfigurationType.Default:
                    ApplyConfiguration(ref m_configurationDefault);
                    break;
                case PopupConfigurationType.NewSkill:
                    ApplyConfiguration(ref m_configurationNewSkill);
                    break;
                case PopupConfigurationType.Features:
                    ApplyConfiguration(ref m_configurationFeatures);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("Unknown PopupConfigurationType : " + popupConfiguration);
            }
        }

        [Serializable]
        private struct PopupConfiguration
        {
            public float PopupAnchorMaxY;
            public GameObject[] DisabledObjects;
        }

        /// <summary>
        /// Keeps the horizontal anchor, sets the top anchor, and zeroes the offsets so the rect
        /// matches its anchors exactly. Dictionary.Add throws if an object appears twice in
        /// DisabledObjects.
        /// </summary>
        private void ApplyConfiguration(ref PopupConfiguration popupConfiguration)
        {
            ResetActivityModifiedObjects();

            float xMax = m_popupRectTransform.anchorMax.x;
            m_popupRectTransform.anchorMax = new Vector2(xMax, popupConfiguration.PopupAnchorMaxY);
            m_popupRectTransform.offsetMin = Vector2.zero;
            m_popupRectTransform.offsetMax = Vector2.zero;

            foreach (var disabledObject in popupConfiguration.DisabledObjects)
            {
                m_activityModifiedObjects.Add(disabledObject, disabledObject.activeInHierarchy);
                disabledObject.SetActive(false);
            }
        }

        /// <summary>
        /// Restores each object to the state recorded when it was disabled, then clears the record.
        /// </summary>
        private void ResetActivityModifiedObjects()
        {
            var enumerator = m_activityModifiedObjects.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var keyValuePair = enumerator.Current;
                keyValuePair.Key.SetActive(keyValuePair.Value);
            }

            m_activityModifiedObjects.Clear();
        }

        /// <summary>
        /// Shows the level's hard, soft and experience rewards, in that order, replacing the
        /// previous rows. A zero amount gets no row.
        /// </summary>
        private class LevelUpStep_LevelRewards : LevelUpStep
        {
            private uint m_experience;
            private uint m_softCurrency;
            private uint m_hardCurrency;

            public LevelUpStep_LevelRewards(LevelUpPopup levelUpPopup, PopupConfigurationType popupConfiguration, uint[] currencies) : base(levelUpPopup, popupConfiguration)
            {
                m_experience = currencies[(int)CurrencyID.Type.Experience];
                m_softCurrency = currencies[(int)CurrencyID.Type.SoftCurrency];
                m_hardCurrency = currencies[(int)CurrencyID.Type.HardCurrency];
            }

            public override void Start()
            {
                base.Start();

                TransformHelper.DestroyChildren(m_levelUpPopup.m_rewardsLayout);

                if (m_hardCurrency > 0)
                {
                    AddPrefab(m_levelUpPopup.m_rewardIconHardCurrency, m_hardCurrency);
                }

                if (m_softCurrency > 0)
                {
                    AddPrefab(m_levelUpPopup.m_rewardIconSoftCurrency, m_softCurrency);
                }

                if (m_experience > 0)
                {
                    AddPrefab(m_levelUpPopup.m_rewardIconExperience, m_experience);
                }
            }

            /// <summary>
            /// Each reward row needs an Image on its first child and a Text on its second.
            /// </summary>
            private void AddPrefab(Sprite rewardIcon, uint value)
            {
                var rewardGameobject = Instantiate(m_levelUpPopup.m_rewardPrefab, m_levelUpPopup.m_rewardsLayout, false);
                Transform icon = rewardGameobject.transform.GetChild(0);
                Image spriteIcon = icon.GetComponent<Image>();
                spriteIcon.sprite = rewardIcon;

                Transform valueTransform = rewardGameobject.transform.GetChild(1);
                Text textValue = valueTransform.GetComponent<Text>();
                textValue.text = Rendavio.NumberFormatter.Format(value, NumberFormatter.NumberFormat.BigNumber);
            }
        }

        /// <summary>
        /// Adds the skill card after the reward rows. The previous card is destroyed first, and the
        /// new one is fitted into m_newSkillRoot.
        /// </summary>
        private sealed class LevelUpStep_UnlockedSkill : LevelUpStep_LevelRewards
        {
            public SkillData m_skillData;

            public LevelUpStep_UnlockedSkill(LevelUpPopup levelUpPopup, PopupConfigurationType popupConfiguration, uint[] currencies, SkillData skill) : base(levelUpPopup, popupConfiguration, currencies)
            {
                m_skillData = skill;
            }

            public override void Start()
            {
                base.Start();

                TransformHelper.DestroyChildren(m_levelUpPopup.m_newSkillRoot);
                GameObject skillGameObject = Instantiate<GameObject>(m_levelUpPopup.m_newSkillPrefab);
                skillGameObject.transform.SetParent(m_levelUpPopup.m_newSkillRoot, false);
                UITools.FitToParentHomothetically(skillGameObject, m_levelUpPopup.m_newSkillRoot.gameObject);

                SkillDisplay skillDisplay = skillGameObject.GetComponent<SkillDisplay>();
                skillDisplay.Refresh(m_skillData);
            }
        }

        /// <summary>
        /// {0} takes the hex colour from ShowPopup, which has no leading '#', and {1} takes the
        /// game mode name from ToString.
        /// </summary>
        const string c_newFeatureTextFormat = @"<color=#{0}>{1}</color> Unlocked";

        private sealed class LevelUpStep_UnlockedFeatures : LevelUpStep_LevelRewards
        {
            string[] m_featureNames;

            public LevelUpStep_UnlockedFeatures(LevelUpPopup levelUpPopup, PopupConfigurationType popupConfiguration, uint[] currencies, string[] featureNames) : base(levelUpPopup, popupConfiguration, currencies)
            {
                // Copies the array, so later changes to the caller's array do not alter this step.
                m_featureNames = (string[])featureNames.Clone();
            }

            public override void Start()
            {
                base.Start();

                // Writes one text line per feature, replacing the previous lines.
                TransformHelper.DestroyChildren(m_levelUpPopup.m_newFeaturesLayout);

                foreach (var featureName in m_featureNames)
                {
                    GameObject featureTextGameObject = Instantiate(m_levelUpPopup.m_newFeatureTextPrefab, m_levelUpPopup.m_newFeaturesLayout, false);
                    Text textValue = featureTextGameObject.GetComponent<Text>();
                    textValue.text = string.Format(c_newFeatureTextFormat, m_levelUpPopup.m_newFeatureNameColorHexa, featureName);
                }
            }
        }
    }
}
