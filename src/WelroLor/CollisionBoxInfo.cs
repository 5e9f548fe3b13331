/*
 * Holds one serializable collision box: its tile transform, its size and an int of collider flags,
 * which starts as BlockNothing (zero).
 */
using System;
using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public class CollisionBoxInfo
	{
        public MightyTileTransform Transform;
		public Vector3 Size;
		public int ColliderFlags;
		public static readonly int BlockNothing;
		public static readonly int BlockPlayer = 1;
		public static readonly int BlockProjectile = 2;

		public CollisionBoxInfo()
		{
            Transform = new MightyTileTransform();
			ColliderFlags = BlockNothing;
		}
	}
}
