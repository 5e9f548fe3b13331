using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Rendavio;
using Rendavio.Online.Guild;
using UnityEngine;
using UnityEngine.UI;
using WelroLor;
using Xunit;
using static Game.Tests.GameSceneBuilder;

namespace Game.Tests
{
    /// <summary>
    /// War effort and endless mode, player profile pages, the endless-dungeon end page.
    /// </summary>
    public partial class OnlineTests
    {
        #region Page helpers

        private static GameObject Labelled(GameObject parent, string name, Type component)
        {
            GameObject child = MenuSceneBuilder.Child(parent, name);
            child.AddComponent(component);
            return child;
        }

        /// <summary>
        /// The war-effort row template as its prefab holds it: a toggle over a gear card.
        /// </summary>
        private static void CardRow(GuildWarEffortGive give)
        {
            GameObject row = Get<GameObject>(give, "m_cardTemplate");
            row.AddComponent<Image>();
            row.AddComponent<Toggle>();
            GameObject card = UnityEngine.Object.Instantiate(MightyCardData.Instance.m_mightyCardPrefab);
            card.transform.SetParent(row.transform, false);
        }

        private static List<Toggle> CardRows(GuildWarEffortGive give)
        {
            return Get<GameObject>(give, "m_scrollViewContent").GetComponentsInChildren<Toggle>().ToList();
        }

        /// <summary>
        /// The profile pages' templates as their prefabs hold them: a text per slot and stat row,
        /// a label and an input field per edit row, a name and a value per details row.
        /// </summary>
        private static void ProfileRows(GuildMenu menu)
        {
            GuildPlayerMainMenu main = menu.GetPage<GuildPlayerMainMenu>().GetComponent<GuildPlayerMainMenu>();
            Get<GameObject>(main, "m_slotTemplate").AddComponent<Text>();
            Get<GameObject>(main, "m_statTemplate").AddComponent<Text>();
            GameObject field = Get<GameObject>(menu.GetPage<GuildPlayerEditMenu>().GetComponent<GuildPlayerEditMenu>(), "m_inputFieldTemplate");
            Labelled(field, "LabelText", typeof(Text));
            Labelled(field, "InputField", typeof(InputField));
            GameObject stat = Get<GameObject>(menu.GetPage<GuildPlayerDetailsMenu>().GetComponent<GuildPlayerDetailsMenu>(), "m_statTemplate");
            Labelled(stat, "StatName", typeof(Text));
            Labelled(stat, "StatValue", typeof(Text));
        }

        private static string DetailValue(GuildPlayerDetailsMenu details, string name)
        {
            Text label = Get<GameObject>(details, "m_statsContainer").GetComponentsInChildren<Text>().FirstOrDefault(t => t.name == "StatName" && t.text == name + ":");
            return label != null ? label.transform.parent.Find("StatValue").GetComponent<Text>().text : null;
        }

        private JsonNode ServerSeason(long guildId)
        {
            return Http("GET", "/public/mighty/v1/mighty/guilds/" + guildId + "/seasons/current", null, Guild.PlayerProfileId);
        }

        #endregion

        #region War effort, profiles, endless end page

