// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic, VertexHelper and UIVertex: meshes are built into lists, never drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;

        public static UIVertex simpleVert = new UIVertex { color = new Color32(255, 255, 255, 255) };
    }

    // Collects the vertices and triangles of a graphic's mesh.
    public class VertexHelper
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public void Clear() { verts.Clear(); indices.Clear(); }
        public void AddVert(UIVertex v) { verts.Add(v); }
        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly List<Graphic> dirty = new List<Graphic>();

        Color m_Color = new Color(1f, 1f, 1f, 1f);
        Material m_Material;
        bool m_RaycastTarget = true;
        readonly VertexHelper m_Mesh = new VertexHelper();

        public virtual Color color { get { return m_Color; } set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual Material material { get { return m_Material; } set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        protected bool useLegacyMeshGeneration { get; set; }

        public virtual void SetAllDirty() { SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetVerticesDirty() { if (!dirty.Contains(this)) dirty.Add(this); }
        /// <summary>
        /// Empty in this stub; Unity queues the graphic for a material rebuild.
        /// </summary>
        public virtual void SetMaterialDirty() { }

        // Builds the mesh: by default one quad over the rect, in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            UIVertex v = UIVertex.simpleVert;
            v.color = color;
            v.position = new Vector3(r.xMin, r.yMin); vh.AddVert(v);
            v.position = new Vector3(r.xMin, r.yMax); vh.AddVert(v);
            v.position = new Vector3(r.xMax, r.yMax); vh.AddVert(v);
            v.position = new Vector3(r.xMax, r.yMin); vh.AddVert(v);
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>
        /// Unity rebuilds dirty graphics during the canvas update and hands the mesh to the
        /// CanvasRenderer; this stub builds meshes only when this runs and keeps each one in its
        /// own m_Mesh.
        /// </summary>
        internal static void RebuildDirty()
        {
            Graphic[] list = dirty.ToArray();
            dirty.Clear();
            foreach (Graphic g in list)
                if (g != null && g.IsActive() && g.rectTransform != null) g.OnPopulateMesh(g.m_Mesh);
        }

        // Whether a screen point falls on this graphic, as the GraphicRaycaster asks.
        internal virtual bool Raycast(Vector2 screenPoint, Camera eventCamera)
        {
            if (!raycastTarget || rectTransform == null || !RectTransformUtility.RectangleContainsScreenPoint(rectTransform, screenPoint, eventCamera)) return false;
            // Unlike Unity, this walk never stops at a CanvasGroup with ignoreParentGroups or at a
            // Canvas that overrides sorting.
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (Component c in t.GetComponents<Component>())
                {
                    var group = c as CanvasGroup;
                    if (group != null && group.enabled && !group.blocksRaycasts) return false;
                    var filter = c as ICanvasRaycastFilter;
                    if (filter != null && (!(c is Behaviour) || ((Behaviour)c).enabled) && !filter.IsRaycastLocationValid(screenPoint, eventCamera)) return false;
                }
            }
            return true;
        }

        protected virtual void OnEnable() { SetAllDirty(); }
        protected virtual void OnDisable() { dirty.Remove(this); }
    }

    public abstract class MaskableGraphic : Graphic { }
}
