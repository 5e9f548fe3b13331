/*
 * Serializable room entrance whose tile transform the constructor always creates, so it is never
 * null on a new instance.
 */
using UnityEngine;

namespace WelroLor
{
	[System.Serializable]
	public class RoomEntranceInfo
	{
		public MightyTileTransform Transform;

		public RoomEntranceInfo()
		{
			Transform = new MightyTileTransform();
		}
	}

}
