/*
 * Builds a dungeon level from quest data held by a global singleton and shows one floor at a time
 * through a single MightyFloor child. Awake copies the quest's settings into inherited fields,
 * then CreateDungeon finds the floor component and loads floor 0; GoToFloor later reloads it for
 * another index. Each floor load resets the floor, sets its exit or boss trigger and teleport
 * effects, then instantiates spawners, game event triggers and landmarks in that order. Triggers
 * find their target events by child index within a room or container, so where spawners and
 * triggers are parented matters. Clouds and weather are rebuilt whenever a preset variation is
 * applied.
 */
using Rendavio;
using System;
using UnityEngine;

namespace WelroLor
{
	public sealed class MightyLevel : EmptyMightyLevel
	{
		const string RootCloudsName = "Clouds";
		const string WeatherName = "Weather";

		[SerializeField]
		GameObject m_cloudsPrefab;

		/// <summary>
		/// Cloud layers made by the last CreateClouds call; they are destroyed and the list
		/// replaced on the next call that gets past its checks.
		/// </summary>
		System.Collections.Generic.List<GameObject> m_clouds;

		/// <summary>
		/// Current weather instance, parented to the main camera; it is destroyed before any new
		/// one is made.
		/// </summary>
		GameObject m_weather;

		#region Unity Callbacks

		/// <summary>
		/// Data must be read before CreateDungeon, which reads m_dungeonInfo.Floors.
		/// </summary>
		void Awake()
		{
			InitializeDungeonData();
			CreateDungeon(0);
		}

