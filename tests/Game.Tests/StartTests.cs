using System;
using System.IO;
using System.Reflection;
using DeviceBuckets;
using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;
using Rendavio.Online.UbiServices.Native;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelroLor;
using Xunit;
using static Game.Tests.GameSceneBuilder;

namespace Game.Tests
{
    /// <summary>
    /// Start and app-flow jobs: scene 0's MainProcess and singletons, scene loads,
    /// fades, global data, device settings, the back button, the log handler and saves.
    /// </summary>
    public class StartTests : IDisposable
    {
        // The server stand-in of a test that starts one.
        GameServer.Server m_server;

        // MainProcess registers the game's log handler; it must not outlive the test.
        public void Dispose()
        {
            // Only S7 starts a server, so m_server is null in every other test.
            LogHandler.UnregisterLogHandler();
            m_server?.Stop();
        }

        // ---- scene helpers ----

        // Scene 0's MainProcess object (LoadScene and AndroidBackButton come with it) and its camera.
        static MainProcess MainProcessObject(out Camera camera)
        {
            // The native service exists once per process. It is created before scene 0's objects
            // wake up so that they find it.
            NativeService();
            camera = new GameObject("MainProcessCamera").AddComponent<Camera>();
            MainProcess mainProcess = Scene<MainProcess>("MainProcess", "m_mainProcessCamera", camera);
            // Parented with worldPositionStays false, so the camera sits inside the MainProcess
            // hierarchy as it does in scene 0.
            camera.transform.SetParent(mainProcess.transform, false);
            return mainProcess;
        }

        // Scene 0's global data and the tutorial manager.
        static MightyGlobalData GlobalData()
        {
            MightyGlobalData globalData = CreateGlobalData();
            Scene<MightyTutorialManager>("MightyTutorialManager");
            return globalData;
        }

        /// <summary>
        /// This is a build index, so tests compare it with ScenesIndex values cast to int.
        /// </summary>
        static int ActiveScene
        {
            get { return SceneManager.GetActiveScene().buildIndex; }
        }

        // ---- jobs ----

        [Fact]
        public void S1_start_reaches_login_scene()
        {
            TestScene.Reset();
            MainProcess mainProcess = MainProcessObject(out Camera camera);

            // At 0.9 s the flow is still in scene 0 with its camera on. At 0.9 + 0.3 = 1.2 s Login
            // is active.
            PlayerLoop.Run(0.9f);
            Assert.Equal((int)ScenesIndex.MainScene, ActiveScene);
            Assert.True(camera.gameObject.activeInHierarchy);

            PlayerLoop.Run(0.3f);
            Assert.Equal((int)ScenesIndex.Login, ActiveScene);
            // Login loads additively, so scene 0 stays loaded beneath it.
            Assert.True(SceneManager.GetSceneByBuildIndex(0).isLoaded);
            Assert.False(camera.gameObject.activeInHierarchy);
            Assert.True(mainProcess.IsNormalFlow);
            Assert.Equal(0, PlayerLoop.ExceptionCount);
        }

        [Theory]
        [InlineData(false, ScenesIndex.Loading)]
        [InlineData(true, ScenesIndex.Menu)]
        public void S2_after_login_new_player_goes_to_tutorial_dungeon_else_menu(bool firstDungeonDone, ScenesIndex expected)
        {
            TestScene.Reset();
            MainProcess mainProcess = MainProcessObject(out Camera camera);
            MightyGlobalData globalData = GlobalData();
            // 1.1 s falls between the 0.9 s and 1.2 s marks of S1, which is enough to reach Login.
            PlayerLoop.Run(1.1f);
            Assert.Equal((int)ScenesIndex.Login, ActiveScene);
            if (firstDungeonDone)
            {
                // This has to happen before LoadStartingScene, because the choice between tutorial
                // and menu is made there.
                MightyTutorialManager.Instance.CompleteTutorial(TutorialPrimary.FirstDungeon);
            }

            mainProcess.LoadStartingScene();
            PlayerLoop.Run(1.1f);

            Assert.Equal((int)expected, ActiveScene);
            Assert.False(SceneManager.GetSceneByBuildIndex((int)ScenesIndex.Login).isLoaded);
            LevelDescriptor level = globalData.CurrentLevelDesc;
            if (firstDungeonDone)
            {
                // The menu path sets no level to load.
                Assert.Null(level);
            }
            else
            {
                Assert.Equal(GameModes.Tutorial, level.GameMode);
                Assert.Equal("quest-tutorial-first-dungeon", level.Quest.Guid);
            }
            Assert.NotNull(MightyTutorialManager.Instance.TutorialButton);
            Assert.Equal(0, PlayerLoop.ExceptionCount);
        }

