/*
 * Stores a serialized map from string key to Resources path and loads the matching asset when
 * asked; lookups arrive through the base class's static GetAsset, which calls InternalGetAsset.
 */
using System;
using UnityEngine;
using WelroLor;

public class MightyAssetDatabase : MightyDatabase<string, string, MightyScriptableObject>
{
	public const string c_objectResourcePath = "Data/AssetDatabase";
	public const string c_objectFullPath = "Assets/Resources/" + c_objectResourcePath + ".asset";
	
	[SerializeField]
	private MightyAssetDatabaseDictionary m_dbDictionary;
	
	public MightyAssetDatabase()
	{
		m_dbDictionary = new MightyAssetDatabaseDictionary();
	}
	
#region Internal
	/// <summary>
	/// An unknown key throws; a known key whose path loads nothing returns null, and a loaded
	/// object of another type fails the cast.
	/// </summary>
	protected override MightyScriptableObject InternalGetAsset (string key)
	{
		if (!m_dbDictionary.ContainsKey(key))
		{
			throw new Exception("Asset with guid not found: " + key);
		}
		
		return (MightyScriptableObject)UnityEngine.Resources.Load(m_dbDictionary[key]);
	}
#endregion
}

[Serializable]
public class MightyAssetDatabaseDictionary : SerializableDictionary<string, string> {}
