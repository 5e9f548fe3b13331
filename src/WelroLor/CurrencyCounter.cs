/*
 * Shows a currency total that counts up to each new higher value over a fixed duration and drops
 * at once to a lower one. OnCurrencyGathered stores the latest total, and each ManualUpdate
 * applies it. The Animator is frozen and stepped by hand with the GUI delta time, so the bump
 * animation triggered on every increase runs only in step with that clock.
 */
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using MightyAttributes;

namespace WelroLor
{
    [RequireComponent(typeof(Animator))]
    public class CurrencyCounter : Rendavio.MonoBehaviourExtended
    {
        protected static class CurrencyCounterConstants
        {
            public const ushort STRING_BUILDER_LENGTH = 5;
            public const string STRING_BUILDER_FORMAT = "{0:F0}";

            public static int ANIMATOR_PARAMETER_ONBUMP = Animator.StringToHash("OnBump");
        }

        public Text m_Label = null;

        /// <summary>
        /// Seconds taken to count up to a new higher total. At 0 the speed division gives infinity,
        /// and Mathf.Min then snaps the display to the total at once.
        /// </summary>
        [MinValue(0.0f)]
        public float m_CurrencyIncrementDuration = 0.5f;

        private StringBuilder m_LabelStringBuilder = new StringBuilder(CurrencyCounterConstants.STRING_BUILDER_LENGTH);

        private float m_CurrencyAmountLastest = 0;

        private Animator m_Animator = null;
        private float m_CurrencyAmount = 0.0f;
        /// <summary>
        /// The total being counted toward; the shown amount never goes above it.
        /// </summary>
        private float m_CurrencyIncrementMax = 0.0f;
        /// <summary>
        /// Units per second, fixed whenever a new higher total arrives.
        /// </summary>
        private float m_CurrencyIncrementSpeed = 0.0f;


        void Awake()
        {
            m_Animator = GetComponent<Animator>();
        }

        void Start()
        {
            // Manually update counting values in the animator only.
            m_Animator.speed = 0.0f;
        }

        // MightyGUIController updates with Rendavio framework
        public override void ManualUpdate()
        {
            Refresh(m_CurrencyAmountLastest);
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Only stored; shown on the next ManualUpdate.
        /// </summary>
        public void OnCurrencyGathered(int currencyAmount)
        {
            m_CurrencyAmountLastest = currencyAmount;
        }

        public void Refresh(float currencyValue)
        {
            float deltaTime = Rendavio.TimeManager.GUIDeltaTime;

            // A zero GUI delta time or an inactive object skips both the counting and the Animator
            // step.
            if (deltaTime == 0.0f || !gameObject.activeInHierarchy)
                return;

            float currencyValueNewMax = currencyValue;
            if (currencyValueNewMax > m_CurrencyIncrementMax)
            {
                // New max, trigger animation.
                m_Animator.SetTrigger(CurrencyCounterConstants.ANIMATOR_PARAMETER_ONBUMP);

                m_CurrencyIncrementMax = currencyValueNewMax;
                // Computed from the shown amount, so each raise takes the full duration from now.
                // Example: shown 100, new total 150 and duration 0.5 give 100 per second, so after
                // 0.1 s the label shows 110.
                m_CurrencyIncrementSpeed = (m_CurrencyIncrementMax - m_CurrencyAmount) / m_CurrencyIncrementDuration;
            }
            else if (currencyValueNewMax < m_CurrencyIncrementMax)
            {
                // No animation, direct change of value.
                m_CurrencyIncrementMax = currencyValueNewMax;
                // A lower total is shown at once, without animation.
                m_CurrencyAmount = currencyValueNewMax;
                m_Label.text = Mathf.Round(m_CurrencyAmount).ToString(CultureInfo.InvariantCulture);
            }

            if (m_CurrencyIncrementMax > m_CurrencyAmount)
            {
                // Min keeps the last step from going past the total.
                m_CurrencyAmount = Mathf.Min(m_CurrencyIncrementMax, m_CurrencyAmount + m_CurrencyIncrementSpeed * deltaTime);

                m_LabelStringBuilder.Remove(0, m_LabelStringBuilder.Length);
                m_LabelStringBuilder.AppendFormat(CultureInfo.InvariantCulture, CurrencyCounterConstants.STRING_BUILDER_FORMAT, Mathf.Round(m_CurrencyAmount));
                m_Label.text = (m_LabelStringBuilder.ToString());
            }

            // Apply animation on labels through time scale.
            m_Animator.speed = 1.0f;
            // Advances the frozen Animator by exactly this GUI frame, then freezes it again.
            m_Animator.Update(deltaTime);
            m_Animator.speed = 0.0f;
        }
    }
}
