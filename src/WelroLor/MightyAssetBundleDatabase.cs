/*
 * A ScriptableObject loaded lazily from Resources at RESOURCE_PATH. It maps asset GUID strings to
 * the asset and bundle that hold them, and it also lists the preset and shared bundle names and a
 * game version string. The static accessors load the single instance on first use and then read
 * from it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public class MightyAssetBundleDatabase : ScriptableObject
    {
        private const string RESOURCE_PATH = "Data/MightyAssetBundleDatabase";
        /// <summary>
        /// The editor-side asset path of the same file that RESOURCE_PATH loads at runtime.
        /// </summary>
        public const string ASSET_PATH = "Assets/Resources/" + RESOURCE_PATH + ".asset";

        [System.Serializable]
        class ABDBDictionary : SerializableDictionary<string, BundledAssetInfo>
        {
        }

        [System.Serializable]
        struct BundledAssetInfo
        {
            public string assetName;
            public string bundleName;
            public string assetType;
        }

        [SerializeField] string gameVersion;
        [SerializeField] ABDBDictionary assetInfos = new ABDBDictionary();
        [SerializeField] List<string> presetAssetBundles = new List<string>();
        [SerializeField] List<string> sharedAssetBundles = new List<string>();

        /// <summary>
        /// Unlike the other accessors, this one does not call InitializeInstance. It only works
        /// after another static member has loaded the instance.
        /// </summary>
        public static string GameVersion { get { return instance.gameVersion; } }
        public static List<string> PresetAssetBundles { get { InitializeInstance(); return instance.presetAssetBundles; } }
        public static List<string> SharedAssetBundles { get { InitializeInstance(); return instance.sharedAssetBundles; } }

        static MightyAssetBundleDatabase instance;

        /// <summary>
        /// On a missing GUID, both out values are null and the result is false. The stored
        /// assetType is never returned.
        /// </summary>
        public static bool GetAssetInfo(string guid, out string assetName, out string bundleName)
        {
            InitializeInstance();
            if (instance.assetInfos.ContainsKey(guid))
            {
                var info = instance.assetInfos[guid];
                assetName = info.assetName;
                bundleName = info.bundleName;
                return true;
            }
            else
            {
                assetName = null;
                bundleName = null;
                return false;
            }
        }

        static void InitializeInstance()
        {
            if (instance != null)
            {
                return;
            }
            // Resources.Load returns null when nothing is at the path. instance then stays null,
            // the next call tries again, and callers throw when they dereference it.
            instance = Resources.Load<MightyAssetBundleDatabase>(RESOURCE_PATH);
        }
    }
}
