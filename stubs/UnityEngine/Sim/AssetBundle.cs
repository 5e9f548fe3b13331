// Stand-in for the Unity engine: AssetBundle, AssetBundleRequest and Caching (bundles are blank: no asset in them is built here).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A downloaded bundle. Bundles are built by the editor and none exists here, so a bundle that
    /// downloads is blank: loading an asset from it gives null, as for a name it does not hold.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> m_assets = new Dictionary<string, Object>();

        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            Object asset;
            if (name == null || !m_assets.TryGetValue(name, out asset) || !(asset is T))
            {
                asset = null;
            }
            AssetBundleRequest request = new AssetBundleRequest(asset);
            request.Complete();
            return request;
        }

        /// <summary>Releases the bundle (and, with unloadAllLoadedObjects, what was loaded from it).</summary>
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

    /// <summary>The download cache; nothing is kept between runs, so no version is ever cached.</summary>
    public sealed class Caching
    {
        public static bool IsVersionCached(string url, int version)
        {
            return false;
        }
    }
}
