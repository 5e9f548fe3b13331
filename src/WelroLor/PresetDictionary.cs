/*
 * Serializable preset data: a map from EnvironmentAliases to lists of prefab and material-alias
 * pairs, plus an alias-and-index reference type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace WelroLor
{
    [Serializable]
	public class PresetDictionary : SerializableDictionary<EnvironmentAliases, PresetGameObjectList>{}

	[Serializable]
	public class PresetGameObjectList {

		public List<PresetGameObject> ObjectList;
		public PresetGameObjectList()
		{
			// The list is created here, so a newly constructed instance never has a null
			// ObjectList.
			ObjectList = new List<PresetGameObject>();
		}
	}

	[Serializable]
	public class PresetObject {
		public EnvironmentAliases Alias;
		public int Index;
	}

	[Serializable]
	public class PresetGameObject {
		public GameObject Object;
		public MightyMaterialAlias MaterialAlias;
	}
}
