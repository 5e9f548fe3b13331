/*
 * Runs a pooled enemy. Awake loads its data asset by name, builds movement, AI behavior tree,
 * attacks, skills and afflictions from it, and creates a floating alert marker. Each trip out of
 * the pool re-initializes the enemy, keeps it inert and untargetable during the spawn animation,
 * and restores it when the spawn completes. Death stops the AI, grants rewards through swappable
 * delegates, fades the model out through NPCVisualComponent, and then returns the enemy to the
 * pool. Enemies summoned by another enemy swap in empty reward delegates. They report their own
 * death back to their summoner, and they can join the summoner's spawner wave for progress
 * tracking.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using Rendavio;

namespace WelroLor
{
    [RequireComponent(typeof(GameplayElement))]
    [SelectionBase]
    public class Enemy : GameCharacter, ITrackedObject
    {
        public string m_enemyName = "SoldierSkeleton";

        public ExternalBehaviorTree m_behaviour = null;

        /// <summary>
        /// Resources path prefix. m_enemyName is appended to it to form the data asset path.
        /// </summary>
        private static string ENEMY_DATA_BASE_PATH = "Data/Enemies/EnemiesData/";

        private CharacterAI m_AI = new CharacterAI();

        private EnemyData m_enemyData;

        protected DropSource m_dropSource = new DropSource();

        protected System.Collections.Generic.List<Vector3> m_dropDestinations = new System.Collections.Generic.List<Vector3>();

        private GameObject m_healthBarObject = null;
        private EnemyHealthBar m_HealthBarComponent = null;

        EndFadeDelegate m_endEnemyDeath = null;

        EnemyPoolElement m_poolElement = null;

        private bool m_isBoss = false;

        private bool m_isSummonedEnemy = false;

        private GameObject m_enemyAlert = null;
        private Animation m_enemyAlertAnim = null;

        /// <summary>
        /// The "current" delegate pair is what Initialize and StartDeath call. Awake and
        /// OnReturnToPool point it at the default pair, and InitializeAsSummonedEnemy points it at
        /// the summoned pair, whose methods are empty.
        /// </summary>
        private delegate void PrepareRewardsDelegate();// store the delegate the execute boss or standard loot
        private PrepareRewardsDelegate m_defaultPrepareRewardsDelegate = null;
        private RewardPlayerDelegate m_defaultRewardPlayerFunction = null;

        private PrepareRewardsDelegate m_summonedPrepareRewardsDelegate = null;
        private RewardPlayerDelegate m_summonedRewardPlayerFunction = null;

        private delegate void RewardPlayerDelegate();// store the delegate the execute boss or standard loot
        private PrepareRewardsDelegate m_currentPrepareRewardsDelegate = null;
        private RewardPlayerDelegate m_currentRewardPlayerFunction = null;

        MightySpawnerWave m_spawnerWave = null;

        public override bool HasEquipment
        {
            get { return false; }
        }

        public NPCVisualComponent VisualComponent { get { return (NPCVisualComponent)m_characterVisual; } }

        /// <summary>
        /// m_enemyData is loaded before base.Awake, so it is already set if base.Awake reaches the
        /// CreateStats override that reads it. SetSides and InitializeEnemyData run only after
        /// base.Awake has run.
        /// </summary>
        public override void Awake()
        {
            m_defaultPrepareRewardsDelegate = PrepareRewards;
            m_defaultRewardPlayerFunction  = RewardPlayer;

            m_summonedPrepareRewardsDelegate = SummonedEnemyPrepareRewards;
            m_summonedRewardPlayerFunction = SummonedEnemyRewardPlayer;

            m_currentPrepareRewardsDelegate = m_defaultPrepareRewardsDelegate;
            m_currentRewardPlayerFunction  = m_defaultRewardPlayerFunction;

            m_hitColor = Color.white;
                        
            m_poolElement = GetComponent<EnemyPoolElement>();            

            m_endEnemyDeath = EndDeath;

            m_canDespawn = true;

            LoadEnemyData();

            base.Awake();

            m_targetComponent.SetSides(TargetableSide.Monster, TargetableSide.Human);

            InitializeEnemyData();
            CreateEnemyAlert();

            // Case-insensitive substring test on the data name, so "FireBoss" and "bossling" both
            // count as boss.
            m_isBoss = (m_enemyData.Name.ToUpper().Contains("BOSS"));
        }

        /// <summary>
        /// The return-to-pool watcher and the reward preparation run only for the back-from-pool
        /// path. The behavior tree is started here in every case.
        /// </summary>
        public override void Initialize(bool backFromPool)
        {
            base.Initialize(backFromPool);

            if (backFromPool)
            {
                m_poolElement.ReturnToPoolWatcher.Add(OnReturnToPool);
            }

            InitializeHealthBar();

            if (backFromPool)
            {
                m_currentPrepareRewardsDelegate();
            }

            m_AI.StartBehaviorTree();

            m_hasDespawned = false;
        }

        bool m_hasDespawned = false;
        int m_spawnDataIndex = 0;
        SpawnedCharacterDeathDelegate m_spawnedDeathDelegate = null;

        /// <summary>
        /// Switches this enemy to the empty summoned-enemy reward delegates and stores the index
        /// that the death delegate receives when this enemy dies.
        /// </summary>
        public virtual void InitializeAsSummonedEnemy(int spawnDataIndex = 0, SpawnedCharacterDeathDelegate deathDelegate = null)
        {
            m_isSummonedEnemy = true;
            m_currentPrepareRewardsDelegate = m_summonedPrepareRewardsDelegate;
            m_currentRewardPlayerFunction = m_summonedRewardPlayerFunction;

            m_spawnDataIndex = spawnDataIndex;
            m_spawnedDeathDelegate = deathDelegate;
        }

        protected override void CreateVisualComponent()
        {
            m_characterVisual = new NPCVisualComponent(this);
        }

        /// <summary>
        /// Initialize starts the behavior tree, and it is stopped again right away. The targetable
        /// is also unregistered, so the enemy neither acts nor can be targeted while the spawn
        /// animation plays. SpawnCompleteFunction undoes both steps.
        /// </summary>
        public void OnBackFromPool()
        {
            Initialize(true);

            m_AI.StopBehaviorTree();
            TargetComponent.Targetable.UnregisterTargetable();

            VisualComponent.StartSpawn();
        }

        /// <summary>
        /// Restores the default rewards and clears wave and summon state, so the next use of this
        /// pooled enemy starts as an ordinary enemy.
        /// </summary>
        public void OnReturnToPool(PoolElement poolElement)
        {
            m_currentPrepareRewardsDelegate = m_defaultPrepareRewardsDelegate;
            m_currentRewardPlayerFunction = m_defaultRewardPlayerFunction;

            m_spawnerWave = null;

            m_isSummonedEnemy = false;

            DetachCharacterId();

            // EndDeath calls ReturnToPool before it clears m_isDying, so this test is skipped when
            // the enemy is returned at the end of a death.
            if(!m_isDying)
            {
                TargetComponent.Targetable.UnregisterTargetable();
            }
        }

        protected override void CreateStats(System.Random criticalRNG)
        {
            // Stats come from the current level's difficulty. ResetAllStats adds the power level
            // on top of it.
            m_enemyData.GenerateStats(SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel.DifficultyLevel, ref m_baseStats);
            m_baseStats.SetCriticalRNG(criticalRNG);

            base.CreateStats(criticalRNG);
        }


        /// <summary>
        /// The bar and its health watcher are created only on the first call, so repeated
        /// initializations from the pool reuse one bar and one watcher. The height is the top of
        /// the bounds plus 10 percent of the half height: with center y 1 and extents y 1, the bar
        /// sits at 2.1.
        /// </summary>
        private void InitializeHealthBar()
        {
            if (null == m_healthBarObject)
            {
                m_healthBarObject = Object.Instantiate(SingletonMonoBehaviour<MightyDataManager>.Instance.EnemyHealthBarPrefab);
                HealthWatcher.Add(OnCharacterHealthChanged);
            }

            m_healthBarObject.transform.SetParent(transform);

            CharacterController characterController = m_movementComponent.Controller;
            float barPosY = m_Bounds.center.y + m_Bounds.extents.y * 1.1f;
            m_healthBarObject.transform.localPosition = new Vector3(0, barPosY, 0);

            m_HealthBarComponent = m_healthBarObject.GetComponent<EnemyHealthBar>();
            m_HealthBarComponent.SetTarget(gameObject);
        }

        /// <summary>
        /// Health changes go both to the bar and to the AI, which can react to the new percentage.
        /// </summary>
        void OnCharacterHealthChanged(float newPercentage)
        {
            m_HealthBarComponent.NotifyHealthChanged(newPercentage);
            m_AI.OnCharacterHealthChanged(newPercentage);
        }

        /// <summary>
        /// The power level is truncated and added to the difficulty: difficulty 3 and power 2.7
        /// give stats for level 5.
        /// </summary>
        protected override void ResetAllStats(float currentPowerLevel)
        {
            m_enemyData.GenerateStats(SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel.DifficultyLevel + (int)currentPowerLevel, ref m_baseStats);

            // Adds buff, resist and passives
            base.ResetAllStats(currentPowerLevel);
        }

        private void InitializeEnemyData()
        {
            NavMeshAgent navMeshAgent = GetComponent<NavMeshAgent>();
            if (null == navMeshAgent)
            {
                navMeshAgent = gameObject.AddComponent<NavMeshAgent>();
                navMeshAgent.radius = m_characterController.radius;
                navMeshAgent.speed = 0; // The speed is set by NavMeshAgent.Move()
            }

            m_movementComponent.MaxSpeed = m_enemyData.m_maxMovementSpeed;

            BehaviorTree bTree = GetComponent<BehaviorTree>();
            if (null == bTree)
            {
                bTree = gameObject.AddComponent<BehaviorTree>();
            }
            // The AI receives the external tree asset, the command receiver and the enemy data at
            // the same time.
            m_AI.InitializeBehaviorTree(bTree, m_behaviour, m_commandsReceiver, m_enemyData);

            // Create Attacks
            m_attacks.Clear();
            for (int i = 0; i < m_enemyData.m_basicAttacks.Length; ++i)
            {
                MightyCharacterAction newAction = CreateDerivedAction(m_enemyData.m_basicAttacks[i]);
                newAction.Initialize(this);

                m_attacks.Add(newAction);
            }

            // Create Skills
            m_skills.Clear();
            for(int i = 0; i < m_enemyData.m_skills.Length; ++i)
            {
                MightyCharacterAction derivedAction = CreateDerivedAction(m_enemyData.m_skills[i]);
                MightySkill newSkill = new MightySkill(derivedAction);
                newSkill.Initialize(this, int.MinValue);
                m_skills.Add(newSkill);
            }

            m_afflictionComponent.InitializeAfflictionLiabilities(m_enemyData.m_AfflictionLiabilities);
        }

        /// <summary>
        /// Yields null if no asset of type EnemyData exists at the path. Awake then fails when it
        /// reads m_enemyData.Name.
        /// </summary>
        private void LoadEnemyData()
        {
            m_enemyData = Resources.Load(ENEMY_DATA_BASE_PATH + m_enemyName) as EnemyData;
        }

        public override void ManualUpdate()
        {
            base.ManualUpdate();

            float dT = TimeManager.GameDeltaTime;
            m_AI.ManualUpdate(dT);
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            UpdateEnemyAlert();
         }

        /// <summary>
        /// Rewards are granted before base.StartDeath and before the game event is raised. The
        /// summoner's death delegate is called once and then cleared, so a second StartDeath does
        /// not report again. A data death sound is played and then detached from the audio
        /// component. Otherwise the dungeon's default death sound plays.
        /// </summary>
        public override void StartDeath(bool playDeathAnimation)
        {
            m_AI.StopBehaviorTree();

            m_HealthBarComponent.NotifyDeath();

            m_currentRewardPlayerFunction();

            base.StartDeath(playDeathAnimation);

            SingletonMonoBehaviour<WelroLorSystem>.Instance.GameEvent.OnEnemyDeath(m_enemyData, m_isSummonedEnemy);

            if (m_spawnedDeathDelegate != null)
            {
                m_spawnedDeathDelegate(m_spawnDataIndex);
                m_spawnedDeathDelegate = null;
            }

            SoundData soundData = m_enemyData.m_SoundDeath;
            if (soundData != null)
            {
                m_audioComponent.Play(soundData);
                m_audioComponent.Detach(soundData);
            }
            else
            {
                SingletonMonoBehaviour<MightyBaseGame>.Instance.DungeonAudio.PlayDefaultDeath(this);
            }
        }

        /// <summary>
        /// Starts the fade. When it ends, m_endEnemyDeath calls EndDeath, which returns the enemy
        /// to the pool.
        /// </summary>
        public override void DeathCompleteFunction()
        {
            VisualComponent.EnemyDeath(m_endEnemyDeath);
        }

        protected override void EndDeath()
        {
            m_poolElement.ReturnToPool();
            m_isDying = false;
        }

        protected virtual void PrepareRewards()
        {
            try
            {
                m_dropSource.Initialize(GameplayElementType.Enemy);
            }
            catch (System.Collections.Generic.KeyNotFoundException e)
            {
                Debug.LogError("An error happened while initializing the dropSource for enemy \"" + this.name + "\": " + e.Message);
            }
        }

        void SummonedEnemyPrepareRewards()
        {
        }

        /// <summary>
        /// The number of drop positions is the drop source's count plus the collectible manager's
        /// extra count. For example, 2 + 1 gives 3 positions around the enemy on the navmesh. The
        /// same destination list is passed by ref to the drop source first and then to the
        /// collectible manager.
        /// </summary>
        protected virtual void RewardPlayer()
        {
            WelroLorSystem gameSystem = SingletonMonoBehaviour<WelroLorSystem>.Instance;

            int dropCount = m_dropSource.GetDropCount();
            dropCount += gameSystem.CollectibleManager.EvaluateDropCount(GameplayElementType.Enemy);

            m_dropDestinations.Clear();
            Rendavio.UPMUtilities.ComputeSurroundingPositionsInNavmesh(ref m_dropDestinations, dropCount, this.transform.position);

            m_dropSource.DropAll(transform.position, ref m_dropDestinations);

            gameSystem.CollectibleManager.Drop(GameplayElementType.Enemy, transform.position, ref m_dropDestinations);
        }

        void SummonedEnemyRewardPlayer()
        {
        }

        /// <summary>
        /// m_hasDespawned makes GetTrackedProgression report 1 for an enemy removed without dying.
        /// Initialize sets it back to false.
        /// </summary>
        public override void Despawn()
        {
            base.Despawn();

            m_AI.StopBehaviorTree();
            m_HealthBarComponent.NotifyDeath();

            m_poolElement.ReturnToPool();
            m_hasDespawned = true;
        }

        protected override void StartAttack()
        {
            VisualComponent.EnemyAttack();
        }

        public override float GetHitVFXScale()
        {
            return m_enemyData.m_hitVFXScale;
        }

        public override MightyActionTrackingSourceType ActionTrackingSourceType
        {
            get { return m_isBoss ? MightyActionTrackingSourceType.Boss : MightyActionTrackingSourceType.BaseEnemy; }
        }

        protected override Color GetHitColor(bool isCritical)
        {
            return isCritical ? m_criticalHitColor : m_hitColor;
        }

        /// <summary>
        /// The teleport VFX is taken from the pool and placed at the spawn position. The pool
        /// callback positions the new enemy and marks it as summoned, so it gives no rewards and
        /// calls deathDelegate with spawnDataIndex when it dies.
        /// </summary>
        public override void Spawn(GameObject enemy, Vector3 spawnPosition, int spawnDataIndex, SpawnedCharacterDeathDelegate deathDelegate)
        {
            VfxComponentBase teleportVfx = MightyPoolManager.GetFreeElement<VfxComponentBase>(SingletonMonoBehaviour<MightyDataManager>.Instance.SpawnedEnemyVfxPrefab, null);
            GameObject teleportGameObject = teleportVfx.GetGameObject();
            teleportGameObject.transform.position = spawnPosition;

            teleportVfx.ActivateVFX();

            // A summoned enemy joins the summoner's wave once out of the pool, as the wave's own
            // spawns do, so Initialize does not reset the wave's power factor.
            Enemy newEnemy = MightyPoolManager.GetFreeElement<Enemy>(enemy, delegate (PoolElement poolElement)
            {
                poolElement.transform.position = spawnPosition;

                poolElement.GetComponent<Enemy>().InitializeAsSummonedEnemy(spawnDataIndex, deathDelegate);
            });

            if (m_spawnerWave != null)
            {
                newEnemy.OnSpawnedBySpawnerWave(m_spawnerWave);
                m_spawnerWave.RegisterTrackedObject(newEnemy);
            }
        }

        public void OnSpawnedBySpawnerWave(MightySpawnerWave wave)
        {
            m_spawnerWave = wave;
            // Stats are scaled by the power level of the wave's spawner.
            SetupPowerFactor(m_spawnerWave.Spawner.PowerLevel);
        }

        /// <summary>
        /// End of the spawn animation: the enemy becomes targetable and its AI resumes.
        /// </summary>
        public override void SpawnCompleteFunction()
        {
            TargetComponent.Targetable.RegisterTargetable();
            m_AI.StartBehaviorTree();
        }

        #region ITrackedObject implementation

        /// <summary>
        /// Progression is the fraction of health lost: 30 HP left of 120 gives 0.75. A despawned
        /// enemy counts as complete.
        /// </summary>
        public float GetTrackedProgression()
        {
            if (m_hasDespawned)
            {
                return 1.0f;
            }

            return (1.0f - (m_currentStats.HP / m_baseStats.HP));
        }

        public Transform GetLinkedTransform()
        {
            return transform;
        }

        #endregion

        /// <summary>
        /// Placed above the character controller: with center y 1 and height 2, the marker sits at
        /// 1 + 1 + 0.1 = 2.1.
        /// </summary>
        private void CreateEnemyAlert()
        {
            m_enemyAlert = Object.Instantiate(SingletonMonoBehaviour<MightyDataManager>.Instance.EnemyAlertPrefab);
            m_enemyAlertAnim = m_enemyAlert.GetComponentInChildren<Animation>();

            m_enemyAlert.transform.SetParent(transform);

            CharacterController characterController = m_movementComponent.Controller;
            float barPosY = characterController.center.y + characterController.height * 0.5f + 0.1f;
            m_enemyAlert.transform.localPosition = new Vector3(0, barPosY, 0);
        }

        /// <summary>
        /// Called from SetAITarget before the new target is stored. The alert plays only when the
        /// enemy had no AI target, so it plays on a first acquisition and not when the target is
        /// switched.
        /// </summary>
        public override void OnTarget()
        {
            if (TargetComponent.AITarget == null)
            {
                m_enemyAlertAnim.Play();
            }
        }

        /// <summary>
        /// Runs in LateUpdate and copies the main camera's forward direction, so the marker faces
        /// the view.
        /// </summary>
        void UpdateEnemyAlert()
        {
            m_enemyAlert.transform.forward = Camera.main.transform.forward;
        }
    }
}
