// Stand-in for UnityEngine.UI.ScrollRect: drags move the content, inertia and elastic pull-back run each frame.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public RectTransform content;
        // A property, so that loading leaves it unset and the scroll view's own rect serves as the view.
        public RectTransform viewport { get; set; }
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f;
        public bool inertia = true;
        public float decelerationRate = 0.135f;

        Vector2 m_Velocity;
        bool m_Dragging;
        Vector2 m_PointerStart, m_ContentStart, m_PrevPosition;

        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        RectTransform viewRect { get { return viewport != null ? viewport : transform as RectTransform; } }

        // The content's rect in the view's local space (the content's own offset, rect and scale).
        Rect ContentBounds()
        {
            Rect r = content.rect;
            Vector3 p = content.localPosition, s = content.localScale;
            return Rect.MinMaxRect(p.x + r.xMin * s.x, p.y + r.yMin * s.y, p.x + r.xMax * s.x, p.y + r.yMax * s.y);
        }

        // How far the content must move on each axis to lie within the view (0 when it does).
        Vector2 CalculateOffset(Vector2 delta)
        {
            if (movementType == MovementType.Unrestricted || content == null) return Vector2.zero;
            Rect v = viewRect.rect, c = ContentBounds();
            Vector2 offset = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == 0 ? !horizontal : !vertical) continue;
                float cMin = (axis == 0 ? c.xMin : c.yMin) + delta[axis], cMax = (axis == 0 ? c.xMax : c.yMax) + delta[axis];
                // Unity widens content smaller than the view to the view's size around the
                // content's pivot, so its place follows the pivot, not always the start edge as
                // here.
                float vMin = axis == 0 ? v.xMin : v.yMin, vMax = axis == 0 ? v.xMax : v.yMax;
                // Content smaller than the view keeps its start edge (left, or top) on the view's.
                if (cMax - cMin < vMax - vMin)
                    offset[axis] = axis == 0 ? vMin - cMin : vMax - cMax;
                else if (cMin > vMin) offset[axis] = vMin - cMin;
                else if (cMax < vMax) offset[axis] = vMax - cMax;
            }
            return offset;
        }

        void SetContentAnchoredPosition(Vector2 position)
        {
            if (!horizontal) position.x = content.anchoredPosition.x;
            if (!vertical) position.y = content.anchoredPosition.y;
            content.anchoredPosition = position;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsActive() || content == null) return;
            // Unity starts drags only with the left button and measures the pointer in the view's
            // local space; this stub takes any button and raw screen-space movement.
            m_PointerStart = eventData.position;
            m_ContentStart = content.anchoredPosition;
            m_PrevPosition = m_ContentStart;
            m_Velocity = Vector2.zero;
            m_Dragging = true;
        }

        // The content follows the pointer; past an edge, Elastic gives ground slowly and Clamped not at all.
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || !IsActive() || content == null) return;
            Vector2 position = m_ContentStart + (eventData.position - m_PointerStart);
            Vector2 offset = CalculateOffset(position - content.anchoredPosition);
            position += offset;
            if (movementType == MovementType.Elastic)
            {
                Rect v = viewRect.rect;
                if (offset.x != 0f) position.x -= RubberDelta(offset.x, v.width);
                if (offset.y != 0f) position.y -= RubberDelta(offset.y, v.height);
            }
            SetContentAnchoredPosition(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { m_Dragging = false; }

        static float RubberDelta(float overStretching, float viewSize)
        {
            if (viewSize <= 0f) return 0f;
            return (1f - 1f / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1f)) * viewSize * Mathf.Sign(overStretching);
        }

        protected virtual void LateUpdate()
        {
            if (content == null) return;
            float dt = Time.unscaledDeltaTime;
            if (dt <= 0f) return;
            Vector2 position = content.anchoredPosition;
            if (m_Dragging)
            {
                // The velocity follows the drag speed.
                Vector2 speed = (position - m_PrevPosition) / dt;
                m_Velocity = Vector2.Lerp(m_Velocity, speed, Mathf.Clamp01(dt * 10f));
            }
            else
            {
                Vector2 offset = CalculateOffset(Vector2.zero);
                for (int axis = 0; axis < 2; axis++)
                {
                    if (movementType == MovementType.Elastic && offset[axis] != 0f)
                    {
                        // Pulled back towards the edge within about `elasticity` seconds.
                        float step = offset[axis] * Mathf.Clamp01(dt / Mathf.Max(elasticity, 0.0001f));
                        // Unity eases the content back with SmoothDamp, using elasticity as the
                        // smooth time; this stub moves a share dt/elasticity of the offset each
                        // frame and snaps under half a unit.
                        if (Mathf.Abs(offset[axis] - step) < 0.5f) step = offset[axis];
                        position[axis] += step;
                        m_Velocity[axis] = 0f;
                    }
                    else if (inertia)
                    {
                        Vector2 v = m_Velocity;
                        v[axis] *= Mathf.Pow(decelerationRate, dt);
                        if (Mathf.Abs(v[axis]) < 1f) v[axis] = 0f;
                        m_Velocity = v;
                        position[axis] += m_Velocity[axis] * dt;
                    }
                    else m_Velocity[axis] = 0f;
                }
                if (movementType == MovementType.Clamped)
                {
                    offset = CalculateOffset(position - content.anchoredPosition);
                    position += offset;
                    if (offset.x != 0f) m_Velocity.x = 0f;
                    if (offset.y != 0f) m_Velocity.y = 0f;
                }
                if (position != content.anchoredPosition) SetContentAnchoredPosition(position);
            }
            m_PrevPosition = content.anchoredPosition;
        }

        // 0 is the left (bottom) end of the content, 1 the right (top) end.
        public Vector2 normalizedPosition
        {
            get { return new Vector2(GetNormalized(0), GetNormalized(1)); }
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        float GetNormalized(int axis)
        {
            if (content == null) return 0f;
            Rect v = viewRect.rect, c = ContentBounds();
            float hidden = (axis == 0 ? c.width - v.width : c.height - v.height);
            float vMin = axis == 0 ? v.xMin : v.yMin, cMin = axis == 0 ? c.xMin : c.yMin;
            if (hidden <= 0f) return vMin > cMin ? 1f : 0f;
            return (vMin - cMin) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            if (content == null) return;
            // Unity first forces any pending layout rebuild; here the content's rect is used as it
            // stands.
            Rect v = viewRect.rect, c = ContentBounds();
            float hidden = (axis == 0 ? c.width - v.width : c.height - v.height);
            float wantedMin = (axis == 0 ? v.xMin : v.yMin) - value * hidden;
            Vector2 position = content.anchoredPosition;
            position[axis] += wantedMin - (axis == 0 ? c.xMin : c.yMin);
            content.anchoredPosition = position;
            m_Velocity[axis] = 0f;
        }
    }
}
