// Stand-in for the Input System's devices (InputDevice, Keyboard, Pointer, Mouse, Gamepad, Touchscreen): virtual devices whose state StubInput injects.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputDevice : InputControl
    {
        internal int m_UpdatedFrame = -1;
        private static int s_NextDeviceId = 1;

        public InputDevice()
        {
            deviceId = s_NextDeviceId++;
        }

        public int deviceId { get; private set; }

        public bool added { get; internal set; }

        public double lastUpdateTime { get; internal set; }

        public ReadOnlyArray<InputControl> allControls
        {
            get
            {
                List<InputControl> list = new List<InputControl>();
                Collect(this, list);
                return new ReadOnlyArray<InputControl>(list.ToArray());
            }
        }

        private static void Collect(InputControl control, List<InputControl> list)
        {
            foreach (InputControl child in control.m_Children)
            {
                list.Add(child);
                Collect(child, list);
            }
        }

        internal IEnumerable<ButtonControl> AllButtons()
        {
            foreach (InputControl c in allControls)
            {
                ButtonControl b = c as ButtonControl;
                if (b != null && !(b is AnyOfButtonControl))
                {
                    yield return b;
                }
            }
        }

        public virtual void MakeCurrent()
        {
        }

        public override float EvaluateMagnitude()
        {
            float max = 0f;
            foreach (ButtonControl b in AllButtons())
            {
                max = Math.Max(max, b.EvaluateMagnitude());
            }
            return max;
        }
    }

    public class Keyboard : InputDevice
    {
        public const int KeyCount = (int)Key.OEM5;

        private static Keyboard s_Current;
        private readonly KeyControl[] m_Keys = new KeyControl[KeyCount + 1];

        public static Keyboard current
        {
            get
            {
                StubInput.EnsureInitialized();
                return s_Current;
            }
            private set { s_Current = value; }
        }

        public AnyKeyControl anyKey { get; private set; }

        public ButtonControl shiftKey { get; private set; }

        public ButtonControl ctrlKey { get; private set; }

        public ButtonControl altKey { get; private set; }

        public ButtonControl imeSelected { get; private set; }

        public KeyControl this[Key key]
        {
            get
            {
                int index = (int)key;
                if (index <= 0 || index > KeyCount)
                {
                    throw new ArgumentOutOfRangeException(nameof(key));
                }
                return m_Keys[index];
            }
        }

        internal Keyboard()
        {
            SetName("Keyboard");
            anyKey = (AnyKeyControl)new AnyKeyControl { synthetic = true }.Setup("anyKey", this, "Any Key");
            anyKey.m_Sources = () => m_Keys.AsSegment(1);
            for (int i = 1; i <= KeyCount; i++)
            {
                Key key = (Key)i;
                string keyName = key.ToString();
                string controlName;
                string display;
                if (keyName.StartsWith("Digit", StringComparison.Ordinal))
                {
                    controlName = keyName.Substring(5);
                    display = controlName;
                }
                else if (keyName.StartsWith("OEM", StringComparison.Ordinal))
                {
                    controlName = keyName;
                    display = keyName;
                }
                else
                {
                    controlName = char.ToLowerInvariant(keyName[0]) + keyName.Substring(1);
                    // Display names are made once from the Key enum name, whereas in Unity a key's
                    // displayName follows the current system keyboard layout.
                    display = keyName.Length == 1 ? keyName : StubInput.Humanize(controlName);
                }
                KeyControl control = new KeyControl { keyCode = key };
                control.Setup(controlName, this, display);
                if (keyName.StartsWith("Digit", StringComparison.Ordinal))
                {
                    control.m_Aliases = new[] { keyName };
                }
                m_Keys[i] = control;
            }
            this[Key.Enter].m_Aliases = new[] { "return" };
            this[Key.RightAlt].m_Aliases = new[] { "altGr" };
            shiftKey = MakeAnyOf("shift", "Shift", Key.LeftShift, Key.RightShift);
            ctrlKey = MakeAnyOf("ctrl", "Control", Key.LeftCtrl, Key.RightCtrl);
            altKey = MakeAnyOf("alt", "Alt", Key.LeftAlt, Key.RightAlt);
            imeSelected = (ButtonControl)new ButtonControl { synthetic = true }.Setup("imeSelected", this, "IME Selected");
        }

        private ButtonControl MakeAnyOf(string controlName, string display, Key a, Key b)
        {
            AnyOfButtonControl control = new AnyOfButtonControl { synthetic = true };
            control.Setup(controlName, this, display);
            KeyControl ka = m_Keys[(int)a];
            KeyControl kb = m_Keys[(int)b];
            control.m_Sources = () => new ButtonControl[] { ka, kb };
            return control;
        }

        internal static void SetCurrent(Keyboard keyboard)
        {
            current = keyboard;
        }

        public override void MakeCurrent()
        {
            current = this;
        }

        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl backquoteKey => this[Key.Backquote];
        public KeyControl aKey => this[Key.A];
        public KeyControl dKey => this[Key.D];
        public KeyControl sKey => this[Key.S];
        public KeyControl wKey => this[Key.W];
        public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl leftMetaKey => this[Key.LeftMeta];
        public KeyControl rightMetaKey => this[Key.RightMeta];
        public KeyControl contextMenuKey => this[Key.ContextMenu];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl pageDownKey => this[Key.PageDown];
        public KeyControl pageUpKey => this[Key.PageUp];
        public KeyControl homeKey => this[Key.Home];
        public KeyControl endKey => this[Key.End];
        public KeyControl numLockKey => this[Key.NumLock];
        public KeyControl printScreenKey => this[Key.PrintScreen];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl numpadDivideKey => this[Key.NumpadDivide];
        public KeyControl numpadMultiplyKey => this[Key.NumpadMultiply];
        public KeyControl numpadPlusKey => this[Key.NumpadPlus];
        public KeyControl numpadMinusKey => this[Key.NumpadMinus];
        public KeyControl numpadPeriodKey => this[Key.NumpadPeriod];
        public KeyControl numpadEqualsKey => this[Key.NumpadEquals];
    }

    public class Pointer : InputDevice
    {
        private static Pointer s_Current;

        public static Pointer current
        {
            get
            {
                StubInput.EnsureInitialized();
                return s_Current;
            }
            internal set { s_Current = value; }
        }

        public Vector2Control position { get; protected set; }

        public DeltaControl delta { get; protected set; }

        public ButtonControl press { get; protected set; }

        public AxisControl pressure { get; protected set; }

        public Vector2Control radius { get; protected set; }

        internal void SetupPointer(bool pressIsOwnControl)
        {
            position = (Vector2Control)new Vector2Control().Setup("position", this, "Position");
            position.SetupAxes();
            delta = (DeltaControl)new DeltaControl().Setup("delta", this, "Delta");
            delta.SetupAxes();
            if (pressIsOwnControl)
            {
                press = (ButtonControl)new ButtonControl().Setup("press", this, "Press");
            }
            pressure = (AxisControl)new AxisControl().Setup("pressure", this, "Pressure");
            radius = (Vector2Control)new Vector2Control().Setup("radius", this, "Radius");
            radius.SetupAxes();
        }

        public override void MakeCurrent()
        {
            current = this;
        }
    }

    public class Mouse : Pointer
    {
        private static Mouse s_Current;

        public static new Mouse current
        {
            get
            {
                StubInput.EnsureInitialized();
                return s_Current;
            }
            private set { s_Current = value; }
        }

        public DeltaControl scroll { get; private set; }

        public ButtonControl leftButton { get; private set; }

        public ButtonControl middleButton { get; private set; }

        public ButtonControl rightButton { get; private set; }

        public ButtonControl backButton { get; private set; }

        public ButtonControl forwardButton { get; private set; }

        public IntegerControl clickCount { get; private set; }

        internal Mouse()
        {
            SetName("Mouse");
            SetupPointer(false);
            leftButton = (ButtonControl)new ButtonControl { m_Aliases = new[] { "press", "button" } }.Setup("leftButton", this, "Left Button", "LMB");
            // Here press is the same object as leftButton, so a path lookup of press finds
            // leftButton through its alias. In Unity the mouse's press is a separate synthetic
            // control that reads leftButton's state.
            press = leftButton;
            rightButton = (ButtonControl)new ButtonControl().Setup("rightButton", this, "Right Button", "RMB");
            middleButton = (ButtonControl)new ButtonControl().Setup("middleButton", this, "Middle Button", "MMB");
            forwardButton = (ButtonControl)new ButtonControl().Setup("forwardButton", this, "Forward");
            backButton = (ButtonControl)new ButtonControl().Setup("backButton", this, "Back");
            scroll = (DeltaControl)new DeltaControl().Setup("scroll", this, "Scroll");
            scroll.SetupAxes();
            clickCount = (IntegerControl)new IntegerControl().Setup("clickCount", this, "Click Count");
        }

        internal static void SetCurrent(Mouse mouse)
        {
            current = mouse;
            Pointer.current = mouse;
        }

        public override void MakeCurrent()
        {
            current = this;
            Pointer.current = this;
        }
    }

    public class Gamepad : InputDevice
    {
        private static Gamepad s_Current;
        internal static readonly List<Gamepad> s_All = new List<Gamepad>();

        /// <summary>
        /// Unity also makes a gamepad current on its own when that gamepad sends input, but this
        /// getter only returns what SetCurrent or MakeCurrent last stored.
        /// </summary>
        public static Gamepad current
        {
            get
            {
                StubInput.EnsureInitialized();
                return s_Current;
            }
            private set { s_Current = value; }
        }

        public ButtonControl buttonWest { get; private set; }
        public ButtonControl buttonNorth { get; private set; }
        public ButtonControl buttonSouth { get; private set; }
        public ButtonControl buttonEast { get; private set; }
        public ButtonControl leftStickButton { get; private set; }
        public ButtonControl rightStickButton { get; private set; }
        public ButtonControl startButton { get; private set; }
        public ButtonControl selectButton { get; private set; }
        public DpadControl dpad { get; private set; }
        public ButtonControl leftShoulder { get; private set; }
        public ButtonControl rightShoulder { get; private set; }
        public StickControl leftStick { get; private set; }
        public StickControl rightStick { get; private set; }
        public ButtonControl leftTrigger { get; private set; }
        public ButtonControl rightTrigger { get; private set; }

        internal Gamepad()
        {
            SetName("Gamepad");
            dpad = (DpadControl)new DpadControl().Setup("dpad", this, "D-Pad");
            dpad.SetupDirections();
            buttonSouth = Button("buttonSouth", "Button South", "A", "a", "cross");
            buttonWest = Button("buttonWest", "Button West", "X", "x", "square");
            buttonNorth = Button("buttonNorth", "Button North", "Y", "y", "triangle");
            buttonEast = Button("buttonEast", "Button East", "B", "b", "circle");
            leftStickButton = Button("leftStickPress", "Left Stick Press", "LS", "leftStickButton");
            rightStickButton = Button("rightStickPress", "Right Stick Press", "RS", "rightStickButton");
            leftShoulder = Button("leftShoulder", "Left Shoulder", "LB");
            rightShoulder = Button("rightShoulder", "Right Shoulder", "RB");
            startButton = Button("start", "Start", null, "startButton");
            selectButton = Button("select", "Select", null, "selectButton");
            leftStick = (StickControl)new StickControl().Setup("leftStick", this, "Left Stick", "LS");
            leftStick.SetupDirections();
            rightStick = (StickControl)new StickControl().Setup("rightStick", this, "Right Stick", "RS");
            rightStick.SetupDirections();
            // These triggers are plain ButtonControls, so they read only 0 or 1 in this stub,
            // whereas Unity's triggers report an analog value from 0 to 1.
            leftTrigger = Button("leftTrigger", "Left Trigger", "LT");
            rightTrigger = Button("rightTrigger", "Right Trigger", "RT");
        }

        private ButtonControl Button(string controlName, string display, string shortDisplay, params string[] aliases)
        {
            ButtonControl button = new ButtonControl { m_Aliases = aliases };
            button.Setup(controlName, this, display, shortDisplay);
            return button;
        }

        internal static void SetCurrent(Gamepad gamepad)
        {
            current = gamepad;
        }

        public override void MakeCurrent()
        {
            current = this;
        }
    }

    /// <summary>Present in the API; StubInput connects no touchscreen, so Touchscreen.current stays null as on a desktop.</summary>
    public class Touchscreen : Pointer
    {
        private static Touchscreen s_Current;

        public static new Touchscreen current
        {
            get
            {
                StubInput.EnsureInitialized();
                return s_Current;
            }
            internal set { s_Current = value; }
        }

        public TouchControl primaryTouch { get; private set; }

        internal Touchscreen()
        {
            SetName("Touchscreen");
            SetupPointer(true);
            primaryTouch = (TouchControl)new TouchControl().Setup("primaryTouch", this, "Primary Touch");
            primaryTouch.SetupTouch();
        }
    }

    internal static class StubInputArrayExtensions
    {
        internal static IEnumerable<ButtonControl> AsSegment(this KeyControl[] keys, int start)
        {
            for (int i = start; i < keys.Length; i++)
            {
                yield return keys[i];
            }
        }
    }
}
