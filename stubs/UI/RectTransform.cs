// Stand-in for Unity (stubs/): RectTransform. One rectangle computation feeds rect, position,
// GetWorldCorners, RectTransformUtility and the UI raycast. Under a root ScreenSpaceOverlay canvas,
// world units are screen pixels; that canvas's rect is the whole screen. anchoredPosition is the kept
// state; localPosition (and so position, through Transform) is derived from it and the parent's rect.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_AnchoredPosition;

        public Vector2 anchorMin { get => m_AnchorMin; set { m_AnchorMin = value; MarkChanged(); } }
        public Vector2 anchorMax { get => m_AnchorMax; set { m_AnchorMax = value; MarkChanged(); } }
        public Vector2 pivot { get => m_Pivot; set { m_Pivot = value; MarkChanged(); } }
        public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; MarkChanged(); } }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set { m_AnchoredPosition = value; MarkChanged(); } }

        /// <summary>Lower-left corner relative to the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get => new Vector2(m_AnchoredPosition.x - m_SizeDelta.x * m_Pivot.x, m_AnchoredPosition.y - m_SizeDelta.y * m_Pivot.y);
            set
            {
                Vector2 o = offsetMin;
                Vector2 d = new Vector2(value.x - o.x, value.y - o.y);
                sizeDelta = new Vector2(m_SizeDelta.x - d.x, m_SizeDelta.y - d.y);
                anchoredPosition = new Vector2(m_AnchoredPosition.x + d.x * (1f - m_Pivot.x), m_AnchoredPosition.y + d.y * (1f - m_Pivot.y));
            }
        }

        /// <summary>Upper-right corner relative to the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get => new Vector2(m_AnchoredPosition.x + m_SizeDelta.x * (1f - m_Pivot.x), m_AnchoredPosition.y + m_SizeDelta.y * (1f - m_Pivot.y));
            set
            {
                Vector2 o = offsetMax;
                Vector2 d = new Vector2(value.x - o.x, value.y - o.y);
                sizeDelta = new Vector2(m_SizeDelta.x + d.x, m_SizeDelta.y + d.y);
                anchoredPosition = new Vector2(m_AnchoredPosition.x + d.x * m_Pivot.x, m_AnchoredPosition.y + d.y * m_Pivot.y);
            }
        }

        /// <summary>The rectangle in local space, relative to the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = Size();
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                if (IsScreenRoot()) return ScreenPivot();
                Vector2 a = AnchorReference();
                return new Vector3(a.x + m_AnchoredPosition.x, a.y + m_AnchoredPosition.y, localPositionField.z);
            }
            set
            {
                if (IsScreenRoot()) return;
                Vector2 a = AnchorReference();
                m_AnchoredPosition = new Vector2(value.x - a.x, value.y - a.y);
                localPositionField = new Vector3(0f, 0f, value.z);
                MarkChanged();
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // Returns silently here, where Unity logs an error for a null array or one with fewer
            // than four elements.
            if (fourCornersArray == null || fourCornersArray.Length < 4) return;
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        /// <summary>A root canvas in ScreenSpaceOverlay: its rectangle is the screen.</summary>
        internal bool IsScreenRoot()
        {
            if (gameObject == null) return false;
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || canvas.renderMode != RenderMode.ScreenSpaceOverlay) return false;
            for (Transform p = parent; p != null; p = p.parent)
                if (p.GetComponent<Canvas>() != null) return false;
            return true;
        }

        private Vector3 ScreenPivot() => new Vector3(EngineHost.ScreenWidth * m_Pivot.x, EngineHost.ScreenHeight * m_Pivot.y, 0f);

        private Rect ParentRect() => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        private Vector2 Size()
        {
            // Always the full screen in pixels here; in Unity an overlay root's size is the screen
            // size divided by the canvas scale factor.
            if (IsScreenRoot()) return new Vector2(EngineHost.ScreenWidth, EngineHost.ScreenHeight);
            Rect pr = ParentRect();
            return new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x,
                pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
        }

        /// <summary>The anchors' point at the pivot's fraction, in the parent's local space.</summary>
        private Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
            float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return new Vector2(pr.xMin + pr.width * ax, pr.yMin + pr.height * ay);
        }
    }

    internal static class UiMath
    {
        internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        internal static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }
}
