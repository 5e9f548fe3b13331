/*
 * Base for databases kept as Resources assets: GetAsset loads the database once, caches it in a
 * static field, then asks the subclass for the asset.
 */
using WelroLor;
using UnityEngine;

public abstract class MightyDatabase<TKey, TValue, AssetType> : MightyScriptableObject
{
	protected static MightyDatabase<TKey, TValue, AssetType> s_assetDatabase = null;

	#region Implementation
	protected abstract AssetType InternalGetAsset (TKey key);
	#endregion

	public static AssetType GetAsset (TKey key, string path)
	{
		MightyDatabase<TKey, TValue, AssetType> db = GetDatabase(path);

		return db.InternalGetAsset(key);
	}

	protected static MightyDatabase<TKey, TValue, AssetType> GetDatabase(string resourcePath)
	{
		// Statics are separate per closed generic type, so each type combination has its own
		// cache; once set, resourcePath is ignored, and a failed load (null or wrong type) is
		// retried on the next call.
		if(s_assetDatabase == null)
			s_assetDatabase = UnityEngine.Resources.Load(resourcePath) as MightyDatabase<TKey, TValue, AssetType>;

		return s_assetDatabase;
	}
}
