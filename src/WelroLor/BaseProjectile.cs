/*
 * A pooled physics projectile. Emit places it and pushes it with a rigidbody force, FixedUpdate
 * spends its life by the horizontal distance it covers, and OnCollisionEnter routes hits to the
 * environment, human or monster handlers. SetEffect must be called beforehand, so that a hit on a
 * targetable can apply the stored action effect with the shooter's stats, id and side. The base
 * handlers return the projectile to the pool after any hit. The pool callbacks pair Initialize
 * with Reset, so the scale saved when leaving the pool is restored on return, and the collider and
 * child visuals are re-enabled each time it comes back.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    [RequireComponent(typeof(Rigidbody), typeof(Collider))]
    // http://docs.unity3d.com/Documentation/ScriptReference/Rigidbody.html
    public class BaseProjectile : PoolElement
    {
        #region fields

        protected UnityEngine.Vector3 m_LocalScaleBackup;
        protected bool m_IsInitialized;
        /// <summary>
        /// Life is a distance budget in world units, not a time; Emit overwrites this default with
        /// its own lifeMax.
        /// </summary>
        protected float m_LifeMax = 2;
        protected ActionEffectLogic m_ActionEffect;
        protected ushort m_SourceId;
        protected StatsComponent m_SourceStats = new StatsComponent();

        protected TargetableSide m_SourceSide;
        protected TargetableSide m_SourceAttackingSide;

        protected Vector3 m_LocalScaleEmitted;
        protected ActionFormReport m_SourceActionFormReport = new ActionFormReport();

        private Rigidbody m_Rigidbody;
        private Collider m_Collider;
        /// <summary>
        /// Distance over which the projectile grows from zero to its emitted scale; zero means no
        /// growth effect.
        /// </summary>
        protected float m_LifeAppearanceMax = 0f;

        private float m_Life;
        private float m_LifeAppearance;
        private Vector3 m_PreviousPosition;
        
        #endregion

        #region protected

        protected virtual void Awake()
        {
            m_Rigidbody = GetComponent<Rigidbody>();
            m_Collider = GetComponent<Collider>();
        }

        #endregion

        #region public api

        public void Initialize()
        {
            m_IsInitialized = true;
            // Emit multiplies the current scale, so this backup, taken when leaving the pool,
            // keeps repeated emissions from compounding the scale.
            m_LocalScaleBackup = transform.localScale;

            EnablePhysics();
            Show();
        }

        public virtual void Reset()
        {
            // The guard makes a second Reset harmless, so the scale backup is restored only once
            // per cycle.
            if (!m_IsInitialized)
            {
                return;
            }
            m_IsInitialized = false;

            transform.localScale = m_LocalScaleBackup;

            ResetPhysics();
        }

        private void FixedUpdate()
        {
            if (!UpdateLife())
            {
                ReturnToPool();
                return;
            }

            UpdateAppearance();
        }

        protected void UpdateAppearance()
        {
            if (m_LifeAppearanceMax == 0f)
                return;

            // With lifeAppearanceMax 4 and 1 unit travelled, the remaining appearance is 3, so the
            // scale is 1 - 3/4 = 25% of the emitted scale.
            transform.localScale = Vector3.Lerp(Vector3.zero, m_LocalScaleEmitted, 1f - m_LifeAppearance / m_LifeAppearanceMax);

            if (m_LifeAppearance == 0f)
                // Unity bugs in transform.localScale reset (small approximations), thus we need to set up it a zero value manually.
                m_LifeAppearanceMax = 0f;
        }

        #endregion

        #region public api - initialization

        public void SetEffect(ActionEffectLogic actionEffect, ushort sourceId, StatsComponent sourceStats, TargetableSide sourceSide, TargetableSide sourceAttackingSide)
        {
            m_ActionEffect = actionEffect;
            m_SourceId = sourceId;
            m_SourceStats.Reset(sourceStats);
            m_SourceSide = sourceSide;
            m_SourceAttackingSide = sourceAttackingSide;
        }

        public void Emit(int projectileCollisionLayer, Vector3 position, Quaternion rotation, Vector3 scale, float lifeMax = 10, float lifeAppearanceMax = 0f, float velocity = 100f, float angle = 0f)
        {
            gameObject.layer = projectileCollisionLayer;

            transform.parent = WelroLorEntitiesManager.Instance.transform;
            transform.localScale = Vector3.Scale(transform.localScale, scale);
            transform.position = position;
            transform.rotation = rotation;
            m_LocalScaleEmitted = transform.localScale;

            ResetLife(lifeMax, lifeAppearanceMax);
            // Calling this right away makes a growing projectile start at zero scale before its
            // first physics step.
            UpdateAppearance();

            m_Rigidbody.AddForce(rotation * Vector3.forward * velocity);
        }

        #endregion

        #region public api - impact

        public virtual void ImpactEnvironment(GameObject environmentGameObject)
        {
            ReturnToPool();
        }

        public virtual void ImpactHuman(Targetable human)
        {
            ImpactTargetable(human);
        }

        public virtual void ImpactMonster(Targetable monster)
        {
            ImpactTargetable(monster);
        }

        public virtual void ImpactTargetable(Targetable character)
        {
			m_SourceActionFormReport.Position = gameObject.transform.position;
			m_ActionEffect.ClearTargets();
			m_ActionEffect.AddTarget(character);
			m_ActionEffect.ApplyActionEffectToTargets(m_SourceStats, m_SourceId, m_SourceActionFormReport);

            ReturnToPool();
        }

        #endregion

        #region PoolElement

        public override void OnReturnToPool(bool populating)
        {
            Reset();
        }

        public override void OnBackFromPool()
        {
            Initialize();
        }

        #endregion

        #region Life
    
        /// <summary>
        /// float.MinValue acts as a sentinel meaning keep the current m_LifeMax.
        /// </summary>
        public void ResetLife(float lifeMax = float.MinValue, float lifeAppearanceMax = 0f){
            if (lifeMax != float.MinValue){
                m_LifeMax = lifeMax;
            }
            m_LifeAppearanceMax = lifeAppearanceMax;
            m_Life = m_LifeMax;
            m_LifeAppearance = m_LifeAppearanceMax;
            // Starting the distance measurement here keeps the jump to the emit position from
            // being charged against life.
            m_PreviousPosition = transform.position;
        }
        
        ///
        /// Update the life.
        ///
        public bool UpdateLife(){
            // Don't take into account elevation
            m_PreviousPosition.y = transform.position.y;

            // Because y was copied above, only horizontal movement is charged: a drop of 5 units
            // straight down costs nothing, while 3 across and 4 forward costs 5.
            float displacement = Vector3.Distance(m_PreviousPosition, transform.position);
            m_Life -= displacement;
            // Clamped at zero so UpdateAppearance can detect the end of growth by exact equality.
            m_LifeAppearance = Mathf.Max(0f, m_LifeAppearance - displacement);
            m_PreviousPosition = transform.position;

            return IsAlive();
        }
        
        ///
        /// Indicates if the object is alive.
        ///
        public bool IsAlive(){
            return m_Life > 0;//only relative distance for the moment
        }
        #endregion

        #region Physics

        private void OnCollisionEnter(Collision collision)
        {
            // Ignores collisions reported while the object itself is inactive.
            if (!gameObject.activeSelf)
            {
                return;
            }

            // Colliders without a Targetable count as environment.
            Targetable targetable = collision.collider.gameObject.GetComponent<Targetable>();

            if (!targetable)
            {
                ImpactEnvironment(collision.collider.gameObject);
                return;
            }

            // Any human target takes the human path. A monster, or a destructible hit by a
            // projectile fired from the human side, takes the monster path. Everything else, such
            // as a destructible hit from the monster side, is treated as environment.
            if (targetable.Side == TargetableSide.Human)
            {
                ImpactHuman(targetable);
            }
            else if (targetable.Side == TargetableSide.Monster || (targetable.Side == TargetableSide.Destructible && m_SourceSide == TargetableSide.Human))
            {
                ImpactMonster(targetable);
            }
            else
            {
                ImpactEnvironment(collision.collider.gameObject);
            }
        }
        #endregion

        #region Physics
        private void ResetPhysics()
        {
            m_Rigidbody.velocity = Vector3.zero;
        }

        protected void EnablePhysics()
        {
            m_Collider.enabled = true;
        }

        protected void DisablePhysics()
        {
            // Velocity is zeroed as well, so the body stops moving as it loses its collider.
            ResetPhysics();
            m_Collider.enabled = false;
        }

        #endregion

        #region Visibility

        protected void Show()
        {
            SetVisibility(true);
        }

        protected void Hide()
        {
            SetVisibility(false);
        }
        /// <summary>
        /// Only direct children are toggled; the root stays active, so its scripts and physics keep
        /// running while hidden.
        /// </summary>
        protected void SetVisibility(bool isVisible)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(isVisible);
            }
        }

        #endregion
    }
}
