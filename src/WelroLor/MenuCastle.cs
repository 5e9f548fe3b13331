/*
 * Drives one castle on the level-map menu. It swaps the castle mesh between an enabled and a
 * disabled material, and spawns a canvas showing how many of the castle's 15 objectives are
 * completed. It also offers a second anchor where a quest selection canvas can be parked. Awake
 * caches components and anchors, then Start builds the canvas and applies whatever visibility was
 * already requested, so SetVisible may be called before or after Start.
 */
namespace WelroLor
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Events;
    using Rendavio;
    using System;

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class MenuCastle : MonoBehaviourExtended
    {
        private const string MENU_CASTLE_ANIMATION = "MenuCastle";

        [NonSerialized]
        public CastleData Castle;
        [SerializeField]
        [Range(0f, 1f)]
        private float m_animationOffset;
        [SerializeField]
        Material m_MaterialDisabled;
        Material m_MaterialEnabled;

        Transform m_castleCanvasParent;
        Transform m_levelSelectionCanvasParent;

        GameObject m_castleCanvas;
        CanvasGroup m_castleCanvasGroup;

        MeshRenderer m_MeshRenderer;
        Text m_progressionText;
        bool m_isVisible = true;

        void Awake()
        {
            m_MeshRenderer = GetComponent<MeshRenderer>();
            // Reading material returns the renderer's own instance, which is kept so SetVisible
            // can switch back to it.
            m_MaterialEnabled = m_MeshRenderer.material;


            Animation animation = GetComponent<Animation>();
            if (animation)
            {
                AnimationState state = animation[MENU_CASTLE_ANIMATION];
                // Starts the clip partway through so castles animate out of step; an offset of
                // 0.25 on a 4 second clip starts at 1 second.
                state.time = m_animationOffset * state.length;
            }

            // Index 0 is this object's own transform, so 1 and 2 are the first two descendants in
            // hierarchy order; the castle canvas anchor must come first and the level selection
            // anchor second.
            Transform[] canvasTransforms = this.gameObject.GetComponentsInChildren<Transform>();
            m_castleCanvasParent = canvasTransforms[1];
            m_levelSelectionCanvasParent = canvasTransforms[2];
        }

        void Start()
        {
            m_castleCanvas = Instantiate(SingletonMonoBehaviour<MightyMenuSystem>.Instance.CastleCanvas);
            m_castleCanvas.transform.SetParent(m_castleCanvasParent, false);

            m_castleCanvasGroup = m_castleCanvas.GetComponent<CanvasGroup>();

            m_progressionText = m_castleCanvas.GetComponentInChildren<Text>();

            Refresh(StoryCastleDifficulty.NORMAL);

            // SetVisible may have run while the canvas group was still null; reapplying the stored
            // flag gives the new canvas the right alpha.
            SetVisible(m_isVisible);
        }

        public void Refresh(StoryCastleDifficulty difficulty)
        {
            int completedObjectiveCount = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.GetStoryCastleObjectivesCompletedCount(Castle.CastleId, difficulty);

            // Needs Start to have run and Castle to be set; 7 completed objectives shows "7/15".
            m_progressionText.text = string.Format("{0}/15", completedObjectiveCount.ToString());
        }

        public void AttachQuestSelectionCanvas(GameObject questSelection)
        {
            questSelection.transform.SetParent(m_levelSelectionCanvasParent, false);
        }

        public void SetVisible(bool isVisible)
        {
            m_isVisible = isVisible;
            if (isVisible)
            {
                m_MeshRenderer.material = m_MaterialEnabled;
                if (m_castleCanvasGroup != null)
                {
                    m_castleCanvasGroup.alpha = 1f;
                }
            }
            else
            {
                m_MeshRenderer.material = m_MaterialDisabled;
                if (m_castleCanvasGroup != null)
                {
                    m_castleCanvasGroup.alpha = 0f;
                }
            }
        }

        /// <summary>
        /// The castle's rectangle on screen, as viewport anchors (0..1) taken from its renderer's bounds.
        /// </summary>
        public void GetTransform2D(out Vector2 min, out Vector2 max)
        {
            Bounds bounds = m_MeshRenderer.bounds;
            Camera camera = Camera.main;
            Vector3 a = camera.ScreenToViewportPoint(camera.WorldToScreenPoint(bounds.min));
            Vector3 b = camera.ScreenToViewportPoint(camera.WorldToScreenPoint(bounds.max));
            // Projecting the two corners can swap their order on screen, so each axis is
            // re-sorted.
            min = new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
            max = new Vector2(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }

        public void UpdateBillboards(Vector3 targetPosition)
        {
        }
    }

}
