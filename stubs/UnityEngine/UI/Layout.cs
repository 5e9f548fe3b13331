// Stand-in for the Unity engine: UI ScrollRect, LayoutGroup, GridLayoutGroup, LayoutElement, CanvasScaler and GraphicRaycaster (settings kept; no layout pass runs).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // The content's vertical place within the viewport (or this object's own rectangle when there is none),
    // by the engine's formula: 0 is the bottom of the content in view, 1 the top.
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// Clamped, which Unity also defines, is absent here.
        /// </summary>
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
        }

        private RectTransform m_content;
        private RectTransform m_viewport;
        private bool m_vertical = true;
        private MovementType m_movementType = MovementType.Elastic;

        public RectTransform content
        {
            get { return m_content; }
            set { m_content = value; }
        }

        public RectTransform viewport
        {
            get { return m_viewport; }
            set { m_viewport = value; }
        }

        public bool vertical
        {
            get { return m_vertical; }
            set { m_vertical = value; }
        }

        public MovementType movementType
        {
            get { return m_movementType; }
            set { m_movementType = value; }
        }

        public float verticalNormalizedPosition
        {
            get
            {
                if (m_content == null)
                {
                    return 0f;
                }
                Rect view = ViewRect().rect;
                Rect bounds = ContentBoundsInView();
                if (bounds.height <= view.height)
                {
                    return view.yMin > bounds.yMin ? 1f : 0f;
                }
                return (view.yMin - bounds.yMin) / (bounds.height - view.height);
            }
            set
            {
                if (m_content == null)
                {
                    return;
                }
                Rect view = ViewRect().rect;
                Rect bounds = ContentBoundsInView();
                float hidden = bounds.height - view.height;
                float wantedMin = view.yMin - value * hidden;
                float shift = wantedMin - bounds.yMin;
                if (Mathf.Abs(shift) < 0.01f)
                {
                    return;
                }
                // The shift is along the view's up axis; move the content's world position accordingly.
                RectTransform viewRect = ViewRect();
                Vector3 worldShift = viewRect.TransformPoint(new Vector3(0f, shift, 0f)) - viewRect.TransformPoint(new Vector3(0f, 0f, 0f));
                m_content.position = m_content.position + worldShift;
            }
        }

        private RectTransform ViewRect()
        {
            return m_viewport != null ? m_viewport : (RectTransform)transform;
        }

        // The content's rectangle in the view's local space.
        private Rect ContentBoundsInView()
        {
            RectTransform view = ViewRect();
            Vector3[] corners = m_content.WorldCorners();
            Vector3 min = view.InverseTransformPoint(corners[0]);
            Vector3 max = min;
            for (int i = 1; i < corners.Length; i++)
            {
                Vector3 p = view.InverseTransformPoint(corners[i]);
                min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), 0f);
                max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), 0f);
            }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        private Vector2 m_cellSize = new Vector2(100f, 100f);
        private int m_constraintCount = 2;

        public Vector2 cellSize
        {
            get { return m_cellSize; }
            set { m_cellSize = value; }
        }

        // At least 1, as in the engine.
        public int constraintCount
        {
            get { return m_constraintCount; }
            set { m_constraintCount = Mathf.Max(1, value); }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        private float m_preferredHeight = -1f;

        // -1 means unset.
        public virtual float preferredHeight
        {
            get { return m_preferredHeight; }
            set { m_preferredHeight = value; }
        }
    }

    // Scales the root canvas with the screen width against referenceResolution (the engine's default match).
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        private Vector2 m_referenceResolution = new Vector2(800f, 600f);

        public Vector2 referenceResolution
        {
            get { return m_referenceResolution; }
            set { m_referenceResolution = value; Refit(); }
        }

        /// <summary>
        /// This always scales by width, whereas Unity's CanvasScaler defaults to Constant Pixel
        /// Size and keeps a scale of 1 until its mode is changed.
        /// </summary>
        internal float ScaleFactor(Vector2 screen)
        {
            if (m_referenceResolution.x <= 0f || m_referenceResolution.y <= 0f || screen.x <= 0f || screen.y <= 0f)
            {
                return 1f;
            }
            return screen.x / m_referenceResolution.x;
        }

        private void OnEnable()
        {
            Refit();
        }

        private void Refit()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null && canvas.enabled)
            {
                canvas.FitToScreen();
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
    }
}
