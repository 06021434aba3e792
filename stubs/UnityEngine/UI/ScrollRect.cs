// Stand-in for Unity's UI (UnityEngine.UI.ScrollRect): a scroll view. A drag moves the content;
// after it the content keeps moving at the velocity, which decays by the deceleration rate each
// second; normalizedPosition places the content within the viewport (0 = left/bottom, 1 =
// right/top). No elasticity or clamping; content is a child of the viewport.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [NonSerialized] Vector2 m_Velocity;
        [NonSerialized] bool m_Dragging;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public float decelerationRate
        {
            get { return m_DecelerationRate; }
            set { m_DecelerationRate = value; }
        }

        public Vector2 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(GetNormalized(0), GetNormalized(1)); }
            set
            {
                SetNormalized(0, value.x);
                SetNormalized(1, value.y);
            }
        }

        RectTransform ViewRect()
        {
            return m_Viewport != null ? m_Viewport : transform as RectTransform;
        }

        /// <summary>
        /// Minimum and size of the content and of the view along an axis, in the view's space.
        /// </summary>
        bool Measure(int axis, out float contentMin, out float hidden, out float viewMin)
        {
            contentMin = hidden = viewMin = 0f;
            RectTransform view = ViewRect();
            if (m_Content == null || view == null)
            {
                return false;
            }
            Rect c = m_Content.rect;
            Rect v = view.rect;
            contentMin = (axis == 0 ? c.xMin + m_Content.localPosition.x : c.yMin + m_Content.localPosition.y);
            hidden = axis == 0 ? c.width - v.width : c.height - v.height;
            viewMin = axis == 0 ? v.xMin : v.yMin;
            return true;
        }

        float GetNormalized(int axis)
        {
            if (!Measure(axis, out float contentMin, out float hidden, out float viewMin))
            {
                return 0f;
            }
            if (hidden <= 0f)
            {
                return viewMin > contentMin ? 1f : 0f;
            }
            return (viewMin - contentMin) / hidden;
        }

        void SetNormalized(int axis, float value)
        {
            if (!Measure(axis, out float contentMin, out float hidden, out float viewMin))
            {
                return;
            }
            float offset = viewMin - value * hidden - contentMin;
            m_Content.anchoredPosition += axis == 0 ? new Vector2(offset, 0f) : new Vector2(0f, offset);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            // Any pointer button starts and moves a drag here, while Unity's scroll view ignores
            // drags made with other than the left button.
            m_Velocity = Vector2.zero;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (m_Content == null || !IsActive())
            {
                return;
            }
            Canvas canvas = GetComponentInParent<Canvas>();
            Vector2 delta = eventData.delta / (canvas != null && canvas.scaleFactor != 0f ? canvas.scaleFactor : 1f);
            m_Content.anchoredPosition += new Vector2(m_Horizontal ? delta.x : 0f, m_Vertical ? delta.y : 0f);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            // Velocity is never taken from the drag, so the content stops when the drag ends
            // unless velocity is set from outside; Unity derives it from the drag movement when
            // inertia is on.
            m_Dragging = false;
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null || m_Dragging || m_Velocity == Vector2.zero)
            {
                return;
            }
            float deltaTime = Time.unscaledDeltaTime;
            m_Content.anchoredPosition += new Vector2(m_Horizontal ? m_Velocity.x : 0f, m_Vertical ? m_Velocity.y : 0f) * deltaTime;
            m_Velocity *= Mathf.Pow(m_DecelerationRate, deltaTime);
            if (m_Velocity.magnitude < 1f)
            {
                m_Velocity = Vector2.zero;
            }
        }
    }
}
