/*
 * Serializable game-event data: a reference to one event by type, room index and event index, and
 * a trigger volume listing events to fire. The volume's size defaults to one on each axis.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace WelroLor
{
	[Serializable]
	public class RoomGameEventInfo
	{
		public RoomGameEventType GameEventType;
		public int GameEventRoomIndex;
		public int GameEventIndex;
	}

	[Serializable]
	public class RoomGameEventTriggerInfo
	{
		public MightyTileTransform Transform;
		public Vector3 Size = Vector3.one;
		public List<RoomGameEventInfo> GameEventsToTrigger;
	}

}
