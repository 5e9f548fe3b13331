/*
 * Fills the guild context menu with actions for one guild. Show activates the page from the guild
 * menu system and sets its GuildId. Each RefreshUI then clears the GuildContextMenu's buttons and
 * warning and adds buttons, in a fixed order, according to the guild service's membership and
 * permission checks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rendavio.Online.Guild;

namespace WelroLor
{
	[RequireComponent(typeof(GuildContextMenu))]
	public class GuildClanContextMenu : GuildSelectedClanAndPlayerBaseMenu
	{
		public static GameObject Show(GameObject parent, Int64 guildId)
		{
			// The page is obtained from the guild menu system and retargeted by setting GuildId
			// before it is activated.
			var m_go = MightyMenuSystem.Instance.GuildMenu.GetPage<GuildClanContextMenu>();
			var screen = m_go.GetComponent<GuildClanContextMenu>();
			screen.GuildId = guildId;
			m_go.SetActive(true);
			return m_go;
		}

		public override void RefreshUI()
		{
			base.RefreshUI();

			var contextMenu = GetComponent<GuildContextMenu>();
			contextMenu.ClearButtons();
			contextMenu.m_warningMessageText.text = string.Empty;

			var guild = m_guild;
			// With no guild loaded, the menu is left without buttons.
			if(guild != null)
			{
				var mainProcess = OnlineMainProcess.Instance;
				var guildService = OnlineMainProcess.GuildService;
				var guildId = guild.GuildId;

				// Navigation buttons close the menu after requesting the new view; the action
				// buttons further down leave it open.
				contextMenu.AddButton("Guild Details", () =>
				{
					mainProcess.ListMember(guildId);
					contextMenu.OnCloseButtonClicked();
				});

				// Chat and Season are offered only to members of this guild.
				if(guildService.IsPlayerGuildMember(guildId))
				{
					contextMenu.AddButton("Chat", () => 
					{
						mainProcess.ViewChat();
                        contextMenu.OnCloseButtonClicked();
					});	

					contextMenu.AddButton("Season", () =>
					{ 
						mainProcess.ViewChapter(guildId);
                        contextMenu.OnCloseButtonClicked();
					});                    
				}

                contextMenu.AddButton("Rank Guild", () =>
				{
					mainProcess.RankGuild(guildId);
                    contextMenu.OnCloseButtonClicked();
				});

				if(guildService.CanEdit(guildId))
				{
					contextMenu.AddButton("Edit", () => mainProcess.EditGuild(guildId));
				}

				if(guildService.CanDisband(guildId))
				{
					contextMenu.AddButton("Disband", () => 
					{
						// Once the disband request's Then fires, the player's profile view is
						// requested.
						guildService.Disband(guildId).Then += () =>
						{
							mainProcess.ViewProfile(null);
						};
					});
				}

				if(guildService.CanLeave(guildId))
				{
					contextMenu.AddButton("Leave", () => guildService.Leave(guildId).Then += Request);
				}

				if(guildService.CanEnter(guildId))
				{
					contextMenu.AddButton("Enter", () => guildService.Enter(guildId).Then += Request);
				}

				if(guildService.CanApply(guildId))
				{
					contextMenu.AddButton("Apply", () => guildService.Apply(guildId, "please can i come?").Then += Request);
				}

				if(guildService.CanCancelApplication(guildId))
				{
					contextMenu.AddButton("CancelApplication", () => guildService.CancelApplication(guildId).Then += Request);
				}

				// Both answers share one check, so they always appear together.
				if(guildService.CanAnswerInvitation(guildId))
				{
					contextMenu.AddButton("RejectInvitation", () => guildService.RejectInvitation(guildId).Then += Request);
					contextMenu.AddButton("AcceptInvitation", () => guildService.AcceptInvitation(guildId).Then += Request);
				}
			}
		}
	}
}
