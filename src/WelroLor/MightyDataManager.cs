/*
 * A scene singleton that holds inspector-assigned assets: character, environment, shadow and
 * vignetting materials, lights, gameplay and audio prefabs, and per-weapon action lists with
 * attack speeds. Awake copies the weapon fields into two dictionaries keyed by GearType and
 * gathers the four environment materials into a list. Because of that, GetActionsForWeapon,
 * WeaponAtkSpeed and GetAllEnvironmentMaterials only return filled data after Awake has run. The
 * camera, current level and point light are not serialized, so they hold only what runtime code
 * assigns.
 */
using WelroLor;
using Rendavio;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    /// <summary>A custom table used to fill different data needed by the game.</summary>
    public class MightyDataManager : SingletonMonoBehaviour<MightyDataManager>
    {
        /// <summary>
        /// The two character material variants here are chosen between by CharacterMaterial from
        /// the device setting.
        /// </summary>
        [Header("Material assets")]
        [SerializeField]
        private Material m_characterMaterial;

        [SerializeField]
        private Material m_characterPlanarShadowMaterial;

        /// <summary>
        /// Returned unchanged by CharacterAlphaMaterial, whatever the shadow setting.
        /// </summary>
        [SerializeField]
        private Material m_characterAlphaMaterial;

        /// <summary>
        /// Built in Awake and null until then.
        /// </summary>
        private List<Material> m_environmentMaterials;

        // Weapons Data
        private Dictionary<GearType, List<MightyActionData>> m_weaponActions = new Dictionary<GearType, List<MightyActionData>>();
        /// <summary>
        /// Both weapon dictionaries are filled in Awake with Dictionary.Add, which throws on a
        /// repeated key. Each GearType may therefore be added only once, and Awake must run only
        /// once per instance.
        /// </summary>
        private Dictionary<GearType, float> m_weaponAtkSpeed = new Dictionary<GearType, float>();

        /// <summary>
        /// Each action list below is paired with an attack speed whose serialized default is 1 when
        /// the inspector leaves it unchanged.
        /// </summary>
        [Header("Two hands")]
        [SerializeField]
        [Header("Weapon data")]
        private List<MightyActionData> m_twoHandSwordActions;
        [SerializeField]
        private float m_2HSAtkSpeed = 1;

        [SerializeField]
        [Header("One hand slash")]
        private List<MightyActionData> m_oneHandSwordActions;
        [SerializeField]
        private float m_1HSAtkSpeed = 1;
        [SerializeField]
        private List<MightyActionData> m_oneHandAxeActions;
        [SerializeField]
        private float m_1HAAtkSpeed = 1;
        [SerializeField]
        private List<MightyActionData> m_oneHandHammerActions;
        [SerializeField]
        private float m_1HHAtkSpeed = 1;
        [SerializeField]
        [Header("One hand thrust")]
        private List<MightyActionData> m_oneHandSpearActions;
        [SerializeField]
        private float m_1HSpAtkSpeed = 1;
        [Header("One hand cast")]
        [SerializeField]
        private List<MightyActionData> m_oneHandWandActions;
        [SerializeField]
        private float m_1HWAtkSpeed = 1;
        [SerializeField]
        private List<MightyActionData> m_oneHandStaffActions;
        [SerializeField]
        private float m_1HStAtkSpeed = 1;
        /// <summary>
        /// This header sits on m_environmentMaterial. These four environment materials are the ones
        /// that GetMaterialFromAlias and the environment list choose from.
        /// </summary>
        [Header("Preset & Variations")]

        [SerializeField]
        private Material m_environmentMaterial;
        [SerializeField]
        private Material m_environmentFireholeMaterial;
        [SerializeField]
        private Material m_environmentCasterMaterial;
        [SerializeField]
        private Material m_environmentCasterFireholeMaterial;

        [SerializeField]
        private Material m_planarShadowMaterial;

        [SerializeField]
        private Material m_blobShadowMaterial;

        [SerializeField]
        private Material m_vignettingMaterial;

        /// <summary>
        /// Not serialized, so these runtime references start null and are not assigned anywhere in
        /// this class.
        /// </summary>
        [NonSerialized]
        public Camera MainCamera;

        [NonSerialized]
        public EmptyMightyLevel CurrentLevel;

        /// <summary>
        /// Returns the planar-shadow variant when the device parameters enable character planar
        /// shadows, and otherwise the plain character material.
        /// </summary>
        public Material CharacterMaterial
        {
            get { return MightyDeviceParams.Instance.CharacterPlanarShadows ? m_characterPlanarShadowMaterial : m_characterMaterial; }
        }

        public Material CharacterAlphaMaterial
        {
            get { return m_characterAlphaMaterial; }
        }

        /// <summary>
        /// Exposes the live dictionary rather than a copy, so a change made by one caller is seen
        /// by all; it is empty before Awake.
        /// </summary>
        public Dictionary<GearType, float> WeaponAtkSpeed
        {
            get { return m_weaponAtkSpeed; }
        }

        public Material EnvironmentMaterial
        {
            get { return m_environmentMaterial; }
        }

        public Material EnvironmentFireholeMaterial
        {
            get { return m_environmentFireholeMaterial; }
        }

        public Material EnvironmentCasterMaterial
        {
            get { return m_environmentCasterMaterial; }
        }

        public Material EnvironmentCasterFireholeMaterial
        {
            get { return m_environmentCasterFireholeMaterial; }
        }

        public Material PlanarShadowMaterial
        {
            get { return m_planarShadowMaterial; }
        }

        public Material BlobShadowMaterial
        {
            get { return m_blobShadowMaterial; }
        }

        public Material VignettingMaterial
        {
            get { return m_vignettingMaterial; }
        }

        [Header("Lights")]
        [SerializeField]
        private Light m_directionalLight;

        /// <summary>
        /// Not serialized and not assigned in this class, unlike the inspector-set directional
        /// light.
        /// </summary>
        [NonSerialized]
        public Light PointLight;

        public Light DirectionalLight
        {
            get { return m_directionalLight; }
        }

        /// <summary>
        /// Each prefab below is only handed out through a read-only property; this class never
        /// instantiates them.
        /// </summary>
        [Header("Gameplay Elements")]
        [SerializeField]
        private GameObject m_spawnerPrefab;

        public GameObject SpawnerPrefab
        {
            get { return m_spawnerPrefab; }
        }

        [SerializeField]
        private GameObject m_gameEventTriggerPrefab;

        public GameObject GameEventTriggerPrefab
        {
            get { return m_gameEventTriggerPrefab; }
        }

        [SerializeField]
        private GameObject m_blobShadowPrefab;

        public GameObject BlobShadowPrefab
        {
            get { return m_blobShadowPrefab; }
        }

        [SerializeField]
        private GameObject m_enemyHealthBarPrefab;

        public GameObject EnemyHealthBarPrefab
        {
            get { return m_enemyHealthBarPrefab; }
        }

        [SerializeField]
        private GameObject m_enemyAlertPrefab;

        public GameObject EnemyAlertPrefab
        {
            get { return m_enemyAlertPrefab; }
        }

        [SerializeField]
        private GameObject m_baseProjectileEmitterPrefab;

        public GameObject BaseProjectileEmitterPrefab
        {
            get { return m_baseProjectileEmitterPrefab; }
        }

        [SerializeField]
        private GameObject m_mimicDropCoinsVfxPrefab;

        public GameObject MimicDropCoinsVfxPrefab
        {
            get { return m_mimicDropCoinsVfxPrefab; }
        }

        [SerializeField]
        private GameObject m_spawnedEnemyVfxPrefab;

        public GameObject SpawnedEnemyVfxPrefab
        {
            get { return m_spawnedEnemyVfxPrefab; }
        }

        [SerializeField]
        [Header("Audio Elements")]
        private GameObject m_dungeonAudioSourcesPrefab;

        public GameObject DungeonAudioSourcesPrefab
        {
            get { return m_dungeonAudioSourcesPrefab; }
        }

        [SerializeField]
        private GameObject m_poolableSoundPlayerSingle;

        public GameObject PoolableSoundPlayerSingle
        {
            get { return m_poolableSoundPlayerSingle; }
        }

        [SerializeField]
        private GameObject m_poolableSoundPlayerRandom;

        public GameObject PoolableSoundPlayerRandom
        {
            get { return m_poolableSoundPlayerRandom; }
        }

        /// <summary>
        /// Stores the inspector lists by reference, so later edits to one of those lists show
        /// through the dictionary.
        /// </summary>
        public void Awake()
        {
            m_weaponActions.Add(GearType.TwoHandsHammer, m_twoHandSwordActions);

            m_weaponActions.Add(GearType.OneHandSword, m_oneHandSwordActions);
            m_weaponActions.Add(GearType.OneHandAxe, m_oneHandAxeActions);
            m_weaponActions.Add(GearType.OneHandHammer, m_oneHandHammerActions);
            m_weaponActions.Add(GearType.OneHandSpear, m_oneHandSpearActions);
            m_weaponActions.Add(GearType.OneHandWand, m_oneHandWandActions);
            m_weaponActions.Add(GearType.OneHandStaff, m_oneHandStaffActions);

            m_weaponAtkSpeed.Add(GearType.TwoHandsHammer, m_2HSAtkSpeed);

            m_weaponAtkSpeed.Add(GearType.OneHandSword, m_1HSAtkSpeed);
            m_weaponAtkSpeed.Add(GearType.OneHandAxe, m_1HAAtkSpeed);
            m_weaponAtkSpeed.Add(GearType.OneHandHammer, m_1HHAtkSpeed);
            m_weaponAtkSpeed.Add(GearType.OneHandSpear, m_1HSpAtkSpeed);
            m_weaponAtkSpeed.Add(GearType.OneHandWand, m_1HWAtkSpeed);
            m_weaponAtkSpeed.Add(GearType.OneHandStaff, m_1HStAtkSpeed);

            // Order is plain, firehole, caster, caster firehole, and GetAllEnvironmentMaterials
            // returns this same list instance.
            m_environmentMaterials = new List<Material>()
            {
                m_environmentMaterial,
                m_environmentFireholeMaterial,
                m_environmentCasterMaterial,
                m_environmentCasterFireholeMaterial
            };
        }
        /// <summary>
        /// Indexes the dictionary directly, so a GearType not added in Awake, or any call before
        /// Awake, throws KeyNotFoundException.
        /// </summary>
        public List<MightyActionData> GetActionsForWeapon(GearType weapon)
        {
            return m_weaponActions[weapon];
        }

        /// <summary>
        /// Returns the shared list, not a copy, and null before Awake.
        /// </summary>
        public List<Material> GetAllEnvironmentMaterials()
        {
            return m_environmentMaterials;
        }

        /// <summary>
        /// Maps an alias to its caster or non-caster variant; for example, Firehole with isCaster
        /// true gives m_environmentCasterFireholeMaterial. Any alias other than Environment and
        /// Firehole returns null, so callers must handle a missing material.
        /// </summary>
        public Material GetMaterialFromAlias(MightyMaterialAlias alias, bool isCaster = false)
        {
            switch (alias)
            {
                case MightyMaterialAlias.Environment:
                    {
                        return isCaster ? m_environmentCasterMaterial : m_environmentMaterial;
                    }

                case MightyMaterialAlias.Firehole:
                    {
                        return isCaster ? m_environmentCasterFireholeMaterial : m_environmentFireholeMaterial;
                    }

                default:
                    {
                        return null;
                    }
            }
        }
    }
}
