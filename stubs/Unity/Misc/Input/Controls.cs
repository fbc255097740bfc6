// Stand-in for the Input System's controls (InputControl, AxisControl, ButtonControl, KeyControl, Vector2Control, DpadControl, StickControl, TouchControl): state injected by StubInput.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal readonly List<InputControl> m_Children = new List<InputControl>();
        internal InputControl m_Parent;
        internal InputDevice m_Device;
        private string m_Name;
        private string m_DisplayName;
        private string m_ShortDisplayName;

        protected InputControl()
        {
        }

        internal InputControl Setup(string controlName, InputControl parentControl, string display = null, string shortDisplay = null)
        {
            m_Name = controlName;
            m_Parent = parentControl;
            m_DisplayName = display;
            m_ShortDisplayName = shortDisplay;
            if (parentControl != null)
            {
                parentControl.m_Children.Add(this);
                m_Device = parentControl as InputDevice ?? parentControl.m_Device;
            }
            return this;
        }

        internal void SetName(string controlName)
        {
            m_Name = controlName;
        }

        public string path
        {
            get
            {
                if (m_Parent == null)
                {
                    return "/" + m_Name;
                }
                return m_Parent.path + "/" + m_Name;
            }
        }

        public string layout => GetType().Name.Replace("Control", "");

        public InputDevice device => m_Device ?? this as InputDevice;

        public InputControl parent => m_Parent;

        public bool synthetic { get; internal set; }

        /// <summary>
        /// Parts are matched only by control name, ignoring case, or by a button alias. Unity's
        /// path syntax also takes layouts in angle brackets, usages in braces and wildcards; in
        /// this stub those find no child and give null.
        /// </summary>
        public InputControl TryGetChildControl(string controlPath)
        {
            if (string.IsNullOrEmpty(controlPath))
            {
                return null;
            }
            string[] parts = controlPath.Split('/');
            InputControl current = this;
            foreach (string part in parts)
            {
                if (part.Length == 0)
                {
                    continue;
                }
                current = current.FindChild(part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        internal virtual InputControl FindChild(string childName)
        {
            foreach (InputControl child in m_Children)
            {
                if (string.Equals(child.m_Name, childName, StringComparison.OrdinalIgnoreCase))
                {
                    return child;
                }
            }
            foreach (InputControl child in m_Children)
            {
                if (child.MatchesAlias(childName))
                {
                    return child;
                }
            }
            return null;
        }

        internal virtual bool MatchesAlias(string alias)
        {
            return false;
        }

        public virtual float EvaluateMagnitude()
        {
            return -1f;
        }

        public bool IsPressed(float buttonPressPoint = 0)
        {
            float magnitude = EvaluateMagnitude();
            float threshold = buttonPressPoint > 0 ? buttonPressPoint : ButtonControl.s_GlobalDefaultButtonPressPoint;
            return magnitude >= threshold;
        }

        public override string ToString()
        {
            return layout + ":" + path;
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float m_Value;

        /// <summary>
        /// The stored value is returned raw, while Unity's AxisControl applies its clamp,
        /// normalize, scale and invert parameters before returning it.
        /// </summary>
        public override float ReadValue()
        {
            return m_Value;
        }

        public override float EvaluateMagnitude()
        {
            return Math.Abs(ReadValue());
        }
    }

    /// <summary>A button; pressed state comes from StubInput (one-frame presses, holds and releases).</summary>
    public class ButtonControl : AxisControl
    {
        internal static float s_GlobalDefaultButtonPressPoint = 0.5f;

        internal bool m_Pressed;
        internal bool m_AutoRelease;
        internal int m_PressFrame = -1;
        internal int m_ReleaseFrame = -1;
        internal string[] m_Aliases;

        public virtual bool isPressed => m_Pressed;

        public virtual bool wasPressedThisFrame => m_PressFrame == StubInput.s_Frame;

        /// <summary>
        /// A button reads only 1 or 0 from its pressed flag, so a gamepad trigger never gives
        /// values in between. In Unity a button's value is its analog reading, and isPressed
        /// compares that with the press point.
        /// </summary>
        public override float ReadValue()
        {
            return isPressed ? 1f : 0f;
        }

        internal override bool MatchesAlias(string alias)
        {
            if (m_Aliases == null)
            {
                return false;
            }
            foreach (string a in m_Aliases)
            {
                if (string.Equals(a, alias, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>True if a state change of <paramref name="source"/> changes this control (itself, or a synthetic control built on it).</summary>
        internal virtual bool DependsOn(ButtonControl source)
        {
            return ReferenceEquals(this, source);
        }
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    /// <summary>A button that is pressed while any of its sources is (anyKey, shift, ctrl, alt).</summary>
    public class AnyOfButtonControl : ButtonControl
    {
        internal Func<IEnumerable<ButtonControl>> m_Sources;

        public override bool isPressed
        {
            get
            {
                foreach (ButtonControl b in m_Sources())
                {
                    if (b.isPressed)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool wasPressedThisFrame
        {
            get
            {
                foreach (ButtonControl b in m_Sources())
                {
                    if (b.wasPressedThisFrame)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal override bool DependsOn(ButtonControl source)
        {
            if (ReferenceEquals(this, source))
            {
                return true;
            }
            foreach (ButtonControl b in m_Sources())
            {
                if (ReferenceEquals(b, source))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class AnyKeyControl : AnyOfButtonControl
    {
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 m_Value;

        public AxisControl x { get; private set; }

        public AxisControl y { get; private set; }

        public Vector2Control()
        {
        }

        internal void SetupAxes()
        {
            x = (AxisControl)new Vector2AxisControl(this, true).Setup("x", this, "X");
            y = (AxisControl)new Vector2AxisControl(this, false).Setup("y", this, "Y");
        }

        public override Vector2 ReadValue()
        {
            return m_Value;
        }

        public override float EvaluateMagnitude()
        {
            return ReadValue().magnitude;
        }

        private sealed class Vector2AxisControl : AxisControl
        {
            private readonly Vector2Control m_Owner;
            private readonly bool m_IsX;

            public Vector2AxisControl(Vector2Control owner, bool isX)
            {
                m_Owner = owner;
                m_IsX = isX;
            }

            public override float ReadValue()
            {
                Vector2 v = m_Owner.ReadValue();
                return m_IsX ? v.x : v.y;
            }
        }
    }

    public class DeltaControl : Vector2Control
    {
    }

    /// <summary>Four direction buttons plus an analog value; ReadValue adds the pressed directions to the set value.</summary>
    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; private set; }

        public ButtonControl down { get; private set; }

        public ButtonControl left { get; private set; }

        public ButtonControl right { get; private set; }

        internal void SetupDirections()
        {
            SetupAxes();
            up = (ButtonControl)new ButtonControl().Setup("up", this, "Up");
            down = (ButtonControl)new ButtonControl().Setup("down", this, "Down");
            left = (ButtonControl)new ButtonControl().Setup("left", this, "Left");
            right = (ButtonControl)new ButtonControl().Setup("right", this, "Right");
        }

        public override Vector2 ReadValue()
        {
            Vector2 v = m_Value;
            if (right != null && right.isPressed)
            {
                v.x = 1f;
            }
            // Left is checked after right and down after up, so holding both opposites gives -1 on
            // that axis here. Unity's dpad subtracts opposite directions and gives 0.
            if (left != null && left.isPressed)
            {
                v.x = -1f;
            }
            if (up != null && up.isPressed)
            {
                v.y = 1f;
            }
            if (down != null && down.isPressed)
            {
                v.y = -1f;
            }
            return v;
        }

        internal IEnumerable<ButtonControl> Directions()
        {
            yield return up;
            yield return down;
            yield return left;
            yield return right;
        }
    }

    /// <summary>An analog stick: ReadValue is the value set by StubInput.SetStick, or the pressed direction buttons when that is zero.</summary>
    public class StickControl : DpadControl
    {
        /// <summary>
        /// No deadzone is applied here, unlike Unity's gamepad sticks, which use a stick deadzone
        /// processor.
        /// </summary>
        public override Vector2 ReadValue()
        {
            return m_Value != Vector2.zero ? m_Value : base.ReadValue();
        }
    }

    public class IntegerControl : InputControl<int>
    {
        internal int m_Value;

        public override int ReadValue()
        {
            return m_Value;
        }

        public override float EvaluateMagnitude()
        {
            return m_Value != 0 ? 1f : 0f;
        }
    }

    public class TouchPressControl : ButtonControl
    {
    }

    public class TouchControl : InputControl<Vector2>
    {
        public TouchPressControl press { get; private set; }

        public Vector2Control position { get; private set; }

        public Vector2Control delta { get; private set; }

        public IntegerControl touchId { get; private set; }

        public ButtonControl tap { get; private set; }

        internal void SetupTouch()
        {
            press = (TouchPressControl)new TouchPressControl().Setup("press", this, "Press");
            position = (Vector2Control)new Vector2Control().Setup("position", this, "Position");
            position.SetupAxes();
            delta = (Vector2Control)new DeltaControl().Setup("delta", this, "Delta");
            delta.SetupAxes();
            touchId = (IntegerControl)new IntegerControl().Setup("touchId", this, "Touch ID");
            tap = (ButtonControl)new ButtonControl().Setup("tap", this, "Tap");
        }

        /// <summary>
        /// Unity's TouchControl has a TouchState value. In this stub its value is only the position
        /// Vector2, and its magnitude is 1 or 0 from press.
        /// </summary>
        public override Vector2 ReadValue()
        {
            return position.ReadValue();
        }

        public override float EvaluateMagnitude()
        {
            return press.isPressed ? 1f : 0f;
        }
    }
}
