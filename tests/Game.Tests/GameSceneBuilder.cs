using System;
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime;
using Rendavio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelroLor;

namespace Game.Tests
{
    /// <summary>
    /// Does a game scene's part (scenes are not written): the scene-0 singletons kept across loads, MightyDataManager
    /// with its prefabs, and MightyBaseGame with its prefabs (3C, UI, game system, post-process, level). Prefabs are
    /// active objects under one inactive holder, so only their copies run. Shared by the combat and dungeon tests.
    /// </summary>
    public sealed class GameSceneBuilder
    {
        public GameObject Prefabs;
        public MightyGlobalData GlobalData;
        public MightyDataManager DataManager;
        public MightyBaseGame Game;
        public WelroLorEntitiesManager Entities;

        // What the test may change before Start (MightyBaseGame's activation).
        public GameModes GameMode = GameModes.Story;
        public GameObject PlayerPrefab;
        public GameObject SummonPrefab;
        public SummonData SummonData;
        public ExternalBehaviorTree SummonBehaviour;
        public GameObject LevelPrefab;
        public GameObject UIPrefab;
        public GameObject GameSystemPrefab;
        public List<MightyActionData> WeaponActions = new List<MightyActionData>();
        public readonly List<MightyPoolData> Pools = new List<MightyPoolData>();
        /// <summary>
        /// The dungeon audio plays and the room reverb (DungeonAudioReverbComponent) follows the player's rooms. The
        /// default arena (EmptyMightyLevel) has no room, so its audio object is left switched off.
        /// </summary>
        public bool Audio;

        /// <summary>Errors and exceptions the game logged since Create (with stack), for failure messages.</summary>
        public static readonly List<string> Errors = new List<string>();

        static GameSceneBuilder()
        {
            Application.logMessageReceived += (message, stack, type) =>
            {
                if (type != LogType.Log && type != LogType.Warning)
                {
                    Errors.Add(message + "\n" + stack);
                }
            };
        }

        public static string ErrorText { get { return string.Join("\n", Errors); } }

        public HumanGamePlayer Player { get { return Entities.HumanPlayer; } }
        public MightyPlayerProfile Profile { get { return GlobalData.PlayerProfile; } }

        // ---- reflection, for the serialized fields a scene or prefab sets ----

        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        public static T Get<T>(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    return (T)f.GetValue(target);
                }
            }
            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        /// <summary>
        /// A scene object: its component added to an inactive object, its serialized fields set (name, value pairs),
        /// then woken, as a scene load does.
        /// </summary>
        public static T Scene<T>(string name, params object[] fields) where T : Component
        {
            return Scene<T>(name, component =>
            {
                for (int i = 0; i < fields.Length; i += 2)
                {
                    Set(component, (string)fields[i], fields[i + 1]);
                }
            });
        }

