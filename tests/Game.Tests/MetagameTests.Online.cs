using System;
using System.Collections.Generic;
using System.Reflection;
using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;
using Rendavio.Online.OMS;
using SimpleJSON;
using UnityEngine;
using WelroLor;
using Xunit;
using static Game.Tests.GameSceneBuilder;

namespace Game.Tests
{
    /// <summary>
    /// Metagame jobs: props broken for loot, the tutorial, the online profile, tracking.
    /// </summary>
    public partial class MetagameTests
    {
        /// <summary>
        /// A chest prefab as the level's presets hold it: targetable, collider, opening animator whose
        /// "Open" state carries the drop (percentage) and end (complete) notifiers, a skinned mesh, fade material.
        /// </summary>
        static GameObject ChestPrefab(GameSceneBuilder b)
        {
            GameObject chest = b.Prefab("Chest", typeof(BoxCollider), typeof(Animator), typeof(Targetable), typeof(GameplayElement), typeof(ChestProp));
            chest.GetComponent<GameplayElement>().ElementType = GameplayElementType.Chest;
            GameSceneBuilder.Child(chest, "Mesh", typeof(SkinnedMeshRenderer));
            RuntimeAnimatorController opening = new RuntimeAnimatorController();
            opening.AddState("Idle", 1f, true).AddTransition("Open").WhenBool("IsActivated", true);
            AnimatorControllerState open = opening.AddState("Open", 1f);
            open.AddBehaviour(ScriptableObject.CreateInstance<StatePercentageNotifier>());
            open.AddBehaviour(ScriptableObject.CreateInstance<StateCompleteNotifier>());
            chest.GetComponent<Animator>().runtimeAnimatorController = opening;
            Set(chest.GetComponent<ChestProp>(), "BeforeActivationMaterial", new Material((Shader)null));
            Set(chest.GetComponent<ChestProp>(), "FadeActivationMaterial", new Material((Shader)null));
            return chest;
        }

        [Fact]
        public void M8_hit_chest_opens_drops_its_pack_at_the_event_and_returns_to_its_pool()
        {
            GameSceneBuilder b = GameSceneBuilder.Create();
            // The level's coins table; the arena's one spawner holds one chest, the only drop source.
            QuestData quest = b.GlobalData.CurrentLevelDesc.Quest;
            quest.DifficultiesData[0] = new QuestDifficultyData { DropDefinitions = new[] { new MightyDropDefinition { DropTableName = "Quest_Arena_Coins" } } };
            b.LevelPrefab.GetComponent<EmptyMightyLevel>().DropDefinitions = quest.GetDropDefinitions(StoryCastleDifficulty.NORMAL);
            SpawnerInfo spawner = ScriptableObject.CreateInstance<SpawnerInfo>();
            spawner.AddWave(ChestPrefab(b), 1);
            quest.DungeonInfo.SpawnersNEW.AddSpawner(0, 0, spawner);
            b.Equip(GearType.OneHandSword, "stuff-onehandsword-neutral-1");
            b.Start();

            // The spawner's way: its wave's pools, then the chest out of the pool (Reinit takes its pack).
            PresetInfo preset = b.Game.CurrentLevel.Preset;
            spawner.GetWave(0).PreparePools(preset);
            ChestProp chest = (ChestProp)spawner.GetWave(0).SpawnObject(preset, null, 0);
            PlayerLoop.Step();
            int dropCount = chest.DropSource.GetDropCount();
            Assert.True(dropCount > 0, "the chest got no drops");
            Assert.Empty(((StoryDropManager)WelroLorSystem.Instance.DropManager).DropDistributor.BestDropsPack.Drops ?? new List<Drop>());

            int opened = 0;
            WelroLorSystem.Instance.GameEvent.d_OnPropsActivated += type => opened += type == RewardingProp.RewardingPropType.Chest ? 1 : 0;
            AttackReport report = new AttackReport();
            chest.GetComponent<Targetable>().Hit(ActionEffectTypes.Physical, 10f, false, 0, 1f, ref report);
            chest.GetComponent<Targetable>().Hit(ActionEffectTypes.Physical, 10f, false, 0, 1f, ref report);
            Assert.Equal(1, opened);
            Assert.False(chest.GetComponent<Collider>().enabled);
            Assert.Equal(dropCount, chest.DropSource.GetDropCount());

            // The drop comes at the animation event, then the fade ends and the chest goes back to its pool.
            Assert.True(GameSceneBuilder.RunUntil(() => chest.DropSource.GetDropCount() == 0, 2f), GameSceneBuilder.ErrorText);
            Assert.True(chest.gameObject.activeSelf);
            Assert.True(GameSceneBuilder.RunUntil(() => !chest.gameObject.activeSelf, 3f), GameSceneBuilder.ErrorText);
            StoryRewardPack reward = WelroLorSystem.Instance.RewardPack;
            Assert.True(GameSceneBuilder.RunUntil(() => reward.Resources.SoftCurrency == 200, 5f), GameSceneBuilder.ErrorText);
            Assert.Same(chest.Pool.transform, chest.transform.parent);
            Assert.Equal(0, PlayerLoop.ExceptionCount);
        }
    
