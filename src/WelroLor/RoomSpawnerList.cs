/*
 * Wraps a private serialized list of RoomSpawnerInstanceInfo behind an indexer, Add, Remove,
 * RemoveAt, Count and an enumerator. It mirrors RoomGameEventTriggerList, and the Obsolete
 * attribute makes the compiler warn wherever the type is used.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace WelroLor
{
    // This is an old script for spawner functionality which will be removed once older prefabs have been removed.
    [Obsolete ("Related to old spawners")]
    [Serializable]
    public class RoomSpawnerList
    {

        /// <summary>
        /// SerializeField lets Unity save the private list, and the constructor sets it to an empty
        /// list.
        /// </summary>
        [SerializeField]
        private List<RoomSpawnerInstanceInfo> m_objectList;
        /// <summary>
        /// The indexer and RemoveAt throw ArgumentOutOfRangeException outside 0..Count-1.
        /// </summary>
        public RoomSpawnerInstanceInfo this[int i]
        {
            get {
                return m_objectList[i];
            }
            set
            {
                m_objectList[i] = value;
            }
        }
        public RoomSpawnerList()
        {
            m_objectList = new List<RoomSpawnerInstanceInfo>();
        }

        public void Add(RoomSpawnerInstanceInfo item)
        {

            m_objectList.Add(item);
        }

        public void Remove(RoomSpawnerInstanceInfo item) {
            // Only the first matching element is removed, and a missing item is ignored.
            m_objectList.Remove( item );
        }

        public void RemoveAt(int index) {
            m_objectList.RemoveAt( index );
        }
        
        public int Count
        {
            get
            {
                return m_objectList.Count;
            }
        }

        /// <summary>
        /// Exposes the List struct enumerator so foreach loops run directly over the wrapper.
        /// </summary>
        public List<RoomSpawnerInstanceInfo>.Enumerator GetEnumerator() {
            return m_objectList.GetEnumerator();
        }


    }
}
