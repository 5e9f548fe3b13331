using System;
using System.Linq;
using System.Reflection;
using Rendavio;
using UnityEngine;
using WelroLor;
using Xunit;
using static Game.Tests.GameSceneBuilder;

namespace Game.Tests
{
    /// <summary>
    /// Dungeon jobs: the level built from Data/Dungeon, spawners, triggers, the HUD,
    /// cameras, effects, audio and pools, driven from their starts.
    /// </summary>
    public partial class DungeonTests
    {
        const string Dungeon = "Data/Dungeon/";

        // Errors logged by the game, shown when a check fails.
        static readonly System.Collections.Generic.List<string> s_errors = new System.Collections.Generic.List<string>();

        /// <summary>
        /// A static constructor runs once per test class, so the handler is added only once however
        /// many tests run. Anything above Warning (errors, asserts, exceptions) is kept.
        /// </summary>
        static DungeonTests()
        {
            Application.logMessageReceived += (message, stack, type) =>
            {
                if (type != LogType.Log && type != LogType.Warning)
                {
                    s_errors.Add(message);
                }
            };
        }

        static string Errors
        {
            // Adds the player loop's last exception, since an exception in a frame may not reach
            // the log.
            get { return string.Join("\n", s_errors) + (PlayerLoop.LastException != null ? "\n" + PlayerLoop.LastException : ""); }
        }

        static void Reset()
        {
            TestScene.Reset();
            s_errors.Clear();
        }

        // ---- scene helpers ----

        static GameObject Prefab(string path)
        {
            GameObject prefab = Resources.Load<GameObject>(Dungeon + path);
            Assert.NotNull(prefab);
            return prefab;
        }

        /// <summary>
        /// The level part of the game scene: data manager, in-game VFX, device params, a main
        /// camera, and the MightyLevel with its MightyFloor child, which wakes last.
        /// </summary>
        static MightyLevel CreateLevel()
        {
            GameObject dataGO = new GameObject("DataManager");
            // Inactive while its components are added and filled, so their Awake runs only at
            // SetActive(true), after the prefabs and material are already set.
            dataGO.SetActive(false);
            MightyDataManager data = dataGO.AddComponent<MightyDataManager>();
            Set(data, "m_spawnerPrefab", Prefab("Prefabs/Spawner"));
            Set(data, "m_gameEventTriggerPrefab", Prefab("Prefabs/GameEventTrigger"));
            Set(data, "m_vignettingMaterial", new Material((Shader)null));
            InGameVFX vfx = dataGO.AddComponent<InGameVFX>();
            Set(vfx, "m_heroTeleportIn", Prefab("Vfx/HeroTeleportIn"));
            Set(vfx, "m_heroTeleportOut", Prefab("Vfx/HeroTeleportOut"));
            Set(vfx, "m_doorClosing", Prefab("Vfx/DoorClosing"));
            dataGO.AddComponent<MightyDeviceParams>();
            dataGO.SetActive(true);
            new GameObject("Sun").AddComponent<Light>().type = LightType.Directional;

            GameObject cameraGO = new GameObject("Main Camera");
            cameraGO.tag = "MainCamera";
            data.MainCamera = cameraGO.AddComponent<Camera>();

            GameObject levelGO = new GameObject("Level");
            // Kept inactive until the floor child, dungeon, preset and landmarks are in place, so
            // the level wakes with all of them set.
            levelGO.SetActive(false);
            new GameObject("Floor").AddComponent<MightyFloor>().transform.SetParent(levelGO.transform);
            MightyLevel level = levelGO.AddComponent<MightyLevel>();
            level.Dungeon = Resources.Load<DungeonInfo>(Dungeon + "TestDungeon");
            level.PresetVariation = Resources.Load<PresetVariationInfo>(Dungeon + "Preset/TestVariation");
            Set(level, "m_landmarksContainer", new GameObject("Landmarks"));
            // Set while the level is still inactive, so the data manager already points at it when
            // the level wakes.
            data.CurrentLevel = level;
            levelGO.SetActive(true);
            return level;
        }

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            return GameSceneBuilder.Child(parent, name, components);
        }

