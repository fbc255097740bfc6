// Stand-in for Unity's UnityEngine.UI.Slider (a clamped value with onValueChanged; move input steps it) and Scrollbar (its handle size).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }
        /// <summary>
        /// Unlike Unity's public direction, nothing in this stub can change this field, so it stays
        /// LeftToRight. IsHorizontal is therefore always true and reverseValue always false. Left
        /// and right moves step the value by stepSize, while up and down moves always go to base
        /// navigation.
        /// </summary>
        private Direction m_Direction = Direction.LeftToRight;
        private float m_MinValue;
        private float m_MaxValue = 1;
        private bool m_WholeNumbers;
        protected float m_Value;
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public Slider()
        {
        }

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                if (m_MinValue != value)
                {
                    m_MinValue = value;
                    Set(m_Value);
                }
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                if (m_MaxValue != value)
                {
                    m_MaxValue = value;
                    Set(m_Value);
                }
            }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set
            {
                if (m_WholeNumbers != value)
                {
                    m_WholeNumbers = value;
                    Set(m_Value);
                }
            }
        }

        public virtual float value
        {
            get { return wholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        protected virtual float stepSize => wholeNumbers ? 1 : (maxValue - minValue) * 0.1f;

        private float ClampValue(float input)
        {
            float newValue = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers)
            {
                newValue = Mathf.Round(newValue);
            }
            return newValue;
        }

        /// <summary>
        /// Unity's Set also calls UpdateVisuals to move the fill and handle rects after storing the
        /// value. This stub has no rects, so it only clamps and stores the value and, when
        /// sendCallback is true, raises onValueChanged.
        /// </summary>
        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(newValue);
            }
        }

        private bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        private bool IsHorizontal => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft;

        /// <summary>Left/right (or up/down) steps the value; the other axis navigates.</summary>
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    if (IsHorizontal && FindSelectableOnLeft() == null)
                    {
                        Set(reverseValue ? value + stepSize : value - stepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
                case MoveDirection.Right:
                    if (IsHorizontal && FindSelectableOnRight() == null)
                    {
                        Set(reverseValue ? value - stepSize : value + stepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
                case MoveDirection.Up:
                    if (!IsHorizontal && FindSelectableOnUp() == null)
                    {
                        Set(reverseValue ? value - stepSize : value + stepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
                case MoveDirection.Down:
                    if (!IsHorizontal && FindSelectableOnDown() == null)
                    {
                        Set(reverseValue ? value + stepSize : value - stepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
            }
        }

        public override Selectable FindSelectableOnLeft()
        {
            if (navigation.mode == Navigation.Mode.Automatic && IsHorizontal)
            {
                return null;
            }
            return base.FindSelectableOnLeft();
        }

        public override Selectable FindSelectableOnRight()
        {
            if (navigation.mode == Navigation.Mode.Automatic && IsHorizontal)
            {
                return null;
            }
            return base.FindSelectableOnRight();
        }

        public override Selectable FindSelectableOnUp()
        {
            if (navigation.mode == Navigation.Mode.Automatic && !IsHorizontal)
            {
                return null;
            }
            return base.FindSelectableOnUp();
        }

        public override Selectable FindSelectableOnDown()
        {
            if (navigation.mode == Navigation.Mode.Automatic && !IsHorizontal)
            {
                return null;
            }
            return base.FindSelectableOnDown();
        }
    }

    /// <summary>
    /// Unlike Unity's Scrollbar, which also has value, numberOfSteps, direction, onValueChanged, a
    /// handle rect and drag handling, this stub keeps only size, clamped to 0..1 with a default of
    /// 0.2.
    /// </summary>
    public class Scrollbar : Selectable
    {
        private float m_Size = 0.2f;

        public float size
        {
            get { return m_Size; }
            set { m_Size = Mathf.Clamp01(value); }
        }
    }
}
