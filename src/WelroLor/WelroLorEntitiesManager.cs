/*
 * Owns the level's runtime entities as a singleton. Start creates the pool root, the human player
 * and the optional summon, applies the level preset and then sets up the camera. Characters are
 * registered by ushort id, spawners by room index, and sound players in a list. ManualUpdate
 * drives them in a fixed order: controls, behaviour trees, characters, room tracking, sounds,
 * spawners, and last the removals of spawners that were unregistered during the frame. Floor
 * changes go through OnBeforeLoadingFloor and then OnFloorLoaded.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// Welrolor entities manager.
	/// </summary>
	public class WelroLorEntitiesManager : SingletonMonoBehaviour<WelroLorEntitiesManager>, ISoundPlayerProvider
	{
		public TargetManager TargetManager
		{
			get
			{
				return m_targetManager;
			}
		}

		public MightyPoolManager PoolManager
		{
			get
			{
				return m_poolManager;
			}
		}

		public HumanGamePlayer HumanPlayer
		{
			get
			{
				return m_humanPlayer;
			}
		}

		public SummonGamePlayer SummonPlayer
		{
			get
			{
				return m_summonPlayer;
			}
		}

		/// <summary>
		/// The outer index is the room index. RegisterSpawner adds empty inner lists as needed
		/// until the index exists.
		/// </summary>
		private List< List< MightySpawner > > m_spawners = new List< List< MightySpawner > >();
		/// <summary>
		/// Removals wait until the end of ManualUpdate so the spawner lists are not changed while
		/// they are iterated. Dictionary.Add throws if the same spawner is queued twice before the
		/// next update.
		/// </summary>
		private Dictionary< MightySpawner , int > m_spawnerRemoveList = new Dictionary< MightySpawner , int >();

		private ControlManager m_controlManager;
		private TargetManager m_targetManager;

		/// <summary>
		/// Ids are handed out one after another from 1; UnregisterCharacter does not give them
		/// back.
		/// </summary>
		private ushort m_characterId = 1;
		private Dictionary< ushort , GameCharacter > m_characters;
		/// <summary>
		/// Keeps registration order for ManualUpdate, alongside the id-to-character map.
		/// </summary>
		private List< ushort > m_characterIterator;

		[SerializeField]
		private MightyPoolManager m_poolManager;
		private EmptyMightyLevel m_currentLevel;
		private WelroLorPlayerInfo m_gamePlayerInfo = new WelroLorPlayerInfo();

		[SerializeField]
		private GameObject m_playerPrefab;

		[SerializeField]
		private RuntimeAnimatorController m_playerAnimator;

		private GameObject m_playerGameObject;
		private HumanGamePlayer m_humanPlayer;

		/// <summary>
		/// Cached from the human player's Collider for IsPlayersCollider comparisons.
		/// </summary>
		public Collider m_playersCollider;

		[SerializeField]
		private GameObject m_summonPrefab;
		[SerializeField]
		private RuntimeAnimatorController m_summonAnimator;
		private GameObject m_summonGameObject;
		private SummonGamePlayer m_summonPlayer;
		private UnityEngine.NavMeshAgent m_summonNavMeshAgent;
		private WelroLorPlayerInfo m_summonPlayerInfo;
		[SerializeField]
		private SummonData m_summonData;

		public BehaviorDesigner.Runtime.ExternalBehaviorTree m_summonBehaviour;

		public AfflictionLiabilitiesComponent m_gamePlayerCommonAfflictionLiabilities;

		private BehaviorDesigner.Runtime.BehaviorManager m_behaviorManager;

		/// <summary>
		/// Starts with room for 10 entries; it grows past that as needed.
		/// </summary>
		private List< SoundPlayer > m_soundPlayers = new List< SoundPlayer >( 10 );

		private void Awake()
		{
			// Created in Awake, so other objects can register characters from their own Start.
			m_controlManager = Singleton< ControlManager >.Instance;
			m_characters = new Dictionary< ushort , GameCharacter >();
			m_characterIterator = new List< ushort >();
			m_targetManager = new TargetManager();

			m_behaviorManager = GetComponent< BehaviorDesigner.Runtime.BehaviorManager >();
		}

		private void Start()
		{
			// With Manual mode, behaviour trees only advance when ManualUpdate calls Tick.
			m_behaviorManager.UpdateInterval = BehaviorDesigner.Runtime.UpdateIntervalType.Manual;

			// "_Pools" is parented to the scene root, and the pool manager is initialized before
			// any player is created.
			GameObject pools = new GameObject( "_Pools" );
			pools.transform.SetParent( this.transform.root );
			m_poolManager.Initialize( pools.transform );

			// The human player must exist before OnFloorLoaded and InitializeCameraManager, which
			// both use m_playerGameObject.
			CreateAndSetupHumanPlayer();

			// The companion is the summon chosen with the level, created only when global data asks
			// for it; otherwise m_summonPlayer stays null.
			if (SingletonMonoBehaviour<MightyGlobalData>.Instance.ShouldSpawnSummon)
			{
				// Replaces the serialized m_summonData with the summon from the player profile's
				// level descriptor.
				m_summonData = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.LevelDescriptor.SummonData;
				CreateAndSetupSummon();
			}

			MightyBaseGame baseGame = SingletonMonoBehaviour<MightyBaseGame>.Instance;

			baseGame.DungeonAudio.Initialize();

			m_currentLevel = baseGame.CurrentLevel;
			// The preset variation is applied before OnFloorLoaded places the players at the floor
			// start.
			m_currentLevel.ApplyPresetVariation();
			OnFloorLoaded();

			InitializeCameraManager();
		}

		private void CreateAndSetupHumanPlayer()
		{
			// Fills m_gamePlayerInfo from global data before the character receives it.
			SingletonMonoBehaviour<MightyGlobalData>.Instance.UpdateGamePlayerInfo( m_gamePlayerInfo );

			_CreateAndSetupGamePlayerCharacter< HumanGamePlayer >( ref m_humanPlayer , m_playerPrefab , ref m_playerGameObject , m_playerAnimator , m_gamePlayerInfo , transform );

			m_playersCollider = m_humanPlayer.GetComponent< Collider >();
		}

		private void CreateAndSetupSummon()
		{
			// The summon's player info is built from the summon data's equipped items.
			m_summonPlayerInfo = new WelroLorPlayerInfo( m_summonData.SummonEquippedStuff );
			_CreateAndSetupGamePlayerCharacter< SummonGamePlayer >( ref m_summonPlayer , m_summonPrefab , ref m_summonGameObject , m_summonAnimator , m_summonPlayerInfo , transform );
			m_summonPlayer.InitializeBehaviour( m_summonBehaviour );

			// Cached so OnFloorLoaded can reset and warp the summon.
			m_summonNavMeshAgent = m_summonGameObject.GetComponent< UnityEngine.NavMeshAgent >();
		}

		/// <summary>
		/// Instantiates the prefab under the given parent, keeping the prefab's local transform,
		/// because worldPositionStays is false. It removes any MenuCharacter component, adds a
		/// fresh T, then assigns the player info and calls Initialize(false). The new component and
		/// object are written back through the ref parameters.
		/// </summary>
		private void _CreateAndSetupGamePlayerCharacter< T >( ref T gamePlayerComponent , GameObject gamePlayerPrefab , ref GameObject gamePlayerGameObject , RuntimeAnimatorController gamePlayerAnimator , WelroLorPlayerInfo gamePlayerInfo , Transform transform ) where T : GamePlayer
		{
			gamePlayerGameObject = Object.Instantiate( gamePlayerPrefab );
			gamePlayerGameObject.transform.SetParent( transform , false );

			MenuCharacter menuCharacterComponent = gamePlayerGameObject.GetComponent< MenuCharacter >();
			if( menuCharacterComponent != null )
			{
				// Object.Destroy takes effect at the end of the frame, so the MenuCharacter stays
				// attached until then.
				Object.Destroy( menuCharacterComponent );
			}

			gamePlayerComponent = gamePlayerGameObject.AddComponent< T >();
			gamePlayerComponent.PlayerInfo = gamePlayerInfo;
			gamePlayerComponent.Initialize( false );
		}

		private void InitializeCameraManager()
		{
			SingletonMonoBehaviour< CameraManager >.Instance.Initialize( m_playerGameObject );
		}

		public ushort RegisterCharacter( GameCharacter chara )
		{
			ushort id = this.GetCharacterId();

			// Dictionary.Add throws if the id is already present.
			m_characters.Add( id , chara );
			m_characterIterator.Add( id );

			return id;
		}

		public void UnregisterCharacter( GameCharacter chara )
		{
			ushort characterId = chara.CharacterId;
			// Ids that are not registered are ignored by both Remove calls.
			m_characters.Remove( characterId );
			m_characterIterator.Remove( characterId );
		}

		public GameCharacter GetCharacter( ushort characterId )
		{
			GameCharacter chara = null;
			// Unknown ids leave chara null, so callers get null rather than an exception.
			m_characters.TryGetValue( characterId , out chara );

			return chara;
		}

	    private ushort GetCharacterId()
	    {
	        // Post-increment: returns the current value and then advances, so the first id is 1.
	        return m_characterId++;
	    }

		public void RegisterSpawner( MightySpawner spawner , int roomIndex )
		{
			// Pads the outer list until roomIndex is valid: with Count 1 and roomIndex 3, three
			// empty lists are added, giving Count 4.
			while (m_spawners.Count < roomIndex + 1)
			{
				m_spawners.Add( new List< MightySpawner >() );
			}
			m_spawners[ roomIndex ].Add( spawner );
		}

		public void UnregisterSpawner( MightySpawner spawner , int roomIndex )
		{
			m_spawnerRemoveList.Add( spawner , roomIndex );
		}

		public void RegisterSoundPlayer( SoundPlayer soundPlayer )
		{
			m_soundPlayers.Add( soundPlayer );
		}

		public void UnregisterSoundPlayer( SoundPlayer soundPlayer)
		{
			m_soundPlayers.Remove( soundPlayer );
		}

		public void ClearSoundPlayer()
		{
			int len = m_soundPlayers.Count;
			// Calls Reset on every sound player, walking backwards, before the list is emptied.
			for (int i = len - 1; i >= 0; --i)
			{
				m_soundPlayers[ i ].Reset();
			}

			m_soundPlayers.Clear();
		}

		public bool IsPlayersCollider( Collider coll )
		{
			return coll == m_playersCollider;
		}

		public Vector3 GetBossPosition()
		{
			// The last room's list is taken as the boss room. This needs at least one registered
			// room; an empty m_spawners gives index -1.
			var spawners = m_spawners[ m_spawners.Count - 1 ];

			if( spawners.Count > 0 )
			{
				var spawner = spawners[ 0 ];
				var pos = spawner.LastTrackedObject.GetLinkedTransform().position;
				return pos;
			}
			else
			{
				var playerTransform = m_humanPlayer.transform;
				// Without a spawner, the position is 15 units ahead of the player: facing +Z from
				// the origin gives (0, 0, 15).
				return playerTransform.position + playerTransform.forward * 15.0f;
			}
		}

		public void ManualUpdate()
		{
			// Controls and behaviour trees update before characters, so characters act on this
			// frame's input and decisions.
			m_controlManager.ManualUpdate();
			m_behaviorManager.Tick();

			// Manual insertion to avoid error while adding element in manual update
			int characterIterLen = m_characterIterator.Count;
			// Runs backwards over the count taken before the loop. Ids added during the loop sit
			// past that range and wait for the next frame, and removing the current id does not
			// shift the ones still to be visited.
			for ( int i = characterIterLen - 1 ; i >= 0 ; --i  )
			{
				m_characters[ m_characterIterator[ i ] ].ManualUpdate();
			}

			UpdatePlayerCurrentRoom();

			int len = m_soundPlayers.Count;
			for (int i = len - 1; i >= 0; --i)
			{
				m_soundPlayers[ i ].ManualUpdate();
			}

			// Each room's count is read before its loop, so spawners added during the update wait
			// for the next frame.
			for (int i = 0; i < m_spawners.Count; ++i)
			{
				var subList = m_spawners[ i ];
				for( int j = subList.Count , k = 0 ; k < j ; ++ k )
				{
					subList[ k ].ManualUpdate();
				}
			}
			// unregister spawners
			foreach (KeyValuePair< MightySpawner , int > kvp in m_spawnerRemoveList)
			{
				// Queued removals are applied only after every spawner has updated.
				m_spawners[ kvp.Value ].Remove( kvp.Key );
			}
			m_spawnerRemoveList.Clear();
		}

		// sets current room of player (ie. to spawn an enemies), shortly as teleports
		private void UpdatePlayerCurrentRoom()
		{
			// Only the next room (current index + 1) is checked, so the player advances at most
			// one room per frame.
			var playerPos = m_humanPlayer.transform.position;
			int roomIndex = m_humanPlayer.CurrentRoomIndex + 1;
			var nextRoom = SingletonMonoBehaviour< MightyBaseGame >.Instance.GetRoom( roomIndex );
			if( nextRoom != null )
			{
				float distance = -6.0f;
				// Contains is called with -6 as its distance argument. Both the player and, when
				// present, the summon must pass before the room index changes.
				bool containsF = nextRoom.Contains( playerPos , distance );
				if( m_summonPlayer != null )
				{
					var summonPos = m_summonPlayer.transform.position;
					containsF = containsF && nextRoom.Contains( summonPos , distance );
				}
				if( containsF )
				{
					m_humanPlayer.ChangeRoomIndex( roomIndex );
					// close the doors as we are changing rooms
					if( nextRoom.CloseDoors && nextRoom.HasSpawner() )
					{
						nextRoom.StartClosingDoors();
					}
				}
			}
		}

		public void TryCloseRoom( int roomIndex )
		{
			// Unlike UpdatePlayerCurrentRoom, only the player's position is checked, and doors
			// already closed are left alone.
			var playerPos = m_humanPlayer.transform.position;

			var nextRoom = SingletonMonoBehaviour< MightyBaseGame >.Instance.GetRoom( roomIndex );

			if( nextRoom == null )
			{
				return;
			}

			float distance = -6.0f;
			bool containsF = nextRoom.Contains( playerPos , distance );

			if( containsF && nextRoom.CloseDoors && nextRoom.HasSpawner() && !nextRoom.AreDoorsClosed() )
			{
				nextRoom.StartClosingDoors();
			}
		}

		public void RetryLevel()
		{
			m_humanPlayer.OnRetry();
			// Unity's bool check treats a missing or destroyed summon as false.
			if( m_summonPlayer )
			{
				m_summonPlayer.OnRetry();
			}
		}

		public void StartOutro( bool isVictoryOutro = true )
		{
			var forward = Camera.main.transform.forward;
			// The camera's forward is flattened to the ground plane and the player faces the
			// opposite way, toward the camera. For example, (0, -0.5, 0.8) becomes (0, 0, 0.8),
			// normalizes to (0, 0, 1), and the player looks along (0, 0, -1).
			forward.Set( forward.x , 0.0f , forward.z );
			m_humanPlayer.transform.rotation = Quaternion.LookRotation( -forward.normalized );
			if (isVictoryOutro)
			{
				m_humanPlayer.VisualComponent.StartAnimation( ActionAnimationAlias.Victory_01 , true );
			}
			else
			{
				m_humanPlayer.VisualComponent.StartAnimation( ActionAnimationAlias.Revive , true );
			}

		}

		public void RevivePlayer()
		{
			// plays revive
			m_humanPlayer.Revive();
		}

		public void OnBeforeLoadingFloor()
		{
			// Spawner lists are emptied so the next floor's spawners register from scratch; used
			// pool elements are returned afterwards.
			m_spawners.Clear();
			m_humanPlayer.OnBeforeFloorLoaded();

			MightyPoolManager.ReturnUsedPoolElements();
		}

		public void OnFloorLoaded()
		{
			// The player is placed at the floor start. The summon is then warped 2 units to the
			// player's right: a player at the origin facing +Z puts it at (2, 0, 0).
			var startingPosition = m_currentLevel.GetFloorStartPosition();
			m_humanPlayer.OnFloorLoaded( startingPosition );

			if( null != m_summonGameObject )
			{
				var pos = m_playerGameObject.transform.position + m_playerGameObject.transform.rotation * Vector3.right * 2.0f;
				// The path is cleared before Warp, so the agent does not keep following a route
				// from the previous floor.
				m_summonNavMeshAgent.ResetPath();
				m_summonNavMeshAgent.Warp( pos );
			}
		}

		public void SpawnPlayer( bool isFirstFloor )
		{
			//Spawn player
			m_humanPlayer.Spawn( isFirstFloor );

			// The summon object exists only when global data asked for a summon in Start.
			if( null != m_summonGameObject )
			{
				m_summonPlayer.Spawn( isFirstFloor );
			}
		}

		public SoundPlayerSingle GetSoundPlayerInstance_Single()
		{
			// Sound players come from the pool, using the poolable prefabs held by
			// MightyDataManager.
			return MightyPoolManager.GetFreeElement< SoundPlayerSingle >( SingletonMonoBehaviour< MightyDataManager >.Instance.PoolableSoundPlayerSingle );
		}

		public SoundPlayerRandom GetSoundPlayerInstance_Random()
		{
			return MightyPoolManager.GetFreeElement< SoundPlayerRandom >( SingletonMonoBehaviour< MightyDataManager >.Instance.PoolableSoundPlayerRandom );
		}
		
	}
}
