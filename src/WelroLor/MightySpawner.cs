/*
 * Runs timed object spawns for a room. Reset gives a MightySpawner its SpawnerInfo and room, then
 * Start builds its waves and starts at once, starts on a random roll, or waits for StartGameEvent.
 * Its private SpawnerFSM starts the waves one at a time and moves on when a wave's progression
 * reaches 1. Each ManualUpdate ticks every wave and then that machine; at Done the spawner removes
 * itself from the room and the entities manager. Each MightySpawnerWave runs its own WaveFSM,
 * which pulls one pooled object per tick across its factories and then waits until every spawned
 * object reports full progression.
 */
#define LOG_ALWAYS

namespace WelroLor
{
    using Rendavio;
    using System;
    using UnityEngine;

    /// <summary>
    /// A serializable spawn entry: an explicit prefab or, failing that, a preset alias and index,
    /// plus how many to spawn. Because it is a struct, Reset and SpawnObject change only the copy
    /// they are called on, so the remaining count sticks only when they are called on the stored
    /// element itself, such as an array slot.
    /// </summary>
    [Serializable]
    public struct MightySpawnedObjectDefinition
    {
        public GameObject PrefabToSpawn;
        public PresetObject PresetObject;
        public int Count;

        /// <summary>
        /// Not serialized, so it is 0 after loading; Reset must run before SpawnObject or the first
        /// spawn throws.
        /// </summary>
        [NonSerialized]
        private int m_remainingCount;

        public GameObject GetPrefabToSpawn()
        {
            if (PrefabToSpawn != null)
                return PrefabToSpawn;
            
            // With no prefab set, the prefab comes from the current level's preset by alias and
            // index, so this needs the game singleton and a loaded level.
            return SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel.Preset.GetPrefab(PresetObject.Alias, PresetObject.Index, true);
        }
        public int RemainingCount
        {
            get
            {
                return m_remainingCount;
            }
            set
            {
                m_remainingCount = value;
            }
        }
        public void Reset()
        {
            // A zero or negative Count is rejected rather than yielding an entry that could never
            // spawn.
            if (Count <= 0)
                throw new Exception("Count must be strictly positive!");

            this.RemainingCount = this.Count;
        }
        public ITrackedObject SpawnObject(BeforeBackFromPoolDelegate beforeBackFromPoolDelegate = null)
        {
            if (this.RemainingCount <= 0)
                throw new Exception("RemainingCount must be strictly positive!");

            // The optional delegate goes straight to the pool manager along with the resolved
            // prefab.
            var trackedObject = MightyPoolManager.GetFreeElement<ITrackedObject>(this.GetPrefabToSpawn(), beforeBackFromPoolDelegate);
            if (trackedObject == null)
                throw new Exception("Unable to spawn tracked object!");

            // Decremented only after a successful fetch, so a throw above leaves the count
            // unchanged.
            --this.RemainingCount;
            return trackedObject;
        }
    }

    public sealed class MightySpawner : MonoBehaviour, IGameEvent, ITrackedObject
    {
        /// <summary>
        /// One generator shared by every spawner; assigning RNG replaces it for all of them and so
        /// decides every later RandomChance roll.
        /// </summary>
        private static System.Random m_RNG = new System.Random();
        private SpawnerInfo m_spawnerInfo;
        private MightyRoom m_roomRef;
        private bool m_isStarted;
        private MightySpawnerWave[] m_spawnerWaves;
        private SpawnerFSM m_FSM;

