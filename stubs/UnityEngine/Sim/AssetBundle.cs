// Stand-in for the Unity engine: AssetBundle, AssetBundleRequest and Caching (a bundle file names its assets' Resources paths).
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// A downloaded bundle. Bundles are built by the editor; here a bundle file is the JSON of its
    /// assets, {"assetName": "Resources/path", ...}, and any other file is a blank bundle. Loading a
    /// name the bundle does not hold gives null.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> m_assets = new Dictionary<string, Object>();
        private readonly Dictionary<string, string> m_paths = new Dictionary<string, string>();

        internal static AssetBundle FromBytes(string name, byte[] data)
        {
            AssetBundle bundle = new AssetBundle();
            bundle.name = name;
            try
            {
                using (JsonDocument document = JsonDocument.Parse(data))
                {
                    if (document.RootElement.ValueKind == JsonValueKind.Object)
                    {
                        foreach (JsonProperty asset in document.RootElement.EnumerateObject())
                        {
                            if (asset.Value.ValueKind == JsonValueKind.String)
                            {
                                bundle.m_paths[asset.Name] = asset.Value.GetString();
                            }
                        }
                    }
                }
            }
            catch (JsonException)
            {
            }
            return bundle;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            Object asset;
            string path;
            if (name != null && !m_assets.ContainsKey(name) && m_paths.TryGetValue(name, out path))
            {
                m_assets[name] = Resources.Load(path, typeof(T));
            }
            if (name == null || !m_assets.TryGetValue(name, out asset) || !(asset is T))
            {
                asset = null;
            }
            AssetBundleRequest request = new AssetBundleRequest(asset);
            request.Complete();
            return request;
        }

        /// <summary>
        /// Releases the bundle (and, with unloadAllLoadedObjects, what was loaded from it).
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in m_assets.Values)
                {
                    DestroyImmediate(asset);
                }
            }
            m_assets.Clear();
            DestroyImmediate(this);
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        private readonly Object m_asset;

        internal AssetBundleRequest(Object asset)
        {
            m_asset = asset;
        }

        public Object asset { get { return m_asset; } }
    }

    /// <summary>
    /// The download cache; nothing is kept between runs, so no version is ever cached.
    /// </summary>
    public sealed class Caching
    {
        public static bool IsVersionCached(string url, int version)
        {
            return false;
        }
    }
}
