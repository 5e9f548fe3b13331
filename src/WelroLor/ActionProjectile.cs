/*
 * A pooled projectile that, instead of disappearing on impact, plays a MightyAction built from
 * serialized data at the point of impact. Every impact leads to StartAction, whether it hits the
 * environment or a character, and a character hit first applies the base action effect to that one
 * target. StartAction hides the projectile's children and disables its collider. Update then
 * advances the action's clock each frame until the custom animation duration, after which the
 * projectile returns to the pool. The object also serves as the action's source, answering side,
 * stats and id queries from the values given to SetEffect.
 */
using UnityEngine;

namespace WelroLor
{
    public sealed class ActionProjectile : BaseProjectile, IMightyActionSource
    {
        [SerializeField]
        private MightyActionData m_ActionData;

        /// <summary>
        /// Built once in Awake and reused across pool cycles; Reset clears only the timing fields
        /// below.
        /// </summary>
        private MightyAction m_Action;
        private bool m_IsActionStarted;
        private float m_ActionTime;

        private AudioComponent m_AudioComponent;

        protected override void Awake()
        {
            base.Awake();

            m_Action = new MightyAction(m_ActionData);
            m_Action.Initialize(this);
        }

        public override void Reset()
        {
            base.Reset();

            // Clearing the flag stops Update from driving a leftover action when the projectile is
            // reused from the pool.
            m_IsActionStarted = false;
            m_ActionTime = 0f;
        }

        public override void ImpactEnvironment(GameObject environmentGameObject)
        {
            StartAction();
        }

        public override void ImpactHuman(Targetable human)
        {
            ImpactTargetable(human);
        }

        public override void ImpactMonster(Targetable monster)
        {
            ImpactTargetable(monster);
        }

        /// <summary>
        /// Unlike the base class, this does not return to the pool; the action must still play
        /// out.
        /// </summary>
        public override void ImpactTargetable(Targetable character)
        {
            // Apply the action effect immediately on impact
            m_SourceActionFormReport.Position = gameObject.transform.position;
            m_ActionEffect.ClearTargets();
            m_ActionEffect.AddTarget(character);
            m_ActionEffect.ApplyActionEffectToTargets(m_SourceStats, m_SourceId, m_SourceActionFormReport);

            StartAction();
        }

        public void StartAction()
        {
            bool dummyboolean;
            m_Action.StartAction(this, out dummyboolean, false);

            // Stops motion and collisions but keeps the root object active, because Hide
            // deactivates only child objects and Update must keep running.
            DisablePhysics();
            Hide();

            m_IsActionStarted = true;
        }

        private void Update()
        {
            if (!m_IsActionStarted)
            {
                return;
            }

            // Clamping to the duration lets the equality test below match exactly. With a duration
            // of 2 and 0.5 per frame, the normalized time goes 0.25, 0.5, 0.75, 1, and the fourth
            // frame returns to the pool.
            m_ActionTime = Mathf.Min(
                m_Action.AnimationCustomDuration,
                m_ActionTime + Rendavio.TimeManager.GameDeltaTime
            );

            m_Action.OnNormalizedTimeUpdate(
                m_ActionTime / m_Action.AnimationCustomDuration,
                this
            );
                        
            if (m_ActionTime == m_Action.AnimationCustomDuration)
            {
                ReturnToPool();
            }
        }

        #region IMightyActionSource

        public Transform GetTransform()
        {
            return gameObject.transform; 
        }

        public Transform GetMainHandTransform()
        {
            return null;
        }

        public Targetable GetTargetable()
        {
            return null;
        }

        /// <summary>
        /// Self and Ally resolve to the side the shooter belongs to, and Enemy to the side it
        /// attacks; Target and any other value throw.
        /// </summary>
        public TargetableSide GetTargetSideFromTargetType(TargetTypes m_targetType)
        {
            switch (m_targetType)
            {
                case TargetTypes.None:
                    return TargetableSide.None;
                case TargetTypes.Self:
                    return m_SourceSide;
                case TargetTypes.Ally:
                    return m_SourceSide;
                case TargetTypes.Enemy:
                    return m_SourceAttackingSide;
                case TargetTypes.Target:
                    throw new System.Exception("Unknown behaviour.");
                default:
                    throw new System.Exception("Unknown behaviour.");
            }
        }

        public TargetableSide GetCharacterSide()
        {
            return m_SourceSide;
        }

        public TargetableSide GetCharacterAttackingSide()
        {
            return m_SourceAttackingSide;
        }

        public StatsComponent GetCurrentStats()
        {
            return m_SourceStats;
        }

        public ushort GetCharacterId()
        {
            return m_SourceId;
        }

        public AudioComponent GetAudioComponent()
        {
            return m_AudioComponent;
        }

        #endregion
    }
}
