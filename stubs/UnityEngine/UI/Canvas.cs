// Stand-in for the Unity engine: Canvas and CanvasGroup (UI roots and group settings; nothing is drawn).
using UnityEngine.UI;

namespace UnityEngine
{
    // A root canvas (no canvas above it) sizes its RectTransform to the screen when enabled and on
    // ForceUpdateCanvases, scaled by a CanvasScaler on the same object if there is one.
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private int m_sortingOrder;
        private bool m_overrideSorting;

        public int sortingOrder
        {
            get { return m_sortingOrder; }
            set { m_sortingOrder = value; }
        }

        public bool overrideSorting
        {
            get { return m_overrideSorting; }
            set { m_overrideSorting = value; }
        }

        public bool isRootCanvas
        {
            get
            {
                Transform parent = transform.parent;
                return parent == null || parent.GetComponentInParent<Canvas>() == null;
            }
        }

        public static void ForceUpdateCanvases()
        {
            foreach (Canvas canvas in FindObjectsOfType<Canvas>())
            {
                if (canvas.enabled)
                {
                    canvas.FitToScreen();
                }
            }
        }

        private void OnEnable()
        {
            FitToScreen();
        }

        internal void FitToScreen()
        {
            RectTransform rectTransform = transform as RectTransform;
            if (rectTransform == null || !isRootCanvas)
            {
                return;
            }
            Vector2 screen = new Vector2(Screen.width, Screen.height);
            CanvasScaler scaler = GetComponent<CanvasScaler>();
            float scale = scaler != null ? scaler.ScaleFactor(screen) : 1f;
            rectTransform.FitRootCanvas(screen / scale, scale);
        }
    }

    // Alpha and interactable multiply down the hierarchy as in the engine (Selectable checks interactable).
    public sealed class CanvasGroup : Component
    {
        private float m_alpha = 1f;
        private bool m_interactable = true;
        private bool m_blocksRaycasts = true;

        public float alpha
        {
            get { return m_alpha; }
            set { m_alpha = Mathf.Clamp01(value); }
        }

        public bool interactable
        {
            get { return m_interactable; }
            set { m_interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_blocksRaycasts; }
            set { m_blocksRaycasts = value; }
        }
    }
}
