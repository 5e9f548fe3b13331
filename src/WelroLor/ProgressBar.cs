using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
    public class ProgressBar : MonoBehaviourExtended
    {
        /**********************************************************
         * Member
         */

        public Image m_Image;
        /// <summary>
        /// Displayed fill; it moves toward m_ProgressTarget at a rate set by m_ProgressDamping.
        /// </summary>
        float m_Progress;
        float m_ProgressTarget;
        [Range(0, 3.0F)]
        public float m_ProgressDamping;
        /// <summary>
        /// Direction of the current easing; it stops the easing once the target is reached or
        /// passed.
        /// </summary>
        private float m_ProgressSign = 1.0f;


        /*********************************************
        * Methods
        */

        /// <summary>
        /// Called right after the game started.
        /// </summary>
        void Start()
        {

        }

        //I cannot override manualupdate because it will be rendered by another class
        public void Update()
        {
        }

        /// <summary>
        /// Updates the progress bar to fill between [0:1]
        /// </summary>
        /// <param name="progressValue">Value which is applied on the progress bar.</param>
        public void Update(float progressValue)
        {
            float dt = TimeManager.GUIDeltaTime;

            if (dt == 0.0F)
                return;

            // Only a new target re-evaluates direction; zero damping snaps at once.
            if (m_ProgressTarget != progressValue)
            {
                m_ProgressTarget = progressValue;
                if (m_ProgressDamping == 0.0f)
                {
                    m_Progress = m_ProgressTarget;
                    m_Image.fillAmount = m_Progress;
                }
                else
                {
                    m_ProgressSign = Mathf.Sign(m_ProgressTarget - m_Progress);
                }
            }

            // Dampen the progress bar if damping is set.
            if (m_ProgressSign * m_ProgressTarget > m_ProgressSign * m_Progress)
            {
                m_Progress = Damp(m_Progress, m_ProgressTarget, dt, m_ProgressDamping);
                // Snaps once within 0.001, since damping only approaches the target.
                if (Mathf.Abs(m_ProgressTarget - m_Progress) < 0.001)
                {
                    m_Progress = m_ProgressTarget;
                }
                // Idle state update
                m_Image.fillAmount = m_Progress;
            }
        }

        /// <summary>
        /// Jumps straight to the value with no easing, even while GUI time is paused.
        /// </summary>
        public void QuickFill(float progressValue)
        {
            m_ProgressTarget = progressValue;
            m_Progress = m_ProgressTarget;
            m_Image.fillAmount = m_Progress;
        }

        /// <summary>
        /// A damping blended method. For dt = 0, it returns 'source'. For dt = infinity, it returns 'target'.
        /// </summary>
        /// <param name="source">Original value</param>
        /// <param name="target">Targeted value</param>
        /// <param name="dt">Time that we can blend</param>
        /// <param name="factor">Speed of the blending</param>
        /// <returns>A blended value of source and target, which is stable for infinitly small and large dt.</returns>
        public float Damp(float source, float target, float dt, float factor)
        {
            // Weighted mean: with factor 0.5 and dt 0.5, from 0 to 1 it gives 0.5; factor and dt
            // both zero divide by zero.
            return (source * factor + target * dt) / (factor + dt);
        }
    }
}
