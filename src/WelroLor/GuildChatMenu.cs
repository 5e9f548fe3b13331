/*
 * Shows the player's guild page with two switchable views: a chat feed and a season chapter panel.
 * It also has buttons that open guild details, the ranking and a chat input. When online services
 * are initialized, enabling the page creates a long-polling chatroom updater whose data changes
 * call ContentUpdated. RefreshUI then rebuilds the chat list from the updater's Content, turning
 * each entry into either a chat row or a notification row cloned from templates that Awake
 * detaches from the hierarchy. The m_showSeasonPanel flag, flipped by the season button, decides
 * which view RefreshUI fills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;
using Rendavio.Online.OMS;

namespace WelroLor
{
	[RequireComponent(typeof(GuildDefaultPage))]
	public sealed class GuildChatMenu : GuildPlayerClanBaseMenu
	{
		/// <summary>
		/// Created on each enable when online services are initialized and stays null otherwise,
		/// which UpdateChat and OnDisable both check.
		/// </summary>
		private LongPollingBucketUpdater m_longPollingBucketUpdater;
		/// <summary>
		/// False shows the chat view and true shows the season content view; RefreshUI reads it.
		/// </summary>
		private bool m_showSeasonPanel;


        [Header("Guild")]
        [SerializeField]
        private RawImage m_bannerRawImage;

        [SerializeField]
        private Text m_guildNameText;

        [SerializeField]
        private Text m_guildPointsText;

        [Header("Season Title")]
        [SerializeField]
        private Text m_seasonText;

        [SerializeField]
        private Text m_seasonRankText;

        [SerializeField]
        private Text m_seasonButtonText;

		[Header("Season Content")]
		[SerializeField]
        private GameObject m_seasonContentPanel;

        [SerializeField]
        private Text m_chapterNameText;

        [SerializeField]
        private Text m_rewardGPText;

        [SerializeField]
        private GameObject m_objectivePanel;

        [SerializeField]
        private GameObject m_objectivePanelPrefab;

        [SerializeField]
        private Text m_seasonEndsInText;

		[Header("Chat")]
		[SerializeField]
        private GameObject m_chatPanel;

        [SerializeField]
        private GameObject m_playerMessageTemplate;

        [SerializeField]
        private GameObject m_notificationMessageTemplate;

        [SerializeField]
        private GameObject m_otherMessageTemplate;

        [SerializeField]
        private InputField m_chatInputField;

        [SerializeField]
        private GameObject m_chatScrollViewContent;


		public override void Awake()
		{
			base.Awake();

			// The templates are moved out of the scene hierarchy and hidden, so clearing the chat
			// content never destroys them and they never show as messages themselves; UpdateChat
			// clones them and activates the copies.
			m_playerMessageTemplate.transform.SetParent(null);
			m_playerMessageTemplate.SetActive(false);
			m_notificationMessageTemplate.transform.SetParent(null);
			m_notificationMessageTemplate.SetActive(false);
			m_otherMessageTemplate.transform.SetParent(null);
			m_otherMessageTemplate.SetActive(false);
		}

        public void Start()
        {
			var page = GetComponent<GuildDefaultPage>();
			page.GuildSeasonHeader.CurrentPage = GuildSeasonHeader.CurrentPageType.Chat;
        }

		public override void OnEnable()
		{
			base.OnEnable();

			// The objective row template stays hidden; UpdateChapter activates only its clones.
			m_objectivePanelPrefab.SetActive(false);
			// Without full initialization no updater is created, and UpdateChat then leaves the
			// chat content untouched.
			if(OnlineMainProcess.Instance.IsFullyInitialized)
			{
				m_longPollingBucketUpdater = m_guild.CreateChatroomUpdater();
				m_longPollingBucketUpdater.OnDataChanged += ContentUpdated;
				m_longPollingBucketUpdater.StartListening();
			}

			ContentUpdated();
		}

		public void OnSeasonButtonClicked()
        {
			ContentUpdated();
            // The flag flips after ContentUpdated is called; RefreshUI reads it to pick the season
            // view or the chat view.
            m_showSeasonPanel = ! m_showSeasonPanel;
        }

		public override void OnDisable()
		{
			base.OnDisable();
			
			// The updater exists only if it was created in OnEnable, so it is checked directly;
			// the initialization state may change while enabled.
			if(m_longPollingBucketUpdater != null)
			{
				// Listening stops, but the field keeps the updater; the next enable replaces it
				// with a new one.
				m_longPollingBucketUpdater.StopListening();
			}
		}
		
		public void OnGuildDetailButtonClicked()
		{
			var processor = OnlineMainProcess.Instance;
			var guildService = OnlineMainProcess.GuildService;
			// Uses the player's own guild id from the service rather than m_guild, unlike the
			// leaderboard button.
			var guildId = guildService.GetPlayerGuildId();
			processor.ListMember(guildId);
		}

        public void OnLeaderBoardButtonClicked()
        {
            var processor = OnlineMainProcess.Instance;
			processor.RankGuild(m_guild.GuildId);
        }

		public void OnChatButtonClicked()
        {
			// Toggles the input field: it is hidden when visible, otherwise shown and given focus
			// so typing can start at once.
			var game = m_chatInputField.gameObject;
			var active = game.activeSelf;
			if(active)
			{
				game.SetActive(false);
			}
			else
			{
				game.SetActive(true);
				m_chatInputField.Select();
				m_chatInputField.ActivateInputField();
			}
        }

		public void OnInviteAFriendButtonClicked()
		{

		}

		public void OnInputFieldEndEdit()
		{
			// A cancelled edit sends nothing and only hides the field; the text is still cleared
			// at the end.
			if(m_chatInputField.wasCanceled)
			{
				m_chatInputField.gameObject.SetActive(false);
			}
			else
			{
				var guildService = OnlineMainProcess.GuildService;
				var text = m_chatInputField.text;
				// Empty text is not sent, but the field is hidden either way; non-empty text is
				// wrapped with type GuildChatMessage, the type UpdateChat renders as a chat row,
				// and posted to the current guild.
				if(text != string.Empty)
				{
					// Send to server
                    var json = guildService.NewChatMessage("GuildChatMessage", null, text);
                    guildService.SendChatMessage(json, m_guild.GuildId);
				}

				m_chatInputField.gameObject.SetActive(false);
			}

			// Clearing runs on every path, so the next opening starts empty.
			m_chatInputField.text = string.Empty;
		}

		private void UpdateChat()
		{
            // With no updater, or no content yet, the method returns without touching the existing
            // rows.
            var list = m_longPollingBucketUpdater != null ? m_longPollingBucketUpdater.Content : null;
            if(list != null)
            {
                // Existing rows are removed before rebuilding, so the whole list is redrawn from
                // Content on every refresh; the templates survive because Awake detached them.
                TransformHelper.DestroyChildren(m_chatScrollViewContent.transform);

				List<GameObject> list2 = new List<GameObject>();
				// Active children are first gathered into a list and destroyed afterwards, so the
				// transform is not changed while it is being enumerated.
				foreach(Transform child in m_chatScrollViewContent.transform)
				{
					if(child.gameObject.activeSelf)
					{
						list2.Add(child.gameObject);
					}
				}
				list2.ForEach((child) => { UnityEngine.Object.Destroy(child); });

                var guildService = OnlineMainProcess.GuildService;
                // Compared with each message's ProfileId to choose between the template for the
                // player's own messages and the template for other players.
                var playerProfileId = guildService.GetPlayerProfileId();

                foreach(var item in list)
                {
                    // Each item's MessageType picks the layout: GuildChatMessage becomes a chat
                    // row, and any other type becomes a notification row.
                    string m = item["data"]["MessageType"].Value;
					if(m == "GuildChatMessage")
					{
						string profileId = item["data"]["ProfileId"].Value;
						var original = (profileId == playerProfileId) ? m_playerMessageTemplate : m_otherMessageTemplate;
						var obj = InstantiateInGameObject(m_chatScrollViewContent, original);
						obj.SetActive(true);
                        // The script is looked up in the clone's children, and the text fields are
                        // found by name under that script's object, so the template must keep
                        // RoleText, PlayerNameText, DateText and MessageText there.
                        var s = obj.GetComponentInChildren<GuildChatMessageBehaviourScript>();
						s.Message = item;
						var r = s.gameObject.transform;
						r.Find("RoleText").GetComponent<Text>().text = item["data"]["TargetPlayerRole"].Value;
						r.Find("PlayerNameText").GetComponent<Text>().text = item["data"]["TargetPlayerName"].Value;
						r.Find("DateText").GetComponent<Text>().text = item["date"].Value;
						r.Find("MessageText").GetComponent<Text>().text = item["data"]["Content"].Value;
					}
					else
					{
                        var messageText = string.Empty;
                        var playerName = item["data"]["PlayerName"].Value;
                        var targetPlayerName = item["data"]["TargetPlayerName"].Value;
                        var data = item["data"]["Content"].Value;
                        var date = item["date"].Value;
                        Color color;

                        // For example, KickPlayer with target T, actor P and content x gives the
                        // lines "T", "has been 'KickPlayer'", " by P" and " (x)". Leave and Enter
                        // use a short sentence instead, and types outside both lists leave out the
                        // actor.
                        if(m == "Leave" || m == "Demote" || m == "KickPlayer" || m == "BanPlayer" || m == "CancelInvitation")
                        {
                            color = new Color(220f, 0f, 0f);
                            if(m == "Leave")
                            {
                                messageText = targetPlayerName + " has left the guild";
                            }
                            else
                            {
                                messageText = targetPlayerName + " \nhas been '" + m + "'\n by " + playerName + "\n (" + data + ")";
                            }
                        }
                        else if(m == "Enter" || m == "Promote" || m == "SetAsLeader" || m == "UnbanPlayer" || m == "Invite" || m == "AcceptInvitation" || m == "SeasonChapterSucceded")
                        {
                            color = new Color(0f, 220f, 0f);
							if(m == "Enter")
							{
                                messageText = targetPlayerName + " has entered the guild";
							}
							else
							{
                               messageText = targetPlayerName + " \nhas been '" + m + "'\nby " + playerName + "\n (" + data + ")";
							}
                        }
						else
						{
							color = new Color(220f, 220f, 0f);
                            messageText = targetPlayerName + " \nhas been '" + m + "'\n (" + data + ")";
						}

						var original = m_notificationMessageTemplate;
						var obj = InstantiateInGameObject(m_chatScrollViewContent, original);
						// Unlike chat rows, the script and the MessageText and DateText children
						// are looked up directly on the clone's root.
						var s = obj.GetComponent<GuildChatMessageBehaviourScript>();
						s.Message = item;
						var r = obj.transform;
						r.Find("MessageText").GetComponent<Text>().text = messageText;
						r.Find("DateText").GetComponent<Text>().text = date;
						// The clone is activated only after its texts are set.
						obj.SetActive(true);
					}
                }
            }
		}

		private void UpdateChapter(bool updateBody)
		{
			var season = m_guild.SeasonInfo;
			// Without season info or a current chapter the method returns early, leaving the
			// header and body texts as they were.
			if(season == null)
			{
				return;
			}

			var chapter = season.CurrentChapter;
			if(chapter == null)
			{
				return;
			}

			// The header always updates: season S and chapter C give "S : C", and rank 4 gives
			// "Rank :#4". The body below updates only when updateBody is true.
			m_seasonText.text = string.Format("{0} : {1}", season.Name, chapter.Name);
			m_seasonRankText.text = string.Format("Rank :#{0}", season.GuildRank);

			if(updateBody)
			{
				m_chapterNameText.text = chapter.Title;
				m_rewardGPText.text = string.Format("+\n{0}GP", chapter.RewardGp);
				// HasFinished chooses the wording, and FinishIn fills the placeholder in both
				// versions.
				var endsInPrefix = (season.HasFinished) ? "Season\nended\n{0}" : "Season\nends in:\n{0}";
				m_seasonEndsInText.text = string.Format(endsInPrefix, season.FinishIn);

				var prefab = m_objectivePanelPrefab;
				var panel = m_objectivePanel;
				List<GameObject> goList = new List<GameObject>();
				// Only active children of the objective panel are destroyed, so inactive children
				// are kept; rows are then recreated, one per objective.
				foreach(Transform child in panel.transform)
				{
					if(child.gameObject.activeSelf)
					{
						goList.Add(child.gameObject);
					}
				}
				goList.ForEach((child) => { UnityEngine.Object.Destroy(child); });

				var objectives = chapter.Objectives;
				foreach(var item in objectives)
				{
					var obj = InstantiateInGameObject(panel, prefab);
					var objectiveText = obj.transform.Find("Text").GetComponent<Text>();
					var slider = obj.transform.Find("Slider").GetComponent<Slider>();
					// For Action Win, Current 3, Count 5 and Target matches, the row reads "Win
					// 3/5 matches" and the slider gets a max of 5 and a value of 3.
					objectiveText.text = string.Format("{0} {1}/{2} {3}", item.Action, item.Current, item.Count, item.Target);
					slider.maxValue = item.Count;
					slider.value = item.Current;
					obj.SetActive(true);
				}
			}
		}

		public override void RefreshUI()
		{
			m_guildNameText.text = m_guild.Name;
			m_bannerRawImage.texture = m_guild.BannerImage;
            m_guildPointsText.text = Convert.ToString(m_guild.GuildPoints);

			// The season view hides chat and refreshes the whole chapter; the chat view refreshes
			// only the season header texts and rebuilds the chat list.
			if(m_showSeasonPanel)
			{
				m_chatPanel.SetActive(false);
				m_seasonContentPanel.SetActive(true);
				m_seasonButtonText.text = "+";

				UpdateChapter(true);
			}
			else
			{
				m_chatPanel.SetActive(true);
				m_seasonContentPanel.SetActive(false);
				m_seasonButtonText.text = "-";

				UpdateChapter(false);
				UpdateChat();				
			}
		}
	}
}
