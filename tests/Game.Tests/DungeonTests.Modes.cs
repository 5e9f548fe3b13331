using Rendavio;
using UnityEngine;
using WelroLor;
using Xunit;
using static Game.Tests.GameSceneBuilder;

namespace Game.Tests
{
    /// <summary>Dungeon jobs played in the other modes: the rift (timed) run and the tutorial's first dungeon.</summary>
    public partial class DungeonTests
    {
        /// <summary>
        /// The rift game scene: the story scene with the rift HUD (RiftGameCanvas and its progress bar in place of
        /// the GameCanvas) and the rift game system (its drop manager and distributor).
        /// </summary>
        static GameSceneBuilder RiftScene()
        {
            GameSceneBuilder b = StoryScene(GameModes.Rift);
            GameCanvas story = b.UIPrefab.GetComponentInChildren<GameCanvas>(true);
            GameObject hud = story.gameObject;
            // The rift canvas goes on the same HUD object, and the five serialized references are
            // copied over before the story canvas is removed, since they are read from that
            // component.
            RiftGameCanvas rift = hud.AddComponent<RiftGameCanvas>();
            foreach (string field in new[] { "m_SkillButtonGroupPrefab", "m_skillButtonGroupBaseTransform", "m_PlayerHealthBar", "m_CurrencyCounter", "m_AfflictionCoordinator" })
            {
                Set(rift, field, Get<object>(story, field));
            }
            // DestroyImmediate, unlike Destroy, removes the story canvas at once, so the built UI
            // prefab holds only the rift canvas.
            UnityEngine.Object.DestroyImmediate(story);
            // The bar's field names are built from each child's name: "Completion" fills
            // m_CompletionProgressBar and m_CompletionIcon, and "Timer" fills m_TimerProgressBar
            // and m_TimerIcon. A child name that doesn't match a serialized field breaks Set.
            RiftProgressBar bar = Child(hud, "RiftBar", typeof(RectTransform), typeof(RiftProgressBar)).GetComponent<RiftProgressBar>();
            foreach (string name in new[] { "Completion", "Timer" })
            {
                ProgressBar progress = Child(bar.gameObject, name, typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(ProgressBar)).GetComponent<ProgressBar>();
                // AddComponent leaves m_Image unassigned, so the bar is pointed at its own Image
                // here.
                progress.m_Image = progress.GetComponent<UnityEngine.UI.Image>();
                Set(bar, "m_" + name + "ProgressBar", progress);
                Set(bar, "m_" + name + "Icon", Child(bar.gameObject, name + "Icon", typeof(RectTransform)).GetComponent<RectTransform>());
            }
            Set(rift, "m_RiftProgressBar", bar);

            GameObject system = b.Prefab("RiftSystem", typeof(MightyRiftGameSystem));
            RiftDropManager drops = new RiftDropManager();
            Set(drops, "m_dropDistributor", new DropDistributor());
            Set(system.GetComponent<MightyRiftGameSystem>(), "m_dropManager", drops);
            Set(system.GetComponent<MightyRiftGameSystem>(), "m_rewardSource", Resources.Load<RewardSource>(Dungeon + "Story/StoryRewards"));
            b.GameSystemPrefab = system;
            return b;
        }

        static string ModeState(GameSceneBuilder b)
        {
            // Compared by the state's type name ("RiftGameplayState", "RiftOutroState"), so
            // renaming a state class breaks these waits.
            return Get<object>(Get<object>(b.Game, "m_gameModeFSM"), "m_CurrentState").GetType().Name;
        }