        [Fact]
        public void G9_given_gear_leaves_stash_and_counts_for_guild()
        {
            Scene<GuildService>("GuildService");
            LoginOnline();
            long guildId = CreateOwnGuild("Warband");
            GuildMenu menu = GuildScene(new[] { typeof(GuildEndlessMenu), typeof(GuildDefaultPage) }, new[] { typeof(GuildWarEffortGive), typeof(GuildDefaultPage) });
            GuildWarEffortGive give = menu.GetPage<GuildWarEffortGive>().GetComponent<GuildWarEffortGive>();
            CardRow(give);
            MightyPlayerStash stash = MightyGlobalData.Instance.PlayerProfile.Stash;
            Gear boots = MenuSceneBuilder.NewGear(GearType.Boots);
            Gear helmet = MenuSceneBuilder.NewGear(GearType.Helmet);
            stash.AddStuffToStash(boots);
            stash.AddStuffToStash(helmet);
            SaveManager.Instance.Save(MightyGlobalData.Instance.PlayerProfile, true);
            int stashed = stash.StashCount;

            // The endless page: the season is active today, the war effort open and empty.
            OnlineMainProcess.Instance.ViewEndless();
            GuildEndlessMenu endless = menu.GetPage<GuildEndlessMenu>().GetComponent<GuildEndlessMenu>();
            GuildEndlessWarEffort warEffort = Get<GameObject>(endless, "m_content").GetComponentInChildren<GuildEndlessWarEffort>(true);
            Assert.True(RunUntil(() => warEffort.ParticipateButton.GetComponentInChildren<Text>(true).text == "Participate"));
            Assert.Equal("0", warEffort.GearToGiveText.text);

            // The unequipped stash gear is listed; two of it are given.
            menu.ChangeSubstate<GuildWarEffortGive>();
            Assert.True(RunUntil(() => CardRows(give).Count == stashed - stash.StashedGear.Count(g => g.IsEquipped)), CardRows(give).Count + " rows");
            foreach (Toggle row in CardRows(give).Where(r => new[] { boots, helmet }.Contains(Get<Dictionary<MightyCard, Gear>>(give, "m_cardToStuff")[r.GetComponentInChildren<MightyCard>()])))
                row.isOn = true;
            give.OnGiveSelectedGearButtonClick();
            Assert.Equal(stashed - 2, stash.StashCount);
            Assert.DoesNotContain(boots, stash.StashedGear);
            // The gift is saved with the profile.
            Assert.Equal(stashed - 2, SavedProfile().m_stash.StashCount);
            Assert.True(RunUntil(() => (int)ServerSeason(guildId)["season_progress"]["war_effort"]["amount"] == 2));

            give.OnEscButtonClick();
            warEffort = Get<GameObject>(endless, "m_content").GetComponentInChildren<GuildEndlessWarEffort>(true);
            Assert.True(RunUntil(() => warEffort != null && warEffort.GearToGiveText.text == "2"));
            NoExceptions();
        }

        [Fact]
        public void G14_endless_result_reaches_server()
        {
            Scene<GuildService>("GuildService");
            LoginOnline();
            long guildId = CreateOwnGuild("Deepdelvers");
            GuildMenu menu = GuildScene(new[] { typeof(GuildEndlessMenu), typeof(GuildDefaultPage) }, new[] { typeof(GuildEndlessDungeonEndMenu) });
            OnlineMainProcess.Instance.ViewEndless();
            GuildEndlessMenu endless = menu.GetPage<GuildEndlessMenu>().GetComponent<GuildEndlessMenu>();
            Assert.True(RunUntil(() => Get<GuildEndlessWarEffort>(endless, "m_guildEndlessWarEffort").ParticipateButton.GetComponentInChildren<Text>(true).text == "Participate"));

            // "Go to depth" opens the end page; its run sends the typed result.
            Get<GuildEndlessDepth>(endless, "m_guildEndlessDepth").GoToDepthButton.onClick.Invoke();
            GuildEndlessDungeonEndMenu end = menu.GetPage<GuildEndlessDungeonEndMenu>().GetComponent<GuildEndlessDungeonEndMenu>();
            PlayerLoop.Step();
            Assert.True(end.isActiveAndEnabled);
            // An empty field sends nothing.
            end.OnRunButtonClicked();
            Get<InputField>(end, "m_inputField").text = "42";
            end.OnRunButtonClicked();
            Text result = Get<Text>(end, "m_resultText");
            Assert.True(RunUntil(() => result.text != string.Empty));
            Assert.Contains("\"type\":\"endless\",\"params\":\"depth\",\"value\":42", (string)ServerSeason(guildId)["season_info"]["season_content"]["Chapter 1"]);
            NoExceptions();
        }

