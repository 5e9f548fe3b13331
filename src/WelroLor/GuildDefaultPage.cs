/*
 * A shared frame for guild pages. Each enable clears the background, header and title panels and
 * instantiates the configured prefabs into them, and each disable clears them again. RefreshUI
 * sets the header's current page and the title text from serialized values, skipping any part
 * whose prefab is unset. The class also runs in edit mode, so the frame appears in the scene view.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	[ExecuteInEditMode] //for preview in scene view
	public sealed class GuildDefaultPage : GuildBaseMenu
	{
		[Header("Background")]
        [SerializeField]
        private GameObject m_backgroundPanel;

        [SerializeField]
        private GameObject m_backgroundPrefab;
		
		[Header("Title")]
        [SerializeField]
        private GameObject m_titlePanel;

        [SerializeField]
        private GameObject m_titlePrefab;

		[Header("Header")]
        [SerializeField]
        private GameObject m_headerPanel;

        [SerializeField]
        private GuildSeasonHeader m_headerPrefab;

        [SerializeField]
        private string m_title = string.Empty;
        
        [SerializeField]
        private GuildSeasonHeader.CurrentPageType m_headerCurrentPage = GuildSeasonHeader.CurrentPageType.None;
		
		public GuildSeasonHeader GuildSeasonHeader
		{
			// Searches the header panel's children on each access and returns null when no header
			// has been created.
			get 
			{
				return m_headerPanel.GetComponentInChildren<GuildSeasonHeader>(); 
			}
		}

		public void Clean()
		{
			// Each panel is optional, and missing ones are skipped.
			if(m_backgroundPanel != null)
			{
				TransformHelper.DestroyChildren(m_backgroundPanel.transform);
			}
			if(m_headerPanel != null)
			{
				TransformHelper.DestroyChildren(m_headerPanel.transform);
			}
			if(m_titlePanel != null)
			{   
				TransformHelper.DestroyChildren(m_titlePanel.transform);
			}
		}

        public override void OnEnable()
        {
            base.OnEnable();

			Clean();
			if(m_backgroundPrefab != null)
			{
                InstantiateInGameObject(m_backgroundPanel, m_backgroundPrefab);
			}
			if(m_headerPrefab != null)
			{
				InstantiateInGameObject(m_headerPanel, m_headerPrefab.gameObject);
			}
			if(m_titlePrefab != null)
			{
                InstantiateInGameObject(m_titlePanel, m_titlePrefab);
			}
        }

        public override void RefreshUI()
        {
            base.RefreshUI();
			if(m_headerPrefab != null)
			{
				// Applied only when a header prefab is set, since otherwise OnEnable instantiated
				// no header to receive it.
				m_headerPanel.GetComponentInChildren<GuildSeasonHeader>().CurrentPage = m_headerCurrentPage;
			}
			if(m_titlePrefab != null)
			{
				m_titlePanel.GetComponentInChildren<Text>().text = m_title;
			}
        }

        public void Start()
        {

        }

		public override void OnDisable()
		{
            base.OnDisable();
			Clean();
		}
	}
}