        /// <summary>
        /// Logs in with all three services on as the debug login does (FakeUbi ticket), the new Houston profile
        /// holding a name, a level and soft currency; then the online flags MenuLogin sets. Returns the restore.
        /// </summary>
        static Action LoginOnline(GameServer.Server server, bool native = false)
        {
            bool houston = OnlineConfiguration.IsUsingHouston, ubi = OnlineConfiguration.IsUsingUbiServices, nativeUbi = OnlineConfiguration.IsUsingNativeUbiServices;
            bool rdv = OnlineConfiguration.IsUsingRendezVous, local = OnlineConfiguration.RdvIsLocalhost;
            string appId = OnlineConfiguration.ApplicationId, baseUrl = OnlineConfiguration.ServerBaseUrl;
            Action restore = () =>
            {
                OnlineConfiguration.IsUsingHouston = houston;
                OnlineConfiguration.IsUsingUbiServices = ubi;
                OnlineConfiguration.IsUsingNativeUbiServices = nativeUbi;
                OnlineConfiguration.IsUsingRendezVous = rdv;
                OnlineConfiguration.RdvIsLocalhost = local;
                OnlineConfiguration.ApplicationId = appId;
                OnlineConfiguration.ServerBaseUrl = baseUrl;
            };
            TestScene.Create("GuildService", typeof(GuildService));
            ConnectHouston(server);
            OnlineConfiguration.IsUsingHouston = true;
            OnlineConfiguration.IsUsingUbiServices = true;
            OnlineConfiguration.IsUsingNativeUbiServices = native;
            OnlineConfiguration.IsUsingRendezVous = true;
            OnlineConfiguration.RdvIsLocalhost = true;
            OnlineConfiguration.ApplicationId = "YOUR_UAT_APP_ID_B";
            ConnectionCB connection = new ConnectionCB();
            connection.CreateNewFederatedProfile = name =>
            {
                FederatedProfile profile = new FederatedProfile();
                profile.Add("public", JSON.Parse("{\"Name\":\"Freya\",\"Level\":5}"));
                profile.Add("private", JSON.Parse("{\"SoftCurrency\":500}"));
                return profile;
            };
            OnlineMainProcess.GuildService.Connect(connection, native ? ConnectionMode.UbimobileToolkit : ConnectionMode.FakeUbi);
            Assert.True(RunUntil(() => connection.Triggered, 20) && !connection.IsFailed, "login failed: " + connection.FailedValue);
            OnlineMainProcess online = OnlineMainProcess.Instance;
            online.IsFullyInitialized = true;
            online.IsOnline = true;
            online.IsUsingHouston = true;
            online.IsUsingUbiServices = true;
            online.IsUsingRendezVous = true;
            return restore;
        }

        /// <summary>
        /// A fresh online profile fetched (game_get) until the server's values pass the check.
        /// </summary>
        static MightyOnlineProfile Fetch(string profileId, Func<MightyOnlineProfile, bool> check)
        {
            MightyOnlineProfile profile = new MightyOnlineProfile();
            Assert.True(RunUntil(() =>
            {
                profile.ProfileId = profileId;
                Async request = profile.Request();
                return RunUntil(() => request.Triggered, 5) && check(profile);
            }, 20), "the change never reached the server");
            return profile;
        }