        /// <summary>
        /// (kill, death): a win on kills, a loss on timeout, and a death. The death case returns
        /// before kill is read.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, false)]
        [InlineData(false, true)]
        public void D7_a_rift_run_is_won_on_its_kills_lost_on_timeout_and_left_after_a_death(bool kill, bool death)
        {
            GameSceneBuilder b = RiftScene();
            b.LevelPrefab.GetComponent<MightyLevel>().DropDefinitions = new[] { new MightyDropDefinition { DropTableName = "Quest_Arena_Coins" } };
            Child(b.UIPrefab, "Pause", typeof(RectTransform), typeof(CanvasGroup), typeof(StoryPauseUI));
            b.Start();
            AssertNoErrors();
            // The cast throws if the rift system prefab was not the one instantiated.
            MightyRiftGameSystem system = (MightyRiftGameSystem)WelroLorSystem.Instance;
            Assert.True(GameSceneBuilder.RunUntil(() => ModeState(b) == "RiftGameplayState", 20f), "no gameplay\n" + GameSceneBuilder.ErrorText);
            // Skill buttons under the rift canvas show that the copied m_SkillButtonGroupPrefab
            // reference took effect.
            Assert.NotEmpty(Children<SkillButton>(UnityEngine.Object.FindObjectOfType<RiftGameCanvas>()));

            // The dungeon's enemy count: each non-summoned enemy's death counts toward completion.
            Set(b.Game.CurrentLevel.Dungeon, "m_EnemyCount", 2u);
            // Reset after the count is changed, so completion is measured from zero against 2.
            system.ResetDefeatedEnemyCount();
            if (death)
            {
                // The app started from its first scene: revives are sold, and a rift sells none. The player dies, is
                // not revived, and leaves for the menu.
                Set(MainProcess.Instance, "_isNormalFlow", true);
                AttackReport report = new AttackReport();
                // HP × 100 makes the hit well beyond the player's health whatever the defence.
                b.Player.GetTargetable().Hit(ActionEffectTypes.Physical, b.Player.BaseStats.HP * 100f, false, 0, 1f, ref report);
                // A time scale of 0 is the sign that the revive screen is up.
                Assert.True(GameSceneBuilder.RunUntil(() => Time.timeScale == 0f, 5f), "the revive screen never opened\n" + GameSceneBuilder.ErrorText);
                MightyUIManager ui = UnityEngine.Object.FindObjectOfType<MightyUIManager>();
                Assert.False(ui.CanRevive());
                // Pressing revive while CanRevive is false must leave the player dead and the game
                // paused.
                ui.ReviveButtonPressed();
                Assert.False(b.Player.IsAlive());
                Assert.Equal(0f, Time.timeScale);
                ui.HomeButtonPressed();
                Assert.True(GameSceneBuilder.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == (int)ScenesIndex.Menu, 10f), "no return to the menu\n" + GameSceneBuilder.ErrorText);
                AssertNoErrors();
                return;
            }
            if (kill)
            {
                // With an enemy count of 2, these three reported deaths must leave
                // CompletionProgress at exactly 1, as asserted below.
                EnemyData skeleton = Resources.Load<EnemyData>("Data/Enemies/EnemiesData/SoldierSkeleton");
                system.GameEvent.OnEnemyDeath(skeleton, true);
                system.GameEvent.OnEnemyDeath(skeleton, false);
                system.GameEvent.OnEnemyDeath(skeleton, false);
            }
            // In the timeout case the outro comes only from the timer, so this 60 s wait must
            // outlast the rift's time limit.
            Assert.True(GameSceneBuilder.RunUntil(() => ModeState(b) == "RiftOutroState", 60f), "no outro\n" + GameSceneBuilder.ErrorText);
            Assert.Equal(kill ? 1f : 0f, system.CompletionProgress);
            // A win ends the run before the timer fills; a timeout leaves it full.
            Assert.Equal(kill, system.TimerProgress < 1f);
            AssertNoErrors();
        }
        /// <summary>The running tutorial's state (its FSM's state number).</summary>
        static int TutorialState()
        {
            MightyTutorial tutorial = Get<MightyTutorial>(MightyTutorialManager.Instance, "m_tutorial");
            // -1 while no tutorial runs.
            return tutorial == null ? -1 : Get<FlexibleFSM>(tutorial, "m_FSM").State;
        }

