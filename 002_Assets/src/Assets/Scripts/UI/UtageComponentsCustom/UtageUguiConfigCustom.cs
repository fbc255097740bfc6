/*
 * Config screen built on the engine's config view. It stores the message window transparency
 * inverted, so that the slider shows opacity, and keeps a finish-count flag as the engine boolean
 * parameter "system_finish_count". LoadValues copies current settings into the controls with
 * isInit cleared, and the value setters return early whenever IsInit is false. Resetting to
 * defaults can go through a confirmation dialog. Close input and the back button either close the
 * view or go back to the previous view, depending on that view's name.
 */
using System.Linq;
using CommonLib.EventSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UserScripts;
using Utage;
using CommonLib.View;

namespace UtageCustom
{
	/// <summary>
	/// コンフィグ画面のカスタムクラス
	/// </summary>
	[AddComponentMenu("UtageCutom/TemplateUI/UtageUguiConfigCustom")]
	public class UtageUguiConfigCustom : UtageUguiConfig
	{
		public enum ScreenSizeType
		{
			FullScreen,
			HD_1920x1080,
			HD_1280x720,
		}
		[SerializeField] protected Toggle checkFinishCount =  null;
		[SerializeField] public Dialog dialogCustom =  null;
		[SerializeField] private InputDeviceHotkey inputDeviceHotkey =null;
		/// <summary>
		/// The slider value is inverted before storing. Example: a slider value of 0.3 stores a
		/// transparency of 0.7.
		/// </summary>
		public override float MessageWindowTransparency
		{
			set
			{
				if (!IsInit) return;
				Config.MessageWindowTransparency = 1.0f - value;
			}
		}

		/// <summary>
		/// The flag lives in the engine's parameters rather than in Config, so it is read and
		/// written by name.
		/// </summary>
		public virtual bool IsFinishCount
		{
			set
			{
				if (!IsInit) return;
				this.Engine.Param.SetParameterBoolean("system_finish_count", value);
			}
		}



		/// <summary>
		/// 変更前の設定値をロード
		/// </summary>
		protected override void LoadValues()
		{
			// Writes to the controls below happen with isInit false, so the IsInit-guarded setters
			// ignore the changes they trigger.
			isInit = false;

			if(checkFinishCount)
				checkFinishCount.isOn = this.Engine.Param.GetParameterBoolean("system_finish_count");

			if (checkFullscreen)
				checkFullscreen.isOn = this.Engine.ScreenResolution.IsFullScreen;

			if (checkMouseWheel)
				checkMouseWheel.isOn = Config.IsMouseWheelSendMessage;

			if (checkSkipUnread)
				checkSkipUnread.isOn = Config.IsSkipUnread;

			if (checkStopSkipInSelection)
				checkStopSkipInSelection.isOn = Config.IsStopSkipInSelection;

			if (checkHideMessageWindowOnPlyaingVoice)
				checkHideMessageWindowOnPlyaingVoice.isOn = Config.HideMessageWindowOnPlayingVoice;

			if (sliderMessageSpeed)
				sliderMessageSpeed.value = Config.MessageSpeed;

			if (sliderMessageSpeedRead)
				sliderMessageSpeedRead.value = Config.MessageSpeedRead;

			if (sliderAutoBrPageSpeed)
				sliderAutoBrPageSpeed.value = Config.AutoBrPageSpeed;

			// Inverse of the MessageWindowTransparency setter, turning the stored transparency
			// back into the slider value.
			if (sliderMessageWindowTransparency)
				sliderMessageWindowTransparency.value = 1.0f - Config.MessageWindowTransparency;

			if (sliderSoundMasterVolume)
				sliderSoundMasterVolume.value = Config.SoundMasterVolume;

			if (sliderBgmVolume)
				sliderBgmVolume.value = Config.BgmVolume;

			if (sliderSeVolume)
				sliderSeVolume.value = Config.SeVolume;

			if (sliderAmbienceVolume)
				sliderAmbienceVolume.value = Config.AmbienceVolume;

			if (sliderVoiceVolume)
				sliderVoiceVolume.value = Config.VoiceVolume;

			if (radioButtonsVoiceStopType)
				radioButtonsVoiceStopType.CurrentIndex = (int)Config.VoiceStopType;

			foreach (TagedMasterVolumSliders slider in tagedMasterVolumSliders)
			{
				// Entries with an empty tag or no slider are skipped, and a slider keeps its value
				// when the config has no volume for its tag.
				if (string.IsNullOrEmpty(slider.tag)) continue;
				if (slider.volumeSlider == null) continue;

				if (Config.TryGetTaggedMasterVolume(slider.tag, out float vol))
				{
					slider.volumeSlider.value = vol;
				}
			}

			//WebGLリリースでリリース対象外の表示物を非表示
			if (!UtageToolKit.IsPlatformStandAloneOrEditor())
			{
				if (checkFullscreen)
					checkFullscreen.gameObject.SetActive(false);//フルスクリーン
				if (checkFullscreenRoot)
					checkFullscreenRoot.gameObject.SetActive(false);//フルスクリーン

				var platform = Application.platform;
				if (platform != RuntimePlatform.WebGLPlayer)
				{
					if (checkMouseWheel)
						checkMouseWheel.gameObject.SetActive(false);//マウスホイールでメッセージ
					if (checkMouseWheelRoot)
						checkMouseWheelRoot.gameObject.SetActive(false);//マウスホイールでメッセージ
				}
			}

			// Listeners run before isInit is set back to true.
			OnLoadValues.Invoke();
			isInit = true;
		}