        [Fact]
        public void S3_start_inside_a_game_scene_adds_the_base_scene()
        {
            TestScene.Reset();
            // Loading the game scene directly starts the app inside it, as if scene 0 had never
            // run.
            SceneManager.LoadScene((int)ScenesIndex.Game_Story);
            PlayerLoop.Step();
            Scene game = SceneManager.GetActiveScene();
            // MightySceneProcess adds scene 0 additively when the base scene is missing.
            new GameObject("SceneProcess").AddComponent<MightySceneProcess>();
            PlayerLoop.Step();

            // Scene 0 is in, the game scene stays active; scene 0's objects wake up there.
            Scene baseScene = SceneManager.GetSceneByBuildIndex((int)ScenesIndex.MainScene);
            Assert.True(baseScene.isLoaded);
            Assert.Equal(game, SceneManager.GetActiveScene());
            // New objects land in the active scene, so scene 0 is made active while MainProcess is
            // built.
            SceneManager.SetActiveScene(baseScene);
            GameObject main = new GameObject("MainProcess");
            // The object stays inactive until the camera field is set, so MainProcess does not
            // wake up without it.
            main.SetActive(false);
            MainProcess mainProcess = main.AddComponent<MainProcess>();
            Camera camera = new GameObject("MainProcessCamera").AddComponent<Camera>();
            camera.transform.SetParent(main.transform, false);
            Set(mainProcess, "m_mainProcessCamera", camera);
            // The game scene is active again before activation, so MainProcess sees a start that
            // is not the normal flow.
            SceneManager.SetActiveScene(game);
            main.SetActive(true);
            PlayerLoop.Run(1.5f);

            Assert.Equal(game, SceneManager.GetActiveScene());
            Assert.False(SceneManager.GetSceneByBuildIndex((int)ScenesIndex.Login).isLoaded);
            Assert.False(mainProcess.IsNormalFlow);
            Assert.False(camera.gameObject.activeInHierarchy);
            Assert.Equal(0, PlayerLoop.ExceptionCount);
        }

        [Fact]
        public void S4_gameplay_to_menu_loads_under_the_covered_screen()
        {
            TestScene.Reset();
            MainProcess mainProcess = MainProcessObject(out Camera camera);
            MightyGlobalData globalData = GlobalData();
            mainProcess.LoadScene(ScenesIndex.Game_Story, null);
            PlayerLoop.Run(0.2f);
            Assert.Equal((int)ScenesIndex.Game_Story, ActiveScene);
            // Time scale and fog get non-default values so the transition's reset of both can be
            // seen.
            Time.timeScale = 0.5f;
            RenderSettings.fog = true;

            CanvasGroup overlay = globalData.FadeOverlay.GetComponent<CanvasGroup>();
            float alphaAtMenuLoad = -1f;
            // This records the overlay alpha at every scene load; the Menu load is the last one
            // before the assert.
            SceneManager.sceneLoaded += (scene, mode) => alphaAtMenuLoad = overlay.alpha;
            mainProcess.StartTransitionGameplayToMenu();
            PlayerLoop.Step();
            // One frame in, the fade is only partway and the old scene is still active.
            Assert.InRange(overlay.alpha, 0.01f, 0.99f);
            Assert.Equal((int)ScenesIndex.Game_Story, ActiveScene);

            PlayerLoop.Run(0.5f);
            Assert.Equal((int)ScenesIndex.Menu, ActiveScene);
            // Menu must load only once the overlay fully covers the screen.
            Assert.Equal(1f, alphaAtMenuLoad);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(RenderSettings.fog);
            Assert.False(SceneManager.GetSceneByBuildIndex((int)ScenesIndex.Game_Story).isLoaded);

            PlayerLoop.Run(0.5f);
            Assert.Equal(0f, overlay.alpha);
            // After the fade-out the overlay no longer blocks input.
            Assert.False(overlay.blocksRaycasts);
            Assert.Equal(0, PlayerLoop.ExceptionCount);
        }