        /// <summary>
        /// A scene object whose setup fills its fields before it wakes.
        /// </summary>
        public static T Scene<T>(string name, Action<T> setup) where T : Component
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            T component = go.AddComponent<T>();
            setup(component);
            go.SetActive(true);
            return component;
        }

        /// <summary>
        /// The profile as its save file holds it, read by the SaveManager's own formatter without looking up its assets.
        /// </summary>
        public static PlayerProfileData SavedProfile()
        {
            using (System.IO.FileStream file = System.IO.File.OpenRead(typeof(MightyPlayerProfile).GetCustomAttribute<SavableFileNameAttribute>().m_filePath))
            {
                return (PlayerProfileData)Get<System.Runtime.Serialization.Formatters.Binary.BinaryFormatter>(SaveManager.Instance, "m_formater").Deserialize(file);
            }
        }

        // ---- prefabs and assets ----

        /// <summary>An active object under the inactive prefab holder: Instantiate copies run, the template does not.</summary>
        public GameObject Prefab(string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(Prefabs.transform, false);
            foreach (Type type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        public static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            foreach (Type type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        public static T Asset<T>(params object[] fieldValues) where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            for (int i = 0; i + 1 < fieldValues.Length; i += 2)
            {
                Set(asset, (string)fieldValues[i], fieldValues[i + 1]);
            }
            return asset;
        }

        public static TextAsset Csv(string path)
        {
            TextAsset csv = UnityEngine.Resources.Load<TextAsset>(path);
            if (csv == null)
            {
                throw new InvalidOperationException("missing Resources " + path);
            }
            return csv;
        }

        /// <summary>
        /// The character controller the action code expects: Idle, Action and Roll (timed by SetNormalizedTime and
        /// ended by StateCompleteNotifier), Death, Revive, Spawn.
        /// </summary>
        public static RuntimeAnimatorController CharacterAnimator(float actionLength = 0.5f)
        {
            RuntimeAnimatorController c = new RuntimeAnimatorController();
            c.AddState("Idle", 1f, true);
            TimedState(c, "Action", actionLength, true).AddExitTransition("Idle");
            TimedState(c, "Roll", 0.4f, true).AddExitTransition("Idle");
            TimedState(c, "Death", 0.5f, false);
            TimedState(c, "Revive", 0.5f, true).AddExitTransition("Idle");
            TimedState(c, "Spawn", 0.3f, true).AddExitTransition("Idle");
            c.AddAnyStateTransition("Action").WhenBool("Action", true);
            c.AddAnyStateTransition("Roll").WhenTrigger("Roll");
            c.AddAnyStateTransition("Death").WhenTrigger("Die");
            c.AddAnyStateTransition("Revive").WhenTrigger("Revive");
            c.AddAnyStateTransition("Spawn").WhenTrigger("Spawn");
            c.defaultState = "Idle";
            return c;
        }

        private static AnimatorControllerState TimedState(RuntimeAnimatorController c, string name, float length, bool timed)
        {
            AnimatorControllerState state = c.AddState(name, length, false);
            if (timed)
            {
                SetNormalizedTime time = ScriptableObject.CreateInstance<SetNormalizedTime>();
                Set(time, "m_stateName", name);
                state.AddBehaviour(time);
            }
            StateCompleteNotifier notifier = ScriptableObject.CreateInstance<StateCompleteNotifier>();
            Set(notifier, "m_stateName", name);
            state.AddBehaviour(notifier);
            return state;
        }

        /// <summary>A character body: controller capsule, animator, hand bones and slot children.</summary>
        public GameObject CharacterPrefab(string name, params Type[] components)
        {
            GameObject go = Prefab(name, typeof(CharacterController), typeof(Animator));
            CharacterController controller = go.GetComponent<CharacterController>();
            controller.radius = 0.5f;
            controller.height = 2f;
            controller.center = new Vector3(0f, 1f, 0f);
            go.GetComponent<Animator>().runtimeAnimatorController = CharacterAnimator();
            GameObject bip = Child(go, "Bip001");
            Child(bip, "Bip001 Prop1");
            Child(bip, "Bip001 Prop2");
            // The armour pieces, one skinned mesh per armour slot, named after the slot.
            for (GearSlot slot = GearSlot.Helmet; slot <= GearSlot.Boots; slot++)
            {
                Child(go, slot.ToString(), typeof(SkinnedMeshRenderer));
            }
            foreach (Type type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        /// <summary>
        /// Equips gear in the profile. The stuff visuals in Resources carry no mesh: an attachment slot (main or off
        /// hand) gets a plain mesh object here, as the art would.
        /// </summary>
        public Gear Equip(GearType type, string visualGuid)
        {
            Gear gear = GearGenerator.GenerateNewGear(0.5f, 1, 0, type, visualGuid, GearElement.Neutral);
            gear.RankLevel = 1;
            StuffVisual visual = StuffVisual.LoadStuffVisual(visualGuid);
            if (visual.m_mesh == null && GearSystemData.IsAttachmentSlot(visual.m_gearSlot))
            {
                visual.m_mesh = Prefab(visualGuid + "_Mesh", typeof(MeshFilter), typeof(MeshRenderer));
            }
            else if (visual.m_mesh == null)
            {
                visual.m_mesh = Prefab(visualGuid + "_Mesh", typeof(SkinnedMeshRenderer));
                visual.m_mesh.GetComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh();
            }
            Profile.Stash.AddStuffToStash(gear);
            Profile.Stash.EquipStuff(gear);
            return gear;
        }

        /// <summary>A sound: one blank clip played by a single-clip player.</summary>
        public static SoundData Sound()
        {
            return Asset<SoundData>("m_Sounds", new List<AudioClip> { new AudioClip() }, "m_SoundPlayerData", Asset<SoundPlayerSingleData>());
        }

        /// <summary>A shared variable bound by name to the tree's variable of that name.</summary>
        public static T Shared<T>(string name) where T : SharedVariable, new()
        {
            T variable = new T();
            variable.Name = name;
            return variable;
        }

        /// <summary>A behaviour tree asset: its root task and the variables CharacterAI fills (commandsReceiver and the rest).</summary>
        public static ExternalBehaviorTree Tree(BehaviorDesigner.Runtime.Tasks.Task root, params SharedVariable[] variables)
        {
            ExternalBehaviorTree tree = ScriptableObject.CreateInstance<ExternalBehaviorTree>();
            tree.SetVariable("commandsReceiver", Shared<SharedCommandsReceiver>("commandsReceiver"));
            foreach (SharedVariable variable in variables)
            {
                tree.SetVariable(variable.Name, variable);
            }
            tree.RootTask = root;
            return tree;
        }

        /// <summary>A pooled enemy (data Data/Enemies/EnemiesData/enemyName), its pool named after it.</summary>
        public GameObject EnemyPrefab(string enemyName, ExternalBehaviorTree tree, int poolSize = 4)
        {
            GameObject go = CharacterPrefab(enemyName, typeof(GameplayElement), typeof(EnemyPoolElement), typeof(Enemy));
            go.GetComponent<GameplayElement>().ElementType = GameplayElementType.Enemy;
            Enemy enemy = go.GetComponent<Enemy>();
            enemy.m_enemyName = enemyName;
            enemy.m_behaviour = tree;
            Pool(enemyName, go, poolSize);
            return go;
        }

        /// <summary>An enemy taken from its pool at a position (Enemy.OnBackFromPool: spawn animation, then AI).</summary>
        public static Enemy SpawnEnemy(string poolName, Vector3 position)
        {
            GameObject go = MightyPoolManager.GetFreeElement(poolName, element => element.transform.position = position);
            return go.GetComponent<Enemy>();
        }

        /// <summary>A plain action: form and effect assets with the rest of MightyActionData's defaults.</summary>
        public static MightyActionData Action(ActionForm form, ActionEffect effect, ActionAnimationAlias animation = ActionAnimationAlias.NoAnimation, CooldownType cooldownType = CooldownType.None, float cooldown = 0f)
        {
            MightyActionData data = ScriptableObject.CreateInstance<MightyActionData>();
            data.m_actionTypes = new List<ActionEffectTypes>();
            data.m_form = form;
            data.m_effect = effect;
            data.m_animationMessage = animation;
            data.m_cooldownType = cooldownType;
            data.m_cooldownValue = cooldown;
            return data;
        }

        public static TargetForm TargetForm(TargetTypes target)
        {
            TargetForm form = ScriptableObject.CreateInstance<TargetForm>();
            form.m_target = target;
            return form;
        }

        public static AttackEffect Attack(float value)
        {
            AttackEffect effect = ScriptableObject.CreateInstance<AttackEffect>();
            effect.m_damageParametersType = DamageParametersType.Stats;
            effect.m_damageParametersValue = value;
            return effect;
        }

        public MightyPoolData Pool(string name, GameObject prefab, int size = 4)
        {
            MightyPoolData data = ScriptableObject.CreateInstance<MightyPoolData>();
            data.name = name;
            data.Name = name;
            data.m_prefab = prefab;
            data.m_poolSize = size;
            data.m_poolEmptyStrategy = PoolEmptyStrategy.Extend_Double;
            Pools.Add(data);
            return data;
        }

        // ---- the scene ----

        /// <summary>
        /// A fresh engine, the game scene loaded, scene-0 singletons kept across loads, MightyDataManager. The caller
        /// may then change the builder's fields (prefabs, weapon, data) and calls Start() to bring MightyBaseGame in.
        /// In the normal flow the singletons are in scene 0 and MainProcess loads the login scene, then the game scene.
        /// </summary>
        public static GameSceneBuilder Create(bool normalFlow = false)
        {
            TestScene.Reset();
            LogHandler.UnregisterLogHandler();
            Errors.Clear();
            ControlManager.Instance.Initialize();
            if (!normalFlow)
            {
                SceneManager.LoadScene((int)ScenesIndex.Game_Story);
                PlayerLoop.Step();
            }

            GameSceneBuilder b = new GameSceneBuilder();
            b.Prefabs = new GameObject("_Prefabs");
            b.Prefabs.SetActive(false);
            b.CreateGlobals(normalFlow);
            if (normalFlow)
            {
                RunUntil(() => SceneManager.GetActiveScene().buildIndex == (int)ScenesIndex.Login);
                MainProcess.Instance.LoadScene(ScenesIndex.Game_Story, null);
                RunUntil(() => SceneManager.GetActiveScene().buildIndex == (int)ScenesIndex.Game_Story);
            }
            b.CreateDataManager();
            b.CreateDefaultPrefabs();
            return b;
        }

        private void CreateGlobals(bool normalFlow)
        {
            // Scene 0's objects, kept by the app across loads: MainProcess and the global data.
            GameObject main = new GameObject("MainProcess");
            main.SetActive(false);
            Camera mainCamera = Child(main, "MainProcessCamera", typeof(Camera)).GetComponent<Camera>();
            main.AddComponent<LoadScene>();
            main.AddComponent<AndroidBackButton>();
            Set(main.AddComponent<MainProcess>(), "m_mainProcessCamera", mainCamera);
            if (!normalFlow)
            {
                UnityEngine.Object.DontDestroyOnLoad(main);
            }
            main.SetActive(true);
            // MainProcess hands errors to the release log handler, which quits the app: tests assert on them instead.
            LogHandler.UnregisterLogHandler();

            GlobalData = CreateGlobalData();
            GameObject globals = GlobalData.transform.parent.gameObject;
            UnityEngine.Object.DontDestroyOnLoad(globals);
            globals.AddComponent<MightyDeviceParams>();
        }

        /// <summary>
        /// Scene 0's save manager and global data (fade canvas, the shipped default profile of 500 soft and 20 hard
        /// currency, daily quests, experience and gear tables, in-app packs), woken once their fields are set.
        /// </summary>
        public static MightyGlobalData CreateGlobalData(List<ShopPack> iapPacks = null, TextAsset experiencePerLevel = null)
        {
            GameObject globals = new GameObject("Globals");
            globals.AddComponent<SaveManager>();
            Canvas fade = Child(globals, "Fade", typeof(Canvas)).GetComponent<Canvas>();
            FadeOverlay overlay = Child(fade.gameObject, "FadeOverlay", typeof(CanvasGroup), typeof(FadeOverlay)).GetComponent<FadeOverlay>();

            GameObject go = Child(globals, "MightyGlobalData");
            go.SetActive(false);
            MightyGlobalData data = go.AddComponent<MightyGlobalData>();
            Set(data, "m_fadeCanvas", fade);
            Set(data, "m_fadeOverlay", overlay);
            Set(data, "m_defaultProfileData", UnityEngine.Resources.Load<GameObject>("GlobalData/DefaultPlayerProfile"));
            Set(data, "m_DailyQuestList", UnityEngine.Resources.Load<DailyQuestsHolder>("GlobalData/DailyQuests"));
            Set(data, "m_AllIapPacks", iapPacks ?? new List<ShopPack>());
            Set(data, "m_experiencePerLevelCsv", experiencePerLevel ?? Csv("Data/Gear/ExperiencePerLevel"));
            Set(data, "m_gearVariables", Csv("Data/Gear/GearVariables"));
            Set(data, "m_gearStats", Csv("Data/Gear/GearStats"));
            Set(data, "m_enemyStats", Csv("Data/Gear/EnemyStats"));
            Set(data, "m_gearUpgrades", Csv("Data/Gear/GearUpgrades"));
            Set(data, "m_gearUpgradeCostsSC", Csv("Data/Gear/GearUpgradeCostsSC"));
            Set(data, "m_gearRankUpRecipes", Csv("Data/Gear/GearRankUpRecipes"));
            Set(data, "m_gearConversionToFuse", Csv("Data/Gear/GearFusePointsConversion"));
            Set(data, "m_gearFuseRequirements", Csv("Data/Gear/GearFuseRequirements"));
            go.SetActive(true);
            return data;
        }

        private void CreateDataManager()
        {
            GameObject go = new GameObject("MightyDataManager");
            go.SetActive(false);
            DataManager = go.AddComponent<MightyDataManager>();
            Set(DataManager, "m_characterMaterial", new Material((Shader)null));
            Set(DataManager, "m_characterPlanarShadowMaterial", new Material((Shader)null));
            Set(DataManager, "m_characterAlphaMaterial", new Material((Shader)null));
            Set(DataManager, "m_oneHandSwordActions", WeaponActions);

            GameObject healthBar = Prefab("EnemyHealthBar", typeof(RectTransform), typeof(Animator), typeof(EnemyHealthBar));
            Set(healthBar.GetComponent<EnemyHealthBar>(), "m_MainBar", Child(healthBar, "MainBar", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
            Set(healthBar.GetComponent<EnemyHealthBar>(), "m_SecondBar", Bar(healthBar, "SecondBar"));
            Set(healthBar.GetComponent<EnemyHealthBar>(), "m_displayDuration", 2f);
            Set(DataManager, "m_enemyHealthBarPrefab", healthBar);
            GameObject alert = Prefab("EnemyAlert");
            Child(alert, "Anim", typeof(Animation));
            Set(DataManager, "m_enemyAlertPrefab", alert);

            GameObject single = Prefab("SoundPlayerSingle", typeof(AudioSource), typeof(PoolElement), typeof(SoundPlayerSingle));
            Set(single.GetComponent<SoundPlayerSingle>(), "m_AudioSource", single.GetComponent<AudioSource>());
            Set(single.GetComponent<SoundPlayerSingle>(), "m_PoolElement", single.GetComponent<PoolElement>());
            GameObject random = Prefab("SoundPlayerRandom", typeof(AudioSource), typeof(PoolElement), typeof(SoundPlayerRandom));
            Set(random.GetComponent<SoundPlayerRandom>(), "m_AudioSource", random.GetComponent<AudioSource>());
            Set(random.GetComponent<SoundPlayerRandom>(), "m_PoolElement", random.GetComponent<PoolElement>());
            Set(DataManager, "m_poolableSoundPlayerSingle", single);
            Set(DataManager, "m_poolableSoundPlayerRandom", random);
            GameObject dungeonAudio = Prefab("DungeonAudio", typeof(DungeonAudio));
            Set(dungeonAudio.GetComponent<DungeonAudio>(), "m_BossMusic", Sound());
            Set(dungeonAudio.GetComponent<DungeonAudio>(), "m_PlayerDeath", Sound());
            Set(dungeonAudio.GetComponent<DungeonAudio>(), "m_DefaultDeath", Sound());
            Set(DataManager, "m_dungeonAudioSourcesPrefab", dungeonAudio);
            go.SetActive(true);
        }

        private void CreateDefaultPrefabs()
        {
            PlayerPrefab = CharacterPrefab("Hero");

            // The level: EmptyMightyLevel (a floor-less arena) with a preset whose music the dungeon audio plays.
            LevelPrefab = Prefab("CurrentLevel_Empty", typeof(EmptyMightyLevel));
            SoundData music = Sound();
            PresetSoundData presetSound = Asset<PresetSoundData>("MusicIntro", music, "MusicLoop", music);
            PresetInfo preset = Asset<PresetInfo>("PresetSoundData", presetSound);
            Set(LevelPrefab.GetComponent<EmptyMightyLevel>(), "m_presetVariationInfo", Asset<PresetVariationInfo>("Preset", preset));
            // An arena without spawners: its dungeon counts no enemy and no chest.
            DungeonInfo dungeon = Asset<DungeonInfo>();
            FieldInfo countsField = typeof(DungeonSpawnersInfo).GetField("m_elementCounts", BindingFlags.Instance | BindingFlags.NonPublic);
            System.Collections.IDictionary counts = (System.Collections.IDictionary)Activator.CreateInstance(countsField.FieldType, true);
            counts[GameplayElementType.Enemy] = 0u;
            counts[GameplayElementType.Chest] = 0u;
            countsField.SetValue(dungeon.SpawnersNEW, counts);
            Set(LevelPrefab.GetComponent<EmptyMightyLevel>(), "m_dungeonInfo", dungeon);

            // The level to play, as the menu sets it: a castle with one quest (no summon).
            QuestData quest = Asset<QuestData>("Name", "ArenaQuest", "Guid", "quest-arena", "DungeonInfo", dungeon);
            CastleData castle = Asset<CastleData>("Name", "ArenaCastle", "Guid", "castle-arena");
            castle.Quests.Add(quest);
            GlobalData.SetLevelToLoad(new LevelDescriptor(GameModes.Story, castle, 0));

            UIPrefab = CreateUIPrefab();
            GameSystemPrefab = CreateGameSystemPrefab();

            GameObject popping = Prefab("PoppingText", typeof(RectTransform), typeof(Text), typeof(PoolElement), typeof(PopingText));
            Pool("PoppingText", popping, 8);
            Pool("ZoneEffectCircle", Prefab("ZoneEffectCircle", typeof(ZoneEffectCircle)), 4);
            Pool("ZoneEffectCone", Prefab("ZoneEffectCone", typeof(ZoneEffectCone)), 4);
        }

        /// <summary>
        /// The UI prefab: MightyUIManager with its canvas and transition animator, InGameUI with the thumb indicator
        /// and the HUD (GameCanvas: three skill buttons, health bar, currency counter, alteration icons).
        /// </summary>
        private GameObject CreateUIPrefab()
        {
            GameObject ui = Prefab("UI", typeof(RectTransform), typeof(Canvas), typeof(Animator), typeof(MightyUIManager));
            RuntimeAnimatorController transitions = new RuntimeAnimatorController();
            transitions.AddState("Default", 0f, true);
            foreach (string message in new[] { "Game", "Pause", "Revive", "FloorIntro", "Victory" })
            {
                transitions.AddState(message, 0f, true);
                transitions.AddAnyStateTransition(message).WhenTrigger(message);
            }
            transitions.AddAnyStateTransition("Default").WhenTrigger("Default");
            ui.GetComponent<Animator>().runtimeAnimatorController = transitions;
            Set(ui.GetComponent<MightyUIManager>(), "m_screenSizeCanvas", ui.GetComponent<Canvas>());
            Set(ui.GetComponent<MightyUIManager>(), "m_inWorldUICanvas", ui.GetComponent<Canvas>());

            GameObject inGame = Child(ui, "InGameUI", typeof(RectTransform), typeof(InGameUI));
            GameObject thumb = Child(inGame, "Thumb", typeof(RectTransform), typeof(ThumbHandler));
            GameObject indicator = Child(thumb, "ThumbIndicator", typeof(RectTransform));
            Child(indicator, "LeftThumb", typeof(RectTransform), typeof(Image));
            Child(indicator, "RightThumb", typeof(RectTransform), typeof(Image));

            GameObject hud = Child(inGame, "GameCanvas", typeof(RectTransform), typeof(GameCanvas));
            GameCanvas canvas = hud.GetComponent<GameCanvas>();

            GameObject button = Prefab("SkillButton", typeof(RectTransform), typeof(Image), typeof(Button), typeof(Animator), typeof(CommandsEmitter), typeof(SkillButton));
            SkillButton skillButton = button.GetComponent<SkillButton>();
            Set(skillButton, "m_skillIconContainers", new Image[] { button.GetComponent<Image>() });
            skillButton.m_AnimatorAsset = new RuntimeAnimatorController();
            skillButton.m_AnimatorAsset.AddState("Idle", 1f, true);
            skillButton.m_MainBar = Bar(button, "MainBar");
            skillButton.m_SecondaryBar = Bar(button, "SecondaryBar");
            GameObject group = Prefab("SkillButtonGroup", typeof(RectTransform), typeof(SkillButtonGroup));
            RectTransform[] areas = new RectTransform[3];
            for (int i = 0; i < areas.Length; i++)
            {
                areas[i] = Child(group, "Area" + i, typeof(RectTransform)).GetComponent<RectTransform>();
            }
            Set(group.GetComponent<SkillButtonGroup>(), "m_skillButtonPrefab", button);
            Set(group.GetComponent<SkillButtonGroup>(), "m_skillButtonAreas", areas);
            Set(canvas, "m_SkillButtonGroupPrefab", group);
            Set(canvas, "m_skillButtonGroupBaseTransform", Child(hud, "Skills", typeof(RectTransform)).transform);
            HealthBar health = Child(hud, "HealthBar", typeof(RectTransform), typeof(Animator), typeof(HealthBar)).GetComponent<HealthBar>();
            health.m_MainBar = Bar(health.gameObject, "MainBar");
            Set(canvas, "m_PlayerHealthBar", health);
            CurrencyCounter currency = Child(hud, "Currency", typeof(RectTransform), typeof(Animator), typeof(Text), typeof(CurrencyCounter)).GetComponent<CurrencyCounter>();
            currency.m_Label = currency.GetComponent<Text>();
            Set(canvas, "m_CurrencyCounter", currency);
            GameObject tracker = Prefab("AlterationTracker", typeof(RectTransform), typeof(Image), typeof(AlterationTracker));
            Set(tracker.GetComponent<AlterationTracker>(), "m_AlterationIconMask", Child(tracker, "Mask", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
            Set(tracker.GetComponent<AlterationTracker>(), "m_AlterationStack", Child(tracker, "Stack", typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            GameObject alterations = Child(hud, "Alterations", typeof(RectTransform), typeof(AlterationCoordinator));
            Set(alterations.GetComponent<AlterationCoordinator>(), "m_AlterationTrackerPrefab", tracker);
            Set(canvas, "m_AfflictionCoordinator", alterations.GetComponent<AlterationCoordinator>());
            return ui;
        }

        private static ProgressBar Bar(GameObject parent, string name)
        {
            ProgressBar bar = Child(parent, name, typeof(RectTransform), typeof(Image), typeof(ProgressBar)).GetComponent<ProgressBar>();
            bar.m_Image = bar.GetComponent<Image>();
            return bar;
        }

        /// <summary>
        /// The game system prefab: MightyStoryGameSystem with its objectives, drop manager, reward source and the
        /// collectible drop base (coins, gear and material drops share it; its mesh plays the drop clip).
        /// </summary>
        private GameObject CreateGameSystemPrefab()
        {
            GameObject go = Prefab("GameSystem", typeof(MightyStoryGameSystem));
            MightyStoryGameSystem system = go.GetComponent<MightyStoryGameSystem>();
            Set(system, "m_objectivesManager", new StoryObjectiveManager());
            StoryDropManager drops = new StoryDropManager();
            Set(drops, "m_dropDistributor", new DropDistributor());
            Set(drops, "m_autoCollectDurationPerDistance", AnimationCurve.Linear(0f, 0.5f, 10f, 1f));
            Set(system, "m_dropManager", drops);
            Set(system, "m_rewardSource", Asset<RewardSource>());

            GameObject drop = Prefab("CollectibleDrop", typeof(CollectibleDrop));
            GameObject mesh = Child(drop, "Mesh", typeof(MeshFilter), typeof(Animation));
            mesh.GetComponent<Animation>().AddClip(new AnimationClip { length = 1f }, "CollectibleDroping");
            Set(drop.GetComponent<CollectibleDrop>(), "m_mesh", mesh);
            Set(drop.GetComponent<CollectibleDrop>(), "m_contentsRoot", Child(drop, "Contents").transform);
            Set(system, "m_collectibleDropBasePrefab", drop);

            // The private representation settings: one mesh and one idle/collect VFX pair for every rarity.
            FieldInfo field = typeof(MightyStoryGameSystem).GetField("m_dropRepresentationSettings", BindingFlags.Instance | BindingFlags.NonPublic);
            object settings = Activator.CreateInstance(field.FieldType, true);
            GameObject idle = Prefab("DropIdleVfx");
            GameObject collect = Prefab("DropCollectVfx");
            foreach (string bundle in new[] { "GearMeshList", "MaterialMeshList", "CoinsMeshList", "VFX" })
            {
                FieldInfo bundleField = field.FieldType.GetField(bundle);
                object value = Activator.CreateInstance(bundleField.FieldType, true);
                foreach (string rarity in new[] { "Common", "Uncommon", "Rare" })
                {
                    FieldInfo rarityField = bundleField.FieldType.GetField(rarity);
                    object entry;
                    if (rarityField.FieldType == typeof(Mesh))
                    {
                        entry = new Mesh();
                    }
                    else
                    {
                        entry = Activator.CreateInstance(rarityField.FieldType, true);
                        Set(entry, "m_idleVFX", idle);
                        Set(entry, "m_collectVFX", collect);
                    }
                    rarityField.SetValue(value, entry);
                }
                bundleField.SetValue(settings, value);
            }
            Set(settings, "m_overloads", Array.CreateInstance(field.FieldType.GetField("m_overloads").FieldType.GetElementType(), 0));
            field.SetValue(system, settings);
            return go;
        }

        /// <summary>MightyBaseGame comes in (Awake, then the frame's Starts: the player through WelroLorEntitiesManager.Start).</summary>
        public GameSceneBuilder Start()
        {
            // 3C: the entities (characters are created under it) and the camera rig on their own children.
            GameObject threeC = Prefab("3C");
            WelroLorEntitiesManager entities = Child(threeC, "Entities", typeof(BehaviorManager), typeof(WelroLorEntitiesManager)).GetComponent<WelroLorEntitiesManager>();
            Child(threeC, "Camera", typeof(Camera), typeof(MightyCameraManager)).tag = "MainCamera";
            threeC.AddComponent<Mighty3CManager>();
            MightyPoolManager pools = new MightyPoolManager();
            pools.m_poolData = new List<MightyPoolData>(Pools);
            Set(entities, "m_poolManager", pools);
            Set(entities, "m_playerPrefab", PlayerPrefab);
            Set(entities, "m_summonPrefab", SummonPrefab);
            Set(entities, "m_summonData", SummonData);
            entities.m_summonBehaviour = SummonBehaviour;
            entities.m_gamePlayerCommonAfflictionLiabilities = new AfflictionLiabilitiesComponent();

            GameObject go = new GameObject("MightyBaseGame");
            go.SetActive(false);
            Game = go.AddComponent<MightyBaseGame>();
            Set(Game, "m_gameMode", GameMode);
            Set(Game, "m_3CPrefab", threeC);
            Set(Game, "m_levelPrefab", LevelPrefab);
            Set(Game, "m_UIPrefab", UIPrefab);
            Set(Game, "m_gameSystemPrefab", GameSystemPrefab);
            DataManager.DungeonAudioSourcesPrefab.GetComponent<DungeonAudio>().enabled = Audio;
            if (Audio)
            {
                GameObject reverb = new GameObject("DungeonAudioReverb");
                reverb.SetActive(false);
                Set(reverb.AddComponent<DungeonAudioReverbComponent>(), "m_AudioMixer", new UnityEngine.Audio.AudioMixer());
                reverb.SetActive(true);
            }
            go.SetActive(true);
            Entities = Game.GetComponentInChildren<WelroLorEntitiesManager>();
            PlayerLoop.Step();
            return this;
        }

        /// <summary>Runs frames until the condition holds or the time runs out (unscaled, so a paused game ends it too).</summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 5f)
        {
            float end = Time.unscaledTime + seconds;
            while (!condition())
            {
                if (Time.unscaledTime > end)
                {
                    return false;
                }
                PlayerLoop.Step();
            }
            return true;
        }

        /// <summary>
        /// Runs frames until done or the given seconds of real time: a server's answer arrives on its own
        /// thread, however few frames pass meanwhile.
        /// </summary>
        public static bool RunUntilInRealTime(Func<bool> done, double seconds)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                PlayerLoop.Step();
                System.Threading.Thread.Sleep(2);
            }
            return true;
        }
    }
}
