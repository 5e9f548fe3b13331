/*
 * A lazily created singleton that survives scene loads and provides asset bundles. Awake starts
 * one coroutine per shared bundle to load it from StreamingAssets. LoadPresetVariation waits for
 * those loads, looks up a variation GUID in MightyAssetBundleDatabase, and tries the local bundle
 * first. If that fails, it fetches the DLC configuration (base URL and numeric package version),
 * asks the user through the popups, and downloads the bundle. It then loads the
 * PresetVariationInfo asset and keeps it as the single current variation. GetPresetVariation reads
 * that variation, and UnloadCurrentPresetVariation frees it.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System;
using Rendavio.Online.OMS;

namespace WelroLor
{
    public class MightyAssetBundleManager : MonoBehaviour
    {
        /// <summary>
        /// Keeps the bundle together with the asset loaded from it, so unloading can release both.
        /// </summary>
        class LoadedPresetVariation
        {
            public string variationGUID;
            public AssetBundle bundle;
            public PresetVariationInfo variation;
        }

        /// <summary>
        /// Used both as the StreamingAssets subfolder and as a path segment of the remote URL.
        /// </summary>
        const string ASSET_BUNDLE_PLATFORM = "Android";

        Dictionary<string, AssetBundle> sharedAssetBundles;
        LoadedPresetVariation currentlyLoadedVariation;

        /// <summary>
        /// Stays null until RetrieveDLCConfiguration succeeds; packageVersion is set in the same
        /// pass.
        /// </summary>
        string remoteURL;
        uint packageVersion;

        static MightyAssetBundleManager instance = null;

        /// <summary>
        /// Lookup order is: the cached instance, then an instance already in the scene, then a new
        /// GameObject. Both found and created instances are marked to survive scene loads.
        /// </summary>
        public static MightyAssetBundleManager Instance
        {
            get
            {
                if (instance != null)
                {
                    return instance;
                }

                instance = FindObjectOfType<MightyAssetBundleManager>();
                if (instance != null)
                {
                    DontDestroyOnLoad(instance);
                    return instance;
                }

                var gameObject = new GameObject("MightyAssetBundleManager");
                instance = gameObject.AddComponent<MightyAssetBundleManager>();
                DontDestroyOnLoad(instance);

                return instance;
            }
        }

        private void Awake()
        {
            sharedAssetBundles = new Dictionary<string, AssetBundle>();
            currentlyLoadedVariation = null;

            PrepareSharedBundles();
        }

        void PrepareSharedBundles()
        {
            foreach (var sharedBundle in MightyAssetBundleDatabase.SharedAssetBundles)
            {
                // The coroutines run side by side. Their completion is tracked only by the number
                // of entries in sharedAssetBundles, which LoadPresetVariation compares with the
                // list length.
                StartCoroutine(CoPrepareSharedBundle(sharedBundle));
            }
        }

        IEnumerator CoPrepareSharedBundle(string bundleName)
        {
            var bundlePath = GetStreamingAssetsBundlePath(bundleName);            
            var www = new WWW(bundlePath);
            yield return www;

            // If a bundle name appears twice in the shared list, Add throws on the second
            // completion, so the count awaited in LoadPresetVariation is never reached.
            sharedAssetBundles.Add(bundleName, www.assetBundle);
        }

        string GetStreamingAssetsBundlePath(string bundleName)
        {
            // For example, bundle "x" resolves to streamingAssetsPath + "/AssetBundles/Android/x".
            return Application.streamingAssetsPath + "/AssetBundles/" + ASSET_BUNDLE_PLATFORM + "/" + bundleName;
        }

        /// <summary>
        /// A coroutine the caller yields on. If the GUID is unknown, the URL is missing, the
        /// download is declined or the request fails, it ends early and leaves
        /// currentlyLoadedVariation unchanged.
        /// </summary>
        public IEnumerator LoadPresetVariation(string variationGUID, Text subProgressionInfoText, Text subProgressionInfoPercent, MightyLoadingDownloadPopup downloadPopUp, MightyLoadingErrorPopup errorPopUp)
        {
            var totalSharedAB = MightyAssetBundleDatabase.SharedAssetBundles.Count;
            // Polls once per frame until every shared-bundle coroutine started in Awake has added
            // its entry.
            while (sharedAssetBundles.Count != totalSharedAB)
            {
                yield return null;
            }

            string variationName;
            string variationBundle;
            if (!MightyAssetBundleDatabase.GetAssetInfo(variationGUID, out variationName, out variationBundle))
            {
                yield return errorPopUp.WaitForAnswer("Required environment not in database");
                yield break;
            }

            var streamingAssetsWWW = new WWW(GetStreamingAssetsBundlePath(variationBundle));
            yield return streamingAssetsWWW;
            AssetBundle presetBundle = null;
            // The local StreamingAssets copy wins. Any error on it falls back to the remote
            // download.
            if (string.IsNullOrEmpty(streamingAssetsWWW.error))
            {
                presetBundle = streamingAssetsWWW.assetBundle;
            }
            else
            {
                // The DLC configuration is fetched only when a bundle is not local, and is then
                // kept in remoteURL for later calls.
                if (remoteURL == null)
                {
                    yield return RetrieveDLCConfiguration();
                }

                if (remoteURL == null)
                {
                    Debug.LogErrorFormat("Unable to retrieve download URL for bundle {0}", variationBundle);
                    yield return errorPopUp.WaitForAnswer("Unable to retrieve download URL for bundle, are you connected to Internet?");
                    yield break;
                }

                // The user is only prompted when this version is not in Unity's cache. Cached
                // versions load without asking.
                if (!Caching.IsVersionCached(variationBundle, (int)packageVersion))
                {
                    yield return downloadPopUp.WaitForAnswer();
                    if (!downloadPopUp.ShouldDownload)
                    {
                        yield break;
                    }
                }

                var assetBundleURL = remoteURL + ASSET_BUNDLE_PLATFORM + "/" + variationBundle;
                // With a version argument, Unity serves the bundle from its cache when that
                // version is stored; a CRC of 0 skips the CRC check.
                UnityWebRequest webRequest = UnityWebRequest.GetAssetBundle(assetBundleURL, packageVersion, 0);
                subProgressionInfoText.enabled = true;
                subProgressionInfoText.text = "Downloading environment...";
                subProgressionInfoPercent.enabled = true;
                var downloadOperation = webRequest.Send();
                // Ends when the request completes or errors. Progress runs from 0 to 1, so 0.456
                // shows as "46%".
                while (!downloadOperation.isDone && !webRequest.isError)
                {
                    subProgressionInfoPercent.text = string.Format("{0}%", Mathf.Round(100 * downloadOperation.progress));
                    yield return null;
                }

                // An HTTP status of 400 or above also counts as a failure, even when the transport
                // reported no error.
                if (webRequest.isError || webRequest.responseCode >= 400)
                {
                    subProgressionInfoText.enabled = false;
                    subProgressionInfoPercent.enabled = false;
                    Debug.LogErrorFormat(this, "Trying to load variation {0} from bundle {1}, but {2}", variationBundle, variationName, webRequest.error);
                    yield return errorPopUp.WaitForAnswer("We were not able to retrieve game data: " + webRequest.error);
                    yield break;
                }

                presetBundle = DownloadHandlerAssetBundle.GetContent(webRequest);
            }

            // The asset is looked up by the name stored in the database. If no PresetVariationInfo
            // has that name, the as-cast below stores null.
            var loadOperation = presetBundle.LoadAssetAsync<PresetVariationInfo>(variationName);
            subProgressionInfoText.enabled = true;
            subProgressionInfoText.text = "Loading environment...";
            subProgressionInfoPercent.enabled = true;
            while (!loadOperation.isDone)
            {
                subProgressionInfoPercent.text = string.Format("{0}%", Mathf.Round(100 * loadOperation.progress));
                yield return null;
            }
            subProgressionInfoText.enabled = false;
            subProgressionInfoPercent.enabled = false;

            // A previously stored variation is overwritten here without being unloaded. Its bundle
            // is only freed if UnloadCurrentPresetVariation ran first.
            currentlyLoadedVariation = new LoadedPresetVariation();
            currentlyLoadedVariation.variationGUID = variationGUID;
            currentlyLoadedVariation.bundle = presetBundle;
            currentlyLoadedVariation.variation = (loadOperation.asset as PresetVariationInfo);
        }

        public void UnloadCurrentPresetVariation()
        {
            if (currentlyLoadedVariation == null)
            {
                return;
            }

            // Unload(true) also destroys objects loaded from the bundle, so references to the old
            // PresetVariationInfo become invalid. UnloadUnusedAssets then frees whatever is left.
            currentlyLoadedVariation.bundle.Unload(true);
            Resources.UnloadUnusedAssets();
            currentlyLoadedVariation = null;
        }

        /// <summary>
        /// The GUID argument is not compared. The method returns the current variation, or null
        /// when none is loaded.
        /// </summary>
        public PresetVariationInfo GetPresetVariation(string variationGUID)
        {
            if (currentlyLoadedVariation == null)
            {
                return null;
            }

            return currentlyLoadedVariation.variation;
        }

        IEnumerator RetrieveDLCConfiguration()
        {
            // Returning here leaves remoteURL null, which LoadPresetVariation reports to the user
            // as a missing download URL.
            if (!OnlineMainProcess.Instance.IsFullyInitialized)
            {
                Debug.LogError("Retrieving DLC: OnlineMainProcess not initialized");
                yield break;
            }

            var gameVersion = MightyAssetBundleDatabase.GameVersion;
            var result = OnlineMainProcess.OnlineMobileServices.CheckDLC(gameVersion);
            while (!result.IsValid && !result.IsFailed)
            {
                yield return null;
            }

            if (result.IsFailed)
            {
                Debug.LogError("Retrieving DLC: Check DLC failed");
                yield break;
            }

            remoteURL = result.Value.base_url;
            
            //Parse package_version
            var versionComponents = result.Value.package_version.Split('.');
            // Turns a dotted version into one number. Each component is scaled by baseOffset
            // (1000000, 10000, 100, 1, then 0), and a trailing lowercase letter adds its distance
            // from 'a', unscaled. For example, "1.2.3b" gives 1000000 + 20000 + 1 + 300 = 1020301.
            packageVersion = 0;
            uint baseOffset = 1000000;
            foreach (var component in versionComponents)
            {
                var strComp = component;
                // An empty component, such as the one between the dots in "1..2", makes this index
                // -1 and throws.
                var lastChar = strComp[strComp.Length - 1];
                if (lastChar >= 'a' && lastChar <= 'z')
                {
                    packageVersion += ((uint)lastChar - (uint)'a');
                    strComp = strComp.Substring(0, strComp.Length - 1);
                }

                uint comp = 0;
                if (!uint.TryParse(strComp, out comp))
                {
                    // On failure TryParse leaves comp at 0, so that component adds nothing, but
                    // parsing continues.
                    Debug.LogErrorFormat("Couldn't retrieve bundle version number from string {0}", result.Value.package_version);
                }

                packageVersion += (comp * baseOffset);
                // Each component gets two decimal digits, so a component of 100 or more spills
                // into the previous component's slot.
                baseOffset /= 100;
            }
        }
    }
}