        [Fact]
        public void S5_global_data_creates_then_loads_the_profile()
        {
            string dataPath = TestScene.Reset();
            MightyGlobalData globalData = GlobalData();

            // The first start writes a default profile file.
            Assert.True(File.Exists(Path.Combine(dataPath, "PlayerProfile.sav")));
            Assert.Equal(500u, globalData.PlayerProfile.Resources.SoftCurrency);
            Assert.True(globalData.PlayerProfile.TutorialProgression.m_areTutorialsAllowed);
            Assert.Equal(3, globalData.ProgressionMonitor.CurrentDailyQuests.Count);
            Assert.NotNull(globalData.ShopManager);
            Assert.Equal(100u, globalData.ExperiencePerLevel[0]);

            globalData.PlayerProfile.Resources.AddCurrency(MightyCurrencyType.Soft, 25);
            globalData.PlayerProfile.IsDirty = true;
            SaveManager.Instance.Save(globalData.PlayerProfile);

            // A new start reads the saved profile back instead of the default one.
            PlayerLoop.Reset();
            globalData = GlobalData();
            // The saved value is the default 500 plus the added 25, which gives 525.
            Assert.Equal(525u, globalData.PlayerProfile.Resources.SoftCurrency);
            Assert.Equal(3, globalData.ProgressionMonitor.CurrentDailyQuests.Count);
            Assert.Equal(0, PlayerLoop.ExceptionCount);
        }

        [Theory]
        [InlineData("samsung SM-J320F", "Stand-in", "Stand-in GPU", 15f, 2)]
        [InlineData("LGE Nexus 5", "Qualcomm", "Adreno (TM) 330", 40f, 1)]
        [InlineData("Stand-in Device", "Stand-in", "Stand-in GPU", 70f, 1)]
        public void S6_device_gets_its_bucket_quality_settings(string deviceModel, string gpuVendor, string gpuName, float shadowDistance, int vBlank)
        {
            TestScene.Reset();
            // SystemInfo values are static and shared, so the originals are kept here and restored
            // in finally even if an assert fails.
            string model = SystemInfo.deviceModel, vendor = SystemInfo.graphicsDeviceVendor, gpu = SystemInfo.graphicsDeviceName;
            SystemInfo.deviceModel = deviceModel;
            SystemInfo.graphicsDeviceVendor = gpuVendor;
            SystemInfo.graphicsDeviceName = gpuName;
            try
            {
                MightyDeviceParams deviceParams = Scene<MightyDeviceParams>("MightyDeviceParams");

                string bucket;
                // The database's own answer for the same device is the reference. The shadow
                // distance check therefore covers both the table and what was applied.
                QualitySettingInfo expected = DeviceBucketDatabase.GetCurrentQualitySetting(out bucket, "High-end");
                Assert.Equal(shadowDistance, expected.shadowDistance);
                Assert.Equal(shadowDistance, QualitySettings.shadowDistance);
                Assert.Equal(vBlank, deviceParams.VBlankCount);
                Assert.Equal(expected.Weather, deviceParams.Weather);
                Assert.Equal((int)expected.Msaa, deviceParams.MSAA);
            }
            finally
            {
                SystemInfo.deviceModel = model;
                SystemInfo.graphicsDeviceVendor = vendor;
                SystemInfo.graphicsDeviceName = gpu;
            }
        }

