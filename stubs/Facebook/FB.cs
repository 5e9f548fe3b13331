// Stand-in for the Facebook SDK for Unity: FB.Init, FB.IsInitialized, FB.ActivateApp.
namespace Facebook.Unity
{
    public delegate void InitDelegate();

    /// <summary>
    /// No Facebook connection is made: Init marks the SDK ready and calls its callback at once;
    /// ActivateApp (only valid after Init, as in the SDK) records the app activation in the log.
    /// </summary>
    public sealed class FB
    {
        private static bool s_isInitialized;

        public static bool IsInitialized
        {
            get { return s_isInitialized; }
        }

        public static void Init(InitDelegate onInitComplete = null)
        {
            s_isInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            if (!s_isInitialized)
            {
                UnityEngine.Debug.LogError("FB.Init() has to be called before FB.ActivateApp()");
                return;
            }
            UnityEngine.Debug.Log("[FB] App activated");
        }
    }
}
