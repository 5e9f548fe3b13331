/*
 * Shows an enemy's health as a camera-facing bar that fades in when health changes and fades out
 * after a set idle time. NotifyHealthChanged activates the object, stores the new health fraction
 * and restarts the display timer. Unity's per-frame Update pushes that fraction to the main image
 * and the second bar, and counts the timer down on GUI time. The animator's fade triggers pair
 * with OnFadeOutComplete, called from the fade-out animation, which deactivates the object again.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

/// <summary>
/// Manages the enemies above-head health bar.
/// </summary>

namespace WelroLor
{
    public class EnemyHealthBar : MonoBehaviourExtended
    {
        /************************************************
         * Constants
         */
        private const string c_fadeInTrigger = "FadeIn";
        private const string c_fadeOutTrigger = "FadeOut";
        private const string c_resetStateTrigger = "ResetState";

        /************************************************
         * Member
         */
        private Animator m_animator;

        [SerializeField] private Image m_MainBar;
        [SerializeField] private ProgressBar m_SecondBar;

        [Range(0,10)]
        [SerializeField] private float m_displayDuration;
        /// <summary>
        /// Seconds left before the fade-out; zero or below means hidden or fading, which
        /// NotifyHealthChanged uses to decide whether to fire FadeIn again.
        /// </summary>
        private float m_displayTimer;

        private float m_currentEnemyHealth;

        /************************************************
         * Methods
         */

        public void Awake()
        {
            m_animator = GetComponent<Animator>();
        }

        public void SetTarget(GameObject newTarget)
        {
            // Starts the new target at full health (1) and keeps the bar hidden until the first
            // health change arrives.
            m_currentEnemyHealth = 1;
            gameObject.SetActive(false);
        }

        // You CANNOT use manual update, ENEMIES DOESNT call this function
        public void Update()
        {
            if(m_MainBar.fillAmount != m_currentEnemyHealth)
            {
                m_MainBar.fillAmount = m_currentEnemyHealth;
            }

            m_SecondBar.Update(m_currentEnemyHealth);
            
            // The countdown runs only while positive, so the fade-out fires once, on the frame the
            // timer crosses zero; a 3 s duration with 0.02 s GUI frames fires it after about 150
            // frames.
            if(m_displayTimer > 0.0f)
            {
                m_displayTimer -= TimeManager.GUIDeltaTime;
                if(m_displayTimer <= 0.0f)
                {
                    // Clearing any pending FadeIn stops a trigger set earlier in the same frame
                    // from restarting the fade-in after this fade-out.
                    m_animator.ResetTrigger(c_fadeInTrigger);
                    m_animator.SetTrigger(c_fadeOutTrigger);
                }
            }
        }

        private void LateUpdate()
        {
            var mainCameraTransform = Camera.main.transform;
            // Copying the camera's forward and up keeps the bar parallel to the screen; LateUpdate
            // applies it after the frame's Update calls.
            transform.rotation = Quaternion.LookRotation(mainCameraTransform.forward, mainCameraTransform.up);
        }

        /// <summary>
        /// Update the health bar when there is a change
        /// </summary>
        /// <param name="newPercentage">New percentage of health</param>
        public void NotifyHealthChanged(float newPercentage)
        {
            gameObject.SetActive(true);
            // FadeIn fires only when the bar was not already showing; a hit during display just
            // extends the timer to the full duration.
            if(m_displayTimer <= 0.0f)
            {
                m_animator.ResetTrigger(c_fadeOutTrigger);
                m_animator.SetTrigger(c_fadeInTrigger);
            }
            m_displayTimer = m_displayDuration;
            m_currentEnemyHealth = newPercentage;
        }

        public void NotifyDeath()
        {
            // Fades out only if the bar is still showing, so a bar that has already faded keeps
            // its state.
            if(m_displayTimer > 0.0f)
            {
                m_animator.ResetTrigger(c_fadeInTrigger);
                m_animator.SetTrigger(c_fadeOutTrigger);
            }
        }

        /************************************************
         * Animator Callbacks methods
         */

        public void OnFadeOutComplete()
        {
            gameObject.SetActive(false);
        }

    }
}
