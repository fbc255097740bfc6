// Stand-in for Unity's legacy UnityEngine.Input (GetKey*, GetMouseButton*, GetAxis, GetButton*, touches) answering from the StubInput devices, plus Touch/TouchPhase.
using System;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static int touchCount => 0;

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }

        public static bool GetKeyDown(KeyCode key)
        {
            ButtonControl b = ControlFor(key);
            return b != null && b.wasPressedThisFrame;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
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
            // Every JoystickNButtonM, including JoystickButtonM, reads the same button of
            // Gamepad.current by taking the remainder by 20, and buttons 10 to 19 give null. Unity
            // keeps joysticks apart, and there JoystickButtonM means any joystick.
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
            // KeyCodes that reach here read as never pressed, while Unity's legacy input answers
            // for every KeyCode.
            return null;
        }
    }
}
