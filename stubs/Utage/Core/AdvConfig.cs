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

        public bool IsSkip { get; set; }
        public bool IsAutoBrPage { get; set; }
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

        // Master volumes per tag (e.g. character labels); 1 when not set.
        readonly Dictionary<string, float> taggedMasterVolumes = new Dictionary<string, float>();

        public bool TryGetTaggedMasterVolume(string tag, out float volume)
        {
            if (tag != null && taggedMasterVolumes.TryGetValue(tag, out volume))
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
            taggedMasterVolumes[tag] = Mathf.Clamp01(volume);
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
            IsMouseWheelSendMessage = true;
            IsSkipUnread = false;
            IsStopSkipInSelection = true;
            HideMessageWindowOnPlayingVoice = false;
            IsFullScreen = false;
            MessageSpeed = DefaultMessageSpeed;
            MessageSpeedRead = DefaultMessageSpeed;
            AutoBrPageSpeed = DefaultAutoBrPageSpeed;
            MessageWindowTransparency = 0f;
            SoundMasterVolume = 1f;
            BgmVolume = 1f;
            SeVolume = 1f;
            AmbienceVolume = 1f;
            VoiceVolume = 1f;
            VoiceStopType = VoiceStopType.OnClick;
            taggedMasterVolumes.Clear();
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
            public int VoiceStopType { get; set; }
            public Dictionary<string, float> TaggedMasterVolumes { get; set; } = new Dictionary<string, float>();
        }

        public ConfigSaveData ToSaveData()
        {
            return new ConfigSaveData
            {
                IsMouseWheelSendMessage = IsMouseWheelSendMessage,
                IsSkipUnread = IsSkipUnread,
                IsStopSkipInSelection = IsStopSkipInSelection,
                HideMessageWindowOnPlayingVoice = HideMessageWindowOnPlayingVoice,
                IsFullScreen = IsFullScreen,
                MessageSpeed = MessageSpeed,
                MessageSpeedRead = MessageSpeedRead,
                AutoBrPageSpeed = AutoBrPageSpeed,
                MessageWindowTransparency = MessageWindowTransparency,
                SoundMasterVolume = SoundMasterVolume,
                BgmVolume = BgmVolume,
                SeVolume = SeVolume,
                AmbienceVolume = AmbienceVolume,
                VoiceVolume = VoiceVolume,
                VoiceStopType = (int)VoiceStopType,
                TaggedMasterVolumes = new Dictionary<string, float>(taggedMasterVolumes),
            };
        }

        public void ReadSaveData(ConfigSaveData d)
        {
            if (d == null)
            {
                return;
            }
            IsMouseWheelSendMessage = d.IsMouseWheelSendMessage;
            IsSkipUnread = d.IsSkipUnread;
            IsStopSkipInSelection = d.IsStopSkipInSelection;
            HideMessageWindowOnPlayingVoice = d.HideMessageWindowOnPlayingVoice;
            IsFullScreen = d.IsFullScreen;
            MessageSpeed = d.MessageSpeed;
            MessageSpeedRead = d.MessageSpeedRead;
            AutoBrPageSpeed = d.AutoBrPageSpeed;
            MessageWindowTransparency = d.MessageWindowTransparency;
            SoundMasterVolume = d.SoundMasterVolume;
            BgmVolume = d.BgmVolume;
            SeVolume = d.SeVolume;
            AmbienceVolume = d.AmbienceVolume;
            VoiceVolume = d.VoiceVolume;
            VoiceStopType = (VoiceStopType)d.VoiceStopType;
            taggedMasterVolumes.Clear();
            if (d.TaggedMasterVolumes != null)
            {
                foreach (KeyValuePair<string, float> kv in d.TaggedMasterVolumes)
                {
                    taggedMasterVolumes[kv.Key] = kv.Value;
                }
            }
        }
    }
}
