// Stand-in for Utage's UtageUguiConfig: the config view; loads AdvConfig into its toggles/sliders and writes their changes back.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UtageExtensions;

namespace Utage
{
    public class UtageUguiConfig : UguiView
    {
        [Serializable]
        public class TagedMasterVolumSliders
        {
            public string tag = "";
            public Slider volumeSlider;
        }

        [SerializeField]
        protected AdvEngine engine;

        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);

        public AdvConfig Config => Engine != null ? Engine.Config : null;

        [SerializeField] protected Toggle checkFullscreen;
        [SerializeField] protected GameObject checkFullscreenRoot;
        [SerializeField] protected Toggle checkMouseWheel;
        [SerializeField] protected GameObject checkMouseWheelRoot;
        [SerializeField] protected Toggle checkSkipUnread;
        [SerializeField] protected Toggle checkStopSkipInSelection;
        [SerializeField] protected Toggle checkHideMessageWindowOnPlyaingVoice;

        [SerializeField] protected Slider sliderMessageSpeed;
        [SerializeField] protected Slider sliderMessageSpeedRead;
        [SerializeField] protected Slider sliderAutoBrPageSpeed;
        [SerializeField] protected Slider sliderMessageWindowTransparency;
        [SerializeField] protected Slider sliderSoundMasterVolume;
        [SerializeField] protected Slider sliderBgmVolume;
        [SerializeField] protected Slider sliderSeVolume;
        [SerializeField] protected Slider sliderAmbienceVolume;
        [SerializeField] protected Slider sliderVoiceVolume;

        [SerializeField] protected UguiToggleGroupIndexed radioButtonsVoiceStopType;

        [SerializeField] protected List<TagedMasterVolumSliders> tagedMasterVolumSliders = new List<TagedMasterVolumSliders>();

        public UnityEvent OnLoadValues = new UnityEvent();

        protected bool isInit;
        bool listenersAdded;

        public bool IsInit => isInit;

        // Called through SendMessage("OnOpen") when the view opens.
        protected virtual void OnOpen()
        {
            isInit = false;
            AddListeners();
            StartCoroutine(CoWaitOpen());
        }

        IEnumerator CoWaitOpen()
        {
            while (Engine == null || Engine.IsWaitBootLoading)
            {
                yield return null;
            }
            LoadValues();
        }

        // Copy AdvConfig into the controls (changes made while isInit is false are not written back).
        protected virtual void LoadValues()
        {
            isInit = false;
            if (checkFullscreen) checkFullscreen.isOn = Engine.ScreenResolution.IsFullScreen;
            if (checkMouseWheel) checkMouseWheel.isOn = Config.IsMouseWheelSendMessage;
            if (checkSkipUnread) checkSkipUnread.isOn = Config.IsSkipUnread;
            if (checkStopSkipInSelection) checkStopSkipInSelection.isOn = Config.IsStopSkipInSelection;
            if (checkHideMessageWindowOnPlyaingVoice) checkHideMessageWindowOnPlyaingVoice.isOn = Config.HideMessageWindowOnPlayingVoice;
            if (sliderMessageSpeed) sliderMessageSpeed.value = Config.MessageSpeed;
            if (sliderMessageSpeedRead) sliderMessageSpeedRead.value = Config.MessageSpeedRead;
            if (sliderAutoBrPageSpeed) sliderAutoBrPageSpeed.value = Config.AutoBrPageSpeed;
            if (sliderMessageWindowTransparency) sliderMessageWindowTransparency.value = Config.MessageWindowTransparency;
            if (sliderSoundMasterVolume) sliderSoundMasterVolume.value = Config.SoundMasterVolume;
            if (sliderBgmVolume) sliderBgmVolume.value = Config.BgmVolume;
            if (sliderSeVolume) sliderSeVolume.value = Config.SeVolume;
            if (sliderAmbienceVolume) sliderAmbienceVolume.value = Config.AmbienceVolume;
            if (sliderVoiceVolume) sliderVoiceVolume.value = Config.VoiceVolume;
            if (radioButtonsVoiceStopType) radioButtonsVoiceStopType.CurrentIndex = (int)Config.VoiceStopType;
            foreach (TagedMasterVolumSliders slider in tagedMasterVolumSliders)
            {
                if (string.IsNullOrEmpty(slider.tag) || slider.volumeSlider == null) continue;
                if (Config.TryGetTaggedMasterVolume(slider.tag, out float volume))
                {
                    slider.volumeSlider.value = volume;
                }
            }
            OnLoadValues.Invoke();
            isInit = true;
        }

