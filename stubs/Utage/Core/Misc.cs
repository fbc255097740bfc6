// Stand-in for small Utage utilities: InputUtil, TimeUtil, UtageToolKit, LanguageManagerBase/LanguageManager, AdvGraphicManager/AdvGraphicGroup, AdvScreenResolution.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Utage
{
    public static class InputUtil
    {
        static InputUtil()
        {
            StubRuntime.OnReset += () => EnableInput = true;
        }

        // Global switch of the ADV input (dialogs turn it off).
        public static bool EnableInput { get; set; } = true;

        // Close/back this frame: right click or Escape.
        public static bool IsInputGuiClose()
        {
            if (!EnableInput)
            {
                return false;
            }
            Keyboard keyboard = Keyboard.current;
            return IsMouseRightButtonDown() || (keyboard != null && keyboard.escapeKey.wasPressedThisFrame);
        }

        public static bool IsMouseRightButtonDown()
        {
            if (!EnableInput)
            {
                return false;
            }
            Mouse mouse = Mouse.current;
            return mouse != null && mouse.rightButton.wasPressedThisFrame;
        }

        // Text advance this frame: Enter, keypad Enter, Space or pad South.
        public static bool IsInputAdvance()
        {
            if (!EnableInput)
            {
                return false;
            }
            Keyboard keyboard = Keyboard.current;
            if (keyboard != null && (keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame || keyboard.spaceKey.wasPressedThisFrame))
            {
                return true;
            }
            Gamepad pad = Gamepad.current;
            return pad != null && pad.buttonSouth.wasPressedThisFrame;
        }
    }

    public static class TimeUtil
    {
        public static float GetDeltaTime(bool unscaled)
        {
            return unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
        }
    }

    public static class UtageToolKit
    {
        // e.g. "2024/05/01 13:05".
        public static string DateToStringJp(DateTime date)
        {
            return date.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture);
        }

        public static bool IsPlatformStandAloneOrEditor()
        {
            // Fixed true in this stub whatever the platform runs on; Utage's version tests for the
            // editor or a standalone player.
            return true;
        }
    }

    // Localized texts of the book's `Localize` sheet (header `Key	Text`).
    public class LanguageManagerBase
    {
        readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public static LanguageManagerBase Instance { get { return LanguageManager.Instance; } }

        // The text of the key, or the key itself when the sheet has none.
        public virtual string LocalizeText(string key)
        {
            string text;
            if (key != null && texts.TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }

        public void SetText(string key, string text)
        {
            if (!string.IsNullOrEmpty(key))
            {
                texts[key] = text ?? "";
            }
        }
    }

    public class LanguageManager : LanguageManagerBase
    {
        static LanguageManager instance;

        static LanguageManager()
        {
            StubRuntime.OnReset += () => instance = null;
        }

        public static new LanguageManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LanguageManager();
                }
                return instance;
            }
        }
    }

    // Graphics of a layer group (characters): nothing is drawn; it records what is shown.
    public class AdvGraphicGroup
    {
        readonly List<string> objects = new List<string>();

        public float LastFadeTime { get; private set; }

        public void FadeOutAll(float fadeTime)
        {
            LastFadeTime = fadeTime;
            objects.Clear();
        }

        public void SkipFade()
        {
        }
    }

    public class AdvGraphicManager
    {
        public AdvGraphicGroup CharacterManager { get; } = new AdvGraphicGroup();
    }

    public class AdvScreenResolution
    {
        public bool IsFullScreen
        {
            get { return Screen.fullScreen; }
            set { Screen.fullScreen = value; }
        }
    }
}
