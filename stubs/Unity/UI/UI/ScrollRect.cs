// Stand-in for Unity's UnityEngine.UI.ScrollRect: normalized scroll position kept as state (linked to scrollbars), onValueChanged, velocity; no layout geometry.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler, ICanvasElement, ILayoutElement, ILayoutGroup
    {
        public enum MovementType
        {
            /// <summary>
            /// Unity also has Clamped, but this stub has only Unrestricted and Elastic.
            /// </summary>
            Unrestricted,
            Elastic
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private RectTransform m_Content;
        private bool m_Horizontal = true;
        private bool m_Vertical = true;
        private MovementType m_MovementType = MovementType.Elastic;
        private RectTransform m_Viewport;
        private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        private Vector2 m_Velocity;
        private bool m_Dragging;
        private bool m_Scrolling;

        public ScrollRect()
        {
        }

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public bool vertical
        {
            get { return m_Vertical; }
            set { m_Vertical = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public Vector2 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { SetNormalizedPosition(value, 1); }
        }

        /// <summary>Stores the position (clamped unless Unrestricted), fires onValueChanged if it moved.</summary>
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            // Unity neither clamps nor stores this value: it moves the content by its bounds,
            // zeroes that axis's velocity and reports the change later, in LateUpdate.
            if (m_MovementType != MovementType.Unrestricted)
            {
                value = Mathf.Clamp01(value);
            }
            float old = axis == 0 ? m_NormalizedPosition.x : m_NormalizedPosition.y;
            if (old == value)
            {
                return;
            }
            if (axis == 0)
            {
                m_NormalizedPosition = new Vector2(value, m_NormalizedPosition.y);
            }
            else
            {
                m_NormalizedPosition = new Vector2(m_NormalizedPosition.x, value);
            }
            m_OnValueChanged.Invoke(m_NormalizedPosition);
        }

        public virtual void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        public override bool IsActive()
        {
            return base.IsActive() && m_Content != null;
        }

        protected override void OnDisable()
        {
            m_Dragging = false;
            m_Scrolling = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }
    }
}
