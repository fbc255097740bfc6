// Stand-in for Unity's legacy UnityEngine.Input (GetKey*, GetMouseButton*, GetAxis, GetButton*, touches) answering from the StubInput devices, plus Touch/TouchPhase.
using System;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public enum TouchType
    {
        Direct = 0,
        Indirect = 1,
        Stylus = 2,
    }

    public enum IMECompositionMode
    {
        Auto = 0,
        On = 1,
        Off = 2,
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public Vector2 rawPosition { get; set; }

        public Vector2 deltaPosition { get; set; }

        public float deltaTime { get; set; }

        public int tapCount { get; set; }

        public TouchPhase phase { get; set; }

        public float pressure { get; set; }

        public float maximumPossiblePressure { get; set; }

        public TouchType type { get; set; }

        public float altitudeAngle { get; set; }

        public float azimuthAngle { get; set; }

        public float radius { get; set; }

        public float radiusVariance { get; set; }
    }

    public static class Input
    {
        public static bool mousePresent => true;

        public static bool touchSupported => false;

        public static bool multiTouchEnabled { get; set; } = true;

        public static bool simulateMouseWithTouches { get; set; } = true;

        public static int touchCount => 0;

        public static Touch[] touches => new Touch[0];

        public static string inputString => string.Empty;

        public static string compositionString => string.Empty;

        public static IMECompositionMode imeCompositionMode { get; set; }

        public static Vector2 compositionCursorPos { get; set; }

        public static Vector3 acceleration => Vector3.zero;

        public static Vector3 mousePosition
        {
            get
            {
                Vector2 p = Mouse.current.position.ReadValue();
                return new Vector3(p.x, p.y, 0f);
            }
        }

        public static Vector2 mouseScrollDelta => StubInput.s_LegacyScroll;

        public static bool anyKey
        {
            get
            {
                foreach (InputDevice device in InputSystem.InputSystem.devices)
                {
                    foreach (ButtonControl b in device.AllButtons())
                    {
                        if (b.isPressed)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public static bool anyKeyDown
        {
            get
            {
                foreach (InputDevice device in InputSystem.InputSystem.devices)
                {
                    foreach (ButtonControl b in device.AllButtons())
                    {
                        if (b.wasPressedThisFrame)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }

        public static bool GetKey(KeyCode key)
        {
            ButtonControl b = ControlFor(key);
            return b != null && b.isPressed;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            ButtonControl b = ControlFor(key);
            return b != null && b.wasPressedThisFrame;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            ButtonControl b = ControlFor(key);
            return b != null && b.wasReleasedThisFrame;
        }

        public static bool GetKey(string name)
        {
            return GetKey(KeyCodeForName(name));
        }

        public static bool GetKeyDown(string name)
        {
            return GetKeyDown(KeyCodeForName(name));
        }

        public static bool GetKeyUp(string name)
        {
            return GetKeyUp(KeyCodeForName(name));
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(KeyCode.Mouse0 + button);
        }

        public static float GetAxis(string axisName)
        {
            return GetAxisRaw(axisName);
        }

        public static float GetAxisRaw(string axisName)
        {
            Keyboard k = Keyboard.current;
            Gamepad g = Gamepad.current;
            switch (axisName)
            {
                case "Horizontal":
                {
                    float v = Sign(k.rightArrowKey.isPressed || k.dKey.isPressed, k.leftArrowKey.isPressed || k.aKey.isPressed);
                    if (v == 0f && g != null)
                    {
                        v = Clamp(g.dpad.ReadValue().x + g.leftStick.ReadValue().x);
                    }
                    return v;
                }
                case "Vertical":
                {
                    float v = Sign(k.upArrowKey.isPressed || k.wKey.isPressed, k.downArrowKey.isPressed || k.sKey.isPressed);
                    if (v == 0f && g != null)
                    {
                        v = Clamp(g.dpad.ReadValue().y + g.leftStick.ReadValue().y);
                    }
                    return v;
                }
                case "Mouse ScrollWheel":
                    return StubInput.s_LegacyScroll.y;
                case "Mouse X":
                    return Mouse.current.delta.ReadValue().x;
                case "Mouse Y":
                    return Mouse.current.delta.ReadValue().y;
                default:
                    return 0f;
            }
        }

        public static bool GetButton(string buttonName)
        {
            return AnyButton(buttonName, b => b.isPressed);
        }

        public static bool GetButtonDown(string buttonName)
        {
            return AnyButton(buttonName, b => b.wasPressedThisFrame);
        }

        public static bool GetButtonUp(string buttonName)
        {
            return AnyButton(buttonName, b => b.wasReleasedThisFrame);
        }

        public static string[] GetJoystickNames()
        {
            return Gamepad.current != null ? new[] { "Gamepad" } : new string[0];
        }

        public static void ResetInputAxes()
        {
        }

        private static bool AnyButton(string buttonName, Func<ButtonControl, bool> test)
        {
            KeyCode[] keys;
            switch (buttonName)
            {
                case "Submit":
                    keys = new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space, KeyCode.JoystickButton0 };
                    break;
                case "Cancel":
                    keys = new[] { KeyCode.Escape, KeyCode.JoystickButton1 };
                    break;
                case "Fire1":
                    keys = new[] { KeyCode.LeftControl, KeyCode.Mouse0, KeyCode.JoystickButton0 };
                    break;
                case "Fire2":
                    keys = new[] { KeyCode.LeftAlt, KeyCode.Mouse1, KeyCode.JoystickButton1 };
                    break;
                case "Fire3":
                    keys = new[] { KeyCode.LeftShift, KeyCode.Mouse2, KeyCode.JoystickButton2 };
                    break;
                case "Jump":
                    keys = new[] { KeyCode.Space, KeyCode.JoystickButton3 };
                    break;
                default:
                    return false;
            }
            foreach (KeyCode key in keys)
            {
                ButtonControl b = ControlFor(key);
                if (b != null && test(b))
                {
                    return true;
                }
            }
            return false;
        }

        private static float Sign(bool positive, bool negative)
        {
            return (positive ? 1f : 0f) - (negative ? 1f : 0f);
        }

        private static float Clamp(float v)
        {
            return Math.Max(-1f, Math.Min(1f, v));
        }

        private static KeyCode KeyCodeForName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Input Key named: " + name + " is unknown");
            }
            switch (name.ToLowerInvariant())
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "return": return KeyCode.Return;
                case "enter": return KeyCode.KeypadEnter;
                case "escape": return KeyCode.Escape;
                case "space": return KeyCode.Space;
                case "backspace": return KeyCode.Backspace;
                case "tab": return KeyCode.Tab;
                case "delete": return KeyCode.Delete;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt;
                case "right alt": return KeyCode.RightAlt;
                case "page up": return KeyCode.PageUp;
                case "page down": return KeyCode.PageDown;
                case "home": return KeyCode.Home;
                case "end": return KeyCode.End;
                case "mouse 0": return KeyCode.Mouse0;
                case "mouse 1": return KeyCode.Mouse1;
                case "mouse 2": return KeyCode.Mouse2;
            }
            if (name.Length == 1 && char.IsLetter(name[0]))
            {
                return KeyCode.A + (char.ToUpperInvariant(name[0]) - 'A');
            }
            if (name.Length == 1 && char.IsDigit(name[0]))
            {
                return KeyCode.Alpha0 + (name[0] - '0');
            }
            if (name.Length >= 2 && (name[0] == 'f' || name[0] == 'F') && int.TryParse(name.Substring(1), out int f) && f >= 1 && f <= 15)
            {
                return KeyCode.F1 + (f - 1);
            }
            if (name.StartsWith("joystick button ", StringComparison.OrdinalIgnoreCase) && int.TryParse(name.Substring(16), out int jb))
            {
                return KeyCode.JoystickButton0 + jb;
            }
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        /// <summary>The Input System control a legacy KeyCode reads (null if it has none here).</summary>
        internal static ButtonControl ControlFor(KeyCode keyCode)
        {
            Keyboard k = Keyboard.current;
            if (keyCode >= KeyCode.A && keyCode <= KeyCode.Z)
            {
                return k[Key.A + (keyCode - KeyCode.A)];
            }
            if (keyCode >= KeyCode.Alpha1 && keyCode <= KeyCode.Alpha9)
            {
                return k[Key.Digit1 + (keyCode - KeyCode.Alpha1)];
            }
            if (keyCode == KeyCode.Alpha0)
            {
                return k[Key.Digit0];
            }
            if (keyCode >= KeyCode.Keypad0 && keyCode <= KeyCode.Keypad9)
            {
                return k[Key.Numpad0 + (keyCode - KeyCode.Keypad0)];
            }
            if (keyCode >= KeyCode.F1 && keyCode <= KeyCode.F12)
            {
                return k[Key.F1 + (keyCode - KeyCode.F1)];
            }
            Mouse m = Mouse.current;
            Gamepad g = Gamepad.current;
            if (keyCode >= KeyCode.JoystickButton0 && keyCode <= KeyCode.Joystick4Button19)
            {
                if (g == null)
                {
                    return null;
                }
                int button = ((int)keyCode - (int)KeyCode.JoystickButton0) % 20;
                switch (button)
                {
                    case 0: return g.buttonSouth;
                    case 1: return g.buttonEast;
                    case 2: return g.buttonWest;
                    case 3: return g.buttonNorth;
                    case 4: return g.leftShoulder;
                    case 5: return g.rightShoulder;
                    case 6: return g.selectButton;
                    case 7: return g.startButton;
                    case 8: return g.leftStickButton;
                    case 9: return g.rightStickButton;
                    default: return null;
                }
            }
            switch (keyCode)
            {
                case KeyCode.Return: return k.enterKey;
                case KeyCode.KeypadEnter: return k.numpadEnterKey;
                case KeyCode.KeypadPeriod: return k.numpadPeriodKey;
                case KeyCode.KeypadDivide: return k.numpadDivideKey;
                case KeyCode.KeypadMultiply: return k.numpadMultiplyKey;
                case KeyCode.KeypadMinus: return k.numpadMinusKey;
                case KeyCode.KeypadPlus: return k.numpadPlusKey;
                case KeyCode.KeypadEquals: return k.numpadEqualsKey;
                case KeyCode.BackQuote: return k.backquoteKey;
                case KeyCode.Numlock: return k.numLockKey;
                case KeyCode.RightControl: return k.rightCtrlKey;
                case KeyCode.LeftControl: return k.leftCtrlKey;
                case KeyCode.RightMeta: return k.rightMetaKey;
                case KeyCode.LeftMeta: return k.leftMetaKey;
                case KeyCode.LeftWindows: return k.leftMetaKey;
                case KeyCode.RightWindows: return k.rightMetaKey;
                case KeyCode.AltGr: return k.rightAltKey;
                case KeyCode.Print: return k.printScreenKey;
                case KeyCode.Menu: return k.contextMenuKey;
                case KeyCode.Mouse0: return m.leftButton;
                case KeyCode.Mouse1: return m.rightButton;
                case KeyCode.Mouse2: return m.middleButton;
                case KeyCode.Mouse3: return m.backButton;
                case KeyCode.Mouse4: return m.forwardButton;
            }
            Key key;
            if (Enum.TryParse(keyCode.ToString(), false, out key) && key != Key.None && (int)key <= Keyboard.KeyCount)
            {
                return k[key];
            }
            return null;
        }
    }
}
