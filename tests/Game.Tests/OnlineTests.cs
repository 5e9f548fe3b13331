using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using GameServer;
using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;
using Rendavio.Online.OMS;
using Rendavio.Online.RendezVous;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using WelroLor;
using Xunit;
using static Game.Tests.GameSceneBuilder;

namespace Game.Tests
{
    /// <summary>
    /// The server stand-in, started once on a free loopback port for the whole class, holding
    /// one DLC package of the game's version.
    /// </summary>
    public sealed class OnlineServerFixture : IDisposable
    {
        public const string DlcVersion = "1.2.0";

        public Server Server { get; } = new Server();

        public OnlineServerFixture()
        {
            string dlc = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "welrolor-tests", Guid.NewGuid().ToString("N"));
            string package = System.IO.Path.Combine(dlc, "welrolor", "1.0", DlcVersion, "Android");
            System.IO.Directory.CreateDirectory(package);
            System.IO.File.WriteAllText(System.IO.Path.Combine(package, "environment_dlc"), "{\"DlcVariation\": \"Loading/TestVariation\"}");
            Server.Start(0, dlc);
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    /// <summary>
    /// Login, guild and online jobs against the server stand-in.
    /// </summary>
    public partial class OnlineTests : IClassFixture<OnlineServerFixture>
    {
        private const BindingFlags c_all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly Server m_server;

        public OnlineTests(OnlineServerFixture fixture)
        {
            m_server = fixture.Server;
            TestScene.Reset();
            m_server.Reset();
            RestartAsyncManager();
            s_sceneExceptions = 0;
            s_errors.Clear();
            Application.logMessageReceived -= KeepError;
            Application.logMessageReceived += KeepError;

            OnlineConfiguration.ServerBaseUrl = m_server.BaseUrl;
            OnlineConfiguration.IsOffline = false;
            OnlineConfiguration.UseDebugLogin = false;
            OnlineConfiguration.AskForPlayerName = false;
            OnlineConfiguration.ResetAccount = false;
            OnlineConfiguration.UbiserviceDebugProfileIndex = 0;
            OnlineConfiguration.RdvUseUbiAuth = false;
            OnlineMainProcess online = OnlineMainProcess.Instance;
            online.IsOnline = false;
            online.IsFullyInitialized = false;
            online.TargetProfileId = null;
            online.TargetGuildId = -1;
            online.StateName = null;
            Set(online, "m_playerProfile", new MightyOnlineProfile());
            Set(online, "m_playerGuild", null);
            Set(online, "m_targetGuild", null);
            Set(online, "m_targetProfile", null);
        }

        #region Scene helpers

        /// <summary>
        /// The engine reset drops the async manager's updater object; a new one takes its place.
        /// </summary>
        private static void RestartAsyncManager()
        {
            Type type = typeof(GuildService).Assembly.GetType("Rendavio.Online.AsyncManager");
            object manager = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            FieldInfo singleton = type.GetField("m_singleton", c_all);
            // Requests of an earlier test are not delivered into this one.
            ((System.Collections.IDictionary)type.GetField("m_tasks", c_all).GetValue(manager)).Clear();
            if ((GameObject)singleton.GetValue(manager) == null)
            {
                var go = new GameObject("AsyncManager");
                UnityEngine.Object.DontDestroyOnLoad(go);
                singleton.SetValue(manager, go);
                type.GetMethod("RegisterUpdateable").Invoke(manager, new[] { manager });
            }
        }

        /// <summary>
        /// Fills every empty serialized GameObject or component field with a new child object, as
        /// the scene would.
        /// </summary>
        private static void Wire(Component component)
        {
            for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(c_all | BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic || field.GetCustomAttribute<SerializeField>() != null;
                    if (!serialized || field.GetValue(component) as UnityEngine.Object != null)
                        continue;
                    var child = new GameObject(field.Name);
                    child.transform.SetParent(component.transform);
                    if (field.FieldType == typeof(GameObject))
                        field.SetValue(component, child);
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
                        field.SetValue(component, child.AddComponent(field.FieldType));
                }
            }
        }

        /// <summary>
        /// The base scene's part for the online jobs: MainProcess with its loaders, the global data
        /// with a default profile, the save and tutorial managers and the guild service.
        /// </summary>
        private static void BaseScene()
        {
            Scene<GuildService>("GuildService");
            Scene<MainProcess>("MainProcess", Wire);
            // The log handler quits on any error: the tests count errors instead.
            LogHandler.UnregisterLogHandler();
            CreateGlobalData();
            MightyGlobalData.Instance.PlayerProfile.TutorialProgression.m_areTutorialsAllowed = false;
            Scene<MightyTutorialManager>("Tutorials");
            // The start loads the Login scene, where the login screen lives.
            PlayerLoop.Run(1.2f);
            Assert.Equal(ScenesIndex.Login, CurrentScene());
            Assert.True(PlayerLoop.ExceptionCount == 0, "base scene: " + PlayerLoop.LastException);
        }

        private static GuildService Guild { get { return OnlineMainProcess.GuildService; } }

        /// <summary>
        /// Runs frames until done or 40 s of real time, more
        /// than the player profile's 30 s auto-update, which brings a change whose refetch was lost.
        /// </summary>
        private static bool RunUntil(Func<bool> done, double seconds = 40)
        {
            return RunUntilInRealTime(done, seconds);
        }

        /// <summary>
        /// The own guild finishes a dungeon that clears chapter 1 (100 points).
        /// </summary>
        private static void ClearFirstChapter()
        {
            Await(Guild.FinishInstance(new List<DungeonFinishedDelta>
            {
                new DungeonFinishedDelta { Type = "kill", Parameters = "enemy", Value = 100 },
                new DungeonFinishedDelta { Type = "complete", Parameters = "dungeon", Value = 3 }
            }));
        }

        private static void Await(Async request)
        {
            Assert.True(RunUntil(() => request.Triggered), "request never answered");
            Assert.False(request.IsFailed, "request failed: " + request.FailedValue);
            // One more tick delivers the main-thread handlers.
            RunUntil(() => false, 0.1);
        }

        private static ScenesIndex CurrentScene()
        {
            return Get<ScenesIndex>(MainProcess.Instance, "m_currentScene");
        }

        #endregion

        #region Online helpers

        private static readonly HttpClient s_http = new HttpClient();

        /// <summary>
        /// Logs in as the debug login does with all three services on (FakeUbi: a local ticket),
        /// the new Houston profile holding the soft currency; then sets the online state as
        /// MenuLogin does after a login.
        /// </summary>
        private static void LoginOnline(int softCurrency = 500)
        {
            OnlineConfiguration.IsUsingHouston = true;
            OnlineConfiguration.HoustonVersion = "0.0.1";
            OnlineConfiguration.HoustonPortal = "All";
            OnlineConfiguration.IsUsingUbiServices = true;
            OnlineConfiguration.IsUsingNativeUbiServices = false;
            OnlineConfiguration.IsUsingRendezVous = true;
            OnlineConfiguration.RdvIsLocalhost = true;
            OnlineConfiguration.ApplicationId = "YOUR_UAT_APP_ID_B";
            var connection = new ConnectionCB();
            connection.CreateNewFederatedProfile = name =>
            {
                var profile = new FederatedProfile();
                profile.Add("public", JSON.Parse("{\"Name\":\"" + name + "\",\"Level\":5}"));
                profile.Add("private", JSON.Parse("{\"SoftCurrency\":" + softCurrency + "}"));
                return profile;
            };
            Guild.Connect(connection, ConnectionMode.FakeUbi);
            Await(connection);
            OnlineMainProcess online = OnlineMainProcess.Instance;
            online.PlayerProfile.ProfileId = Guild.PlayerProfileId;
            online.IsFullyInitialized = true;
            online.IsOnline = true;
            online.IsUsingHouston = true;
            online.IsUsingUbiServices = true;
            online.IsUsingRendezVous = true;
        }

