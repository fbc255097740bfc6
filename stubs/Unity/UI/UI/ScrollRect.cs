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
            Unrestricted,
            Elastic,
            Clamped
        }

        public enum ScrollbarVisibility
        {
            Permanent,
            AutoHide,
            AutoHideAndExpandViewport
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private RectTransform m_Content;
        private bool m_Horizontal = true;
        private bool m_Vertical = true;
        private MovementType m_MovementType = MovementType.Elastic;
        private float m_Elasticity = 0.1f;
        private bool m_Inertia = true;
        private float m_DecelerationRate = 0.135f;
        private float m_ScrollSensitivity = 1.0f;
        private RectTransform m_Viewport;
        private Scrollbar m_HorizontalScrollbar;
        private Scrollbar m_VerticalScrollbar;
        private ScrollbarVisibility m_HorizontalScrollbarVisibility;
        private ScrollbarVisibility m_VerticalScrollbarVisibility;
        private float m_HorizontalScrollbarSpacing;
        private float m_VerticalScrollbarSpacing;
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

        public MovementType movementType
        {
            get { return m_MovementType; }
            set { m_MovementType = value; }
        }

        public float elasticity
        {
            get { return m_Elasticity; }
            set { m_Elasticity = value; }
        }

        public bool inertia
        {
            get { return m_Inertia; }
            set { m_Inertia = value; }
        }

        public float decelerationRate
        {
            get { return m_DecelerationRate; }
            set { m_DecelerationRate = value; }
        }

        public float scrollSensitivity
        {
            get { return m_ScrollSensitivity; }
            set { m_ScrollSensitivity = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public Scrollbar horizontalScrollbar
        {
            get { return m_HorizontalScrollbar; }
            set
            {
                if (m_HorizontalScrollbar != null)
                {
                    m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
                }
                m_HorizontalScrollbar = value;
                if (m_Horizontal && m_HorizontalScrollbar != null)
                {
                    m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
                }
            }
        }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set
            {
                if (m_VerticalScrollbar != null)
                {
                    m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
                }
                m_VerticalScrollbar = value;
                if (m_Vertical && m_VerticalScrollbar != null)
                {
                    m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
                }
            }
        }

        public ScrollbarVisibility horizontalScrollbarVisibility
        {
            get { return m_HorizontalScrollbarVisibility; }
            set { m_HorizontalScrollbarVisibility = value; }
        }

        public ScrollbarVisibility verticalScrollbarVisibility
        {
            get { return m_VerticalScrollbarVisibility; }
            set { m_VerticalScrollbarVisibility = value; }
        }

        public float horizontalScrollbarSpacing
        {
            get { return m_HorizontalScrollbarSpacing; }
            set { m_HorizontalScrollbarSpacing = value; }
        }

        public float verticalScrollbarSpacing
        {
            get { return m_VerticalScrollbarSpacing; }
            set { m_VerticalScrollbarSpacing = value; }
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

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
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

        private void SetHorizontalNormalizedPosition(float value)
        {
            SetNormalizedPosition(value, 0);
        }

        private void SetVerticalNormalizedPosition(float value)
        {
            SetNormalizedPosition(value, 1);
        }

        /// <summary>Stores the position (clamped unless Unrestricted), syncs the scrollbar, fires onValueChanged if it moved.</summary>
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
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
                if (m_HorizontalScrollbar != null)
                {
                    m_HorizontalScrollbar.SetValueWithoutNotify(value);
                }
            }
            else
            {
                m_NormalizedPosition = new Vector2(m_NormalizedPosition.x, value);
                if (m_VerticalScrollbar != null)
                {
                    m_VerticalScrollbar.SetValueWithoutNotify(value);
                }
            }
            m_OnValueChanged.Invoke(m_NormalizedPosition);
        }

        public virtual void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        public virtual void Rebuild(CanvasUpdate executing)
        {
        }

        public virtual void LayoutComplete()
        {
        }

        public virtual void GraphicUpdateComplete()
        {
        }

        public override bool IsActive()
        {
            return base.IsActive() && m_Content != null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Horizontal && m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
                m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            }
            if (m_Vertical && m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
                m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            }
        }

        protected override void OnDisable()
        {
            if (m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
            }
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            }
            m_Dragging = false;
            m_Scrolling = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive())
            {
                return;
            }
            m_Dragging = true;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            m_Dragging = false;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        /// <summary>Wheel: moves the position by a tenth per notch (headless approximation).</summary>
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive())
            {
                return;
            }
            Vector2 delta = data.scrollDelta;
            if (m_Vertical && !m_Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    delta.y = delta.x;
                }
                delta.x = 0;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
                {
                    delta.x = delta.y;
                }
                delta.y = 0;
            }
            m_Scrolling = true;
            if (m_Vertical && delta.y != 0)
            {
                SetNormalizedPosition(m_NormalizedPosition.y + delta.y * m_ScrollSensitivity * 0.1f, 1);
            }
            if (m_Horizontal && delta.x != 0)
            {
                SetNormalizedPosition(m_NormalizedPosition.x - delta.x * m_ScrollSensitivity * 0.1f, 0);
            }
            m_Scrolling = false;
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth => -1;

        public virtual float preferredWidth => -1;

        public virtual float flexibleWidth => -1;

        public virtual float minHeight => -1;

        public virtual float preferredHeight => -1;

        public virtual float flexibleHeight => -1;

        public virtual int layoutPriority => -1;

        public virtual void SetLayoutHorizontal()
        {
        }

        public virtual void SetLayoutVertical()
        {
        }
    }
}