		void InitializeDungeonData()
		{
			// Without the global data or a quest, the inherited fields keep whatever values they
			// already hold.
			if (SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
			{
				MightyGlobalData globalData = MightyGlobalData.Instance;
				LevelDescriptor currentLevelDesc = globalData.CurrentLevelDesc;

				QuestData currentQuest = currentLevelDesc.Quest;

				if (currentQuest != null)
				{
					// The quest is loaded before any of the reads below.
					currentQuest.Load();

					m_dropDefinitions = currentQuest.GetDropDefinitions(currentLevelDesc.CastleDifficulty);
					m_collectibleDistributorsData = currentQuest.GetCollectibleDistributorsData(currentLevelDesc.CastleDifficulty);
					// The difficulty enum's integer value indexes DifficultiesData, so that list
					// needs an entry at each value used.
					m_difficultyLevel = currentQuest.DifficultiesData[(int)currentLevelDesc.CastleDifficulty].DifficultyLevel;
					m_presetVariationInfo = currentQuest.PresetVariationInfo;
					m_dungeonInfo = currentQuest.DungeonInfo;
					m_castlDifficulty = currentLevelDesc.CastleDifficulty;
                    m_levelObjectives = currentQuest.DungeonObjectives;
                    m_questIndex = currentLevelDesc.QuestIndex;
                    m_castleId = currentLevelDesc.CastleId;
					m_questId = currentQuest.name;
					m_castleElement = currentLevelDesc.CastleData.Element; 
					// Only these three difficulties are mapped; any other value leaves
					// m_castleElementalReduction unchanged.
					switch (m_castlDifficulty) {
						case StoryCastleDifficulty.NORMAL: m_castleElementalReduction = globalData.GearElementalReductions.Normal; break;
						case StoryCastleDifficulty.HARD: m_castleElementalReduction = globalData.GearElementalReductions.Hard; break;
						case StoryCastleDifficulty.VERYHARD: m_castleElementalReduction = globalData.GearElementalReductions.VeryHard; break;
					}
				}
			}
		}
		#endregion

		#region EmptyMightyLevel Override Functions

		/// <summary>
		/// m_nbFloors is set here and read later by SetCurrentTriggers and GoToFloor. The level
		/// object must hold a MightyFloor child, and it receives the preset before LoadFloor resets
		/// it.
		/// </summary>
		public override void CreateDungeon(int floorStartingIndex)
		{
			m_currentFloorIndex = floorStartingIndex;

			m_nbFloors = m_dungeonInfo.Floors.Count;

			m_currentFloor = GetComponentInChildren<MightyFloor>();

			m_currentFloor.Preset = Preset;

			LoadFloor(m_currentFloorIndex);
		}

		void CreateClouds()
		{
			// When clouds are off, the prefab is missing or there is no variation, the method
			// returns before the old layers are destroyed, so they stay.
			if (!SingletonMonoBehaviour<MightyDeviceParams>.Instance.Clouds || 
			    m_cloudsPrefab == null ||
			    m_presetVariationInfo == null)
			{
				return;
			}

			GameObject cloudsRoot = new GameObject();
			cloudsRoot.name = RootCloudsName;
			cloudsRoot.transform.SetParent(transform);
			cloudsRoot.transform.position = Vector3.zero;
			// The root is tilted -90 degrees around X; each layer's YPosition below is set as its
			// world position, so it is a world height whatever the root's rotation.
			cloudsRoot.transform.rotation = Quaternion.Euler(-90.0f, 0.0f, 0.0f);

			// Layers from the previous call are destroyed before the list is replaced.
			if(m_clouds != null)
			{
				for(int i = 0, cloudCount = m_clouds.Count; i < cloudCount; ++i)
				{
					UnityEngine.Object.Destroy(m_clouds[i]);
				}
			}
			m_clouds = new System.Collections.Generic.List<GameObject>();
			
			// One layer per CloudsData entry: three entries give three prefab instances under the
			// new root.
			for(int i = 0, cloudCount = m_presetVariationInfo.CloudsData.Count; i < cloudCount; ++i)
			{
				GameObject cloudLayer = Instantiate<GameObject>(m_cloudsPrefab);
				cloudLayer.transform.SetParent(cloudsRoot.transform);

				CloudVariationData cloudData = m_presetVariationInfo.CloudsData[i];

				cloudLayer.transform.position = new Vector3(0.0f, cloudData.YPosition, 0.0f);

				MightyClouds mightyClouds = cloudLayer.GetComponent<MightyClouds>();
				mightyClouds.m_revolutionTime = cloudData.RevolutionTime;
				mightyClouds.m_cloudMesh = cloudData.CloudMesh;
				mightyClouds.m_ambientColor = cloudData.AmbientColor;

				// Initialize is called only after this layer's revolution time, mesh and ambient
				// colour are assigned.
				mightyClouds.Initialize();

				m_clouds.Add(cloudLayer);
			}
		}

		void CreateWeather()
		{
			// The old weather is removed before the checks, so turning weather off or picking a
			// variation with no prefab leaves no weather at all.
			if(m_weather)
			{
				DestroyImmediate(m_weather);
			}

			if (!SingletonMonoBehaviour<MightyDeviceParams>.Instance.Weather || 
			    m_presetVariationInfo == null ||
                m_presetVariationInfo.WeatherPrefab == null)
			{
				return;
			}

			m_weather = Instantiate<GameObject>(m_presetVariationInfo.WeatherPrefab);
			m_weather.name = WeatherName;
			// Parenting to the main camera at zero local offset and identity rotation makes the
			// weather follow the view.
			m_weather.transform.SetParent(Camera.main.transform);
			m_weather.transform.localPosition = Vector3.zero;
			m_weather.transform.localRotation = Quaternion.identity;

			// The Thunder component is optional on the weather prefab.
			Thunder thunderComponent = m_weather.GetComponent<Thunder>();
			if(thunderComponent)
			{
				thunderComponent.Initialize(m_presetVariationInfo);
			}
		}

		public override void ApplyPresetVariation()
		{
			m_presetVariationInfo.ApplyPresetVariation();
		}

		/// <summary>
		/// The variation is stored first because CreateClouds and CreateWeather both read
		/// m_presetVariationInfo.
		/// </summary>
		public override void OnPresetVariationApplied(PresetVariationInfo variation)
		{
			m_presetVariationInfo = variation;

			CreateClouds();

			CreateWeather();
		}

		/// <summary>
		/// The floor is reset first because every later step reads its Rooms. The last room is
		/// marked only when floorIndex is the final entry of Floors.
		/// </summary>
		protected override void LoadFloor(int floorIndex)
		{
			m_currentFloor.Reset(m_dungeonInfo.Floors[floorIndex]);

			if (floorIndex == m_dungeonInfo.Floors.Count - 1)
			{
				SetLastDungeonRoom();
			}

			SetCurrentTriggers();

			SetCustomVFX();

            InstanciateSpawners(floorIndex);

			InstanciateGameEventTriggers(floorIndex);

			InstanciateLandmarks(floorIndex);
		}

		/// <summary>
		/// An index at or past RoomCount returns null; negative indices are not checked here.
		/// </summary>
		public override MightyRoom GetRoomByIndex(int roomIndex)
		{
			if (roomIndex >= m_currentFloor.RoomCount)
			{
				return null;
			}

			return m_currentFloor.Rooms[roomIndex];
		}
		#endregion

		void SetLastDungeonRoom()
		{
			m_currentFloor.Rooms[m_currentFloor.Rooms.Count - 1].SetLastDungeonRoom();
		}

		/// <summary>
		/// Every floor but the last gets an exit trigger and the last gets the boss intro. With 3
		/// floors, indices 0 and 1 get exits and index 2 gets the boss intro.
		/// </summary>
		protected override void SetCurrentTriggers()
		{
			if (m_currentFloorIndex < m_nbFloors - 1)
			{
				m_currentFloor.SetFloorExitTrigger();
			}
			else
			{
				m_currentFloor.SetBossIntroTrigger();
			}
		}

		#region VFX
		/// <summary>
		/// The entrance is taken from the first room and the exit from the last room. Both are
		/// shifted by half a tile toward negative x and positive z; a tile size of (4, 2, 4) shifts
		/// them by (-2, 0, 2). Only the exit effect has a completion callback.
		/// </summary>
		protected override void SetCustomVFX()
		{
			var rooms = m_currentFloor.Rooms;

			MightyRoomEntrance entrance = rooms[0].GetComponentInChildren<MightyRoomEntrance>();
			MightyRoomExit exit = rooms[rooms.Count - 1].GetComponentInChildren<MightyRoomExit>();

			Vector3 entrancePosOffset = Preset.GetTileSize() / 2;
			exit.transform.localPosition += new Vector3(-entrancePosOffset.x, 0, entrancePosOffset.z);
			entrance.transform.localPosition += new Vector3(-entrancePosOffset.x, 0, entrancePosOffset.z);


			ComposedVfx.AttachComposedVFX(SingletonMonoBehaviour<InGameVFX>.Instance.HeroTeleportIn, entrance.transform, out m_floorEntranceVfx);
			ComposedVfx.AttachComposedVFX(SingletonMonoBehaviour<InGameVFX>.Instance.HeroTeleportOut, exit.transform, OnTeleportOutComplete, 0.4f, out m_floorExitVfx);
		}

		/// <summary>
		/// When the teleport-out effect completes, the game moves on to the next floor.
		/// </summary>
		void OnTeleportOutComplete(ComposedVfx completedVfx)
		{
			SingletonMonoBehaviour<MightyBaseGame>.Instance.GoToNextFloor();
		}
		#endregion

		/// <summary>
		/// Indices outside 0 to m_nbFloors - 1 are ignored and the current floor stays loaded.
		/// </summary>
		public override void GoToFloor(int floorIndex)
		{
			if (floorIndex >= 0 && floorIndex < m_nbFloors)
			{
				m_currentFloorIndex = floorIndex;
				LoadFloor(m_currentFloorIndex);
			}
		}

        /// <summary>
        /// Spawner data is looked up by m_currentFloorIndex, which callers set before LoadFloor
        /// runs.
        /// </summary>
        void InstanciateSpawners(int floorIndex, bool editorMode = false)
		{
			if (m_dungeonInfo.SpawnersNEW == null)
			{
				return;
			}

            FloorSpawnersInfo floorSpawners = m_dungeonInfo.SpawnersNEW.GetFloor(m_currentFloorIndex);

            if(floorSpawners == null)
            {
                return;
            }

			for (int i = 0; i < m_currentFloor.Rooms.Count; ++i)
			{
                FloorSpawnersInfo.SpawnerList roomSpawners = 
                    floorSpawners.GetRoomSpawners(i);

				MightyRoom room = m_currentFloor.Rooms[i];

                // Rooms without spawner data are skipped.
                if (roomSpawners == null)
				{
					continue;
				}

                for (int j = 0; j < roomSpawners.Count; ++j)
				{
                    SpawnerInfo spawnerInfo = roomSpawners[j];

                    GameObject spawnerGO = Instantiate(SingletonMonoBehaviour<MightyDataManager>.Instance.SpawnerPrefab) as GameObject;
					MightySpawner spawner = spawnerGO.GetComponent<MightySpawner>();
					spawner.Reset(spawnerInfo, room, true);
					
					// Spawners started by a game event trigger are not added to the room's spawner
					// count.
					if(spawnerInfo.StartCondition != SpawnerStartCondition.GameEventTrigger)
					{
						room.AddSpawner();
					}

					if (editorMode)
					{
						// In editor mode each spawner goes into the shared container, where
						// FindGameEvent_Editor later counts children.
						spawnerGO.transform.SetParent(m_spawnersContainer.transform, true);
					}
				}
			}
		}
        
		/// <summary>
		/// Trigger data is keyed by floor and then by room index; rooms with no entry are skipped.
		/// </summary>
		public void InstanciateGameEventTriggers(int floorIndex, bool editorMode = false)
		{
			if (!m_dungeonInfo.GameEventTriggers.ContainsKey(floorIndex))
			{
				return;
			}
			int roomCount = m_currentFloor.Rooms.Count;
			// One list is reused for every room and cleared before each room's triggers are
			// collected.
			System.Collections.Generic.List<GameEventTrigger> roomTriggers = new System.Collections.Generic.List<GameEventTrigger>();

			for (int i = 0; i < roomCount; ++i)
			{
				if (!m_dungeonInfo.GameEventTriggers[floorIndex].ContainsKey(i))
				{
					continue;
				}

				MightyRoom currentRoom = m_currentFloor.Rooms[i];
				RoomGameEventTriggerList roomGameEventTriggerInfoList = m_dungeonInfo.GameEventTriggers[floorIndex][i];

				int eventTriggerCount = roomGameEventTriggerInfoList.Count;

				roomTriggers.Clear();
				roomTriggers.Capacity = eventTriggerCount;

				// All of a room's triggers are created and their events resolved before any is
				// parented, so resolution sees the room's children as they stood before this
				// room's triggers were added.
				for (int j = 0; j < eventTriggerCount; ++j)
				{
					RoomGameEventTriggerInfo eventTriggerInfo = roomGameEventTriggerInfoList[j];
					GameObject gameEventTriggerGO = Instantiate(SingletonMonoBehaviour<MightyDataManager>.Instance.GameEventTriggerPrefab) as GameObject;
					GameEventTrigger gameEventTrigger = gameEventTriggerGO.GetComponent<GameEventTrigger>();
					gameEventTrigger.Initialize();

					for (int k = 0, eventsToTriggerCount = eventTriggerInfo.GameEventsToTrigger.Count; k < eventsToTriggerCount; ++k)
					{
						RoomGameEventInfo gameEventInfo = eventTriggerInfo.GameEventsToTrigger[k];

						IGameEvent gameEvent = null;
						if (editorMode)
						{
							gameEvent = FindGameEvent_Editor(gameEventInfo);
						}
						else
						{
							gameEvent = FindGameEvent_Game(gameEventInfo);
						}
						gameEventTrigger.AddGameEvent(gameEvent);
					}

					gameEventTrigger.GameEventTriggerInfo = eventTriggerInfo;

					// The room-space transform is turned into a local position, which becomes
					// relative to the room once it is parented below.
					gameEventTrigger.transform.localPosition = currentRoom.RoomPositionToLocalPosition(eventTriggerInfo.Transform);
					gameEventTrigger.transform.localRotation = eventTriggerInfo.Transform.LocalOrientation;

					roomTriggers.Add(gameEventTrigger);
				}

				for (int nGameEventTrigger = 0; nGameEventTrigger < eventTriggerCount; nGameEventTrigger++)
				{
					GameEventTrigger trigger = roomTriggers[nGameEventTrigger];
					// Passing false keeps the local position and rotation set above, so they now
					// apply relative to the room.
					trigger.transform.SetParent(currentRoom.transform, false);

					if (editorMode)
					{
						// In editor mode the trigger then moves to the container and keeps its
						// world placement.
						trigger.transform.SetParent(m_gameEventTriggersContainer.transform, true);
					}
					
					trigger.Refresh();
				}
			}
		}

		/// <summary>
		/// Landmarks are chosen using the variation's preset, while the prefabs come from this
		/// level's Preset.
		/// </summary>
		public void InstanciateLandmarks(int floorIndex)
		{
			FloorInfo floorInfo = m_dungeonInfo.Floors[floorIndex];
			LandmarkInfoList landmarksInfoList = floorInfo.GetLandmarks(m_presetVariationInfo.Preset);
			int landmarkCount = landmarksInfoList.Count;

			for (int i = 0; i < landmarkCount; ++i)
			{
				LandmarkInfo landmarkInfo = landmarksInfoList[i];
				GameObject landmarkGO = Preset.InstanciatePrefab(SingletonMonoBehaviour<MightyDataManager>.Instance, EnvironmentAliases.Landmark, landmarkInfo.PresetElementIndex, landmarkInfo.Position, landmarkInfo.Rotation, true);
				
				// Position and rotation are applied again in world space after parenting.
				landmarkGO.transform.SetParent(m_landmarksContainer.transform);
				landmarkGO.transform.position = landmarkInfo.Position;
				landmarkGO.transform.rotation = landmarkInfo.Rotation;
			}
		}

        /// <summary>
        /// In editor mode all spawners share one container, so the child index is the spawner count
        /// of earlier rooms plus GameEventIndex. With 2 and 3 spawners in rooms 0 and 1, an event
        /// at index 1 in room 2 reads child 6. An index past the child count returns null.
        /// </summary>
        public IGameEvent FindGameEvent_Editor(RoomGameEventInfo gameEventInfo)
		{
			int gameEventBaseIndex = GetGameEventBaseIndex_Editor(gameEventInfo);
			int gameEventIndex = gameEventInfo.GameEventIndex;

			IGameEvent gameEvent = null;
			Transform gameEventTransform = (gameEventBaseIndex + gameEventIndex < SpawnersContainer.transform.childCount) ?
					SpawnersContainer.transform.GetChild(gameEventBaseIndex + gameEventIndex) : null;

			if (gameEventTransform)
			{
				gameEvent = gameEventTransform.gameObject.GetComponent<IGameEvent>();
			}

			return gameEvent;
		}

		/// <summary>
		/// The event is the room child at the base plus GameEventIndex. With the base of 6 from the
		/// example below, index 2 reads child 8.
		/// </summary>
		public IGameEvent FindGameEvent_Game(RoomGameEventInfo gameEventInfo)
		{
			MightyRoom room = m_currentFloor.Rooms[gameEventInfo.GameEventRoomIndex];
			int gameEventBaseIndex = GetGameEventBaseIndex_Game(gameEventInfo);
			int gameEventIndex = gameEventInfo.GameEventIndex;
			Transform gameEventTransform = room.transform.GetChild(gameEventBaseIndex + gameEventIndex);

			IGameEvent gameEvent = gameEventTransform.gameObject.GetComponent<IGameEvent>();
			return gameEvent;
		}

		#region GameEventTriggers
		public int GetGameEventBaseIndex_Editor(RoomGameEventInfo gameEventInfo)
		{
			return GetGameEventBaseIndex_Editor(gameEventInfo.GameEventRoomIndex, gameEventInfo.GameEventType);
		}

		/// <summary>
		/// Only spawner events are offset; every other event type starts counting at child 0.
		/// </summary>
		public int GetGameEventBaseIndex_Editor(int roomIndex, RoomGameEventType gameEventType = RoomGameEventType.Spawner)
		{
			switch (gameEventType)
			{
				case RoomGameEventType.Spawner:
					{
						return GetPreviousRoomsSpawnerCount(m_currentFloorIndex, roomIndex);
					}

				default:
					return 0;
			}
		}

		public int GetGameEventBaseIndex_Game(RoomGameEventInfo gameEventInfo)
		{
			return GetGameEventBaseIndex_Game(gameEventInfo.GameEventRoomIndex, gameEventInfo.GameEventType);
		}

		/// <summary>
		/// The room's spawners come last before its game event triggers, which an earlier room
		/// already holds. The base is the child count minus that room's triggers and spawners,
		/// which points at the first spawner. For example, 10 children with 3 spawners and 1
		/// trigger gives a base of 6.
		/// </summary>
		public int GetGameEventBaseIndex_Game(int roomIndex, RoomGameEventType gameEventType = RoomGameEventType.Spawner)
		{
			MightyRoom roomToCheck = m_currentFloor.Rooms[roomIndex];
			int gameEventBaseIndex = roomToCheck.transform.childCount - roomToCheck.GetComponentsInChildren<GameEventTrigger>(true).Length;

			if (m_dungeonInfo.SpawnersNEW != null &&
                m_dungeonInfo.SpawnersNEW.ContainsFloor(m_currentFloorIndex) &&
                m_dungeonInfo.SpawnersNEW.GetFloor(m_currentFloorIndex).ContainsSpawnerInRoom(roomIndex)
				)
			{
                gameEventBaseIndex -= m_dungeonInfo.SpawnersNEW.GetFloor(m_currentFloorIndex).GetSpawnerCount(roomIndex);
            }

			return gameEventBaseIndex;
		}

		/// <summary>
		/// Adds up the spawners of every room before roomIndex on that floor, so room 0 always
		/// gives 0. Rooms with no spawners add nothing. SpawnersNEW must not be null here.
		/// </summary>
		public int GetPreviousRoomsSpawnerCount(int floorIndex, int roomIndex)
		{
			int numSpawners = 0;
			FloorSpawnersInfo inSpawners = m_dungeonInfo.SpawnersNEW.GetFloor(floorIndex);
			for (int i = roomIndex - 1; i >= 0; i--)
            {
                if(inSpawners.ContainsSpawnerInRoom(i))
                {
                    numSpawners += inSpawners.GetSpawnerCount(i);
                }
			}

			return numSpawners;
		}
		#endregion

		public override Vector3 GetFloorStartPosition()
		{
			return m_currentFloor.GetStartPosition();
		}
	}
}
