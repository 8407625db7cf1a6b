// Stand-in for UnityEngine.Canvas, CanvasGroup, ICanvasRaycastFilter, RectTransformUtility and UnityEngine.UI.GraphicRaycaster: screen points are canvas units (an overlay canvas at scale 1).
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        // Lays out every root canvas, then rebuilds every graphic whose mesh was marked dirty.
        public static void ForceUpdateCanvases()
        {
            foreach (Canvas c in Object.FindObjectsOfType<Canvas>())
                if (c.transform.parent == null || c.transform.parent.GetComponentInParent<Canvas>() == null)
                    LayoutRebuilder.ForceRebuildLayoutImmediate(c.transform as RectTransform);
            Graphic.RebuildDirty();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public static class RectTransformUtility
    {
        // The screen point in the rect's local space; world space is taken as screen space, with or without a camera.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(p.x, p.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
        }

        // The bounds of child and its descendants' rects, in root's local space.
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var corners = new Vector3[4];
            bool any = false;
            var b = new Bounds(Vector3.zero, Vector3.zero);
            foreach (RectTransform rt in child.GetComponentsInChildren<RectTransform>())
            {
                rt.GetWorldCorners(corners);
                foreach (Vector3 c in corners)
                {
                    Vector3 p = root.InverseTransformPoint(c);
                    if (!any) { b = new Bounds(p, Vector3.zero); any = true; }
                    else b.Encapsulate(p);
                }
            }
            return b;
        }
    }
}

namespace UnityEngine.UI
{
    // Finds the graphics under a screen point among this canvas's children; later-drawn ones lie on top.
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
                if (graphics[i].IsActive() && graphics[i].Raycast(eventData.position, null))
                    resultAppendList.Add(new RaycastResult { gameObject = graphics[i].gameObject, depth = i });
        }
    }
}
