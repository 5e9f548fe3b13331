/*
 * Serializable room exit whose tile transform the constructor always creates, so it is never null
 * on a new instance.
 */
using System;
using UnityEngine;


namespace WelroLor
{
	[Serializable]
	public class RoomExitInfo
	{
		public MightyTileTransform Transform;

		public RoomExitInfo()
		{
			Transform = new MightyTileTransform();
		}
	}

}
