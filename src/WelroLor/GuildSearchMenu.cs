/*
 * Searches guilds by name, application type and country and lists the results. Searches run at
 * start and from the search button; their callbacks only store the result and set a dirty flag.
 * Update rebuilds the list at most once per frame while that flag is set. The type and country
 * filters are sent only while the advanced panel is open, and a location chosen in the popup is
 * stored for the next search.
 */
using System.Collections.Generic;

using Rendavio.Online;
using Rendavio.Online.Guild;
using Rendavio.Online.RendezVous;

using SimpleJSON;

using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public sealed class GuildSearchMenu : MonoBehaviour, ILocationSelectionListener
	{
		private bool m_dirty;

		private MightyGuild m_selectedGuild;

		private JSONNode m_searchResult;

		private string m_countryCode;

		private string m_countryName;

		private GameObject m_canvas;

		private static int MaxGuildPerPage
		{
			get
			{
				return 50;
			}
		}

		[SerializeField]
		private GameObject m_advancedOptionsPanel;

		[SerializeField]
		private GameObject m_recommandationsPanel;

		/// <summary>
		/// Starts true because Awake sets AdvancedEnabled to false, and the setter adjusts layout
		/// heights relative to the current state.
		/// </summary>
		private bool m_advancedEnabled = true;

		[SerializeField]
		private GameObject m_guildListItem;

		[SerializeField]
		private GameObject m_scrollViewContent;

		[SerializeField]
		private Text m_advancedOptionButtonText;

		[SerializeField]
		private InputField m_locationInputField;

		[SerializeField]
		private InputField m_guildNameInputField;

		[SerializeField]
		private Dropdown m_typeDropdown;

		private void Awake()
		{
			m_canvas = GameObject.Find("/MenuUI");
			// The template is detached from its parent and hidden, so only its active clones are
			// shown.
			m_guildListItem.transform.parent = null;
			m_guildListItem.SetActive(false);

			AdvancedEnabled = false;

			DoSearch();
			// Setting the flag makes the first Update clear the list and show any location name,
			// even before the search returns.
			m_dirty = true;
		}

		private void ReloadData()
		{
			var manager = OnlineMainProcess.GuildService;
			var async = manager.RequestClanProfile(null);
			async.Then += () =>
			{
				DoSearch();
				UpdateAction(m_selectedGuild);
			};
		}

		private void RefreshContent()
		{
			// Before any location is chosen the name is null and the field keeps its text.
			if (m_countryName != null)
			{
				m_locationInputField.text = m_countryName;
			}

			var children = new List<GameObject>();
			foreach (Transform child in m_scrollViewContent.transform)
			{
				children.Add(child.gameObject);
			}

			children.ForEach(child => Destroy(child));

			if (m_searchResult != null)
			{
				foreach (JSONClass profile in m_searchResult["clans"].AsArray)
				{
					var member = Instantiate(m_guildListItem, Vector3.zero, Quaternion.identity);
					var info = member.GetComponent<GuildListItem>();

					var guild = new MightyGuild()
					{
                        ClanInfo = profile.FromJsonJSONNodeToJSONClass<ClanInfo>()
					};
					
					info.Guild = guild;
                    info.RewardEnabled = false;
                    info.IndexEnabled = false;
					// Parenting with worldPositionStays false keeps the clone's local layout
					// values; the scale is then reset to one.
					member.transform.SetParent(m_scrollViewContent.transform, false);
					info.Update();
					member.transform.localScale = Vector3.one;

					member.SetActive(true);
				}
			}
		}

		private void Update()
		{
			if (m_dirty)
			{
				m_dirty = false;
				RefreshContent();
			}
		}

		public void UpdateAction(MightyGuild guild)
		{
			m_selectedGuild = guild;

			if (guild != null)
			{
				guild.Request();
			}
		}

		public bool AdvancedEnabled
		{
			get
			{
				return m_advancedEnabled;
			}

			private set
			{
				m_advancedEnabled = value;
				m_advancedOptionsPanel.SetActive(value);
				var created = m_recommandationsPanel.GetComponent<LayoutElement>();
				var advanced = m_advancedOptionsPanel.GetComponent<LayoutElement>();

				// Heights change by difference, not by assignment. With a recommendations height
				// of 300 and an advanced height of 100, closing gives 400 and reopening gives 300
				// again, so each call must flip the value.
				if (value)
				{
					created.preferredHeight -= advanced.preferredHeight;
				}
				else
				{
					created.preferredHeight += advanced.preferredHeight;
				}

				m_advancedOptionButtonText.text = value ? "-" : "+";
			}
		}

		public void OnAdvancedOptionClicked()
		{
			AdvancedEnabled = !AdvancedEnabled;
		}

		private void DoSearch()
		{
			var guildService = OnlineMainProcess.GuildService;
			var search = new GuildService.SearchOptions();
			if (m_guildNameInputField.text != string.Empty)
			{
				// A name "abc" is sent as "*abc*"; an empty field sends no name.
				search.Name = "*" + m_guildNameInputField.text + "*";
			}

			if (m_advancedEnabled)
			{
				// Cases follow the dropdown's option order; any other index leaves
				// ApplicationStatus at its default.
				switch (m_typeDropdown.value)
				{
					case 0: // All
						search.ApplicationStatus = null;
						break;

					case 1: // Auto Accepted
						search.ApplicationStatus = "AutoAccepted";
						break;

					case 2: // Moderated
						search.ApplicationStatus = "Moderated";
						break;

					case 3: // Closed
						search.ApplicationStatus = "Closed";
						break;
				}

				// m_countryCode is null until a location is chosen, which passes this check, so
				// CountryCode is then set to null.
				if (m_countryCode != string.Empty)
				{
					search.CountryCode = m_countryCode;
				}
			}

			var res = guildService.SearchGuild("SearchGuild", search);
			res.Then += () =>
			{
				m_searchResult = res.Value;
				m_dirty = true;
			};
		}

		public void OnSearchClicked()
		{
			DoSearch();
		}

		public void OnCreateClicked()
		{
			OnlineMainProcess.Instance.Create();
		}

		public void OnLocationButtonClicked()
		{
			GuildLocationPopup.Show(m_canvas, this);
		}

		public void OnLocationSelected(string code, string text)
		{
			m_countryCode = code;
			m_countryName = text;
			// The code waits for the next search; the dirty flag only copies the name into the
			// field.
			m_dirty = true;
		}
	}
}
