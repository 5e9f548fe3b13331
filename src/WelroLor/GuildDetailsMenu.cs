/*
 * Shows one guild's profile page: its header data, its counts and one scrolling list that holds
 * members, bans, invitations or applications, depending on a state name read when the page is
 * enabled. Awake builds a fixed pool of fifty list rows once. RefreshUI fills the header, picks
 * the list for the current state, sets the enter and leave buttons from the guild service's
 * permission checks, and then shows or hides each pooled row. The two buttons keep their click
 * behavior in delegate fields that the click handlers invoke, so those clicks do nothing until
 * RefreshUI has run. Membership actions attach Request to their result so the page reloads
 * afterwards.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;

namespace WelroLor
{
    [RequireComponent(typeof(GuildDefaultPage))]
    public sealed class GuildDetailsMenu : GuildTargetClanBaseMenu, IGuildGenericContextualMenuListener
    {
        // Fields
        string m_stateName = null;
        /// <summary>
        /// Set by SetLeaveButton during RefreshUI and null before the first refresh, which is why
        /// OnLeaveButtonClicked checks for null.
        /// </summary>
        System.Action m_leaveButtonAction = null;
        /// <summary>
        /// Set by SetEnterButton during RefreshUI; OnEnterButtonClicked checks it for null for the
        /// same reason as the leave action.
        /// </summary>
        System.Action m_enterButtonAction = null;

        [Header("Categories")]
        [SerializeField] Button m_applicationsButton = null;
        [SerializeField] Button m_bansButton = null;
        [SerializeField] Button m_invitationsButton = null;
        [SerializeField] Button m_membersButton = null;
        [SerializeField] Text m_applicationsCountText = null;
        [SerializeField] Text m_bansCountText = null;
        [SerializeField] Text m_invitationsCountText = null;
        [SerializeField] Text m_membersCountText = null;

        [Header("Description")]
        [SerializeField] RawImage m_bannerRawImage = null;
        [SerializeField] Text m_descriptionText = null;
        [SerializeField] Text m_guildNameText = null;
        [SerializeField] Text m_guildPointsText = null;
        /// <summary>
        /// Heading above the list; RefreshUI rewrites both texts for the current state.
        /// </summary>
        [SerializeField] Text m_itemCountLabelText = null;
        [SerializeField] Text m_itemCountText = null;
        [SerializeField] Text m_locationText = null;
        [SerializeField] Text m_requiredMightyText = null;
        [SerializeField] Text m_typeText = null;

        [Header("Action")]
        [SerializeField] GameObject m_enterButton = null;
        [SerializeField] GameObject m_leaveButton = null;
        [SerializeField] GameObject m_settingsButton = null;

        [Header("ScrollView")]
        GameObject m_canvas = null;
        [SerializeField] GameObject m_content = null;
        [SerializeField] GameObject m_listItem = null;
        /// <summary>
        /// Row objects created once in Awake and reused by every RefreshUI; row i always shows
        /// entry i of the current list.
        /// </summary>
        GameObject[] Members = new GameObject[MaxMember];
		/// <summary>
		/// Fixed pool size; entries past the fiftieth are never shown because the row loop stops
		/// here.
		/// </summary>
		static int MaxMember {
			get { return 50; }
		}

        public override void Awake()
        {
            base.Awake();
            // The leading slash makes Find look only for a root object with this name, and it
            // yields null if there is none.
            m_canvas = GameObject.Find("/MenuUI");

            // Every row gets the same click handler; OnGuildProfileListItemClicked works out which
            // row was pressed from the event system's selection. Rows start hidden until RefreshUI
            // fills them.
            for (int i = 0; i < MaxMember; i += 1)
            {
                GameObject instance = GuildBaseMenu.InstantiateInGameObject(m_content, m_listItem);
                GuildProfileListItem listItem = instance.GetComponent<GuildProfileListItem>();
                listItem.Button.onClick.AddListener(OnGuildProfileListItemClicked);
                Members[i] = instance;
                instance.SetActive(false);
            }
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // The state name is read only here, so a later change is seen only the next time the
            // page is enabled.
            m_stateName = OnlineMainProcess.Instance.StateName;
            if (m_stateName == null)
            {
                m_stateName = "Members";
            }
        }

        void Request()
        {
            GuildService service = OnlineMainProcess.GuildService;
            // Reloads the guild model and attaches ContentUpdated to the Then and Except callbacks
            // of the clan profile requests, so it runs on both outcomes.
            m_guild.Request();
            service.RequestClanProfile(null).Then += ContentUpdated;
            service.RequestClanProfile(null).Except += ContentUpdated;
        }

        void SetEnterButton(string text, Action action)
        {
            // Relabels the first Text found under the button and stores the action that
            // OnEnterButtonClicked runs.
            m_enterButton.GetComponentInChildren<Text>().text = text;
            m_enterButtonAction = action;
            m_enterButton.SetActive(true);
        }

        void SetLeaveButton(string text, Action action)
        {
            m_leaveButton.transform.GetComponentInChildren<Text>().text = text;
            m_leaveButtonAction = action;
            m_leaveButton.SetActive(true);
        }

        public override void RefreshUI()
        {
            base.RefreshUI();

            m_guildNameText.text = m_guild.Name;
            m_typeText.text = m_guild.ApplicationStatus;
            m_locationText.text = m_guild.Country;
            m_guildPointsText.text = Convert.ToString(m_guild.GuildPoints);
            m_requiredMightyText.text = Convert.ToString(m_guild.RequiredMighty);
            m_descriptionText.text = Convert.ToString(m_guild.Description);

            m_bannerRawImage.texture = m_guild.BannerImage;

            m_membersCountText.text = Convert.ToString(m_guild.MembersCount);
            m_applicationsCountText.text = Convert.ToString(m_guild.ApplicationsCount);
            m_bansCountText.text = Convert.ToString(m_guild.BansCount);
            m_invitationsCountText.text = Convert.ToString(m_guild.InvitationsCount);

            m_membersButton.gameObject.SetActive(true);
            // Members is always reachable; for example, zero bans hides the bans button, and one
            // ban shows it.
            m_applicationsButton.gameObject.SetActive(m_guild.ApplicationsCount > 0);
            m_bansButton.gameObject.SetActive(m_guild.BansCount > 0);
            m_invitationsButton.gameObject.SetActive(m_guild.InvitationsCount > 0);

            MightyProfileCollection members = m_guild.Members;

            // Picks the list and its heading. In the members case the count also shows capacity,
            // so 12 members out of 30 gives "12/30".
            switch (m_stateName)
            {
                case "Bans":
                    members = m_guild.Bans;
                    m_itemCountText.text = Convert.ToString(m_guild.BansCount);
                    m_itemCountLabelText.text = "Banned Members";
                    break;

                case "Invitations":
                    members = m_guild.Invitations;
                    m_itemCountText.text = Convert.ToString(m_guild.InvitationsCount);
                    m_itemCountLabelText.text = "Invitations in Progress";
                    break;

                case "Applications":
                    members = m_guild.Applications;
                    m_itemCountText.text = Convert.ToString(m_guild.ApplicationsCount);
                    m_itemCountLabelText.text = "Applications in Progress";
                    break;

                default:
                    members = m_guild.Members;
                    m_itemCountText.text = Convert.ToString(m_guild.MembersCount) + "/" + Convert.ToString(m_guild.MaxMembersCount);
                    m_itemCountLabelText.text = "Members";
                    break;
            }

            GuildService service = OnlineMainProcess.GuildService;
            OnlineMainProcess main = OnlineMainProcess.Instance;
            long guildId = m_guild.GuildId;

            // Only players the service lets edit this guild see the settings button;
            // OnSettingsButtonClicked checks this again when clicked.
            if (service.CanEdit(guildId))
            {
                m_settingsButton.SetActive(true);
            }
            else
            {
                m_settingsButton.SetActive(false);
            }

            // The leave slot takes the first allowed action in this order: disband, leave, cancel
            // application, reject invitation. If none applies, the button is hidden.
            if (service.CanDisband(guildId))
            {
                SetLeaveButton("Disband", () =>
                {
                    // Disband asks for confirmation, and the request is sent from the popup's
                    // callback. Success runs Request, and MainThreadThen calls ViewProfile with
                    // null.
                    GuildMessagePopup.Show(m_canvas, "Disband", "Are you sure you want to disband the guild?", GuildMessagePopup.Buttons.OKCancel, () =>
                    {
                        Async requestDisband = service.Disband(guildId);
                        requestDisband.Then += () => { Request(); };
                        requestDisband.MainThreadThen += () => { main.ViewProfile(null); };
                    });
                });
            }
            else if (service.CanLeave(guildId))
            {
                SetLeaveButton("Leave", () => { service.Leave(guildId).Then += Request; });
            }
            else if (service.CanCancelApplication(guildId))
            {
                SetLeaveButton("CancelApplication", () => { service.CancelApplication(guildId).Then += Request; });
            }
            else if (service.CanAnswerInvitation(guildId))
            {
                SetLeaveButton("RejectInvitation", () => { service.RejectInvitation(guildId).Then += Request; });
            }
            else
            {
                m_leaveButton.SetActive(false);
            }

            // The enter slot uses the order enter, apply, accept invitation. When an invitation
            // can be answered and nothing ranks above it in either chain, the page offers both
            // reject and accept.
            if (service.CanEnter(guildId))
            {
                SetEnterButton("Enter", () => { service.Enter(guildId).Then += Request; });
            }
            else if (service.CanApply(guildId))
            {
                // Applications are sent with a fixed message string.
                SetEnterButton("Apply", () => { service.Apply(guildId, "please can i come?").Then += Request; });
            }
            else if (service.CanAnswerInvitation(guildId))
            {
                SetEnterButton("AcceptInvitation", () => { service.AcceptInvitation(guildId).Then += Request; });
            }
            else
            {
                m_enterButton.SetActive(false);
            }

            // A row is filled when its index lies from the list's Offset up to but not including
            // Count; all other rows are hidden. With Offset 0 and Count 3, rows 0 to 2 show
            // indices "1" to "3" and rows 3 to 49 are hidden.
            for (int i = 0; i < MaxMember; i += 1)
            {
				if(members.Offset <= i && i < members.Count) {
					GameObject instance = Members[i];
					Transform instanceTransform = instance.transform;
					GuildProfileListItem listItem = instance.GetComponent<GuildProfileListItem>();
                    MightyOnlineProfile player = members[i];
					// The profile id is what the context menu opens on click. A null entry sets it
					// to the empty string and hides the row.
					listItem.ProfileId = player != null ? player.ProfileId : string.Empty;
				
		            if (player == null)
		            {
                        Members[i].SetActive(false);
		            }
		            else
		            {
						instance.SetActive(true);

                        listItem.IndexText.text = Convert.ToString(1 + i);
                        listItem.PlayerNameText.text = Convert.ToString(player.Name);

                        string roleText;
                        // Bans show date and reason, and invitations show date, message and
                        // inviter name. Members and applications both fall to the default and show
                        // the role.
                        switch (m_stateName)
                        {
                            case "Bans":
                                roleText = members.GetBanDate(i) + " " + members.GetBanReason(i);
                                break;

                            case "Invitations":
                                string name = members.GetInviter(i).Name;
                                roleText = members.GetInvitationDate(i) + " " + members.GetInvitationMessage(i) + " invited by " + name;
                                break;

                            default:
                                roleText = members.GetRole(i);
                                break;
                        }
                        listItem.PlayerRoleText.text = roleText;
                        listItem.PlayerLevelText.text = "Lvl " + Convert.ToString(player.Level);
						listItem.PlayerApText.text    = Convert.ToString(player.AP);
					}
				} else {
                    Members[i].SetActive(false);
				}
			}
        }


        // Functions (GUI Events)
        public void OnEnterButtonClicked()
        {
            if (m_enterButtonAction != null)
            {
                m_enterButtonAction();
            }
        }

        public void OnLeaveButtonClicked()
        {
            if (m_leaveButtonAction != null)
            {
                m_leaveButtonAction();
            }
        }

        public void OnSettingsButtonClicked()
        {
            GuildService service = OnlineMainProcess.GuildService;
            OnlineMainProcess main = OnlineMainProcess.Instance;

            if (service.CanEdit(m_guild.GuildId))
            {
                main.EditGuild(m_guild.GuildId);
            }
        }

        public void OnGuildProfileListItemClicked()
        {
            // All rows share this handler, so the row is found from the selected object. The
            // pressed button's parent must carry the GuildProfileListItem, so the button has to
            // sit directly under the row root.
            GameObject clickedButton = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            GameObject itemRoot = clickedButton.transform.parent.gameObject;
            GuildProfileListItem listItem = itemRoot.GetComponent<GuildProfileListItem>();
            // Passes this page as the listener for the context menu's choices.
            GuildProfileContextMenu.Show(m_canvas, listItem.ProfileId, this);
        }

        public void OnMembersCountButtonClicked()
        {
            // Each count button passes this guild's id to the matching list call on
            // OnlineMainProcess.
            OnlineMainProcess.Instance.ListMember(m_guild.GuildId);
        }

        public void OnBansCountButtonClicked()
        {
            OnlineMainProcess.Instance.ListBan(m_guild.GuildId);
        }

        public void OnInvitationsCountButtonClicked()
        {
            OnlineMainProcess.Instance.ListInvitation(m_guild.GuildId);
        }

        public void OnApplicationsCountButtonClicked()
        {
            OnlineMainProcess.Instance.ListApplication(m_guild.GuildId);
        }
    }
}
