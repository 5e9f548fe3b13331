using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Drives its animator by hand from Refresh, so the animator runs only on GUI time.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class HealthBar : MonoBehaviourExtended
    {
        /*********************************************
        * Member
        */

        public ProgressBar m_MainBar;
        public ProgressBar m_SecondaryBar;
        private Animator m_Animator;

        private float m_ProgressLatest;
        private float m_Progress;

        /*********************************************
        * Methods
        */
        protected static class HealthBarConstants
        {
            public static int ANIMATOR_PARAMETER_ONCOLOR = Animator.StringToHash("OnColor");
        }

        /// <summary>
        /// Called right before the game starts. Use for local references.
        /// </summary>
        private void Awake()
        {
            m_Animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Called right after the game started.
        /// </summary>
        private void Start()
        {
            // Freezes the animator so it advances only through the manual Update in Refresh.
            m_Animator.speed = 0.0f;
        }

        /// <summary>
        /// Stores the latest health progress, applied on the next update.
        /// </summary>
        /// <param name="healthProgress">Percentage [0;1] of the current health over maximum health of the player.</param>
        public void OnHealthProgressChanged(float healthProgress)
        {
            // Only stores the value; the bars change on the next ManualUpdate.
            m_ProgressLatest = healthProgress;
        }

        public override void ManualUpdate()
        {
            Refresh(m_ProgressLatest);
        }

        /// <summary>
        /// Updates the health bar to progress the filling along the [0:1] intervall.
        /// </summary>
        /// <param name="progressValue">Progress which is applied.</param>
        public void Refresh(float progressValue)
        {
            float dt = TimeManager.GUIDeltaTime;

            // Skips work while GUI time is paused or the bar is hidden, leaving the stored
            // progress unchanged.
            if (dt == 0.0F || !gameObject.activeInHierarchy)
                return;

            // Triggers the colour animation once per distinct value, not every frame.
            if (m_Progress != progressValue)
            {
                m_Progress = progressValue;

                // Play back sprite animations if the health amount changed
                m_Animator.SetTrigger(HealthBarConstants.ANIMATOR_PARAMETER_ONCOLOR);
            }

            m_MainBar.Update(m_Progress);

            if (m_SecondaryBar != null)
                m_SecondaryBar.Update(m_Progress);

            // Idle state update
            m_Animator.speed = 1.0F;
            m_Animator.Update(dt);
            m_Animator.speed = 0.0F;
        }
    }

}