        [Fact]
        public void D9_the_tutorial_first_dungeon_is_played_to_its_completion()
        {
            GameSceneBuilder b = StoryScene(GameModes.Tutorial);
            // A profile that finished every tutorial.
            b.Profile.TutorialProgression.Initialize();
            // Every primary from FirstDungeon up to Count is marked done, so that FirstDungeon
            // coming back as next below can only mean the profile was replaced.
            for (TutorialPrimary t = TutorialPrimary.FirstDungeon; t < TutorialPrimary.Count; ++t)
            {
                b.Profile.TutorialProgression.CompleteTutorial(t);
            }

            new GameObject("MightyCardData").AddComponent<MightyCardData>();
            new GameObject("MightyTutorialManager").AddComponent<MightyTutorialManager>();
            // The Loading scene's part: the quest's preset variation is the one loaded.
            object loaded = System.Activator.CreateInstance(typeof(MightyAssetBundleManager).GetNestedType("LoadedPresetVariation", System.Reflection.BindingFlags.NonPublic));
            Set(loaded, "variation", Resources.Load<PresetVariationInfo>(Dungeon + "Preset/TestVariation"));
            Set(MightyAssetBundleManager.Instance, "currentlyLoadedVariation", loaded);

            // GameSceneBuilder.Start's scene with the tutorial game in place of the base game.
            GameObject threeC = b.Prefab("3C");
            WelroLorEntitiesManager entities = Child(threeC, "Entities", typeof(BehaviorDesigner.Runtime.BehaviorManager), typeof(WelroLorEntitiesManager)).GetComponent<WelroLorEntitiesManager>();
            // The tag is what lets Camera.main find this camera.
            Child(threeC, "Camera", typeof(Camera), typeof(MightyCameraManager)).tag = "MainCamera";
            threeC.AddComponent<Mighty3CManager>();
            MightyPoolManager pools = new MightyPoolManager();
            // A copy of the builder's pool list is handed to the manager.
            pools.m_poolData = new System.Collections.Generic.List<MightyPoolData>(b.Pools);
            Set(entities, "m_poolManager", pools);
            Set(entities, "m_playerPrefab", b.PlayerPrefab);
            entities.m_gamePlayerCommonAfflictionLiabilities = new AfflictionLiabilitiesComponent();
            GameObject go = new GameObject("MightyTutorialGame");
            // Inactive before AddComponent, so Awake waits until every field below is set. The
            // activation inside the try runs it.
            go.SetActive(false);
            MightyTutorialGame game = go.AddComponent<MightyTutorialGame>();
            Set(game, "m_gameMode", GameModes.Tutorial);
            Set(game, "m_3CPrefab", threeC);
            Set(game, "m_levelPrefab", b.LevelPrefab);
            // The tutorial UI: its pause button, thumb and tap pointers, revive price and introduction panel.
            GameObject ui = UIPrefab(b, typeof(MightyTutorialUIManager));
            MightyTutorialUIManager tutorialUI = ui.GetComponent<MightyTutorialUIManager>();
            Set(tutorialUI, "m_pauseButton", Child(ui, "Pause", typeof(RectTransform), typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>());
            Set(tutorialUI, "m_thumbHandler", ui.GetComponentInChildren<ThumbHandler>(true));
            Set(tutorialUI, "m_thumbHandlerPointer", Child(ui, "ThumbPointer", typeof(RectTransform)).GetComponent<RectTransform>());
            Set(tutorialUI, "m_tapPointer", Child(ui, "TapPointer", typeof(RectTransform), typeof(ParticleSystem)).GetComponent<RectTransform>());
            Set(tutorialUI, "m_revivePriceText", Child(ui, "RevivePrice", typeof(RectTransform), typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>());
            Child(ui.GetComponentInChildren<InGameUI>(true).gameObject, "TutorialIntroduction", typeof(RectTransform), typeof(CanvasGroup), typeof(TutorialIntroductionUI));
            Set(game, "m_UIPrefab", ui);
            // The tutorial game system and its skill: a strike with a timed cooldown.
            GameObject system = GameSystemPrefab(b, typeof(MightyTutorialGameSystem));
            MightyActionData strike = GameSceneBuilder.Action(GameSceneBuilder.TargetForm(TargetTypes.Target), GameSceneBuilder.Attack(1f), (ActionAnimationAlias)20, CooldownType.Timer, 1f);
            SkillData skill = GameSceneBuilder.Asset<SkillData>("Name", "Strike", "Guid", "skill-whirlwind", "m_action", strike);
            Set(system.GetComponent<MightyTutorialGameSystem>(), "m_tutorialSkill", skill);
            Set(game, "m_gameSystemPrefab", system);
            // The tutorial profile: a new profile holding the scene's sword.
            GameObject tutorialProfile = b.Prefab("TutorialProfile", typeof(DefaultPlayerProfileHolder));
            MightyPlayerProfile starter = new MightyPlayerProfile();
            // The starter profile gets the same sword instance as the scene profile, added to its
            // stash before it is equipped.
            Gear sword = b.Profile.Stash.GetEquippedGear(GearSlot.MainHand);
            starter.Stash.AddStuffToStash(sword);
            starter.Stash.EquipStuff(sword);
            Set(tutorialProfile.GetComponent<DefaultPlayerProfileHolder>(), "DefaultPlayerProfile", starter);
            Set(game, "m_tutorialProfileData", tutorialProfile);
            // Disabled on the prefab, so the dungeon audio does not run in this test.
            b.DataManager.DungeonAudioSourcesPrefab.GetComponent<DungeonAudio>().enabled = false;
            // The dungeon's skeletons target the hero and prepare their attack while alive.
            Enemy skeleton = Prefab("Prefabs/Skeleton").GetComponent<Enemy>();
            // Kept so that the finally block can restore the shared prefab's behaviour for the
            // other tests.
            BehaviorDesigner.Runtime.ExternalBehaviorTree standing = skeleton.m_behaviour;
            SharedCommandsReceiver receiver = GameSceneBuilder.Shared<SharedCommandsReceiver>("commandsReceiver");
            // Alive, the skeleton targets the hero and prepares a basic attack with a 30 s
            // precharge and loop; otherwise it dies.
            skeleton.m_behaviour = GameSceneBuilder.Tree(new BehaviorDesigner.Runtime.Tasks.Selector()
                .AddChild(new BehaviorDesigner.Runtime.Tasks.Sequence()
                    .AddChild(new IsAlive())
                    .AddChild(new Target { m_targetType = TargetTypes.Enemy, m_commandReceiver = receiver })
                    .AddChild(new PrepareAction { m_actionType = PrepareActionType.BasicAttack, m_skillIndex = 0, m_prechargeDuration = 30f, m_loopDuration = 30f, m_commandsReceiver = receiver }))
                .AddChild(new Death { m_commandReceiver = receiver }));
            try
            {
                go.SetActive(true);
                // Activation ran Awake; one step runs Start and the first frame.
                PlayerLoop.Step();
                // Set only after the frame, once the game and the entities manager exist.
                b.Game = game;
                b.Entities = WelroLorEntitiesManager.Instance;

                // The tutorial profile replaced the finished one; the first dungeon's castle is open and its level is loaded.
                Assert.DoesNotContain("MightyTutorialGame.Awake", GameSceneBuilder.ErrorText);
                MightyTutorialsData data = MightyTutorialManager.Instance.TutorialsData;
                // FirstDungeon is next again even though every tutorial was completed above: the
                // tutorial profile replaced the finished one.
                Assert.Equal(TutorialPrimary.FirstDungeon, b.Profile.TutorialProgression.GetNextPrimaryTutorial());
                Assert.True(b.Profile.IsStoryCastleUnlocked(data.Primary_FirstDungeon.Castle.CastleId), GameSceneBuilder.ErrorText);
                Assert.Equal(GameModes.Tutorial, b.GlobalData.CurrentLevelDesc.GameMode);
                Assert.Same(data.Primary_FirstDungeon.Castle, b.GlobalData.CurrentLevelDesc.CastleData);
                // The equipped skill is the system's m_tutorialSkill.
                Assert.Same(skill, b.Profile.EquippedSkills[0]);
                AssertNoErrors();
                MightyLevel level = (MightyLevel)game.CurrentLevel;
                Assert.Equal("FirstDungeon", level.Dungeon.name);

                // After the intros the first enemy targets the hero: the tutorial waits for the second floor.
                Assert.True(GameSceneBuilder.RunUntil(() => TutorialState() == 5, 20f), "state " + TutorialState() + "\n" + GameSceneBuilder.ErrorText);
                Enter(b, level.CurrentFloor.Rooms[level.CurrentFloor.RoomCount - 1].GetComponentInChildren<FloorTrigger>());
                // On the second floor the skill is full: the tutorial waits for its use, then for the last floor.
                Assert.True(GameSceneBuilder.RunUntil(() => TutorialState() == 8, 20f), "state " + TutorialState() + "\n" + GameSceneBuilder.ErrorText);
                Object.FindObjectOfType<SkillButtonGroup>().SkillButtons[0].TryCastSkill();
                // Asserted without stepping a frame: the cast moves the tutorial on at once.
                Assert.Equal(10, TutorialState());
                // Input must unlock before the next floor's trigger is entered.
                Assert.True(GameSceneBuilder.RunUntil(() => !ControlManager.Instance.Lock, 20f), GameSceneBuilder.ErrorText);
                Enter(b, level.CurrentFloor.Rooms[level.CurrentFloor.RoomCount - 1].GetComponentInChildren<FloorTrigger>());
                // On the last floor the boss prepares its attack: the dodge prompt plays, then the tutorial waits for the end.
                Assert.True(GameSceneBuilder.RunUntil(() => TutorialState() == 13, 20f), "state " + TutorialState() + "\n" + GameSceneBuilder.ErrorText);
                // Index 2 is the third floor.
                Assert.Equal(2, level.CurrentFloorIndex);

                // The boss falls: after the outro the first dungeon is completed and saved.
                Enemy boss = (Enemy)WelroLorEntitiesManager.Instance.GetCharacter(data.Primary_FirstDungeon.BossId);
                AttackReport report = new AttackReport();
                // The player's CharacterId is passed as the attacker, so the boss's death is
                // credited to the hero.
                boss.GetTargetable().Hit(ActionEffectTypes.Physical, boss.CurrentStats.HP * 100f, false, b.Player.CharacterId, 1f, ref report);
                Assert.True(GameSceneBuilder.RunUntil(() => b.Profile.TutorialProgression.IsTutorialCompleted(TutorialPrimary.FirstDungeon), 30f), "state " + TutorialState() + "\n" + GameSceneBuilder.ErrorText);
                // Read back from the save into a fresh profile, so this checks what was saved
                // rather than the profile in memory.
                Assert.Equal(TutorialPrimary.FirstDungeonRewards, SaveManager.Instance.loadSavable(new MightyPlayerProfile()).TutorialProgression.GetNextPrimaryTutorial());
                AssertNoErrors();
            }
            finally
            {
                // Restored even on failure, because the prefab asset is shared by later tests.
                skeleton.m_behaviour = standing;
            }
        }
    }
}
