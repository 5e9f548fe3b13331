/*
 * Draws the guild season header: four navigation buttons plus the current season's name and
 * timing. Pages set CurrentPage when they start, and the setter calls ContentUpdated so that
 * RefreshUI runs again. RefreshUI first re-enables every button and disables the current page's
 * one. It then fills the season texts from the guild's SeasonInfo and finally decides the Endless
 * button from the season's endless mode. The click handlers pass navigation to OnlineMainProcess.
 */
using Rendavio.Online;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public sealed class GuildSeasonHeader : GuildPlayerClanBaseMenu
    {
        /// <summary>
        /// None matches no case in RefreshUI, leaving all four buttons enabled.
        /// </summary>
        public enum CurrentPageType
        {
            Chapter,
            Endless,
            Ranking,
            Chat,
            None
        }
        private CurrentPageType m_currentPage;

        public CurrentPageType CurrentPage
        {
            get { return m_currentPage; }
            set
            {
                m_currentPage = value;
                ContentUpdated();
            }
        }

        [SerializeField]
        private Text m_seasonNameText;

        [SerializeField]
        private Text m_endsInText;

        [SerializeField]
        private Text m_hasBegunText;

        [SerializeField]
        private Button m_chapterButton;

        [SerializeField]
        private Button m_endlessButton;

        [SerializeField]
        private Button m_rankingButton;

        [SerializeField]
        private Button m_chatButton;

        public override void RefreshUI()
        {
            base.RefreshUI();
            // Every button is reset first so that a page change re-enables the previous page's
            // button.
            m_chapterButton.interactable = true;
            m_endlessButton.interactable = true;
            m_rankingButton.interactable = true;
            m_chatButton.interactable = true;
            switch (CurrentPage)
            {
                case CurrentPageType.Chapter:
                    m_chapterButton.interactable = false;
                    break;

                case CurrentPageType.Endless:
                    m_endlessButton.interactable = false;
                    break;

                case CurrentPageType.Ranking:
                    m_rankingButton.interactable = false;
                    break;

                case CurrentPageType.Chat:
                    m_chatButton.interactable = false;
                    break;
            }


            // The season comes from the guild and may be null, in which case the season fields are
            // left as they are.
            SeasonInfo season = m_guild.SeasonInfo;
            if (season == null)
            {
                return;
            }
            m_seasonNameText.text = season.Name;

            // Finished is tested before started, so a finished season shows "Has Ended"; a season
            // neither finished nor started shows its start delay instead.
            if (season.HasFinished)
            {
                m_hasBegunText.text = "Has Ended";
                m_endsInText.text = "Ended " + season.FinishIn;
            }
            else if (season.HasStarted)
            {
                m_hasBegunText.text = "Has Begun";
                m_endsInText.text = "Ends In : " + season.FinishIn;
            }
            else
            {
                m_hasBegunText.text = "Will Begin";
                m_endsInText.text = "Begins In : " + season.StartIn;
            }
            // This runs after the page switch and overrides the Endless button's state set there;
            // with no season, the early return keeps the state from the switch.
            if (season.Endless.IsActive)
            {
                m_endlessButton.interactable = true;
                m_endlessButton.GetComponentInChildren<Text>().text = "Endless";
            }
            else
            {
                m_endlessButton.interactable = false;
                m_endlessButton.GetComponentInChildren<Text>().text = "(Locked)\n";
            }
        }

        public void OnChapterButtonClicked()
        {
            // The chapter and ranking views are opened for this header's guild id.
            OnlineMainProcess.Instance.ViewChapter(m_guild.GuildId);
        }

        public void OnRankingButtonClicked()
        {
            OnlineMainProcess.Instance.RankGuild(m_guild.GuildId);
        }

        public void OnChatButtonClicked()
        {
            OnlineMainProcess.Instance.ViewChat();
        }

        public void OnEndlessButtonClicked()
        {
            OnlineMainProcess.Instance.ViewEndless();
        }
    }
}
