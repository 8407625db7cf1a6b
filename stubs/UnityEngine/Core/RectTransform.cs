// Stand-in for UnityEngine.RectTransform: anchors, pivot and size of a UI element, kept as plain values.
using UnityEngine;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        // anchoredPosition (with z) is the stored value; localPosition follows it, as in Unity.
        Vector2 m_AnchoredPosition;
        float m_PosZ;
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public RectTransform() { }

        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_PosZ); set { m_AnchoredPosition = new Vector2(value.x, value.y); m_PosZ = value.z; } }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

        Vector2 ParentSize => m_Parent is RectTransform p ? p.rect.size : Vector2.zero;

        // The point of the parent's rect that anchoredPosition is measured from.
        Vector2 AnchorReference
        {
            get
            {
                if (!(m_Parent is RectTransform p)) return Vector2.zero;
                Rect r = p.rect;
                return new Vector2(r.x + r.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                                   r.y + r.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
            }
        }

        public override Vector3 localPosition
        {
            get { Vector2 a = AnchorReference; return new Vector3(a.x + m_AnchoredPosition.x, a.y + m_AnchoredPosition.y, m_PosZ); }
            set { Vector2 a = AnchorReference; m_AnchoredPosition = new Vector2(value.x - a.x, value.y - a.y); m_PosZ = value.z; }
        }

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize;
                float w = ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get => new Vector2(m_AnchoredPosition.x - m_SizeDelta.x * m_Pivot.x, m_AnchoredPosition.y - m_SizeDelta.y * m_Pivot.y);
            set
            {
                Vector2 o = offsetMin, d = new Vector2(value.x - o.x, value.y - o.y);
                m_SizeDelta = new Vector2(m_SizeDelta.x - d.x, m_SizeDelta.y - d.y);
                m_AnchoredPosition = new Vector2(m_AnchoredPosition.x + d.x * (1f - m_Pivot.x), m_AnchoredPosition.y + d.y * (1f - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => new Vector2(m_AnchoredPosition.x + m_SizeDelta.x * (1f - m_Pivot.x), m_AnchoredPosition.y + m_SizeDelta.y * (1f - m_Pivot.y));
            set
            {
                Vector2 o = offsetMax, d = new Vector2(value.x - o.x, value.y - o.y);
                m_SizeDelta = new Vector2(m_SizeDelta.x + d.x, m_SizeDelta.y + d.y);
                m_AnchoredPosition = new Vector2(m_AnchoredPosition.x + d.x * m_Pivot.x, m_AnchoredPosition.y + d.y * m_Pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize;
            if (axis == Axis.Horizontal) m_SizeDelta.x = size - ps.x * (m_AnchorMax.x - m_AnchorMin.x);
            else m_SizeDelta.y = size - ps.y * (m_AnchorMax.y - m_AnchorMin.y);
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool horizontal = edge == Edge.Left || edge == Edge.Right;
            bool end = edge == Edge.Right || edge == Edge.Top;
            float anchor = end ? 1f : 0f;
            float pivot = horizontal ? m_Pivot.x : m_Pivot.y;
            float pos = end ? -inset - size * (1f - pivot) : inset + size * pivot;
            if (horizontal)
            {
                m_AnchorMin.x = m_AnchorMax.x = anchor; m_SizeDelta.x = size; m_AnchoredPosition.x = pos;
            }
            else
            {
                m_AnchorMin.y = m_AnchorMax.y = anchor; m_SizeDelta.y = size; m_AnchoredPosition.y = pos;
            }
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            // The array is filled directly, so a null array or one shorter than four throws here,
            // whereas Unity logs an error and returns without touching it.
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        /// <summary>
        /// Empty here because every value is read straight from the stored fields, whereas Unity
        /// recomputes the rect layout when this is called.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