        void AddListeners()
        {
            if (listenersAdded)
            {
                return;
            }
            listenersAdded = true;
            if (checkFullscreen) checkFullscreen.onValueChanged.AddListener(x => IsFullScreen = x);
            if (checkMouseWheel) checkMouseWheel.onValueChanged.AddListener(x => IsMouseWheel = x);
            if (checkSkipUnread) checkSkipUnread.onValueChanged.AddListener(x => IsSkipUnread = x);
            if (checkStopSkipInSelection) checkStopSkipInSelection.onValueChanged.AddListener(x => IsStopSkipInSelection = x);
            if (checkHideMessageWindowOnPlyaingVoice) checkHideMessageWindowOnPlyaingVoice.onValueChanged.AddListener(x => HideMessageWindowOnPlayingVoice = x);
            if (sliderMessageSpeed) sliderMessageSpeed.onValueChanged.AddListener(x => MessageSpeed = x);
            if (sliderMessageSpeedRead) sliderMessageSpeedRead.onValueChanged.AddListener(x => MessageSpeedRead = x);
            if (sliderAutoBrPageSpeed) sliderAutoBrPageSpeed.onValueChanged.AddListener(x => AutoBrPageSpeed = x);
            if (sliderMessageWindowTransparency) sliderMessageWindowTransparency.onValueChanged.AddListener(x => MessageWindowTransparency = x);
            if (sliderSoundMasterVolume) sliderSoundMasterVolume.onValueChanged.AddListener(x => SoundMasterVolume = x);
            if (sliderBgmVolume) sliderBgmVolume.onValueChanged.AddListener(x => BgmVolume = x);
            if (sliderSeVolume) sliderSeVolume.onValueChanged.AddListener(x => SeVolume = x);
            if (sliderAmbienceVolume) sliderAmbienceVolume.onValueChanged.AddListener(x => AmbienceVolume = x);
            if (sliderVoiceVolume) sliderVoiceVolume.onValueChanged.AddListener(x => VoiceVolume = x);
            if (radioButtonsVoiceStopType) radioButtonsVoiceStopType.OnValueChanged.AddListener(x => VoiceStopType = x);
            foreach (TagedMasterVolumSliders slider in tagedMasterVolumSliders)
            {
                if (string.IsNullOrEmpty(slider.tag) || slider.volumeSlider == null) continue;
                string tag = slider.tag;
                slider.volumeSlider.onValueChanged.AddListener(x =>
                {
                    if (isInit) Config.SetTaggedMasterVolume(tag, x);
                });
            }
        }

        public virtual bool IsFullScreen { set { if (isInit) Engine.ScreenResolution.IsFullScreen = value; } }
        public virtual bool IsMouseWheel { set { if (isInit) Config.IsMouseWheelSendMessage = value; } }
        public virtual bool IsSkipUnread { set { if (isInit) Config.IsSkipUnread = value; } }
        public virtual bool IsStopSkipInSelection { set { if (isInit) Config.IsStopSkipInSelection = value; } }
        public virtual bool HideMessageWindowOnPlayingVoice { set { if (isInit) Config.HideMessageWindowOnPlayingVoice = value; } }
        public virtual float MessageSpeed { set { if (isInit) Config.MessageSpeed = value; } }
        public virtual float MessageSpeedRead { set { if (isInit) Config.MessageSpeedRead = value; } }
        public virtual float AutoBrPageSpeed { set { if (isInit) Config.AutoBrPageSpeed = value; } }
        public virtual float MessageWindowTransparency { set { if (isInit) Config.MessageWindowTransparency = value; } }
        public virtual float SoundMasterVolume { set { if (isInit) Config.SoundMasterVolume = value; } }
        public virtual float BgmVolume { set { if (isInit) Config.BgmVolume = value; } }
        public virtual float SeVolume { set { if (isInit) Config.SeVolume = value; } }
        public virtual float AmbienceVolume { set { if (isInit) Config.AmbienceVolume = value; } }
        public virtual float VoiceVolume { set { if (isInit) Config.VoiceVolume = value; } }
        public virtual int VoiceStopType { set { if (isInit) Config.VoiceStopType = (Utage.VoiceStopType)value; } }

        // Reset every setting to its default and reload the controls.
        public virtual void OnTapInitDefaultAll()
        {
            if (!isInit)
            {
                return;
            }
            Config.InitDefaultAll();
            LoadValues();
        }

        protected virtual void Update()
        {
            if (!isInit)
            {
                return;
            }
            if (InputUtil.IsInputGuiClose())
            {
                Back();
            }
        }
    }
}
