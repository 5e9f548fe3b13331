/*
 * Editable spawner description plus its runtime hooks. SpawnerInfo holds a tile placement, start
 * condition, random chance, power level and an ordered list of SpawnerWaveInfo; each wave holds a
 * spawn rate, radius, completion condition and an ordered list of ElementFactory entries. A
 * factory names either a direct prefab or a preset element (alias plus index) that PresetInfo
 * resolves, with an instance count. Index-based add, duplicate, remove and set methods edit these
 * lists; PreparePools, CreateSpawnerWaves and SpawnObject use them at runtime, and copy
 * constructors and CopyFrom copy waves, factories and transforms rather than sharing them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace WelroLor {
	[System.Serializable]
	public sealed class SpawnerWaveInfo
	{
		/// <summary>
		/// One spawn entry: a set prefab always wins over the preset alias and index, and with
		/// neither set it resolves to no prefab.
		/// </summary>
		[System.Serializable]
		public sealed class ElementFactory
		{
			[SerializeField]
			private GameObject				m_simplePrefab;

			[SerializeField]
			private EnvironmentAliases		m_presetElementAlias;

			/// <summary>
			/// -1 marks no preset element; GetPrefab and CountElements test for it.
			/// </summary>
			[SerializeField]
			private int						m_presetElementIndex = -1;

			[SerializeField]
			private uint					m_count;

			[SerializeField]
			private MightyTileTransform		m_transform = new MightyTileTransform();

			/// <summary>
			/// Turned on only by the TileTransform setter or by copying a factory that had it; the
			/// element constructors leave it false.
			/// </summary>
			[SerializeField]
			private bool					m_useNewTransform;

			public											ElementFactory()
			{
			}

			/// <summary>
			/// The transform is copied, not shared; the prefab reference itself is shared.
			/// </summary>
			public											ElementFactory(ElementFactory other)
			{
				m_simplePrefab = other.m_simplePrefab;
				m_presetElementAlias = other.m_presetElementAlias;
				m_presetElementIndex = other.m_presetElementIndex;
				m_transform = new MightyTileTransform(other.m_transform);
				m_useNewTransform = other.m_useNewTransform;
				m_count = other.m_count;
			}

			/// <summary>
			/// Clears the preset fields so GetPrefab takes the prefab path; the transform stays a
			/// default one.
			/// </summary>
			public											ElementFactory(GameObject prefab, uint count = 1)
			{
				m_presetElementAlias = EnvironmentAliases.Null;
				m_presetElementIndex = -1;
				m_simplePrefab = prefab;
				m_count = count;
			}

			public											ElementFactory(EnvironmentAliases alias, int index, uint count = 1)
			{
				m_simplePrefab = null;
				m_presetElementAlias = alias;
				m_presetElementIndex = index;
				m_count = count;
			}

			public uint										Count
			{
				get { return m_count; }
				set { m_count = value; }
			}

			public GameObject								SimplePrefab
			{
				get { return m_simplePrefab; }
			}

			public EnvironmentAliases						EnvironmentAlias
			{
				get { return m_presetElementAlias; }
			}

			public int										PresetElementIndex
			{
				get { return m_presetElementIndex; }
			}

			/// <summary>
			/// Prefab name when a prefab is set; destructible indices 0 to 2 get size names;
			/// anything else is formatted from the enum name and index, e.g. alias Destructible
			/// with index 5 gives "[Destructible] (5)".
			/// </summary>
			public string									Label
			{
				get
				{
					if (m_simplePrefab != null)
						return m_simplePrefab.name;
					switch (m_presetElementAlias)
					{
					case EnvironmentAliases.Destructible:
						switch (m_presetElementIndex)
						{
						case 0: return "Small destructible";
						case 1: return "Medium destructible";
						case 2: return "Large destructible";
						default: return string.Format("[{0}] ({1})", m_presetElementAlias, m_presetElementIndex);
						}
					default: return string.Format("[{0}] ({1})", m_presetElementAlias, m_presetElementIndex);
					}
				}
			}

			public MightyTileTransform						TileTransform
			{
				get { return m_transform; }
				set { m_transform = value;  m_useNewTransform = true; }
			}

			/// <summary>
			/// Returns GameplayElementType.Count when no type is found: a prefab without
			/// GameplayElement, or no prefab and an alias other than Destructible. Unlike
			/// CountElements, a Destructible alias yields a type here even with index -1.
			/// </summary>
			public GameplayElementType						GetGameplayElementType
			{
				get
				{
					GameplayElementType elementType = GameplayElementType.Count;
					if (SimplePrefab != null)
					{
						GameplayElement element = SimplePrefab.GetComponent<GameplayElement>();
						if (element != null)
							elementType = element.ElementType;
					}
					else if (EnvironmentAlias == EnvironmentAliases.Destructible)
					{
						elementType = GameplayElementType.Destructible;
					}
					return elementType;
				}
			}

			public bool										UseNewTransform
			{
				get { return m_useNewTransform; }
			}

			public GameObject								GetPrefab(PresetInfo preset)
			{
				GameObject prefab = null;
				// Unity's bool conversion of an Object is false for both null and destroyed
				// objects.
				if (m_simplePrefab)
				{
					prefab = m_simplePrefab;
				}
				else if (m_presetElementAlias != 0 ||
						 m_presetElementIndex != -1)
				{
					// Reached only when the alias is nonzero or an index is set; otherwise the
					// result stays null.
					prefab = preset.GetPrefab(m_presetElementAlias, m_presetElementIndex, false);
				}
				return prefab;
			}

			/// <summary>
			/// Adds 1 per factory to its type, whatever m_count is. counts[key]++ reads the entry
			/// first, so with a Dictionary every counted type must already be a key or a
			/// KeyNotFoundException is thrown.
			/// </summary>
			public void										CountElements(IDictionary<GameplayElementType, uint> counts)
			{
				if (m_simplePrefab != null)
				{
					GameplayElement element = m_simplePrefab.GetComponent<GameplayElement>();
					if (element != null)
					{
						counts[element.ElementType]++;
					}
				}
				else if (m_presetElementAlias == EnvironmentAliases.Destructible && m_presetElementIndex != -1)
				{
					counts[GameplayElementType.Destructible]++;
				}
			}
		}

		[System.Serializable]
		private class ElementFactoryList
		{
			[SerializeField]
			private List<ElementFactory>	m_factories = new List<ElementFactory>();

			public ElementFactory			this[int index]
			{
				get { return m_factories[index]; }
				set { m_factories[index] = value; }
			}

			public int						Count
			{
				get { return m_factories == null ? 0 : m_factories.Count; }
			}

			public void						Add(ElementFactory factory)
			{
				m_factories.Add(factory);
			}

			public void						Insert(int index, ElementFactory factory)
			{
				m_factories.Insert(index, factory);
			}

			public void						RemoveAt(int index)
			{
				m_factories.RemoveAt(index);
			}
		}

		[SerializeField]
		private float						m_spawnRate;
		[SerializeField]
		private float						m_spawnRadius = 1.0f;
		[SerializeField]
		private SpawnerWaveCompleteCondition m_completeCondition;
		[SerializeField]
		private ElementFactoryList			m_factories = new ElementFactoryList();

		public												SpawnerWaveInfo()
		{
		}

		/// <summary>
		/// The field initializer gives this instance its own empty list before the loop fills it
		/// with copied factories.
		/// </summary>
		public												SpawnerWaveInfo(SpawnerWaveInfo other)
		{
			m_spawnRadius = other.m_spawnRadius;
			m_spawnRate = other.m_spawnRate;
			m_completeCondition = other.m_completeCondition;
			for (int i = 0; i < other.m_factories.Count; ++i)
			{
				m_factories.Add(new ElementFactory(other.m_factories[i]));
			}
		}

		public float										SpawnRate
		{
			get { return m_spawnRate; }
			set { m_spawnRate = value; }
		}

		public float										SpawnRadius
		{
			get { return m_spawnRadius; }
			set { m_spawnRadius = value; }
		}

		public SpawnerWaveCompleteCondition					CompleteCondition
		{
			get { return m_completeCondition; }
			set { m_completeCondition = value; }
		}

		public int											Count
		{
			get { return m_factories.Count; }
		}

		/// <summary>
		/// -1 appends and returns the new last index; any other index inserts a blank factory there
		/// and shifts later ones up. E.g. with 3 factories, -1 returns 3, while 1 inserts at 1 and
		/// the old second factory moves to 2.
		/// </summary>
		public int											AddFactory(int index)
		{
			ElementFactory factory = new ElementFactory();
			if (index == -1)
			{
				index = m_factories.Count;
				m_factories.Add(factory);
			}
			else
			{
				m_factories.Insert(index, factory);
			}
			return index;
		}

		/// <summary>
		/// Returns Count taken before the add, which is the new factory's index.
		/// </summary>
		public int											AddFactory(GameObject prefab, uint count)
		{
			int index = m_factories.Count;
			m_factories.Add(new ElementFactory(prefab, count));
			return index;
		}

		public int											AddFactory(EnvironmentAliases elementAlias, int elementIndex, uint count)
		{
			int index = m_factories.Count;
			m_factories.Add(new ElementFactory(elementAlias, elementIndex, count));
			return index;
		}

		/// <summary>
		/// The copy is inserted at index, pushing the source to index + 1, which is returned. E.g.
		/// [A, B, C] duplicating 1 gives [A, B', B, C] and returns 2.
		/// </summary>
		public int											DuplicateFactory(int index)
		{
			var factory = new ElementFactory(m_factories[index]);
			m_factories.Insert(index, factory);
			return index + 1;
		}

		public void											RemoveFactory(int index)
		{
			m_factories.RemoveAt(index);
		}

		public ElementFactory								GetFactory(int index)
		{
			return m_factories[index];
		}

		public int											GetFactoryCount()
		{
			return m_factories.Count;
		}

		public GameObject									GetPrefab(int index, PresetInfo preset)
		{
			return m_factories[index].GetPrefab(preset);
		}

		public uint											GetSpawnedInstanceCount(int index)
		{
			return m_factories[index].Count;
		}

		/// <summary>
		/// Replaces the factory with a new one, so its transform resets to default and
		/// UseNewTransform to false.
		/// </summary>
		public void											SetElement(int index, EnvironmentAliases alias, int elementIndex, uint spawnedInstanceCount = 1)
		{
			m_factories[index] = new ElementFactory(alias, elementIndex, spawnedInstanceCount);
		}

		public void											SetElement(int index, GameObject prefab, uint spawnedInstanceCount = 1)
		{
			m_factories[index] = new ElementFactory(prefab, spawnedInstanceCount);
		}

		/// <summary>
		/// Ensures a pool exists for each factory whose prefab resolves, passing the fixed strategy
		/// and size shown; factories that resolve to null are skipped.
		/// </summary>
		public void											PreparePools(PresetInfo preset)
		{
			for (int i = 0; i < m_factories.Count; ++i)
			{
				GameObject prefab = m_factories[i].GetPrefab(preset);
				if (prefab != null)
				{
					MightyPoolManager._CreatePoolIfNeeded(prefab, null, Rendavio.PoolEmptyStrategy.Extend_Double, 5);
				}
			}
		}

		/// <summary>
		/// Adds each factory's instance count under the prefab's GameplayElement type, so a factory
		/// with Count 4 adds 4 where CountElements adds 1. The ref parameter lets the additions
		/// reach the caller's value even if DropSourceCount is a struct; prefabs without the
		/// component are logged and skipped.
		/// </summary>
		public void											IncreaseDropSourceCount(ref DropSourceCount dropSourceCount, PresetInfo preset)
		{
			for (int i = 0; i < m_factories.Count; ++i)
			{
				var prefab = m_factories[i].GetPrefab(preset);
				if (prefab != null)
				{
					GameplayElement ge = prefab.GetComponent<GameplayElement>();
					if (ge != null)
						dropSourceCount.AddToSourceCount(ge.ElementType, (int)m_factories[i].Count);
					else
						Debug.LogError("No gameplay element component attached to prefab " + prefab.name);
				}
			}
		}

		public void											ComputeElementCounts(IDictionary<GameplayElementType, uint> counts)
		{
			for (int i = 0; i < m_factories.Count; ++i)
			{
				m_factories[i].CountElements(counts);
			}
		}

		/// <summary>
		/// elementIndex selects a factory in this wave, not a preset element; its prefab is
		/// resolved as in GetPrefab and an element is taken from that prefab's pool.
		/// </summary>
		public ITrackedObject								SpawnObject(PresetInfo presetInfo, Rendavio.BeforeBackFromPoolDelegate beforeBackFromPoolDelegate, int elementIndex)
		{
			GameObject pref = m_factories[elementIndex].GetPrefab(presetInfo);

			return MightyPoolManager.GetFreeElement<ITrackedObject>(pref, beforeBackFromPoolDelegate);
		}
	}

	/// <summary>
	/// CreateAssetMenu adds this type to the editor's Assets &gt; Create menu.
	/// </summary>
	[System.Serializable]
	[CreateAssetMenu]
	public sealed class SpawnerInfo : ScriptableObject
	{
		[SerializeField]
		private MightyTileTransform			m_transform;
		[SerializeField]
		private SpawnerStartCondition		m_startCondition;
		/// <summary>
		/// Range only limits the inspector slider; the property setters accept any value.
		/// </summary>
		[Range(0, 1.0f), SerializeField]
		private float						m_randomChanceConditionValue = 1.0f;
		[SerializeField, Range(1.0f, 2.0f)]
		private float						m_powerLevel = 1.0f;
		[SerializeField]
		private MightySpawnerWaveList		m_waves;

		public												SpawnerInfo()
		{
		}

		/// <summary>
		/// Unity calls this when the asset is created or loaded; filling null fields here keeps the
		/// accessors and CopyFrom from hitting null.
		/// </summary>
		private void										OnEnable()
		{
			if (m_transform == null)
			{
				m_transform = new MightyTileTransform();
			}
			if (m_waves == null)
			{
				m_waves = new MightySpawnerWaveList();
			}
		}

		/// <summary>
		/// Replaces this spawner's contents with deep copies of other's transform and waves;
		/// existing waves are cleared first.
		/// </summary>
		public void											CopyFrom(SpawnerInfo other)
		{
			m_transform = new MightyTileTransform(other.m_transform);
			m_powerLevel = other.m_powerLevel;
			m_randomChanceConditionValue = other.m_randomChanceConditionValue;
			m_startCondition = other.m_startCondition;
			m_waves.Clear();
			for (int i = 0; i < other.m_waves.Count; ++i)
			{
				m_waves.Add(new SpawnerWaveInfo(other.m_waves[i]));
			}
		}

		/// <summary>
		/// The setter stores the given object itself, so later changes through Position, Rotation
		/// or TileIndex also reach the caller's transform.
		/// </summary>
		public MightyTileTransform							Transform
		{
			get { return m_transform; }
			set { m_transform = value; }
		}

		public Vector3										Position
		{
			get { return m_transform.LocalPosition; }
			set { m_transform.LocalPosition = value; }
		}

		public Quaternion									Rotation
		{
			get { return m_transform.LocalOrientation; }
			set { m_transform.LocalOrientation = value; }
		}

		public IntVector2									TileIndex
		{
			get { return m_transform.TileIndex; }
			set { m_transform.TileIndex = value; }
		}

		public SpawnerStartCondition						StartCondition
		{
			get { return m_startCondition; }
			set { m_startCondition = value; }
		}

		public float										RandomChance
		{
			get { return m_randomChanceConditionValue; }
			set { m_randomChanceConditionValue = value; }
		}

		public float										PowerLevel
		{
			get { return m_powerLevel; }
			set { m_powerLevel = value; }
		}

		/// <summary>
		/// Wraps one factory in a new wave and appends it, returning the wave's index.
		/// </summary>
		public int											AddWave(GameObject prefab, uint count = 1)
		{
			SpawnerWaveInfo waveInfo = new SpawnerWaveInfo();
			waveInfo.AddFactory(prefab, count);
			return AddWave(waveInfo);
		}

		public int											AddWave(EnvironmentAliases alias, int index, uint count = 1)
		{
			SpawnerWaveInfo waveInfo = new SpawnerWaveInfo();
			waveInfo.AddFactory(alias, index, count);
			return AddWave(waveInfo);
		}

		public int											AddWave(SpawnerWaveInfo waveInfo)
		{
			int index = m_waves.Count;
			m_waves.Add(waveInfo);
			return index;
		}

		/// <summary>
		/// Same insertion pattern as DuplicateFactory: the copy takes waveIndex and the source
		/// moves to waveIndex + 1, which is returned.
		/// </summary>
		public int											DuplicateWave(int waveIndex)
		{
			SpawnerWaveInfo waveInfo = new SpawnerWaveInfo(m_waves[waveIndex]);
			m_waves.Insert(waveIndex, waveInfo);
			return waveIndex + 1;
		}

		public void											RemoveWave(int waveIndex)
		{
			m_waves.RemoveAt(waveIndex);
		}

		public SpawnerWaveInfo								GetWave(int waveIndex)
		{
			return m_waves[waveIndex];
		}

		public int											GetWaveCount()
		{
			return m_waves.Count;
		}

		/// <summary>
		/// factoryIndex -1 appends; any other value inserts at that position, as in AddFactory.
		/// </summary>
		public int											AddWaveFactory(int waveIndex, int factoryIndex)
		{
			return m_waves[waveIndex].AddFactory(factoryIndex);
		}

		public int											DuplicateWaveFactory(int waveIndex, int factoryIndex)
		{
			return m_waves[waveIndex].DuplicateFactory(factoryIndex);
		}

		public void											RemoveWaveFactory(int waveIndex, int factoryIndex)
		{
			m_waves[waveIndex].RemoveFactory(factoryIndex);
		}

		/// <summary>
		/// The replacement gets the default count of 1 and a default transform, whatever the old
		/// factory had.
		/// </summary>
		public void											SetWaveFactoryElement(int waveIndex, int factoryIndex, GameObject prefab)
		{
			m_waves[waveIndex].SetElement(factoryIndex, prefab);
		}

		public void											SetWaveFactoryElement(int waveIndex, int factoryIndex, EnvironmentAliases alias, int elementIndex)
		{
			m_waves[waveIndex].SetElement(factoryIndex, alias, elementIndex);
		}

		public SpawnerWaveInfo.ElementFactory				GetWaveFactoryElement(int waveIndex, int factoryIndex)
		{
			return m_waves[waveIndex].GetFactory(factoryIndex);
		}

		public int											GetWaveFactoryCount(int waveIndex)
		{
			return m_waves[waveIndex].GetFactoryCount();
		}

		/// <summary>
		/// One runtime wave per stored wave, in order; no waves gives an empty array.
		/// </summary>
		public MightySpawnerWave[]							CreateSpawnerWaves(MightySpawner spawner, PresetInfo presetInfo)
		{
			MightySpawnerWave[] rawWaves = new MightySpawnerWave[m_waves.Count];
			for (int i = 0; i < rawWaves.Length; ++i)
			{
				rawWaves[i] = new MightySpawnerWave(m_waves[i], spawner, presetInfo);
			}
			return rawWaves;
		}

		/// <summary>
		/// Only the first factory of the first wave is examined. Unlike ElementFactory.Label, other
		/// destructible indices give "Destructible" and other preset aliases give "Spawner".
		/// </summary>
		public string										FindSpawnerLabel()
		{
			if (m_waves.Count == 0 || m_waves[0].Count == 0)
			{
				return "Empty spawner";
			}
			SpawnerWaveInfo.ElementFactory factory = m_waves[0].GetFactory(0);
			if (factory.SimplePrefab != null)
			{
				return factory.SimplePrefab.name;
			}
			if (factory.EnvironmentAlias == EnvironmentAliases.Destructible)
			{
				switch (factory.PresetElementIndex)
				{
				case 0: return "Small destructible";
				case 1: return "Medium destructible";
				case 2: return "Large destructible";
				default: return "Destructible";
				}
			}
			return "Spawner";
		}

		/// <summary>
		/// Count is the result when there are no waves or the first wave has no factories.
		/// </summary>
		public GameplayElementType							FindSpawnerType()
		{
			GameplayElementType type = GameplayElementType.Count;
			if (m_waves.Count > 0 && m_waves[0].Count > 0)
			{
				SpawnerWaveInfo.ElementFactory factory = m_waves[0].GetFactory(0);
				type = factory.GetGameplayElementType;
			}
			return type;
		}

		/// <summary>
		/// Starting at 0, the result is never negative and is 0 with no waves; e.g. radii 1.5, 3
		/// and 2 give 3.
		/// </summary>
		public float										GetMaxWaveRadius()
		{
			float radius = 0.0f;

			for (int i = 0; i < m_waves.Count; ++i)
			{
				radius = Mathf.Max(radius, m_waves[i].SpawnRadius);
			}
			return radius;
		}

		public void											IncreaseDropSourceCount(ref DropSourceCount dropSourceCount, PresetInfo preset)
		{
			for (int i = 0; i < m_waves.Count; ++i)
			{
				m_waves[i].IncreaseDropSourceCount(ref dropSourceCount, preset);
			}
		}

		/// <summary>
		/// Adds every wave's per-factory counts into counts, with the same key requirement as
		/// CountElements.
		/// </summary>
		public void											ComputeGameElementCount(IDictionary<GameplayElementType, uint> counts)
		{
			for (int i = 0; i < m_waves.Count; ++i)
			{
				m_waves[i].ComputeElementCounts(counts);
			}
		}
	}
}
