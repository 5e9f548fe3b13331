// Stand-in for the Unity engine: Time (frame clock advanced by PlayerLoop.Step, scaled by timeScale).
namespace UnityEngine
{
    // realtimeSinceStartup follows the simulated frames (unscaled), so runs are repeatable.
    public sealed class Time
    {
        private static float s_time;
        private static float s_deltaTime;
        private static float s_unscaledTime;
        private static float s_unscaledDeltaTime;
        private static float s_fixedTime;
        private static float s_timeScale = 1f;
        private static float s_levelLoadTime;
        private static int s_frameCount;
        internal static bool s_inFixedUpdate;

        public static float time
        {
            get { return s_inFixedUpdate ? s_fixedTime : s_time; }
        }

        public static float deltaTime
        {
            get { return s_deltaTime; }
        }

        public static float unscaledTime
        {
            get { return s_unscaledTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_unscaledDeltaTime; }
        }

        public static float fixedTime
        {
            get { return s_fixedTime; }
        }

        // One FixedUpdate runs per frame, so the fixed step is the frame's scaled step.
        public static float fixedDeltaTime
        {
            get { return PlayerLoop.FrameDuration * s_timeScale; }
            // The assigned value is ignored in this stub, unlike Unity, which keeps it as the
            // interval between FixedUpdate calls.
            set { }
        }

        public static float realtimeSinceStartup
        {
            get { return s_unscaledTime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return s_time - s_levelLoadTime; }
        }

        public static int frameCount
        {
            get { return s_frameCount; }
        }

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float frameDuration)
        {
            s_frameCount++;
            s_unscaledDeltaTime = frameDuration;
            s_unscaledTime += frameDuration;
            s_deltaTime = frameDuration * s_timeScale;
            s_time += s_deltaTime;
            s_fixedTime = s_time;
        }

        internal static void MarkLevelLoaded()
        {
            s_levelLoadTime = s_time;
        }

        internal static void ResetTime()
        {
            s_time = 0f;
            s_deltaTime = 0f;
            s_unscaledTime = 0f;
            s_unscaledDeltaTime = 0f;
            s_fixedTime = 0f;
            s_timeScale = 1f;
            s_levelLoadTime = 0f;
            s_frameCount = 0;
            s_inFixedUpdate = false;
        }
    }
}
