// Stand-in for the Unity engine: Screen, Resolution, SleepTimeout, SystemInfo and Profiler (plain fixed values).
using System;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    // A 1920x1080 screen; SetResolution changes it.
    public sealed class Screen
    {
        private static int s_width = 1920;
        private static int s_height = 1080;

        public static int width
        {
            get { return s_width; }
        }

        public static int height
        {
            get { return s_height; }
        }

        public static float dpi { get; set; } = 320f;

        public static bool fullScreen { get; set; } = true;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static Resolution currentResolution
        {
            get { return new Resolution { width = s_width, height = s_height, refreshRate = 60 }; }
        }

        public static Resolution[] resolutions
        {
            get { return new Resolution[] { currentResolution }; }
        }

        /// <summary>
        /// This stub changes width and height at once; Unity applies a resolution switch only after
        /// the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width;
            s_height = height;
            fullScreen = fullscreen;
        }
    }

    public sealed class SystemInfo
    {
        public static string deviceModel { get; set; } = "Stand-in Device";

        public static string deviceUniqueIdentifier { get; set; } = Environment.MachineName.ToLowerInvariant() + "-0001";

        public static string graphicsDeviceName { get; set; } = "Stand-in GPU";

        public static string graphicsDeviceVendor { get; set; } = "Stand-in";

        // Every render texture format counts as supported.
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            return true;
        }
    }

    public sealed class Profiler
    {
        // A rough size: the object's own fields (no native memory here).
        public static int GetRuntimeMemorySize(Object o)
        {
            if (o == null)
            {
                return 0;
            }
            int size = 16;
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                size += t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly).Length * 8;
            }
            return size;
        }
    }
}
