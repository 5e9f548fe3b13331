/*
 * Keeps, for each GearType, a dictionary from a visual's Guid to the tier, element and reward
 * sources copied from that visual. The container list is indexed by the gear type's integer value,
 * and lookups go through the base GetAsset into InternalGetAsset. Containers are filled by Update
 * and emptied by Remove or Clear, and MightyStuffData.Matches filters the stored entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WelroLor;

public class MightyStuffDatabase : MightyDatabase<GearType, StuffVisual, MightyStuffDataDictionary>
{
	public const string c_objectResourcePath = "Data/StuffDatabase";
	public const string c_objectFullPath = "Assets/Resources/Data/StuffDatabase.asset";
	
	[SerializeField]
	private List<MightyStuffDataContainer> m_dbDictionary;

	public  MightyStuffDatabase()
	{
		m_dbDictionary = new List<MightyStuffDataContainer>();
		// i runs from 0 to 15 inclusive, so 16 containers are created and integer keys 0 to 15
		// resolve.
		for (int i = 0; i <= 15; ++i)
			m_dbDictionary.Add(new MightyStuffDataContainer());
	}

	public List<MightyStuffDataContainer> DBDictionary
	{
		get { return m_dbDictionary; }
	}

	protected override MightyStuffDataDictionary InternalGetAsset(WelroLor.GearType key)
	{
		// A key whose integer value is at least Count throws, e.g. value 16 with the default 16
		// containers.
		if (m_dbDictionary.Count <= (int)key)
		{
			throw new Exception("Asset with guid not found: " + key);
		}

		return m_dbDictionary[(int)key].m_stuffsData;
	}
}

[Serializable]
public class MightyStuffDataDictionary : SerializableDictionary<string, MightyStuffData> {}

[Serializable]
public class MightyStuffDataContainer
{
	public MightyStuffDataDictionary m_stuffsData;

	public MightyStuffDataContainer()
	{
		m_stuffsData = new MightyStuffDataDictionary();
	}

	public void Clear()
	{
		m_stuffsData.Clear();
	}

	public void Update(StuffVisual visual)
	{
		string guid = visual.Guid;
		// A null dictionary is recreated here, so Update works on any container.
		if (m_stuffsData == null)
			m_stuffsData = new MightyStuffDataDictionary();
		// An existing Guid is updated in place, keeping the same MightyStuffData object; a new
		// Guid gets a fresh entry.
		if (m_stuffsData.ContainsKey(guid))
			m_stuffsData[guid].Update(visual);
		else
			m_stuffsData.Add(guid, new MightyStuffData(visual));
	}

	public void Remove(StuffVisual visual)
	{
		if (m_stuffsData != null)
			m_stuffsData.Remove(visual.Guid);
	}
}

[Serializable]
public class MightyStuffData
{
	public GearElement Element;
	public RewardSource[] RewardSources;
	public byte Tier = 1;
	
	public MightyStuffData(StuffVisual visual)
	{
		Update(visual);
	}

	public void Update(StuffVisual visual)
	{
		Tier = visual.m_tier;
		Element = visual.m_element;
		// The array is cloned, so later edits to the visual's array do not change this entry; a
		// null array stays null.
		if (visual.m_rewardSources == null)
			this.RewardSources = null;
		else
			this.RewardSources = (RewardSource[])visual.m_rewardSources.Clone();
	}

	/// <summary>
	/// Tier and element must match exactly; a null or empty RewardSources accepts any source,
	/// otherwise rewardSource must be in it. E.g. Tier 2, sources [A, B]: Matches(2, Element, B) is
	/// true and Matches(2, Element, C) false; with no sources Matches(2, Element, C) is true.
	/// </summary>
	public bool Matches(byte expectedTier, GearElement element, RewardSource rewardSource)
	{
		if (expectedTier != Tier)
			return false;
		if (element != Element)
			return false;
		if (RewardSources != null && RewardSources.Length > 0)
		{
			foreach (var rs in RewardSources)
			{
				if (rs == rewardSource)
					return true;
			}
			return false;
		}
		return true;
	}
}
