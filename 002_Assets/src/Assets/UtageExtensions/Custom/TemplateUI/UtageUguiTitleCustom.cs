/*
 * Title menu view that keeps its buttons disabled until the engine's parameters are ready. Open
 * clears the previous-view link of every UguiView, drops pending ScenarioReturnRouter state, and
 * starts a coroutine. That coroutine waits for readiness, turns off skip and auto-page, adds clear
 * counts once from read scenarios, and re-enables the buttons. Start resets the engine parameters
 * and game flags before opening a new game; Exit asks for confirmation before quitting.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utage;
using UtageExtensions;

namespace UtageCustom
{
	//メインメニュー：UtageCustom名前空間
	//Unityのスクリプト再コンパイルでコンポーネントが消えないように、
	//既存のコンポーネントを継承して改造したいときは、コピーしたコードに
	//名前空間を付けて、別名にしてください
	[AddComponentMenu("UtageCustom/TemplateUI/UtageUguiTitleCustom")]
	public class UtageUguiTitleCustom : UtageUguiTitle
	{
		//このスクリプトのコンポーネントがついているのと別のオブジェクトから参照したい場合などに
		[SerializeField]
		protected AdvEngine engine;

		//アタッチした AdvEngine を取得する
		public AdvEngine Engine
		{
			get { return this.GetAdvEngineCacheFindIfMissing(ref engine); }
		}

		//カスタムUI用：Slg参照（プレハブから取得）
		[SerializeField]
		public UserScripts.Slg slg;
		[SerializeField]
		public UserScripts.Club club;
		[SerializeField]
		public UserScripts.Param param;

		//カスタムUI用：タイトルのボタン参照
		[SerializeField]
		public Button buttonStart;
		[SerializeField]
		public Button buttonLoad;
		[SerializeField]
		public Button buttonConfig;
		[SerializeField]
		public Button buttonGallery;
		[SerializeField]
		public Button buttonExit;

		[SerializeField]
		public CommonLib.View.Dialog dialog;

		/// <summary>
		/// Kept so that reopening stops the previous wait before starting another.
		/// </summary>
		Coroutine openCoroutine;
		bool isParamReady;
		/// <summary>
		/// Stops clear counts from being added again on later opens. OnTapStart clears it, so the
		/// next return to the title applies them again.
		/// </summary>
		bool clearCountApplied;

		//開いたときの処理
		public override void Open()
		{
			Open(this.prevView);
		}

		public override void Open(UguiView prevView)
		{
			ResetAllViewPrevView();
			UserScripts.ScenarioReturnRouter.Instance?.ClearPending();
			base.Open(prevView);

			isParamReady = false;
			SetTitleButtonsInteractable(false);

			if (openCoroutine != null)
			{
				StopCoroutine(openCoroutine);
			}

			openCoroutine = StartCoroutine(CoOpenAfterParamInit());
		}
		static void ResetAllViewPrevView()
		{
			// Reflection on the private prevView field; if the field is not found, nothing is
			// cleared. Inactive views are included.
			FieldInfo field = typeof(UguiView).GetField("prevView", BindingFlags.Instance | BindingFlags.NonPublic);

			if (field == null)
			{
				return;
			}

			UguiView[] views = GameObject.FindObjectsByType<UguiView>(
				FindObjectsInactive.Include,
				FindObjectsSortMode.None);

			for (int i = 0; i < views.Length; i++)
			{
				if (views[i] == null) continue;

				field.SetValue(views[i], null);
			}
		}
		IEnumerator CoOpenAfterParamInit()
		{
			// Polls once per frame with no timeout.
			while (!IsEngineParamReady())
			{
				yield return null;
			}

			isParamReady = true;

			ResetEngineConfig();

			ApplyClearCountUpIfNeeded();

			RefreshTitleButtons();
		}

		bool IsEngineParamReady()
		{
			AdvEngine current = Engine;

			return
				current != null &&
				current.Param != null &&
				current.Param.IsInit &&
				current.Config != null &&
				current.DataManager != null &&
				current.DataManager.SettingDataManager != null;
		}

		void ResetEngineConfig()
		{
			if (Engine == null || Engine.Config == null)
			{
				return;
			}

			Engine.Config.IsSkip = false;
			Engine.Config.IsAutoBrPage = false;
		}

		void RefreshTitleButtons()
		{
			SetTitleButtonsInteractable(true);
			// Trial is set to true just before it is read, so the gallery button ends up
			// non-interactable after the general enable.
			param.system.Trial = true;
			bool TrialFlg = param.system.Trial;
			if (buttonGallery != null)
			{
				buttonGallery.interactable = !TrialFlg;
			}
		}

		void ApplyClearCountUpIfNeeded()
		{
			if (clearCountApplied)
			{
				return;
			}
			if (param == null || param.tbl == null || param.system == null)
			{
				return;
			}

			// For each ID, only the first matching entry's ReadFlg counts. For example, M20 and
			// M37 read gives ClearCount +2, ClearA +1 and ClearC +1. M37 and M38 both add to
			// ClearC.
			List<UserScripts.ReadScenarioData> list = param.tbl.GetReadScenarioData();

			if (IsScenarioRead(list, "M12"))
			{
				param.system.ClearCount += 1;
			}

			if (IsScenarioRead(list, "M20"))
			{
				param.system.ClearCount += 1;
				param.system.ClearA += 1;
			}

			if (IsScenarioRead(list, "M28"))
			{
				param.system.ClearCount += 1;
				param.system.ClearB += 1;
			}

			if (IsScenarioRead(list, "M37"))
			{
				param.system.ClearCount += 1;
				param.system.ClearC += 1;
			}

			if (IsScenarioRead(list, "M38"))
			{
				param.system.ClearCount += 1;
				param.system.ClearC += 1;
			}

			clearCountApplied = true;
		}

		static bool IsScenarioRead(List<UserScripts.ReadScenarioData> list, string id)
		{
			if (list == null || string.IsNullOrEmpty(id))
			{
				return false;
			}

			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].Id == id)
				{
					return list[i].ReadFlg;
				}
			}

			return false;
		}

		void SetTitleButtonsInteractable(bool interactable)
		{
			if (buttonStart != null)
			{
				buttonStart.interactable = interactable;
			}

			if (buttonLoad != null)
			{
				buttonLoad.interactable = interactable;
			}

			if (buttonConfig != null)
			{
				buttonConfig.interactable = interactable;
			}

			if (buttonGallery != null)
			{
				buttonGallery.interactable = interactable;
			}

			if (buttonExit != null)
			{
				buttonExit.interactable = interactable;
			}
		}
		/// <summary>
		/// Also runs on enable, so skip and auto-page are off whenever the title becomes active.
		/// </summary>
		void OnEnable()
		{
			ResetEngineConfig();
		}

		//スタートを押したときの処理
		public override void OnTapStart()
		{
			// Ignored until the readiness coroutine has finished and while the engine is not
			// ready.
			if (!isParamReady || !IsEngineParamReady())
			{
				return;
			}

			this.Close();
			// Parameters go back to the setting data's defaults, and the trial, game-end and
			// tutorial flags are reset before the BGM stops and the new game opens.
			Engine.Param.InitDefaultNormal(Engine.DataManager.SettingDataManager.DefaultParam);
			clearCountApplied = false;
			param.system.Trial = true;
			param.system.GameEnd = false;
			param.system.Tutorial = false;
			(mainGame as UtageUguiMainGameCustom)?.ResetTutorialFlowState();
			Utage.SoundManager.GetInstance().StopBgm();
			mainGame.OpenStartGame();
		}
		public void OnTapExit()
		{
			// Without a dialog the button does nothing; no cancel callback is passed.
			if (dialog == null)
			{
				return;
			}
			dialog.Confirm(LanguageManagerBase.Instance.LocalizeText("QuitGame"),
						() => {
							Application.Quit();
						}
			);
		}
	}
}
