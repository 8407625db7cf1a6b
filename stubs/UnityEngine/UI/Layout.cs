// Stand-in for the UI layout system (LayoutElement, LayoutGroup and its kinds, ContentSizeFitter, LayoutUtility, LayoutRebuilder, RectOffset): sizes and positions are computed, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }
}

namespace UnityEngine.UI
{
    // What a component tells the layout about its size on an axis (0 horizontal, 1 vertical); -1 means nothing.
    internal interface ILayoutSource
    {
        float GetMin(int axis);
        float GetPreferred(int axis);
        int priority { get; }
    }

    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect) { return GetSize(rect, 0, true); }
        public static float GetPreferredHeight(RectTransform rect) { return GetSize(rect, 1, true); }

        // Of the enabled sources with the highest priority that say something, the largest value wins;
        // a preferred size is never below the min size.
        internal static float GetSize(RectTransform rect, int axis, bool preferred)
        {
            if (rect == null) return 0f;
            float min = Pick(rect, s => s.GetMin(axis));
            return preferred ? Mathf.Max(min, Pick(rect, s => s.GetPreferred(axis))) : min;
        }

        static float Pick(RectTransform rect, System.Func<ILayoutSource, float> value)
        {
            float best = 0f;
            int bestPriority = int.MinValue;
            foreach (Component c in rect.GetComponents<Component>())
            {
                var s = c as ILayoutSource;
                if (s == null || !((Behaviour)c).isActiveAndEnabled) continue;
                float v = value(s);
                if (v < 0f) continue;
                if (s.priority > bestPriority) { bestPriority = s.priority; best = v; }
                else if (s.priority == bestPriority && v > best) best = v;
            }
            return best;
        }

        // The active children that take part in layout.
        internal static List<RectTransform> LayoutChildren(Transform parent)
        {
            var list = new List<RectTransform>();
            foreach (Transform t in parent)
            {
                var rt = t as RectTransform;
                if (rt == null || !rt.gameObject.activeInHierarchy) continue;
                var le = rt.GetComponent<LayoutElement>();
                if (le != null && le.isActiveAndEnabled && le.ignoreLayout) continue;
                list.Add(rt);
            }
            return list;
        }
    }

    public static class LayoutRebuilder
    {
        // Fits sizes from the leaves up, then places children from the top down, within rect's subtree.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            // Unity computes layout inputs leaves-up, then sets layout root-down, finishing the
            // horizontal axis before the vertical; this stub runs fitters leaves-up, then places
            // both axes in one top-down pass.
            Fit(layoutRoot);
            Place(layoutRoot);
        }

        static void Fit(Transform t)
        {
            foreach (Transform child in t) if (child.gameObject.activeInHierarchy) Fit(child);
            foreach (ContentSizeFitter f in t.GetComponents<ContentSizeFitter>()) if (f.isActiveAndEnabled) f.SetLayout();
        }

        static void Place(Transform t)
        {
            // Unity applies a self-controller such as ContentSizeFitter before the layout groups
            // on the same object; here the groups go first and the fitter after.
            foreach (LayoutGroup g in t.GetComponents<LayoutGroup>()) if (g.isActiveAndEnabled) g.SetLayout();
            foreach (ContentSizeFitter f in t.GetComponents<ContentSizeFitter>()) if (f.isActiveAndEnabled) f.SetLayout();
            foreach (Transform child in t) if (child.gameObject.activeInHierarchy) Place(child);
        }
    }

    public class LayoutElement : UIBehaviour, ILayoutSource
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;

        float ILayoutSource.GetMin(int axis) { return ignoreLayout ? -1f : axis == 0 ? minWidth : minHeight; }
        float ILayoutSource.GetPreferred(int axis) { return ignoreLayout ? -1f : axis == 0 ? preferredWidth : preferredHeight; }
        int ILayoutSource.priority { get { return 1; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutSource
    {
        public RectOffset padding { get; set; } = new RectOffset();

        protected RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>
        /// Unity's layout groups report a min size from their children; here a group says nothing
        /// on min size, so a MinSize fit falls to other sources or 0.
        /// </summary>
        float ILayoutSource.GetMin(int axis) { return -1f; }
        float ILayoutSource.GetPreferred(int axis) { return Preferred(axis, LayoutUtility.LayoutChildren(transform)); }
        int ILayoutSource.priority { get { return 0; } }

        internal abstract float Preferred(int axis, List<RectTransform> children);

        // Positions (and for grids, sizes) the children.
        internal abstract void SetLayout();

        // A child's size on an axis when the group does not drive it: its own rect.
        internal static float ChildSize(RectTransform child, int axis) { Rect r = child.rect; return axis == 0 ? r.width : r.height; }

        // Puts the child's rect at `pos` from the group's top-left corner on that axis, keeping (or setting) its size.
        internal void SetChildAlongAxis(RectTransform child, int axis, float pos, float size)
        {
            Rect r = child.rect;
            Vector2 anchored = child.anchoredPosition;
            child.anchorMin = new Vector2(0f, 1f);
            child.anchorMax = new Vector2(0f, 1f);
            child.sizeDelta = new Vector2(axis == 0 ? size : r.width, axis == 1 ? size : r.height);
            if (axis == 0) anchored.x = pos + size * child.pivot.x;
            else anchored.y = -pos - size * (1f - child.pivot.y);
            child.anchoredPosition = anchored;
        }

        /// <summary>
        /// Unity's groups and fitters have no per-frame update and relayout only when marked dirty;
        /// in this stub they relayout every LateUpdate.
        /// </summary>
        protected virtual void LateUpdate() { SetLayout(); }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        // When the group drives a child's size: its preferred size along the main axis, the group's inner size across.
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }

        protected abstract int mainAxis { get; }

        bool Controls(int axis) { return axis == 0 ? childControlWidth : childControlHeight; }

        float Child(RectTransform c, int axis) { return Controls(axis) ? LayoutUtility.GetSize(c, axis, true) : ChildSize(c, axis); }

        internal override float Preferred(int axis, List<RectTransform> children)
        {
            float pad = axis == 0 ? padding.horizontal : padding.vertical, total = 0f;
            foreach (RectTransform c in children)
                total = axis == mainAxis ? total + Child(c, axis) : Mathf.Max(total, Child(c, axis));
            if (axis == mainAxis && children.Count > 1) total += spacing * (children.Count - 1);
            return pad + total;
        }

        // Children follow each other from the top (or left), spaced.
        internal override void SetLayout()
        {
            // Unity also applies childAlignment and childForceExpand; this stub has neither, so
            // children always pack from the padded top-left corner.
            int cross = 1 - mainAxis;
            Rect r = rectTransform.rect;
            float inner = cross == 0 ? r.width - padding.horizontal : r.height - padding.vertical;
            float pos = mainAxis == 0 ? padding.left : padding.top;
            foreach (RectTransform c in LayoutUtility.LayoutChildren(transform))
            {
                float size = Child(c, mainAxis);
                SetChildAlongAxis(c, mainAxis, pos, size);
                SetChildAlongAxis(c, cross, cross == 0 ? padding.left : padding.top, Controls(cross) ? inner : ChildSize(c, cross));
                pos += size + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected override int mainAxis { get { return 0; } } }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected override int mainAxis { get { return 1; } } }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;

        // Columns: fixed, from a fixed row count, or as many as fit the current width.
        int Columns(int count)
        {
            if (count == 0) return 1;
            if (constraint == Constraint.FixedColumnCount) return Mathf.Max(1, constraintCount);
            if (constraint == Constraint.FixedRowCount) return Mathf.Max(1, Mathf.CeilToInt(count / (float)Mathf.Max(1, constraintCount)));
            float width = rectTransform.rect.width - padding.horizontal + spacing.x;
            return Mathf.Clamp(Mathf.FloorToInt(width / (cellSize.x + spacing.x) + 0.001f), 1, count);
        }

        internal override float Preferred(int axis, List<RectTransform> children)
        {
            int n = children.Count;
            int cols = axis == 0 && constraint == Constraint.Flexible ? Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(n))) : Columns(n);
            int cells = axis == 0 ? Mathf.Min(cols, n) : Mathf.CeilToInt(n / (float)cols);
            float cell = axis == 0 ? cellSize.x : cellSize.y, space = axis == 0 ? spacing.x : spacing.y;
            return (axis == 0 ? padding.horizontal : padding.vertical) + cells * cell + Mathf.Max(0, cells - 1) * space;
        }

        // Cells fill rows from the top left, each child sized to the cell.
        internal override void SetLayout()
        {
            // Unity also honours startCorner, startAxis and childAlignment; here cells always fill
            // row by row from the padded top-left.
            List<RectTransform> children = LayoutUtility.LayoutChildren(transform);
            int cols = Columns(children.Count);
            for (int i = 0; i < children.Count; i++)
            {
                SetChildAlongAxis(children[i], 0, padding.left + (i % cols) * (cellSize.x + spacing.x), cellSize.x);
                SetChildAlongAxis(children[i], 1, padding.top + (i / cols) * (cellSize.y + spacing.y), cellSize.y);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }

        // Sizes the rect to its layout size on each constrained axis.
        internal void SetLayout()
        {
            var rt = transform as RectTransform;
            if (horizontalFit != FitMode.Unconstrained)
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, LayoutUtility.GetSize(rt, 0, horizontalFit == FitMode.PreferredSize));
            if (verticalFit != FitMode.Unconstrained)
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, LayoutUtility.GetSize(rt, 1, verticalFit == FitMode.PreferredSize));
        }

        /// <summary>
        /// Runs every frame here too, unlike Unity, where fitting waits for a dirty mark.
        /// </summary>
        protected virtual void LateUpdate() { SetLayout(); }
    }
}
