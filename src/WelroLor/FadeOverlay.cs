using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Full-screen overlay (held by MightyGlobalData, on the fade canvas) that runs one FadeData at
    /// a time through its CanvasGroup's alpha: fade in to opaque, freeze, fade out to transparent,
    /// on unscaled time so it runs while the game is paused. While visible it blocks input.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class FadeOverlay : MonoBehaviour
    {
        private enum FadePhase
        {
            Idle,
            FadingIn,
            Frozen,
            FadingOut,
        }

        private CanvasGroup m_canvasGroup = null;
        private FadeData m_fadeData = null;
        private FadePhase m_phase = FadePhase.Idle;
        private float m_alpha = 0.0f;
        private float m_freezeElapsed = 0.0f;
        private bool m_freezeSkipRequested = false;

        private void Awake()
        {
            m_canvasGroup = GetComponent<CanvasGroup>();
            ApplyAlpha();
        }

        /// <summary>
        /// Starts a fade, replacing any running one; the fade in starts from the current opacity.
        /// </summary>
        public void StartFade(FadeData fadeData)
        {
            if (fadeData == null)
            {
                return;
            }

            m_fadeData = fadeData;
            m_phase = FadePhase.FadingIn;
            m_freezeElapsed = 0.0f;
            m_freezeSkipRequested = false;

            if (fadeData.fadeInTime <= 0.0f)
            {
                m_alpha = 1.0f;
            }
            ApplyAlpha();

            Call(fadeData.startFadeInCallback);
        }

        /// <summary>
        /// Ends the freeze now (or as soon as the screen is covered, when called during the fade in).
        /// </summary>
        public void SkipFreeze()
        {
            if (m_phase == FadePhase.Frozen)
            {
                EndFreeze();
            }
            else if (m_phase == FadePhase.FadingIn)
            {
                m_freezeSkipRequested = true;
            }
        }

        private void Update()
        {
            if (m_phase == FadePhase.Idle || m_fadeData == null)
            {
                return;
            }

            FadeData fadeData = m_fadeData;
            float deltaTime = Time.unscaledDeltaTime;

            switch (m_phase)
            {
                case FadePhase.FadingIn:
                    m_alpha = fadeData.fadeInTime > 0.0f ? Mathf.Min(1.0f, m_alpha + deltaTime / fadeData.fadeInTime) : 1.0f;
                    ApplyAlpha();
                    if (m_alpha >= 1.0f)
                    {
                        m_phase = FadePhase.Frozen;
                        m_freezeElapsed = 0.0f;
                        Call(fadeData.endFadeInCallback);

                        // The callback may have started another fade or skipped the freeze.
                        if (m_fadeData == fadeData && m_phase == FadePhase.Frozen && m_freezeSkipRequested)
                        {
                            EndFreeze();
                        }
                    }
                    break;

                case FadePhase.Frozen:
                    if (!fadeData.manualFreezeSkip)
                    {
                        m_freezeElapsed += deltaTime;
                        if (m_freezeElapsed >= fadeData.freezeTime)
                        {
                            EndFreeze();
                        }
                    }
                    break;

                case FadePhase.FadingOut:
                    m_alpha = fadeData.fadeOutTime > 0.0f ? Mathf.Max(0.0f, m_alpha - deltaTime / fadeData.fadeOutTime) : 0.0f;
                    ApplyAlpha();
                    if (m_alpha <= 0.0f)
                    {
                        m_phase = FadePhase.Idle;
                        m_fadeData = null;
                        Call(fadeData.endFadeOutCallback);
                    }
                    break;
            }
        }

        private void EndFreeze()
        {
            FadeData fadeData = m_fadeData;
            m_phase = FadePhase.FadingOut;
            m_freezeSkipRequested = false;
            Call(fadeData.startFadeOutCallback);
        }

        private void ApplyAlpha()
        {
            if (m_canvasGroup == null)
            {
                return;
            }

            m_canvasGroup.alpha = m_alpha;
            m_canvasGroup.blocksRaycasts = m_alpha > 0.0f;
        }

        private static void Call(FadeCallback callback)
        {
            if (callback != null)
            {
                callback();
            }
        }
    }
}
