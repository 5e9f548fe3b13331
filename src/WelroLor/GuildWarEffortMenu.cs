/*
 * Shows one instance of the war-effort prefab in the content object while enabled and removes it
 * when disabled; Populate rebuilds it on demand. Since the component also runs in edit mode,
 * children are removed immediately there. Start marks Endless as the header's current page.
 */
using UnityEngine;

namespace WelroLor
{
    [RequireComponent(typeof(GuildDefaultPage))]
    [ExecuteInEditMode]
    public class GuildWarEffortMenu : GuildTargetClanBaseMenu
    {
        [SerializeField]
        [Header("Content")]
        private GameObject m_guildWarEffortPrefab;

        [SerializeField]
        private GameObject m_content;

        public override void OnEnable()
        {
            base.OnEnable();
            // Clearing first keeps a single instance after repeated enables.
            m_content.transform.DestroyChildren();
            InstantiateInGameObject(m_content, m_guildWarEffortPrefab);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            m_content.transform.DestroyChildren();
        }

        public void Start()
        {
            var page = gameObject.GetComponent<GuildDefaultPage>();
            page.GuildSeasonHeader.CurrentPage = GuildSeasonHeader.CurrentPageType.Endless;
        }

        public void Populate()
        {
            m_content.transform.DestroyChildren();
            InstantiateInGameObject(m_content, m_guildWarEffortPrefab);
        }
    }
}