        public static System.Random RNG
        {
            get
            {
                return m_RNG;
            }
            set
            {
                m_RNG = value;
            }
        }
        public MightyRoom RoomRef { get { return m_roomRef; } }
        public SpawnerInfo SpawnerInfo
        {
            get
            {
                return m_spawnerInfo;
            }
            set
            {
                m_spawnerInfo = value;
            }
        }
        /// <summary>
        /// These pass-through properties return a default when no SpawnerInfo is set, and their
        /// setters then do nothing.
        /// </summary>
        public float PowerLevel
        {
            get
            {
                return (m_spawnerInfo == null) ? 0.0f : m_spawnerInfo.PowerLevel;
            }
            set
            {
                if (m_spawnerInfo != null)
                {
                    m_spawnerInfo.PowerLevel = value;
                }
            }
        }
        public SpawnerStartCondition StartCondition
        {
            get
            {
                return (m_spawnerInfo == null) ? SpawnerStartCondition.None : m_spawnerInfo.StartCondition;
            }
            set
            {
                if (m_spawnerInfo != null)
                {
                    m_spawnerInfo.StartCondition = value;
                }
            }
        }
        public float RandomChance
        {
            get
            {
                return (m_spawnerInfo == null) ? 0.0f : m_spawnerInfo.RandomChance;
            }
            set
            {
                if (m_spawnerInfo != null)
                {
                    m_spawnerInfo.RandomChance = value;
                }
            }
        }
        /// <summary>
        /// Gives the last wave's most recently found unfinished object, or null when there are no
        /// waves; the room receives this value when the spawner finishes.
        /// </summary>
        public ITrackedObject LastTrackedObject { get { return (m_spawnerWaves == null || m_spawnerWaves.Length == 0) ? null : m_spawnerWaves[m_spawnerWaves.Length - 1].LastTrackedObject; } }

        #region MonoBehaviour Functions

