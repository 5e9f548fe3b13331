/*
 * A pooled, hittable prop that hands out its drops once. A hit runs Interact, which blocks further
 * hits, switches the Animator to its activated state and swaps idle particles for activation
 * particles. Two state notifiers on the Animator then call DropAnimationEvent, which spreads the
 * drops over the navmesh, and EndAnimationEvent, which starts a fade when a fade material is set.
 * Update runs the fade and returns the prop to the pool once the activation particles have
 * stopped. Reinit runs on every reuse from the pool; it restores the pre-hit state and rewires the
 * notifiers.
 */
using MightyAttributes;
using Rendavio;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    [SelectionBase]
    public abstract class RewardingProp : PoolElement, ITrackedObject
    {
        /// <summary>
        /// COUNT is not a prop type; its value is 2, the number of entries before it.
        /// </summary>
        public enum RewardingPropType
        {
            Chest,
            Destructible,

            COUNT
        }

        public GameObject m_idleParticleObject;
        ParticleSystem[] m_idleParticleArray;

        public GameObject m_activationParticleObject;
        ParticleSystem[] m_activationParticleArray;

        /// <summary>
        /// Animator parameter hash, computed once; Reinit sets it false and Interact sets it true.
        /// </summary>
        private static int IS_ACTIVATED_BOOL = Animator.StringToHash("IsActivated");
        /// <summary>
        /// Shader property that UpdateFade drives from 1 down to 0.
        /// </summary>
        private const string c_fade_alpha = "_Alpha";

        public delegate void OnStartDelegate();

        /// <summary>
        /// Value in 0 to 1 passed to the StatePercentageNotifier in Reinit, which calls
        /// DropAnimationEvent at that point of the state.
        /// </summary>
        [SerializeField]
        [Range(0.0f, 1.0f)]
        public float m_animationDropTime = 0.3f;
        /// <summary>
        /// Seconds for the fade alpha to go from 1 to 0; after 0.075 s the alpha is 0.5.
        /// </summary>
        private float m_fadeAnimationDuration = 0.15f;

        /// <summary>
        /// Set by Interact and cleared by Reinit; while it is set, hits are ignored.
        /// </summary>
        protected bool m_hasBeenInteracted = false;

        private Targetable m_targetable = null;
        private Animator m_animator = null;
        private Animation m_animation = null;
        private bool hasActivated = false;

        // Drop managing
        private DropSource m_dropSource = null;
        public DropSource DropSource { get { return m_dropSource; } }
        /// <summary>
        /// Read by Reinit to initialize the drop source.
        /// </summary>
        protected GameplayElementType m_dropSourceType; 
        /// <summary>
        /// Reused buffer of drop destinations, cleared before each drop.
        /// </summary>
        private List<Vector3> m_destinationPositions = new List<Vector3>();

        private Collider m_collisionBox = null;
        private NavMeshObstacle m_navMeshObstacle = null;

        [SerializeField] private Material BeforeActivationMaterial;
        private Material m_materialBase = null;

        /// <summary>
        /// True only when a fade material is assigned; otherwise EndAnimationEvent does nothing
        /// here.
        /// </summary>
        private bool m_fadeOnActivation = false;
        [SerializeField]
        private Material FadeActivationMaterial;
        private Material m_materialFade = null;
        private Renderer m_rendrer = null;

        private AudioComponent m_AudioComponent = null;
        [SerializeField] private SoundData m_ActivationSFX = null;

        public abstract RewardingPropType GetRewardingPropType();
        /// <summary>
        /// Invoked once from Start if it has been set by then.
        /// </summary>
        public OnStartDelegate onStartDelegate = null;

        #region Unity functions.

        /// <summary>
        /// Makes per-instance material copies, wires the Targetable to this prop's hit handler and
        /// eligibility check, caches components and particle systems, and starts the idle
        /// particles. The Targetable, Animator and a SkinnedMeshRenderer in the children are used
        /// without null checks.
        /// </summary>
        public virtual void Awake()
        {
            // Initialize Material.
			m_materialBase = new Material (BeforeActivationMaterial);
            // If we have a Fade Activation Material specified, then we enter a fading behavior.
			if(FadeActivationMaterial != null)
			{
				m_fadeOnActivation = true;
				// New Material copies the asset, so the alpha set on this prop's fade material
				// does not change other props that use the same asset.
				m_materialFade = new Material(FadeActivationMaterial);
			}
			else
				m_fadeOnActivation = false;

			// Get the SkinnedMeshRenderer.
			m_rendrer = GetComponentInChildren<SkinnedMeshRenderer>();

            m_dropSource = new DropSource();
            m_targetable = GetComponent<Targetable>();
            m_targetable.Initialize(TargetableSide.Destructible, 10.0f);
            // Hits are accepted only until the first successful one.
            m_targetable.IsTargetable = CanBeInteractedWith;
            m_targetable.OnHitDelegate = Interact;

			m_targetable.GetAudioComponentDelegate = GetAudioComponent;

            m_collisionBox = GetComponent<Collider>();
            m_navMeshObstacle = GetComponent<NavMeshObstacle>();

            m_animator = GetComponent<Animator>();

            // The audio component exists only when an activation sound is set; without one,
            // PlayActivationAudio returns early and GetAudioComponent returns null.
            if(m_ActivationSFX != null)
                m_AudioComponent = new AudioComponent(this.transform);

            if (m_idleParticleObject != null)
            {
                m_idleParticleArray = m_idleParticleObject.GetComponentsInChildren<ParticleSystem>();
            }
            if (m_activationParticleObject != null)
            {
                m_activationParticleArray = m_activationParticleObject.GetComponentsInChildren<ParticleSystem>();
            }

            // Idle particles are started here as well as in Reinit.
            PlayIdleParticles();
        }
        
        void Start()
        {
            if (onStartDelegate != null)
            {
                onStartDelegate.Invoke();
            }
        }

        /// <summary>
        /// Plays, children included, only the idle systems that are stopped, so systems already
        /// running are not restarted.
        /// </summary>
        private void PlayIdleParticles()
        {
            if (m_idleParticleObject != null)
            {
                for (int i = 0; i < m_idleParticleArray.Length; i++)
                {
                    if (m_idleParticleArray[i].isStopped)
                    {
                        m_idleParticleArray[i].Play(true);
                    }
                }
            }
        }

        /// <summary>
        /// Stops and clears only the systems still playing, so their particles disappear at once.
        /// </summary>
        private void StopIdleParticles()
        {
            if (m_idleParticleObject != null)
            {
                for (int i = 0; i < m_idleParticleArray.Length; i++)
                {
                    if (m_idleParticleArray[i].isPlaying)
                    {
                        m_idleParticleArray[i].Stop(true);
                        m_idleParticleArray[i].Clear(true);
                    }
                }
            }
        }

        private void PlayActivationParticles()
        {
            if (m_activationParticleObject != null)
            {
                for (int i = 0; i < m_activationParticleArray.Length; i++)
                {
                    if (m_activationParticleArray[i].isStopped)
                    {
                        m_activationParticleArray[i].Play(true);
                    }
                }
            }
        }

        /// <summary>
        /// Clears every activation system, stopped or not, so nothing left over shows when the prop
        /// is reused.
        /// </summary>
        private void StopActivationParticles()
        {
            if (m_activationParticleObject != null)
            {
                for (int i = 0; i < m_activationParticleArray.Length; i++)
                {
                    if (m_activationParticleArray[i].isPlaying)
                    {
                        m_activationParticleArray[i].Stop(true);
                    }

                    m_activationParticleArray[i].Clear(true);
                }
            }
        }

        /// <summary>
        /// True while any activation system is still playing; used to hold back the return to the
        /// pool.
        /// </summary>
        private bool IsActivationParticleAlive()
        {
            if (m_activationParticleObject != null)
            {
                for (int i = 0; i < m_activationParticleArray.Length; i++)
                {
                    if (m_activationParticleArray[i].isPlaying)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void PlayActivationAudio()
        {
            if (m_AudioComponent == null)
                return;

            m_AudioComponent.Play(m_ActivationSFX);
        }

        /// <summary>
        /// Restores the prop to its pre-hit state; OnBackFromPool runs it on every reuse.
        /// </summary>
        public void Reinit()
        {
            m_targetable.RegisterTargetable();
            // A KeyNotFoundException while loading the drop source is logged, and the rest of the
            // reset still runs.
            try
            {
                m_dropSource.Initialize(m_dropSourceType);
            }
            catch(System.Collections.Generic.KeyNotFoundException exception)
            {
                Debug.LogError("An error happened while initializing the dropSource for RewardingProp \"" + name + "\": " + exception.Message);
            }

            m_hasBeenInteracted = false;

            m_collisionBox.enabled = true;
            if (m_navMeshObstacle != null)
            m_navMeshObstacle.enabled = true;

            // Puts back the pre-activation material, because the fade swaps in a different one.
            m_rendrer.material = m_materialBase;

            m_animator.SetBool(IS_ACTIVATED_BOOL, false);

            PlayIdleParticles();
            StopActivationParticles();

            // Both notifiers are rewired on every reuse so their callbacks reach this instance;
            // the Animator must carry both behaviours.
            StatePercentageNotifier notifier = m_animator.GetBehaviour<StatePercentageNotifier>();
            notifier.SetupPercentageEvent(m_animationDropTime, DropAnimationEvent);

            StateCompleteNotifier notifier2 = m_animator.GetBehaviour<StateCompleteNotifier>();
            notifier2.StateCompleteFct = EndAnimationEvent;
        }

        public override void OnBackFromPool()
        {
            base.OnBackFromPool();

            Reinit();
        }

        public override void OnReturnToPool(bool populating)
        {
            if (!populating)
            {
                // Interact already unregistered a prop that was hit, so only an unhit one is
                // unregistered here, and never while the pool is populating.
                if (!m_hasBeenInteracted)
                {
                    m_targetable.UnregisterTargetable();
                }
            }

            base.OnReturnToPool(populating);
        }

        /// <summary>
        /// Called when receiving onHit event.
        /// </summary>
        private void Interact(ActionEffectTypes damageType, float damaged, bool isCritical, ushort sourceId, float shakeFactor, ref AttackReport attackReport)
        {
            // The report is cleared before the eligibility check, so an ignored hit also reports
            // nothing.
            attackReport.ClearReport();

            if (!CanBeInteractedWith())
                return;

            // The flag, the collider and the registration are turned off before anything else, so
            // no second hit can activate the prop.
            m_hasBeenInteracted = true;

            m_collisionBox.enabled = false;
            m_targetable.UnregisterTargetable();

            m_animator.SetBool(IS_ACTIVATED_BOOL, true);

            StopIdleParticles();
            PlayActivationParticles();
            PlayActivationAudio();

            // Reports the activation, with this prop's type, to the game event system.
            WelroLorSystem.Instance.GameEvent.OnPropsActivated(GetRewardingPropType());
        }

        /// <summary>
        /// Returns whether or not this prop can be interacted with.
        /// </summary>
        bool CanBeInteractedWith()
        {
            return !m_hasBeenInteracted;
        }

        /// <summary>
        /// Asks for one navmesh position around the prop per drop, then drops every item toward
        /// those positions.
        /// </summary>
        public virtual void DropAnimationEvent()
        {
            m_destinationPositions.Clear();
            UPMUtilities.ComputeSurroundingPositionsInNavmesh(ref m_destinationPositions, m_dropSource.GetDropCount(), transform.position, false);
            m_dropSource.DropAll(transform.position, ref m_destinationPositions);

            // The obstacle is disabled only after the drops are out; from then on the prop no
            // longer carves the navmesh.
            if (m_navMeshObstacle != null)
            m_navMeshObstacle.enabled = false;
        }

        /// <summary>
        /// Swaps in the fade material and starts the timer that Update advances; with no fade
        /// material this does nothing here.
        /// </summary>
        public virtual void EndAnimationEvent()
        {
			if (m_fadeOnActivation) {
				m_isFading = true;
				m_fadeAnimationTimer = 0.0f;
				m_rendrer.material = m_materialFade;
			}

        }

        #region Fading

        private bool m_isFading = false;
        private float m_fadeAnimationTimer = 0.0f;

        /// <summary>
        /// Advances with Time.deltaTime, not the GUI clock. Alpha is 1 - t with t capped at 1, so
        /// the final frame writes 0 after OnEndFade has already run.
        /// </summary>
        private void UpdateFade()
        {
            if (m_isFading)
            {
                m_fadeAnimationTimer += Time.deltaTime;
                float t = m_fadeAnimationTimer / m_fadeAnimationDuration;
                if (t >= 1.0f)
                {
                    m_isFading = false;
                    OnEndFade();
                }
        		t = Mathf.Min (t, 1.0f);
            	m_materialFade.SetFloat(c_fade_alpha, 1.0f-t);
            }
        }

        /// <summary>
        /// Returns the prop to the pool now, or defers that to Update while activation particles
        /// are still playing.
        /// </summary>
        private void OnEndFade()
        {
            if (IsActivationParticleAlive())
            {
                m_waitingForParticlesToEnd = true;
            }
            else
            {
                ReturnToPool();
            }
        }

        #endregion

        #region Waiting before deactivation

        private bool m_waitingForParticlesToEnd = false;

        private void UpdateWaitingEndActivationParticles()
        {
            if (m_waitingForParticlesToEnd)
            {
                if (!IsActivationParticleAlive())
                {
                    m_waitingForParticlesToEnd = false;
                    ReturnToPool();
                }
            }
        }

        #endregion

        /// <summary>
        /// The fade runs first, so a fade ending this frame can hand over to the particle wait
        /// within the same frame.
        /// </summary>
        void Update()
        {
            UpdateFade();
            UpdateWaitingEndActivationParticles();
        }

        #endregion

        #region ITrackedObject Members
        /// <summary>
        /// Always 1 here; subclasses may override it.
        /// </summary>
        public virtual float GetTrackedProgression()
        {
            return 1.0f;
        }

        public Transform GetLinkedTransform()
        {
            return transform;
        }

        public void OnSpawnedBySpawnerWave(MightySpawnerWave wave) { }
        #endregion

        #region ISourcedTarget
        public AudioComponent GetAudioComponent()
        {
            return m_AudioComponent;
        }

        
        #endregion
    }
}