        /// <summary>
        /// A plain call to the stand-in, as another player (profileId) when given.
        /// </summary>
        private JsonNode Http(string method, string path, string body = null, string profileId = null)
        {
            using (var request = new HttpRequestMessage(new HttpMethod(method), m_server.BaseUrl + path))
            {
                if (profileId != null)
                {
                    request.Headers.TryAddWithoutValidation("Ubi-AppId", "test");
                    request.Headers.TryAddWithoutValidation("Authorization", "ubi_v1 t=" + Server.MakeTicket(profileId, profileId, "uplay"));
                }
                if (body != null)
                    request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                HttpResponseMessage response = s_http.Send(request);
                string text = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.IsSuccessStatusCode, method + " " + path + ": " + text);
                return JsonNode.Parse(text);
            }
        }

        /// <summary>
        /// Another player known to every service: a Houston profile with a name, and a content
        /// profile linking the RendezVous profile id to it. Returns the profile id.
        /// </summary>
        private string OtherPlayer(string name)
        {
            string profileId = Server.HashGuid("pid:" + name);
            JsonNode device = Http("GET", "/houston/user_profile?action=register&deviceuid=" + name)["device"];
            string data = Uri.EscapeDataString("{\"public\":{\"Name\":\"" + name + "\",\"Level\":3},\"private\":{}}");
            Http("GET", "/houston/user_profile?action=game_set&ubimobi_access_token=" + (string)device["ubimobi_access_token"] + "&data=" + data);
            Http("POST", "/public/gameinfo_storage/v1/gameinfo_storage/entity/user_profile", "{\"federated_id\":\"" + (string)device["federated_id"] + "\"}", profileId);
            return profileId;
        }

        private long OtherClan(string leader, string name, string status)
        {
            string body = "{\"name\":\"" + name + "\",\"tag\":\"\",\"countryCode\":\"DE\",\"applicationStatus\":\"" + status + "\",\"metadata\":{\"banner\":\"guild_icon2\"}}";
            return (long)Http("POST", "/public/clans/v1/clans/mighty_guild", body, leader)["id"];
        }

        private JsonNode ServerClan(long clanId)
        {
            return Http("GET", "/public/clans/v1/clans/mighty_guild/" + clanId, null, Guild.PlayerProfileId);
        }

        /// <summary>
        /// The Menu scene (MenuSceneBuilder) whose guild menu spawns the given pages, each built
        /// like its prefab: the components, then every serialized reference filled.
        /// </summary>
        private static GuildMenu GuildScene(params Type[][] pages)
        {
            GuildMenu menu = null;
            MenuSceneBuilder.Build(b =>
            {
                // Before the menu's first frame, so no request goes out through the menu's services.
                KeepOneGuildService();
                menu = (GuildMenu)GameSceneBuilder.Get<Dictionary<Type, object>>(b, "m_shared")[typeof(GuildMenu)];
                menu.Menus = pages.Where(p => p[0] != typeof(GuildMessagePopup)).Select(components => Page(b, components)).ToArray();
                menu.Popups = pages.Where(p => p[0] == typeof(GuildMessagePopup)).Select(components => Prefab(Page(b, components))).ToArray();
            });
            if (!menu.gameObject.activeInHierarchy)
            {
                menu.gameObject.SetActive(true);
            }
            // Shop popups stay closed during the guild jobs.
            foreach (PurchaseInfoPopup popup in UnityEngine.Object.FindObjectsOfType<PurchaseInfoPopup>())
            {
                popup.gameObject.SetActive(false);
            }
            PlayerLoop.Step();
            s_sceneExceptions = PlayerLoop.ExceptionCount;
            return menu;
        }

