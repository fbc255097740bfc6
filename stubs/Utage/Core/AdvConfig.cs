// Stand-in for Utage's AdvConfig: the player's settings (skip, auto, speeds, volumes...), kept in memory and in the system save.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utage
{
    public enum VoiceStopType
    {
        OnClick,
        OnNextVoice,
        OnNextPage,
    }

    public class AdvConfig : MonoBehaviour
    {
        // Defaults.
        public const float DefaultMessageSpeed = 0.5f;
        public const float DefaultAutoBrPageSpeed = 0.5f;

        // The settings the system save keeps (all but skip and auto); InitDefaultAll puts a new one in place.
        ConfigSaveData data = new ConfigSaveData();

        public bool IsSkip { get; set; }
        public bool IsAutoBrPage { get; set; }
        public bool IsMouseWheelSendMessage { get { return data.IsMouseWheelSendMessage; } set { data.IsMouseWheelSendMessage = value; } }
        public bool IsSkipUnread { get { return data.IsSkipUnread; } set { data.IsSkipUnread = value; } }
        public bool IsStopSkipInSelection { get { return data.IsStopSkipInSelection; } set { data.IsStopSkipInSelection = value; } }
        public bool HideMessageWindowOnPlayingVoice { get { return data.HideMessageWindowOnPlayingVoice; } set { data.HideMessageWindowOnPlayingVoice = value; } }
        public bool IsFullScreen { get { return data.IsFullScreen; } set { data.IsFullScreen = value; } }
        public float MessageSpeed { get { return data.MessageSpeed; } set { data.MessageSpeed = value; } }
        public float MessageSpeedRead { get { return data.MessageSpeedRead; } set { data.MessageSpeedRead = value; } }
        public float AutoBrPageSpeed { get { return data.AutoBrPageSpeed; } set { data.AutoBrPageSpeed = value; } }
        public float MessageWindowTransparency { get { return data.MessageWindowTransparency; } set { data.MessageWindowTransparency = value; } }
        public float SoundMasterVolume { get { return data.SoundMasterVolume; } set { data.SoundMasterVolume = value; } }
        public float BgmVolume { get { return data.BgmVolume; } set { data.BgmVolume = value; } }
        public float SeVolume { get { return data.SeVolume; } set { data.SeVolume = value; } }
        public float AmbienceVolume { get { return data.AmbienceVolume; } set { data.AmbienceVolume = value; } }
        public float VoiceVolume { get { return data.VoiceVolume; } set { data.VoiceVolume = value; } }
        public VoiceStopType VoiceStopType { get { return data.VoiceStopType; } set { data.VoiceStopType = value; } }

        // Master volumes per tag (e.g. character labels); 1 when not set.
        public bool TryGetTaggedMasterVolume(string tag, out float volume)
        {
            if (tag != null && data.TaggedMasterVolumes.TryGetValue(tag, out volume))
            {
                return true;
            }
            volume = 1f;
            return false;
        }

        public void SetTaggedMasterVolume(string tag, float volume)
        {
            if (tag == null)
            {
                return;
            }
            data.TaggedMasterVolumes[tag] = Mathf.Clamp01(volume);
        }

        // Seconds the auto mode waits on a page before going on (faster setting = shorter wait).
        public float AutoPageWaitTime
        {
            get { return Mathf.Lerp(3.0f, 0.2f, Mathf.Clamp01(AutoBrPageSpeed)); }
        }

        // Resets every setting to its default.
        public void InitDefaultAll()
        {
            IsSkip = false;
            IsAutoBrPage = false;
            data = new ConfigSaveData();
        }

        // ---- system save ----

        [Serializable]
        public class ConfigSaveData
        {
            public bool IsMouseWheelSendMessage { get; set; } = true;
            public bool IsSkipUnread { get; set; }
            public bool IsStopSkipInSelection { get; set; } = true;
            public bool HideMessageWindowOnPlayingVoice { get; set; }
            public bool IsFullScreen { get; set; }
            public float MessageSpeed { get; set; } = DefaultMessageSpeed;
            public float MessageSpeedRead { get; set; } = DefaultMessageSpeed;
            public float AutoBrPageSpeed { get; set; } = DefaultAutoBrPageSpeed;
            public float MessageWindowTransparency { get; set; }
            public float SoundMasterVolume { get; set; } = 1f;
            public float BgmVolume { get; set; } = 1f;
            public float SeVolume { get; set; } = 1f;
            public float AmbienceVolume { get; set; } = 1f;
            public float VoiceVolume { get; set; } = 1f;
            public VoiceStopType VoiceStopType { get; set; } = VoiceStopType.OnClick;
            public Dictionary<string, float> TaggedMasterVolumes { get; set; } = new Dictionary<string, float>();
        }

        public ConfigSaveData ToSaveData()
        {
            return data;
        }

        public void ReadSaveData(ConfigSaveData d)
        {
            if (d != null)
            {
                data = d;
            }
        }
    }
}
