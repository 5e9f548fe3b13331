/*
 * Player character built from a WelroLorPlayerInfo. Initialize equips the info's gear, creates
 * skills from the equipped skill slots, rebuilds base stats from the equipment, initializes the
 * roll and revive actions and the affliction liabilities, then runs base initialization. Equipping
 * a weapon replaces the attack list with actions for that weapon type. Skills are looked up by
 * equipped slot index, not by list position. PlayerInfo must be set before Initialize, since gear,
 * skills and stats are read from it.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
    public class GamePlayer : GameCharacter
    {
        /*const stuffs*/
        private const string ACTIONS_PATH = "Data/Actions/";

        /*public stuffs*/
        public override bool HasEquipment { get { return true; } }
        public WelroLorPlayerInfo PlayerInfo { get { return m_playerInfo; } set { m_playerInfo = value; } }

        /*protected & private stuffs*/
        private WelroLorPlayerInfo m_playerInfo;

        public override void Awake()
        {
            m_hitColor = Color.red;
            // Roll and revive actions are created before base.Awake runs.
            m_roll = CreateDerivedAction(Resources.Load<MightyActionData>(ACTIONS_PATH + "Roll"));
            m_revive = CreateDerivedAction( Resources.Load<MightyActionData>(ACTIONS_PATH + "ReviveShockwave"));

            base.Awake();

            // The target component is set up as Human side, targeting Monster and Boss, with
            // distances 7 and 10.
            m_targetComponent.Targetter.SetRefreshTargetDelegate(RefreshTarget);
            m_targetComponent.SetSides(TargetableSide.Human, TargetableSide.Monster | TargetableSide.Boss);
            m_targetComponent.SetDistances(7f, 10f);
            // The bounds box is 1 wide and 2 tall, centered 1 above the origin, so it spans from y
            // 0 to y 2.
            m_Bounds.center = new Vector3(0f, 1f, 0f);
            m_Bounds.extents = new Vector3(0.5f, 1f, 0.5f);
        }

        /// <summary>
        /// Order matters: visuals and attacks first, then skills, stats, player actions and
        /// afflictions, and base initialization last.
        /// </summary>
        public override void Initialize(bool backFromPool = false)
        {           
            ParsePlayerInfoVisuals();
            InitializeSkills();
            InitializeStats();
            InitializePlayerSpecificActions();
            InitializeAfflictionLiabilities();

            base.Initialize(backFromPool);
        }

        /// <summary>
        /// Cooldowns, the current action, buffs, afflictions and shields are cleared; stats are
        /// rebuilt at the converted power level, then health listeners are notified.
        /// </summary>
        public virtual void OnRetry()
        {
            ResetCooldowns();
            ResetAction();

            m_buffComponent.Reset();
            m_afflictionComponent.Reset();
            m_shieldComponent.Reset();

            ResetAllStats(m_convertedPowerLevel);

            HealthChanged();

            m_lastHitTimeStamp = 0.0f;
        }

        /// <summary>
        /// Used as the targetter's refresh delegate, so the target is refreshed only while the
        /// player is moving.
        /// </summary>
        public bool RefreshTarget(Targetable target)
        {
            if (m_movementComponent.IsMoving)
                return true;
            else
                return false;
        }

        //-----------------------------------------------------------------
        // PRIVATE METHODS
        //-----------------------------------------------------------------
        #region private methods
        private void InitializeStats()
        {
            // Stats are reset, each non-null gear is put into its slot, then the stats are reset
            // again from the combined equipment stats.
            m_baseStats.Reset();
            foreach (Gear eq in m_playerInfo.EquippedStuff)
                if (eq != null) m_characterEquipment.EquipStuff(eq.GearSlot, eq);

            m_baseStats.Reset(m_characterEquipment.EquipmentStats);
        }

        protected override void CreateStats(System.Random criticalRNG)
        {
            m_baseStats = new StatsComponent();

            m_baseStats.SetCriticalRNG(criticalRNG);

            base.CreateStats(criticalRNG);
        }

        protected override void UpdateHP(float hp)
        {
            base.UpdateHP(hp);

            // Death starts with its animation; HumanGamePlayer and SummonGamePlayer extend
            // StartDeath.
            if (!IsAlive())
                StartDeath(true);
        }

        public override bool StartSkill(ref ActionParams actionParams)
        {
            // When a roll is possible the skill starts at once; otherwise it is buffered with 0.6
            // and reported as not started.
            if (CanRoll())
            {
                VisualComponent.ResetAction();

                return StartAction(ref actionParams);
            }

            StartBufferingAction(actionParams, 0.6f);
            return false;
        }

        public void AddCommandsEmitter(CommandsEmitter[] commandsEmitters)
        {
            // Every emitter sends its commands to this player's receiver; an empty array does
            // nothing.
            for (int i = 0; i < commandsEmitters.Length; i++)
                commandsEmitters[i].RegisterCommandsReceiver(m_commandsReceiver);
        }

        private void InitializePlayerSpecificActions()
        {
            m_roll.Initialize(this);
            m_revive.Initialize(this);
        }

        public void Revive()
        {
            // Passes the revive through the command receiver instead of acting directly.
            m_commandsReceiver.NotifyRevive();
        }
        #endregion //private methods

        protected override void OnWeaponEquipped(StuffVisual visual)
        {
            // Previous attacks are discarded, and one derived action is created for each action
            // listed for the weapon's gear type.
            List<MightyActionData> weaponActions = MightyDataManager.Instance.GetActionsForWeapon(visual.m_gearType);
            m_attacks = new List<MightyCharacterAction>(weaponActions.Count);

            for (int i = 0; i < weaponActions.Count; i++)
            {
                MightyCharacterAction mightyAction = CreateDerivedAction(weaponActions[i]);
                m_attacks.Add(mightyAction);
            }

            // Base runs after m_attacks has been rebuilt.
            base.OnWeaponEquipped(visual);
        }

        #region private body methods
        private void ParsePlayerInfoVisuals()
        {
            foreach (Gear eq in m_playerInfo.EquippedStuff)
                if (eq != null) EquipStuff(eq);

            // Initializes whatever attacks m_attacks holds once all gear has been equipped.
            for (int i = 0; i < m_attacks.Count; i++)
                m_attacks[i].Initialize(this);
        }
        #endregion //private body methods

        //-----------------------------------------------------------------
        // Afflictions
        //-----------------------------------------------------------------
        #region Afflictions
        private void InitializeAfflictionLiabilities()
        {
            // Every GamePlayer gets the same liabilities, taken from the entities manager.
            m_afflictionComponent.InitializeAfflictionLiabilities(WelroLorEntitiesManager.Instance.m_gamePlayerCommonAfflictionLiabilities);
        }
        #endregion //Afflictions

        //-----------------------------------------------------------------
        // SKILLS
        //-----------------------------------------------------------------
        #region Skills
        private void InitializeSkills()
        {
            // The slot index i is passed on even when earlier slots are empty, so skill indices
            // match EquippedSkills (GetSkill finds them by it). An empty slot adds nothing.
            for (int i = 0; i < m_playerInfo.EquippedSkills.Length; i++)
            {
                SkillData skillData = m_playerInfo.EquippedSkills[i];

                if (skillData != null)
                {
                    MightyCharacterAction action = CreateDerivedAction(skillData.m_action);

                    var skill = new MightySkill(action);
                    // Example: slots [A, empty, C] produce two skills with indices 0 and 2.
                    skill.Initialize(this, i, SkillCooldownProgressChanged);

                    m_skills.Add(skill);
                }
            }
        }

        protected override float GetSkillProgress(int skillIndex)
        {
            // Throws when no skill has that slot index, because GetSkill then returns null.
            return GetSkill(skillIndex).SkillAction.GetCooldownProgress();
        }

        /// <summary>
        /// skillIndex is the equipped slot, which m_skills (empty slots left out) does not follow.
        /// </summary>
        protected override MightySkill GetSkill(int skillIndex)
        {
            return m_skills.Find(skill => skill.SkillIndex == skillIndex);
        }
        #endregion //Skills

        public override MightyActionTrackingSourceType ActionTrackingSourceType
        {
            get
            {
                // GamePlayer reports as Summon; HumanGamePlayer overrides this with Player.
                return MightyActionTrackingSourceType.Summon;
            }
        }
    }
}
