/*
 * Shows the ranked guild list next to the viewed guild's own rank and points. Awake starts a
 * ranked search; when it completes the result is stored and ContentUpdated is called. RefreshUI
 * then rebuilds one list item per entry of the result's "clans" array. Start marks Ranking as the
 * header's current page.
 */
using System;

using Rendavio.Online;
using Rendavio.Online.Guild;
using Rendavio.Online.RendezVous;

using SimpleJSON;

using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    [RequireComponent(typeof(GuildDefaultPage))]
	public sealed class GuildRankingMenu : GuildTargetClanBaseMenu
	{
		private JSONNode m_searchResult;

		[SerializeField]
		private Text m_guildRankText;

		[SerializeField]
		private Text m_guildPointsText;

		[SerializeField]
		private GameObject m_scrollViewContent;

		[SerializeField]
		private GameObject m_itemTemplate;

		public override void Awake()
		{
			base.Awake();
            DoSearch();
		}

        public void Start()
        {
            // RequireComponent guarantees this lookup finds the page, and setting CurrentPage also
            // makes the header refresh.
            var page = GetComponent<GuildDefaultPage>();
            page.GuildSeasonHeader.CurrentPage = GuildSeasonHeader.CurrentPageType.Ranking;
        }

		public override void RefreshUI()
		{
			base.RefreshUI();
			m_guildRankText.text = Convert.ToString(m_guild.GuildRank);
			m_guildPointsText.text = Convert.ToString(m_guild.GuildPoints);

			// The list is cleared on every refresh and stays empty until the first search result
			// arrives.
			m_scrollViewContent.transform.DestroyChildren();

			if (m_searchResult != null)
			{
				foreach (JSONClass profile in m_searchResult["clans"].AsArray)
				{
					var member = InstantiateInGameObject(m_scrollViewContent, m_itemTemplate);
					var info = member.GetComponent<GuildListItem>();

                    var guild = new MightyGuild();
                    guild.ClanInfo = profile.FromJsonJSONNodeToJSONClass<ClanInfo>();
                    // Each item receives the viewed guild's id alongside the entry's own clan
                    // data.
                    info.SelectedGuildId = m_guild.GuildId;
                    info.Guild = guild;

                    member.SetActive(true);
				}
			}
		}

		private void DoSearch()
		{
            var guildService = OnlineMainProcess.GuildService;
            var search = new GuildService.SearchOptions();

            var res = guildService.SearchGuild("SearchRankedGuild", search);
            res.Then += () =>
            {
                m_searchResult = res.Value;
                ContentUpdated();
			};
		}

		public void OnSeeInRankingButtonClicked()
		{
            DoSearch();
		}
	}
}
