// Stand-in for the Unity engine: Application (paths, platform values, log event, quit).
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class Application
    {
        // The folder persistentDataPath points to: $UNITY_PERSISTENT_DATA_PATH when set, else a folder under local app data.
        public const string PersistentDataPathVariable = "UNITY_PERSISTENT_DATA_PATH";

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static string version
        {
            get { return "1.0"; }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Rendavio", "WelroLor");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // The data folder next to the program: <AppContext.BaseDirectory>/StreamingAssets.
        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        // The last URL asked to open (nothing is opened: there is no browser here).
        public static string lastOpenedURL { get; private set; }

        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            Console.Out.WriteLine("Application.OpenURL: " + url);
        }

        // Sends OnApplicationQuit to every script and asks the host to stop (PlayerLoop.QuitRequested).
        public static void Quit()
        {
            if (PlayerLoop.QuitRequested)
            {
                return;
            }
            PlayerLoop.QuitRequested = true;
            PlayerLoop.BroadcastToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }
    }
}
