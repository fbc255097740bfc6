/*
 * InputConventionManager holds a global InputCulture that decides which gamepad face button means
 * Confirm and which means Cancel. It raises OnCultureChanged only when the value really changes.
 * GetBindings turns a logical hotkey into input-path strings for keyboard and gamepad.
 * InputConventionSwitcher keeps a serialized culture in step with the global one: it pushes its
 * value on Awake or OnEnable according to its flags, otherwise pulls the global value, and follows
 * later changes while enabled. InputDeviceHotkeyBlocker keeps a short static block window measured
 * by both frame count and unscaled time.
 */
using System;
using System.Linq;
using UnityEngine;

namespace CommonLib.EventSystem
{
    public static class InputConventionManager
    {
        public enum InputCulture
        {
            Overseas, // 海外式: Gamepad South = Confirm
            Japan     // 日本式: Gamepad East  = Confirm
        }

        private static InputCulture _culture = InputCulture.Overseas;
        public static event Action<InputCulture> OnCultureChanged;

        public static InputCulture Culture
        {
            get => _culture;
            set
            {
                // Assigning the current value again raises no event.
                if (_culture != value)
                {
                    _culture = value;
                    OnCultureChanged?.Invoke(_culture);
                }
            }
        }

        public enum LogicalHotkey { Custom, Confirm, Cancel }

        public struct LogicalBindings
        {
            public string[] keyboardPaths;
            public string[] gamepadPaths;
        }

        /// <summary>
        /// The culture is read at call time and fresh arrays are built on every call, so bindings
        /// fetched before a culture change keep the old buttons. Under Japan, Confirm maps to
        /// buttonEast and Cancel to buttonSouth; under Overseas, the reverse.
        /// </summary>
        public static LogicalBindings GetBindings(LogicalHotkey key)
        {
            switch (key)
            {
                case LogicalHotkey.Confirm:
                    return new LogicalBindings
                    {
                        keyboardPaths = new[]
                        {
                            "<Keyboard>/enter",
                            "<Keyboard>/numpadEnter",
                            "<Keyboard>/space"
                        },
                        gamepadPaths = Culture == InputCulture.Overseas
                            ? new[] { "<Gamepad>/buttonSouth" }
                            : new[] { "<Gamepad>/buttonEast" }
                    };
                case LogicalHotkey.Cancel:
                    return new LogicalBindings
                    {
                        keyboardPaths = new[]
                        {
                            "<Keyboard>/escape",
                            "<Keyboard>/backspace"
                        },
                        gamepadPaths = Culture == InputCulture.Overseas
                            ? new[] { "<Gamepad>/buttonEast" }
                            : new[] { "<Gamepad>/buttonSouth" }
                    };
            }

            // Custom, and any value without a case, gets empty arrays rather than null.
            return new LogicalBindings
            {
                keyboardPaths = Array.Empty<string>(),
                gamepadPaths = Array.Empty<string>()
            };
        }

    }

    // Inspector前提に逃がす場合の転送ブリッジ。
    [AddComponentMenu("UtageCustom/Input/Input Convention Switcher (Inspector Bridge)")]
    public class InputConventionSwitcher : MonoBehaviour
    {
        [Header("Apply Timing")]
        [SerializeField] private bool applyOnAwake = true;

        [SerializeField] private InputConventionManager.InputCulture culture = InputConventionManager.InputCulture.Overseas;
        [SerializeField] private bool applyOnEnable = false;

        private void OnEnable()
        {
            // Removing the handler before adding it keeps repeated OnEnable calls from subscribing
            // twice.
            InputConventionManager.OnCultureChanged -= OnGlobalChanged;
            InputConventionManager.OnCultureChanged += OnGlobalChanged;

            // Awake runs before OnEnable, so with the default flags Awake pushes this culture and
            // OnEnable then pulls back the same value.
            if (applyOnEnable)
            {
                ApplyToGlobal();
            }
            else
            {
                PullFromGlobal();
            }
        }

        private void Awake()
        {
            if (applyOnAwake) ApplyToGlobal();
        }

        private void OnDisable()
        {
            InputConventionManager.OnCultureChanged -= OnGlobalChanged;
        }

        private void OnGlobalChanged(InputConventionManager.InputCulture newCulture)
        {
            // Only the local field changes here, without pushing back to the global value, so no
            // event loop arises.
            if (culture != newCulture)
            {
                culture = newCulture;
            }
        }

        private void ApplyToGlobal()
        {
            if (InputConventionManager.Culture != culture)
            {
                InputConventionManager.Culture = culture;
            }
        }

        private void PullFromGlobal()
        {
            culture = InputConventionManager.Culture;
        }
    }

    [AddComponentMenu("CommonLib/Input/Input Device Hotkey (Device-based UI Switcher)")]
    public static class InputDeviceHotkeyBlocker
    {
        // フレーム数と時間の両方で期限を持ち、どちらかが残っている間はブロック中とみなす。
        private static int blockUntilFrame = -1;
        private static float blockUntilTime = -1f;

        public static bool IsBlocked
        {
            get
            {
                // Both comparisons are inclusive. For example, Block() at frame 100 and time 5.0
                // blocks through frame 102 and until 5.15 seconds, whichever ends later.
                return Time.frameCount <= blockUntilFrame || Time.unscaledTime <= blockUntilTime;
            }
        }

        public static void Block(float seconds = 0.15f, int frames = 2)
        {
            // Negative arguments are clamped to zero, and Block(0, 0) still blocks the rest of the
            // current frame. Each call replaces both deadlines, so it can shorten a longer earlier
            // block.
            blockUntilFrame = Time.frameCount + Mathf.Max(0, frames);
            blockUntilTime = Time.unscaledTime + Mathf.Max(0f, seconds);
        }
    }
}
