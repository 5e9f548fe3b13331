/*
 * Maps a tile on a room's outer edge to a cardinal direction and gives the opposite of any
 * direction through a fixed lookup table.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace WelroLor {
	public class CardinalDirectionHelper {

		public enum CardinalDirections {
			Top,
			Right,
			Bottom,
			Left,
			/// <summary>
			/// Null sits at Int32.MaxValue, outside Top..Left (0 to 3), and inverts to itself.
			/// </summary>
			Null = Int32.MaxValue
		}

		public static Dictionary<CardinalDirections, CardinalDirections> s_invertDirections = new Dictionary<CardinalDirections, CardinalDirections> {
			{ CardinalDirections.Top, CardinalDirections.Bottom },
			{ CardinalDirections.Right, CardinalDirections.Left },
			{ CardinalDirections.Bottom, CardinalDirections.Top },
			{ CardinalDirections.Left, CardinalDirections.Right },
			{ CardinalDirections.Null, CardinalDirections.Null }
		};

		public static CardinalDirections InvertDirection(CardinalDirections direction) {
			return s_invertDirections[direction];
		}

		/// <summary>
		/// Rows are checked before columns, so a corner tile like (0,0) gives Top, and any interior
		/// tile gives Null. In a 5x4 room, tile (4,2) gives Bottom.
		/// </summary>
		public static CardinalDirections FindDirection(MightyRoom room, IntVector2 tileIndex) {
			var selectedDirection = CardinalDirections.Null;

			if (tileIndex.x == 0) {
				selectedDirection = CardinalDirections.Top;

			} else if (tileIndex.x == room.Size.x - 1) {
				selectedDirection = CardinalDirections.Bottom;
			} else if (tileIndex.y == 0) {
				selectedDirection = CardinalDirections.Right;

			} else if (tileIndex.y == room.Size.y - 1) {
				selectedDirection = CardinalDirections.Left;
			}
			return selectedDirection;

		}

	}
}
