using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelroLor;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Menu jobs: the Menu scene's own classes, driven by the UI events a tap would raise.
    /// </summary>
    public class MenuTests
    {
        private static readonly List<string> s_errors = new List<string>();

        private static MenuSceneBuilder Start(Action<MenuSceneBuilder> setup = null)
        {
            TestScene.Reset();
            s_errors.Clear();
            // Removing before adding keeps exactly one OnLog subscription on the static event,
            // however many tests have run. Removing a handler that isn't attached does nothing.
            Application.logMessageReceived -= OnLog;
            Application.logMessageReceived += OnLog;
            // Every test starts offline unless it logs in itself, and the flag is set before the
            // scene is built.
            OnlineMainProcess.Instance.IsOnline = false;
            MenuSceneBuilder scene = MenuSceneBuilder.Build(setup);
            // A scene that fails while building stops the test here, before any menu action is
            // blamed.
            AssertNoErrors();
            return scene;
        }

        private static void OnLog(string message, string stack, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                s_errors.Add(message + "\n" + stack);
            }
        }

        private static void AssertNoErrors()
        {
            // Only PlayerLoop.ExceptionCount decides this assertion, and s_errors only supplies
            // the message. A logged Error with no exception passes here, which is why some tests
            // also assert that s_errors is empty.
            Assert.True(PlayerLoop.ExceptionCount == 0, string.Join("\n----\n", s_errors));
        }

        private static string CurrentState(MightyMenuSystem menu)
        {
            return GameSceneBuilder.Get<string>(menu, "m_currentState");
        }

        [Fact]
        public void U6_footer_moves_between_sections_and_back_returns_home()
        {
            MenuSceneBuilder scene = Start();
            MightyMenuSystem menu = scene.Menu;

            menu.OnFooterButtonReleased(MightyMenuSystem.FooterButtons.Quest);
            Assert.Equal("Quest", CurrentState(menu));
            // A count of 2 means both Animators have reported the state complete. The touch zone
            // and back button are checked only after that.
            Assert.True(GameSceneBuilder.RunUntil(() => GameSceneBuilder.Get<int>(menu, "m_stateCompleteCalled") == 2));
            Assert.True(menu.MenuTouchZone.enabled);
            Assert.True(GameSceneBuilder.Get<GameObject>(menu, "m_backButton").activeSelf);

            menu.OnBackButtonReleased();
            Assert.Equal("Home", CurrentState(menu));
            Assert.False(GameSceneBuilder.Get<GameObject>(menu, "m_backButton").activeSelf);

            // The hero page shows once both Animators (camera 0.5 s, UI 0.3 s) have reported, not before.
            menu.OnFooterButtonReleased(MightyMenuSystem.FooterButtons.Hero);
            Assert.True(GameSceneBuilder.RunUntil(() => GameSceneBuilder.Get<int>(menu, "m_stateCompleteCalled") == 1));
            Assert.False(menu.HeroPage.gameObject.activeSelf);
            Assert.True(GameSceneBuilder.RunUntil(() => GameSceneBuilder.Get<int>(menu, "m_stateCompleteCalled") == 2));
            Assert.True(menu.HeroPage.gameObject.activeSelf);
            AssertNoErrors();
        }

        private static T Field<T>(object target, string name)
        {
            return GameSceneBuilder.Get<T>(target, name);
        }

        [Fact]
        public void U7_header_shows_the_profiles_currencies_level_xp_metascore_and_marker()
        {
            MenuSceneBuilder scene = Start(b => b.Give(GearType.Helmet, 3));
            MightyMenuSystem menu = scene.Menu;
            MightyPlayerProfile profile = scene.Profile;

            Assert.Equal("500", Field<Text>(menu, "m_GoldText").text);
            Assert.Equal("20", Field<Text>(menu, "m_GemsText").text);
            // The level sits inside rich-text size markup, so only the closing part is matched.
            Assert.Contains(">1</size>", Field<Text>(menu, "m_PlayerLevelText").text);
            Assert.Equal(0f, Field<Image>(menu, "m_XpBarFill").fillAmount);
            // The metascore text uses dots as group separators, so they are removed before
            // comparing it with the rounded integer.
            Assert.Equal(Mathf.RoundToInt(profile.Metascore).ToString(), Field<Text>(menu, "m_metascoreText").text.Replace(".", ""));
            Assert.True(profile.Metascore > 0f);
            // Offline the online profile is still there: no unread mail, an empty count.
            Assert.Equal("", Field<GameObject>(menu, "m_mailButton").GetComponentInChildren<Text>().text);
            // An unequipped helmet beats the empty slot: the hero button's marker shows.
            Assert.True(Field<GameObject>(menu, "m_heroBetterMarker").activeSelf);

            // Rewarding one and a half levels' worth of experience leaves need / 2 carried into
            // level 2. For example, need 100 gives a reward of 150, level 2, and 50 into the next
            // bar.
            uint need = profile.Experience.ExperienceToNextLevel;
            profile.Experience.RewardExperience(need + need / 2);
            profile.Resources.AddCurrency(MightyCurrencyType.Soft, 700);
            menu.UpdateFromPlayerProfile();
            // 500 starting gold plus 700 gives 1200, which is shown with a dot as the group
            // separator.
            Assert.Equal("1.200", Field<Text>(menu, "m_GoldText").text);
            Assert.Contains(">2</size>", Field<Text>(menu, "m_PlayerLevelText").text);
            // need / 2 is integer division done before the float cast, so an odd need drops its
            // half point. The bar is that remainder over level 2's requirement, compared to three
            // digits.
            Assert.Equal((float)(need / 2) / profile.Experience.ExperienceToNextLevel, Field<Image>(menu, "m_XpBarFill").fillAmount, 3);
            AssertNoErrors();
        }

        [Fact]
        public void U8_mail_button_offline_shows_the_profile_menu_with_only_logout()
        {
            MenuSceneBuilder scene = Start();
            // Errors from building the scene are cleared, so only those raised by the mailbox tap
            // are checked.
            s_errors.Clear();
            scene.Menu.OnMailboxButtonReleased();
            PlayerLoop.Step();
            PlayerLoop.Step();
            GameObject page = scene.Menu.GuildMenu.GetPage<GuildProfileContextMenu>();
            Assert.True(page.activeInHierarchy);
            List<string> buttons = new List<string>();
            foreach (Transform child in Field<GameObject>(page.GetComponent<GuildContextMenu>(), "m_actionBarPanel").transform)
            {
                buttons.Add(child.GetComponent<GuildContexualListItem>().Text.text);
            }
            Assert.Equal(new[] { "Logout" }, buttons);
            AssertNoErrors();
            // Logged errors are not counted in ExceptionCount, so this catches errors that
            // AssertNoErrors lets through.
            Assert.Empty(s_errors);
        }

        [Fact]
        public void U8_mail_button_online_opens_the_players_own_profile_menu()
        {
            MenuSceneBuilder scene = Start();
            GameServer.Server server = new GameServer.Server();
            server.Start(0);
            // MetagameTests.LoginOnline's steps on the scene's own GuildService, then MenuLogin's part: the player's profile id.
            bool houston = Rendavio.Online.OnlineConfiguration.IsUsingHouston, ubi = Rendavio.Online.OnlineConfiguration.IsUsingUbiServices, rdv = Rendavio.Online.OnlineConfiguration.IsUsingRendezVous;
            bool local = Rendavio.Online.OnlineConfiguration.RdvIsLocalhost;
            string appId = Rendavio.Online.OnlineConfiguration.ApplicationId, baseUrl = Rendavio.Online.OnlineConfiguration.ServerBaseUrl;
            try
            {
                // ConnectHouston is private to MetagameTests and is reached by name. If it is
                // renamed, GetMethod returns null and Invoke throws NullReferenceException.
                typeof(MetagameTests).GetMethod("ConnectHouston", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { server });
                Rendavio.Online.OnlineConfiguration.IsUsingHouston = true;
                Rendavio.Online.OnlineConfiguration.IsUsingUbiServices = true;
                Rendavio.Online.OnlineConfiguration.IsUsingRendezVous = true;
                Rendavio.Online.OnlineConfiguration.RdvIsLocalhost = true;
                Rendavio.Online.OnlineConfiguration.ApplicationId = "YOUR_UAT_APP_ID_B";
                Rendavio.Online.ConnectionCB connection = new Rendavio.Online.ConnectionCB();
                connection.CreateNewFederatedProfile = name =>
                {
                    Rendavio.Online.OMS.FederatedProfile profile = new Rendavio.Online.OMS.FederatedProfile();
                    profile.Add("public", SimpleJSON.JSON.Parse("{\"Name\":\"Freya\",\"Level\":5}"));
                    return profile;
                };
                OnlineMainProcess.GuildService.Connect(connection, Rendavio.Online.Guild.ConnectionMode.FakeUbi);
                // Triggered is also set when the login fails, so IsFailed is checked as well. On
                // failure the message carries the failure value and the collected log errors.
                Assert.True(GameSceneBuilder.RunUntilInRealTime(() => connection.Triggered, 60) && !connection.IsFailed, "login failed: " + connection.FailedValue + string.Join("\n", s_errors));
                OnlineMainProcess online = OnlineMainProcess.Instance;
                // The connection went through GuildService alone, so the instance flags are set by
                // hand.
                online.IsFullyInitialized = true;
                online.IsOnline = true;
                online.IsUsingHouston = true;
                online.IsUsingUbiServices = true;
                online.IsUsingRendezVous = true;
                string me = OnlineMainProcess.GuildService.PlayerProfileId;
                // The menu's profile id must equal the guild service's own id. The check on
                // m_profile below depends on the mailbox opening the player's own profile.
                OnlineMainProcess.Instance.PlayerProfile.ProfileId = me;
                // Errors logged during login are cleared, so only those raised by the mailbox tap
                // are checked.
                s_errors.Clear();
                scene.Menu.OnMailboxButtonReleased();
                Assert.Equal("Guild", CurrentState(scene.Menu));
                GameObject page = scene.Menu.GuildMenu.GetPage<GuildProfileContextMenu>();
                List<string> buttons = new List<string>();
                // The action buttons arrive over several frames, so the list is rebuilt on every
                // poll until "Chat" appears. On timeout the message shows the last list seen.
                Assert.True(GameSceneBuilder.RunUntilInRealTime(() =>
                {
                    buttons.Clear();
                    foreach (Transform child in Field<GameObject>(page.GetComponent<GuildContextMenu>(), "m_actionBarPanel").transform)
                    {
                        buttons.Add(child.GetComponent<GuildContexualListItem>().Text.text);
                    }
                    return buttons.Contains("Chat");
                }, 5), string.Join(",", buttons));
                Assert.True(page.activeInHierarchy);
                Assert.Equal(me, Field<MightyOnlineProfile>(page.GetComponent<GuildProfileContextMenu>(), "m_profile").ProfileId);
                Assert.Equal("Logout", buttons[0]);
                Assert.Contains("Info", buttons);
                Assert.Contains("Season", buttons);
                Assert.Contains("Mailbox", buttons);
                AssertNoErrors();
                Assert.Empty(s_errors);
            }
            finally
            {
                Rendavio.Online.OnlineConfiguration.IsUsingHouston = houston;
                Rendavio.Online.OnlineConfiguration.IsUsingUbiServices = ubi;
                Rendavio.Online.OnlineConfiguration.IsUsingRendezVous = rdv;
                Rendavio.Online.OnlineConfiguration.RdvIsLocalhost = local;
                Rendavio.Online.OnlineConfiguration.ApplicationId = appId;
                Rendavio.Online.OnlineConfiguration.ServerBaseUrl = baseUrl;
                // The server is stopped even when an assertion fails.
                server.Stop();
            }
        }

        [Fact]
        public void U9_feedback_opens_the_feedback_address()
        {
            MenuSceneBuilder scene = Start();
            scene.Menu.OnFeedbackButtonReleased();
            Assert.StartsWith("https://", Application.lastOpenedURL);
            Assert.Contains("feedback", Application.lastOpenedURL);
        }

        private static void OpenQuestMap(MightyMenuSystem menu)
        {
            menu.OnFooterButtonReleased(MightyMenuSystem.FooterButtons.Quest);
            // The map is usable only after both Animators have reported, so callers wait for the
            // count to reach 2.
            Assert.True(GameSceneBuilder.RunUntil(() => Field<int>(menu, "m_stateCompleteCalled") == 2));
        }

        [Fact]
        public void U10_choosing_a_castle_and_quest_starts_it_through_the_loading_scene()
        {
            MenuSceneBuilder scene = Start();
            MightyMenuSystem menu = scene.Menu;
            OpenQuestMap(menu);

            menu.ShowQuestSelection(scene.Castle);
            Assert.Equal(MenuStoryState.LevelSelection, MenuStoryQuest.Instance.State);
            // One press moves the difficulty from NORMAL to HARD. HARD quest 0 is unlocked before
            // the quest buttons are read.
            Field<Button>(MenuStoryQuest.Instance, "m_difficultyButton").onClick.Invoke();
            scene.Profile.UnlockStoryQuest(scene.Castle.CastleId, StoryCastleDifficulty.HARD, 0);
            MenuStoryQuestButton first = MenuStoryQuest.Instance.QuestSelectionMenu.GetComponentsInChildren<MenuStoryQuestButton>()[0];
            first.Button.onClick.Invoke();
            Assert.Equal(MenuStoryState.QuestBriefing, MenuStoryQuest.Instance.State);

            MenuStoryQuest.Instance.QuestBriefingMenu.PlayButton.onClick.Invoke();
            LevelDescriptor level = MightyGlobalData.Instance.CurrentLevelDesc;
            Assert.Equal(GameModes.Story, level.GameMode);
            Assert.Same(scene.Castle, level.CastleData);
            Assert.Equal(0, level.QuestIndex);
            Assert.Equal(StoryCastleDifficulty.HARD, level.CastleDifficulty);
            Assert.Null(level.SummonData);
            // The scene switch takes several frames, so the test polls until Loading is the active
            // scene.
            Assert.True(GameSceneBuilder.RunUntil(() => SceneManager.GetActiveScene().buildIndex == (int)ScenesIndex.Loading));
            AssertNoErrors();
        }

        [Fact]
        public void U11_difficulty_button_cycles_normal_hard_veryhard()
        {
            MenuSceneBuilder scene = Start();
            OpenQuestMap(scene.Menu);
            MenuStoryQuest quest = MenuStoryQuest.Instance;
            Text label = Field<Button>(quest, "m_difficultyButton").GetComponentInChildren<Text>();
            Assert.Equal(StoryCastleDifficulty.NORMAL, quest.m_castleDifficulty);
            var seen = new List<StoryCastleDifficulty>();
            for (int i = 0; i < 3; i++)
            {
                Field<Button>(quest, "m_difficultyButton").onClick.Invoke();
                seen.Add(quest.m_castleDifficulty);
            }
            // Three presses go HARD, VERYHARD, then wrap back to NORMAL, and the label follows.
            Assert.Equal(new[] { StoryCastleDifficulty.HARD, StoryCastleDifficulty.VERYHARD, StoryCastleDifficulty.NORMAL }, seen);
            Assert.Equal("NORMAL", label.text);
            AssertNoErrors();
        }

        private static MenuStoryQuestBriefing OpenBriefing(MenuSceneBuilder scene, int questIndex)
        {
            OpenQuestMap(scene.Menu);
            scene.Menu.ShowQuestSelection(scene.Castle);
            MenuStoryQuest.Instance.QuestSelectionMenu.GetComponentsInChildren<MenuStoryQuestButton>()[questIndex].Button.onClick.Invoke();
            Assert.Equal(MenuStoryState.QuestBriefing, MenuStoryQuest.Instance.State);
            return MenuStoryQuest.Instance.QuestBriefingMenu;
        }

        [Fact]
        public void U12_objective_tooltip_shows_the_objectives_description()
        {
            MenuSceneBuilder scene = Start();
            MenuStoryQuestBriefing briefing = OpenBriefing(scene, 0);
            StoryObjectiveTooltip tooltip = Field<StoryObjectiveTooltip>(scene.Menu, "m_tooltip");
            Assert.False(tooltip.gameObject.activeSelf);

            MenuStoryQuestObjectives objectives = briefing.GetComponentInChildren<MenuStoryQuestObjectives>();
            objectives.ObjectiveButtons[2].onClick.Invoke();
            Assert.True(tooltip.gameObject.activeSelf);
            Assert.Equal("Quest 0 objective 2", tooltip.GetComponentInChildren<Text>().text);
            // The tooltip is placed at the world position of the tapped objective button.
            Assert.Equal(objectives.ObjectiveButtons[2].transform.position, tooltip.transform.position);

            scene.Menu.OnBackButtonReleased();
            Assert.False(tooltip.gameObject.activeSelf);
            AssertNoErrors();
        }

        [Fact]
        public void U13_summon_button_shows_the_picked_summon_and_the_quest_takes_it()
        {
            MenuSceneBuilder scene = Start();
            MenuStoryQuestBriefing briefing = OpenBriefing(scene, 0);
            MenuStoryQuestSummonButton view = briefing.GetComponentInChildren<MenuStoryQuestSummonButton>();
            Button button = view.GetComponent<Button>();
            Assert.Equal(1f, Field<CanvasGroup>(view, "m_PickSummonElements").alpha);

            // Two presses go from no summon to summon 0, then to summon 1.
            button.onClick.Invoke();
            button.onClick.Invoke();
            SummonData picked = MenuStoryQuest.Instance.m_FakeSummonsData[1];
            Assert.Equal(0f, Field<CanvasGroup>(view, "m_PickSummonElements").alpha);
            Assert.Equal(1f, Field<CanvasGroup>(view, "m_SummonPickedElements").alpha);
            Assert.Equal("Summon 1", Field<Text>(view, "m_SummonNameLabel").text);
            // The metascore label is compared with no decimals in the invariant culture, so the
            // group separator doesn't depend on the machine locale.
            Assert.Equal(picked.GetMetascore().ToString("F0", System.Globalization.CultureInfo.InvariantCulture), Field<Text>(view, "m_SummonMetascoreLabel").text);

            briefing.PlayButton.onClick.Invoke();
            Assert.Same(picked, MightyGlobalData.Instance.CurrentLevelDesc.SummonData);
            Assert.True(MightyGlobalData.Instance.ShouldSpawnSummon);

            // Past the last summon comes "none" again.
            button.onClick.Invoke();
            button.onClick.Invoke();
            Assert.Equal(1f, Field<CanvasGroup>(view, "m_PickSummonElements").alpha);
            Assert.Null(MenuStoryQuest.Instance.GetSummonData());
            AssertNoErrors();
        }

        [Fact]
        public void U14_next_after_a_victory_opens_the_next_quests_briefing()
        {
            MenuSceneBuilder scene = Start();
            // Quest 0 won: quest 1 unlocked; the victory screen's Next is pressed.
            scene.Profile.CompleteStoryQuest(scene.Castle.CastleId, StoryCastleDifficulty.NORMAL, 0);
            scene.Profile.UnlockStoryQuest(scene.Castle.CastleId, StoryCastleDifficulty.NORMAL, 1);
            // OnNextButtonReleased is private and found by name, so renaming it makes GetMethod
            // return null and Invoke throw.
            typeof(MightyDropOpening).GetMethod("OnNextButtonReleased", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(MightyDropOpening.Instance, null);

            // The briefing opens over several frames, hence the poll.
            Assert.True(GameSceneBuilder.RunUntil(() => MenuStoryQuest.Instance.State == MenuStoryState.QuestBriefing));
            Assert.Equal(1, MenuStoryQuest.Instance.m_questIndex);
            Assert.Same(scene.Castle, MenuStoryQuest.Instance.m_castleData);
            Assert.Equal("Quest 1 - Dungeon I", Field<Text>(MenuStoryQuest.Instance.QuestBriefingMenu, "m_dungeonNameText").text);
            AssertNoErrors();
        }

        private static void Mouse(Vector2 position, bool down)
        {
            // Each call sets the pointer and then steps one frame so the touch zone reads the new
            // input.
            Input.mousePosition = position;
            Input.SetMouseButton(0, down);
            PlayerLoop.Step();
        }

        [Fact]
        public void U15_map_drag_scrolls_with_capped_momentum_and_a_tap_opens_the_castle()
        {
            MenuSceneBuilder scene = Start();
            OpenQuestMap(scene.Menu);
            MenuTouchZone zone = scene.Menu.MenuTouchZone;
            Func<float> time = () => Field<float>(zone, "m_animationNormTime");
            float w = Screen.width, h = Screen.height;

            // Tap on the castle in the middle of the screen.
            Mouse(new Vector2(w / 2, h / 2), true);
            Mouse(new Vector2(w / 2, h / 2), false);
            Assert.Equal(MenuStoryState.LevelSelection, MenuStoryQuest.Instance.State);
            Assert.Same(scene.Castle, MenuStoryQuest.Instance.m_castleData);

            // A drag down the screen scrolls forward (and leaves the quest list); a last flick is fast.
            float start = time();
            // While the button is held, the pointer moves down one tenth of the screen height per
            // frame, starting from 90%.
            for (float y = 0.9f; y >= 0.6f; y -= 0.1f)
            {
                Mouse(new Vector2(w / 2, h * y), true);
            }
            Assert.Equal(MenuStoryState.Idle, MenuStoryQuest.Instance.State);
            Assert.True(time() > start + 0.1f);
            // The jump from 60% to 10% of the height in one frame makes the release velocity high,
            // so the cap on momentum is actually reached.
            Mouse(new Vector2(w / 2, h * 0.1f), true);
            float released = time();

            // Momentum goes on after the release, never faster than the maximum speed, and slows.
            float[] steps = new float[4];
            float last = released;
            for (int i = 0; i < steps.Length; i++)
            {
                Mouse(new Vector2(w / 2, h * 0.1f), false);
                steps[i] = time() - last;
                last = time();
            }
            Assert.True(time() > released);
            // Each frame's advance must stay between zero and MaxVelocity. The 1e-4 allows for
            // float rounding.
            Assert.All(steps, step => Assert.InRange(step, 0f, zone.MaxVelocity + 1e-4f));
            // Comparing frame 4 with frame 2 shows the momentum decays after the release.
            Assert.True(steps[3] < steps[1]);
            AssertNoErrors();
        }

        private static MenuHero OpenHero(MightyMenuSystem menu)
        {
            menu.OnFooterButtonReleased(MightyMenuSystem.FooterButtons.Hero);
            // The hero page becomes active only after both transition Animators have reported.
            Assert.True(GameSceneBuilder.RunUntil(() => menu.HeroPage.gameObject.activeSelf));
            return menu.HeroPage;
        }

        /// <summary>
        /// The anchor is a private field name. Child 0 holds the gear icon and child 1 the
        /// better-gear arrow.
        /// </summary>
        private static GameObject HeroSlot(MenuHero hero, string anchor)
        {
            return Field<GameObject>(hero, anchor);
        }

        [Fact]
        public void U16_hero_page_shows_better_gear_arrows_and_optimize_equips_and_saves()
        {
            Gear helmet = null, sword = null;
            MenuSceneBuilder scene = Start(b =>
            {
                helmet = b.Give(GearType.Helmet, 2);
                sword = b.Give(GearType.OneHandSword, 4);
            });
            MenuHero hero = OpenHero(scene.Menu);

            Assert.True(HeroSlot(hero, "m_anchorHelmet").transform.GetChild(1).gameObject.activeSelf);
            Assert.True(HeroSlot(hero, "m_anchorMainHand").transform.GetChild(1).gameObject.activeSelf);
            Assert.False(HeroSlot(hero, "m_anchorBoot").transform.GetChild(1).gameObject.activeSelf);
            Assert.True(Field<GameObject>(hero, "m_betterEquipIndicator").activeSelf);
            Assert.Equal("OneHandSword", HeroSlot(hero, "m_anchorMainHand").transform.GetChild(0).GetComponent<Image>().sprite.name);

            // File.Delete doesn't throw on a missing file. Deleting first means the Exists check
            // proves that Optimize wrote the save.
            string save = System.IO.Path.Combine(Application.persistentDataPath, "PlayerProfile.sav");
            System.IO.File.Delete(save);
            float before = scene.Profile.Metascore;
            hero.OnOptimizePressed();

            Assert.Same(helmet, scene.Profile.Stash.GetEquippedGear(GearSlot.Helmet));
            Assert.Same(sword, scene.Profile.Stash.GetEquippedGear(GearSlot.MainHand));
            Assert.True(scene.Profile.Metascore > before);
            Assert.True(System.IO.File.Exists(save));
            Assert.False(HeroSlot(hero, "m_anchorHelmet").transform.GetChild(1).gameObject.activeSelf);
            Assert.False(Field<GameObject>(hero, "m_betterEquipIndicator").activeSelf);
            Assert.Equal(Mathf.RoundToInt(scene.Profile.Metascore).ToString(), Field<Text>(scene.Menu, "m_metascoreText").text.Replace(".", ""));
            Assert.False(scene.Menu.HeroPage == null);
            AssertNoErrors();
        }

        [Fact]
        public void U17_stash_lists_the_slots_gear_and_equip_saves_and_returns_to_the_hero_page()
        {
            Gear weak = null, strong = null;
            MenuSceneBuilder scene = Start(b =>
            {
                // This is the helmet the builder already equipped, which the stash list should put
                // first.
                weak = b.Profile.Stash.GetEquippedGear(GearSlot.Helmet);
                strong = b.Give(GearType.Helmet, 3);
                b.Give(GearType.Chest, 2);
            });
            MenuHero hero = OpenHero(scene.Menu);
            MenuEquipmentList list = scene.Menu.EquipmentPage;

            HeroSlot(hero, "m_anchorHelmet").GetComponent<Button>().onClick.Invoke();
            Assert.True(list.gameObject.activeSelf);
            Assert.False(hero.gameObject.activeSelf);
            // The equipped helmet leads, then the other helmet; no chest.
            List<Gear> listed = Field<List<Gear>>(list, "m_gears");
            Assert.Equal(new[] { weak, strong }, listed);
            Assert.True(list.GetCardButton(1).interactable);
            // Only two helmets are listed, so a third card can't be pressed.
            Assert.False(list.GetCardButton(2).interactable);
            // The stash count is padded to three digits against a cap of 150; for example, 5 items
            // give "Stash : 005/150".
            Assert.Equal("Stash : " + scene.Profile.Stash.StashCount.ToString("000") + "/150", Field<Text>(list, "m_subtitleText").text);

            // The save is deleted first so that Exists proves the equip wrote it.
            string save = System.IO.Path.Combine(Application.persistentDataPath, "PlayerProfile.sav");
            System.IO.File.Delete(save);
            list.GetCardButton(1).onClick.Invoke();
            list.OnEquipPressed();

            Assert.Same(strong, scene.Profile.Stash.GetEquippedGear(GearSlot.Helmet));
            Assert.True(System.IO.File.Exists(save));
            Assert.False(list.gameObject.activeSelf);
            Assert.True(hero.gameObject.activeSelf);
            AssertNoErrors();
        }

        [Fact]
        public void U10_a_castle_with_more_quests_after_one_with_fewer_shows_all_its_buttons()
        {
            MenuSceneBuilder scene = Start();
            OpenQuestMap(scene.Menu);
            // A castle of one quest shown on the same map castle first.
            CastleData small = MenuSceneBuilder.NewCastle("castle-small", 1);
            scene.Profile.UnlockStoryCastle(small);
            MenuStoryQuest.Instance.ShowStoryQuestSelection(scene.Metagame.m_storyCastles[0].menuCastle, small);

            scene.Menu.ShowQuestSelection(scene.Castle);
            // Passing true includes inactive buttons, so a button left hidden is still counted and
            // fails the check.
            MenuStoryQuestButton[] buttons = MenuStoryQuest.Instance.QuestSelectionMenu.GetComponentsInChildren<MenuStoryQuestButton>(true);
            Assert.All(buttons, button => Assert.True(button.gameObject.activeSelf));
            AssertNoErrors();
        }

        [Fact]
        public void U10_a_full_stash_or_no_weapon_refuses_the_quest()
        {
            MenuSceneBuilder scene = Start(b =>
            {
                // The stash is filled with pants until IsFull, so the stash error fires whatever
                // the cap is.
                while (!b.Profile.Stash.IsFull)
                {
                    b.Profile.Stash.AddStuffToStash(MenuSceneBuilder.NewGear(GearType.Pants));
                }
            });
            LevelDescriptor level = new LevelDescriptor(GameModes.Story, scene.Castle, 1);
            Assert.Equal(MightyMenuSystem.CanStartStoryQuestError.StashFull, scene.Menu.StartQuest(level));
            // A refused quest must not replace the current level descriptor.
            Assert.NotSame(level, MightyGlobalData.Instance.CurrentLevelDesc);
            Assert.Equal("Your stash is full!", Field<Text>(scene.Menu.ErrorPopup, "m_contentText").text);

            scene.Profile.Stash.UnequipStuff(scene.Profile.Stash.GetEquippedGear(GearSlot.MainHand));
            Assert.Equal(MightyMenuSystem.CanStartStoryQuestError.NoWeaponEquipped, scene.Menu.StartQuest(level));
            // Two seconds of frames show the refusal doesn't load another scene.
            PlayerLoop.Run(2f);
            Assert.Equal((int)ScenesIndex.Menu, SceneManager.GetActiveScene().buildIndex);
            AssertNoErrors();
        }

        private static List<string> StatRows(GearDetailsPopup popup)
        {
            var rows = new List<string>();
            foreach (GearStatisticUI row in popup.StatsLayout.GetComponentsInChildren<GearStatisticUI>())
            {
                rows.Add(row.GetComponentInChildren<Text>().text);
            }
            return rows;
        }

        [Fact]
        public void U18_gear_popup_compares_upgrades_equips_and_sells_then_back_is_free()
        {
            Gear helmet = null, spare = null;
            MenuSceneBuilder scene = Start(b =>
            {
                helmet = b.Give(GearType.Helmet, 2);
                spare = b.Give(GearType.Helmet, 0);
            });
            MightyMenuSystem menu = scene.Menu;
            GearDetailsPopup popup = GearDetailsPopup.Instance;
            MightyPlayerProfile profile = scene.Profile;

            GearDetailsPopup.ShowGearPopup(helmet, 2);
            Assert.True(GameSceneBuilder.Get<GameObject>(menu, "m_backButton").activeSelf);
            List<string> rows = StatRows(popup);
            Assert.NotEmpty(rows);
            Assert.Contains(rows, row => row.Contains("(+"));

            // Upgrade: the level rises, the cost is paid, the popup refreshes.
            uint gold = profile.Resources.SoftCurrency;
            ushort level = helmet.UpgradeLevel;
            // The cost is taken before the click because it depends on the upgrade level, which
            // the click raises.
            uint cost = GearSystemData.ComputeUpgradeCost(helmet);
            popup.UpgradeButtonComponentReference.UpgradeButtonReference.onClick.Invoke();
            Assert.Equal(level + 1, helmet.UpgradeLevel);
            Assert.Equal(gold - cost, profile.Resources.SoftCurrency);
            Assert.Equal(NumberFormatter.Format(profile.Resources.SoftCurrency, NumberFormatter.NumberFormat.BigNumber), Field<Text>(menu, "m_GoldText").text);

            // Equip closes the popup through the history and the close saves.
            string save = System.IO.Path.Combine(Application.persistentDataPath, "PlayerProfile.sav");
            System.IO.File.Delete(save);
            popup.EquipButton.onClick.Invoke();
            Assert.Same(helmet, profile.Stash.GetEquippedGear(GearSlot.Helmet));
            Assert.True(System.IO.File.Exists(save));
            // The back button hides once the history is empty after the close.
            Assert.False(GameSceneBuilder.Get<GameObject>(menu, "m_backButton").activeSelf);

            // Sell the spare: it leaves the stash, coins come in, the popup and its history entry go.
            menu.OnFooterButtonReleased(MightyMenuSystem.FooterButtons.Quest);
            GearDetailsPopup.ShowGearPopup(spare, 2);
            // One history entry comes from the castle map and one from the popup. After the sale
            // only the map's entry should remain, so a single Back returns Home.
            Assert.Equal(2, Field<List<HistoryCallback>>(menu, "m_historyCallbacks").Count);
            popup.SellButton.onClick.Invoke();
            // Gold is read after Sell is pressed but before Yes, so the rise shows the sale
            // happens only on confirmation.
            gold = profile.Resources.SoftCurrency;
            menu.GearSellPopupUI.OnYesTapped();
            Assert.DoesNotContain(spare, profile.Stash.StashedGear);
            Assert.True(profile.Resources.SoftCurrency > gold);
            // The check passes if the popup has no children to hide or its first one is hidden.
            Assert.False(popup.ChildrenToHide.Length > 0 && popup.ChildrenToHide[0].activeSelf);
            Assert.Single(Field<List<HistoryCallback>>(menu, "m_historyCallbacks"));
            // One Back now leaves the castle map for Home.
            menu.OnBackButtonReleased();
            Assert.Equal("Home", Field<string>(menu, "m_currentState"));
            AssertNoErrors();
        }

        private static string SkillLabel(MenuSkillButton button)
        {
            return Field<Text>(button, "m_visualSkillLabel").text;
        }

        [Fact]
        public void U19_skills_menu_equips_into_the_tapped_slot_swaps_and_saves()
        {
            // Skill 0 is equipped in the first slot before the scene is built, and the second slot
            // stays empty.
            MenuSceneBuilder scene = Start(b => b.Profile.EquippedSkills[0] = b.SkillList[0]);
            List<SkillData> skills = scene.SkillList;
            MenuSkills menu = scene.Skills;
            menu.Enable();

            MenuSkillButton[] slots = Field<MenuSkillButton[]>(menu, "m_selectionSkillButtons");
            MenuSkillButton[] collection = Field<MenuSkillButton[]>(menu, "m_collectionSkillButtons");
            Assert.Equal(4, collection.Length);
            Assert.Equal(0, slots[0].SkillIndex);
            Assert.True(slots[1].IsEmpty());
            // The labels read each skill's own level: 1, 2, then MAX for a level 3 skill.
            Assert.Equal(new[] { "1", "2" }, new[] { SkillLabel(collection[0]), SkillLabel(collection[1]) });
            // Gaining a level lets the third skill show MAX, while the fourth stays locked.
            scene.Profile.Experience.RewardExperience(scene.Profile.Experience.ExperienceToNextLevel);
            menu.Enable();
            collection = Field<MenuSkillButton[]>(menu, "m_collectionSkillButtons");
            Assert.Equal("MAX", SkillLabel(collection[2]));
            Assert.Equal(1f, Field<CanvasGroup>(collection[3], "m_visualLockedCanvas").alpha);

            // Equip skill C into the tapped third slot, past the empty second one.
            string save = System.IO.Path.Combine(Application.persistentDataPath, "PlayerProfile.sav");
            System.IO.File.Delete(save);
            collection[2].GetComponent<Button>().onClick.Invoke();
            menu.EquipSkill();
            slots[2].GetComponent<Button>().onClick.Invoke();
            // int.MaxValue is the SkillIndex of an empty slot. Skill 2 lands in the tapped third
            // slot, and the empty second slot is not filled first.
            Assert.Equal(new[] { 0, int.MaxValue, 2 }, Array.ConvertAll(slots, slot => slot.SkillIndex));
            Assert.Equal(new[] { skills[0], null, skills[2] }, scene.Profile.EquippedSkills);
            Assert.True(System.IO.File.Exists(save));

            // Equipped C moved into the empty second slot leaves the third one empty.
            collection[2].GetComponent<Button>().onClick.Invoke();
            menu.EquipSkill();
            slots[1].GetComponent<Button>().onClick.Invoke();
            Assert.Equal(new[] { 0, 2, int.MaxValue }, Array.ConvertAll(slots, slot => slot.SkillIndex));
            Assert.Equal(new[] { skills[0], skills[2], null }, scene.Profile.EquippedSkills);

            // Equipping A (in slot 0) over slot 1 swaps the two.
            collection[0].GetComponent<Button>().onClick.Invoke();
            menu.EquipSkill();
            slots[1].GetComponent<Button>().onClick.Invoke();
            // Skill 0 was in slot 0 and skill 2 in slot 1, so equipping skill 0 into slot 1 swaps
            // them rather than duplicating skill 0.
            Assert.Equal(new[] { 2, 0, int.MaxValue }, Array.ConvertAll(slots, slot => slot.SkillIndex));
            // Disable is called before the saved profile is read. The saved ids list only the
            // equipped skills in slot order, skipping the empty third slot.
            menu.Disable();
            Assert.Equal(new[] { skills[2], skills[0], null }, scene.Profile.EquippedSkills);
            Assert.Equal(new[] { skills[2].Guid, skills[0].Guid }, GameSceneBuilder.SavedProfile().m_skillsId);
            AssertNoErrors();
        }

        [Fact]
        public void U20_player_stat_rows_are_the_equipped_gears_sums()
        {
            MenuPlayerStatsLayout layout = null;
            Gear chest = null;
            MenuSceneBuilder scene = Start(b =>
            {
                GameObject stats = MenuSceneBuilder.Child(b.MenuUI, "PlayerStats");
                layout = stats.AddComponent<MenuPlayerStatsLayout>();
                // The prefab and the displayed stats are set by reflection before the scene is
                // built. The rows come out in HP, STR, DEF order.
                GameSceneBuilder.Set(layout, "m_gearStatisticPrefab", b.PrefabWith<GearStatisticUI>("StatRow"));
                GameSceneBuilder.Set(layout, "m_displayedStats", new[] { GameStats.HP, GameStats.STR, GameStats.DEF });
                chest = b.Give(GearType.Chest, 4);
            });
            // Only equipped gear counts toward a row, so the unequipped chest adds nothing until
            // it is equipped.
            Func<GameStats, float> sum = stat =>
            {
                float total = 0f;
                foreach (Gear gear in scene.Profile.Stash.StashedGear)
                {
                    if (gear.IsEquipped)
                    {
                        total += gear.Stats.GetStat(stat);
                    }
                }
                return total;
            };
            Func<string[]> rows = () => Array.ConvertAll(layout.GetComponentsInChildren<GearStatisticUI>(), row => row.ValueText.text);
            ListGearStatsUiDescription texts = scene.Menu.GearStatsUiDescriptionList;
            Func<string[]> expected = () => new[] { texts.HP.ComputeText(sum(GameStats.HP)), texts.STR.ComputeText(sum(GameStats.STR)), texts.DEF.ComputeText(sum(GameStats.DEF)) };

            Assert.True(sum(GameStats.HP) > 0f);
            Assert.Equal(expected(), rows());
            string before = rows()[0];

            scene.Profile.Stash.EquipStuff(chest);
            // The layout changes only after OnPlayerEquipmentChanged, so it is called straight
            // after EquipStuff.
            scene.Menu.OnPlayerEquipmentChanged();
            Assert.Equal(expected(), rows());
            Assert.NotEqual(before, rows()[0]);
            AssertNoErrors();
        }

        [Fact]
        public void U21_tips_error_and_warning_popups_and_the_download_question_hold_until_answered()
        {
            MenuSceneBuilder scene = Start();
            GameObject tipsObject = MenuSceneBuilder.Child(scene.MenuUI, "Tips");
            TipsMenu tips = tipsObject.AddComponent<TipsMenu>();
            // Hiding first means the active check proves ShowTips turned the object on.
            tips.HideTips();
            tips.ShowTips();
            Assert.True(tipsObject.activeSelf);
            tips.HideTips();
            Assert.False(tipsObject.activeSelf);

            // The download question: the coroutine waits for a button.
            GameObject popupObject = MenuSceneBuilder.Child(scene.MenuUI, "Download");
            MightyLoadingDownloadPopup popup = popupObject.AddComponent<MightyLoadingDownloadPopup>();
            // The serialized references are filled while the object is active. It is then
            // deactivated so WaitForAnswer has to show it.
            scene.Fill(popupObject);
            popupObject.SetActive(false);
            Toggle dontAsk = GameSceneBuilder.Get<Toggle>(popup, "dontAskCheckbox");
            // Ticking "don't ask" before the first answer makes the second question finish without
            // a button press.
            dontAsk.isOn = true;
            bool answered = false;
            IEnumerator<object> Ask()
            {
                // The outer coroutine resumes only after WaitForAnswer ends, so answered marks the
                // end of the question.
                yield return scene.Menu.StartCoroutine(popup.WaitForAnswer());
                answered = true;
            }
            scene.Menu.StartCoroutine(Ask());
            // A full second without a button press must leave the question open.
            PlayerLoop.Run(1f);
            Assert.False(answered);
            Assert.True(popupObject.activeSelf);
            GameSceneBuilder.Get<Button>(popup, "downloadButton").onClick.Invoke();
            PlayerLoop.Run(0.2f);
            Assert.True(answered);
            Assert.True(popup.ShouldDownload);
            Assert.False(popupObject.activeSelf);
            // Asked once with "don't ask again": the next question answers itself.
            answered = false;
            scene.Menu.StartCoroutine(Ask());
            // With "don't ask" remembered, one frame is enough for the answer.
            PlayerLoop.Step();
            Assert.True(answered);

            // The error popup shows its message; OK closes it.
            MightyErrorPopup error = scene.Menu.ErrorPopup;
            error.Show("Something broke");
            Assert.True(error.gameObject.activeSelf);
            Assert.Equal("Something broke", Field<Text>(error, "m_contentText").text);
            Field<Button>(error, "m_okButton").onClick.Invoke();
            Assert.False(error.gameObject.activeSelf);

            // The metascore warning shows, its button runs the given step, and it hides.
            bool goneOn = false;
            scene.Menu.ShowMetascoreWarningPopup();
            CanvasGroup warning = scene.Menu.MetascoreWarningPopup.GetComponent<CanvasGroup>();
            Assert.Equal(1f, warning.alpha);
            // The callback is set after the warning shows and before GoToNextMenu runs it.
            scene.Menu.MetascoreWarningPopup.SetGoToMenuButtonCallback(() => goneOn = true);
            scene.Menu.MetascoreWarningPopup.GoToNextMenu();
            scene.Menu.HideMetascoreWarningPopup();
            Assert.True(goneOn);
            Assert.Equal(0f, warning.alpha);
            AssertNoErrors();
        }
    }
}
