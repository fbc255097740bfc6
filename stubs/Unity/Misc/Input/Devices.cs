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

        public bool enabled { get; internal set; } = true;

        public bool canRunInBackground => true;

        public bool native => false;

        public bool remote => false;

        public double lastUpdateTime { get; internal set; }

        public bool wasUpdatedThisFrame => m_UpdatedFrame == StubInput.s_Frame;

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

        public override object ReadValueAsObject()
        {
            return null;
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

        public event Action<char> onTextInput;

        public string keyboardLayout => "English (US)";

        public AnyKeyControl anyKey { get; private set; }

        public ButtonControl shiftKey { get; private set; }

        public ButtonControl ctrlKey { get; private set; }

        public ButtonControl altKey { get; private set; }

        public ButtonControl imeSelected { get; private set; }

        public ReadOnlyArray<KeyControl> allKeys
        {
            get
            {
                KeyControl[] keys = new KeyControl[KeyCount];
                Array.Copy(m_Keys, 1, keys, 0, KeyCount);
                return new ReadOnlyArray<KeyControl>(keys);
            }
        }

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

        internal void SendText(char c)
        {
            onTextInput?.Invoke(c);
        }

        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl backquoteKey => this[Key.Backquote];
        public KeyControl quoteKey => this[Key.Quote];
        public KeyControl semicolonKey => this[Key.Semicolon];
        public KeyControl commaKey => this[Key.Comma];
        public KeyControl periodKey => this[Key.Period];
        public KeyControl slashKey => this[Key.Slash];
        public KeyControl backslashKey => this[Key.Backslash];
        public KeyControl leftBracketKey => this[Key.LeftBracket];
        public KeyControl rightBracketKey => this[Key.RightBracket];
        public KeyControl minusKey => this[Key.Minus];
        public KeyControl equalsKey => this[Key.Equals];
        public KeyControl aKey => this[Key.A];
        public KeyControl bKey => this[Key.B];
        public KeyControl cKey => this[Key.C];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl fKey => this[Key.F];
        public KeyControl gKey => this[Key.G];
        public KeyControl hKey => this[Key.H];
        public KeyControl iKey => this[Key.I];
        public KeyControl jKey => this[Key.J];
        public KeyControl kKey => this[Key.K];
        public KeyControl lKey => this[Key.L];
        public KeyControl mKey => this[Key.M];
        public KeyControl nKey => this[Key.N];
        public KeyControl oKey => this[Key.O];
        public KeyControl pKey => this[Key.P];
        public KeyControl qKey => this[Key.Q];
        public KeyControl rKey => this[Key.R];
        public KeyControl sKey => this[Key.S];
        public KeyControl tKey => this[Key.T];
        public KeyControl uKey => this[Key.U];
        public KeyControl vKey => this[Key.V];
        public KeyControl wKey => this[Key.W];
        public KeyControl xKey => this[Key.X];
        public KeyControl yKey => this[Key.Y];
        public KeyControl zKey => this[Key.Z];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl digit5Key => this[Key.Digit5];
        public KeyControl digit6Key => this[Key.Digit6];
        public KeyControl digit7Key => this[Key.Digit7];
        public KeyControl digit8Key => this[Key.Digit8];
        public KeyControl digit9Key => this[Key.Digit9];
        public KeyControl digit0Key => this[Key.Digit0];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl leftMetaKey => this[Key.LeftMeta];
        public KeyControl rightMetaKey => this[Key.RightMeta];
        public KeyControl leftWindowsKey => this[Key.LeftMeta];
        public KeyControl rightWindowsKey => this[Key.RightMeta];
        public KeyControl leftAppleKey => this[Key.LeftMeta];
        public KeyControl rightAppleKey => this[Key.RightMeta];
        public KeyControl leftCommandKey => this[Key.LeftMeta];
        public KeyControl rightCommandKey => this[Key.RightMeta];
        public KeyControl contextMenuKey => this[Key.ContextMenu];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl pageDownKey => this[Key.PageDown];
        public KeyControl pageUpKey => this[Key.PageUp];
        public KeyControl homeKey => this[Key.Home];
        public KeyControl endKey => this[Key.End];
        public KeyControl insertKey => this[Key.Insert];
        public KeyControl deleteKey => this[Key.Delete];
        public KeyControl capsLockKey => this[Key.CapsLock];
        public KeyControl numLockKey => this[Key.NumLock];
        public KeyControl printScreenKey => this[Key.PrintScreen];
        public KeyControl scrollLockKey => this[Key.ScrollLock];
        public KeyControl pauseKey => this[Key.Pause];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl numpadDivideKey => this[Key.NumpadDivide];
        public KeyControl numpadMultiplyKey => this[Key.NumpadMultiply];
        public KeyControl numpadPlusKey => this[Key.NumpadPlus];
        public KeyControl numpadMinusKey => this[Key.NumpadMinus];
        public KeyControl numpadPeriodKey => this[Key.NumpadPeriod];
        public KeyControl numpadEqualsKey => this[Key.NumpadEquals];
        public KeyControl numpad0Key => this[Key.Numpad0];
        public KeyControl numpad1Key => this[Key.Numpad1];
        public KeyControl numpad2Key => this[Key.Numpad2];
        public KeyControl numpad3Key => this[Key.Numpad3];
        public KeyControl numpad4Key => this[Key.Numpad4];
        public KeyControl numpad5Key => this[Key.Numpad5];
        public KeyControl numpad6Key => this[Key.Numpad6];
        public KeyControl numpad7Key => this[Key.Numpad7];
        public KeyControl numpad8Key => this[Key.Numpad8];
        public KeyControl numpad9Key => this[Key.Numpad9];
        public KeyControl f1Key => this[Key.F1];
        public KeyControl f2Key => this[Key.F2];
        public KeyControl f3Key => this[Key.F3];
        public KeyControl f4Key => this[Key.F4];
        public KeyControl f5Key => this[Key.F5];
        public KeyControl f6Key => this[Key.F6];
        public KeyControl f7Key => this[Key.F7];
        public KeyControl f8Key => this[Key.F8];
        public KeyControl f9Key => this[Key.F9];
        public KeyControl f10Key => this[Key.F10];
        public KeyControl f11Key => this[Key.F11];
        public KeyControl f12Key => this[Key.F12];
        public KeyControl oem1Key => this[Key.OEM1];
        public KeyControl oem2Key => this[Key.OEM2];
        public KeyControl oem3Key => this[Key.OEM3];
        public KeyControl oem4Key => this[Key.OEM4];
        public KeyControl oem5Key => this[Key.OEM5];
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

        public void WarpCursorPosition(Vector2 position)
        {
            StubInput.SetMousePosition(position);
        }
    }

    public enum GamepadButton
    {
        DpadUp = 0,
        DpadDown = 1,
        DpadLeft = 2,
        DpadRight = 3,
        North = 4,
        East = 5,
        South = 6,
        West = 7,
        LeftStick = 8,
        RightStick = 9,
        LeftShoulder = 10,
        RightShoulder = 11,
        Start = 12,
        Select = 13,
        LeftTrigger = 32,
        RightTrigger = 33,
        X = West,
        Y = North,
        A = South,
        B = East,
        Cross = South,
        Square = West,
        Triangle = North,
        Circle = East,
    }

    public class Gamepad : InputDevice
    {
        private static Gamepad s_Current;
        internal static readonly List<Gamepad> s_All = new List<Gamepad>();

        public static Gamepad current
        {
            get
            {
                StubInput.EnsureInitialized();
                return s_Current;
            }
            private set { s_Current = value; }
        }

        public static ReadOnlyArray<Gamepad> all
        {
            get
            {
                StubInput.EnsureInitialized();
                return new ReadOnlyArray<Gamepad>(s_All.ToArray());
            }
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

        public ButtonControl aButton => buttonSouth;
        public ButtonControl bButton => buttonEast;
        public ButtonControl xButton => buttonWest;
        public ButtonControl yButton => buttonNorth;
        public ButtonControl triangleButton => buttonNorth;
        public ButtonControl squareButton => buttonWest;
        public ButtonControl circleButton => buttonEast;
        public ButtonControl crossButton => buttonSouth;

        public ButtonControl this[GamepadButton button]
        {
            get
            {
                switch (button)
                {
                    case GamepadButton.North: return buttonNorth;
                    case GamepadButton.South: return buttonSouth;
                    case GamepadButton.East: return buttonEast;
                    case GamepadButton.West: return buttonWest;
                    case GamepadButton.Start: return startButton;
                    case GamepadButton.Select: return selectButton;
                    case GamepadButton.LeftShoulder: return leftShoulder;
                    case GamepadButton.RightShoulder: return rightShoulder;
                    case GamepadButton.LeftTrigger: return leftTrigger;
                    case GamepadButton.RightTrigger: return rightTrigger;
                    case GamepadButton.LeftStick: return leftStickButton;
                    case GamepadButton.RightStick: return rightStickButton;
                    case GamepadButton.DpadUp: return dpad.up;
                    case GamepadButton.DpadDown: return dpad.down;
                    case GamepadButton.DpadLeft: return dpad.left;
                    case GamepadButton.DpadRight: return dpad.right;
                    default: throw new InvalidOperationException("Invalid button " + button);
                }
            }
        }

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

        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
        }

        public void PauseHaptics()
        {
        }

        public void ResumeHaptics()
        {
        }

        public void ResetHaptics()
        {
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

        public ReadOnlyArray<TouchControl> touches => new ReadOnlyArray<TouchControl>(new[] { primaryTouch });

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
