/*
 * Lists the season's chapters for the viewed guild, one chapter menu per chapter, with the current
 * chapter and its objectives expanded. Because the component also runs in edit mode, RefreshUI
 * there creates a single blank copy of the template as a layout preview. Start marks Chapter as
 * the header's current page.
 */
using UnityEngine;

namespace WelroLor
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(GuildDefaultPage))]
    public sealed class GuildSeasonMenu : GuildTargetClanBaseMenu
    {
        [SerializeField]
        private GameObject m_scrollViewContent;

        [SerializeField]
        private GameObject m_guildChapterMenuTemplate;

        public override void Awake()
        {
            base.Awake();
        }

        public override void OnEnable()
        {
            base.OnEnable();
        }

        public void Start()
        {
            var page = gameObject.GetComponent<GuildDefaultPage>();
            page.GuildSeasonHeader.CurrentPage = GuildSeasonHeader.CurrentPageType.Chapter;
        }

        public override void RefreshUI()
        {
            // Old rows are destroyed on each refresh in both modes before rebuilding.
            m_scrollViewContent.transform.DestroyChildren();

            if (Application.isPlaying)
            {
                var season = m_guild.SeasonInfo;
                // A missing season or chapter list leaves the list empty.
                if (season != null && season.Chapters != null)
                {
                    foreach (var chapter in season.Chapters)
                    {
                        var chapterObject = InstantiateInGameObject(m_scrollViewContent, m_guildChapterMenuTemplate);
                        var component = chapterObject.GetComponent<GuildChapterMenu>();
                        component.ChapterInfo = chapter;
                        // Only chapters flagged current are expanded; the others keep the
                        // template's state.
                        if (chapter.IsCurrent)
                        {
                            component.IsExpanded = true;
                            component.IsObjectiveExpanded = true;
                        }

                        chapterObject.SetActive(true);
                    }
                }
            }
            else
            {
                var chapterObject = InstantiateInGameObject(m_scrollViewContent, m_guildChapterMenuTemplate);
                chapterObject.SetActive(true);
            }
        }
    }
}