        /// <summary>
        /// Left empty: a spawner does nothing when a wave spawns it.
        /// </summary>
        public void OnSpawnedBySpawnerWave(MightySpawnerWave wave)
        {

        }
        /// <summary>
        /// Dereferences the info and room stored by Reset, so Reset must run before this. Waves are
        /// built here once, and the machine wraps that same array.
        /// </summary>
        private void Start()
        {
            m_spawnerWaves = m_spawnerInfo.CreateSpawnerWaves(this, m_roomRef.Preset);
            m_FSM = new SpawnerFSM(m_spawnerWaves);
            m_isStarted = false;

            // Only None and RandomChance start the spawner here; any other condition leaves it
            // idle, with ManualUpdate doing nothing, until StartGameEvent.
            switch (m_spawnerInfo.StartCondition)
            {
                case SpawnerStartCondition.None:
                    {
                        this.OnStartConditionReached();
                        SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.RegisterSpawner(this, m_roomRef.RoomIndex);
                    }
                    break;
                case SpawnerStartCondition.RandomChance:
                    {
                        float percent = m_spawnerInfo.RandomChance;
                        float randomResult = (float)RNG.NextDouble();
                        // NextDouble is in [0, 1), so RandomChance acts as a probability: 0.3
                        // starts when the roll is below 0.3, about 30 percent of the time; 1 or
                        // more always starts, 0 or less never does.
                        if (percent > randomResult)
                        {
                            this.OnStartConditionReached();
                            SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.RegisterSpawner(this, m_roomRef.RoomIndex);
                        }
                        else
                        {
                            // A failed roll leaves the spawner unstarted and unregistered; the
                            // room is told to remove a spawner, with null as its last tracked
                            // object.
                            m_roomRef.RemoveSpawner(null);
                        }
                    }
                    break;
                default:
                    {
                        //Nothing to do
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Starting the machine and raising the flag together is what lets ManualUpdate drive the
        /// waves; the flag also blocks a second start through StartGameEvent.
        /// </summary>
        private void OnStartConditionReached()
        {
            m_FSM.Start();
            m_isStarted = true;
        }

        #region Public Functions

        /// <summary>
        /// Must be called before Start. The room converts the info's room-space transform to a
        /// world position; with parentToRoom the spawner goes under the room while keeping that
        /// world pose.
        /// </summary>
        public void Reset(SpawnerInfo spawnerInfo, MightyRoom room, bool parentToRoom)
        {
            if (spawnerInfo == null)
                throw new ArgumentNullException("spawnerInfo");
            if (room == null)
                throw new ArgumentNullException("room");

            m_roomRef = room;
            m_spawnerInfo = spawnerInfo;
            this.transform.position = room.RoomPositionToWorldPosition(spawnerInfo.Transform);
            this.transform.localRotation = spawnerInfo.Transform.LocalOrientation;
            if (parentToRoom)
                this.transform.SetParent(room.transform, true);
        }
        /// <summary>
        /// Waves are ticked before the machine, so a wave's progression from this frame is seen
        /// when the machine decides whether to advance. Waves not yet started ignore the call.
        /// </summary>
        public void ManualUpdate()
        {
            if (m_isStarted)
            {
                for (int i = 0; i < m_spawnerWaves.Length; ++i)
                {
                    m_spawnerWaves[i].ManualUpdate();
                }

                m_FSM.ManualUpdate();
                if (m_FSM.State == (int)SpawnerFSMStates.Done)
                {
                    // At Done the room gets the last wave's last tracked object and the entities
                    // manager drops this spawner for the room index.
                    m_roomRef.RemoveSpawner(this.LastTrackedObject);
                    SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.UnregisterSpawner(this, m_roomRef.RoomIndex);
                }
            }
        }

        #region IGameEvent

        /// <summary>
        /// Fraction of waves finished: with 4 waves, after the first completes this is 1 / 4 =
        /// 0.25; at Done it is exactly 1.
        /// </summary>
        public float GetTrackedProgression()
        {
            return m_FSM.GetProgression();
            
        }
        public Transform GetLinkedTransform()
        {
            return this.transform;
        }
        /// <summary>
        /// Starts only a spawner waiting for a game event trigger, and only once.
        /// </summary>
        public void StartGameEvent()
        {
            // StartCondition reads from SpawnerInfo, so a spawner without info reports None and
            // never passes this test.
            if (StartCondition != SpawnerStartCondition.GameEventTrigger || m_isStarted)
            {
                return;
            }

            // Register to the room
            m_roomRef.AddSpawner();
            this.OnStartConditionReached();
            WelroLorEntitiesManager _mightyMgr = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
            _mightyMgr.RegisterSpawner(this, m_roomRef.RoomIndex);
            // Closing is attempted only after the spawner has been added to the room and
            // registered for its index.
            _mightyMgr.TryCloseRoom(m_roomRef.RoomIndex);
        }

        #endregion

        #region ITrackedObject
        public GameObject GetGameObject()
        {
            return this.gameObject;
        }
        #endregion

        #endregion

        #region Private Functions

        // Internal Helper Class
        private sealed class SpawnerFSM : FlexibleFSM
        {
            /// <summary>
            /// Index of the running wave; it also counts the finished waves, which GetProgression
            /// divides by the total.
            /// </summary>
            private int m_currentWaveIndex;
            private MightySpawnerWave[] m_waves;

            /// <summary>
            /// States come from SpawnerFSMStates, and the OnEnter and OnUpdate methods below carry
            /// those state names. The machine begins at StartCurrentWave with wave 0.
            /// </summary>
            public SpawnerFSM(MightySpawnerWave[] waves)
            {
                m_waves = waves;

                this.CreateStatesFromEnum(typeof(SpawnerFSMStates));

                this.InitialState = (int)SpawnerFSMStates.StartCurrentWave;
                m_currentWaveIndex = 0;
            }
            /// <summary>
            /// Starts the wave at the current index and moves straight to Wait. With a null or
            /// empty array nothing happens and the machine stays here, so the spawner never reaches
            /// Done.
            /// </summary>
            private void OnEnterStartCurrentWave()
            {
                if (m_waves != null && m_waves.Length > 0)
                {
                    m_waves[m_currentWaveIndex].Start();
                    this.State = (int)SpawnerFSMStates.Wait;
                }
            }
            /// <summary>
            /// A wave counts as finished once its progression reaches 1. With 3 waves, finishing
            /// wave 2 makes the index 3, which equals the length, so the machine enters Done
            /// instead of starting another wave.
            /// </summary>
            private void OnUpdateWait()
            {
                float progression = m_waves[m_currentWaveIndex].GetTrackedProgression();
                if (progression >= 1.0f)
                {
                    ++m_currentWaveIndex;
                    if (m_currentWaveIndex >= m_waves.Length)
                    {
                        this.State = (int)SpawnerFSMStates.Done;
                    }
                    else
                    {
                        this.State = (int)SpawnerFSMStates.StartCurrentWave;
                    }
                }
            }

            /// <summary>
            /// Pins the index to the wave count so GetProgression reads exactly 1 in this state.
            /// </summary>
            private void OnEnterDone()
            {
                m_currentWaveIndex = m_waves.Length;
            }

            public float GetProgression()
            {
                return (float)m_currentWaveIndex / (float)m_waves.Length;
            }
        }
            private enum SpawnerFSMStates
        {
            StartCurrentWave,
            Wait,
            Done,
            Free
        }
        #endregion
    }

    /// <summary>
    /// One wave of a spawner, built from a SpawnerWaveInfo. Construction makes one ObjectToSpawn
    /// per factory, and each Start refills their counts and runs a new WaveFSM. The wave is itself
    /// an ITrackedObject whose progression the spawner's machine watches.
    /// </summary>
    [Serializable]
    public class MightySpawnerWave : ITrackedObject
    {
        private const int MAX_CIRCLE_SPAWN_POSITIONS = 8;
        [SerializeField]
        private MightySpawnedObjectDefinition[] m_spawnedObjectDefinitions;
        [SerializeField]
        private float m_spawnRate;
        [SerializeField]
        private float m_spawnRadius = 1.0f;
        [SerializeField]
        private SpawnerWaveCompleteCondition m_waveCompleteCondition;
        private SpawnerWaveInfo m_waveInfos;
        /// <summary>
        /// Every object spawned by this wave is added here, and the wave waits until all of them
        /// report full progression.
        /// </summary>
        private System.Collections.Generic.List<ITrackedObject> m_trackedObjects = new System.Collections.Generic.List<ITrackedObject>();

        private int m_currentSpawnPositionId;
        /// <summary>
        /// The factory that spawns next. The placement callback reads it during a spawn, so it must
        /// not advance until SpawnPrefab has returned.
        /// </summary>
        private int m_currentDefinitionIndex;
        private BeforeBackFromPoolDelegate m_beforeBackFromPoolDelegate;
        private WaveFSM m_FSM;
        private MightySpawner m_spawnerRef;
        /// <summary>
        /// One entry per factory of the wave info, holding its prefab, count and fixed spawn pose.
        /// </summary>
        private ObjectToSpawn[] m_objectToSpawns;

        public MightySpawnedObjectDefinition[] SpawnedObjectDefinitions { get { return m_spawnedObjectDefinitions; } }
        public float SpawnRate { get { return m_spawnRate; } }
        public float SpawnRadius { get { return m_spawnRadius; } }
        public SpawnerWaveCompleteCondition CompleteCondition { get { return m_waveCompleteCondition; } }
        public ITrackedObject LastTrackedObject { get { return m_FSM.LastTrackedObject; } }
        public SpawnerWaveInfo WaveInfo { get { return m_waveInfos; } }
        public MightySpawner Spawner { get { return m_spawnerRef; } }

        #region Public Functions

        /// <summary>
        /// Throws on any null argument. Spawn poses are computed here, once. A factory with its own
        /// transform is placed relative to the spawner's room; any other uses the spawner's
        /// position and rotation at this moment, so moving the spawner later does not move it.
        /// </summary>
        public MightySpawnerWave(SpawnerWaveInfo waveInfo, MightySpawner mightySpawnerRef, PresetInfo presetInfo)
        {
            if (waveInfo == null)
                throw new ArgumentNullException("waveInfo");
            if (mightySpawnerRef == null)
                throw new ArgumentNullException("mightySpawnerRef");
            if (presetInfo == null)
                throw new ArgumentNullException("presetInfo");

            m_spawnerRef = mightySpawnerRef;
            m_waveInfos = waveInfo;

            // Pools are prepared before any prefab is looked up for the factories.
            m_waveInfos.PreparePools(presetInfo);

            m_objectToSpawns = new ObjectToSpawn[waveInfo.Count];
            for (int i = 0; i < m_waveInfos.Count; ++i)
            {
                var factory = m_waveInfos.GetFactory(i);

                Vector3 position;
                Quaternion rotation;
                if (factory.UseNewTransform)
                {
                    position = mightySpawnerRef.RoomRef.RoomPositionToWorldPosition(factory.TileTransform);
                    rotation = factory.TileTransform.LocalOrientation;
                }
                else
                {
                    position = m_spawnerRef.transform.position;
                    rotation = m_spawnerRef.transform.rotation;
                }

                // ObjectToSpawn throws on a null prefab or a zero count, so every factory must
                // resolve a prefab and at least one instance.
                m_objectToSpawns[i] = new ObjectToSpawn(m_waveInfos.GetPrefab(i, presetInfo), m_waveInfos.GetSpawnedInstanceCount(i), position, rotation);
            }
        }
        /// <summary>
        /// Progression is all or nothing. Under AllTrackedObjectsCompleted it is 1 only at Done.
        /// Under None it is 1 at once, so the spawner starts its next wave right away while this
        /// one keeps spawning on its own timer for as long as ManualUpdate still reaches it.
        /// </summary>
        public float GetTrackedProgression()
        {
            switch (m_waveInfos.CompleteCondition)
            {
                case SpawnerWaveCompleteCondition.AllTrackedObjectsCompleted:
                    {
                        return (m_FSM.State == (int)WaveFSMStates.Done) ? 1.0f : 0.0f;
                    }
                case SpawnerWaveCompleteCondition.None:
                    {
                        return 1.0f;
                    }
                default:
                    {
                        // An unhandled condition logs a warning and counts as complete, so the
                        // spawner's chain of waves does not stall on it.
                        global::Debug.LogWarning("WaveCompleteCondition \"" + m_waveInfos.CompleteCondition.ToString() + "\" not implemented!", null);
                        return 1.0f;
                    }
            }
        }
        public Transform GetLinkedTransform()
        {
            return m_spawnerRef.transform;
        }
        /// <summary>
        /// Each call builds a fresh WaveFSM and refills every factory's remaining count before
        /// starting it. The placement callback is stored in a field first, so the same delegate
        /// instance goes to every spawn.
        /// </summary>
        public void Start()
        {
            m_beforeBackFromPoolDelegate = PlaceSpawnedObjectCallback;
            m_FSM = new WaveFSM(this);

            // Preprocess
            for (int i = 0; i < m_objectToSpawns.Length; ++i)
            {
                m_objectToSpawns[i].Reset();
            }

            m_FSM.Start();
        }
        /// <summary>
        /// Does nothing until Start has created the machine, which lets the spawner tick every wave
        /// each frame, started or not.
        /// </summary>
        public void ManualUpdate()
        {
            if (m_FSM != null)
            {
                m_FSM.ManualUpdate();
            }
        }
        public void OnSpawnedBySpawnerWave(MightySpawnerWave wave)
        {

        }
        #endregion

        #region Private Functions
        // Internal Helper Class
        private class ObjectToSpawn
        {
            private readonly GameObject m_prefabToSpawn;
            /// <summary>
            /// The total per run; Reset copies it into m_remaining, which stays 0 until then.
            /// </summary>
            private readonly uint m_count;
            private readonly Vector3 m_position;
            private readonly Quaternion m_rotation;
            private uint m_remaining;

            public Vector3 Position { get { return m_position; } }
            public Quaternion Rotation { get { return m_rotation; } }
            public uint Remaining { get { return m_remaining; } }

            public ObjectToSpawn(GameObject prefabToSpawn, uint count, Vector3 position, Quaternion rotation)
            {
                if (prefabToSpawn == null)
                    throw new ArgumentNullException("prefabToSpawn");
                if (count == 0)
                    throw new ArgumentOutOfRangeException("count");

                m_prefabToSpawn = prefabToSpawn;
                m_count = count;
                m_position = position;
                m_rotation = rotation;
            }
            public void Reset()
            {
                m_remaining = m_count;
            }
            /// <summary>
            /// Remaining drops only after the pool returns an element, and asking with none left
            /// throws.
            /// </summary>
            public ITrackedObject SpawnPrefab(BeforeBackFromPoolDelegate beforeBackFromPoolDelegate)
            {
                if (m_prefabToSpawn == null)
                    return null;

                if (m_remaining == 0)
                    throw new Exception("RemainingCount must be strictly positive!");

                var trackedObject = MightyPoolManager.GetFreeElement<ITrackedObject>(m_prefabToSpawn, beforeBackFromPoolDelegate);
                if (trackedObject == null)
                    throw new Exception("Unable to spawn tracked object!");

                --m_remaining;
                return trackedObject;
            }
        }
        /// <summary>
        /// Runs as the object leaves the pool and places it at the position of the factory
        /// spawning it.
        /// </summary>
        private void PlaceSpawnedObjectCallback(PoolElement poolElement)
        {
            // m_currentDefinitionIndex still names the factory whose SpawnPrefab call is running,
            // because SpawnNextObject moves it only afterwards.
            Transform poolableElementTransform = poolElement.transform;
            
            poolableElementTransform.position = m_objectToSpawns[m_currentDefinitionIndex].Position;
            poolableElementTransform.rotation = m_objectToSpawns[m_currentDefinitionIndex].Rotation;

            ++m_currentSpawnPositionId;
        }
        /// <summary>
        /// Spawns one object from the current factory, then searches the factories round robin,
        /// ending with the current one, for any with instances left; it returns true only when none
        /// remain. With two factories of counts 2 and 1: A spawns and B is next, B spawns and A is
        /// next, A spawns and the search finds nothing, so this third call returns true.
        /// </summary>
        private bool SpawnNextObject()
        {
            ITrackedObject trackedObject = m_objectToSpawns[m_currentDefinitionIndex].SpawnPrefab(m_beforeBackFromPoolDelegate);
            if (trackedObject != null)
            {
                // The spawned object is notified and then tracked, so the wait state can check its
                // progression.
                trackedObject.OnSpawnedBySpawnerWave(this);
                RegisterTrackedObject(trackedObject);
            }
            
            int savedIndex = m_currentDefinitionIndex;
            // While we have something to spawn
            do
            {
                m_currentDefinitionIndex = (m_currentDefinitionIndex + 1) % m_objectToSpawns.Length;
                if (m_objectToSpawns[m_currentDefinitionIndex].Remaining > 0)
                {
                    return false;
                }
            } while (m_currentDefinitionIndex != savedIndex);

            return true;
        }

        private enum WaveFSMStates
        {
            Initialize,
            SpawnTick,
            WaitUntilNextSpawnTick,
            WaitTrackedObjectsCompleted,
            Done,
            Free
        }
        /// <summary>
        /// Initialize leads straight to SpawnTick, and each SpawnTick spawns one object. Ticks
        /// alternate with waits until every factory is empty, and then the machine waits for every
        /// tracked object before Done.
        /// </summary>
        private sealed class WaveFSM : FlexibleFSM
        {
            private readonly MightySpawnerWave m_spawnerWaveRef;
            /// <summary>
            /// Seconds to wait in WaitUntilNextSpawnTick before the next spawn.
            /// </summary>
            private float m_timeBeforeNextSpawnTick;
            private ITrackedObject m_lastTrackedObject;

            public ITrackedObject LastTrackedObject
            {
                get
                {
                    return m_lastTrackedObject;
                }
            }

            public WaveFSM(MightySpawnerWave spawnerWave)
            {
                m_spawnerWaveRef = spawnerWave;

                this.CreateStatesFromEnum(typeof(WaveFSMStates));

                this.InitialState = (int)WaveFSMStates.Initialize;
            }

            private void OnEnterInitialize()
            {
                this.State = (int)WaveFSMStates.SpawnTick;
            }
            private void OnEnterSpawnTick()
            {
                bool areAllInstancesSpawned = m_spawnerWaveRef.SpawnNextObject();

                // If all instances are spawned
                if (areAllInstancesSpawned)
                {
                    this.State = (int)WaveFSMStates.WaitTrackedObjectsCompleted;
                }
                else
                {
                    this.State = (int)WaveFSMStates.WaitUntilNextSpawnTick;
                }
            }
            /// <summary>
            /// SpawnRate is spawns per second from the wave info: 4 gives a 1 / 4 = 0.25 second
            /// wait. A rate of 0 or less skips the wait and goes back to SpawnTick.
            /// </summary>
            private void OnEnterWaitUntilNextSpawnTick()
            {
                if (m_spawnerWaveRef.WaveInfo.SpawnRate <= 0.0f)
                {
                    this.State = (int)WaveFSMStates.SpawnTick;
                }
                else
                {
                    m_timeBeforeNextSpawnTick = 1.0f / m_spawnerWaveRef.WaveInfo.SpawnRate;
                }
            }
            private void OnUpdateWaitUntilNextSpawnTick()
            {
                // Compares against the time spent in this state, which FlexibleFSM supplies.
                if (base.ElapsedTimeInState >= m_timeBeforeNextSpawnTick)
                {
                    this.State = (int)WaveFSMStates.SpawnTick;
                }
            }
            /// <summary>
            /// Scans in spawn order and stops at the first object below 1, which becomes
            /// LastTrackedObject. Once a scan finds none, the wave enters Done and
            /// LastTrackedObject keeps the last unfinished object seen, or null if all were
            /// complete on the first scan.
            /// </summary>
            private void OnUpdateWaitTrackedObjectsCompleted()
            {
                for (int i = 0; i < m_spawnerWaveRef.m_trackedObjects.Count; ++i)
                {
                    // If one is not completed
                    if (m_spawnerWaveRef.m_trackedObjects[i].GetTrackedProgression() < 1.0f)
                    {
                        m_lastTrackedObject = m_spawnerWaveRef.m_trackedObjects[i];
                        return;
                    }
                }

                // We arrive here, it means that all tracked objects are done
                this.State = (int)WaveFSMStates.Done;
            }
        }

        public void RegisterTrackedObject(ITrackedObject trackedObject)
        {
            m_trackedObjects.Add(trackedObject);
        }

        #endregion
    }
    
    /// <summary>
    /// A serializable list of wave infos. The indexer getter and Count treat a null list as empty,
    /// but the setter and the mutating methods use the list directly; bad indexes throw from List.
    /// </summary>
    [Serializable]
    public sealed class MightySpawnerWaveList
    {
        #region Fields

        [SerializeField]
        private System.Collections.Generic.List<SpawnerWaveInfo> m_waves = new System.Collections.Generic.List<SpawnerWaveInfo>();

        #endregion

        #region Indexer

        public SpawnerWaveInfo this[int index]
        {
            get
            {
                return (m_waves == null) ? null : m_waves[index];
            }
            set
            {
                m_waves[index] = value;
            }
        }

        #endregion

        #region Properties

        public int Count
        {
            get
            {
                return (m_waves == null) ? 0 : m_waves.Count;
            }
        }

        #endregion

        #region Functions
        public void Add(SpawnerWaveInfo info)
        {
            m_waves.Add(info);
        }
        public void Insert(int index, SpawnerWaveInfo info)
        {
            m_waves.Insert(index, info);
        }
        public void RemoveAt(int index)
        {
            m_waves.RemoveAt(index);
        }
        public void Clear()
        {
            m_waves.Clear();
        }
        #endregion
    }
}
