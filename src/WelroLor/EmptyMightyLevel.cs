/*
 * A base level component that holds a level's serialized configuration and exposes it through
 * properties. The configuration covers the dungeon, preset variation, castle difficulty and
 * element, drop definitions, collectible distributor data, objectives, ids and scene containers.
 * The floor-state fields are protected and are never assigned here. The virtual build and
 * navigation methods are empty or return null or zero, so this class on its own builds no floors;
 * derived classes override CreateDungeon, LoadFloor, GoToFloor and the other hooks.
 * CollectibleDistributorsData has the same list type that CollectibleManager.Initialize takes.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
    public class EmptyMightyLevel : MonoBehaviourExtended
    {
        /// <summary>
        /// These defaults are the starting values of m_castleId and m_questId when the inspector
        /// leaves them unchanged.
        /// </summary>
        public const string c_defaultCastleId = "DefaultCastleId";
        public const string c_defaultQuestId = "DefaultQuestId";

        /// <summary>
        /// Header attributes only group the fields in the inspector and do not affect runtime
        /// behaviour.
        /// </summary>
        [Header("Dungeon & Preset")]
        [SerializeField]
        protected DungeonInfo m_dungeonInfo;

        // Preset variation to apply. Give information about a variaton linked to a preset.
        [SerializeField]
        protected PresetVariationInfo m_presetVariationInfo;

        /// <summary>
        /// Exposed read-only through CastleDifficulty, so runtime code cannot replace it.
        /// </summary>
        [SerializeField]
        protected StoryCastleDifficulty m_castlDifficulty;

        [SerializeField]
        protected GearElement m_castleElement;

        [SerializeField]
        protected float m_castleElementalReduction;

        // Drop definitions for each kind of drop available in this level
        [SerializeField]
        protected MightyDropDefinition[] m_dropDefinitions;

        // List of collectible generators
        [SerializeField]
        protected List<CollectibleDistributorData> m_collectibleDistributorsData;

        // Give information about the part of the adventure we're currently playing
        [SerializeField]
        protected byte m_questIndex;

        /// <summary>
        /// Starts at 1 and can be changed at runtime through the DifficultyLevel setter.
        /// </summary>
        [Header("Gameplay modifiers")]
        [SerializeField]
        protected int m_difficultyLevel = 1;

        /// <summary>
        /// The 3 is only an initial capacity, not a limit on the number of objectives.
        /// </summary>
        [SerializeField]
        protected List<StoryObjective> m_levelObjectives = new List<StoryObjective>(3);

        [SerializeField]
        protected string m_castleId = c_defaultCastleId;

        [SerializeField]
        protected string m_questId = c_defaultQuestId;

        [Header("Containers")]
        [SerializeField]
        protected GameObject m_spawnersContainer;
        [SerializeField]
        protected GameObject m_gameEventTriggersContainer;
        [SerializeField]
        protected GameObject m_landmarksContainer;

        /// <summary>
        /// Never assigned in this class, so it stays null, and the index stays 0, unless a derived
        /// class sets them.
        /// </summary>
        protected MightyFloor m_currentFloor;
        protected int m_currentFloorIndex = 0;
        /// <summary>
        /// Has no property, so only derived classes can read it.
        /// </summary>
        protected int m_nbFloors;

        protected ComposedVfx m_floorEntranceVfx = null;
        protected ComposedVfx m_floorExitVfx = null;

        public DungeonInfo Dungeon
        {
            get { return m_dungeonInfo; }
            set { m_dungeonInfo = value; }
        }

        public PresetInfo Preset
        {
            get
            {
                // Returns null instead of throwing when no preset variation is assigned.
                return null == m_presetVariationInfo ? null : m_presetVariationInfo.Preset;
            }
        }

        public PresetVariationInfo PresetVariation
        {
            get { return m_presetVariationInfo; }
            set { m_presetVariationInfo = value; }
        }

        public int DifficultyLevel
        {
            get { return m_difficultyLevel; }
            set { m_difficultyLevel = value; }
        }

        public StoryCastleDifficulty CastleDifficulty
        {
            get { return m_castlDifficulty; }
        }

        public GearElement CastleElement
        {
            get { return m_castleElement; }
        }
        public float CastleElementalReduction
        {
            get { return m_castleElementalReduction; }
        }

        /// <summary>
        /// The setter replaces the whole array reference, not its contents.
        /// </summary>
        public MightyDropDefinition[] DropDefinitions
        {
            get { return m_dropDefinitions; }
            set { m_dropDefinitions = value; }
        }

        /// <summary>
        /// Returns the live list, so callers that modify it change the level's own data.
        /// </summary>
        public List<CollectibleDistributorData> CollectibleDistributorsData
        {
            get { return m_collectibleDistributorsData; }
        }

        public List<StoryObjective> LevelObjectives
        {
            get { return m_levelObjectives; }
        }

        public string CastleId
        {
            get { return m_castleId; }
        }

        public byte QuestIndex
        {
            get { return m_questIndex; }
        }

        public string QuestId
        {
            get { return m_questId; }
        }

        public GameObject SpawnersContainer
        {
            get { return m_spawnersContainer; }
        }

        public GameObject GameEventTriggersContainer
        {
            get { return m_gameEventTriggersContainer; }
        }

        public GameObject LandmarksContainer
        {
            get { return m_landmarksContainer; }
        }

        public MightyFloor CurrentFloor
        {
            // Null until a derived class loads a floor.
            get { return m_currentFloor; }
        }

        public int CurrentFloorIndex
        {
            get { return m_currentFloorIndex; }
        }

        public ComposedVfx FloorEntranceVfx
        {
            get { return m_floorEntranceVfx; }
        }

        public ComposedVfx FloorExitVfx
        {
            get { return m_floorExitVfx; }
        }


        //---------------------------------------------------------------------

        void Awake()
        {
        }

        //---------------------------------------------------------------------

        public virtual void CreateDungeon(int startFloorIndex)
        {

        }

        /// <summary>
        /// Empty in this base class; derived classes supply the behaviour.
        /// </summary>
        public virtual void ApplyPresetVariation()
        {

        }
        public virtual void OnPresetVariationApplied(PresetVariationInfo variation)
        {

        }
        /// <summary>
        /// Protected hook with no base behaviour; only derived classes call or override it.
        /// </summary>
        protected virtual void LoadFloor(int floorIndex)
        {

        }

        protected virtual void SetCurrentTriggers()
        {

        }

        protected virtual void SetCustomVFX()
        {

        }

        /// <summary>
        /// Does nothing here, so navigation requires an override.
        /// </summary>
        public virtual void GoToFloor(int floorIndex)
        {

        }

        /// <summary>
        /// The base returns null for any index, so callers must handle a null room.
        /// </summary>
        public virtual MightyRoom GetRoomByIndex(int roomIndex)
        {
            return null;
        }
        /// <summary>
        /// The base reports the world origin as the start position.
        /// </summary>
        public virtual Vector3 GetFloorStartPosition()
        {
            return Vector3.zero;
        }
    }
}
