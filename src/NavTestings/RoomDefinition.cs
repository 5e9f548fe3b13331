using System;
using UnityEngine;

using Rendavio;

namespace NavTestings
{
	/// <summary>
	/// One room to place: the prefab, its world position and its rotation about Y in degrees.
	/// </summary>
	[Serializable]
	public class RoomDefinition {
	
		public GameObject m_RoomPrefab;
		public Vector3 m_RoomPosition;
		public float m_Yaw;
	}
}
