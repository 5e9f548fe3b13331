/*
 * Tints a shared vignetting material toward an alert color while the human player's health is low.
 * OnHealthChanged, registered with the player's health watcher, starts or stops the attached
 * Animation. Update lerps the color by m_vignettingAnimation and writes to the material only when
 * the color changes.
 */
using UnityEngine;

namespace WelroLor
{
    [RequireComponent(typeof(Animation))]
    public class Vignetting : MonoBehaviour
    {
        private const string VIGNETTING_COLOR_UNIFORM = "_VignettingColor";
        private const float LOW_HEALTH_LIMIT = 0.25f;

        public Color m_vignettingAlertColor = Color.red;
        [Range(0f, 1f)]
        public float m_vignettingAnimation = 0f;

        private Animation m_lowHealthAnimation;
        private Color m_initialColor;
        private Color m_currentColor;
        private Material m_vignettingMaterial;

        void Start()
        {
            m_vignettingMaterial = MightyDataManager.Instance.VignettingMaterial;

            m_initialColor = m_vignettingMaterial.GetColor(VIGNETTING_COLOR_UNIFORM);
            m_currentColor = m_initialColor;

            m_lowHealthAnimation = GetComponent<Animation>();

            HumanGamePlayer humanPlayer = WelroLorEntitiesManager.Instance.HumanPlayer;

            if (humanPlayer != null)
            {
                humanPlayer.HealthWatcher.Add(OnHealthChanged);
            }
        }

        public void OnHealthChanged(float newHealthPercentage)
        {
            // Low health means above zero and at most 25%: 0.2 plays the animation, while 0 or 0.3
            // stops it and resets the blend.
            if (newHealthPercentage <= LOW_HEALTH_LIMIT && newHealthPercentage > 0)
            {
                if (!m_lowHealthAnimation.isPlaying)
                {
                    m_lowHealthAnimation.Play();
                }
            }
            else if (m_lowHealthAnimation.isPlaying)
            {
                m_lowHealthAnimation.Stop();
                m_vignettingAnimation = 0f;
            }
        }

        void Update()
        {
            // At 0.5, the color is halfway between the starting color and the alert color.
            Color c = Color.Lerp(m_initialColor, m_vignettingAlertColor, m_vignettingAnimation);
			
            if (m_currentColor != c)
            {
                m_vignettingMaterial.SetColor(VIGNETTING_COLOR_UNIFORM, c);
                m_currentColor = c;
            }
        }
    }
}
