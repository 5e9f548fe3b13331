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
            RiftGameCanvas rift = hud.AddComponent<RiftGameCanvas>();
            foreach (string field in new[] { "m_SkillButtonGroupPrefab", "m_skillButtonGroupBaseTransform", "m_PlayerHealthBar", "m_CurrencyCounter", "m_AfflictionCoordinator" })
            {
                Set(rift, field, Get<object>(story, field));
            }
            UnityEngine.Object.DestroyImmediate(story);
            RiftProgressBar bar = Child(hud, "RiftBar", typeof(RectTransform), typeof(RiftProgressBar)).GetComponent<RiftProgressBar>();
            foreach (string name in new[] { "Completion", "Timer" })
            {
                ProgressBar progress = Child(bar.gameObject, name, typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(ProgressBar)).GetComponent<ProgressBar>();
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
            return Get<object>(Get<object>(b.Game, "m_gameModeFSM"), "m_CurrentState").GetType().Name;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void D7_a_rift_run_is_won_on_its_kills_and_lost_on_timeout(bool kill)
        {
            GameSceneBuilder b = RiftScene();
            b.LevelPrefab.GetComponent<MightyLevel>().DropDefinitions = new[] { new MightyDropDefinition { DropTableName = "Quest_Arena_Coins" } };
            b.Start();
            AssertNoErrors();
            MightyRiftGameSystem system = (MightyRiftGameSystem)WelroLorSystem.Instance;
            Assert.True(GameSceneBuilder.RunUntil(() => ModeState(b) == "RiftGameplayState", 20f), "no gameplay\n" + GameSceneBuilder.ErrorText);
            Assert.NotEmpty(Children<SkillButton>(UnityEngine.Object.FindObjectOfType<RiftGameCanvas>()));

            // The dungeon's enemy count: each non-summoned enemy's death counts toward completion.
            Set(b.Game.CurrentLevel.Dungeon, "m_EnemyCount", 2u);
            system.ResetDefeatedEnemyCount();
            if (kill)
            {
                system.GameEvent.OnEnemyDeath(null, true);
                system.GameEvent.OnEnemyDeath(null, false);
                system.GameEvent.OnEnemyDeath(null, false);
            }
            Assert.True(GameSceneBuilder.RunUntil(() => ModeState(b) == "RiftOutroState", 60f), "no outro\n" + GameSceneBuilder.ErrorText);
            Assert.Equal(kill ? 1f : 0f, system.CompletionProgress);
            Assert.Equal(kill, system.TimerProgress < 1f);
            AssertNoErrors();
        }
        [Fact]
        public void D9_the_tutorial_game_resets_the_profile_and_sets_the_first_dungeon()
        {
            GameSceneBuilder b = StoryScene(GameModes.Tutorial);
            // A profile that finished every tutorial.
            b.Profile.TutorialProgression.Initialize();
            for (TutorialPrimary t = TutorialPrimary.FirstDungeon; t < TutorialPrimary.Count; ++t)
            {
                b.Profile.TutorialProgression.CompleteTutorial(t);
            }

            new GameObject("MightyCardData").AddComponent<MightyCardData>();
            new GameObject("MightyTutorialManager").AddComponent<MightyTutorialManager>();

            // GameSceneBuilder.Start's scene with the tutorial game in place of the base game.
            GameObject threeC = b.Prefab("3C");
            WelroLorEntitiesManager entities = Child(threeC, "Entities", typeof(BehaviorDesigner.Runtime.BehaviorManager), typeof(WelroLorEntitiesManager)).GetComponent<WelroLorEntitiesManager>();
            Child(threeC, "Camera", typeof(Camera), typeof(MightyCameraManager)).tag = "MainCamera";
            threeC.AddComponent<Mighty3CManager>();
            MightyPoolManager pools = new MightyPoolManager();
            pools.m_poolData = new System.Collections.Generic.List<MightyPoolData>(b.Pools);
            Set(entities, "m_poolManager", pools);
            Set(entities, "m_playerPrefab", b.PlayerPrefab);
            entities.m_gamePlayerCommonAfflictionLiabilities = new AfflictionLiabilitiesComponent();
            GameObject go = new GameObject("MightyTutorialGame");
            go.SetActive(false);
            MightyTutorialGame game = go.AddComponent<MightyTutorialGame>();
            Set(game, "m_gameMode", GameModes.Tutorial);
            Set(game, "m_3CPrefab", threeC);
            Set(game, "m_levelPrefab", b.LevelPrefab);
            Set(game, "m_UIPrefab", b.UIPrefab);
            Set(game, "m_gameSystemPrefab", b.GameSystemPrefab);
            Set(game, "m_tutorialProfileData", Resources.Load<GameObject>("GlobalData/DefaultPlayerProfile"));
            b.DataManager.DungeonAudioSourcesPrefab.GetComponent<DungeonAudio>().enabled = false;
            go.SetActive(true);
            PlayerLoop.Step();

            // The tutorial profile replaced the finished one; the first dungeon's castle is open and its level is loaded.
            // (Tutorials/FirstDungeonQuest names no dungeon yet, so the level itself fails to load: not checked here.)
            Assert.DoesNotContain("MightyTutorialGame.Awake", GameSceneBuilder.ErrorText);
            MightyTutorialsData data = MightyTutorialManager.Instance.TutorialsData;
            Assert.Equal(TutorialPrimary.FirstDungeon, b.Profile.TutorialProgression.GetNextPrimaryTutorial());
            Assert.True(b.Profile.IsStoryCastleUnlocked(data.Primary_FirstDungeon.Castle.CastleId), GameSceneBuilder.ErrorText);
            Assert.Equal(GameModes.Tutorial, b.GlobalData.CurrentLevelDesc.GameMode);
            Assert.Same(data.Primary_FirstDungeon.Castle, b.GlobalData.CurrentLevelDesc.CastleData);
        }
    }
}
