/*
 * Shows a player's profile card: name, score, guild name and role, model, the gear in eight slots
 * and six formatted stats. Its buttons open profile editing, profile details, and the guild or
 * profile context menus. Awake builds the slot and stat text rows once from templates, and
 * RefreshUI writes into them. When no profile is set, RefreshUI only hides the edit button.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio.Online.Guild;
using SimpleJSON;
using System.Linq;

namespace WelroLor {
	public class GuildPlayerMainMenu : GuildPlayerTargetClanBaseMenu, IGuildGenericContextualMenuListener {
		GameObject          m_canvas;
		[Header("Guild")]
		[SerializeField] Text            m_guildNameText;
		[SerializeField] Text            m_guildRoleText;
		[SerializeField] GameObject      m_guildButton;

		[Header("Player")]
		[SerializeField] Text           m_playerNameText;
		[SerializeField] Text           m_playerScoreText;

		[SerializeField] Text           m_modelText;
		[SerializeField] GameObject     m_editButton;

		[SerializeField]
        [Header("Slots")]
		GameObject          m_slotTemplate;
		[SerializeField] GameObject          m_slotLeftPanel;
		[SerializeField] GameObject          m_slotRightPanel;

		Text[]              m_slots;

		[SerializeField]
        [Header("Stats")]
		GameObject          m_statTemplate;
		[SerializeField] GameObject          m_statPanel;

		Text[]              m_stats;

		public override void Awake() {
            m_canvas = GameObject.Find("/MenuUI");

            // Nine slot rows are made; 9/2 is 4 by integer division, so indices 0 to 3 go to the
            // left panel and 4 to 8 to the right.
            int slotCount = 9;
            m_slots = new Text[slotCount];

			for(int i=0; i<slotCount/2; i++) {
                var slotInstance = InstantiateInGameObject(m_slotLeftPanel, m_slotTemplate);
                m_slots[i] = slotInstance.GetComponentInChildren<Text>();
                slotInstance.SetActive(true);
			}

            for (int i = slotCount/2; i < slotCount; i++) {
                var slotInstance = InstantiateInGameObject(m_slotRightPanel, m_slotTemplate);
                m_slots[i] = slotInstance.GetComponentInChildren<Text>();
                slotInstance.SetActive(true);
			}

            // Six stat rows, filled by RefreshUI in the order STR, CHC, CHD, HP, DEF, BLOCK.
            int statCount = 6;
            m_stats = new Text[statCount];

			for (int i = 0; i < statCount; i++) {
                var statInstance = InstantiateInGameObject(m_statPanel, m_statTemplate);
                m_stats[i] = statInstance.GetComponentInChildren<Text>();
				statInstance.SetActive(true);
			}
		}

		public void OnPlayerEditButtonClicked() {
			OnlineMainProcess.Instance.EditProfile();
		}

		public void OnPlayerDetailsButtonClicked() {
			OnlineMainProcess.Instance.ViewProfileDetails(m_profile.ProfileId);
		}

		public void OnPlayerGuildButtonClicked() {
			GuildClanContextMenu.Show(m_canvas, m_profile.GuildId);
		}

		public void OnPlayerButtonClicked() {
			// This menu is passed as the listener of the profile context menu.
			GuildProfileContextMenu.Show(m_canvas, m_profile.ProfileId, this);
		}

		public override void RefreshUI() {
			base.RefreshUI();

			// Hidden first and turned back on below only when the shown profile is the player's
			// own.
			m_editButton.SetActive(false);

			if(m_profile != null) {
				m_playerNameText.text = m_profile.Name;
				m_playerScoreText.text = System.Convert.ToString(m_profile.Score);
				m_guildNameText.text = m_profile.GuildName;
				m_guildRoleText.text = "(" + m_profile.GuildRole + ")";

				// A GuildId of -1 means no guild; the guild button is toggled only when its state
				// differs from that.
				var hasGuild = m_profile.GuildId != -1L;

				if(hasGuild != m_guildButton.activeSelf) {
					m_guildButton.SetActive(hasGuild);
				}

				var service = OnlineMainProcess.GuildService;

				if(m_profile.ProfileId == service.GetPlayerProfileId()) {
					m_editButton.SetActive(true);
				}

				m_modelText.text = System.Convert.ToString(m_profile.Model);

				// GearSlot values 1 to 8 map to slot rows 0 to 7 via (int)slot - 1; a slot whose
				// URL yields no gear shows empty text.
				var slots = from i in Enumerable.Range(1, 8) select (GearSlot)i;

				foreach(GearSlot slot in slots) {
					var gear = Gear.UrlToGear(m_profile.GearSlots[slot]);

					if(gear == null) {
						m_slots[(int)slot -1].text = string.Empty;
						continue;
					}

					m_slots[(int)slot - 1].text = gear.EquipmentType.ToString() + " " + gear.Element.ToString();
				}

				// Stats use three decimals, so 12.5 shows as "STR 12.500".
				m_stats[0].text = "STR " + string.Format("{0:0.000}", m_profile.Stats.STR);
				m_stats[1].text = "CHC " + string.Format("{0:0.000}", m_profile.Stats.CHC);
				m_stats[2].text = "CHD " + string.Format("{0:0.000}", m_profile.Stats.CHD);
				m_stats[3].text = "HP " + string.Format("{0:0.000}", m_profile.Stats.HP);
				m_stats[4].text = "DEF " + string.Format("{0:0.000}", m_profile.Stats.DEF);
				m_stats[5].text = "BLOCK " + string.Format("{0:0.000}", m_profile.Stats.BLOCK);
			}
		}
	}
}