        [Theory]
        [InlineData(GameModes.Tutorial, "variation-test", ScenesIndex.Game_Tutorial)]
        [InlineData(GameModes.Rift, "variation-test", ScenesIndex.Game_Rift)]
        [InlineData(GameModes.Story, "variation-unknown", ScenesIndex.Menu)]
        [InlineData(GameModes.Story, "variation-dlc", ScenesIndex.Game_Story)]
        public void S7_level_loads_through_loading_scene_with_its_variation(GameModes mode, string variation, ScenesIndex expected)
        {
            string dataPath = TestScene.Reset();
            // The bundle shipped in StreamingAssets: its file names the asset's Resources path.
            string bundle = Path.Combine(Application.streamingAssetsPath, "AssetBundles", "Android", "environment_test");
            Directory.CreateDirectory(Path.GetDirectoryName(bundle));
            File.WriteAllText(bundle, "{\"TestVariation\": \"Loading/TestVariation\"}");
            // The one not shipped is in the server's DLC package for the game's version, and the
            // player is online.
            string dlc = Path.Combine(dataPath, "dlc", "welrolor", "1.0", "1.2.0", "Android");
            Directory.CreateDirectory(dlc);
            File.WriteAllText(Path.Combine(dlc, "environment_dlc"), "{\"DlcVariation\": \"Loading/TestVariation\"}");
            m_server = new GameServer.Server();
            m_server.Start(0, Path.Combine(dataPath, "dlc"));
            new GameObject("GuildService").AddComponent<GuildService>();
            MetagameTests.ConnectHouston(m_server);
            MainProcess mainProcess = MainProcessObject(out Camera camera);
            MightyGlobalData globalData = GlobalData();
            // Forced on so the loading flow treats the player as online and may offer the DLC
            // download.
            OnlineMainProcess.Instance.IsFullyInitialized = true;
            QuestData quest = ScriptableObject.CreateInstance<QuestData>();
            Set(quest, "m_presetVariationInfoGUID", variation);
            CastleData castle = ScriptableObject.CreateInstance<CastleData>();
            castle.Quests.Add(quest);
            // Index 0 is the single quest added above.
            globalData.SetLevelToLoad(new LevelDescriptor(mode, castle, 0));
            mainProcess.LoadScene(ScenesIndex.Loading, null);
            PlayerLoop.Step();
            Assert.Equal((int)ScenesIndex.Loading, ActiveScene);

            // The Loading scene's part.
            Button back = new GameObject("Back").AddComponent<Button>();
            MightyLoadingErrorPopup errorPopup = Scene<MightyLoadingErrorPopup>("ErrorPopup", "backButton", back, "contentText", NewText());
            Button download = new GameObject("Download").AddComponent<Button>();
            MightyLoadingDownloadPopup downloadPopup = Scene<MightyLoadingDownloadPopup>("DownloadPopup", "backButton", new GameObject("No").AddComponent<Button>(),
                "downloadButton", download, "dontAskCheckbox", new GameObject("DontAsk").AddComponent<Toggle>());
            Text questName = NewText();
            Scene<MightyLoadSceneData>("LoadSceneData", "m_waitBeforeLoad", 0.2f, "m_progressionText", NewText(),
                "m_questNameText", questName, "m_dungeonNameText", NewText(), "m_tipsText", NewText(),
                "m_subProgressionInfoText", NewText(), "m_subProgressionInfoPercent", NewText(), "m_errorPopUp", errorPopup, "m_downloadPopUp", downloadPopup);
            // Its Start hides both popups, then the variation loads, or a popup asks.
            PlayerLoop.Step();
            // Bundle and DLC loading run in real time, not player-loop time. The wait is capped at
            // 120 s.
            RunUntilInRealTime(() => ActiveScene != (int)ScenesIndex.Loading || errorPopup.gameObject.activeSelf || downloadPopup.gameObject.activeSelf, 120f);
            // A variation that only the DLC has triggers the download popup. Accepting it
            // continues the load.
            if (downloadPopup.gameObject.activeSelf)
            {
                download.onClick.Invoke();
                RunUntilInRealTime(() => ActiveScene != (int)ScenesIndex.Loading || errorPopup.gameObject.activeSelf, 120f);
            }
            // variation-unknown is in neither bundle. The error popup's back button returns to
            // Menu, and no variation loads.
            if (errorPopup.gameObject.activeSelf)
            {
                back.onClick.Invoke();
                PlayerLoop.Run(0.5f);
            }

            Assert.Equal((int)expected, ActiveScene);
            Assert.Equal(quest.NameLocalizationId, questName.text);
            PresetVariationInfo loaded = MightyAssetBundleManager.Instance.GetPresetVariation(variation);
            Assert.Equal(expected != ScenesIndex.Menu ? Resources.Load<PresetVariationInfo>("Loading/TestVariation") : null, loaded);
        }

