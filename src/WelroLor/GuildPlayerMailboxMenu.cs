/*
 * Builds the guild mailbox list and offers a button that mails rewards to the player. Awake
 * detaches and hides a template row. RefreshUI destroys the visible rows and clones the template
 * once per entry. The entries come from the profile's guild invitations and applications, from the
 * guild's invitations, applications and bans when the player has a guild, and from the profile's
 * message box. It then reorders all rows newest first by each row's Date.
 * OnSendMessageButtonClicked does nothing until the online process is fully initialized, then
 * sends nine messages addressed to the player's own federated id.
 */
using UnityEngine;
using SimpleJSON;
using Rendavio.Online.Guild;
using WelroLor.MessageBox;
using System.Linq;
using System.Collections.Generic;
using Rendavio.Online.OMS;

namespace WelroLor {
	public class GuildPlayerMailboxMenu : GuildClanAndPlayerBaseMenu {
		GameObject m_canvas;
		[SerializeField] GameObject    m_scrollViewContent;
		/// <summary>
		/// Row prototype; Awake takes it off its parent and deactivates it, so every clone starts
		/// inactive and has to be activated after Instantiate.
		/// </summary>
		[SerializeField] GameObject    m_messageTemplate;
		/// <summary>
		/// Passed to the gear generator when the gear reward is built in
		/// OnSendMessageButtonClicked.
		/// </summary>
		[SerializeField] RewardSource  m_rewardSource;

		public override void Awake() {
			base.Awake();

			// Set the template inactive

			m_canvas = GameObject.Find("/MenuUI");
			// With no parent, the template is not among the content's children, so RefreshUI
			// neither destroys it nor sorts it with the rows.
			m_messageTemplate.transform.SetParent(null);
			m_messageTemplate.SetActive(false);
		}

		public override void OnEnable() {
			base.OnEnable();
		}

		public override void RefreshUI() {
			base.RefreshUI();

			// Rows are gathered first and destroyed after the loop, so no destroy call runs while
			// the transform's children are being enumerated; inactive children are not gathered
			// and stay in place.
			List<GameObject> cachedChildren = new List<GameObject>();

			// destroy all active children
			foreach(Transform child in m_scrollViewContent.transform) {
				if(child.gameObject.activeSelf) {
					cachedChildren.Add(child.gameObject);
				}
			}

			cachedChildren.ForEach(child => Destroy(child));

			// Create the list of widgets for each message

			var profile = m_profile;
			var guild   = m_guild;

			// Every source follows the same steps: clone the template, activate it, give its list
			// item a message wrapper of the matching kind, parent it under the content with
			// worldPositionStays false so it keeps local layout values, then reset its scale to
			// one.
			foreach(JSONNode message in profile.GuildInvitations) {
				var go = Instantiate(m_messageTemplate, Vector3.zero, Quaternion.identity);
				go.SetActive(true);

				var item = go.GetComponent<GuildPlayerMailboxListItem>();
				item.SetMessageContent(new InvitationPlayerGuildManagmentMessage { JSonMessage = message});

				go.transform.SetParent(m_scrollViewContent.transform, false);
				go.transform.localScale = Vector3.one;
			}

			foreach(JSONNode message in profile.GuildApplications) {
				var go = Instantiate(m_messageTemplate, Vector3.zero, Quaternion.identity);
				go.SetActive(true);

				var item = go.GetComponent<GuildPlayerMailboxListItem>();
				item.SetMessageContent(new ApplicationPlayerGuildManagmentMessage { JSonMessage = message});

				go.transform.SetParent(m_scrollViewContent.transform, false);
				go.transform.localScale = Vector3.one;
			}

			// A GuildId of -1 means the player has no guild, and then the guild-side invitations,
			// applications and bans are not listed.
			if(guild.GuildId != -1L) {
				foreach(JSONNode message in guild.Invitations.JSon) {
					var go = Instantiate(m_messageTemplate, Vector3.zero, Quaternion.identity);
					go.SetActive(true);

					var item = go.GetComponent<GuildPlayerMailboxListItem>();
					item.SetMessageContent(new InvitationElderGuildManagementMessage { JSonMessage = message});

					go.transform.SetParent(m_scrollViewContent.transform, false);
					go.transform.localScale = Vector3.one;
				}

				foreach(JSONNode message in guild.Applications.JSon) {
					var go = Instantiate(m_messageTemplate, Vector3.zero, Quaternion.identity);
					go.SetActive(true);

					var item = go.GetComponent<GuildPlayerMailboxListItem>();
					item.SetMessageContent(new ApplicationElderGuildManagementMessage { JSonMessage = message});
					go.transform.SetParent(m_scrollViewContent.transform, false);
					go.transform.localScale = Vector3.one;
				}

				foreach(JSONNode message in guild.Bans.JSon) {
					var go = Instantiate(m_messageTemplate, Vector3.zero, Quaternion.identity);
					go.SetActive(true);

					var item = go.GetComponent<GuildPlayerMailboxListItem>();
					item.SetMessageContent(new BanElderGuildManagementMessage { JSonMessage = message});
					go.transform.SetParent(m_scrollViewContent.transform, false);
					go.transform.localScale = Vector3.one;
				}
			}

			// Message box entries are wrapped as HoustonMessage with the raw node as Header, not
			// as JSonMessage like the guild entries.
			var messageBox = m_profile.MessageBox;

            foreach (JSONNode message in messageBox.AsArray) {
                var go = Instantiate(m_messageTemplate, Vector3.zero, Quaternion.identity);
				go.SetActive(true);

				var item = go.GetComponent<GuildPlayerMailboxListItem>();
				item.SetMessageContent(new HoustonMessage { Header = message});
				go.transform.SetParent(m_scrollViewContent.transform, false);
				go.transform.localScale = Vector3.one;
            }

			// Order messages by date
			var childCount = m_scrollViewContent.transform.childCount;
            var sortedElements = new List<SortedMessage>(childCount);

            for (int i = 0; i < childCount; ++i) {
                var transform = m_scrollViewContent.transform.GetChild(i);
                var item = transform.GetComponent<GuildPlayerMailboxListItem>();
                var message = new SortedMessage { Date = item.Date, Element = transform, Index = i };
                sortedElements.Add(message);
            }

            // Dates are compared as strings, so newest first holds only when the format sorts
            // lexically; "9" would rank above "10". OrderByDescending is stable, so rows with
            // equal dates keep their current child order.
            var sortedMessages = sortedElements
                .OrderByDescending(it => it.Date)
                .ToList();

			// Moving each row to the next index from 0 leaves the rows already placed in front of
			// it; for dates C, A, B the sorted list C, B, A gets indices 0, 1, 2.
			var siblingIndex = 0;

            foreach(var pair in sortedMessages) {
                pair.Element.transform.SetSiblingIndex(siblingIndex);

                ++siblingIndex;
            }
		}

