/*
 * Drives a pooled pickup through a drop-and-collect cycle. Reset places it, shows the mesh and
 * idle VFX and puts the nested state machine into Dropping, where it moves from InitialPosition to
 * Destination. It then idles until a collector is known: either a Human-side Targetable entering
 * its trigger, or the human player once the auto-collect delay has passed. Collecting pulls it
 * toward the collector, Collected hides it and plays the collect VFX, and it returns to its pool
 * once VFX and SFX are finished. ManualUpdate must be called each frame to advance the machine.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class Collectible : PoolElement
    {
        /// <summary>
        /// State order follows the path the handlers take: None until Reset, then Dropping, Idle,
        /// Wait, Collecting and Collected; each handler only moves forward along it.
        /// </summary>
        protected enum CollectibleStates : int
        {
            None,
            Dropping,
            Idle,
            Wait,
            Collecting,
            Collected
        }

        /// <summary>
        /// Holds the per-collectible motion state. Collectible writes CollectorTransform,
        /// InitialPosition and Destination into it, and its handlers move the collectible's
        /// transform and call back into Collectible.
        /// </summary>
        protected sealed class CollectibleFSM : FlexibleFSM
        {
            private Collectible m_collectible;

            /// <summary>
            /// Seconds spent in Idle before the human player becomes the collector; zero or less
            /// turns auto-collect off (see OnEnterIdle).
            /// </summary>
            private float AutoCollectThresholdTimer = 8f;
            public Transform CollectorTransform;
            public Vector3 InitialPosition;
            public Vector3 Destination;

            /// <summary>
            /// Duration of the drop lerp in seconds; it also sets the speed of the drop animation.
            /// </summary>
            private float DroppingTimer = 0.5f;
            private bool CanBeAutocollected = false;
           

            /// <summary>
            /// Passed by ref to SmoothDamp, but overwritten before each call in Collecting, so
            /// SmoothDamp's stored velocity does not carry over between updates.
            /// </summary>
            private Vector3 collectingVelocity = Vector3.zero;
            /// <summary>
            /// Speed in units per second that seeds the velocity on each Collecting update.
            /// </summary>
            private float CollectingVelocity = 8f;
            private float CollectingSmoothFactor = 0.1f;
            /// <summary>
            /// Horizontal reach distance; it is compared squared (4 for the default 2) to avoid a
            /// square root.
            /// </summary>
            private float CollectingRadius = 2f;

            /// <summary>
            /// CollectibleDrop.Reset calls this before the drop starts, so OnEnterIdle sees the new
            /// value.
            /// </summary>
            public void SetAutoCollectThresholdTimer(float autoCollectThresholdTimer)
            {
                this.AutoCollectThresholdTimer = autoCollectThresholdTimer;
            }

            private void OnEnterDropping()
            {
                // Clears any collector left over from a previous use of this pooled object. A
                // trigger hit during the drop sets it again, and Idle then leaves at once.
                CollectorTransform = null;

                // Speed becomes 1 / DroppingTimer, so 2 for the default 0.5 s.
                m_collectible.PlayAnimation(DroppingTimer);
            }

            private void OnUpdateDropping()
            {
                // Fraction of the drop completed: with DroppingTimer 0.5, after 0.25 s t is 0.5
                // and the collectible is halfway; from 0.5 s on, t clamps to 1.
                float t = Mathf.Clamp01(ElapsedTimeInState / DroppingTimer);
                m_collectible.transform.position = Vector3.Lerp(InitialPosition, Destination, t);

                // The exact comparison works because Clamp01 returns exactly 1 once the time is
                // up.
                if (t == 1f)
                {
                    State = (int)CollectibleStates.Idle;
                }
            }

            private void OnEnterIdle()
            {
                // Only the on/off choice is fixed on entry; the threshold itself is read again on
                // every update.
                CanBeAutocollected = AutoCollectThresholdTimer > 0f;
            }

            private void OnUpdateIdle()
            {
                if (CanBeAutocollected && ElapsedTimeInState > AutoCollectThresholdTimer)
                {
                    // Needs WelroLorEntitiesManager to have a HumanPlayer, and it overwrites any
                    // collector set by a trigger.
                    CollectorTransform = WelroLorEntitiesManager.Instance.HumanPlayer.transform;
                }

                // Catches both the auto-collect above and a collector set earlier by
                // OnTriggerEnter.
                if (null != CollectorTransform)
                {
                    State = (int)CollectibleStates.Wait;
                }
            }

            /// <summary>
            /// Wait lasts a single update before Collecting begins.
            /// </summary>
            private void OnUpdateWait()
            {
                State = (int)CollectibleStates.Collecting;
            }

            private void OnUpdateCollecting()
            {
                // Aims one unit above the collector's origin.
                Vector3 collectorPosition = CollectorTransform.position + Vector3.up;

                var toCollector = collectorPosition - m_collectible.transform.position;

                // The vertical offset is dropped, so the seeded velocity and the radius test use
                // horizontal distance only. Example: a collector 3 away along x and 4 along z
                // gives sqrMagnitude 25, above the default limit of 4, so collecting continues.
                toCollector.y = 0f;
                collectingVelocity = toCollector.normalized * CollectingVelocity;

                // SmoothDamp still targets the full 3D point, so height is eased toward it as
                // well.
                m_collectible.transform.position = Vector3.SmoothDamp(m_collectible.transform.position, collectorPosition,
                                                                        ref collectingVelocity, CollectingSmoothFactor);
                
                if (toCollector.sqrMagnitude <= CollectingRadius * CollectingRadius)
                {
                    State = (int)CollectibleStates.Collected;
                }
            }

            private void OnEnterCollected()
            {
                // The VFX is shown first; Collect then hides the mesh and idle VFX, and subclasses
                // add their own effects there.
                m_collectible.PlayCollectVFX();
                m_collectible.Collect();
            }

            private void OnUpdateCollected()
            {
                // Polled on every update while in Collected. The object goes back to the pool only
                // once no collect particle is alive and no collect sound is playing.
                if (false == m_collectible.IsCollectVFXPlaying() && false == m_collectible.IsCollectSFXPlaying())
                    m_collectible.ReturnToPool();
            }

            //---------------------------------------------------------
            // CTOR
            //---------------------------------------------------------
            private CollectibleFSM() { throw new System.Exception("use the ctor with arguments instead!"); }
            /// <summary>
            /// The collectible passes itself so the handlers can move its transform and call its
            /// VFX and pool methods. The machine starts in None and stays there until Reset sets
            /// Dropping.
            /// </summary>
            public CollectibleFSM(Collectible /*in*/collectible) : base()
            {
                m_collectible = collectible;
                CreateStatesFromEnum(typeof(CollectibleStates));
                InitialState = (int)CollectibleStates.None;
            }
        }

        //SERIALIZED MEMBERS
        private const string ANIMATION_NAME = "CollectibleDroping";

        /// <summary>
        /// Parent for the VFX instances created by SetupFromPrefabs, which requires it.
        /// </summary>
        [SerializeField]
        private Transform m_contentsRoot = null;

        [SerializeField]
        private GameObject m_idleVFX = null;
        [SerializeField]
        private GameObject m_collectVFX = null;

        /// <summary>
        /// Stays null when no collect VFX exists, which turns the collect VFX methods into no-ops.
        /// </summary>
        private ParticleSystem[] m_collectPartSystems = null;

        /// <summary>
        /// Shown by Reset and hidden by Collect; it must be set, since Reset and SetupFromPrefabs
        /// use it without a check.
        /// </summary>
        [SerializeField]
        protected GameObject m_mesh = null;

        /// <summary>
        /// The first Animation found under this object in Awake; it may be null, which
        /// PlayAnimation tolerates.
        /// </summary>
        private Animation m_animation;

        /// <summary>
        /// Created in Awake, so Reset and ManualUpdate must not run before Awake.
        /// </summary>
        protected CollectibleFSM FSM;

        #region VIRTUALS
        //unity virtuals
        protected virtual void Awake()
        {
            // Each Collectible keeps one state machine for its whole lifetime, including across
            // pool reuse.
            FSM = new CollectibleFSM(this);

            // Only a collect VFX assigned in the inspector is scanned here. The no-argument
            // GetComponentsInChildren skips inactive children, unlike the scan in
            // SetupFromPrefabs.
            if (m_collectVFX != null)
                m_collectPartSystems = m_collectVFX.GetComponentsInChildren<ParticleSystem>();

			m_animation     = GetComponentInChildren<Animation>();
        }

        //non-unity virtuals
        public virtual void ManualUpdate()
        {
            // Nothing moves unless the owner calls this.
            FSM.ManualUpdate();
        }

        /// <summary>
        /// The FSM fields are filled before State is set, so the Dropping handlers read the new
        /// values.
        /// </summary>
        public virtual void Reset(Vector3 position, Vector3 destination)
        {
            transform.position = position;

            m_mesh.SetActive(true);

            if (null != m_idleVFX)
            {
                m_idleVFX.SetActive(true);
            }

            FSM.InitialPosition    = position;
            FSM.Destination        = destination;
           
            FSM.State = (int)CollectibleStates.Dropping;
        }

        /// <summary>
        /// Assigns the mesh, then instantiates the idle and collect VFX under m_contentsRoot. It
        /// throws if the root is missing, a VFX slot is already filled or a prefab is null, so it
        /// can succeed only once per object. The mesh is already replaced when a later check
        /// throws.
        /// </summary>
        public void SetupFromPrefabs(Mesh mesh, GameObject idle_vfx_prefab, GameObject collect_vfx_prefab)
        {
            MeshFilter meshRef  = m_mesh.GetComponent<MeshFilter> ();
            meshRef.mesh        = mesh;

            if (null == m_contentsRoot)
            {
                throw new System.Exception("m_contentRoot is null in " + gameObject.name);
            }

            if (null != m_idleVFX)
            {
                throw new System.Exception("m_idleVFX already defined in " + gameObject.name);
            }

            if (null == idle_vfx_prefab)
            {
                throw new System.ArgumentNullException("idle_vfx_prefab");
            }

            var idle_vfx = Instantiate(idle_vfx_prefab, m_contentsRoot.transform, false);

            if (null == idle_vfx)
            {
                throw new System.Exception("idle_vfx not Instantiated!");
            }

            m_idleVFX = idle_vfx;
            m_idleVFX.SetActive(true);

            if (null != m_collectVFX)
            {
                throw new System.Exception("m_collectVFX already defined in " + gameObject.name);
            }

            if (null == collect_vfx_prefab)
            {
                throw new System.ArgumentNullException("collect_vfx_prefab");
            }

            var collect_vfx = Instantiate(collect_vfx_prefab, m_contentsRoot.transform, false);

            if (null == collect_vfx)
            {
                throw new System.Exception("collect_vfx not Instantiated!");
            }

            m_collectVFX = collect_vfx;
            // The true argument includes inactive children, since the instance is about to be
            // deactivated.
            m_collectPartSystems = m_collectVFX.GetComponentsInChildren<ParticleSystem>(true);
            // Kept hidden until PlayCollectVFX.
            m_collectVFX.SetActive(false);
        }
        #region animations
        public void PlayAnimation(float time)
        {
            if (m_animation != null)
            {
                m_animation.Play();
                // Speed is 1 / time, so a time of 0.5 plays the clip at double speed.
                m_animation[ANIMATION_NAME].speed = 1f / time;
            }
        }
        #endregion //animations

        #region vfx
        public void PlayCollectVFX()
        {
            // Without particle systems found in Awake or SetupFromPrefabs the collect VFX is never
            // shown.
            if (m_collectPartSystems == null)
				return;

            m_collectVFX.SetActive(true);
        }

        /// <summary>
        /// Called when returning to the pool, so a reused collectible starts with the collect VFX
        /// hidden.
        /// </summary>
        public void StopCollectVFX()
        {
            if (m_collectPartSystems == null)
                return;

            m_collectVFX.SetActive(false);
        }
        #endregion //vfx

        /// <summary>
        /// True while any collect particle system still has live particles; false when there are no
        /// systems or the array is empty.
        /// </summary>
        public virtual bool IsCollectVFXPlaying()
        {
            if (m_collectPartSystems == null)
                return false;

            for (int i = 0; i < m_collectPartSystems.Length; i++)
            {
                if (m_collectPartSystems[i].IsAlive())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Base collectibles have no sound; CollectibleDrop overrides this.
        /// </summary>
        public virtual bool IsCollectSFXPlaying()
        {
            return false;
        }
        #endregion //non-unity virtuals

        #region non-virtual


        public override void OnBackFromPool()
        {
            base.OnBackFromPool();
        }

        public override void OnReturnToPool(bool populating)
        {
            // Hides the collect VFX before pooling so it is not visible on reuse.
            StopCollectVFX();
            base.OnReturnToPool(populating);
        }

        private void OnTriggerEnter(Collider other)
        {
            Targetable targetable = other.GetComponent<Targetable>();
            if (null == targetable)
            {
                return;
            }

            // Only Human-side targetables pick up collectibles; all other sides are ignored.
            const TargetableSide sidesMask = TargetableSide.Human;
            if ((targetable.Side & sidesMask) == 0)
            {
                return;
            }

            StartCollectingWithTransform(other.transform);
        }

        /// <summary>
        /// In Idle, the next update picks this up; during Collecting it retargets the pull;
        /// entering Dropping clears it.
        /// </summary>
        public void StartCollectingWithTransform(Transform _collector)
        {
            FSM.CollectorTransform = _collector;
        }

        /// <summary>
        /// Hides the visible parts only; the object stays active until the Collected state returns
        /// it to the pool.
        /// </summary>
        public virtual void Collect()
        {
            m_mesh.SetActive(false);
            if (m_idleVFX != null)
            {
                m_idleVFX.SetActive(false);
            }
        }
        #endregion //non-virtual
    }
}
