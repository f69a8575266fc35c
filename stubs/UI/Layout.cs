// Stand-in for Unity (stubs/): layout components and the plainest layout pass: horizontal and vertical
// groups place their active children one after another; a content size fitter takes its preferred size.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        LowerLeft, LowerCenter, LowerRight,
    }

    [System.Serializable]
    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left; this.right = right; this.top = top; this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset m_Padding = new RectOffset();
        [SerializeField] private TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        internal abstract bool IsVertical { get; }

        [SerializeField] private float m_Spacing;
        [SerializeField] private bool m_ChildForceExpandWidth = true;
        [SerializeField] private bool m_ChildForceExpandHeight = true;
        [SerializeField] private bool m_ChildControlWidth = true;
        [SerializeField] private bool m_ChildControlHeight = true;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }
        public bool reverseArrangement { get; set; }

        /// <summary>The active children, in the order they are laid out.</summary>
        List<RectTransform> LayoutChildren()
        {
            var list = new List<RectTransform>();
            foreach (Transform c in transform)
                if (c is RectTransform r && c.gameObject.activeSelf) list.Add(r);
            return list;
        }

        /// <summary>(min, preferred, flexible) of a child as this group sees it along an axis (0 x, 1 y).</summary>
        Vector3 ChildSizes(RectTransform c, int axis)
        {
            float own = axis == 0 ? c.sizeDelta.x : c.sizeDelta.y;
            Vector3 s = (axis == 0 ? m_ChildControlWidth : m_ChildControlHeight) ? LayoutRebuilder.Sizes(c, axis) : new Vector3(own, own, 0f);
            if (axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight) s.z = Math.Max(s.z, 1f);
            return s;
        }

        /// <summary>(min, preferred, flexible) of the group itself: its children with padding and spacing.</summary>
        internal Vector3 Totals(int axis)
        {
            float pad = axis == 0 ? padding.left + padding.right : padding.top + padding.bottom;
            bool along = IsVertical == (axis == 1);
            List<RectTransform> children = LayoutChildren();
            Vector3 t = new Vector3(pad, pad, 0f);
            foreach (RectTransform c in children)
            {
                Vector3 s = ChildSizes(c, axis);
                t = along ? t + s + new Vector3(m_Spacing, m_Spacing, 0f)
                    : new Vector3(Math.Max(t.x, s.x + pad), Math.Max(t.y, s.y + pad), Math.Max(t.z, s.z));
            }
            if (along && children.Count > 0) t -= new Vector3(m_Spacing, m_Spacing, 0f);
            t.y = Math.Max(t.x, t.y);
            return t;
        }

        /// <summary>Places the children along and across the group: along, one after another (shrunk toward
        /// their min sizes when short of room, grown by flexible size when there is more); across, filling
        /// the inner room up to what they allow; leftover room goes by child alignment.</summary>
        internal void Place()
        {
            List<RectTransform> children = LayoutChildren();
            for (int axis = 0; axis < 2; axis++)
            {
                Rect r = ((RectTransform)transform).rect;
                float size = axis == 0 ? r.width : r.height;
                float start = axis == 0 ? padding.left : padding.top;
                float pad = axis == 0 ? padding.left + padding.right : padding.top + padding.bottom;
                float align = (axis == 0 ? (int)childAlignment % 3 : (int)childAlignment / 3) * 0.5f;
                bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
                Vector3 t = Totals(axis);
                bool along = IsVertical == (axis == 1);
                float pos = start, perFlexible = 0f;
                if (along && size > t.y)
                {
                    if (t.z == 0f) pos = start + (size - t.y) * align;
                    else perFlexible = (size - t.y) / t.z;
                }
                float toPreferred = t.x != t.y ? Mathf.Clamp01((size - t.x) / (t.y - t.x)) : 0f;
                foreach (RectTransform c in children)
                {
                    Vector3 s = ChildSizes(c, axis);
                    float cell = along ? Mathf.Lerp(s.x, s.y, toPreferred) + s.z * perFlexible
                        : Mathf.Clamp(size - pad, s.x, s.z > 0f ? size : s.y);
                    float at = along ? pos : start + (size - pad - cell) * align;
                    float own = axis == 0 ? c.sizeDelta.x : c.sizeDelta.y;
                    if (control) LayoutRebuilder.SetAlongAxis(c, axis, at, cell);
                    else LayoutRebuilder.SetAlongAxis(c, axis, at + (cell - own) * align, own);
                    pos += cell + m_Spacing;
                }
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override bool IsVertical => false;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override bool IsVertical => true;
    }

    public class GridLayoutGroup : LayoutGroup { }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] private FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] private FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }

        /// <summary>Sets the fitted axes to the preferred size (what src/ uses), keeping the anchors.</summary>
        internal void Fit()
        {
            var rt = (RectTransform)transform;
            Rect pr = rt.parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
            Vector2 sd = rt.sizeDelta;
            if (m_HorizontalFit == FitMode.PreferredSize)
                sd.x = LayoutRebuilder.Sizes(rt, 0).y - pr.width * (rt.anchorMax.x - rt.anchorMin.x);
            if (m_VerticalFit == FitMode.PreferredSize)
                sd.y = LayoutRebuilder.Sizes(rt, 1).y - pr.height * (rt.anchorMax.y - rt.anchorMin.y);
            rt.sizeDelta = sd;
        }
    }

    /// <summary>-1 means "not set", as in the Inspector.</summary>
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;
        [SerializeField] private float m_FlexibleWidth = -1f;

        public float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
        public float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Lays out the root and everything under it.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot != null) Rebuild(layoutRoot.GetComponentsInChildren<UIBehaviour>());
        }

        /// <summary>The pass run once a frame, as Unity's canvas update: every active layout component.</summary>
        internal static void RebuildAll() => Rebuild(EngineHost.FindLive<UIBehaviour>(false));

        /// <summary>Parents first; on one object the fitter before the group, as Unity does.</summary>
        static void Rebuild(IEnumerable<UIBehaviour> components)
        {
            var list = new List<UIBehaviour>();
            foreach (UIBehaviour c in components)
                if ((c is ContentSizeFitter || c is HorizontalOrVerticalLayoutGroup) && c.isActiveAndEnabled && c.transform is RectTransform)
                    list.Add(c);
            list.Sort((a, b) => Depth(a.transform) != Depth(b.transform) ? Depth(a.transform).CompareTo(Depth(b.transform))
                : (a is ContentSizeFitter ? 0 : 1).CompareTo(b is ContentSizeFitter ? 0 : 1));
            foreach (UIBehaviour c in list)
                if (c is ContentSizeFitter f) f.Fit();
                else ((HorizontalOrVerticalLayoutGroup)c).Place();
        }

        static int Depth(Transform t)
        {
            int d = 0;
            for (; t.parent != null; t = t.parent) d++;
            return d;
        }

        /// <summary>(min, preferred, flexible) of an element along an axis: its group's totals, or else its own
        /// size as preferred, each replaced by what a LayoutElement on it sets (-1 is not set).</summary>
        internal static Vector3 Sizes(RectTransform rt, int axis)
        {
            HorizontalOrVerticalLayoutGroup g = rt.GetComponent<HorizontalOrVerticalLayoutGroup>();
            Vector3 s = g != null && g.enabled ? g.Totals(axis) : new Vector3(0f, axis == 0 ? rt.rect.width : rt.rect.height, 0f);
            LayoutElement e = rt.GetComponent<LayoutElement>();
            if (e != null && e.enabled)
            {
                float min = axis == 0 ? e.minWidth : e.minHeight, preferred = axis == 0 ? e.preferredWidth : e.preferredHeight;
                if (min >= 0f) s.x = min;
                if (preferred >= 0f) s.y = preferred;
                if (axis == 0 && e.flexibleWidth >= 0f) s.z = e.flexibleWidth;
            }
            s.y = Math.Max(s.x, s.y);
            return s;
        }

        /// <summary>Pins the child to the group's top-left corner and sets its position (from that corner,
        /// x rightward, y downward) and size along one axis.</summary>
        internal static void SetAlongAxis(RectTransform c, int axis, float pos, float size)
        {
            c.anchorMin = c.anchorMax = new Vector2(0f, 1f);
            Vector2 sd = c.sizeDelta, ap = c.anchoredPosition;
            if (axis == 0)
            {
                c.sizeDelta = new Vector2(size, sd.y);
                c.anchoredPosition = new Vector2(pos + size * c.pivot.x, ap.y);
            }
            else
            {
                c.sizeDelta = new Vector2(sd.x, size);
                c.anchoredPosition = new Vector2(ap.x, -pos - size * (1f - c.pivot.y));
            }
        }
    }
}
