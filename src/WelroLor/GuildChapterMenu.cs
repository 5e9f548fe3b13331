/*
 * Draws one collapsible chapter row in the guild season list: a background color marking the
 * current chapter, a title line that depends on cleared and available state, the title,
 * description and rank, and one objective item per objective. Setting ChapterInfo or toggling
 * either expander only marks the menu dirty, and the base class calls RefreshUI on the next frame.
 * The objective template is detached in Awake and cloned for every objective on each refresh,
 * after the earlier active clones are destroyed. The objective panel can only be open while the
 * chapter itself is expanded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public sealed class GuildChapterMenu : GuildBaseMenu
	{
		public Color ChapterColor = Color.grey;
		public Color CurrentChapterColor = Color.green;
		
		private ChapterInfo m_chapterInfo;
		[SerializeField] private Text m_fullTitleText;
		[SerializeField] private GameObject m_chapterContentPanel;
		[SerializeField] private Text m_chapterButtonText;
		[SerializeField] private Text m_chapterDescriptionText;
		[SerializeField] private Text m_chapterTitleText;
		[SerializeField] private Text m_rankText;
		
		[SerializeField] private Text m_objectiveButtonText;
		[SerializeField] private GameObject m_objectiveContentPanel;
		[SerializeField] private GameObject m_objectiveTemplate;
		[SerializeField] private GameObject m_objectiveTitlePanel;

		public ChapterInfo ChapterInfo
		{
			get { return m_chapterInfo; }
			set
			{
				m_chapterInfo = value;
				// Assigning a chapter schedules a redraw for the next frame instead of drawing at
				// once.
				ContentUpdated();
			}
		}
		
		/// <summary>
		/// These flags are only read in RefreshUI; setting them directly needs a ContentUpdated
		/// call to show, as the click handlers do.
		/// </summary>
		public bool IsExpanded { get; set; }
		public bool IsObjectiveExpanded { get; set; }

		public override void Awake ()
		{
			base.Awake ();
			
			// Template must be inactive and not parented
			m_objectiveTemplate.SetActive(false);
			// Kept inactive and outside the objective panel, so refreshes never destroy it and its
			// clones start inactive.
			m_objectiveTemplate.transform.SetParent(null);
		}

		public override void RefreshUI ()
		{
			base.RefreshUI ();
			
			// Set the Chapter Title and Description
			if (m_chapterInfo != null)
			{
				// With no chapter data the content is left as it was and only the expand state
				// below is applied; otherwise the background marks the current chapter against the
				// others.
				if (m_chapterInfo.IsCurrent)
				{
					gameObject.GetComponent<Image>().color = CurrentChapterColor;
				}
				else
				{
					gameObject.GetComponent<Image>().color = ChapterColor;
				}
				
				if (m_chapterInfo.IsCleared)
				{
					// A cleared chapter shows its name with the reward, for example Name - CLEARED
					// - 50GP.
					m_fullTitleText.text = string.Format("{0} - CLEARED - {1}GP", m_chapterInfo.Name, m_chapterInfo.RewardGp);
				}
				else
				{
					if (m_chapterInfo.IsAvailable)
					{
						m_fullTitleText.text = m_chapterInfo.Name;
					}
					else
					{
						// For an integer hour count, 5 reads 5 hours, 1 reads 1 hour and 0 reads
						// less than an hour; from 24 on it switches to days as hours / 24 + 1, so
						// 50 hours gives 3 days.
						var availableInHours = m_chapterInfo.AvailableInHours;
						var time = availableInHours == 1 ? "hour" : "hours";
						if (availableInHours >= 24)
						{
							availableInHours = availableInHours / 24 + 1;
							time = availableInHours == 1 ? "day" : "days";
						}
						string availableString = availableInHours == 0 ? "less than an hour" : string.Format("{0} {1}", availableInHours, time);
						m_fullTitleText.text = string.Format("{0} - Available in {1}", m_chapterInfo.Name, availableString);
					}
				}
				
				m_chapterTitleText.text = m_chapterInfo.Title;
				
				m_chapterDescriptionText.text = m_chapterInfo.Description;
				
				// The rank is prefixed with #, so rank 4 reads #4.
				m_rankText.text = string.Format("#{0}", m_chapterInfo.Rank);
				
				var objectivesToDelete = new List<GameObject>();
				// Only active children are removed and inactive ones stay; the clones are
				// collected first and destroyed afterwards rather than while the transform is
				// being enumerated.
				foreach (Transform child in m_objectiveContentPanel.transform)
				{
					if (child.gameObject.activeSelf)
					{
						objectivesToDelete.Add(child.gameObject);
					}
				}
				objectivesToDelete.ForEach(child => Destroy(child));
				
				// Clones of the inactive template start inactive and are shown only after
				// SetObjective has filled them.
				foreach (ObjectiveInfo objectiveInfo in m_chapterInfo.Objectives)
				{
					GameObject objectiveListItemObject = InstantiateInGameObject(m_objectiveContentPanel, m_objectiveTemplate);
					var objectiveListItem = objectiveListItemObject.GetComponent<GuildSeasonObjectiveListItem>();
					objectiveListItem.SetObjective(objectiveInfo);
					objectiveListItemObject.SetActive(true);
				}
				
			}
			
			// Collapsing the chapter also hides the objective title and content whatever
			// IsObjectiveExpanded holds, so reopening the chapter restores the objective panel's
			// earlier state.
			if (!IsExpanded)
			{
				m_chapterButtonText.text = "+";
				m_chapterContentPanel.SetActive(false);

				m_objectiveTitlePanel.SetActive(false);
				m_objectiveButtonText.text = "+";
				m_objectiveContentPanel.SetActive(false);
			}
			else
			{
				m_chapterButtonText.text = "-";
				m_chapterContentPanel.SetActive(true);
				
				m_objectiveTitlePanel.SetActive(true);
				if (!IsObjectiveExpanded)
				{
					m_objectiveButtonText.text = "+";
					m_objectiveContentPanel.SetActive(false);
				}
				else
				{
					m_objectiveButtonText.text = "-";
					m_objectiveContentPanel.SetActive(true);
				}
			}
		}
		
		public void OnSeasonButtonClicked()
		{
			// Each toggle flips its flag and schedules a redraw.
			IsExpanded = !IsExpanded;
			ContentUpdated();
		}

		public void OnObjectiveButtonClicked()
		{
			IsObjectiveExpanded = !IsObjectiveExpanded;
			ContentUpdated();
		}
	}
}
