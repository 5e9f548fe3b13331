/*
 * Describes a dungeon as serialized asset data: its floors, landmarks, spawner tables and the
 * per-floor spawner store DungeonSpawnersInfo. DungeonInfo forwards its counting questions to that
 * store, which walks its floors and hands each FloorSpawnersInfo the shared result. Gameplay
 * element counts are built once and then cached in the store until a forced recount. Drop source
 * counts are accumulated into a struct that the caller passes by reference. EnvironmentInfo places
 * one environment element with a tile transform and an index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public sealed class DungeonInfo : MightyScriptableObject , ISerializationCallbackReceiver
    {
        public List<FloorInfo> Floors;
        public List<LandmarkInfo> Landmarks;

        public DungeonSpawnerDictionary Spawners;
		public DungeonGameEventTriggerDictionary GameEventTriggers;
  
        /// <summary>
        /// Floor-indexed spawner store; the counting members of this class read only this store,
        /// not Spawners.
        /// </summary>
        public DungeonSpawnersInfo SpawnersNEW;

        /// <summary>
        /// Serialized value exposed through EnemyCount; no member of this class writes it.
        /// </summary>
        [SerializeField] private uint m_EnemyCount;

    
        public DungeonInfo()
        {
            Floors = new List<FloorInfo>();
            Landmarks = new List<LandmarkInfo>();
            Spawners = new DungeonSpawnerDictionary();
            SpawnersNEW = new DungeonSpawnersInfo();
			GameEventTriggers = new DungeonGameEventTriggerDictionary();
      
        }

        public uint EnemyCount
        {
            get { return m_EnemyCount; }
        }

		/// <summary>
		/// Each read returns the store's cached table and never forces a recount, so it reflects
		/// the spawners as they were when the table was built.
		/// </summary>
		public IDictionary<GameplayElementType, uint> GameplayElementsCount
		{
			get
			{
				return ComputeGameElementCount();
				}
			}

        /// <summary>
        /// Uses the preset of the game's current level, so a level must be loaded. Each floor adds
        /// its own sources to the caller's struct, which is not reset first.
        /// </summary>
        public void GetDropSourceCount(ref DropSourceCount dropSourceCount)
        {
            SpawnersNEW.IncreaseDropSourceCount(ref dropSourceCount, MightyBaseGame.Instance.CurrentLevel.Preset);
        }
      
		public LandmarkInfoList GetLandmarks(PresetInfo preset, int floorIndex)
		{
            // The floor index must lie inside Floors or the list indexer throws; a preset with no
            // landmarks yields a new empty list.
            return Floors[floorIndex].GetLandmarks(preset);
			}
      
		private IDictionary<GameplayElementType, uint> ComputeGameElementCount(bool force = false)
		{
            return SpawnersNEW.GetGameElementCount(force);
    }
    
    }

	[Serializable]
    public class DungeonSpawnersInfo
    {
        [Serializable]
        private class FloorDictionary : SerializableDictionary<int, FloorSpawnersInfo> {}
        [Serializable]
		private class ElementCounts : SerializableDictionary<GameplayElementType, uint> {}

		[SerializeField] private ElementCounts m_elementCounts;

        [SerializeField] private FloorDictionary m_floorsSpawners = new FloorDictionary();

		/// <summary>
		/// Builds the table on the first call or when force is true; later calls return the same
		/// table, and AddSpawner, AddFloor and the other edits do not clear it.
		/// </summary>
		public IDictionary<GameplayElementType, uint> GetGameElementCount(bool force = false)
		{
			if (m_elementCounts == null || force)
			{
				m_elementCounts = ComputeGameElementCount();
			}
			return m_elementCounts;
		}

        public int AddFloor(int index)
        {
            m_floorsSpawners.Add(index, new FloorSpawnersInfo());

            return index;
        }

        public void RemoveFloor(int index)
        {
            m_floorsSpawners.Remove(index);
        }

        public void SetFloor(int index, FloorSpawnersInfo info)
        {
            m_floorsSpawners[index] = info;
        }

        public List<int> GetFloorIndexes()
        {
            return new List<int>(m_floorsSpawners.Keys);
        }

        /// <summary>
        /// Creates the floor on first use, so spawners can be added to floors in any order.
        /// </summary>
        public void AddSpawner(int floorIndex, int roomIndex, SpawnerInfo spawnerInfo)
        {
            FloorSpawnersInfo floor = null;
            if (!m_floorsSpawners.TryGetValue(floorIndex, out floor))
            {
                floor = new FloorSpawnersInfo();
                m_floorsSpawners[floorIndex] = floor;
            }

            floor.AddSpawner(roomIndex, spawnerInfo);
        }
        
        public FloorSpawnersInfo GetFloor(int floorIndex)
        {
            FloorSpawnersInfo floor = null;
            // Leaves floor null when the index is absent, so callers get null rather than an
            // exception.
            m_floorsSpawners.TryGetValue(floorIndex, out floor);

            return floor;
        }

        public bool ContainsFloor(int floorIndex)
        {
            return m_floorsSpawners.ContainsKey(floorIndex);
        }

        public void IncreaseDropSourceCount(ref DropSourceCount dropSourceCount, PresetInfo preset)
        {
            foreach(KeyValuePair<int, FloorSpawnersInfo> pair in m_floorsSpawners)
            {
                pair.Value.IncreaseDropSourceCount(ref dropSourceCount, preset);
            }
        }

		private ElementCounts ComputeGameElementCount()
		{
			ElementCounts elementCounts = new ElementCounts();

			Array enumValues = Enum.GetValues(typeof(GameplayElementType));
			// The loop stops one short of the array length, so every value except the last one in
			// Enum.GetValues order starts with a zero entry.
			for (int i = 0; i < enumValues.Length - 1; i++)
			{
				elementCounts[(GameplayElementType)enumValues.GetValue(i)] = 0;
			}

			foreach (KeyValuePair<int, FloorSpawnersInfo> pair in m_floorsSpawners)
			{
				// Every floor receives the same table to fill in, so the result spans all floors.
				pair.Value.ComputeGameElementCount(elementCounts);
			}
			return elementCounts;
		}
    }
 }

namespace WelroLor
{
    [Serializable]
    public class EnvironmentInfo
    {
        public MightyTileTransform Transform;
        public EnvironmentAliases Alias;
        public int ElementIndex;
        [Obsolete("unused")]
        public bool IsBatched = true;

        public EnvironmentInfo()
        {
            Transform = new MightyTileTransform();
        }
    }
}
