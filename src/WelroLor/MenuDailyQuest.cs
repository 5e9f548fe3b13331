/*
 * Fills the daily quest menu from the ProgressionMonitor's current daily quests. DailyQuestEntry
 * and DailyQuestSection only hold UI references. InitializeDailyQuestTab gives each quest, by
 * index, one entry, and it shows either progress with RightButton or a full bar with ClaimButton.
 * Clicking claims the quest or redirects to the Quest footer. Update shows the countdown and
 * rebuilds the tab once the countdown reaches zero.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Rendavio;
using UnityEngine.Events;

namespace WelroLor
{
	public class DailyQuestEntry : MonoBehaviourExtended
	{
		public Text Title;
		public Button RightButton;
		public Button ClaimButton;
		public Text ProgressionText;
		public Image ProgressBarFill;
		public Transform RewardHolder;
	}

	public class DailyQuestSection : MonoBehaviourExtended
	{
		public Text Title;
		public Text SubTitle;

		public List<DailyQuestEntry> QuestEntries;
		public Text NoQuestLabel;
	}

	public class MenuDailyQuest : MonoBehaviourExtended
	{
        [SerializeField]
		private DailyQuestSection m_dailySection = null;
        [SerializeField]
        private DailyQuestSection m_guildQuestSection = null;

        //Top
        [SerializeField]
        private Text m_timerText = null;

        /// <summary>
        /// Assigned only in InitializeDailyQuestTab, so Update depends on OpenMenu or
        /// NotifyMenuOpen having run first.
        /// </summary>
        private ProgressionMonitor m_progressionMonitor;

        private const string c_claimableLabel = "Claim";

        public void OpenMenu()
		{
			gameObject.SetActive(true);
		    InitializeDailyQuestTab();

            SingletonMonoBehaviour<MightyMenuSystem>.Instance.HistoryPush(0, new HistoryCallback(CloseMenu));
        }

		public void CloseMenu()
		{
			gameObject.SetActive(false);
		}

        public void NotifyMenuOpen()
        {
            InitializeDailyQuestTab();
        }

        private void InitializeDailyQuestTab()
        {
            // The guild section is hidden on every build of the tab.
            m_guildQuestSection.gameObject.SetActive(false);

            m_progressionMonitor = SingletonMonoBehaviour<MightyGlobalData>.Instance.ProgressionMonitor;
            m_progressionMonitor.CheckDailyQuests();

            //Daily Quests
            var dailyQuests = m_progressionMonitor.CurrentDailyQuests;
            int iShownDailyQuestCount = 0;
            for (int i = 0; i < m_dailySection.QuestEntries.Count; i++)
            {
                var questDisplay = m_dailySection.QuestEntries[i];
                // Entries beyond the quest count are hidden; with three entries and two quests,
                // the third entry is hidden.
                if (i < dailyQuests.Count)
                {
                    questDisplay.gameObject.SetActive(true);
                    var quest = (ProgressionObjective)dailyQuests[i];
                    bool hasReward = quest.IsComplete();
                    questDisplay.Title.text = quest.GetObjectiveTitle();

                    Button activeButton = null;
                    if (!hasReward)
                    {
                        questDisplay.ProgressionText.text = quest.GetObjectiveProgressionLabel();
                        float progressValue = quest.GetObjectiveProgression();
                        questDisplay.ProgressBarFill.fillAmount = progressValue;

                        activeButton = questDisplay.RightButton;
                        // Turning off the other button's component keeps it from reacting while it
                        // is not the active choice.
                        questDisplay.ClaimButton.enabled = false;
                    }
                    else
                    {
                        questDisplay.ProgressBarFill.fillAmount = 1;

                        questDisplay.ProgressionText.text = c_claimableLabel;

                        activeButton = questDisplay.ClaimButton;
                        questDisplay.RightButton.enabled = false;
                    }

                    iShownDailyQuestCount++;

                    activeButton.enabled = true;
                    // The tab is rebuilt on every open and every reset, so old handlers bound to
                    // earlier quest objects must be cleared or they would all fire.
                    activeButton.onClick.RemoveAllListeners();
                    // questDisplay and quest are declared inside the loop, so each lambda captures
                    // its own entry and quest.
                    activeButton.onClick.AddListener(() => { OnQuestButtonClicked(questDisplay, quest); });
                }
                else
                {
                    questDisplay.gameObject.SetActive(false);
                }
            }

            // The placeholder label appears only when no quest entry is shown.
            m_dailySection.NoQuestLabel.gameObject.SetActive(iShownDailyQuestCount < 1);
        }

        private void OnQuestButtonClicked(DailyQuestEntry entry, ProgressionObjective objective)
        {
            // Completion is read again at click time instead of relying on which button was bound.
            if (objective.IsComplete())
            {
                ProgressionMonitor progressionMonitor = SingletonMonoBehaviour<MightyGlobalData>.Instance.ProgressionMonitor;
                progressionMonitor.CompleteDailyQuest(objective);
                // The claimed entry is hidden in place without rebuilding, so the label state is
                // recomputed from the entries still active.
                entry.gameObject.SetActive(false);

                //See if we can show the no quest state.
                int shownQuests = 0;
                for (int i = 0; i < m_dailySection.QuestEntries.Count; ++i)
                {
                    if (m_dailySection.QuestEntries[i].gameObject.activeSelf)
                        shownQuests++;
                }
                m_dailySection.NoQuestLabel.gameObject.SetActive(shownQuests < 1);
            }
            else
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.OnFooterButtonReleased("Quest");
            }
        }

        private void RefreshTimer(TimeSpan timeSpan)
        {
            // The default TimeSpan format includes days when present and fractional seconds when
            // they are nonzero.
            m_timerText.text = timeSpan.ToString();
        }

        public void Update()
        {
            var spanLeft = m_progressionMonitor.GetTimeSpan();

            RefreshTimer(spanLeft);

            // While the span stays zero or negative, each frame checks again and rebuilds the tab.
            if (spanLeft <= TimeSpan.Zero)
            {
                //Reset daily quests if the remain time is less than 0
                m_progressionMonitor.CheckDailyQuests();
                InitializeDailyQuestTab();
            }
        }
    }
}