        [Fact]
        public void M18_online_profile_filled_by_game_get_and_changes_sent_by_game_set()
        {
            TestScene.Reset();
            GameServer.Server server = new GameServer.Server();
            server.Start(0);
            Action restore = LoginOnline(server);
            try
            {
                // Setting the id fetches the profile (game_get) once online start-up is done.
                MightyOnlineProfile profile = new MightyOnlineProfile();
                profile.ProfileId = OnlineMainProcess.GuildService.PlayerProfileId;
                Async request = profile.Request();
                Assert.True(RunUntil(() => request.Triggered, 20) && !request.IsFailed, "game_get failed");
                Assert.Equal("Freya", profile.Name);
                Assert.Equal(5, profile.Level);
                Assert.Equal(500, profile.SoftCurrency);

                // A changed value goes out with game_set: a profile without Version on the server is written whole.
                Assert.False(profile.HasDefaultValue("Version"));
                profile.SoftCurrency = 320;
                profile.Version = MightyOnlineProfile.ProfileVersion;
                profile.Commit();
                MightyOnlineProfile reread = Fetch(profile.ProfileId, p => p.SoftCurrency == 320);
                Assert.Equal("Freya", reread.Name);
                Assert.Equal(5, reread.Level);

                // Now the server holds this version: a change goes out alone (FederatedProfileAccessor.Commit).
                Assert.True(reread.HasDefaultValue("Version"));
                reread.Level = 6;
                reread.Commit();
                MightyOnlineProfile third = Fetch(profile.ProfileId, p => p.Level == 6);
                Assert.Equal(320, third.SoftCurrency);
                Assert.Equal(0, PlayerLoop.ExceptionCount);
            }
            finally
            {
                restore();
                server.Stop();
            }
        }
    
        [Fact]
        public void M19_each_tracking_call_pushes_one_ubiservices_event()
        {
            TestScene.Reset();
            GameServer.Server server = new GameServer.Server();
            server.Start(0);
            Action restore = LoginOnline(server, native: true);
            try
            {
                // As MenuLogin does once logged in; a second Init keeps the first tracker.
                MightyTrackingManager.Init();
                MightyTrackingManager.Init();
                Assert.Single(UnityEngine.Object.FindObjectsOfType<MightyTrackingManager>());
                List<string> pushed = OnlineMainProcess.GuildService.NativeUbiServices.Facade.getEventClient().PushedEvents;
                pushed.Clear();

                MightyTrackingManager.StartContextEvent("menu", "shop");
                MightyTrackingManager.LevelLaunchEvent("quest-arena", GearPlaystyle.OneHandSlash, GameModes.Story, 120, 300, 280);
                MightyTrackingManager.LootEvent("chest", 3, "gear-1", "Helmet", GearSlot.Helmet);
                MightyTrackingManager.SkillUsedEvent("fireball", 2, 1, "quest-arena", GearPlaystyle.OneHandSlash, GameModes.Story);
                MightyTrackingManager.LocalizationEvent();
                MightyTrackingManager.StopContextEvent("menu", "shop");

                Assert.Equal(6, pushed.Count);
                Assert.Equal("context start menu shop", pushed[0]);
                Assert.StartsWith("custom levelLaunch {", pushed[1]);
                Assert.Contains("\"playerHP\":120", pushed[1].Replace(" ", ""));
                Assert.StartsWith("custom loot", pushed[2]);
                Assert.Contains("\"levelType\":\"Story\"", pushed[3].Replace(" ", ""));
                Assert.StartsWith("game localization", pushed[4]);
                Assert.Equal("context stop menu shop", pushed[5]);
                Assert.True(PlayerLoop.ExceptionCount == 0, "" + PlayerLoop.LastException);
            }
            finally
            {
                restore();
                server.Stop();
            }
        }
    
