using UnityEngine;
using System;

namespace WelroLor
{
	// This is an old script for spawner functionality which will be removed once older prefabs have been removed.

	[Serializable]
	public class FloorSpawnerDictionary : SerializableDictionary<int, RoomSpawnerList> {}
	/// <summary>
	/// Nests by int key: dungeon to floor to room spawner list.
	/// </summary>
	[Serializable]
	public class DungeonSpawnerDictionary : SerializableDictionary<int, FloorSpawnerDictionary> {}
}
