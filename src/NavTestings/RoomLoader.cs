using System.Collections.Generic;
using UnityEngine;

using Rendavio;

namespace NavTestings
{
	/// <summary>
	/// Builds the level on Awake by creating every listed room under this object.
	/// </summary>
	public class RoomLoader : MonoBehaviour {

		public List<RoomDefinition> Rooms;

		public GameObject m_oBaseNavmesh;
		

		public void Awake()
		{
			foreach (RoomDefinition room in Rooms)
			{
				GameObject goNewRoom = GameObject.Instantiate(room.m_RoomPrefab);
				goNewRoom.transform.position = room.m_RoomPosition;
				goNewRoom.transform.rotation = Quaternion.Euler(0, room.m_Yaw, 0);
				// Passing true keeps the world position and yaw just set, whatever this object's
				// transform is.
				goNewRoom.transform.SetParent(transform, true);
			}
		}
	}
}
