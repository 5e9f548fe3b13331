/*
 * Runs one fighter in the game: the shared logic for its basic-attack combos, skills, rolls,
 * charges, wind-up ("prepare") actions, damage, healing, buffs, shields and death/revive. Awake
 * builds the sub-components and Initialize sets them up. After that, ManualUpdate ticks them each
 * frame in a fixed order and then advances whichever state machine is active: the current action,
 * a charge, a prepare loop or a buffered request. Animator callbacks (ActionUpdateFunction,
 * AnimLengthFunction, ActionCompleteFunction) feed animation progress back in and end actions.
 * Stats are rebuilt as base stats combined with relative and flat modifier sets, while HP is
 * carried over separately. Requests that arrive while the character is busy are buffered and
 * retried each frame until their time runs out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// The CharacterController required here is fetched in Awake and drives GetCharacterScale; the
    /// movement component reaches its own controller through Controller.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    [SelectionBase]
    public abstract class GameCharacter : BaseCharacter, IMightyActionSource, ICharacterAnimatorCallbacks
    {
        /// <summary>
        /// Each component is built in Awake with this character as owner, reset by OnReset, and
        /// ticked by ManualUpdate in a fixed order.
        /// </summary>
        protected CharacterTargetComponent       m_targetComponent;
        protected CharacterMovementComponent     m_movementComponent;
        protected CharacterAfflictionComponent   m_afflictionComponent;
        protected CharacterBuffComponent         m_buffComponent;
        protected CharacterShieldComponent       m_shieldComponent;

        /// <summary>
        /// Real time (realtimeSinceStartup) of the last basic attack. StartRoll and MoveAction set
        /// it to 0, so the next attack sees a gap longer than m_comboDelayDuration and restarts the
        /// combo at index 0.
        /// </summary>
        protected float                          m_lastAtkTimeStamp;
        /// <summary>
        /// Index into m_attacks of the next combo hit. StartAction advances it modulo the list
        /// size.
        /// </summary>
        protected int                            m_comboIndex;
        /// <summary>
        /// Seconds allowed between basic attacks before the combo falls back to its first hit.
        /// </summary>
        protected float                          m_comboDelayDuration = 1.0f;

        protected bool                           m_isDying;
        protected bool                           m_canDespawn;

        /// <summary>
        /// A request that could not start yet. StartBufferingRoll marks a roll by setting
        /// m_customAction to m_roll and storing the direction in m_teleportPosition.
        /// </summary>
        private ActionParams                     m_bufferedParams;
        /// <summary>
        /// Seconds left to retry the buffered request. UpdateBufferedActions decreases it each
        /// frame, and anything that starts an action or a move sets it to 0.
        /// </summary>
        private float                            m_bufferedActionTime;

        /// <summary>
        /// Real time at which the current action began. ActionCompleteFunction uses it to ignore
        /// completions that arrive within 0.1 s.
        /// </summary>
        private float                            m_lastActionStartedTimer;

        /// <summary>
        /// Filled by StartAction's out parameter. When set, AnimLengthFunction asks the target
        /// component to follow the target for the animation's length.
        /// </summary>
        private bool                             m_isFollowingTarget;
        protected MightyCharacterAction          m_currentAction;
        protected List<MightyCharacterAction>    m_attacks;
        protected List<MightyCharacterAction>    m_specificActions;
        protected List<MightySkill>              m_skills;

        /// <summary>
        /// Skill-progress callbacks keyed by skill index. Each list is created on first
        /// registration.
        /// </summary>
        private Dictionary<int, List<OnSkillProgressChanged>> m_skillProgressWatchers;

        protected MightyCharacterAction          m_roll;
        protected MightyCharacterAction          m_revive;

        /// <summary>
        /// The prepare-action fields live from StartPrepareAction until ResetPrepareAction. The
        /// state moves Idle → Starting → Looping → Executing → Idle.
        /// </summary>
        private int                              m_preparedSkillIndex;
        private float                            m_prepareActionLoopTimer;
        private float                            m_prepareActionLoopDuration;
        private PrepareActionType                m_prepareActionType;
        private PrepareActionState               m_prepareActionState;
        private MightyCharacterAction            m_prepareAction;

        /// <summary>
        /// Used only by SetupPowerFactor to map a scale factor between 1 and 2 onto a power level
        /// between 0 and 30.
        /// </summary>
        private const int                        MAX_ENEMY_POWER_LEVEL =  30;
        private const float                      MAX_ENEMY_POWER_SCALE = 2.0f;
        private const float                      MIN_ENEMY_POWER_SCALE =  1f;

        private enum ChargeActionState
        {
            Idle, Prepare, Movement, Hit
        }
        private enum PrepareActionState
        {
            Idle, Starting, Looping, Executing
        }

        /// <summary>
        /// Charge state goes Idle → Prepare (turn and wait) → Movement (run straight) → Hit (wall
        /// or body reached) → Idle, the last step taken in ActionCompleteFunction.
        /// </summary>
        private ChargeActionState                m_chargeActionState;
        private int                              m_chargeSkillIndex;
        private Targetable                       m_chargeTarget;
        private float                            m_chargePrepareTimer;
        private float                            m_chargePrepareDuration;
        private float                            m_chargeSpeedMultiplier;
        private Vector3                          m_chargeDirection;

        /// <summary>
        /// Actions grouped by their CooldownType cast to int. CooldownType.None is never stored.
        /// </summary>
        protected Dictionary<int, List<MightyAction>> m_Cooldowns;

        /// <summary>
        /// Reused by ShowDamageText, ShowShieldText and Heal. Each clears it before formatting, so
        /// it never grows with repeated pop-ups.
        /// </summary>
        private StringBuilder                    m_damageString = new StringBuilder(16);

        protected Color                          m_hitColor;
        protected Color                          m_criticalHitColor = new Color(0.9882353f, 0.8039216f, 0.15686275f);
        protected Color                          m_healColor = new Color(0.23529412f, 255f, 0f);
        private StringBuilder                    m_buffString = new StringBuilder(16);

        protected Vector3                        m_originalScale;
        protected CharacterController            m_characterController;

        [SerializeField]
        protected Bounds                         m_Bounds = new Bounds(Vector3.zero, Vector3.zero);

        private float                            m_currentAnimationLength;

        /// <summary>
        /// Scale factor applied to the original local scale. SetupPowerFactor also turns it into
        /// m_convertedPowerLevel.
        /// </summary>
        public float                             m_powerFactor = 1f;

        protected CommandsReceiver               m_commandsReceiver;
        protected RuntimeAnimatorController      m_characterAnimator;
        protected float                          m_convertedPowerLevel;

        /// <summary>
        /// Uses Time.time, unlike the combo and action timers, which use realtimeSinceStartup.
        /// OnReset and Despawn set it to 0.
        /// </summary>
        protected float                          m_lastHitTimeStamp;
        protected AudioComponent                 m_audioComponent;

        // characters properties
        // common stats

        // base stats value
        protected StatsComponent m_baseStats = new StatsComponent();
        // current stats computed from base stats and modifiers
        protected StatsComponent m_currentStats = new StatsComponent();
        // flat modifiers for current stats
        protected StatsComponent m_flatModifiers = new StatsComponent(0, 0, 0, 0, 0, 0);
        // relative modifiers for current stats
        protected StatsComponent m_relativeModifiers = new StatsComponent(1, 1, 1, 1, 1, 1);

        /// <summary>
        /// Created once in Awake and handed to the current stats by CreateStats.
        /// </summary>
        protected System.Random             m_criticalRNG;

        // watcher
        List<OnHealthChanged>               m_healthWatcher;

        /// <summary>
        /// Silent-capable CHC buff counted in attacks. StartAction sets its duration to 1 and
        /// starts it when the last hit of a combo of two or more attacks is thrown.
        /// </summary>
        private BuffData                    m_automaticCritBuff;

        public override bool HasShadow
        {
            get { return true; }
        }

        public override Material CharacterMaterial
        {
            get { return SingletonMonoBehaviour<MightyDataManager>.Instance.CharacterMaterial; }
        }

        public InGameVisualComponent VisualComponent
        {
            get { return (InGameVisualComponent)m_characterVisual; }
        }
        public CharacterTargetComponent TargetComponent
        {
            get { return m_targetComponent; }
        }
        public CharacterMovementComponent MovementComponent
        {
            get { return m_movementComponent; }
        }
        public CharacterAfflictionComponent AfflictionComponent
        {
            get { return m_afflictionComponent; }
        }
        public CharacterBuffComponent BuffComponent
        {
            get { return m_buffComponent; }
        }
        public CharacterShieldComponent ShieldComponent
        {
            get { return m_shieldComponent; }
        }

        public bool IsDying
        {
            get { return m_isDying; }
        }
        public bool CanDespawn
        {
            get { return m_canDespawn; }
        }

        public MightyCharacterAction CurrentAction
        {
            get { return m_currentAction; }
        }
        public List<MightyCharacterAction> Attacks
        {
            get { return m_attacks; }
        }

        /// <summary>
        /// False while a prepare or a charge is running, even though m_currentAction may be set
        /// then. This keeps CanAct open, so the command that prepare or charge fires at its end can
        /// start its action.
        /// </summary>
        public bool IsActing
        {
            get { return m_currentAction != null && !IsPreparingSkill && !IsCharging; }
        }

        public bool IsPreparingSkill
        {
            get { return m_prepareActionState != PrepareActionState.Idle; }
        }

        public bool IsCharging
        {
            get { return m_chargeActionState != ChargeActionState.Idle; }
        }

        public float CurrentAnimationLength
        {
            get { return m_currentAnimationLength; }
        }

        public StatsComponent BaseStats
        {
            get { return m_baseStats; }
        }

        public StatsComponent CurrentStats
        {
            get { return m_currentStats; }
        }

        public List<OnHealthChanged> HealthWatcher
        {
            get { return m_healthWatcher; }
        }

        /// <summary>
        /// Id issued by the entities manager in AttachCharacterId. DetachCharacterId sets it back
        /// to 0, and Hit uses ids to find the attacker.
        /// </summary>
        public ushort CharacterId { get; private set; }

        protected override void CreateVisualComponent()
        {
            m_characterVisual = new InGameVisualComponent(this);
        }

        /// <summary>
        /// Captures the scale before base.Awake so that later power-factor scaling always starts
        /// from the prefab scale, not from an already scaled one.
        /// </summary>
        public override void Awake()
        {
            m_originalScale = transform.localScale;
            base.Awake();

            m_afflictionComponent = new CharacterAfflictionComponent(this);
            m_targetComponent     = new CharacterTargetComponent(this);
            m_movementComponent   = new CharacterMovementComponent(this);
            m_buffComponent       = new CharacterBuffComponent(this);
            m_shieldComponent     = new CharacterShieldComponent(this);
            m_commandsReceiver    = new CommandsReceiver(this);

            m_attacks             = new List<MightyCharacterAction>();
            m_skills              = new List<MightySkill>();
            m_Cooldowns           = new Dictionary<int, List<MightyAction>>();
            m_specificActions     = new List<MightyCharacterAction>();
            m_criticalRNG         = new System.Random();
            m_healthWatcher       = new List<OnHealthChanged>();
            m_skillProgressWatchers = new Dictionary<int, List<OnSkillProgressChanged>>();

            m_characterController = GetComponent<CharacterController>();

            // CreateStats replaces m_currentStats with a fresh instance tied to the critical-hit
            // RNG, discarding the field initializer's object.
            CreateStats(m_criticalRNG);

            m_audioComponent = new AudioComponent(transform);
            // The CHC buff is built once here and reused. StartAction only changes its Duration
            // before each use.
            m_automaticCritBuff = new BuffData(GameStats.CHC, 10000000, false, 0f, null, BuffDurationType.NbAttacks, true);
        }

        /// <summary>
        /// Call on first use and again with backFromPool true when reused from a pool, so the
        /// visual is reset before it is initialised again.
        /// </summary>
        public virtual void Initialize(bool backFromPool = false)
        {
            if (backFromPool)
            {
                VisualComponent.Reset();
            }
            VisualComponent.Initialize();

            // Power factor 1 gives the original scale and converted level 0. Subclasses that scale
            // enemies call SetupPowerFactor again afterwards.
            SetupPowerFactor(1f);

            m_targetComponent.Initialize();
            // Movement is initialised with the scale actually applied on X, for example 1.5 × 2 =
            // 3 for an original X scale of 2.
            m_movementComponent.Initialize(m_powerFactor * m_originalScale.x);
            VisualComponent.SetAnimatorBehaviourData(this);

            AttachCharacterId();

            m_isDying = false;
        }

        /// <summary>
        /// Maps powerFactor linearly from [1, 2] to [0, 30]. For example, 1.5 gives (0.5 / 1) × 30
        /// = 15 and 2 gives 30; values outside the range extrapolate past it. The same factor
        /// multiplies the local scale, and ResetAllStats gets the converted level.
        /// </summary>
        public void SetupPowerFactor(float powerFactor)
        {
            m_powerFactor     = powerFactor;
            float oldRange = (MAX_ENEMY_POWER_SCALE - MIN_ENEMY_POWER_SCALE);
            float newValue = (m_powerFactor - MIN_ENEMY_POWER_SCALE);
            m_convertedPowerLevel = (newValue / oldRange) * MAX_ENEMY_POWER_LEVEL;

            transform.localScale = m_originalScale * m_powerFactor;

            ResetAllStats(m_convertedPowerLevel);
        }

        /// <summary>
        /// Clears charge and prepare state and the per-component runtime state. Cooldowns and the
        /// current action are left as they are.
        /// </summary>
        public virtual void OnReset()
        {
            m_chargeActionState = ChargeActionState.Idle;

            m_afflictionComponent.Reset();
            m_buffComponent.Reset();
            m_movementComponent.Reset();
            m_shieldComponent.Reset();

            m_lastHitTimeStamp = 0.0f;

            ResetPrepareAction();
        }

        /// <summary>
        /// While dying, only the visual keeps updating, so death animations play but no commands,
        /// timers, cooldowns or movement advance.
        /// </summary>
        public override void ManualUpdate()
        {
            if (!m_isDying)
            {
                m_commandsReceiver.ManualUpdate();
                m_targetComponent.ManualUpdate();
                m_afflictionComponent.ManualUpdate();
                m_buffComponent.ManualUpdate();
                m_shieldComponent.ManualUpdate();
                m_movementComponent.ManualUpdate();

                // Timer cooldowns run on game time, so they follow TimeManager's scaling rather
                // than real time.
                DecreaseActionCooldowns(CooldownType.Timer, TimeManager.GameDeltaTime);

                bool isActionCompleted = false;
                if (m_currentAction != null)
                {
                    isActionCompleted = UpdateCurrentAction();
                }

                // ResetAction also stops movement, so an action that ends here cannot leave a
                // leftover velocity.
                if (isActionCompleted)
                {
                    ResetAction();
                }

                // Hit and Idle need no per-frame work. Hit is cleared by ActionCompleteFunction.
                switch (m_chargeActionState)
                {
                    case ChargeActionState.Prepare: UpdateCharge_Prepare(); break;
                    case ChargeActionState.Movement: UpdateCharge_Movement(); break;
                }

                // Only the loop phase is timed here. Starting is ended by the precharge
                // animation's completion callback.
                if (m_prepareActionState == PrepareActionState.Looping)
                {
                    UpdatePrepareAction_Loop();
                }

                // Runs last, so a request buffered earlier can start in the same frame that the
                // current action or prepare finished.
                UpdateBufferedActions();
            }

            VisualComponent.ManualUpdate();
        }

        protected virtual void LateUpdate()
        {
            VisualComponent.LateUpdate();
        }

        public void AttachCharacterId()
        {
            CharacterId = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.RegisterCharacter(this);
        }

        public void DetachCharacterId()
        {
            SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.UnregisterCharacter(this);
            CharacterId = 0;
        }

        /// <summary>
        /// Calls the new watcher at once with the current progress, so it never waits for the next
        /// change to show a value. Registering the same delegate twice makes it fire twice.
        /// </summary>
        public void RegisterSkillProgressWatcher(int skillIndex, OnSkillProgressChanged onSkillProgressChanged)
        {
            if (!m_skillProgressWatchers.ContainsKey(skillIndex))
            {
                m_skillProgressWatchers[skillIndex] = new List<OnSkillProgressChanged>();
            }
            m_skillProgressWatchers[skillIndex].Add(onSkillProgressChanged);
            onSkillProgressChanged.Invoke(GetSkillProgress(skillIndex));
        }

        /// <summary>
        /// The skill index must have been registered before. Otherwise the dictionary indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public void UnregisterSkillProgressWatcher(int skillIndex, OnSkillProgressChanged onSkillProgressChanged)
        {
            m_skillProgressWatchers[skillIndex].Remove(onSkillProgressChanged);
        }

        /// <summary>
        /// Reads the progress once and passes it to every watcher of that skill. A skill with no
        /// watchers returns immediately.
        /// </summary>
        protected void SkillCooldownProgressChanged(int skillIndex)
        {
            if (!m_skillProgressWatchers.ContainsKey(skillIndex))
            {
                return;
            }

            float skillProgress = GetSkillProgress(skillIndex);
            List<OnSkillProgressChanged> watchers = m_skillProgressWatchers[skillIndex];
            for (int i = 0; i < watchers.Count; i++)
            {
                watchers[i](skillProgress);
            }
        }

        /// <summary>
        /// The base character reports every skill as fully ready (1). Subclasses that track
        /// cooldown progress override this.
        /// </summary>
        protected virtual float GetSkillProgress(int skillIndex)
        {
            return 1f;
        }

        /// <summary>
        /// The skill an action request names: its place in m_skills (GamePlayer finds it by slot).
        /// </summary>
        protected virtual MightySkill GetSkill(int skillIndex)
        {
            return m_skills[skillIndex];
        }

        /// <summary>
        /// Each call appends the action, so an action registered twice gets decreased twice by
        /// every DecreaseActionCooldowns call of its type.
        /// </summary>
        public void RegisterActionCooldown(MightyAction action)
        {
            if (action.ActionCooldownType == CooldownType.None)
            {
                return;
            }
            int cooldownType = (int)action.ActionCooldownType;
            if (!m_Cooldowns.ContainsKey(cooldownType))
            {
                m_Cooldowns[cooldownType] = new List<MightyAction>();
            }
            m_Cooldowns[cooldownType].Add(action);
        }

        /// <summary>
        /// ManualUpdate calls this with CooldownType.Timer and game delta time. Other cooldown
        /// types advance only when other code calls it with their type.
        /// </summary>
        public void DecreaseActionCooldowns(CooldownType cooldownType, float value)
        {
            List<MightyAction> cooldownActions;
            if (!m_Cooldowns.TryGetValue((int)cooldownType, out cooldownActions))
            {
                return;
            }

            for (int i = 0; i < cooldownActions.Count; ++i)
            {
                cooldownActions[i].DecreaseCooldown(value);
            }
        }

        /// <summary>
        /// Resets every registered action of every cooldown type. StartRevive uses it so a revived
        /// character starts with all cooldowns ready.
        /// </summary>
        protected void ResetCooldowns()
        {
            foreach (var kvp in m_Cooldowns)
            {
                var cooldowns = kvp.Value;
                int count = cooldowns.Count;
                for (int i = 0; i < count; ++i)
                {
                    cooldowns[i].ResetCooldown();
                }
            }
        }

        public void ModifyAllSkillCooldown(float value, bool isValueRelative)
        {
            int skillCount = m_skills.Count;
            for (int i = 0; i < skillCount; i++)
            {
                ModifySkillCooldown(i, value, isValueRelative);
            }
        }

        /// <summary>
        /// Out-of-range indices, negative or ≥ the skill count, are ignored without error.
        /// </summary>
        public void ModifySkillCooldown(int skillIndex, float value, bool isValueRelative)
        {
            if (skillIndex >= 0 && skillIndex < m_skills.Count)
            {
                m_skills[skillIndex].SkillAction.ModifyCooldown(value, isValueRelative);
            }
        }

        /// <summary>
        /// Turns the character to face −90° about Y. Only the first floor plays the spawn
        /// animation; later floors appear directly.
        /// </summary>
        public void Spawn(bool isFirstFloor)
        {
            gameObject.transform.localRotation = Quaternion.AngleAxis(-90.0f, Vector3.up);

            if (isFirstFloor)
            {
                VisualComponent.StartSpawn();
            }
        }

        /// <summary>
        /// Used for buffered and ordinary actions. It allows interrupting a running action when the
        /// animator's current state permits cancelling with an action.
        /// </summary>
        private bool CanAct()
        {
            return !IsActing || CanCancelWithAction();
        }

        /// <summary>
        /// These overloads forbid starting while acting, with no cancel window, and also check the
        /// affliction fetters.
        /// </summary>
        private bool CanAct(ActionEffectTypes actionEffectType)
        {
            return !IsActing && !IsFettered(actionEffectType);
        }

        private bool CanAct(List<ActionEffectTypes> actionEffectTypes)
        {
            return !IsActing && !IsFettered(actionEffectTypes);
        }

        private bool IsFettered(ActionEffectTypes actionEffectType)
        {
            return m_afflictionComponent.AfflictionActionFettersComponent.IsFettered(actionEffectType);
        }

        private bool IsFettered(List<ActionEffectTypes> actionEffectTypes)
        {
            int count = actionEffectTypes.Count;
            for (int i = 0; i < count; i++)
            {
                if (IsFettered(actionEffectTypes[i]))
                {
                    return true;
                }
            }
            return false;
        }

        private bool CanMoveWhileActing()
        {
            return m_currentAction != null && m_currentAction.AreMovementsAllowed;
        }

        /// <summary>
        /// Movement is allowed when idle, in a move-cancel window, or when the current action
        /// permits movement, but never while the Movement effect is fettered.
        /// </summary>
        private bool CanMove()
        {
            return (!IsActing || CanCancelWithMove() || CanMoveWhileActing()) && !IsFettered(ActionEffectTypes.Movement);
        }

        /// <summary>
        /// Requires m_roll to be set, since its ActionEffectTypes are read.
        /// </summary>
        protected bool CanRoll()
        {
            return (!IsActing || CanCancelWithRoll()) && !IsFettered(m_roll.ActionEffectTypes);
        }

        private bool CanCancelWithAction()
        {
            return VisualComponent.CanCancelWithAction();
        }

        private bool CanCancelWithMove()
        {
            return VisualComponent.CanCancelWithMove();
        }

        private bool CanCancelWithRoll()
        {
            return VisualComponent.CanCancelWithRoll();
        }

        public MightyCharacterAction CreateDerivedAction(MightyActionData actionData)
        {
            MightyCharacterAction newAction = new MightyCharacterAction(actionData);
            return newAction;
        }

        /// <summary>
        /// On failure, for example during a cooldown or an action that cannot be roll-cancelled,
        /// the roll is buffered instead of dropped. The true/false result says whether it started
        /// now.
        /// </summary>
        public bool StartRoll(ref ActionParams actionParams, Vector3 worldDirection)
        {
            if (this.IsAlive() && CanRoll() && !m_roll.IsInCooldown())
            {
                // Zeroing the attack timestamp restarts the combo after the roll. Zeroing the
                // buffer time discards any pending request.
                m_lastAtkTimeStamp = 0.0f;
                m_bufferedActionTime = 0.0f;
                m_lastActionStartedTimer = Time.realtimeSinceStartup;

                m_currentAction = m_roll;
                m_isFollowingTarget = false;
                m_currentAction.StartAction(this, out m_isFollowingTarget, m_prepareActionState == PrepareActionState.Executing);

                m_movementComponent.Roll(worldDirection);
                return true;
            }
            // A dead character also reaches this line and gets a buffered roll, which
            // StartBufferedRoll retries without checking IsAlive.
            StartBufferingRoll(actionParams, worldDirection);
            return false;
        }
        /// <summary>
        /// The roll direction is stored in m_teleportPosition, and the buffer window is the full
        /// current animation length rather than a fraction of it.
        /// </summary>
        public void StartBufferingRoll(ActionParams actionParams, Vector3 worldDirection)
        {
            m_bufferedParams.m_actionType = ActionType.Custom;
            m_bufferedParams.m_customAction = m_roll;
            m_bufferedParams.m_teleportPosition = worldDirection;
            m_bufferedActionTime = m_currentAnimationLength;
        }

        /// <summary>
        /// A move cancels any buffered request and restarts the combo. It fails only when CanMove
        /// refuses.
        /// </summary>
        public bool MoveAction(Vector3 direction, float speed)
        {
            if (!CanMove())
            {
                return false;
            }

            m_movementComponent.MoveAction(direction, speed);

            m_bufferedActionTime = 0.0f;
            m_lastAtkTimeStamp = 0.0f;
            return true;
        }

        /// <summary>
        /// The window is a share of the current animation. For example, a 1.2 s animation with
        /// ratio 0.78 keeps the request alive about 0.94 s. Clearing m_customAction stops it from
        /// being mistaken for a buffered roll.
        /// </summary>
        public void StartBufferingAction(ActionParams actionParams, float bufferRatio = 0.78f)
        {
            m_bufferedParams = actionParams;
            m_bufferedActionTime = m_currentAnimationLength * bufferRatio;
            m_bufferedParams.m_customAction = null;
        }

        /// <summary>
        /// Decreases by unscaled frame time and then retries while time remains. A roll retries
        /// through StartBufferedRoll; anything else starts as soon as CanAct allows, and the window
        /// is closed on success.
        /// </summary>
        private void UpdateBufferedActions()
        {
            m_bufferedActionTime -= Time.deltaTime;
            if (m_bufferedActionTime > 0.0f)
            {
                // Roll is the only Execption that can buffer...
                if (m_roll != null && m_bufferedParams.m_customAction == m_roll)
                {
                    // If the roll still cannot start, the buffer stays and the roll is retried
                    // next frame until the window expires.
                    StartBufferedRoll();
                }
                else if (CanAct())
                {
                    StartAction(ref m_bufferedParams);
                    m_bufferedActionTime = 0.0f;
                }
            }
        }

        /// <summary>
        /// Passes the stored direction back in as the roll direction. Success closes the buffer
        /// window.
        /// </summary>
        private bool StartBufferedRoll()
        {
            if (CanRoll() && !m_roll.IsInCooldown())
            {
                StartRoll(ref m_bufferedParams, m_bufferedParams.m_teleportPosition);
                m_bufferedActionTime = 0.0f;
                return true;
            }
            return false;
        }

        virtual public bool StartSkill(ref ActionParams actionParams)
        {
            return StartAction(ref actionParams);
        }

        /// <summary>
        /// With m_alwaysCast set, the busy check is skipped. Fetter checks below still apply, and a
        /// fettered action returns false without buffering.
        /// </summary>
        public bool StartAction(ref ActionParams actionParams)
        {
            // A refused request is buffered with the default 0.78 ratio and the method reports
            // false.
            if (!actionParams.m_alwaysCast && !CanAct())
            {
                StartBufferingAction(actionParams);
                return false;
            }

            MightyCharacterAction action = null;
            ActionType actionType = actionParams.m_actionType;
            int skillIndex = actionParams.m_skillIndex;

            MightyActionTrackingMarkers markers;
            markers.SourceType = ActionTrackingSourceType;
            markers.IsSkill = false;

            switch (actionType)
            {
                case ActionType.Attack:
                    {
                        // Combo example with 3 attacks: at index 2, less than 1 s after the last
                        // hit, m_attacks[2] is used, the crit buff starts because 2 is the last
                        // index, and the index wraps to (2+1)%3 = 0. After more than 1 s, index 0
                        // is used again.
                        float lastAtkTimeStamp = m_lastAtkTimeStamp;
                        float currentTime = Time.realtimeSinceStartup;
                        int comboIndex = m_comboIndex;
                        if (currentTime - lastAtkTimeStamp > m_comboDelayDuration)
                        {
                            comboIndex = 0;
                        }

                        action = m_attacks[comboIndex];
                        if (IsFettered(action.ActionEffectTypes))
                        {
                            return false;
                        }

                        // The timestamp and index are saved only after the fetter check, so a
                        // fettered attack does not consume a combo step.
                        m_lastAtkTimeStamp = currentTime;
                        m_comboIndex = comboIndex;
                        if (m_comboIndex == (m_attacks.Count - 1) && m_attacks.Count > 1)
                        {
                            m_automaticCritBuff.Duration = 1;
                            StartBuff(m_automaticCritBuff);
                        }
                        m_comboIndex = (m_comboIndex + 1) % m_attacks.Count;
                        StartAttack();
                    }
                    break;
                case ActionType.Skill:
                    {
                        // GetSkill may be overridden to find the skill by slot. The base version
                        // indexes m_skills directly.
                        action = GetSkill(skillIndex).SkillAction;
                        if (IsFettered(action.ActionEffectTypes))
                        {
                            return false;
                        }
                        markers.IsSkill = true;
                        TrackSkillUsed(skillIndex);
                    }
                    break;
                case ActionType.Teleport:
                    {
                        action = GetSkill(skillIndex).SkillAction;
                        if (IsFettered(action.ActionEffectTypes))
                        {
                            return false;
                        }

                        // Precondition: a skill used as a Teleport request has a
                        // TeleportEffectLogic, since the result of the as-cast is used without a
                        // null check.
                        TeleportEffectLogic teleport = action.ActionEffectLogic as TeleportEffectLogic;
                        teleport.TeleportPosition = actionParams.m_teleportPosition;
                    }
                    break;
                // Any other action type, including Custom, falls back to the first attack. A
                // buffered roll reaches StartAction only when m_roll is null.
                default:
                    action = m_attacks[0];
                    break;
            }

            // The start time lets ActionCompleteFunction ignore a completion that arrives within
            // 0.1 s of this start.
            m_lastActionStartedTimer = Time.realtimeSinceStartup;
            m_bufferedActionTime = 0.0f;
            m_currentAction = action;
            m_currentAction.SetActionTrackingMarkers(markers);
            m_isFollowingTarget = false;
            // The last argument tells the action that it was started as the end of a prepare
            // phase.
            action.StartAction(this, out m_isFollowingTarget, m_prepareActionState == PrepareActionState.Executing);
            // Following the target is suppressed when movement is fettered, so a rooted character
            // does not slide toward its target.
            m_isFollowingTarget &= !IsFettered(ActionEffectTypes.Movement);

            // An action with no animation would never get a completion callback, so it is cleared
            // at once to keep the character from staying "acting".
            if (action.AnimationName == ActionAnimationAlias.NoAnimation)
            {
                m_currentAction = null;
            }

            return true;
        }

        protected void ResetAction()
        {
            m_currentAction = null;
            m_movementComponent.StopMovement();
        }

        /// <summary>
        /// Resets only attacks and skills. The roll, revive and specific actions are not reset
        /// here.
        /// </summary>
        protected void ResetActions()
        {
            for (int i = 0; i < m_attacks.Count; i++)
            {
                m_attacks[i].ResetAction(this);
            }
            for (int i = 0; i < m_skills.Count; i++)
            {
                m_skills[i].SkillAction.ResetAction(this);
            }
        }

        protected virtual void StartAttack()
        {
        }

        /// <summary>
        /// The charge locks onto the AI target at start. With no target, it returns false and stays
        /// Idle.
        /// </summary>
        public bool StartCharge(int skillIndex, float loopDuration, float speedMultiplier)
        {
            if (!this.IsAlive() || !CanAct() || !CanMove())
            {
                return false;
            }

            m_chargeTarget = m_targetComponent.AITarget;
            if (m_chargeTarget == null)
            {
                m_chargeActionState = ChargeActionState.Idle;
                return false;
            }

            m_chargeActionState = ChargeActionState.Prepare;
            m_chargeSkillIndex = skillIndex;
            m_chargePrepareTimer = 0.0f;
            m_chargePrepareDuration = loopDuration;
            m_chargeSpeedMultiplier = speedMultiplier;
            // The prepare animation is set to loop for m_chargePrepareDuration, matching the timer
            // checked in UpdateCharge_Prepare.
            VisualComponent.StartAnimation(ActionAnimationAlias.Charge_Prepare, true, 1f, 0f, 1f, 0f, m_chargePrepareDuration, 0f, true);
            return true;
        }

        private void UpdateCharge_Prepare()
        {
            m_movementComponent.TurnToTarget(m_chargeTarget);
            // Time is scaled by the affliction factor. For example, with factor 0.5 and duration 1
            // s, the prepare phase takes 2 s of game time.
            m_chargePrepareTimer += (m_afflictionComponent.AfflictionTimeFactor * TimeManager.GameDeltaTime);
            if (m_chargePrepareTimer >= m_chargePrepareDuration)
            {
                StartCharge_Movement();
            }
        }

        private void StartCharge_Movement()
        {
            // The direction is fixed from the target's position at this moment. The target
            // reference is then dropped, so the charge runs straight and does not home.
            m_chargeDirection = (m_chargeTarget.transform.position - transform.position).normalized;
            m_chargeActionState = ChargeActionState.Movement;
            m_chargeTarget = null;
            VisualComponent.StartAnimation(ActionAnimationAlias.Charge_Movement, true, 1f, 0f, 0f, 1f, float.MaxValue, 0f, true);
        }

        /// <summary>
        /// Runs every frame until a forward collision in OnControllerColliderHit moves the state to
        /// Hit.
        /// </summary>
        private void UpdateCharge_Movement()
        {
            m_movementComponent.Move(m_chargeDirection, 1.0f, m_movementComponent.MaxSpeed * m_chargeSpeedMultiplier);
        }

        /// <summary>
        /// Unity calls this when the CharacterController's movement touches a collider. During a
        /// charge's movement phase, a forward contact ends the run.
        /// </summary>
        private void OnControllerColliderHit(ControllerColliderHit hit)
        {
            if (m_chargeActionState == ChargeActionState.Movement)
            {
                Vector3 hitDirection = (hit.point - transform.position).normalized;
                float dot = Vector3.Dot(m_chargeDirection, hitDirection);
                // A contact behind or at the side of the run (dot ≤ 0) is ignored. For example,
                // brushing a wall that is parallel to the charge does not stop it.
                if (dot <= 0.0f)
                {
                    return;
                }
                m_chargeActionState = ChargeActionState.Hit;
                VisualComponent.DisableCurrentNotifiers();
                // Asks the commands receiver to fire the charge's skill. Notifiers of the running
                // charge animation are disabled first so it fires no events of its own.
                m_commandsReceiver.NotifySkill(m_chargeSkillIndex, false);
            }
        }

        /// <summary>
        /// The precharge animation, if any, plus the loop make up the full wind-up time given to
        /// the action. For example, 0.3 s precharge and 1 s loop give 1.3 s.
        /// </summary>
        public bool StartPrepareAction(PrepareActionType actionType, int skillIndex, float prechargeDuration, float loopDuration, bool hasPrechargeAnimation)
        {
            if (!this.IsAlive() || !CanAct())
            {
                return false;
            }

            m_prepareActionType = actionType;
            m_prepareActionState = PrepareActionState.Starting;
            m_preparedSkillIndex = skillIndex;
            m_prepareActionLoopDuration = loopDuration;

            // A basic-attack prepare always uses the first combo attack, whatever the current
            // combo index.
            if (actionType == PrepareActionType.BasicAttack)
            {
                m_prepareAction = m_attacks[0];
            }
            else
            {
                m_prepareAction = GetSkill(skillIndex).SkillAction;
            }

            float totalAnimationDuration = hasPrechargeAnimation ? prechargeDuration + loopDuration : loopDuration;
            m_prepareAction.OnPrepareActionStart(this, totalAnimationDuration);

            // With a precharge, the loop starts only when that animation completes, through
            // ActionCompleteFunction in the Starting state.
            if (hasPrechargeAnimation)
            {
                VisualComponent.StartAnimation(ActionAnimationAlias.PrepareAttack_Precharge, true, 1f, 1f, 0f, 1f, 0f, prechargeDuration, false);
            }
            else
            {
                StartPrepareAction_Loop();
            }

            return true;
        }

        /// <summary>
        /// The loop animation is told to last m_prepareActionLoopDuration, the same span
        /// UpdatePrepareAction_Loop measures.
        /// </summary>
        private void StartPrepareAction_Loop()
        {
            m_prepareActionState = PrepareActionState.Looping;
            m_prepareActionLoopTimer = 0.0f;
            m_prepareAction.OnPrepareActionLoop(this);
            VisualComponent.StartAnimation(ActionAnimationAlias.PrepareAttack_Loop, true, 1f, 0f, 0f, 1f, m_prepareActionLoopDuration, 0f, true);
        }

        /// <summary>
        /// Time in the loop is scaled by the affliction factor, like the charge prepare.
        /// </summary>
        private void UpdatePrepareAction_Loop()
        {
            m_prepareActionLoopTimer += (m_afflictionComponent.AfflictionTimeFactor * TimeManager.GameDeltaTime);
            if (m_prepareActionLoopTimer >= m_prepareActionLoopDuration)
            {
                // Executing is set before notifying, so the action started from this command is
                // flagged as prepared in StartAction.
                m_prepareActionState = PrepareActionState.Executing;
                m_prepareAction.OnPrepareActionEnd(this);
                m_prepareAction = null;
                switch(m_prepareActionType)
                {
                    case PrepareActionType.BasicAttack: m_commandsReceiver.NotifyAttack(); break;
                    case PrepareActionType.Skill: m_commandsReceiver.NotifySkill(m_preparedSkillIndex, false); break;
                }
            }
        }

        /// <summary>
        /// Safe to call in any state. OnPrepareActionEnd runs only when an action is still held, so
        /// it is not called twice after the loop has already finished.
        /// </summary>
        private void ResetPrepareAction()
        {
            m_prepareActionState = PrepareActionState.Idle;
            if (m_prepareAction != null)
            {
                m_prepareAction.OnPrepareActionEnd(this);
                m_prepareAction = null;
            }
        }

        private bool UpdateCurrentAction()
        {
            // Snapping to target ghosting
            if (m_movementComponent.IsSnappingToTarget(m_currentAction, m_targetComponent.CurrentTarget) && !IsFettered(ActionEffectTypes.Movement))
            {
                m_movementComponent.SnapToTarget(m_targetComponent.CurrentTarget);
            }

            // Only rolls need per-frame movement from the action. Other actions move through
            // snapping above or through animation callbacks.
            ActionAnimationAlias animationAlias = m_currentAction.AnimationName;
            if (animationAlias == ActionAnimationAlias.Roll)
            {
                m_movementComponent.UpdateRoll();
            }

            return false;
        }

        public virtual void Spawn(GameObject enemy, Vector3 spawnPosition, int spawnDataIndex, SpawnedCharacterDeathDelegate deathDelegate)
        {
        }

        public virtual void SpawnCompleteFunction()
        {
        }

        /// <summary>
        /// Called on the attacker by Hit. Subclasses extend it but should keep the buff
        /// notification.
        /// </summary>
        public virtual void OnHitLanded(int hitCount, bool isCritical, bool isOpponentDead, float shakeFactor)
        {
            m_buffComponent.OnHitLanded();
        }

        /// <summary>
        /// Uses current HP only, so a dying character whose HP is still above 0 counts as alive.
        /// </summary>
        public bool IsAlive()
        {
            return m_currentStats.HP > 0;
        }

        /// <summary>
        /// Subclasses override this to fill base stats. The base version only creates empty current
        /// stats bound to the critical RNG.
        /// </summary>
        protected virtual void CreateStats(System.Random criticalRNG)
        {
            m_currentStats = new StatsComponent();

            m_currentStats.SetCriticalRNG(criticalRNG);
        }

        /// <summary>
        /// The power level is unused here; overrides can scale stats with it.
        /// </summary>
        protected virtual void ResetAllStats(float currentPowerLevel)
        {
            m_currentStats.Reset(m_baseStats);
        }

        /// <summary>
        /// Defence is clamped to [0, 1] and taken as a share of damage removed. For example, 100
        /// damage with DEF 0.25 gives 75, and DEF 1.4 is treated as 1, giving 0.
        /// </summary>
        public float ComputeReceivedDamage(float baseDamage, bool isCritical)
        {
            float deffensePercentage = Mathf.Clamp01(m_currentStats.DEF);
            return (baseDamage * (1.0f - deffensePercentage));
        }

        /// <summary>
        /// Order: defence, then shield, then HP. The report's damage is capped by the HP that was
        /// left; for example, 30 HP hit for 75 reports 30, and HP clamps to 0.
        /// </summary>
        public virtual void Hit(ActionEffectTypes damageType, float baseDamage, bool isCritical, ushort sourceId, float shakeFactor, ref AttackReport attackReport)
        {
            if (m_isDying)
            {
                attackReport.ClearReport();
                return;
            }

            // Shield reduction works on the damage that remains after defence, not on the raw
            // value.
            float damageBeforeShield = ComputeReceivedDamage(baseDamage, isCritical);
            float actualDamage = m_shieldComponent.ApplyDamageReduction(damageType, damageBeforeShield);

            // A hit fully absorbed by the shield shows a shield "0" pop-up, while a hit that was
            // already 0 before the shield shows nothing.
            if (damageBeforeShield > 0 && actualDamage == 0)
            {
                ShowShieldText();
            }

            // A fully absorbed hit leaves HP, hit time and animation untouched, and the report
            // holds 0 damage.
            if (actualDamage == 0)
            {
                attackReport.ClearReport();
                attackReport.Damages = actualDamage;
                return;
            }

            attackReport.Damages = Mathf.Min(m_currentStats.HP, actualDamage);
            attackReport.IsCritical = isCritical;
            UpdateHP(-actualDamage);
            m_lastHitTimeStamp = Time.time;

            ShowDamageText(actualDamage, isCritical);
            VisualComponent.Hit();

            // Read after UpdateHP, so it reflects the clamped HP. Any hit that leaves HP at 0
            // counts as the killing blow.
            bool isKillingBlow = m_currentStats.HP <= 0;
            attackReport.IsKillingBlow = isKillingBlow;

            // The attacker is looked up by id and may be gone, in which case hit callbacks and
            // turning are skipped.
            GameCharacter attacker = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.GetCharacter(sourceId);
            if (attacker != null)
            {
                attacker.OnHitLanded(1, isCritical, isKillingBlow, shakeFactor);

                if (isKillingBlow)
                {
                    // On a kill the victim turns to face its killer.
                    m_commandsReceiver.NotifyTurnToTarget(attacker.m_targetComponent.Targetable);
                }
            }
        }

        /// <summary>
        /// Damage is rounded up before display. For example, 12.2 shows "13", and critical hits use
        /// the larger 3.5 size.
        /// </summary>
        public void ShowDamageText(float damage, bool isCritical)
        {
            PopingText popingText = MightyPoolManager.GetFreeElement<PopingText>("PoppingText");
            m_damageString.Remove(0, m_damageString.Length);
            m_damageString.AppendFormat("{0:F0}", Math.Ceiling(damage));
            Color effectColor = GetHitColor(isCritical);
            popingText.StartPoping(m_movementComponent.Controller.bounds.max, m_damageString, effectColor, isCritical ? 3.5f : 2.5f);
        }

        public void ShowShieldText()
        {
            PopingText popingText = MightyPoolManager.GetFreeElement<PopingText>("PoppingText");
            m_damageString.Remove(0, m_damageString.Length);
            m_damageString.AppendFormat("{0:F0}", 0);
            Color effectColor = new Color(0.2f, 0.75f, 1.0f);
            popingText.StartPoping(m_movementComponent.Controller.bounds.max, m_damageString, effectColor, 2.5f);
        }

        public float GetHitTimeStamp()
        {
            return m_lastHitTimeStamp;
        }

        /// <summary>
        /// Adds a signed amount. Damage is passed as a negative value and clamping happens in
        /// SetHP.
        /// </summary>
        protected virtual void UpdateHP(float hpToAdd)
        {
            SetHP(m_currentStats.HP + hpToAdd);
        }

        /// <summary>
        /// HP stays within [0, base HP], and every change notifies the health watchers.
        /// </summary>
        protected virtual void SetHP(float hp)
        {
            m_currentStats.HP = Mathf.Clamp(hp, 0, m_baseStats.HP);
            HealthChanged();
        }

        protected virtual Color GetHitColor(bool isCritical)
        {
            return m_hitColor;
        }

        /// <param name="value">The value to be healed</param>
        public void Heal(float value)
        {
            // Values of at most 1 are read as a share of base HP. For example, 0.25 with base 200
            // heals 50, and 1 means a full heal.
            if (value <= 1f)
            {
                value *= m_baseStats.HP;
            }
            PopingText popingText = MightyPoolManager.GetFreeElement<PopingText>("PoppingText");
            m_damageString.Remove(0, m_damageString.Length);
            m_damageString.AppendFormat("{0:F0}", value);
            popingText.StartPoping(m_movementComponent.Controller.bounds.max, m_damageString, m_healColor, 2.5f);
            UpdateHP(value);
        }

        /// <summary>
        /// Watchers get HP as a share of base HP. For example, 50 of 200 sends 0.25.
        /// </summary>
        protected void HealthChanged()
        {
            float normalizedHealth = m_currentStats.HP / m_baseStats.HP;
            for (int i = 0; i < m_healthWatcher.Count; i++)
            {
                m_healthWatcher[i](normalizedHealth);
            }
        }

        /// <summary>
        /// Sets m_isDying first, so Hit, StartBuff and StartShield ignore further calls and
        /// ManualUpdate stops ticking components.
        /// </summary>
        public virtual void StartDeath(bool playDeathAnimation)
        {
            m_isDying = true;
            m_chargeActionState = ChargeActionState.Idle;
            ResetPrepareAction();
            ResetActions();
            // Disabling the controller and unregistering the targetable take the body out of
            // collisions and targeting. ReviveCompleteFunction undoes both.
            m_movementComponent.Controller.enabled = false;
            m_afflictionComponent.StopAfflictionCosmetics();
            m_buffComponent.Reset();
            m_movementComponent.Reset();
            m_shieldComponent.Reset();
            m_targetComponent.Targetable.UnregisterTargetable();
            // With an animation, the death finishes through the visual; without one, EndDeath runs
            // at once.
            if (playDeathAnimation)
            {
                VisualComponent.StartDeath();
            }
            else
            {
                EndDeath();
            }
        }
        protected virtual void EndDeath()
        {

        }

        /// <summary>
        /// Without a revive action, only the visual, HP and cooldowns are restored. The controller
        /// and targetable are then re-enabled only if something calls ReviveCompleteFunction.
        /// </summary>
        public virtual void StartRevive(ref ActionParams actionParams)
        {
            if (m_revive != null)
            {
                m_isFollowingTarget = false;

                m_currentAction = m_revive;

                m_revive.StartAction(this, out m_isFollowingTarget, m_prepareActionState == PrepareActionState.Executing);
            }

            VisualComponent.StartRevive();

            // Full HP is set directly through SetHP, so watchers see 1 immediately.
            SetHP(m_baseStats.HP);
            ResetCooldowns();
        }

        /// <summary>
        /// ActionCompleteFunction calls this when the finished action's animation is Revive.
        /// </summary>
        public void ReviveCompleteFunction()
        {
            m_movementComponent.Controller.enabled = true;
            m_targetComponent.Targetable.RegisterTargetable();
        }

        /// <summary>
        /// The watcher is called at once with the current HP share, like skill watchers.
        /// </summary>
        public void RegisterHealthProgressWatcher(OnHealthChanged watcher)
        {
            m_healthWatcher.Add(watcher);
            watcher(m_currentStats.HP / m_baseStats.HP);
        }

        /// <summary>
        /// Applies a buff's stat effects to the modifier sets and rebuilds current stats. StopBuff
        /// subtracts the same values, so a start/stop pair leaves the modifiers unchanged.
        /// </summary>
        public void StartBuff(BuffData buff)
        {
            if (m_isDying)
            {
                return;
            }

            BuffStatEffectData[] buffStatEffects = buff.BuffEffectsData.BuffStatEffects;
            // A buff with a non-zero value at index 3 is rejected with a logged error before
            // anything is applied.
            if (buffStatEffects[3].Value != 0)
            {
                Debug.LogError("Can't apply buff on HP for now.");
                return;
            }

            m_buffComponent.StartBuff(buff);

            // Silent buffs change stats without visuals or pop-ups; the others show one "+stat"
            // pop-up per stat they set.
            if (!buff.IsSilentBuff)
            {
                VisualComponent.StartBuff(buff);

                for (int i = 0; i < buffStatEffects.Length; i++)
                {
                    if (buffStatEffects[i].IsSet())
                    {
                        GameStats gameStat = (GameStats)i;
                        PopingText popingText = MightyPoolManager.GetFreeElement<PopingText>("PoppingText");
                        m_buffString.Remove(0, m_buffString.Length);
                        m_buffString.AppendFormat("+{0}", gameStat.ToString());
                        popingText.StartPoping(m_movementComponent.Controller.bounds.max, m_buffString, Color.white, 2.5f);
                    }
                }
            }

            // The array index is the GameStats value. Relative effects add to the multipliers,
            // which start at 1, and flat effects add to the offsets, which start at 0. For
            // example, a relative +0.2 takes 1 to 1.2.
            for (int i = 0; i < buffStatEffects.Length; i++)
            {
                BuffStatEffectData buffStatEffectData = buffStatEffects[i];
                if (buffStatEffectData.IsSet())
                {
                    GameStats gameStat = (GameStats)i;
                    StatsComponent statModifier = (buffStatEffectData.IsRelative ? m_relativeModifiers : m_flatModifiers);

                    float currentStatModifier = statModifier.GetStat(gameStat);

                    statModifier.SetStatFromType(gameStat, currentStatModifier + buffStatEffectData.Value);
                }
            }

            ApplyStatModifiers();
        }

        /// <summary>
        /// Mirrors StartBuff but has no dying check, so buffs can still be removed during death.
        /// </summary>
        public void StopBuff(BuffData buff)
        {
            BuffStatEffectData[] buffStatEffects = buff.BuffEffectsData.BuffStatEffects;
            
            if (!buff.IsSilentBuff)
            {
                VisualComponent.StopBuff(buff);

                for (int i = 0; i < buffStatEffects.Length; i++)
                {
                    if (buffStatEffects[i].IsSet())
                    {
                        GameStats gameStat = (GameStats)i;
                        PopingText popingText = MightyPoolManager.GetFreeElement<PopingText>("PoppingText");
                        m_buffString.Remove(0, m_buffString.Length);
                        m_buffString.AppendFormat("-{0}", gameStat.ToString());
                        popingText.StartPoping(m_movementComponent.Controller.bounds.max, m_buffString, Color.white, 2.5f);
                    }
                }
            }

            // Subtracts exactly what StartBuff added. For example, 1.2 − 0.2 returns the
            // multiplier to 1.
            for (int i = 0; i < buffStatEffects.Length; i++)
            {
                BuffStatEffectData buffStatEffectData = buffStatEffects[i];
                if (buffStatEffectData.IsSet())
                {
                    GameStats gameStat = (GameStats)i;
                    StatsComponent statModifier = (buffStatEffectData.IsRelative ? m_relativeModifiers : m_flatModifiers);

                    float currentStatModifier = statModifier.GetStat(gameStat);

                    statModifier.SetStatFromType(gameStat, currentStatModifier - buffStatEffectData.Value);
                }
            }

            ApplyStatModifiers();
        }

        /// <summary>
        /// Rebuilds current stats from base stats with the relative set, then the flat set. HP is
        /// saved and restored around the rebuild, so buffs never refill or drain health.
        /// </summary>
        protected void ApplyStatModifiers()
        {
            float currentHealth = m_currentStats.HP;
            m_currentStats.Reset(m_baseStats);
            m_currentStats.MultInPlace(m_relativeModifiers);
            m_currentStats.AddInPlace(m_flatModifiers);
            m_currentStats.HP = currentHealth;
        }

        /// <summary>
        /// These forward to the movement and shield components, which track effects per source id.
        /// </summary>
        public void StartSpeedAlteration(MovementEffectData movementAlterationData, ushort sourceId)
        {
            m_movementComponent.StartSpeedAlteration(movementAlterationData, sourceId);
        }

        public void StopSpeedAlteration(MovementEffectData movementAlterationData, ushort sourceId)
        {
            m_movementComponent.StopSpeedAlteration(movementAlterationData, sourceId);
        }

        /// <summary>
        /// Shields are refused while dying, but they can still be stopped then.
        /// </summary>
        public void StartShield(ShieldData shieldData, ushort sourceId, UnregisterShieldTargetable unregisterTargetableDelegate)
        {
            if (m_isDying)
            {
                return;
            }

            m_shieldComponent.StartShields(shieldData, sourceId, unregisterTargetableDelegate);
        }

        public void StopShield(ShieldData shieldData, ushort sourceId)
        {
            m_shieldComponent.StopShields(shieldData, sourceId);
        }

        public void OnCastShield(StopShield stopShieldDelegate)
        {
            m_shieldComponent.OnCastShield(stopShieldDelegate);
        }

        public virtual void OnTarget()
        {
        }

        /// <summary>
        /// For example, a radius of 0.5 at power factor 1.5 gives a width of 1.5.
        /// </summary>
        public float GetCharacterScale()
        {
            // CharacterController radius is half the character's width.
            return 2f * m_characterController.radius * m_powerFactor;
        }

        public virtual float GetHitVFXScale()
        {
            return 1f;
        }

        /// <summary>
        /// Like StartDeath, but without resetting actions or movement and without changing
        /// m_isDying.
        /// </summary>
        public virtual void Despawn()
        {
            m_chargeActionState = ChargeActionState.Idle;
            ResetPrepareAction();
            m_movementComponent.Controller.enabled = false;
            m_afflictionComponent.StopAfflictionCosmetics();
            m_buffComponent.Reset();
            m_shieldComponent.Reset();
            m_targetComponent.Targetable.UnregisterTargetable();
            m_lastHitTimeStamp = 0.0f;
        }

        public GameObject InstantiateProxy(GameObject original)
        {
            return GameObject.Instantiate(original);
        }

        // return the running instance of the VFX in order to be able to detach it
        public VfxComponentBase AttachVfx(GameObject vfxPrefab, Vector3 vfxAttachmentOffsetFactor)
        {
            GameObject vfxInstance = GameObject.Instantiate(vfxPrefab);
            VfxComponentBase vfxComponentBase = vfxInstance.GetComponent<VfxComponentBase>();
            // m_Bounds is local to the character, so its centre is shifted by the world position
            // before it is passed to the VFX.
            Bounds modifiedBounds = m_Bounds;
            modifiedBounds.center += transform.position;
            vfxComponentBase.Attach(transform, modifiedBounds, vfxAttachmentOffsetFactor);
            return vfxComponentBase;
        }

        public void DetachVfx(VfxComponentBase vfx)
        {
            vfx.Detach();
        }

        /// <summary>
        /// Pooled version: the caller keeps both outputs and later passes them to DetachVfx, which
        /// detaches the effect and returns it to the pool.
        /// </summary>
        public void AttachVfx<T>(GameObject poolableVfxPrefab, Vector3 vfxAttachmentOffsetFactor, out PoolElement poolableVfxInstance, out T poolableVfxComponent) where T : VfxComponentBase
        {
            poolableVfxInstance = MightyPoolManager.GetFreeElement<PoolElement>(poolableVfxPrefab);
            poolableVfxComponent = poolableVfxInstance.GetComponent<T>();
            Bounds modifiedBounds = m_Bounds;
            modifiedBounds.center += transform.position;
            poolableVfxComponent.Attach(transform, modifiedBounds, vfxAttachmentOffsetFactor);
        }

        public void DetachVfx(PoolElement poolableVfxInstance, ComposedVfx poolableVfxComponent)
        {
            poolableVfxComponent.Detach();
            poolableVfxInstance.ReturnToPool();
        }

        public virtual void DropCoins()
        {
        }

        public virtual void TrackSkillUsed(int skillIndex)
        {
        }

        #region ICharacterAnimatorCallbacks

        /// <summary>
        /// Forwards animation progress, from 0 to 1, to the running action, which can trigger timed
        /// effects.
        /// </summary>
        public void ActionUpdateFunction(float normalizedTime)
        {
            if (m_currentAction != null)
            {
                m_currentAction.OnNormalizedTimeUpdate(normalizedTime, this);
            }
        }

        /// <summary>
        /// Stores the length used for buffer windows. When the action follows its target, movement
        /// toward it is spread over this duration.
        /// </summary>
        public void AnimLengthFunction(float animDuration)
        {
            m_currentAnimationLength = animDuration;
            if (m_isFollowingTarget && m_currentAction != null)
            {
                m_targetComponent.FollowTarget(m_currentAction, animDuration);
            }
        }

        public void ActionCompleteFunction()
        {
            // A completion less than 0.1 s after the last StartAction or StartRoll is ignored, so
            // a callback that lands right after a new start does not end the action that was just
            // started.
            float actionElapsedTime = Time.realtimeSinceStartup - m_lastActionStartedTimer;
            if (actionElapsedTime < 0.1f)
            {
                return;
            }

            // Checked before m_currentAction is cleared, so a finished revive re-enables
            // collisions and targeting.
            if (m_currentAction != null && m_currentAction.AnimationName == ActionAnimationAlias.Revive)
            {
                ReviveCompleteFunction();
            }

            m_movementComponent.StopMovement();
            m_isFollowingTarget = false;
            bool resetAction = true;
            // In Starting, the finished animation was the precharge, so the loop begins. In
            // Looping, nothing changes. In Executing, the prepared action has just ended, so the
            // prepare state returns to Idle.
            switch (m_prepareActionState)
            {
                case PrepareActionState.Starting:
                    StartPrepareAction_Loop();
                    break;
                case PrepareActionState.Looping:
                    break;
                case PrepareActionState.Executing:
                    ResetPrepareAction();
                    break;
            }

            if (resetAction)
            {
                m_currentAction = null;
            }

            // A charge that hit something ends with the completion of its hit action.
            if (m_chargeActionState == ChargeActionState.Hit)
            {
                m_chargeActionState = ChargeActionState.Idle;
            }
        }

        // Used for actor sub classes
        public virtual void DeathCompleteFunction()
        {
            // Clears the dying flag so that ManualUpdate resumes. Subclasses build on this for
            // their own death handling.
            m_isDying = false;
        }

        #endregion

        public Transform GetTransform()
        {
            return gameObject.transform;
        }

        public Transform GetMainHandTransform()
        {
            return VisualComponent.MainHandTransform;
        }

        public Targetable GetTargetable()
        {
            return m_targetComponent.Targetable;
        }

        public TargetableSide GetCharacterSide()
        {
            return m_targetComponent.CharacterSide;
        }

        public TargetableSide GetCharacterAttackingSide()
        {
            return m_targetComponent.AttackingSide;
        }

        public StatsComponent GetCurrentStats()
        {
            return CurrentStats;
        }

        public ushort GetCharacterId()
        {
            return CharacterId;
        }

        /// <summary>
        /// Self and Ally both map to this character's own side, and Enemy maps to the side it
        /// attacks. Target and any unlisted value throw.
        /// </summary>
        public TargetableSide GetTargetSideFromTargetType(TargetTypes m_targetType)
        {
            switch (m_targetType)
            {
                case TargetTypes.None:
                    return TargetableSide.None;
                case TargetTypes.Self:
                    return m_targetComponent.CharacterSide;
                case TargetTypes.Ally:
                    return m_targetComponent.CharacterSide;
                case TargetTypes.Enemy:
                    return m_targetComponent.AttackingSide;
                case TargetTypes.Target:
                    throw new Exception("Unknown behaviour.");
                default:
                    throw new Exception("Unknown behaviour.");
            }
        }

        public AudioComponent GetAudioComponent()
        {
            return m_audioComponent;
        }

        /// <summary>
        /// Draws m_Bounds as a yellow wire box when the character is selected in the editor.
        /// </summary>
        [ExecuteInEditMode]
        public void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(transform.position + m_Bounds.center, m_Bounds.size);
        }

        /// <summary>
        /// Each concrete character reports its own source type; StartAction stamps it on every
        /// action it starts.
        /// </summary>
        public abstract MightyActionTrackingSourceType ActionTrackingSourceType { get; }
    }
}
