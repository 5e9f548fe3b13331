/*
 * Displays one guild in a list row: banner, name, points, member count and rank, tinted when the
 * row's guild matches the selected id. The property setters only store the value and raise a dirty
 * flag. Update redraws at most once per frame while the flag is set, so several changes in one
 * frame cost one refresh. Clicking the row or its reward area opens the guild context menu for
 * this guild.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;

namespace WelroLor
{
	public sealed class GuildListItem : MonoBehaviour
	{
		private MightyGuild m_guild;
		private GameObject m_canvas;
		/// <summary>
		/// Starts true so the first Update draws the row even if no property has been set.
		/// </summary>
		private bool m_dirty = true;
		private bool m_indexEnabled = true;
		private long m_selectedGuild = -1;
		private bool m_rewardEnabled = true;

		[SerializeField] private GameObject m_guildInfoPanel;
		[SerializeField] private GameObject m_indexPanel;
		[SerializeField] private GameObject m_rewardPanel;

		[SerializeField] private RawImage m_guildBannerImage;
		[SerializeField] private Text m_guildMembersText;
		[SerializeField] private Text m_guildNameText;
		[SerializeField] private Text m_guildPointsText;
		[SerializeField] private Text m_indexText;

		/// <summary>
		/// Yellow tint for the selected guild and near white for all others.
		/// </summary>
		private static Color m_selectedColor = new Color32(191, 191, 0, 255);
		private static Color m_defaultColor = new Color32(250, 250, 250, 255);

		public bool IndexEnabled {
			get { return m_indexEnabled; }
			set { m_indexEnabled = value; m_dirty = true; }
		}

		public bool RewardEnabled {
			get { return m_rewardEnabled; }
			set { m_rewardEnabled = value; m_dirty = true; }
		}

        public MightyGuild Guild
		{
			get { return m_guild; }
			set { m_guild = value; m_dirty = true; }
		}
		
		public long SelectedGuildId
		{
			get { return m_selectedGuild; }
			set { m_selectedGuild = value; m_dirty = true; }
		}

		private void Awake()
		{
			m_canvas = GameObject.Find("/MenuUI");
			// Applies the panel flags before the first frame, calling SetActive only when the
			// state actually differs.
			if(m_indexEnabled != m_indexPanel.activeSelf) {
				m_indexPanel.SetActive(m_indexEnabled);
			}
			if(m_rewardEnabled != m_rewardPanel.activeSelf) {
				m_rewardPanel.SetActive(m_rewardEnabled);
			}
		}

		private void RefreshUI()
		{
			if(m_indexEnabled != m_indexPanel.activeSelf) {
                m_indexPanel.SetActive(m_indexEnabled);
			}

			if(m_rewardEnabled != m_rewardPanel.activeSelf) {
				m_rewardPanel.SetActive(m_rewardEnabled);
			}

			// With no guild only the panels update, and the texts keep what they showed before.
			if (m_guild != null)
			{
				m_guildInfoPanel.GetComponent<Image>().color = (m_selectedGuild == m_guild.GuildId) ? m_selectedColor : m_defaultColor;

				m_guildNameText.text    = m_guild.Name;
				m_guildBannerImage.texture = m_guild.BannerImage;
				m_guildPointsText.text  = Convert.ToString(m_guild.GuildPoints);
				// For example, 12 members out of 30 shows "12/30", and rank 4 shows "#4".
				m_guildMembersText.text = Convert.ToString(m_guild.MembersCount) + "/" + Convert.ToString(m_guild.MaxMembersCount);
				m_indexText.text        = "#" + Convert.ToString(m_guild.GuildRank);
			}
		}

		public void Update()
		{
			if (m_dirty)
			{
				m_dirty = false;
				RefreshUI();
			}
		}

		public void OnGuildClicked()
		{
			// Needs Guild to be set and the canvas found in Awake.
			GuildClanContextMenu.Show(m_canvas, m_guild.GuildId);
		}

		public void OnRewardClicked()
		{
			GuildClanContextMenu.Show(m_canvas, m_guild.GuildId);
		}
	}
}