        /// <summary>
        /// The story game scene around the dungeon of Data/Dungeon: GameSceneBuilder's scene with a sword equipped,
        /// CastleA's first quest as the current level (its dungeon the level's own: no quest in the descriptor),
        /// the MightyLevel prefab, the in-game UI, the story game system, InGameVFX and MenuAudio. Call Start().
        /// </summary>
        static GameSceneBuilder StoryScene(GameModes mode = GameModes.Story)
        {
            // Story tests start from here and not from Reset(), so the error list is cleared here
            // too.
            s_errors.Clear();
            GameSceneBuilder b = GameSceneBuilder.Create();
            b.GameMode = mode;
            b.Equip(GearType.OneHandSword, "stuff-onehandsword-neutral-1");

            StoryData story = new StoryData();
            story.CastleList.Add(Resources.Load<CastleData>(Dungeon + "Story/CastleA"));
            story.CastleList.Add(Resources.Load<CastleData>(Dungeon + "Story/CastleB"));
            story.Initialize();
            b.GlobalData.StoryData = story;
            b.Profile.UnlockStoryCastle(story.CastleList[0]);
            b.Profile.UnlockStoryQuest("castle-a", StoryCastleDifficulty.NORMAL, 0);
            LevelDescriptor level = new LevelDescriptor(mode, story.CastleList[0], 0, StoryCastleDifficulty.NORMAL);
            level.Quest = null;
            b.Profile.LevelDescriptor = level;

            DressCrate();
            DressSkeleton(b);
            Set(b.DataManager, "m_spawnerPrefab", Prefab("Prefabs/Spawner"));
            Set(b.DataManager, "m_gameEventTriggerPrefab", Prefab("Prefabs/GameEventTrigger"));
            Set(b.DataManager, "m_vignettingMaterial", new Material((Shader)null));
            GameObject healthBar = b.Prefab("EnemyHealthBarFull", typeof(RectTransform), typeof(Animator), typeof(EnemyHealthBar));
            Set(healthBar.GetComponent<EnemyHealthBar>(), "m_MainBar", Child(healthBar, "Main", typeof(RectTransform), typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>());
            ProgressBar second = Child(healthBar, "Second", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(ProgressBar)).GetComponent<ProgressBar>();
            second.m_Image = second.GetComponent<UnityEngine.UI.Image>();
            Set(healthBar.GetComponent<EnemyHealthBar>(), "m_SecondBar", second);
            Set(b.DataManager, "m_enemyHealthBarPrefab", healthBar);
            Light sun = new GameObject("Sun").AddComponent<Light>();
            sun.type = LightType.Directional;
            Set(b.DataManager, "m_directionalLight", sun);

            GameObject globals = new GameObject("InGameVFX");
            // Inactive for the same reason as the data manager: InGameVFX and MenuAudio wake only
            // after their fields are set.
            globals.SetActive(false);
            InGameVFX vfx = globals.AddComponent<InGameVFX>();
            Set(vfx, "m_heroTeleportIn", Prefab("Vfx/HeroTeleportIn"));
            Set(vfx, "m_heroTeleportOut", Prefab("Vfx/HeroTeleportOut"));
            Set(vfx, "m_doorClosing", Prefab("Vfx/DoorClosing"));
            MenuAudio menuAudio = globals.AddComponent<MenuAudio>();
            // Each field gets its own child with its own AudioSource, named after the field.
            foreach (string source in new[] { "m_IntroAudioSource", "m_LoopAudioSource", "m_ButtonReleasedAudioSource", "m_ButtonReleasedDisabledAudioSource", "m_BackButtonReleasedAudioSource" })
            {
                Set(menuAudio, source, Child(globals, source, typeof(AudioSource)).GetComponent<AudioSource>());
            }
            globals.SetActive(true);

            GameObject levelGO = b.Prefab("Level", typeof(MightyLevel));
            Child(levelGO, "Floor", typeof(MightyFloor));
            MightyLevel levelPrefab = levelGO.GetComponent<MightyLevel>();
            Set(levelPrefab, "m_dungeonInfo", Resources.Load<DungeonInfo>(Dungeon + "TestDungeon"));
            Set(levelPrefab, "m_presetVariationInfo", Resources.Load<PresetVariationInfo>(Dungeon + "Preset/TestVariation"));
            Set(levelPrefab, "m_landmarksContainer", Child(levelGO, "Landmarks"));
            b.LevelPrefab = levelGO;

            b.UIPrefab = UIPrefab(b);
            b.GameSystemPrefab = GameSystemPrefab(b, typeof(MightyStoryGameSystem));
            return b;
        }

        /// <summary>
        /// The spawners' crate (Data/Dungeon/Prefabs/Crate) gets the art its data cannot hold: a skinned mesh and the
        /// animator whose "Activated" state drops the loot and ends the crate.
        /// </summary>
        static void DressCrate()
        {
            // Resources.Load hands back the same loaded asset on every call, so the dressing stays
            // on the prefab for the rest of the run; the Animator check makes a second call return
            // at once instead of adding a second mesh child and animator.
            GameObject crate = Prefab("Prefabs/Crate");
            if (crate.GetComponent<Animator>() != null)
            {
                return;
            }
            GameSceneBuilder.Child(crate, "Mesh", typeof(SkinnedMeshRenderer));
            RuntimeAnimatorController c = new RuntimeAnimatorController();
            c.AddState("Idle", 1f, true);
            // Activated lasts 0.5 s and does not loop; both notifiers sit on it, one for the drop
            // and one for the end.
            AnimatorControllerState activated = c.AddState("Activated", 0.5f, false);
            StatePercentageNotifier drop = ScriptableObject.CreateInstance<StatePercentageNotifier>();
            Set(drop, "m_stateName", "Activated");
            activated.AddBehaviour(drop);
            StateCompleteNotifier end = ScriptableObject.CreateInstance<StateCompleteNotifier>();
            Set(end, "m_stateName", "Activated");
            activated.AddBehaviour(end);
            // Any state goes to Activated once the IsActivated bool is true, so the crate can be
            // opened from Idle or elsewhere.
            c.AddAnyStateTransition("Activated").WhenBool("IsActivated", true);
            c.defaultState = "Idle";
            crate.AddComponent<Animator>().runtimeAnimatorController = c;
        }

        /// <summary>
        /// The boss spawner's skeleton (Data/Dungeon/Prefabs/Skeleton) gets the art and the tree its data cannot hold:
        /// GameSceneBuilder's character animator and a tree that stands while alive and dies through Death.
        /// </summary>
        static void DressSkeleton(GameSceneBuilder b)
        {
            GameObject skeleton = Prefab("Prefabs/Skeleton");
            // The same guard as the crate's: the skeleton asset stays dressed across tests, and a
            // second Animator must not be added.
            if (skeleton.GetComponent<Animator>() != null)
            {
                return;
            }
            // Radius 0.5, height 2, centre 1 up: the capsule spans y 0 to 2, its bottom on the
            // object's origin.
            CharacterController controller = skeleton.GetComponent<CharacterController>();
            controller.radius = 0.5f;
            controller.height = 2f;
            controller.center = new Vector3(0f, 1f, 0f);
            skeleton.AddComponent<Animator>().runtimeAnimatorController = GameSceneBuilder.CharacterAnimator();
            Death death = new Death();
            death.m_commandReceiver = GameSceneBuilder.Shared<SharedCommandsReceiver>("commandsReceiver");
            // A Selector stops at the first child that succeeds: while IsAlive succeeds Death
            // never runs; once the skeleton is dead, Death runs.
            skeleton.GetComponent<Enemy>().m_behaviour = GameSceneBuilder.Tree(new BehaviorDesigner.Runtime.Tasks.Selector().AddChild(new IsAlive()).AddChild(death));
        }

        static Enemy[] LiveEnemies()
        {
            return UnityEngine.Object.FindObjectsOfType<Enemy>().Where(e => e.gameObject.activeInHierarchy && e.IsAlive()).ToArray();
        }

        /// <summary>The player walks into a trigger: the engine's OnTriggerEnter message, then a frame.</summary>
        static void Enter(GameSceneBuilder b, Component trigger)
        {
            // Sends the engine's OnTriggerEnter message straight to the trigger, with the player's
            // CharacterController as the collider, so no physics step or overlap is needed. The
            // frame after lets the trigger's reactions run.
            MethodInfo send = typeof(GameObject).GetMethod("InternalSendMessage", BindingFlags.Instance | BindingFlags.NonPublic);
            send.Invoke(trigger.gameObject, new object[] { "OnTriggerEnter", b.Player.GetComponent<CharacterController>() });
            PlayerLoop.Step();
        }

        /// <summary>The game system prefab: its collectible drop template (with its drop clip) and drop looks (Data/Dungeon/DropRepresentation).</summary>
        static GameObject GameSystemPrefab(GameSceneBuilder b, Type systemType)
        {
            GameObject drop = b.Prefab("CollectibleDrop", typeof(BoxCollider), typeof(CollectibleDrop));
            GameObject mesh = Child(drop, "Mesh", typeof(MeshFilter), typeof(MeshRenderer), typeof(Animation));
            mesh.GetComponent<Animation>().AddClip(new AnimationClip { length = 1f }, "CollectibleDroping");
            Set(drop.GetComponent<CollectibleDrop>(), "m_mesh", mesh);
            Set(drop.GetComponent<CollectibleDrop>(), "m_contentsRoot", Child(drop, "Contents").transform);

            GameObject system = b.Prefab("GameSystem", systemType);
            // The field is looked up on MightyStoryGameSystem whatever systemType is, so
            // systemType must be MightyStoryGameSystem or derive from it, or SetValue throws.
            FieldInfo looks = typeof(MightyStoryGameSystem).GetField("m_dropRepresentationSettings", BindingFlags.Instance | BindingFlags.NonPublic);
            // The field's value is built from the DropRepresentation text, as whatever type the
            // field declares.
            looks.SetValue(system.GetComponent(systemType), JsonUtility.FromJson(Resources.Load<TextAsset>(Dungeon + "DropRepresentation").text, looks.FieldType));
            Set(system.GetComponent(systemType), "m_collectibleDropBasePrefab", drop);
            Set(system.GetComponent(systemType), "m_rewardSource", Resources.Load<RewardSource>(Dungeon + "Story/StoryRewards"));
            return system;
        }

        /// <summary>The in-game UI prefab: transitions animator, canvas, HUD (skills, health, currency, afflictions), thumb, intro, pause and revive screens.</summary>
        static GameObject UIPrefab(GameSceneBuilder b, System.Type manager = null)
        {
            // The fields below are set through GetComponent<MightyUIManager>(), so a manager
            // passed in must derive from MightyUIManager; any other type leaves those lookups
            // null.
            GameObject ui = b.Prefab("UI", typeof(RectTransform), typeof(Canvas), typeof(Animator), manager ?? typeof(MightyUIManager));
            RuntimeAnimatorController transitions = new RuntimeAnimatorController();
            // Each screen is a 0.3 s state reached from any state by a trigger of the same name.
            foreach (string screen in new[] { "Default", "Game", "Pause", "Revive", "FloorIntro", "Victory" })
            {
                transitions.AddState(screen, 0.3f, false);
                transitions.AddAnyStateTransition(screen).WhenTrigger(screen);
            }
            transitions.defaultState = "Default";
            ui.GetComponent<Animator>().runtimeAnimatorController = transitions;
            Set(ui.GetComponent<MightyUIManager>(), "m_screenSizeCanvas", ui.GetComponent<Canvas>());
            Set(ui.GetComponent<MightyUIManager>(), "m_inWorldUICanvas", Child(ui, "InWorld", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>());

            GameObject inGame = Child(ui, "InGame", typeof(RectTransform), typeof(InGameUI));
            GameObject thumb = Child(inGame, "Thumb", typeof(RectTransform), typeof(ThumbHandler));
            GameObject indicator = Child(thumb, "ThumbIndicator", typeof(RectTransform));
            Child(indicator, "LeftThumb", typeof(RectTransform), typeof(UnityEngine.UI.Image));
            Child(indicator, "RightThumb", typeof(RectTransform), typeof(UnityEngine.UI.Image));

            GameObject skillButton = b.Prefab("SkillButton", typeof(RectTransform), typeof(CommandsEmitter), typeof(UnityEngine.UI.Button), typeof(Animator), typeof(SkillButton));
            foreach (string bar in new[] { "Main", "Secondary" })
            {
                ProgressBar progress = Child(skillButton, bar, typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(ProgressBar)).GetComponent<ProgressBar>();
                progress.m_Image = progress.GetComponent<UnityEngine.UI.Image>();
                Set(skillButton.GetComponent<SkillButton>(), "m_" + bar + "Bar", progress);
            }
            GameObject skillGroup = b.Prefab("SkillButtonGroup", typeof(RectTransform), typeof(SkillButtonGroup));
            RectTransform[] areas = new RectTransform[3];
            for (int i = 0; i < areas.Length; ++i)
            {
                areas[i] = Child(skillGroup, "Area" + i, typeof(RectTransform)).GetComponent<RectTransform>();
            }
            Set(skillGroup.GetComponent<SkillButtonGroup>(), "m_skillButtonPrefab", skillButton);
            Set(skillGroup.GetComponent<SkillButtonGroup>(), "m_skillButtonAreas", areas);

            GameObject hud = Child(inGame, "GameCanvas", typeof(RectTransform), typeof(GameCanvas));
            GameCanvas canvas = hud.GetComponent<GameCanvas>();
            Set(canvas, "m_SkillButtonGroupPrefab", skillGroup);
            Set(canvas, "m_skillButtonGroupBaseTransform", Child(hud, "Skills", typeof(RectTransform)).transform);
            HealthBar health = Child(hud, "Health", typeof(RectTransform), typeof(Animator), typeof(HealthBar)).GetComponent<HealthBar>();
            health.m_MainBar = Child(health.gameObject, "Bar", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(ProgressBar)).GetComponent<ProgressBar>();
            health.m_MainBar.m_Image = health.m_MainBar.GetComponent<UnityEngine.UI.Image>();
            Set(canvas, "m_PlayerHealthBar", health);
            CurrencyCounter currency = Child(hud, "Currency", typeof(RectTransform), typeof(Animator), typeof(CurrencyCounter)).GetComponent<CurrencyCounter>();
            currency.m_Label = Child(currency.gameObject, "Label", typeof(RectTransform), typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
            Set(canvas, "m_CurrencyCounter", currency);
            GameObject tracker = b.Prefab("AlterationTracker", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(AlterationTracker));
            Set(tracker.GetComponent<AlterationTracker>(), "m_AlterationIconMask", Child(tracker, "Mask", typeof(RectTransform), typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>());
            Set(tracker.GetComponent<AlterationTracker>(), "m_AlterationStack", Child(tracker, "Stack", typeof(RectTransform), typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>());
            GameObject afflictions = Child(hud, "Afflictions", typeof(RectTransform));
            // Inactive while the coordinator is added, so it wakes with its tracker prefab set.
            afflictions.SetActive(false);
            AlterationCoordinator coordinator = afflictions.AddComponent<AlterationCoordinator>();
            Set(coordinator, "m_AlterationTrackerPrefab", tracker);
            afflictions.SetActive(true);
            Set(canvas, "m_AfflictionCoordinator", coordinator);

            GameObject intro = Child(inGame, "DungeonIntro", typeof(RectTransform));
            // Inactive until the name label and the three floor entries are set, for the same
            // reason.
            intro.SetActive(false);
            Set(intro.AddComponent<DungeonIntroGUI>(), "m_dungeonName", Child(intro, "Name", typeof(RectTransform), typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>());
            for (int i = 0; i < 3; ++i)
            {
                GameObject floor = Child(intro, "Floor" + i, typeof(RectTransform), typeof(FloorComponent));
                Set(floor.GetComponent<FloorComponent>(), "m_active", Child(floor, "Active"));
                Set(floor.GetComponent<FloorComponent>(), "m_inactive", Child(floor, "Inactive"));
            }
            intro.SetActive(true);
            return ui;
        }

        static T[] Children<T>(Component parent) where T : Component
        {
            // Inactive children are counted too, so a disabled blocker, spawner or trigger is
            // still found.
            return parent.GetComponentsInChildren<T>(true);
        }

        static void AssertNoErrors()
        {
            // Checks GameSceneBuilder's own error list and the player loop's exception count, not
            // s_errors.
            Assert.True(PlayerLoop.ExceptionCount == 0 && GameSceneBuilder.Errors.Count == 0, GameSceneBuilder.ErrorText);
        }

        // ---- jobs ----

        [Fact]
        public void D1_floor_is_built_from_dungeon_data()
        {
            Reset();
            MightyLevel level = CreateLevel();
            Assert.True(level.CurrentFloor.RoomCount > 0, Errors);
            level.ApplyPresetVariation();
            Assert.Equal(level.PresetVariation.CameraBackColor, MightyDataManager.Instance.MainCamera.backgroundColor);

            DungeonInfo dungeon = level.Dungeon;
            MightyFloor floor = level.CurrentFloor;
            Assert.Equal(dungeon.Floors[0].Rooms.Count, floor.RoomCount);
            Assert.Equal(new[] { "Entry", "Arena", "Arena" }, floor.Rooms.Select(r => r.RoomInfo.Name).ToArray());
            // Rooms chained: each entrance meets the last exit, one tile on.
            Assert.True(floor.Rooms[1].transform.position.x > floor.Rooms[0].transform.position.x);
            // Doors only where the floor closes them.
            Assert.Empty(Children<RoomAccessBlocker>(floor.Rooms[0]));
            Assert.Equal(2, Children<RoomAccessBlocker>(floor.Rooms[1]).Length);
            // A spawner per SpawnerInfo, in its room; triggers start the ones they name.
            for (int room = 0; room < floor.RoomCount; ++room)
            {
                MightySpawner[] spawners = Children<MightySpawner>(floor.Rooms[room]);
                Assert.Equal(dungeon.SpawnersNEW.GetFloor(0).GetSpawnerCount(room), spawners.Length);
                Assert.All(spawners, s => Assert.Same(floor.Rooms[room], s.RoomRef));
            }
            // The index follows child order in the room: arenaB is room 1's second spawner,
            // arena2C room 2's first.
            MightySpawner arenaB = Children<MightySpawner>(floor.Rooms[1])[1];
            MightySpawner arena2C = Children<MightySpawner>(floor.Rooms[2])[0];
            GameEventTrigger trigger1 = Children<GameEventTrigger>(floor.Rooms[1]).Single();
            GameEventTrigger trigger2 = Children<GameEventTrigger>(floor.Rooms[2]).Single();
            Assert.Equal(new IGameEvent[] { arenaB }, Get<System.Collections.Generic.List<IGameEvent>>(trigger1, "m_gameEvents"));
            // The second trigger names two spawners, one of them arenaB, which the first trigger
            // names too.
            Assert.Equal(new IGameEvent[] { arena2C, arenaB }, Get<System.Collections.Generic.List<IGameEvent>>(trigger2, "m_gameEvents"));
            // Not the last floor: exit trigger, no boss intro.
            Assert.NotNull(floor.Rooms[2].GetComponentInChildren<FloorTrigger>());
            Assert.Null(floor.GetComponentInChildren<BossIntroTrigger>());
            Assert.Equal(1, level.LandmarksContainer.transform.childCount);
            // One landmark for this floor, placed at (0, 0, 20).
            Assert.Equal(new Vector3(0, 0, 20), level.LandmarksContainer.transform.GetChild(0).position);

            // The last floor: a boss intro on the boss room's entrance.
            level.GoToFloor(1);
            Assert.Equal(2, floor.RoomCount);
            Assert.NotNull(floor.Rooms[1].GetComponentInChildren<BossIntroTrigger>());
            Assert.All(floor.Rooms, r => Assert.Null(r.GetComponentInChildren<FloorTrigger>()));
            Assert.Equal(0, PlayerLoop.ExceptionCount);
        }

        [Fact]
        public void D2_story_dungeon_is_played_from_intro_to_result()
        {
            GameSceneBuilder b = StoryScene();
            // The level's loot: the coin table, its best pack dropped where the boss falls.
            b.LevelPrefab.GetComponent<MightyLevel>().DropDefinitions = new[] { new MightyDropDefinition { DropTableName = "Quest_Arena_Coins" } };
            b.Start();
            AssertNoErrors();
            MightyLevel level = (MightyLevel)b.Game.CurrentLevel;

            // Intro, then play on floor 0; its last room's exit takes the player to floor 1.
            Assert.True(GameSceneBuilder.RunUntil(() => !ControlManager.Instance.Lock, 20f), "intro never ends\n" + GameSceneBuilder.ErrorText);
            Assert.Equal(0, level.CurrentFloorIndex);
            Enter(b, level.CurrentFloor.Rooms[level.CurrentFloor.RoomCount - 1].GetComponentInChildren<FloorTrigger>());
            // Control locks at once, in the same frame as the trigger, before the floor change.
            Assert.True(ControlManager.Instance.Lock);
            Assert.True(GameSceneBuilder.RunUntil(() => level.CurrentFloorIndex == 1 && !ControlManager.Instance.Lock, 20f), "no floor change\n" + GameSceneBuilder.ErrorText);
            AssertNoErrors();

            // The last floor: the boss room's entrance holds the boss intro.
            Assert.Equal(2, level.CurrentFloor.RoomCount);
            Assert.NotNull(level.CurrentFloor.Rooms[1].GetComponentInChildren<BossIntroTrigger>());
            Assert.Single(level.CurrentFloor.Rooms[0].GetComponentsInChildren<ComposedVfx>(true));

            // The boss spawns as the floor starts; the boss intro on the boss room's entrance shows it, then play resumes.
            PlayerLoop.Run(1f);
            Enemy boss = LiveEnemies().Single();
            Enter(b, level.CurrentFloor.Rooms[1].GetComponentInChildren<BossIntroTrigger>());
            Assert.True(ControlManager.Instance.Lock);
            // The back button is enabled again only once the boss intro ends.
            Assert.True(GameSceneBuilder.RunUntil(() => MainProcess.Instance.AndroidBackButton.enabled, 20f), "boss intro never ends\n" + GameSceneBuilder.ErrorText);
            Assert.False(ControlManager.Instance.Lock);
            AssertNoErrors();

            // The boss falls: its room is cleared, the level complete; after the slow-motion ending and the outro the
            // reward pack is kept and saved, and the menu loads.
            int packs = b.Profile.RewardPacks.Count;
            AttackReport report = new AttackReport();
            // A hit of 100 times the boss's HP kills it in one blow.
            boss.GetTargetable().Hit(ActionEffectTypes.Physical, boss.CurrentStats.HP * 100f, false, b.Player.CharacterId, 1f, ref report);
            // 30 s covers the slow-motion ending, the outro and the menu load.
            Assert.True(GameSceneBuilder.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == (int)ScenesIndex.Menu, 30f), "no return to the menu\n" + GameSceneBuilder.ErrorText);
            Assert.Equal(packs + 1, b.Profile.RewardPacks.Count);
            RewardPack pack = b.Profile.RewardPacks[packs];
            Assert.True(pack.Resources.SoftCurrency > 0);
            // Loading a fresh profile from the save shows the new pack was written, not only kept
            // in memory.
            Assert.Equal(packs + 1, SaveManager.Instance.loadSavable(new MightyPlayerProfile()).RewardPacks.Count);
            AssertNoErrors();
        }
    
        [Fact]
        public void D3_waves_spawn_in_turn_doors_close_on_the_player_and_open_when_the_room_is_cleared()
        {
            GameSceneBuilder b = StoryScene().Start();
            Assert.True(GameSceneBuilder.RunUntil(() => !ControlManager.Instance.Lock, 20f), "intro never ends\n" + GameSceneBuilder.ErrorText);
            // The arena's own crate waves are tracked done at once: the room is clear before the player comes.
            MightyRoom room = b.Game.CurrentLevel.CurrentFloor.Rooms[1];
            // The arena's crate spawners leave the room within 5 s, so the count below starts from
            // the added skeleton spawner alone.
            Assert.True(GameSceneBuilder.RunUntil(() => !room.HasSpawner(), 5f));

            // A skeleton spawner in the arena, as MightyLevel places one: two skeletons, then one.
            MightySpawner spawner = UnityEngine.Object.Instantiate(MightyDataManager.Instance.SpawnerPrefab).GetComponent<MightySpawner>();
            spawner.Reset(Resources.Load<SpawnerInfo>(Dungeon + "Spawners/Arena_Skeletons"), room, true);
            // The room counts the spawner, and its doors stay closed until the spawner leaves.
            room.AddSpawner();
            // One frame brings out the first skeleton; half a second later both skeletons of the
            // first wave are up.
            PlayerLoop.Step();
            Assert.Single(LiveEnemies());
            PlayerLoop.Run(0.5f);
            Enemy[] first = LiveEnemies();
            Assert.Equal(2, first.Length);

            // The player walks in: the doors close behind.
            Assert.False(room.AreDoorsClosed());
            // The centre of the room's local bounds, turned into world space, puts the player
            // inside the room.
            b.Player.transform.position = room.transform.TransformPoint(room.LocalBounds.center);
            PlayerLoop.Step();
            Assert.True(room.AreDoorsClosed());

            // The next wave waits for the last one's foes to fall.
            PlayerLoop.Run(1f);
            // A second of waiting brings no new foes while the first wave still stands.
            Assert.Equal(first, LiveEnemies());
            AttackReport report = new AttackReport();
            first[0].GetTargetable().Hit(ActionEffectTypes.Physical, first[0].CurrentStats.HP * 100f, false, b.Player.CharacterId, 1f, ref report);
            PlayerLoop.Run(1f);
            Assert.Equal(new[] { first[1] }, LiveEnemies());
            first[1].GetTargetable().Hit(ActionEffectTypes.Physical, first[1].CurrentStats.HP * 100f, false, b.Player.CharacterId, 1f, ref report);
            // The second wave is one skeleton not from the first wave.
            Assert.True(GameSceneBuilder.RunUntil(() => LiveEnemies().Length == 1 && !first.Contains(LiveEnemies()[0]), 2f), "no second wave");
            Enemy last = LiveEnemies()[0];

            // The last foe falls: the spawner leaves the room, the doors open.
            Assert.True(room.AreDoorsClosed());
            last.GetTargetable().Hit(ActionEffectTypes.Physical, last.CurrentStats.HP * 100f, false, b.Player.CharacterId, 1f, ref report);
            Assert.True(GameSceneBuilder.RunUntil(() => !room.HasSpawner() && !room.AreDoorsClosed(), 5f), "the room never opens");
            AssertNoErrors();
        }

        [Fact]
        public void D4_floor_triggers_start_their_spawners_once()
        {
            GameSceneBuilder b = StoryScene().Start();
            Assert.True(GameSceneBuilder.RunUntil(() => !ControlManager.Instance.Lock, 20f), "intro never ends\n" + GameSceneBuilder.ErrorText);
            MightyFloor floor = b.Game.CurrentLevel.CurrentFloor;
            MightySpawner arenaB = Children<MightySpawner>(floor.Rooms[1])[1];
            MightySpawner arena2C = Children<MightySpawner>(floor.Rooms[2])[0];
            GameEventTrigger trigger1 = Children<GameEventTrigger>(floor.Rooms[1]).Single();
            GameEventTrigger trigger2 = Children<GameEventTrigger>(floor.Rooms[2]).Single();
            Assert.False(Get<bool>(arenaB, "m_isStarted"));

            Enter(b, trigger1);
            Assert.True(Get<bool>(arenaB, "m_isStarted"));
            // A trigger turns itself off after firing, so it cannot fire twice.
            Assert.False(trigger1.gameObject.activeSelf);
            // The second trigger starts its own spawner; the one already started is not started again.
            int room1Spawners = Get<int>(floor.Rooms[1], "m_nbSpawners");
            Enter(b, trigger2);
            Assert.Equal(room1Spawners, Get<int>(floor.Rooms[1], "m_nbSpawners"));
            Assert.True(Get<bool>(arena2C, "m_isStarted"));
            Assert.False(trigger2.gameObject.activeSelf);
            AssertNoErrors();
        }

        [Fact]
        public void D5_pause_resume_retry_and_home()
        {
            GameSceneBuilder b = StoryScene();
            // The pause screen goes on the UI prefab before Start, so the game instantiates it
            // with the rest.
            Child(b.UIPrefab, "Pause", typeof(RectTransform), typeof(CanvasGroup), typeof(StoryPauseUI));
            b.Start();
            // The story HUD hands the pause screen its loot cards.
            UnityEngine.Object.FindObjectOfType<StoryPauseUI>().SetMightyCardList(new System.Collections.Generic.List<MightyCard>());
            Assert.True(GameSceneBuilder.RunUntil(() => !ControlManager.Instance.Lock, 20f), "intro never ends\n" + GameSceneBuilder.ErrorText);
            MightyUIManager ui = UnityEngine.Object.FindObjectOfType<MightyUIManager>();
            EmptyMightyLevel level = b.Game.CurrentLevel;

            // On floor 1, hurt and with some loot.
            Enter(b, level.CurrentFloor.Rooms[level.CurrentFloor.RoomCount - 1].GetComponentInChildren<FloorTrigger>());
            Assert.True(GameSceneBuilder.RunUntil(() => level.CurrentFloorIndex == 1 && !ControlManager.Instance.Lock, 20f), "no floor change\n" + GameSceneBuilder.ErrorText);
            AttackReport report = new AttackReport();
            // Half the player's base HP, so the player lives but is hurt; 50 soft currency gives
            // the run some loot.
            b.Player.GetTargetable().Hit(ActionEffectTypes.Physical, b.Player.BaseStats.HP * 0.5f, false, 0, 1f, ref report);
            WelroLorSystem.Instance.RewardPack.RewardCurrency(MightyCurrencyType.Soft, 50);

            ui.PauseButtonPressed();
            // The time scale drops at once; control locks only after the next frame.
            Assert.Equal(0f, Time.timeScale);
            PlayerLoop.Step();
            Assert.True(ControlManager.Instance.Lock);
            ui.ResumeButtonPressed();
            Assert.Equal(1f, Time.timeScale);
            PlayerLoop.Step();
            Assert.False(ControlManager.Instance.Lock);

            // Retry: floor 0 again, full health, no loot.
            ui.PauseButtonPressed();
            ui.RetryButtonPressed();
            // The wait includes the time scale, since a retry from pause must also end the pause.
            Assert.True(GameSceneBuilder.RunUntil(() => level.CurrentFloorIndex == 0 && !ControlManager.Instance.Lock && Time.timeScale == 1f, 20f), "the retry never resumed\n" + GameSceneBuilder.ErrorText);
            Assert.Equal(b.Player.BaseStats.HP, b.Player.CurrentStats.HP);
            Assert.True(WelroLorSystem.Instance.RewardPack.IsEmpty);

            // Home: the menu loads.
            ui.PauseButtonPressed();
            ui.HomeButtonPressed();
            Assert.True(GameSceneBuilder.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == (int)ScenesIndex.Menu, 10f), "no return to the menu\n" + GameSceneBuilder.ErrorText);
            AssertNoErrors();
        }

        [Fact]
        public void D6_a_revive_costs_its_packs_price_and_restores_full_health()
        {
            GameSceneBuilder b = StoryScene();
            EmptyShopPack revive = ScriptableObject.CreateInstance<EmptyShopPack>();
            // One revive pack at 10 hard currency.
            revive.m_prices = new[] { new ShopPackPrice { Currency = ShopPackCurrency.HC, Amount = 10 } };
            Set(b.GameSystemPrefab.GetComponent<MightyStoryGameSystem>(), "m_revivesAvailable", new System.Collections.Generic.List<EmptyShopPack> { revive });
            b.Start();
            // The app started from its first scene, not in this one: revives are sold, not free.
            Set(MainProcess.Instance, "_isNormalFlow", true);
            Assert.True(GameSceneBuilder.RunUntil(() => !ControlManager.Instance.Lock, 20f), "intro never ends\n" + GameSceneBuilder.ErrorText);
            // Adding 25 keeps the balance at least 10, so the uint subtraction below cannot wrap:
            // 25 becomes 15 with nothing before.
            b.Profile.Resources.AddCurrency(MightyCurrencyType.Hard, 25);
            uint hard = b.Profile.Resources.HardCurrency;

            // Death: the revive screen pauses the game.
            AttackReport report = new AttackReport();
            b.Player.GetTargetable().Hit(ActionEffectTypes.Physical, b.Player.BaseStats.HP * 100f, false, 0, 1f, ref report);
            Assert.True(GameSceneBuilder.RunUntil(() => Time.timeScale == 0f, 5f), "the revive screen never opened\n" + GameSceneBuilder.ErrorText);
            MightyUIManager ui = UnityEngine.Object.FindObjectOfType<MightyUIManager>();
            Assert.True(ui.CanRevive());

            ui.ReviveButtonPressed();
            Assert.Equal(hard - 10, b.Profile.Resources.HardCurrency);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(b.Player.BaseStats.HP, b.Player.CurrentStats.HP);
            // The one pack is used: no second revive.
            Assert.True(GameSceneBuilder.RunUntil(() => !b.Player.IsDying, 2f), "the revive never ended");
            b.Player.GetTargetable().Hit(ActionEffectTypes.Physical, b.Player.BaseStats.HP * 100f, false, 0, 1f, ref report);
            Assert.True(GameSceneBuilder.RunUntil(() => Time.timeScale == 0f, 5f), "the revive screen never opened\n" + GameSceneBuilder.ErrorText);
            Assert.False(ui.CanRevive());
            AssertNoErrors();
        }

        /// <summary>
        /// Quest 0 first win, quest 1 first win, and quest 0 won again after it was completed.
        /// </summary>
        [Theory]
        [InlineData(0, false)]
        [InlineData(1, false)]
        [InlineData(0, true)]
        public void D8_a_first_win_unlocks_the_next_quest_castle_and_difficulty(int questIndex, bool replay)
        {
            GameSceneBuilder b = StoryScene();
            CastleData castleA = b.GlobalData.StoryData.CastleList[0];
            LevelDescriptor played = new LevelDescriptor(GameModes.Story, castleA, (byte)questIndex, StoryCastleDifficulty.NORMAL);
            played.Quest = null;
            b.Profile.LevelDescriptor = played;
            b.Profile.UnlockStoryQuest("castle-a", StoryCastleDifficulty.NORMAL, questIndex);
            if (replay)
            {
                b.Profile.CompleteStoryQuest("castle-a", StoryCastleDifficulty.NORMAL, questIndex);
            }
            b.Start();
            Assert.True(GameSceneBuilder.RunUntil(() => !ControlManager.Instance.Lock, 20f), "intro never ends\n" + GameSceneBuilder.ErrorText);

            // The end-game signal stands for the win; one frame is enough for the profile to
            // record it.
            b.Game.SetSignal(GameSignals.PrepareEndGame);
            PlayerLoop.Step();
            Assert.True(b.Profile.IsStoryQuestCompleted("castle-a", StoryCastleDifficulty.NORMAL, questIndex));
            // Quest 0 opens quest 1; the castle's last quest opens the next castle and the castle's next difficulty.
            Assert.Equal(!replay || questIndex == 1, b.Profile.IsStoryQuestUnlocked("castle-a", StoryCastleDifficulty.NORMAL, 1));
            // Only a first win of quest 1 opens castle B and castle A's hard difficulty.
            bool castleDone = !replay && questIndex == 1;
            Assert.Equal(castleDone, b.Profile.IsStoryCastleUnlocked("castle-b") && b.Profile.IsStoryQuestUnlocked("castle-b", StoryCastleDifficulty.NORMAL, 0));
            Assert.Equal(castleDone, b.Profile.IsStoryQuestUnlocked("castle-a", StoryCastleDifficulty.HARD, 0));
            AssertNoErrors();
        }
    }
}
