/*
 * Wraps a private serialized list of RoomGameEventTriggerInfo and exposes indexing, adding,
 * removing, counting and enumeration.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace WelroLor
{
	[Serializable]
	public class RoomGameEventTriggerList {

		[SerializeField]
		private List<RoomGameEventTriggerInfo> m_objectList;
		/// <summary>
		/// The indexer and RemoveAt throw ArgumentOutOfRangeException for an index outside
		/// 0..Count-1.
		/// </summary>
		public RoomGameEventTriggerInfo this[int i] {
			get {
				return m_objectList[i];
			}
			set {
				m_objectList[i] = value;
			}
		}
		public RoomGameEventTriggerList() {
			m_objectList = new List<RoomGameEventTriggerInfo>();
		}

		public void Add(RoomGameEventTriggerInfo item) {

			m_objectList.Add(item);
		}

		public void Remove( RoomGameEventTriggerInfo item ) {
			// Removes only the first equal item and silently does nothing if it is absent.
			m_objectList.Remove( item );
		}

		public void RemoveAt( int index ) {
			m_objectList.RemoveAt( index );
		}

		public int Count {
			get
			{
				return m_objectList.Count;
			}
		}

		/// <summary>
		/// Returns the List struct enumerator so foreach works without implementing IEnumerable.
		/// </summary>
		public List<RoomGameEventTriggerInfo>.Enumerator GetEnumerator() {
			return m_objectList.GetEnumerator();
		}
	}
}
