/*
 * Keeps one floor's spawner descriptions grouped by room index, in a serialized dictionary of
 * per-room lists. AddSpawner is the only method that adds keys, and it creates a room's list on
 * first use. For rooms without spawners, the lookups return zero, false or an unstored empty list.
 * The whole-floor methods walk every room's list and hand each spawner to its own counting method.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace WelroLor
{

	[Serializable]
	public sealed class FloorSpawnersInfo
	{

		/// <summary>
		/// A non-generic subclass gives the serializer a closed, concrete type to store in place of
		/// the generic dictionary.
		/// </summary>
		[Serializable]
		private sealed class SpawnerDictionary : SerializableDictionary<int, SpawnerList>
		{
		}

		[Serializable]
		public sealed class SpawnerList : IEnumerable<SpawnerInfo>
		{

			[SerializeField]
			private List<SpawnerInfo> m_spawners;

			public SpawnerList()
			{
				m_spawners = new List<SpawnerInfo>();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return m_spawners.GetEnumerator();
			}

			public SpawnerInfo this[int index]
			{
				get { return m_spawners[index]; }
				set { m_spawners[index] = value; }
			}

			public int Count
			{
				get { return m_spawners.Count; }
			}

			public void Add(SpawnerInfo info)
			{
				m_spawners.Add(info);
			}

			public void AddRange(IEnumerable<SpawnerInfo> infos)
			{
				m_spawners.AddRange(infos);
			}

			public IEnumerator<SpawnerInfo> GetEnumerator()
			{
				return m_spawners.GetEnumerator();
			}
		}


		[SerializeField]
		private SpawnerDictionary m_spawners = new SpawnerDictionary();

		public FloorSpawnersInfo()
		{
		}


		public void AddSpawner(int roomIndex, SpawnerInfo info)
		{
			SpawnerList spawnerList = null;
			if (!m_spawners.TryGetValue(roomIndex, out spawnerList))
			{
				spawnerList = new SpawnerList();
				m_spawners[roomIndex] = spawnerList;
			}

			spawnerList.Add(info);
		}

		public int GetSpawnerCount(int roomIndex)
		{
			SpawnerList spawnerList = null;
			int spawnerCount = 0;

			if (m_spawners.TryGetValue(roomIndex, out spawnerList))
			{
				spawnerCount = spawnerList.Count;
			}

			return spawnerCount;
		}

		/// <summary>
		/// For a room with no entry, the returned list is new and is not stored, so adding to it
		/// leaves the floor unchanged. AddSpawner is the way to add.
		/// </summary>
		public SpawnerList GetRoomSpawners(int roomIndex)
		{
			SpawnerList spawnerList = null;

			if (!m_spawners.TryGetValue(roomIndex, out spawnerList))
			{
				spawnerList = new SpawnerList();
			}

			return spawnerList;
		}

		/// <summary>
		/// Returns a new list that joins each room's spawners in dictionary enumeration order.
		/// </summary>
		public List<SpawnerInfo> GetAllSpawners()
		{
			List<SpawnerInfo> allSpawners = new List<SpawnerInfo>();
			foreach (KeyValuePair<int, SpawnerList> kvp in m_spawners)
			{
				allSpawners.AddRange(kvp.Value);
			}

			return allSpawners;
		}

		public bool ContainsSpawnerInRoom(int roomIndex)
		{
			return m_spawners.ContainsKey(roomIndex);
		}

		public List<int> GetRoomIndexes()
		{
			return new List<int>(m_spawners.Keys);
		}

		/// <summary>
		/// Each spawner receives the same ref variable in turn, so their updates accumulate in the
		/// caller's dropSourceCount.
		/// </summary>
		public void IncreaseDropSourceCount(ref DropSourceCount dropSourceCount, PresetInfo preset)
		{
			List<SpawnerInfo> spawners = GetAllSpawners();
			foreach (SpawnerInfo spawnerInfo in spawners)
			{
				spawnerInfo.IncreaseDropSourceCount(ref dropSourceCount, preset);
			}
		}

		/// <summary>
		/// Each spawner writes its counts into the caller's dictionary, and nothing is cleared
		/// first.
		/// </summary>
		public void ComputeGameElementCount(IDictionary<GameplayElementType, uint> counts)
		{
			foreach(KeyValuePair<int, SpawnerList> kvp in m_spawners)
			{
				foreach(SpawnerInfo spawnerInfo in kvp.Value)
				{
					spawnerInfo.ComputeGameElementCount(counts);
				}
			}
		}
	}
}
