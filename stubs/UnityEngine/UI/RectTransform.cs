// Stand-in for the Unity engine: RectTransform and RectTransformUtility (a UI rectangle laid out from its anchors, plain values).
namespace UnityEngine
{
    // The rectangle follows the engine's rules: its size is the parent rectangle's size between the anchors plus
    // sizeDelta; anchoredPosition is the pivot's offset from the anchor reference point and is kept in
    // localPosition, so moving the transform moves the rectangle. Changing anchors, pivot or size keeps
    // anchoredPosition. A parent's rectangle that changes later does not move its children (no layout pass).
    public sealed class RectTransform : Transform
    {
        private Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_sizeDelta = new Vector2(100f, 100f);
        private Vector2 m_pivot = new Vector2(0.5f, 0.5f);

        private RectTransform()
        {
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 local = localPosition;
                return new Vector2(local.x, local.y) - AnchorReference();
            }
            set
            {
                Vector2 position = AnchorReference() + value;
                localPosition = new Vector3(position.x, position.y, localPosition.z);
            }
        }

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { m_sizeDelta = value; }
        }

        public Vector2 anchorMin
        {
            get { return m_anchorMin; }
            set { ChangeLayout(() => m_anchorMin = value); }
        }

        public Vector2 anchorMax
        {
            get { return m_anchorMax; }
            set { ChangeLayout(() => m_anchorMax = value); }
        }

        // The lower-left corner relative to the anchors (the engine's definition).
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                Vector2 position = anchoredPosition;
                m_sizeDelta -= offset;
                anchoredPosition = position + Vector2.Scale(offset, Vector2.one - m_pivot);
            }
        }

        // The upper-right corner relative to the anchors.
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                Vector2 position = anchoredPosition;
                m_sizeDelta += offset;
                anchoredPosition = position + Vector2.Scale(offset, m_pivot);
            }
        }

        // In local space: the pivot is the origin.
        public Rect rect
        {
            get
            {
                Vector2 size = Vector2.Scale(ParentRect().size, m_anchorMax - m_anchorMin) + m_sizeDelta;
                return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
            }
        }

        // Corners of the rectangle in world space: bottom-left, top-left, top-right, bottom-right.
        internal Vector3[] WorldCorners()
        {
            Rect r = rect;
            return new Vector3[]
            {
                TransformPoint(new Vector3(r.xMin, r.yMin, 0f)),
                TransformPoint(new Vector3(r.xMin, r.yMax, 0f)),
                TransformPoint(new Vector3(r.xMax, r.yMax, 0f)),
                TransformPoint(new Vector3(r.xMax, r.yMin, 0f))
            };
        }

        // A root canvas covers the screen: anchored at the lower-left corner, centred, scaled by the canvas scale.
        internal void FitRootCanvas(Vector2 size, float scale)
        {
            m_anchorMin = Vector2.zero;
            m_anchorMax = Vector2.zero;
            m_pivot = new Vector2(0.5f, 0.5f);
            m_sizeDelta = size;
            localScale = new Vector3(scale, scale, scale);
            anchoredPosition = size * 0.5f * scale;
        }

        private void ChangeLayout(System.Action change)
        {
            Vector2 position = anchoredPosition;
            change();
            anchoredPosition = position;
        }

        private Rect ParentRect()
        {
            RectTransform parentRect = parent as RectTransform;
            return parentRect != null ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);
        }

        // Where the pivot sits, in the parent's space, when anchoredPosition is zero.
        private Vector2 AnchorReference()
        {
            Rect parentRect = ParentRect();
            Vector2 anchor = m_anchorMin + Vector2.Scale(m_anchorMax - m_anchorMin, m_pivot);
            return parentRect.min + Vector2.Scale(parentRect.size, anchor);
        }
    }

    public sealed class RectTransformUtility
    {
        // Without a camera (an overlay canvas) world coordinates are screen pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
            {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            return cam.WorldToScreenPoint(worldPoint);
        }
    }
}
