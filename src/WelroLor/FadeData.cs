namespace WelroLor
{
    /// <summary>
    /// One screen fade run by FadeOverlay, in three phases on unscaled time: fade in (the overlay
    /// covers the screen), freeze (covered), fade out. The three times are the phases' durations
    /// in that order; the four callbacks are called at the start of the fade in, when the screen is
    /// covered, at the end of the freeze (startFadeOutCallback) and when the fade out is done.
    /// With manualFreezeSkip the freeze lasts until FadeOverlay.SkipFreeze.
    /// Example: (0.5, 0.5, 0.5, null, swap, intro, null) covers in 0.5 s, calls swap, holds 0.5 s,
    /// calls intro and uncovers in 0.5 s.
    /// </summary>
    public class FadeData
    {
        public float fadeInTime;
        public float freezeTime;
        public float fadeOutTime;

        public FadeCallback startFadeInCallback;
        public FadeCallback endFadeInCallback;
        public FadeCallback startFadeOutCallback;
        public FadeCallback endFadeOutCallback;

        public bool manualFreezeSkip = false;

        public FadeData(float closedWaitTime, float fadingTime, float opactityAtOpened, FadeCallback onClosed, FadeCallback onOpened, FadeCallback onOpening, FadeCallback onClosing)
        {
            fadeInTime = closedWaitTime;
            freezeTime = fadingTime;
            fadeOutTime = opactityAtOpened;

            startFadeInCallback = onClosed;
            endFadeInCallback = onOpened;
            startFadeOutCallback = onOpening;
            endFadeOutCallback = onClosing;
        }
    }
}
