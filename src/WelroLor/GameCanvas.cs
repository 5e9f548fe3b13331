/*
 * Builds the in-game HUD and wires it to the player and the game systems. Awake instantiates the
 * skill button group under its base transform. Initialize then fills the player info, sets up the
 * skill buttons, registers the player's skill, health and alteration watchers plus the currency
 * watcher, hands child CommandsEmitters to the player, and marks the canvas initialized.
 * ManualUpdate drives each HUD piece only after that flag is set, and subclasses extend the
 * virtual watcher hooks.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    ///
    /// This class is to handle classes by game mode
    /// 
    public class GameCanvas : MonoBehaviourExtended
    {
        [Header("UI Prefabs")]
        [SerializeField] protected GameObject m_SkillButtonGroupPrefab;

        [Header("UI Elements")]
        [SerializeField] protected HealthBar m_PlayerHealthBar;

        [SerializeField] protected CurrencyCounter m_CurrencyCounter;

        protected SkillButtonGroup m_SkillButtonGroup;
        [SerializeField] protected Transform m_skillButtonGroupBaseTransform;

        [SerializeField] protected AlterationCoordinator m_AfflictionCoordinator;

        /// <summary>
        /// Set at the end of Initialize; ManualUpdate and ResetGUI do nothing until then.
        /// </summary>
        protected bool m_IsInitialized = false;
        public bool IsInitialized { get { return m_IsInitialized; } }

        /// <summary>
        /// Filled by MightyGlobalData in Initialize; its equipped skills decide which buttons
        /// receive data.
        /// </summary>
        WelroLorPlayerInfo m_gamePlayerInfo = new WelroLorPlayerInfo();

        void Awake()
        {
            var skillButtonGroupGO = GameObject.Instantiate(m_SkillButtonGroupPrefab);
            // Passing false keeps the prefab's local layout relative to the new parent instead of
            // preserving its world position.
            skillButtonGroupGO.transform.SetParent(m_skillButtonGroupBaseTransform, false);
            m_SkillButtonGroup = skillButtonGroupGO.GetComponent<SkillButtonGroup>();
        }

        void Start()
        {
        }

        /// <summary>
        /// Initialize HUD and callbacks for player and other systems. Only once
        /// </summary>
        public void Initialize()
        {
            // Player info must be refreshed before the skill buttons are initialized, because the
            // buttons read its EquippedSkills.
            MightyGlobalData.Instance.UpdateGamePlayerInfo(m_gamePlayerInfo);
            InitializeSkillButtons(m_gamePlayerInfo.EquippedSkills);

            HumanGamePlayer player = WelroLorEntitiesManager.Instance.HumanPlayer;
            // Without a human player, the character watchers and command emitters are skipped, but
            // the profile and game-system watchers are still registered and the canvas is still
            // marked initialized.
            if (player != null)
            {
                InitializeCharacterWatchers(player);

                // Passing true includes inactive children, so emitters on hidden HUD parts are
                // also handed to the player.
                var commands = GetComponentsInChildren<CommandsEmitter>(true);
                player.AddCommandsEmitter(commands);
            }

            InitializePlayerProfileWatchers();
            InitializeGameSystemWatchers();
            
            m_IsInitialized = true;
        }

        protected void InitializeSkillButtons(SkillData[] skills)
        {
            // Stops at the shorter of the two arrays: 6 skills and 4 buttons initialize buttons 0
            // to 3, and the extra skills get no button.
            for (int i = 0; i < skills.Length && i < m_SkillButtonGroup.SkillButtons.Length; ++i)
            {
                var skillData = skills[i];
                var skillButton = m_SkillButtonGroup.SkillButtons[i];

                skillButton.Initialize(i, skillData);
            }            
        }


        /// <summary>
        /// Initialize mighty callbacks for HUD
        /// </summary>
        /// <param name="character"></param>
        protected virtual void InitializeCharacterWatchers(GameCharacter character)
        {
            for (int i = 0; i < m_SkillButtonGroup.SkillButtons.Length; ++i)
            {
                var button = m_SkillButtonGroup.SkillButtons[i];

                //Only buttons of defined skills get watchers.
                if (!button.IsEmpty)
                {
                    // Registers by the button's SkillIndex, which InitializeSkillButtons sets, so
                    // this relies on Initialize running that step first.
                    character.RegisterSkillProgressWatcher(button.SkillIndex, new OnSkillProgressChanged(button.OnSkillProgressChanged));
                }
            }
            character.RegisterHealthProgressWatcher(new OnHealthChanged(m_PlayerHealthBar.OnHealthProgressChanged));

            character.AfflictionComponent.RegisterAlterationStartedWatcher(new OnAlterationStarted(m_AfflictionCoordinator.OnAlterationStarted));
        }

        /// <summary>
        /// Initialize character profile callbacks for HUD
        /// </summary>
        protected virtual void InitializePlayerProfileWatchers()
        {
            var gameSystem = WelroLorSystem.Instance;
            gameSystem.RewardPack.RegisterCurrencyDropWatcher(new OnCurrencyGathered(m_CurrencyCounter.OnCurrencyGathered));
        }

        /// <summary>
        /// In-game systems notified when HUD get updated
        /// </summary>
        protected virtual void InitializeGameSystemWatchers()
        {
            // Nothing
        }

        public virtual void ResetGUI()
        {
            if (!IsInitialized)
                return;
        }

        /// <summary>
        /// Ticks each HUD part in turn, and only once Initialize has finished.
        /// </summary>
        public override void ManualUpdate()
        {
            if (!IsInitialized)
                return;

            m_SkillButtonGroup.ManualUpdate();
            m_PlayerHealthBar.ManualUpdate();
            m_CurrencyCounter.ManualUpdate();
            m_AfflictionCoordinator.ManualUpdate();
        }

        #region FxMethods
        public virtual void ShowEffects()
        {
            //Nothing right now
        }

        public virtual void HideEffects()
        {
            //Nothing right now
        }
        #endregion
    }
}