        /// <summary>
        /// The Menu scene for a player with every primary tutorial done but InventoryUpgrade, the last, and, back from
        /// the first dungeon, FirstDungeonRewards: the menu's start starts the first one left.
        /// </summary>
        static MenuSceneBuilder UpgradeTutorialMenu(ushort chestUpgrade, bool firstDungeonRewards = false)
        {
            TestScene.Reset();
            return BuildMenu(b =>
            {
                b.Profile.TutorialProgression.m_areTutorialsAllowed = true;
                b.Profile.TutorialProgression.m_primaryTutorialCompletions[(int)TutorialPrimary.FirstDungeonRewards] = !firstDungeonRewards;
                b.Profile.TutorialProgression.m_primaryTutorialCompletions[(int)TutorialPrimary.InventoryUpgrade] = false;
                b.Profile.Stash.GetEquippedGear(GearSlot.Chest).UpgradeLevel = chestUpgrade;
                b.Profile.Resources.AddCurrency(MightyCurrencyType.Soft, 10000);
                // As the scene wires them: the footer buttons and the campaign entry open their menu states.
                MightyMenuSystem menu = b.Menu;
                menu.FooterButtonReferences.QuestButton.onClick.AddListener(() => menu.OnFooterButtonReleased("Quest"));
                menu.CampaignButton.onClick.AddListener(() => menu.OnFooterButtonReleased("Quest"));
                menu.FooterButtonReferences.HeroButton.onClick.AddListener(() => menu.OnFooterButtonReleased("Hero"));
                menu.EquipmentPage.ContextualMenuButtonReferences.InfoButton.onClick.AddListener(menu.EquipmentPage.OnInfoPressed);
                // The drop opening's part: the camera states the menu's animators play for it, the chest's and the
                // altar's animators, its effects and the cards' animator.
                foreach (Animator animator in Get<List<Animator>>(menu, "m_menuAnimators"))
                {
                    foreach (string state in new[] { "DropOpening_Start", "DropOpening_MoveToVictory", "DropOpening_ZoomOnChest", "DropOpening_PlaceForOpening", "DropOpening_UnzoomFromChest", "DropOpening_Final" })
                    {
                        StateCompleteNotifier notifier = ScriptableObject.CreateInstance<StateCompleteNotifier>();
                        Set(notifier, "m_stateName", state);
                        animator.runtimeAnimatorController.AddState(state, 0.5f).AddBehaviour(notifier);
                        animator.runtimeAnimatorController.AddAnyStateTransition(state).WhenTrigger(state);
                    }
                }
                MightyDropOpening opening = Shared<MightyDropOpening>(b);
                opening.GatchaChest.AddComponent<Animator>();
                opening.GatchaAltar.AddComponent<Animator>();
                foreach (GameObject vfx in new[] { opening.GatchaChest_VFX_Opening, opening.GatchaChest_VFX_Felt, opening.Player_VFX_Fall })
                {
                    vfx.AddComponent<ParticleSystem>();
                    vfx.AddComponent<ParticleVfx>();
                }
                b.CardPrefab.AddComponent<Animator>();
            });
        }

        /// <summary>The drop opening's state (its FSM's state name).</summary>
        static string DropOpeningState()
        {
            FlexibleFSM fsm = Get<FlexibleFSM>(MightyDropOpening.Instance, "m_FSM");
            return Enum.GetName(fsm.GetType().GetNestedType("DropOpeningStates", BindingFlags.NonPublic), fsm.State);
        }