        [Fact]
        public void G13_profile_shown_edited_saved_reset_mailed()
        {
            // Astrid's profile: a guild, a helmet and her strength.
            string astrid = OtherPlayer("Astrid");
            OtherClan(astrid, "Far Keep", "AutoAccepted");
            string token = (string)Http("GET", "/houston/user_profile?action=register&deviceuid=Astrid")["device"]["ubimobi_access_token"];
            string helmet = Gear.GearToUrl(new Gear { EquipmentType = GearType.Helmet, Element = GearElement.Fire });
            string data = Uri.EscapeDataString("{\"GearSlots_Helmet\":\"" + helmet + "\",\"Stat_STR\":12.5}");
            Http("GET", "/houston/user_profile?action=game_set&public=1&ubimobi_access_token=" + token + "&data=" + data);
            Scene<GuildService>("GuildService");
            LoginOnline();
            GuildMenu menu = GuildScene(new[] { typeof(GuildPlayerMainMenu) }, new[] { typeof(GuildPlayerEditMenu) }, new[] { typeof(GuildPlayerDetailsMenu) });
            ProfileRows(menu);
            string myName = Guild.GetPlayerFederatedProfile()["public"]["Name"].Value;
            OnlineMainProcess online = OnlineMainProcess.Instance;

            online.ViewProfile(astrid);
            GuildPlayerMainMenu main = menu.GetPage<GuildPlayerMainMenu>().GetComponent<GuildPlayerMainMenu>();
            Assert.True(RunUntil(() => Get<Text>(main, "m_playerNameText").text == "Astrid" && Get<Text>(main, "m_guildNameText").text == "Far Keep"), Get<Text>(main, "m_playerNameText").text);
            Assert.Equal("(leader)", Get<Text>(main, "m_guildRoleText").text);
            Assert.Equal("Helmet Fire", Get<Text[]>(main, "m_slots")[0].text);
            // A slot she left empty shows empty.
            Assert.Equal(string.Empty, Get<Text[]>(main, "m_slots")[1].text);
            Assert.Equal("STR 12.500", Get<Text[]>(main, "m_stats")[0].text);
            Assert.False(Get<GameObject>(main, "m_editButton").activeSelf);

            // The details page follows the profile asked for, each time.
            online.ViewProfileDetails(astrid);
            GuildPlayerDetailsMenu details = menu.GetPage<GuildPlayerDetailsMenu>().GetComponent<GuildPlayerDetailsMenu>();
            Assert.True(RunUntil(() => DetailValue(details, "Name") == "Astrid"), DetailValue(details, "Name"));
            online.ViewProfileDetails(Guild.PlayerProfileId);
            Assert.True(RunUntil(() => DetailValue(details, "Name") == myName), DetailValue(details, "Name"));

            // Own profile: edited and committed.
            online.EditProfile();
            GuildPlayerEditMenu edit = menu.GetPage<GuildPlayerEditMenu>().GetComponent<GuildPlayerEditMenu>();
            InputField name = Get<Dictionary<string, GameObject>>(edit, "m_fields")["Name"].transform.Find("InputField").GetComponent<InputField>();
            Assert.True(RunUntil(() => name.text == myName));
            name.text = "Sven";
            edit.OnOkButtonClicked();
            Assert.True(RunUntil(() => Guild.GetPlayerFederatedProfile()["public"]["Name"].Value == "Sven"));
            Assert.True(RunUntil(() => Get<Text>(main, "m_playerNameText").text == "Sven"));
            Assert.True(Get<GameObject>(main, "m_editButton").activeSelf);

            // Save sends the local profile, reset clears the online one.
            MightyGlobalData.Instance.PlayerProfile.Resources.AddCurrency(MightyCurrencyType.Soft, 11);
            uint soft = MightyGlobalData.Instance.PlayerProfile.Resources.SoftCurrency;
            online.SaveProfile();
            Assert.True(RunUntil(() => Guild.GetPlayerFederatedProfile()["private"]["SoftCurrency"].AsInt == soft));
            online.ResetProfile();
            Assert.True(RunUntil(() => Guild.GetPlayerFederatedProfile()["public"].Count == 0));

            online.SendErrorMail();
            Assert.StartsWith("mailto:", Application.lastOpenedURL);
            Assert.Contains(Guild.PlayerProfileId + " " + Guild.PlayerFederatedId, Application.lastOpenedURL);
            NoExceptions();
        }

        #endregion
    }
}
