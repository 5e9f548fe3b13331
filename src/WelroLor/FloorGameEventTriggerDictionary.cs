/*
 * Declares two nested serializable maps: int keys to RoomGameEventTriggerList, and int keys to
 * those maps.
 */
using UnityEngine;
using System;

namespace WelroLor
{
	[Serializable]
	public class FloorGameEventTriggerDictionary : SerializableDictionary<int, RoomGameEventTriggerList> {}
	[Serializable]
	public class DungeonGameEventTriggerDictionary : SerializableDictionary<int, FloorGameEventTriggerDictionary> {}
}