        /// <summary>
        /// The menu scene brings its own guild service, whose Init takes over the shared services:
        /// the logged-in one is kept, as the game holds only scene 0's.
        /// </summary>
        private static void KeepOneGuildService()
        {
            GuildService guild = Guild;
            foreach (GuildService extra in UnityEngine.Object.FindObjectsOfType<GuildService>().Where(g => g != guild))
                UnityEngine.Object.DestroyImmediate(extra);
            foreach (object service in new object[] { guild.RestUbiServices, guild.NativeUbiServices, guild.RendezVous, guild.OnlineMobileServices })
                typeof(ManualSingleton<>).MakeGenericType(service.GetType()).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, service);
        }

        private static readonly List<string> s_errors = new List<string>();

        private static void KeepError(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception)
                s_errors.Add(message);
        }

        // Exceptions the menu scene's other parts threw while it was built.
        private static int s_sceneExceptions;

        private static GameObject Page(MenuSceneBuilder b, Type[] components)
        {
            var page = new GameObject(components[0].Name);
            page.AddComponent<RectTransform>();
            page.SetActive(false);
            foreach (Type type in components)
            {
                if (page.GetComponent(type) == null)
                    page.AddComponent(type);
            }
            b.Fill(page);
            // What the prefabs hold beyond their references: labels in buttons, dropdown options,
            // the row and message templates.
            foreach (Button button in page.GetComponentsInChildren<Button>(true).Where(x => x.GetComponentInChildren<Text>(true) == null))
                MenuSceneBuilder.Child(button.gameObject, "Text").AddComponent<Text>();
            foreach (Dropdown dropdown in page.GetComponentsInChildren<Dropdown>(true))
                dropdown.options = new[] { "0", "1", "2", "3" }.Select(x => new Dropdown.OptionData(x)).ToList();
            foreach (GuildContextMenu context in page.GetComponentsInChildren<GuildContextMenu>(true))
            {
                GameObject item = Get<GameObject>(context, "m_menuItem");
                item.AddComponent<Button>();
                item.AddComponent<GuildContexualListItem>().Text = item.AddComponent<Text>();
            }
            foreach (GuildSearchMenu search in page.GetComponentsInChildren<GuildSearchMenu>(true))
            {
                Get<GameObject>(search, "m_advancedOptionsPanel").AddComponent<LayoutElement>();
                Get<GameObject>(search, "m_recommandationsPanel").AddComponent<LayoutElement>();
                GameObject row = Get<GameObject>(search, "m_guildListItem");
                row.AddComponent<GuildListItem>();
                b.Fill(row);
                Get<GameObject>(row.GetComponent<GuildListItem>(), "m_guildInfoPanel").AddComponent<Image>();
            }
            foreach (GuildDetailsMenu details in page.GetComponentsInChildren<GuildDetailsMenu>(true))
            {
                GameObject row = Get<GameObject>(details, "m_listItem");
                row.AddComponent<GuildProfileListItem>();
                b.Fill(row);
            }
            foreach (GuildPlayerMailboxMenu mailbox in page.GetComponentsInChildren<GuildPlayerMailboxMenu>(true))
            {
                GameObject row = Get<GameObject>(mailbox, "m_messageTemplate");
                GuildPlayerMailboxListItem item = row.AddComponent<GuildPlayerMailboxListItem>();
                b.Fill(row);
                foreach (string button in new[] { "m_expandButon", "m_leftButton", "m_midButton", "m_rightButton", "m_leftLinkButton", "m_midLinkButton", "m_rightLinkButton" })
                    MenuSceneBuilder.Child(Get<GameObject>(item, button), "Text").AddComponent<Text>();
            }
            foreach (GuildRankingMenu ranking in page.GetComponentsInChildren<GuildRankingMenu>(true))
            {
                GameObject row = Get<GameObject>(ranking, "m_itemTemplate");
                row.SetActive(false);
                row.AddComponent<GuildListItem>();
                b.Fill(row);
                Get<GameObject>(row.GetComponent<GuildListItem>(), "m_guildInfoPanel").AddComponent<Image>();
            }
            foreach (GuildSeasonMenu season in page.GetComponentsInChildren<GuildSeasonMenu>(true))
            {
                GameObject chapter = Get<GameObject>(season, "m_guildChapterMenuTemplate");
                chapter.SetActive(false);
                chapter.AddComponent<Image>();
                GuildChapterMenu chapterMenu = chapter.AddComponent<GuildChapterMenu>();
                b.Fill(chapter);
                GameObject objective = Get<GameObject>(chapterMenu, "m_objectiveTemplate");
                objective.AddComponent<GuildSeasonObjectiveListItem>();
                b.Fill(objective);
            }
            foreach (GuildQuestDungeonMenu dungeon in page.GetComponentsInChildren<GuildQuestDungeonMenu>(true))
            {
                GameObject row = Get<GameObject>(dungeon, "m_inputTemplate");
                GuildQuestDungeonListItem item = row.AddComponent<GuildQuestDungeonListItem>();
                b.Fill(row);
                Set(item.Dropdown, "m_captionText", MenuSceneBuilder.Child(item.Dropdown.gameObject, "Label").AddComponent<Text>());
                item.Dropdown.options = new[] { "", "kill enemy", "complete dungeon", "kill boss", "collect gold" }.Select(x => new Dropdown.OptionData(x)).ToList();
            }
            foreach (GuildChatMenu chat in page.GetComponentsInChildren<GuildChatMenu>(true))
            {
                foreach (string template in new[] { "m_playerMessageTemplate", "m_otherMessageTemplate", "m_notificationMessageTemplate" })
                {
                    GameObject message = Get<GameObject>(chat, template);
                    message.AddComponent<GuildChatMessageBehaviourScript>();
                    foreach (string label in new[] { "RoleText", "PlayerNameText", "DateText", "MessageText" })
                        MenuSceneBuilder.Child(message, label).AddComponent<Text>();
                }
            }
            return page;
        }

        /// <summary>
        /// A popup is instantiated straight from its prefab, which is active: the template is kept
        /// active under an inactive holder, so only its copies wake.
        /// </summary>
        private static GameObject Prefab(GameObject template)
        {
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            template.transform.SetParent(holder.transform, false);
            template.SetActive(true);
            return template;
        }

        private static T Open<T>(GuildMenu menu) where T : Component
        {
            menu.ChangeSubstate<T>();
            PlayerLoop.Step();
            return menu.GetPage<T>().GetComponent<T>();
        }

        /// <summary>
        /// Presses the context menu entry of that name.
        /// </summary>
        private static void Press(Component page, string entry)
        {
            // The entries are rebuilt on the next frame (the old ones go at its end).
            PlayerLoop.Step();
            PlayerLoop.Step();
            GuildContexualListItem item = null;
            RunUntil(() => (item = page.GetComponentsInChildren<GuildContexualListItem>().FirstOrDefault(i => i.Text.text == entry)) != null, 5);
            Assert.True(item != null, "no entry " + entry + " in " + string.Join(", ", page.GetComponentsInChildren<GuildContexualListItem>().Select(i => i.Text.text)));
            item.OnButtonClicked();
        }

        /// <summary>
        /// The player creates a guild, and the player's profile is refreshed to show it.
        /// </summary>
        private static long CreateOwnGuild(string name, string status = "AutoAccepted")
        {
            Await(Guild.CreateGuild(name, "guild_icon1", "d", status, 1, 0, "FR"));
            OnlineMainProcess.Instance.PlayerProfile.Request();
            Assert.True(RunUntil(() => OnlineMainProcess.Instance.PlayerProfile.GuildId != -1));
            return Guild.GetPlayerGuildId();
        }

        private static List<string> Rows(GuildDetailsMenu details)
        {
            return Get<GameObject[]>(details, "Members").Where(r => r != null && r.activeSelf).Select(r => r.GetComponent<GuildProfileListItem>().PlayerNameText.text).ToList();
        }

        /// <summary>
        /// Clicks the details list row of that player, then the context menu entry.
        /// </summary>
        private static void RowAction(GuildMenu menu, string player, string entry)
        {
            GuildDetailsMenu details = menu.GetPage<GuildDetailsMenu>().GetComponent<GuildDetailsMenu>();
            // The names come with the members' profiles, which may land after the page's last redraw.
            Assert.True(RunUntil(() => { details.RefreshUI(); return Rows(details).Contains(player); }), player + " not in " + string.Join(", ", Rows(details)));
            GuildProfileListItem row = Get<GameObject[]>(details, "Members").First(r => r != null && r.activeSelf && r.GetComponent<GuildProfileListItem>().PlayerNameText.text == player).GetComponent<GuildProfileListItem>();
            if (UnityEngine.EventSystems.EventSystem.current == null)
                new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(row.Button.gameObject);
            row.Button.onClick.Invoke();
            GameObject context = menu.GetPage<GuildProfileContextMenu>();
            Press(context.transform, entry);
            context.GetComponent<GuildContextMenu>().OnCloseButtonClicked();
        }

        private static void NoExceptions()
        {
            Assert.True(PlayerLoop.ExceptionCount == s_sceneExceptions, "exception: " + PlayerLoop.LastException);
        }

        #endregion

        #region Login

        [Fact]
        public void U1_online_login_reaches_menu()
        {
            BaseScene();
            MenuLogin login = LoginScene();

            Assert.True(RunUntil(() => OnlineMainProcess.Instance.IsOnline), "login did not end: " + Get<Text>(login, "m_infoText").text);
            Assert.False(string.IsNullOrEmpty(Guild.PlayerProfileId));
            Assert.Equal(Guild.PlayerProfileId, OnlineMainProcess.Instance.PlayerProfile.ProfileId);
            Assert.False(string.IsNullOrEmpty(Guild.PlayerFederatedId));
            PlayerLoop.Run(1.5f);
            Assert.Equal(ScenesIndex.Menu, CurrentScene());
            Assert.Equal(0, PlayerLoop.ExceptionCount);
        }

        private static MenuLogin LoginScene()
        {
            return Scene<MenuLogin>("Login", login =>
            {
                Wire(login);
                foreach (string dropdown in new[] { "m_sandboxDropdown", "m_deviceAcountDropdown" })
                    Get<Dropdown>(login, dropdown).options = new[] { "A", "B", "C", "D", "E" }.Select(x => new Dropdown.OptionData(x)).ToList();
                Get<GameObject>(login, "m_accoutNameMenu").SetActive(false);
            });
        }

        private static void Toggle(MenuLogin login, string toggle, bool on)
        {
            Get<Toggle>(login, toggle).isOn = on;
        }

        [Fact]
        public void U1_failures_retry_three_times()
        {
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            OnlineConfiguration.ServerBaseUrl = "http://127.0.0.1:" + ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            BaseScene();
            MenuLogin login = LoginScene();
            Assert.True(RunUntil(() => Get<int>(login, "m_connectionTry") == 3 && Get<ConnectionCB>(login, "m_connectionCB") == null));
            RunUntil(() => false, 0.5);
            Assert.Equal(3, Get<int>(login, "m_connectionTry"));
            Assert.Null(Get<ConnectionCB>(login, "m_connectionCB"));
            Assert.False(OnlineMainProcess.Instance.IsOnline);
            Assert.StartsWith("Connection failed.", Get<Text>(login, "m_infoText").text);
            Assert.True(Get<GameObject>(login, "m_loginPanel").activeSelf);
        }

        [Fact]
        public void U2_debug_panel_choices_reach_config_and_are_saved()
        {
            BaseScene();
            OnlineConfiguration.UseDebugLogin = true;
            MenuLogin login = LoginScene();
            Assert.True(Get<GameObject>(login, "m_debugLoginPanel").activeSelf);
            Toggle(login, "m_useHoustonToggle", true);
            Toggle(login, "m_useUbiservicesToggle", true);
            Toggle(login, "m_useRendezVousToggle", true);
            Toggle(login, "m_useNativeUbiServiceToggle", false);
            Toggle(login, "m_useAutoLoginToggle", false);
            // The first sandbox: RendezVous on its named remote sandbox, in the space of the
            // UbiServices session.
            Get<Dropdown>(login, "m_sandboxDropdown").value = 0;

            login.OnSilentLoginButtonClicked();
            Assert.True(RunUntil(() => OnlineMainProcess.Instance.IsOnline), Get<Text>(login, "m_infoText").text);
            Assert.Equal(0, Get<int>(login, "m_connectionTry"));
            Assert.True(OnlineConfiguration.IsUsingHouston && OnlineConfiguration.IsUsingUbiServices && OnlineConfiguration.IsUsingRendezVous);
            Assert.False(OnlineConfiguration.IsUsingNativeUbiServices);
            Assert.Equal("YOUR_UAT_APP_ID_A", OnlineConfiguration.ApplicationId);
            Assert.Equal("CS_PC_UAT_A", Guild.RendezVous.SandboxName);
            Assert.Equal(Guild.PlayerProfileId, OnlineMainProcess.Instance.PlayerProfile.ProfileId);

            var saved = new LoginOption();
            SaveManager.Instance.loadSavable(saved);
            Assert.Equal(0, saved.OnlineOption.SandboxIndex);
            Assert.True(saved.OnlineOption.IsUsingRendezVous);
            Assert.False(saved.OnlineOption.IsUsingNativeUbiservice);
            Assert.False(saved.OnlineOption.IsUsingAutoLogin);
            Assert.Equal("SilentLogin", saved.OnlineOption.AutoLoginMethod);
            NoExceptions();
        }

        [Fact]
        public void U2_reset_account_deletes_the_local_profile()
        {
            BaseScene();
            string save = System.IO.Path.Combine(Application.persistentDataPath, "PlayerProfile.sav");
            Assert.True(System.IO.File.Exists(save));
            OnlineConfiguration.UseDebugLogin = true;
            MenuLogin login = LoginScene();
            Toggle(login, "m_resetAccount", true);
            Toggle(login, "m_useHoustonToggle", false);
            Toggle(login, "m_useUbiservicesToggle", false);
            Toggle(login, "m_useRendezVousToggle", false);
            login.OnSilentLoginButtonClicked();
            Assert.False(System.IO.File.Exists(save));
        }

        [Fact]
        public void U3_offline_play_stays_local()
        {
            BaseScene();
            OnlineConfiguration.IsOffline = true;
            LoginScene();
            Assert.False(OnlineMainProcess.Instance.IsOnline);
            OnlineMainProcess.Instance.SaveProfile();
            PlayerLoop.Run(1.5f);
            Assert.Equal(ScenesIndex.Menu, CurrentScene());
            Assert.Null(Guild.OnlineMobileServices.RegisteredDevice);
            Assert.Null(Guild.RestUbiServices.Authentification);
            NoExceptions();
        }

        [Fact]
        public void U4_cancel_stops_without_retry()
        {
            BaseScene();
            MenuLogin login = LoginScene();
            login.OnCancelButton();
            RunUntil(() => false, 1);
            Assert.Equal(0, Get<int>(login, "m_connectionTry"));
            Assert.Null(Get<ConnectionCB>(login, "m_connectionCB"));
            Assert.False(OnlineMainProcess.Instance.IsOnline);
            Assert.True(Get<GameObject>(login, "m_loginPanel").activeSelf);
        }

        [Fact]
        public void U4_account_name_creates_the_profile()
        {
            BaseScene();
            OnlineConfiguration.AskForPlayerName = true;
            MenuLogin login = LoginScene();
            GameObject nameMenu = Get<GameObject>(login, "m_accoutNameMenu");
            Assert.True(RunUntil(() => nameMenu.activeSelf));
            Get<InputField>(login, "m_inputField").text = "Freya";
            login.OnContinueAccountNameButtonClicked();
            Assert.True(RunUntil(() => OnlineMainProcess.Instance.IsOnline));
            Assert.False(nameMenu.activeSelf);
            Assert.Equal("Freya", Guild.GetPlayerFederatedProfile()["public"]["Name"].Value);
            NoExceptions();
        }

        [Fact]
        public void U5_logout_clears_auto_login_and_goes_back()
        {
            BaseScene();
            var option = new LoginOption();
            option.OnlineOption.AutoLoginMethod = "SilentLogin";
            SaveManager.Instance.Save(option, true);
            MainProcess.Instance.LoadStartingScene();
            PlayerLoop.Run(1.5f);
            Assert.Equal(ScenesIndex.Menu, CurrentScene());

            OnlineMainProcess.Instance.Logout();
            var saved = new LoginOption();
            SaveManager.Instance.loadSavable(saved);
            Assert.Equal(string.Empty, saved.OnlineOption.AutoLoginMethod);
            PlayerLoop.Run(0.5f);
            Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
            Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.sceneCount);
            NoExceptions();
        }

        #endregion

        #region Guild

        [Fact]
        public void G1_guild_home_shows_join_or_chat()
        {
            Scene<GuildService>("GuildService");
            LoginOnline();
            GuildMenu menu = GuildScene(new[] { typeof(GuildJoinMenu) }, new[] { typeof(GuildChatMenu) });

            menu.Home();
            PlayerLoop.Step();
            Assert.True(menu.GetPage<GuildJoinMenu>().activeSelf);
            Assert.False(menu.GetPage<GuildChatMenu>().activeSelf);

            CreateOwnGuild("Home Guild");
            menu.Home();
            PlayerLoop.Step();
            Assert.True(menu.GetPage<GuildChatMenu>().activeSelf);
            Assert.False(menu.GetPage<GuildJoinMenu>().activeSelf);
            NoExceptions();
        }

        [Fact]
        public void G2_create_guild_from_the_form()
        {
            Scene<GuildService>("GuildService");
            LoginOnline(softCurrency: 500);
            GuildMenu menu = GuildScene(new[] { typeof(GuildCreateMenu) });
            GuildCreateMenu create = Open<GuildCreateMenu>(menu);
            GuildSettings settings = Get<GuildSettings>(create, "m_guildSettings");
            Get<InputField>(settings, "m_guildNameInputField").text = "Iron Wolves";
            Get<InputField>(settings, "m_descriptionInputField").text = "We hunt";
            Get<Dropdown>(settings, "m_typeDropdown").value = 1;
            Get<InputField>(settings, "m_mightyRequiredInputField").text = "10";
            // An empty level field is no requirement.
            Get<InputField>(settings, "m_levelRequiredInputField").text = string.Empty;
            settings.OnLocationSelected("DE", "Germany");
            PlayerLoop.Step();
            Assert.True(Get<Button>(create, "m_okButton").interactable);

            create.OnOkButtonClicked();
            Assert.True(RunUntil(() => Guild.GetPlayerGuildId() != -1), Get<Text>(create, "m_warningText").text);
            JsonNode clan = ServerClan(Guild.GetPlayerGuildId());
            Assert.Equal("Iron Wolves", (string)clan["name"]);
            Assert.Equal("DE", (string)clan["countryCode"]);
            Assert.Equal("Moderated", (string)clan["applicationStatus"]);
            Assert.Equal("We hunt", (string)clan["metadata"]["description"]);
            Assert.Equal(10, (int)clan["metadata"]["required_mighty"]);
            Assert.Equal(0, (int)clan["metadata"]["required_level"]);
            Assert.Equal(Guild.PlayerProfileId, (string)clan["leader"]["profileId"]);
            string session = (string)clan["metadata"]["game_session_id"];
            Assert.False(string.IsNullOrEmpty(session));
            Assert.Equal("leader", Guild.GetPlayerRole());
            NoExceptions();
        }

        [Fact]
        public void G2_create_refused_without_currency()
        {
            Scene<GuildService>("GuildService");
            LoginOnline();
            GuildMenu menu = GuildScene(new[] { typeof(GuildCreateMenu) });
            // The local profile's currency is what a save sends online.
            MightyResourcesPack resources = MightyGlobalData.Instance.PlayerProfile.Resources;
            resources.SpendCurrency(MightyCurrencyType.Soft, resources.SoftCurrency - 199);
            OnlineMainProcess.Instance.SaveProfile();
            Assert.True(RunUntil(() => Guild.GetPlayerFederatedProfile()["private"]["SoftCurrency"].AsInt == 199));
            GuildCreateMenu create = Open<GuildCreateMenu>(menu);
            GuildSettings settings = Get<GuildSettings>(create, "m_guildSettings");
            Get<InputField>(settings, "m_guildNameInputField").text = "Poor";
            Get<InputField>(settings, "m_mightyRequiredInputField").text = "0";
            Get<InputField>(settings, "m_levelRequiredInputField").text = "0";
            settings.OnLocationSelected("FR", "France");
            PlayerLoop.Step();
            Assert.False(Get<Button>(create, "m_okButton").interactable);
            Assert.Null(Get<GuildSettings>(create, "m_guildSettings").Guild.Create());
        }

        [Fact]
        public void G3_search_then_enter_or_apply()
        {
            string other = OtherPlayer("Astrid");
            long open = OtherClan(other, "Open Hall", "AutoAccepted");
            string third = OtherPlayer("Bjorn");
            long moderated = OtherClan(third, "Closed Door", "Moderated");
            Scene<GuildService>("GuildService");
            LoginOnline();
            GuildMenu menu = GuildScene(new[] { typeof(GuildSearchMenu) }, new[] { typeof(GuildClanContextMenu) });
            GuildSearchMenu search = Open<GuildSearchMenu>(menu);
            GameObject list = Get<GameObject>(search, "m_scrollViewContent");
            Assert.True(RunUntil(() => list.GetComponentsInChildren<GuildListItem>().Length == 2));
            Get<InputField>(search, "m_guildNameInputField").text = "hall";
            search.OnSearchClicked();
            Assert.True(RunUntil(() => list.transform.childCount == 1 && list.GetComponentInChildren<GuildListItem>().Guild.Name == "Open Hall"));

            list.GetComponentInChildren<GuildListItem>().OnGuildClicked();
            GameObject context = menu.GetPage<GuildClanContextMenu>();
            Press(context.transform, "Enter");
            Assert.True(RunUntil(() => ServerClan(open)["membersCount"].GetValue<int>() == 2));
            Assert.True(RunUntil(() => Guild.GetPlayerGuildId() == open));

            // Moderated: an application is left.
            Await(Guild.Leave(open));
            Await(Guild.RequestClanProfile());
            context.GetComponent<GuildContextMenu>().OnCloseButtonClicked();
            GuildClanContextMenu.Show(null, moderated);
            Press(context.transform, "Apply");
            Assert.True(RunUntil(() => ServerClan(moderated)["applications"].AsArray().Count == 1));
            Assert.Equal(Guild.PlayerProfileId, (string)ServerClan(moderated)["applications"][0]["profileId"]);
            NoExceptions();
        }

        [Fact]
        public void G5_member_actions_change_server_and_list()
        {
            string ragnar = OtherPlayer("Ragnar");
            string sigrid = OtherPlayer("Sigrid");
            string ulf = OtherPlayer("Ulf");
            Scene<GuildService>("GuildService");
            LoginOnline();
            long guildId = CreateOwnGuild("Wolves", "Moderated");
            string clanPath = "/public/clans/v1/clans/mighty_guild/" + guildId;
            Http("POST", clanPath + "/applications", "{\"plea\":\"hi\"}", ragnar);
            Http("POST", clanPath + "/applications", "{\"plea\":\"me too\"}", sigrid);
            GuildMenu menu = GuildScene(new[] { typeof(GuildDetailsMenu) }, new[] { typeof(GuildProfileContextMenu) });
            OnlineMainProcess main = OnlineMainProcess.Instance;

            main.ListApplication(guildId);
            RowAction(menu, "Ragnar", "Accept Application");
            Assert.True(RunUntil(() => ServerClan(guildId)["membersCount"].GetValue<int>() == 2));
            RowAction(menu, "Sigrid", "Reject Application");
            Assert.True(RunUntil(() => ServerClan(guildId)["applications"].AsArray().Count == 0));

            main.ListMember(guildId);
            RowAction(menu, "Ragnar", "Promote");
            Assert.True(RunUntil(() => RoleOnServer(guildId, ragnar) == "elder" && Guild.GetExtendedRole(guildId, ragnar) == "elder"));
            RowAction(menu, "Ragnar", "Demote");
            Assert.True(RunUntil(() => RoleOnServer(guildId, ragnar) == "member" && Guild.GetExtendedRole(guildId, ragnar) == "member"));
            RowAction(menu, "Ragnar", "Ban");
            Assert.True(RunUntil(() => RoleOnServer(guildId, ragnar) == null && ServerClan(guildId)["bannedMembers"].AsArray().Count == 1));
            Assert.True(RunUntil(() => Guild.GetExtendedRole(guildId, ragnar) == "banned"));

            main.ListBan(guildId);
            RowAction(menu, "Ragnar", "Unban");
            Assert.True(RunUntil(() => ServerClan(guildId)["bannedMembers"].AsArray().Count == 0));

            // The menu lists the actions its profile's data allows when it is shown (it is not
            // redrawn when its own fetch lands), so Ulf's profile is loaded first, as a list would.
            Await(new MightyOnlineProfile { ProfileId = ulf }.Request());
            GuildProfileContextMenu.Show(null, ulf, null);
            Press(menu.GetPage<GuildProfileContextMenu>().transform, "Invite");
            Assert.True(RunUntil(() => ServerClan(guildId)["invitations"].AsArray().Count == 1));
            menu.GetPage<GuildProfileContextMenu>().GetComponent<GuildContextMenu>().OnCloseButtonClicked();
            main.ListInvitation(guildId);
            GuildDetailsMenu details = menu.GetPage<GuildDetailsMenu>().GetComponent<GuildDetailsMenu>();
            Assert.True(RunUntil(() => Rows(details).SequenceEqual(new[] { "Ulf" })), string.Join(", ", Rows(details)));

            // A refused action's message stays shown through the refresh that follows it.
            GuildProfileContextMenu.Show(null, ulf, null);
            GuildProfileContextMenu context = menu.GetPage<GuildProfileContextMenu>().GetComponent<GuildProfileContextMenu>();
            Text warning = context.GetComponent<GuildContextMenu>().m_warningMessageText;
            context.HandleRequestResult(Guild.Promote(ulf));
            Assert.True(RunUntil(() => warning.text != string.Empty));
            string refused = warning.text;
            GameObject button = context.GetComponentInChildren<GuildContexualListItem>().gameObject;
            Assert.True(RunUntil(() => button == null));
            Assert.Equal(refused, warning.text);
            NoExceptions();
        }

        private string RoleOnServer(long guildId, string profileId)
        {
            JsonNode member = ServerClan(guildId)["members"].AsArray().FirstOrDefault(m => (string)m["profileId"] == profileId);
            return member != null ? (string)member["role"] : null;
        }

        private static List<GuildPlayerMailboxListItem> MailRows(GuildPlayerMailboxMenu mailbox)
        {
            return Get<GameObject>(mailbox, "m_scrollViewContent").GetComponentsInChildren<GuildPlayerMailboxListItem>().ToList();
        }

        private static string Title(GuildPlayerMailboxListItem row)
        {
            return Get<Text>(row, "m_titleText").text;
        }

        [Fact]
        public void G5_elder_cannot_kick_or_ban_the_leader()
        {
            string astrid = OtherPlayer("Astrid");
            long guildId = OtherClan(astrid, "Shieldmaidens", "AutoAccepted");
            Scene<GuildService>("GuildService");
            LoginOnline();
            Await(Guild.Apply(guildId, "hi"));
            Http("PUT", "/public/clans/v1/clans/mighty_guild/" + guildId + "/members/profiles/" + Guild.PlayerProfileId, "{\"role\":\"elder\"}", astrid);
            Await(Guild.RequestClanProfile());
            Await(Guild.RequestClanProfile(astrid));
            Await(Guild.RequestClanInfo(guildId));
            Await(Guild.RequestFederatedProfileByProfileId(astrid));
            Assert.Equal("elder", Guild.GetPlayerRole());
            Assert.False(Guild.CanKickPlayer(astrid));
            Assert.False(Guild.CanBanPlayer(astrid));
            NoExceptions();
        }

        [Fact]
        public void G11_mailbox_rows_reach_server_and_rewards_are_granted()
        {
            string ragnar = OtherPlayer("Ragnar");
            string astrid = OtherPlayer("Astrid");
            long farKeep = OtherClan(astrid, "Far Keep", "Moderated");
            Scene<GuildService>("GuildService");
            LoginOnline();
            long own = CreateOwnGuild("Home", "Moderated");
            Http("POST", "/public/clans/v1/clans/mighty_guild/" + own + "/applications", "{\"plea\":\"let me in\"}", ragnar);
            Http("POST", "/public/clans/v1/clans/mighty_guild/" + farKeep + "/invitations", "{\"profileId\":\"" + Guild.PlayerProfileId + "\",\"message\":\"join us\"}", astrid);
            OnlineMobileService oms = Guild.OnlineMobileServices;
            Await(oms.SendMessage(new Dictionary<string, string>
            {
                { "title", "{\"type\":\"reward_currency\",\"text\":[{\"locale\":\"EN\",\"text\":\"Gift\"}]}" },
                { "message", "{\"SoftCurrency\":50,\"message\":[{\"locale\":\"EN\",\"text\":\"for you\"}]}" },
                { "destinations", oms.GetPlayerFederatedId() }
            }));
            GuildMenu menu = GuildScene(new[] { typeof(GuildPlayerMailboxMenu) });
            uint soft = MightyGlobalData.Instance.PlayerProfile.Resources.SoftCurrency;
            string saveFile = typeof(MightyPlayerProfile).GetCustomAttribute<SavableFileNameAttribute>().m_filePath;
            DateTime savedBefore = System.IO.File.GetLastWriteTimeUtc(saveFile);
            Thread.Sleep(20);
            OnlineMainProcess.Instance.PlayerProfile.Request();
            OnlineMainProcess.Instance.ViewMailbox();
            GuildPlayerMailboxMenu mailbox = menu.GetPage<GuildPlayerMailboxMenu>().GetComponent<GuildPlayerMailboxMenu>();
            // The invitation to another guild and the application to the player's own; the reward
            // row reads (and so deletes) itself.
            Assert.True(RunUntil(() => MailRows(mailbox).Select(Title).OrderBy(t => t).SequenceEqual(new[] { "new player application", "Pending invitation" })), string.Join(", ", MailRows(mailbox).Select(Title)));

            // The guild's application: accepted from its row.
            GuildPlayerMailboxListItem application = MailRows(mailbox).First(r => Title(r) == "new player application");
            application.OnExpandButtonClicked();
            Assert.True(RunUntil(() => Get<GameObject>(application, "m_leftButton").activeSelf));
            application.OnLeftButtonClicked();
            Assert.True(RunUntil(() => ServerClan(own)["membersCount"].GetValue<int>() == 2));

            // The reward: read as it is listed, deleted on the server and granted, saved with the
            // profile.
            Assert.True(RunUntil(() => MightyGlobalData.Instance.PlayerProfile.Resources.SoftCurrency == soft + 50));
            Assert.Empty(Http("GET", "/houston/user_profile?action=get_messagebox&token=" + oms.RegisteredDevice.device.ubimobi_access_token).AsArray());
            Assert.True(System.IO.File.GetLastWriteTimeUtc(saveFile) > savedBefore, "the grant was not saved " + string.Join("\n", s_errors));
            NoExceptions();
        }

        [Fact]
        public void G12_test_rewards_arrive_in_own_mailbox()
        {
            Scene<GuildService>("GuildService");
            LoginOnline();
            GuildMenu menu = GuildScene(new[] { typeof(GuildPlayerMailboxMenu) });
            GuildPlayerMailboxMenu mailbox = Open<GuildPlayerMailboxMenu>(menu);
            mailbox.OnSendMessageButtonClicked();
            string token = Guild.OnlineMobileServices.RegisteredDevice.device.ubimobi_access_token;
            Assert.True(RunUntil(() => Http("GET", "/houston/user_profile?action=get_messagebox&token=" + token).AsArray().Count == 9));
            NoExceptions();
        }

        [Fact]
        public void G6_settings_edit_reaches_server_then_disband()
        {
            Scene<GuildService>("GuildService");
            LoginOnline();
            long guildId = CreateOwnGuild("Old Name", "Moderated");
            GuildMenu menu = GuildScene(new[] { typeof(GuildSettingsMenu) }, new[] { typeof(GuildMessagePopup) });
            OnlineMainProcess.Instance.EditGuild(guildId);
            GuildSettingsMenu page = menu.GetPage<GuildSettingsMenu>().GetComponent<GuildSettingsMenu>();
            GuildSettings settings = Get<GuildSettings>(page, "m_guildSettings");
            InputField name = Get<InputField>(settings, "m_guildNameInputField");
            // The form shows the guild once it is loaded.
            Assert.True(RunUntil(() => name.text == "Old Name"));

            name.text = "New Name";
            Get<InputField>(settings, "m_descriptionInputField").text = "New words";
            Get<Dropdown>(settings, "m_typeDropdown").value = 0;
            Get<InputField>(settings, "m_mightyRequiredInputField").text = "20";
            Get<InputField>(settings, "m_levelRequiredInputField").text = "7";
            page.OnOkButtonClicked();
            Assert.True(RunUntil(() => (string)ServerClan(guildId)["name"] == "New Name"));
            JsonNode clan = ServerClan(guildId);
            Assert.Equal("AutoAccepted", (string)clan["applicationStatus"]);
            Assert.Equal("New words", (string)clan["metadata"]["description"]);
            Assert.Equal(20, (int)clan["metadata"]["required_mighty"]);
            Assert.Equal(7, (int)clan["metadata"]["required_level"]);

            string session = Guild.GetGameSessionId(guildId);
            page.OnDismantleButtonClicked();
            GuildMessagePopup popup = UnityEngine.Object.FindObjectsOfType<GuildMessagePopup>().Single(p => p.gameObject.activeInHierarchy);
            popup.OnLeftButtonClicked();
            Assert.True(RunUntil(() => Http("GET", "/public/clans/v1/clans/mighty_guild?name=New*", null, Guild.PlayerProfileId)["total"].GetValue<int>() == 0));
            string token = Guild.OnlineMobileServices.RegisteredDevice.device.ubimobi_access_token;
            Assert.True(RunUntil(() => (string)Http("GET", "/houston/game_session?action=matchmaking&token=" + token)["game_sessions"].AsArray().FirstOrDefault(g => (string)g["game_session_id"] == session)?["status"] == null));
            NoExceptions();
        }

        [Fact]
        public void G7_ranking_lists_guilds_and_marks_own()
        {
            string astrid = OtherPlayer("Astrid");
            long first = OtherClan(astrid, "Top Dogs", "AutoAccepted");
            Scene<GuildService>("GuildService");
            LoginOnline();
            long own = CreateOwnGuild("Underdogs");
            // The newer guild clears chapter 1 (100 points): it outranks the older one, which has none.
            ClearFirstChapter();
            GuildMenu menu = GuildScene(new[] { typeof(GuildRankingMenu) });
            OnlineMainProcess.Instance.RankGuild(own);
            GuildRankingMenu ranking = menu.GetPage<GuildRankingMenu>().GetComponent<GuildRankingMenu>();
            GameObject list = Get<GameObject>(ranking, "m_scrollViewContent");
            Assert.True(RunUntil(() => list.GetComponentsInChildren<GuildListItem>().Length == 2));
            GuildListItem[] rows = list.GetComponentsInChildren<GuildListItem>();
            Assert.Equal(new long[] { own, first }, rows.Select(r => r.Guild.GuildId));
            Assert.All(rows, r => Assert.Equal(own, r.SelectedGuildId));
            Assert.True(RunUntil(() => Get<Text>(ranking, "m_guildRankText").text == "1"), Get<Text>(ranking, "m_guildRankText").text);
            NoExceptions();
        }

        [Fact]
        public void G8_season_shows_chapters_current_expanded()
        {
            Scene<GuildService>("GuildService");
            LoginOnline();
            long guildId = CreateOwnGuild("Seasoned");
            // Chapter 1 is cleared by a finished dungeon.
            ClearFirstChapter();
            GuildMenu menu = GuildScene(new[] { typeof(GuildSeasonMenu) });
            OnlineMainProcess.Instance.ViewChapter(guildId);
            GuildSeasonMenu season = menu.GetPage<GuildSeasonMenu>().GetComponent<GuildSeasonMenu>();
            GameObject list = Get<GameObject>(season, "m_scrollViewContent");
            Assert.True(RunUntil(() => list.GetComponentsInChildren<GuildChapterMenu>().Length == 3));
            GuildChapterMenu[] chapters = list.GetComponentsInChildren<GuildChapterMenu>();
            Assert.Equal(new[] { false, true, false }, chapters.Select(c => c.IsExpanded));
            Assert.True(chapters[0].ChapterInfo.IsCleared);
            Assert.Equal(2, chapters[1].ChapterInfo.Objectives.Count);
            // The rows are read again: a later refresh of the guild rebuilds them.
            Assert.True(RunUntil(() => Get<GameObject>(list.GetComponentsInChildren<GuildChapterMenu>()[1], "m_objectiveContentPanel").GetComponentsInChildren<GuildSeasonObjectiveListItem>().Length == 2));
            NoExceptions();
        }

        [Fact]
        public void G10_dungeon_result_sent_as_deltas()
        {
            Scene<GuildService>("GuildService");
            LoginOnline();
            long guildId = CreateOwnGuild("Delvers");
            GuildMenu menu = GuildScene(new[] { typeof(GuildQuestDungeonMenu) });
            OnlineMainProcess.Instance.DoDungeon();
            GuildQuestDungeonMenu dungeon = menu.GetPage<GuildQuestDungeonMenu>().GetComponent<GuildQuestDungeonMenu>();
            PlayerLoop.Step();
            dungeon.OnGoButtonClicked();
            Text result = Get<Text>(dungeon, "m_result");
            Assert.True(RunUntil(() => result.text != string.Empty));
            Assert.NotEqual("failed", result.text);
            // kill enemy 100 and complete dungeon 100 clear chapter 1; kill boss 100 counts in chapter 2.
            JsonNode season = Http("GET", "/public/mighty/v1/mighty/guilds/" + guildId + "/seasons/current", null, Guild.PlayerProfileId);
            Assert.Equal(1, (int)season["season_progress"]["current_chapter"]);
            Assert.Equal(100, (int)season["season_progress"]["chapters"][0]["kill_100_enemy"]);
            NoExceptions();
        }

        [Fact]
        public void G15_country_names_and_banner_images()
        {
            Scene<GuildService>("GuildService");
            Assert.Equal("France", Guild.CountryService.GetCountry("FR"));
            Assert.Equal(string.Empty, Guild.CountryService.GetCountry("fr"));
            Assert.NotNull(Guild.BannerService.GetImage("guild_icon007"));
            Assert.Null(Guild.BannerService.GetImage("guild_icon_none"));
            var guild = new MightyGuild { GuildId = -1, CountryCode = "DE", Banner = "nothing" };
            Assert.Equal("Germany (DE)", guild.CountryFull);
            Assert.Same(Guild.BannerService.GetImage("guild_icon001"), guild.BannerImage);
        }

        [Fact]
        public void G16_houston_calls_fill_their_results()
        {
            Scene<GuildService>("GuildService");
            OnlineMobileService oms = Guild.OnlineMobileServices;
            Await(oms.InitConfiguration(new Dictionary<string, string> { { "product", "welrolor" }, { "portal", "All" }, { "version", "0.0.1" } }));
            Assert.StartsWith(m_server.BaseUrl + "/", oms.HoustonConfiguration.user_profile);
            oms.DeviceUID = "device-16";
            Await(oms.RegisterDevice());
            string me = oms.GetPlayerFederatedId();
            Assert.False(string.IsNullOrEmpty(me));

            var profile = new FederatedProfile();
            profile.Add("public", JSON.Parse("{\"Name\":\"Hilda\"}"));
            profile.Add("private", JSON.Parse("{\"SoftCurrency\":7}"));
            Await(oms.SetPlayerFederatedProfile(profile));
            Await(oms.GetFederatedProfiles(new Dictionary<string, string> { { "federated_id", me } }));
            Assert.Equal("Hilda", oms.Profile["public"]["Name"].Value);
            Assert.Equal(7, oms.Profile["private"]["SoftCurrency"].AsInt);

            Await(oms.SendMessage(new Dictionary<string, string> { { "destinations", me }, { "title", "{\"type\":\"note\"}" }, { "message", "{\"text\":\"hi\"}" } }));
            AsyncValue<JSONNode> box = oms.GetMessageBox();
            Await(box);
            string id = box.Value[0]["message_id"].Value;
            AsyncValue<JSONNode> read = oms.ReadMessage(new Dictionary<string, string> { { "messageid", id } });
            Await(read);
            Assert.Equal("hi", read.Value["message"]["text"].Value);
            Await(oms.DeleteMessage(new Dictionary<string, string> { { "messageid", id } }));
            box = oms.GetMessageBox();
            Await(box);
            Assert.Equal(0, box.Value.Count);

            Await(oms.CreateGameSession(new Dictionary<string, string> { { "allowed", "all" } }));
            Await(oms.CreateGameSessionBucketData(new Dictionary<string, string> { { "bucket", "log1" } }));
            Await(oms.SetGameSessionBucketData(new Dictionary<string, string> { { "bucket", "log1" }, { "data", "{\"n\":1}" } }));
            AsyncValue<GameSessionBucketData[]> log = oms.GetGameSessionLogBucketData(new Dictionary<string, string> { { "bucket", "log1" } });
            Await(log);
            Assert.Equal(1, log.Value[0]["data"]["n"].AsInt);

            AsyncValue<CheckDLCData> dlc = oms.CheckDLC("1.0");
            Await(dlc);
            Assert.Equal(OnlineServerFixture.DlcVersion, dlc.Value.package_version);
            Assert.StartsWith(m_server.BaseUrl + "/dlc/", dlc.Value.base_url);
            NoExceptions();
        }

        [Fact]
        public void G17_player_content_stored_and_merged()
        {
            Scene<GuildService>("GuildService");
            LoginOnline();
            RendezVousService rdv = Guild.RendezVous;
            string me = Guild.PlayerProfileId;
            // The login created the player's content profile, linked to the Houston profile.
            AsyncValue<ContentProfile> own = rdv.GetContent<ContentProfile>("user_profile", me);
            Await(own);
            Assert.Equal(Guild.PlayerFederatedId, own.Value["document"]["federated_id"].Value);

            var metadata = new MetaDataCollection();
            metadata.Add("score", 42);
            Await(Guild.SetPlayerContentProfile(metadata));
            AsyncValue<JSONNode> list = rdv.ListContent("user_profile", new List<string> { me });
            Await(list);
            JSONNode content = list.Value["contents"][0];
            Assert.Equal(42, content["document"]["score"].AsInt);
            Assert.Equal(Guild.PlayerFederatedId, content["document"]["federated_id"].Value);

            Await(rdv.DeleteContent("user_profile", me));
            AsyncValue<ContentProfile> gone = rdv.GetContent<ContentProfile>("user_profile", me);
            Assert.True(RunUntil(() => gone.Triggered));
            Assert.True(gone.IsFailed);
            Await(rdv.CreateContent("user_profile", metadata, null, null));
            NoExceptions();
        }

        [Fact]
        public void G4_chat_text_goes_to_bucket_and_back()
        {
            Scene<GuildService>("GuildService");
            LoginOnline();
            CreateOwnGuild("Chatty");
            GuildMenu menu = GuildScene(new[] { typeof(GuildChatMenu) });
            GuildChatMenu chat = Open<GuildChatMenu>(menu);

            InputField input = Get<InputField>(chat, "m_chatInputField");
            input.text = "hello guild";
            chat.OnInputFieldEndEdit();
            LongPollingBucketUpdater updater = Get<LongPollingBucketUpdater>(chat, "m_longPollingBucketUpdater");
            Assert.True(RunUntil(() => updater.Content.Any(e => e["data"]["Content"].Value == "hello guild")));
            GameObject list = Get<GameObject>(chat, "m_chatScrollViewContent");
            Assert.True(RunUntil(() => list.transform.childCount > 0));
            Assert.Equal(string.Empty, input.text);

            string session = Guild.GetGameSessionId(Guild.GetPlayerGuildId());
            Assert.Contains("hello guild", Http("GET", "/houston/game_session?action=get&bucket=guild_chatroom&game_session_id=" + session + "&token=" + Guild.OnlineMobileServices.RegisteredDevice.device.ubimobi_access_token).ToJsonString());
            NoExceptions();
        }

        #endregion
    }
}