        static Text NewText()
        {
            return new GameObject("Text").AddComponent<Text>();
        }

        [Fact]
        public void S8_back_button_runs_callback_or_shows_quit_popup()
        {
            TestScene.Reset();
            GameObject popup = new GameObject("QuitPopup");
            popup.SetActive(false);
            AndroidBackButton back = Scene<AndroidBackButton>("AndroidBackButton", "m_quitPopup", popup);
            // One step lets Start run before any key press.
            PlayerLoop.Step();

            // With no callback set, Escape opens the quit popup.
            PressEscape();
            Assert.True(popup.activeSelf);

            // The popup is closed first. Once a callback is set, Escape runs the callback instead
            // of opening the popup.
            back.ClosePopup();
            int calls = 0;
            back.Callback = () => calls++;
            PressEscape();
            Assert.Equal(1, calls);
            Assert.False(popup.activeSelf);

            // The popup's quit button.
            NativeService();
            back.QuitApplication();
            Assert.True(PlayerLoop.QuitRequested);
        }

        static void PressEscape()
        {
            // The key is held for one frame, then released, so each call counts as a fresh press.
            Input.SetKey(KeyCode.Escape, true);
            PlayerLoop.Step();
            Input.SetKey(KeyCode.Escape, false);
            PlayerLoop.Step();
        }

        // The native service GuildService creates in scene 0 (one per process).
        static void NativeService()
        {
            // The private static field is read directly, so a second instance is never constructed
            // in the same process.
            FieldInfo instance = typeof(ManualSingleton<NativeUbiService>).GetField("m_instance", BindingFlags.Static | BindingFlags.NonPublic);
            if (instance.GetValue(null) == null)
            {
                // The result is dropped. The constructor is relied on to fill m_instance.
                new NativeUbiService();
            }
        }

        [Fact]
        public void S9_logged_error_quits_warning_does_not()
        {
            TestScene.Reset();
            MainProcessObject(out Camera camera);

            Debug.LogWarning("a warning");
            Assert.False(PlayerLoop.QuitRequested);

            // An error going through the game's log handler requests a quit; Dispose unregisters
            // the handler.
            Debug.LogError("an error");
            Assert.True(PlayerLoop.QuitRequested);
        }

        [Fact]
        public void S10_savables_save_reload_and_save_all()
        {
            string dataPath = TestScene.Reset();
            MightyGlobalData globalData = GlobalData();
            string profileFile = Path.Combine(dataPath, "PlayerProfile.sav");
            string progressionFile = Path.Combine(dataPath, "Progression.sav");
            // Deleting both files first means the Exists checks pass only if SaveAll writes them.
            File.Delete(profileFile);
            File.Delete(progressionFile);

            globalData.PlayerProfile.Resources.AddCurrency(MightyCurrencyType.Hard, 7);
            globalData.PlayerProfile.IsDirty = true;
            globalData.ProgressionMonitor.IsDirty = true;
            SaveManager.Instance.SaveAll();
            Assert.True(File.Exists(profileFile));
            Assert.True(File.Exists(progressionFile));

            // This reads the file back into a fresh profile. 27 is the default hard currency of 20
            // plus the 7 added.
            MightyPlayerProfile loaded = SaveManager.Instance.loadSavable(new MightyPlayerProfile());
            Assert.Equal(27u, loaded.Resources.HardCurrency);
            // A profile freshly loaded from disk starts clean.
            Assert.False(loaded.IsDirty);
            Assert.Equal(0, PlayerLoop.ExceptionCount);
        }
    }
}
