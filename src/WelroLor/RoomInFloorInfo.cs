/*
 * Places a room asset in a floor along with a door-closing flag and a scene Transform. The copy
 * constructor copies the room and the flag but not the Transform.
 */
using UnityEngine;
using System;

namespace WelroLor
{
	[Serializable]
	public class RoomInFloorInfo
	{
		public RoomInfo Room;
		public bool CloseDoors;

		public Transform Transform;

		public RoomInFloorInfo()
		{
		}

		public RoomInFloorInfo(RoomInFloorInfo other)
		{
			Room = other.Room;
			CloseDoors = other.CloseDoors;
		}

		public RoomInFloorInfo(RoomInfo room)
		{
			Room = room;
		}
	}
}