		//デフォルト値に初期化
		//Dialogが設定されてたら、確認ダイアログを表示
		public override void OnTapInitDefaultAll()
		{
			// Ignored until LoadValues has finished.
			if (!IsInit) return;

			if (dialogCustom != null)
			{
				// With a dialog, the reset runs only on confirmation, and cancelling does nothing.
				dialogCustom.Confirm(
					LanguageManagerBase.Instance.LocalizeText("UtageDialogMessageResetConfigConfirm"),
					ResetConfigToDefault, 
					()=> {
					});


			}
			else
			{
				ResetConfigToDefault();
			}
		}

		/// <summary>
		/// Restores the config defaults, sets the finish-count flag to true and reloads the
		/// controls so that they show the new values.
		/// </summary>
		private void ResetConfigToDefault()
		{
			Config.InitDefaultAll();
			this.Engine.Param.SetParameterBoolean("system_finish_count", true);
			LoadValues();
		}

		protected override void OnOpen()
        {
            base.OnOpen();
		}

		/// <summary>
		/// Each frame the hotkey component is enabled only while no confirmation dialog is shown.
		/// </summary>
		protected override void Update()
		{
			if (!IsInit) return;

			// Hotkeys stay active when no dialog is assigned.
			if (inputDeviceHotkey != null)
				inputDeviceHotkey.enabled = dialogCustom == null || !dialogCustom.gameObject.activeSelf;

			if (InputUtil.IsInputGuiClose())
				{
				//コンフィグを閉じたら、直後の戻るキー入力だけ抑止しておく
				if (this.Engine != null)
				{
					var uiManagerCustom = this.Engine.UiManager as AdvUguiManagerCustom;
					uiManagerCustom?.SuppressMessageInputAfterUiClose();
				}

				
				// A previous view whose name contains "Slg" or "Config" is not returned to; this
				// view closes instead. Otherwise the view goes back.
				if (prevView != null)
				{
					if (prevView.name.Contains("Slg") || prevView.name.Contains("Config"))
					{
						Close();
					}
					else
					{
						Back();
					}
				}
				else
				{
					Back();
				}
			}
		}

        /// <summary>
        /// Uses the same close-or-back rule as Update, but does not suppress the message input.
        /// </summary>
        public override void OnTapBack()
        {
			if (prevView != null)
			{
				if (prevView.name.Contains("Slg") || prevView.name.Contains("Config"))
				{
					Close();
				}
				else
				{
					Back();
				}
			}
			else
			{
				Back();
			}
		}
	}
}
