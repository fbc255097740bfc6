// Stand-in engine control (not Unity API): injects key, pad and mouse input into the virtual Input System devices, frame by frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Input injection for the host and tests.
    /// Press(name) presses a control for exactly one frame: during the next frame (the current one if called from
    /// inside a frame) wasPressedThisFrame and isPressed are true; EndFrame releases it, so the frame after reports
    /// wasReleasedThisFrame. Hold/Release keep a control down across frames. Enabled InputActions bound to the control
    /// get started/performed when it goes down and canceled when it goes up.
    /// The runtime calls EndFrame() once at the end of every frame (StubRuntime.Step).
    /// </summary>
    public static class StubInput
    {
        internal static int s_Frame;
        private static bool s_Initialized;
        private static Keyboard s_Keyboard;
        private static Mouse s_Mouse;
        private static Gamepad s_Gamepad;
        private static bool s_GamepadConnected = true;
        private static Vector2 s_PendingMouseDelta;
        private static bool s_ScrollSet;
        internal static Vector2 s_LegacyScroll;

        internal static void EnsureInitialized()
        {
            if (s_Initialized)
            {
                return;
            }
            s_Initialized = true;
            // One keyboard, one mouse and one gamepad are made once and reused until Reset; the
            // Input System itself adds a device for each connected piece of hardware.
            s_Keyboard = new Keyboard { added = true };
            s_Mouse = new Mouse { added = true };
            s_Gamepad = new Gamepad { added = true };
            Keyboard.SetCurrent(s_Keyboard);
            Mouse.SetCurrent(s_Mouse);
            // Gamepad.all therefore lists at most this one pad.
            Gamepad.s_All.Clear();
            if (s_GamepadConnected)
            {
                Gamepad.s_All.Add(s_Gamepad);
                Gamepad.SetCurrent(s_Gamepad);
            }
            else
            {
                s_Gamepad.added = false;
                Gamepad.SetCurrent(null);
            }
        }

        internal static IEnumerable<InputDevice> ConnectedDevices()
        {
            EnsureInitialized();
            yield return s_Keyboard;
            yield return s_Mouse;
            if (s_GamepadConnected)
            {
                yield return s_Gamepad;
            }
        }

        /// <summary>Like Press, but returns false instead of throwing for an unknown name.</summary>
        public static bool TryPress(string name)
        {
            ButtonControl button = FindButton(name);
            if (button == null)
            {
                return false;
            }
            PressControl(button, true);
            return true;
        }

        /// <summary>End of a frame: one-frame presses are released, scroll and mouse delta go back to zero, the input frame advances.</summary>
        public static void EndFrame()
        {
            EnsureInitialized();
            int next = s_Frame + 1;
            foreach (InputDevice device in ConnectedDevices())
            {
                foreach (ButtonControl button in device.AllButtons())
                {
                    if (button.m_Pressed && button.m_AutoRelease)
                    {
                        // The release is stamped with the frame number EndFrame is about to start,
                        // not with the frame that is ending.
                        ReleaseControl(button, next);
                    }
                }
            }
            if (s_ScrollSet)
            {
                s_Mouse.scroll.m_Value = Vector2.zero;
                s_LegacyScroll = Vector2.zero;
                s_ScrollSet = false;
            }
            s_PendingMouseDelta = Vector2.zero;
            s_Mouse.delta.m_Value = Vector2.zero;
            s_Frame = next;
        }

        /// <summary>Releases everything, disables and forgets all InputActions, reconnects the default devices (for a fresh scene).</summary>
        public static void Reset()
        {
            InputActionState.Reset();
            s_Initialized = false;
            s_GamepadConnected = true;
            s_PendingMouseDelta = Vector2.zero;
            s_LegacyScroll = Vector2.zero;
            s_ScrollSet = false;
            s_Frame = 0;
            Touchscreen.current = null;
            EnsureInitialized();
        }

        // ------------------------------------------------------------------ internals

        private static void PressControl(ButtonControl button, bool autoRelease)
        {
            // A control that is already down keeps its press frame and sends no second action
            // event; a Hold on top of a Press only cancels the auto-release.
            if (button.m_Pressed)
            {
                if (!autoRelease)
                {
                    button.m_AutoRelease = false;
                }
                return;
            }
            button.m_Pressed = true;
            button.m_AutoRelease = autoRelease;
            button.m_PressFrame = s_Frame;
            button.m_Value = 1f;
            InputDevice device = button.device;
            if (device != null)
            {
                MarkUpdated(device);
                device.MakeCurrent();
            }
            InputActionState.OnButtonChanged(button, true);
        }

        private static void ReleaseControl(ButtonControl button, int frame)
        {
            if (!button.m_Pressed)
            {
                return;
            }
            button.m_Pressed = false;
            button.m_AutoRelease = false;
            button.m_ReleaseFrame = frame;
            button.m_Value = 0f;
            if (button.device != null)
            {
                button.device.m_UpdatedFrame = frame;
            }
            InputActionState.OnButtonChanged(button, false);
        }

        private static void MarkUpdated(InputDevice device)
        {
            device.m_UpdatedFrame = s_Frame;
            device.lastUpdateTime = Time.realtimeSinceStartup;
        }

        /// <summary>Finds the physical button control a name stands for (see Press), or null.</summary>
        public static ButtonControl FindButton(string name)
        {
            EnsureInitialized();
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            name = name.Trim();
            if (name.StartsWith("<", StringComparison.Ordinal) || name.StartsWith("/", StringComparison.Ordinal) || name.StartsWith("*", StringComparison.Ordinal))
            {
                foreach (InputControl c in ResolvePath(name))
                {
                    ButtonControl b = Physical(c as ButtonControl);
                    if (b != null)
                    {
                        return b;
                    }
                }
                return null;
            }
            int slash = name.IndexOf('/');
            if (slash > 0)
            {
                InputDevice device = DeviceForLayout(name.Substring(0, slash));
                if (device != null)
                {
                    return Physical(device.TryGetChildControl(name.Substring(slash + 1)) as ButtonControl);
                }
            }
            ButtonControl found = Physical(s_Keyboard.TryGetChildControl(name) as ButtonControl);
            if (found == null && s_GamepadConnected)
            {
                found = Physical(s_Gamepad.TryGetChildControl(name) as ButtonControl);
            }
            if (found == null)
            {
                found = Physical(s_Mouse.TryGetChildControl(name) as ButtonControl);
            }
            // Numeric strings are kept out because Enum.TryParse would accept any number as a Key
            // or KeyCode value.
            if (found == null && !IsNumeric(name))
            {
                Key key;
                // A name that is not a usable Key (None, or past KeyCount) is tried as a legacy
                // KeyCode instead.
                if (Enum.TryParse(name, true, out key) && key != Key.None && (int)key <= Keyboard.KeyCount)
                {
                    found = s_Keyboard[key];
                }
                else
                {
                    KeyCode keyCode;
                    if (Enum.TryParse(name, true, out keyCode))
                    {
                        found = Input.ControlFor(keyCode);
                    }
                }
            }
            return found;
        }

        private static ButtonControl Physical(ButtonControl button)
        {
            // Combined buttons (AnyOfButtonControl) and synthetic ones are refused, so only a real
            // key or button can be pressed.
            if (button == null || button is AnyOfButtonControl || button.synthetic)
            {
                return null;
            }
            return button;
        }

        private static bool IsNumeric(string s)
        {
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
        }

        internal static InputDevice DeviceForLayout(string layout)
        {
            EnsureInitialized();
            switch (layout.Trim('<', '>', '/').ToLowerInvariant())
            {
                case "keyboard":
                    return s_Keyboard;
                case "mouse":
                // Pointer maps to the mouse here; ResolvePath also adds the touchscreen when one
                // is set.
                case "pointer":
                    return s_Mouse;
                case "gamepad":
                case "xinputcontroller":
                case "xinputcontrollerwindows":
                case "dualshockgamepad":
                case "dualshock4gamepadhid":
                case "dualsensegamepadhid":
                case "switchprocontrollerhid":
                // Every gamepad-like layout, Joystick included, maps to the single Gamepad; in the
                // Input System a Joystick is its own device type that a gamepad does not match.
                case "joystick":
                    return s_GamepadConnected ? s_Gamepad : null;
                case "touchscreen":
                    return Touchscreen.current;
                default:
                    return null;
            }
        }

        /// <summary>Controls matching a binding path such as "&lt;Keyboard&gt;/escape", "&lt;Gamepad&gt;/dpad/left", "/Mouse/rightButton", "*/{Submit}".</summary>
        internal static List<InputControl> ResolvePath(string path)
        {
            EnsureInitialized();
            List<InputControl> result = new List<InputControl>();
            if (string.IsNullOrWhiteSpace(path))
            {
                return result;
            }
            path = path.Trim();
            string devicePart;
            string rest;
            if (path.StartsWith("<", StringComparison.Ordinal))
            {
                int close = path.IndexOf('>');
                if (close < 0)
                {
                    return result;
                }
                devicePart = path.Substring(1, close - 1);
                rest = path.Substring(close + 1).TrimStart('/');
                int brace = devicePart.IndexOf('{');
                if (brace >= 0)
                {
                    devicePart = devicePart.Substring(0, brace);
                }
            }
            else
            {
                string trimmed = path.TrimStart('/');
                int slash = trimmed.IndexOf('/');
                if (slash < 0)
                {
                    return result;
                }
                devicePart = trimmed.Substring(0, slash);
                rest = trimmed.Substring(slash + 1);
            }
            List<InputDevice> devices = new List<InputDevice>();
            // Only the device part may be the * wildcard; the control part is looked up as a child
            // name or a {usage}.
            if (devicePart == "*")
            {
                devices.AddRange(ConnectedDevices());
            }
            else
            {
                InputDevice device = DeviceForLayout(devicePart);
                if (device != null)
                {
                    devices.Add(device);
                }
                if (string.Equals(devicePart, "Pointer", StringComparison.OrdinalIgnoreCase) && Touchscreen.current != null)
                {
                    devices.Add(Touchscreen.current);
                }
            }
            foreach (InputDevice device in devices)
            {
                if (rest.StartsWith("{", StringComparison.Ordinal))
                {
                    foreach (InputControl c in ByUsage(device, rest.Trim('{', '}')))
                    {
                        result.Add(c);
                    }
                    continue;
                }
                InputControl control = device.TryGetChildControl(rest);
                if (control != null)
                {
                    result.Add(control);
                }
            }
            return result;
        }

        private static IEnumerable<InputControl> ByUsage(InputDevice device, string usage)
        {
            Keyboard keyboard = device as Keyboard;
            Gamepad gamepad = device as Gamepad;
            Mouse mouse = device as Mouse;
            // Usages come from this fixed table rather than from device layouts; any other usage
            // yields no control.
            switch (usage.ToLowerInvariant())
            {
                case "submit":
                case "primaryaction":
                    if (keyboard != null)
                    {
                        yield return keyboard.enterKey;
                    }
                    if (gamepad != null)
                    {
                        yield return gamepad.buttonSouth;
                    }
                    if (mouse != null && usage.ToLowerInvariant() == "primaryaction")
                    {
                        yield return mouse.leftButton;
                    }
                    break;
                case "cancel":
                case "back":
                    if (keyboard != null)
                    {
                        yield return keyboard.escapeKey;
                    }
                    if (gamepad != null)
                    {
                        yield return gamepad.buttonEast;
                    }
                    break;
                case "secondaryaction":
                    if (mouse != null)
                    {
                        yield return mouse.rightButton;
                    }
                    break;
                case "point":
                    if (mouse != null)
                    {
                        yield return mouse.position;
                    }
                    break;
                case "scrollwheel":
                    if (mouse != null)
                    {
                        yield return mouse.scroll;
                    }
                    break;
                case "primary2dmotion":
                    if (gamepad != null)
                    {
                        yield return gamepad.leftStick;
                    }
                    break;
                case "hatswitch":
                    if (gamepad != null)
                    {
                        yield return gamepad.dpad;
                    }
                    break;
                case "menu":
                    if (gamepad != null)
                    {
                        yield return gamepad.startButton;
                    }
                    break;
            }
        }

        /// <summary>"leftArrow" -> "Left Arrow", "buttonSouth" -> "Button South".</summary>
        internal static string Humanize(string controlName)
        {
            if (string.IsNullOrEmpty(controlName))
            {
                return controlName;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < controlName.Length; i++)
            {
                char c = controlName[i];
                if (i == 0)
                {
                    sb.Append(char.ToUpperInvariant(c));
                    continue;
                }
                if (char.IsUpper(c) && !char.IsUpper(controlName[i - 1]))
                {
                    sb.Append(' ');
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