		public void OnSendMessageButtonClicked() {
			if(!OnlineMainProcess.Instance.IsFullyInitialized) {
				return;
			}

			OnlineMobileService oms = OnlineMainProcess.OnlineMobileServices;

			// Each message is a string dictionary whose title and message values are JSON text
			// with an English localization key. The title's type field names the reward kind:
			// material, story unlock, story completion, gear, plain message or popup. The message
			// JSON carries the fields for that kind.
			oms.SendMessage(new Dictionary<string,string> {
				{"title",      "{\"type\":\"reward_material\",\"text\":[{\"locale\":\"EN\",\"text\":\"reward_material_title_en\"}]}"},
				{"expiry ",    "1000"},
				{"autodestruct", "0"},
				{"message", "{ \"MaterialQuantity\":10,\"MaterialType\":\"A_1\",\"MaterialElement\":\"Neutral\",\"message\":[{\"locale\":\"EN\",\"text\":\"reward_material_content_en\"}]}"},
				{"destinations", oms.GetPlayerFederatedId()}
			});

			oms.SendMessage(new Dictionary<string,string> {
				{"title",      "{\"type\":\"reward_material\",\"text\":[{\"locale\":\"EN\",\"text\":\"reward_material_title_en\"}]}"},
				{"expiry ",    "1000"},
				{"autodestruct", "0"},
				{"message", "{ \"MaterialQuantity\":10,\"MaterialType\":\"C_3\",\"MaterialElement\":\"Neutral\",\"message\":[{\"locale\":\"EN\",\"text\":\"reward_material_content_en\"}]}"},
				{"destinations", oms.GetPlayerFederatedId()}
			});

			oms.SendMessage(new Dictionary<string,string> {
				{"title",      "{\"type\":\"reward_unlock_story\",\"text\":[{\"locale\":\"EN\",\"text\":\"reward_unlock_story_title_en\"}]}"},
				{"expiry ",    "1000"},
				{"autodestruct", "0"},
				{"message", "{ \"StoryCastleName\":\"Castle_1\",\"StoryCastleDifficulty\":\"NORMAL\",\"StoryQuestIndex\":4,\"message\":[{\"locale\":\"EN\",\"text\":\"reward_unlock_story_content_en\"}]}"},
				{"destinations", oms.GetPlayerFederatedId()}
			});

			oms.SendMessage(new Dictionary<string,string> {
				{"title",      "{\"type\":\"reward_unlock_story\",\"text\":[{\"locale\":\"EN\",\"text\":\"reward_unlock_story_title_en\"}]}"},
				{"expiry ",    "1000"},
				{"autodestruct", "0"},
				{"message", "{ \"StoryCastleName\":\"Castle_2\",\"StoryCastleDifficulty\":\"HARD\",\"StoryQuestIndex\":1,\"message\":[{\"locale\":\"EN\",\"text\":\"reward_unlock_story_content_en\"}]}"},
				{"destinations", oms.GetPlayerFederatedId()}
			});

			oms.SendMessage(new Dictionary<string,string> {
				{"title",      "{\"type\":\"reward_complete_story\",\"text\":[{\"locale\":\"EN\",\"text\":\"reward_unlock_story_title_en\"}]}"},
				{"expiry ",    "1000"},
				{"autodestruct", "0"},
				{"message", "{ \"StoryCastleName\":\"Castle_3\",\"StoryCastleDifficulty\":\"VERYHARD\",\"StoryQuestIndex\":1,\"message\":[{\"locale\":\"EN\",\"text\":\"reward_unlock_story_content_en\"}]}"},
				{"destinations", oms.GetPlayerFederatedId()}
			});

			oms.SendMessage(new Dictionary<string,string> {
				{"title",      "{\"type\":\"reward_complete_story\",\"text\":[{\"locale\":\"EN\",\"text\":\"reward_unlock_story_title_en\"}]}"},
				{"expiry ",    "1000"},
				{"autodestruct", "0"},
				{"message", "{ \"StoryCastleName\":\"Castle_3\",\"StoryCastleDifficulty\":\"VERYHARD\",\"StoryQuestIndex\":1,\"message\":[{\"locale\":\"EN\",\"text\":\"reward_unlock_story_content_en\"}]}"},
				{"destinations", oms.GetPlayerFederatedId()}
			});

			// Seeding with 0 makes System.Random return the same sequence on every click, so the
			// generator receives identical random input each time.
			System.Random gearRandom       = new System.Random(0);
			GearType gearType              = GearType.Helmet;
			StuffVisual gearVisual         = null;
			// The drop asks for a neutral rare helmet at the gear data's maximum best rank and
			// affix level.
			byte gearBestRankMax           = Singleton<GearSystemData>.Instance.BestRankMax;
			byte gearAffixLevelMax         = Singleton<GearSystemData>.Instance.AffixLevelMax;
			GearElement gearElement        = GearElement.Neutral;
			DropRarity gearDropRarity      = DropRarity.Rare;
			GearDrop gearDrop              = new GearDrop(gearType, gearBestRankMax, gearAffixLevelMax, gearElement, gearDropRarity);
			Gear     gearReward            = Singleton<GearGenerator>.Instance.GenerateNewGear(gearDrop, gearRandom, out gearVisual, m_rewardSource);
			// GearToUrl turns the generated gear into the string embedded as GearUrl in the gear
			// message below.
			string gearUrl                 = Gear.GearToUrl(gearReward);

			oms.SendMessage(new Dictionary<string,string> {
				{"title",      "{\"type\":\"reward_gear\",\"text\":[{\"locale\":\"EN\",\"text\":\"reward_gear_story_title_en\"}]}"},
				{"expiry ",    "1000"},
				{"autodestruct", "0"},
				{"message", "{ \"GearQuantity\":1,\"GearUrl\":\"" + gearUrl + "\", \"message\":[{\"locale\":\"EN\",\"text\":\"reward_gear_content_en\"}]}"},
				{"destinations", oms.GetPlayerFederatedId()}
			});

			oms.SendMessage(new Dictionary<string,string> {
				{"title",      "{\"type\":\"reward_message\",\"text\":[{\"locale\":\"EN\",\"text\":\"reward_message_text_en\"}]}"},
				{"expiry ",    "1000"},
				{"autodestruct", "0"},
				{"message", "{ \"message\":[{\"locale\":\"EN\",\"text\":\"reward_message_content_text\"}]}"},
				{"destinations", oms.GetPlayerFederatedId()}
			});

			oms.SendMessage(new Dictionary<string,string> {
				{"title",      "{\"type\":\"reward_popup\",\"text\":[{\"locale\":\"EN\",\"text\":\"reward_popup_text_en\"}]}"},
				{"expiry ",    "1000"},
				{"autodestruct", "0"},
				{"message", "{ \"message\":[{\"locale\":\"EN\",\"text\":\"reward_popup_content_text\"}]}"},
				{"destinations", oms.GetPlayerFederatedId()}
			});
		}

		/// <summary>
		/// Pairs a row's Transform with its Date and its child index before sorting, for the
		/// reordering in RefreshUI.
		/// </summary>
		private class SortedMessage {
            public Transform Element;
            public string Date;
            public int Index;
        }
	}
}
