/*
 * Fills a shared context menu with actions for one profile. Show picks the menu page and sets
 * ProfileId, which makes a fresh profile object and refreshes; it then sets the listener and
 * activates the page. RefreshUI rebuilds the button list on every call: Logout always, and when
 * online with a profile, view buttons plus guild actions gated by the guild service's Can checks.
 * Guild actions pass their Async result to HandleRequestResult, which shows any server error text
 * and requests the profile again, calling ContentUpdated when that request completes.
 */
using UnityEngine;
using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;
using SimpleJSON;

namespace WelroLor {
    [RequireComponent(typeof(GuildContextMenu))]
	public sealed class GuildProfileContextMenu : GuildBaseMenu {
		/// <summary>
		/// Null while offline; RefreshUI checks for that before adding any profile button.
		/// </summary>
		MightyOnlineProfile m_profile   = null;

		string ProfileId {
			get { return m_profile.ProfileId; }
			// Setting the id replaces the profile, clears the last warning, refreshes at once with
			// the empty profile, then requests data if online; this request has no continuation, so
			// the menu is not refreshed when it completes. Offline no profile is made (it needs the
			// online services), so the refresh shows only Logout.
			set { m_profile = OnlineMainProcess.Instance.IsOnline ? new MightyOnlineProfile { ProfileId = value } : null; GetComponent<GuildContextMenu>().m_warningMessageText.text = string.Empty; ContentUpdated(); if (OnlineMainProcess.Instance.IsOnline) m_profile.Request(); }
		}

		/// <summary>
		/// Requests the profile again and calls ContentUpdated once it completes, so the menu
		/// reflects the outcome of a guild action.
		/// </summary>
		void Request() {
			Async async = m_profile.Request();

			async.Then += () => {
				ContentUpdated();
			};
		}

		public void HandleRequestResult(Async request) {
            var contextMenu = GetComponent<GuildContextMenu>();

			// On success the old warning is cleared before reloading.
			request.MainThreadThen += () => {
                contextMenu.m_warningMessageText.text = string.Empty;
				Request();
			};

			// An HttpError body is read as JSON and its message field is shown as the warning;
			// other failures leave the text unchanged. The profile is reloaded in both cases.
			request.MainThreadExcept += () => {
				var httpError = request.FailedValue as HttpError;

				if(httpError != null) {
					var message = httpError.AsJSon;

					contextMenu.m_warningMessageText.text = message["message"].Value;
				}

				Request();
			};

			request.Except += () => {
                Request();
			};
		}

