/*
 * Animates the loot card that flies from its starting spot to the loot counter. Start builds an
 * empty card under this object and measures the show clip's length by briefly playing OnShow and
 * then OnHide. Show fills the card with drop data, fires OnShow and returns that length so the
 * caller knows how long to wait. The animator is kept at speed zero and advanced only by
 * ManualUpdate on GUI time. Translate places the card between its saved start and a target
 * according to m_Progress, which this class only resets to 0 in Show.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{

    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Animator))]
    public class LootCounter_CardPreview : MonoBehaviourExtended
    {
        /*********************************************
        * Member
        */
        private Animator m_Animator;
        private RectTransform m_RectTransform;
        /// <summary>
        /// Saved in Awake as the fixed origin that Translate blends from.
        /// </summary>
        private Vector3 m_RectTransformLocalPositionBackup;

        private MightyCard m_CardPreview;

        [SerializeField] private GameObject m_AppearanceEffects;
        [SerializeField] private GameObject m_TrailEffects;

        private GUIParticleSystem m_AppearanceParticleSystem;
        private GUIParticleSystem m_TrailParticleSystem;

        // Animation progress in the [0;1] interval. (Animator doesn't allow to set progress).
        [SerializeField] private float m_Progress;
        private float m_ShowDuration;

        /*********************************************
        * Methods
        */

        /// <summary>
        /// Called right before the game starts. Use for local references.
        /// </summary>
        private void Awake()
        {
            m_Animator = GetComponent<Animator>();
            m_RectTransform = GetComponent<RectTransform>();
            m_RectTransformLocalPositionBackup = m_RectTransform.localPosition;

            if (m_AppearanceEffects != null)
            {
                m_AppearanceParticleSystem = m_AppearanceEffects.GetComponent<GUIParticleSystem>();
                if (m_AppearanceParticleSystem == null)
                {
                    m_AppearanceParticleSystem = m_AppearanceEffects.AddComponent<GUIParticleSystem>();
                }
            }

            if (m_TrailEffects != null)
            {
                m_TrailParticleSystem = m_TrailEffects.GetComponent<GUIParticleSystem>();
                if (m_TrailParticleSystem == null)
                {
                    m_TrailParticleSystem = m_TrailEffects.AddComponent<GUIParticleSystem>();
                }
            }
        }

        private void Start()
        {
            // Speed 0 stops the animator from advancing by itself; time passes only through
            // ManualUpdate and InitializeShowDuration.
            m_Animator.speed = 0.0f;

            m_CardPreview = MightyCardData.InstantiateMightyCard(null);
            m_CardPreview.transform.SetParent(transform);

            RectTransform rectTransform = m_CardPreview.transform as RectTransform;
            // Zero local position and unit scale center the card on this object, whatever its
            // transform was before parenting.
            rectTransform.localPosition = Vector3.zero;
            rectTransform.localScale = Vector3.one;

            InitializeShowDuration();
        }

        private void InitializeShowDuration()
        {
            m_Animator.speed = 1.0f;
            m_Animator.SetTrigger("OnShow");
            // A small step processes the trigger so that layer 0 reports a clip; the first clip's
            // length is taken as the show duration.
            m_Animator.Update(0.01f);
            AnimatorClipInfo[] clipInfos = m_Animator.GetCurrentAnimatorClipInfo(0);

            m_ShowDuration = clipInfos[0].clip.length;

            // The preview is then sent back to hidden and its effects stopped, leaving it idle
            // until the first Show.
            m_Animator.SetTrigger("OnHide");
            m_Animator.Update(0.01f);
            m_Animator.speed = 0.0f;
            StopAppearanceEffects();
            StopTrailEffects();
        }

        public override void ManualUpdate()
        {
            float dt = TimeManager.GUIDeltaTime;
            if (dt == 0.0f)
                return;

            m_Animator.speed = 1.0f;
            m_Animator.Update(dt);
            m_Animator.speed = 0.0f;
        }

        public float Show(GearDrop gearDrop)
        {
            m_CardPreview.SetCardData(gearDrop);
            return Show();
        }

        public float Show(MaterialDrop materialDrop)
        {
            m_CardPreview.SetCardData(materialDrop);
            // Material previews reset the effect particles to white before showing, while gear
            // previews keep whatever color was set last.
            SetEffectsColor(Color.white);
            return Show();
        }

        public float Show()
        {
            m_Progress = 0.0f;
            m_Animator.SetTrigger("OnShow");
            // Returns the measured clip length at once; the animation itself advances only as
            // ManualUpdate is called.
            return m_ShowDuration;
        }

        public void Hide()
        {
            m_Animator.SetTrigger("OnHide");
        }

        public void PlayAppearanceEffects()
        {
            m_AppearanceParticleSystem.PlayParticles();
        }

        public void StopAppearanceEffects()
        {
            m_AppearanceParticleSystem.StopParticles();
        }

        public void PlayTrailEffects()
        {
            m_TrailParticleSystem.PlayParticles();
        }

        public void StopTrailEffects()
        {
            m_TrailParticleSystem.StopParticles();
        }

        #region FxMethod
        public void ShowEffects()
        {
            m_AppearanceParticleSystem.ShowParticles();
            m_TrailParticleSystem.ShowParticles();
        }

        public void HideEffects()
        {
            m_AppearanceParticleSystem.HideParticles();
            m_TrailParticleSystem.HideParticles();
        }

        public void SetEffectsColor( Color color )
        {
            int length = m_AppearanceParticleSystem.ParticleSystems.Length;
            //PARTICLES DO NOT HAVE START-COLOR INTERFACE, SO YOU MUST SET IT DIRECTLY
            for (int i = 0; i < length; ++i)
            {
                m_AppearanceParticleSystem.ParticleSystems[i].startColor = color;
            }
            length = m_TrailParticleSystem.ParticleSystems.Length;
            //PARTICLES DO NOT HAVE START-COLOR INTERFACE, SO YOU MUST SET IT DIRECTLY
            for (int i = 0; i < length; ++i)
            {
                m_TrailParticleSystem.ParticleSystems[i].startColor = color;
            }
        }
        #endregion

        public void Translate(RectTransform targetRectTransform)
        {
            // Linear blend of local positions: with start (0,0,0), target (100,40,0) and progress
            // 0.25 the card sits at (25,10,0); progress 1 puts it on the target.
            m_RectTransform.localPosition = m_RectTransformLocalPositionBackup * (1.0f - m_Progress ) + targetRectTransform.localPosition * m_Progress;
        }
    }
}