        [Fact]
        public void M16_upgrade_tutorial_highlights_each_button_replays_its_click_and_saves()
        {
            MenuSceneBuilder b = UpgradeTutorialMenu(0);
            MightyTutorialManager tutorials = MightyTutorialManager.Instance;
            MightyMenuSystem menu = b.Menu;
            Gear chest = b.Profile.Stash.GetEquippedGear(GearSlot.Chest);
            uint soft = b.Profile.Resources.SoftCurrency;
            uint cost = GearSystemData.ComputeUpgradeCost(chest);
            // From the footer's quest button to the chest's upgrade button (the castle and its quest are highlighted
            // over the canvas root).
            Func<Transform>[] anchors =
            {
                () => menu.FooterButtonReferences.QuestButton.transform,
                () => menu.CampaignButton.transform,
                () => menu.FooterButtonReferences.QuestButton.transform.root,
                () => menu.FooterButtonReferences.QuestButton.transform.root,
                () => MenuStoryQuest.Instance.QuestBriefingMenu.PlayButton.transform,
                () => menu.MetascoreWarningPopup.GoToMenuButton.transform,
                () => menu.HeroPage.EquipButton.transform,
                () => menu.HeroPage.AnchorChest.transform,
                () => menu.EquipmentPage.GetCardButton(0).transform,
                () => menu.EquipmentPage.ContextualMenuButtonReferences.InfoButton.transform,
                () => GearDetailsPopup.Instance.UpgradeButtonComponentReference.UpgradeButtonReference.transform,
            };

            for (int i = 0; i < anchors.Length; i++)
            {
                Transform button = tutorials.TutorialButton.transform;
                Assert.True(anchors[i]() != null, "step " + i + " has no button");
                Assert.True(GameSceneBuilder.RunUntil(() => button.parent == anchors[i]() && button.GetComponentInChildren<ParticleSystemRenderer>(true).enabled, 3f),
                    "step " + i + " not highlighted; under " + button.parent.name + "; " + PlayerLoop.LastException);
                Assert.False(Get<CanvasGroup>(menu, "m_UICanvasGroup").blocksRaycasts);
                button.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                PlayerLoop.Step();
            }

            Assert.True(tutorials.IsPrimaryTutorialCompleted());
            Assert.Equal(1, chest.UpgradeLevel);
            Assert.Equal(soft - cost, b.Profile.Resources.SoftCurrency);
            Assert.True(Get<CanvasGroup>(menu, "m_UICanvasGroup").blocksRaycasts);
            // Saved on completion (the test's castle is not in the asset database, so the file is not read back).
            Assert.False(b.Profile.IsDirty);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "PlayerProfile.sav")));
            Assert.Equal(0, PlayerLoop.ExceptionCount);
        }

        [Fact]
        public void M16_first_dungeon_rewards_then_upgrade_tutorial_skipped_for_an_upgraded_chest()
        {
            MenuSceneBuilder b = UpgradeTutorialMenu(1, true);
            MightyTutorialManager tutorials = MightyTutorialManager.Instance;

            // Back from the first dungeon, the rewards tutorial opens a pack of the tutorial quest's drops (an axe and
            // 200 coins, on reset resources) from the dungeon reward source: the chest's clip opens it, each card's
            // clip reveals it.
            Assert.True(GameSceneBuilder.RunUntil(() => DropOpeningState() == "OpenChest"), DropOpeningState() + "; " + PlayerLoop.LastException);
            MightyDropOpening.Instance.OnAnimationEvent("ChestOpened");
            Assert.True(GameSceneBuilder.RunUntil(() => DropOpeningState() == "RevealCards"), DropOpeningState() + "; " + PlayerLoop.LastException);
            foreach (MightyCard card in MightyDropOpening.Instance.GetComponentsInChildren<MightyCard>())
            {
                typeof(MightyCard).GetMethod("OnCardRevealed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(card, null);
            }
            // At its end the opening is done and the rewards tutorial completed; the next one, the upgrade, starts.
            Assert.True(GameSceneBuilder.RunUntil(() => tutorials.IsTutorialCompleted(TutorialPrimary.FirstDungeonRewards)), DropOpeningState() + "; " + PlayerLoop.LastException);
            Assert.Equal("Done", DropOpeningState());
            Assert.Single(b.Profile.Stash.StashedGear.FindAll(g => g.EquipmentType == GearType.OneHandAxe));
            Assert.Equal(200u, b.Profile.Resources.SoftCurrency);

            // The upgrade tutorial is skipped: the chest is upgraded.

            Assert.True(tutorials.IsPrimaryTutorialCompleted());
            Assert.False(tutorials.TutorialButton.GetComponentInChildren<ParticleSystemRenderer>(true).enabled);
            Assert.Same(tutorials.transform, tutorials.TutorialButton.transform.parent);
            Assert.True(Get<CanvasGroup>(b.Menu, "m_UICanvasGroup").blocksRaycasts);
            Assert.True(MainProcess.Instance.AndroidBackButton.enabled);
            Assert.Equal(0, PlayerLoop.ExceptionCount);
        }
    }
}