		public override void RefreshUI() {
			var mainProcess = OnlineMainProcess.Instance;

			base.RefreshUI();

            var contextMenu = GetComponent<GuildContextMenu>();

            // Cleared first, so every refresh rebuilds the whole list in order.
            contextMenu.ClearButtons();

            contextMenu.AddButton("Logout", () => {
                mainProcess.Logout();
            });

			// Both checks are needed, since m_profile is only created while online.
			if(OnlineMainProcess.Instance.IsOnline && m_profile != null) {
				// Copied into a local so every button's lambda keeps the id from this refresh,
				// even if m_profile is replaced later.
				var profileId    = m_profile.ProfileId;
				var guildService = OnlineMainProcess.GuildService;

                contextMenu.AddButton("Info", () => {
					mainProcess.ViewProfile(profileId);
				});

                contextMenu.AddButton("Details", () => {
					mainProcess.ViewProfileDetails(profileId);
				});

				// Own-profile actions: Edit and Mailbox also close the menu, while ErrorMail,
				// SaveProfile and Reset leave it open.
				if(guildService.CanEditProfile(profileId)) {
                    contextMenu.AddButton("Edit", () => {
						mainProcess.EditProfile();
                        contextMenu.OnCloseButtonClicked();
					});

                    contextMenu.AddButton("Mailbox", () => {
                        mainProcess.ViewMailbox();
                        contextMenu.OnCloseButtonClicked();
                    });

                    contextMenu.AddButton("ErrorMail", () => {
                        mainProcess.SendErrorMail();
                    });

					contextMenu.AddButton("SaveProfile", () => {
                        mainProcess.SaveProfile();
					});

					contextMenu.AddButton("Reset", () => {
                        mainProcess.ResetProfile();
					});
				}
                

                // Dungeon, chat, season and guild buttons are added only when IsUsingRendezVous is
                // true.
                if (mainProcess.IsUsingRendezVous) {
                    if (guildService.CanDoDungeon(profileId)) {
                        contextMenu.AddButton("Do Dungeon", () => {
                            mainProcess.DoDungeon();
                        });
                    }
                        
                    // Looked up once and captured by the Season, Guild Details and Guild Ranking
                    // buttons.
                    var guildId = guildService.GetGuildId(profileId);

                    // Entries labelled with dashes and given a null action divide the button
                    // groups.
                    contextMenu.AddButton("---------------", null);

                    // Chat and Season are listed only on the player's own profile.
                    if(profileId == guildService.GetPlayerProfileId()) {
                        contextMenu.AddButton("Chat", () => {
                            mainProcess.ViewChat();
                            contextMenu.OnCloseButtonClicked();
                        });

                        contextMenu.AddButton("Season", () => {
                            mainProcess.ViewChapter(guildId);
                            contextMenu.OnCloseButtonClicked();
                        });
                    }

                    if(guildService.CanDisplayGuild(profileId)) {
						contextMenu.AddButton("Guild Details", () => {
                            mainProcess.ListMember(guildId);
                            contextMenu.OnCloseButtonClicked();
						});
                    }

                    contextMenu.AddButton("Guild Ranking", () => {
                        mainProcess.RankGuild(guildId);
                        contextMenu.OnCloseButtonClicked();
                    });

                    contextMenu.AddButton("---------------", null);

                    contextMenu.AddButton("Search Guild", () => {
						mainProcess.SearchGuild();
                        contextMenu.OnCloseButtonClicked();
					});

                    contextMenu.AddButton("---------------", null);

					// Each guild action is listed only when its Can check allows it for this
					// profile, and its request result goes to HandleRequestResult; Kick, Ban and
					// Invite pass fixed reason texts.
					if(guildService.CanSetAsLeader(profileId)) {
                        contextMenu.AddButton("Set As Leader", () => {
							HandleRequestResult(guildService.SetAsLeader(profileId));
						});
					}

					if(guildService.CanDemote(profileId)) {
                        contextMenu.AddButton("Demote", () => {
							HandleRequestResult(guildService.Demote(profileId));
						});
					}

					if(guildService.CanPromote(profileId)) {
                        contextMenu.AddButton("Promote", () => {
							HandleRequestResult(guildService.Promote(profileId));
						});
					}

					if(guildService.CanKickPlayer(profileId)) {
                        contextMenu.AddButton("Kick", () => {
							HandleRequestResult(guildService.KickPlayer(profileId, "bad dog"));
						});
					}

					if(guildService.CanBanPlayer(profileId)) {
                        contextMenu.AddButton("Ban", () => {
							HandleRequestResult(guildService.BanPlayer(profileId, "bad dog"));
						});
					}

					if(guildService.CanUnbanPlayer(profileId)) {
                        contextMenu.AddButton("Unban", () => {
							HandleRequestResult(guildService.UnbanPlayer(profileId));
						});
					}

					if(guildService.CanInvite(profileId)) {
						contextMenu.AddButton("Invite", () => {
							HandleRequestResult(guildService.Invite(profileId, "Comme it's cool"));
						});
					}

					if(guildService.CanCancelInvitation(profileId)) {
                        contextMenu.AddButton("Cancel Invitation", () => {
							HandleRequestResult(guildService.CancelInvitation(profileId));
						});
					}

					// Accept and Reject share the same application check, so they appear together
					// or not at all.
					if(guildService.CanAnswserApplication(profileId)) {
                        contextMenu.AddButton("Accept Application", () => {
							HandleRequestResult(guildService.AcceptApplication(profileId));
						});
					}
					if(guildService.CanAnswserApplication(profileId)) {
                        contextMenu.AddButton("Reject Application", () => {
							HandleRequestResult(guildService.RejectApplication(profileId));
						});
					}
                }
			}
		}

		/// <summary>
		/// ProfileId is set first, which refreshes the menu and starts the profile request; the
		/// listener is assigned and the page shown afterwards.
		/// </summary>
		public static void Show(GameObject parent, string profileId, IGuildGenericContextualMenuListener listener) {
			var page = MightyMenuSystem.Instance.GuildMenu.GetPage<GuildProfileContextMenu>();
			var menu = page.GetComponent<GuildProfileContextMenu>();

			menu.ProfileId = profileId;

            var contextMenu = page.GetComponent<GuildContextMenu>();

            contextMenu.Listener = listener;

			page.SetActive(true);
		}
	}
}
