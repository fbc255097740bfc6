/*
 * Extends the save/load view with a confirmation dialog before overwriting a filled slot or
 * loading, and with a step after loading that rebuilds the Slg screens. While the dialog is
 * showing, the hotkey component is switched off each frame. Closing goes through Close instead of
 * Back when the previous view's name contains "Slg". A load runs as a coroutine guarded by
 * isLoadingSaveData: it starts the load, waits for the engine, reopens SlgMain, forces the Slg
 * background visible, and only then closes this view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;
using Utage;
using TMPro;
using CommonLib.EventSystem;

namespace UtageCustom
{
	//セーブ・ロード画面：UtageCustom名前空間
	[AddComponentMenu("UtageCustom/TemplateUI/UtageUguiSaveLoadCustom")]
	public class UtageUguiSaveLoadCustom : UtageUguiSaveLoad
	{
		[SerializeField]
		public CommonLib.View.Dialog dialogCustom;
		[SerializeField]
		public InputDeviceHotkey inputDeviceHotkey;
		bool isLoadingSaveData = false;

		protected override void Update()
		{
			if (inputDeviceHotkey != null && dialogCustom != null)
			{
				inputDeviceHotkey.enabled = !dialogCustom.gameObject.activeSelf;
			}

			//ウィンドウを閉じる。BackKeyと画面外のCancel
			if (InputUtil.IsInputGuiClose())
			{
				if (Engine != null && Engine.UiManager is AdvUguiManagerCustom)
				{
					((AdvUguiManagerCustom)(Engine.UiManager)).SuppressMessageInputAfterUiClose();
				}

				if( prevView != null && prevView.name.Contains("Slg") )
				{
					Close();
					return;
				}

				Back();
			}
		}

		//キャンセル(スワイプ左)のイベント
		public override void OnTapBack()
		{
			if( prevView != null && prevView.name.Contains("Slg") )
			{
				Close();
				return;
			}
			Back();
		}

		///アイテムを押したときのイベント
		public override void OnTap(UtageUguiSaveLoadItem item)
		{
			if (item == null || item.Data == null) return;
			if (isSave)
			{
				// Only overwriting a filled slot asks for confirmation. An empty slot, or a
				// missing dialog, saves at once.
				if (item.Data.IsSaved)
				{
					if (dialogCustom != null)
					{
						dialogCustom.Confirm(
							LanguageManagerBase.Instance.LocalizeText("UtageDialogMessageSaveConfirm"),
							() =>
							{
								Engine.WriteSaveData(item.Data);
								item.Refresh(true);
							},
							() => { });
					}
					else
					{
						Engine.WriteSaveData(item.Data);
						item.Refresh(true);
					}
				}
				else
				{
					Engine.WriteSaveData(item.Data);
					item.Refresh(true);
				}
			}
			else
			{
				//Loadは、中身があるときだけ押せる
				if (!item.Data.IsSaved) return;
				if (dialogCustom != null)
				{
					dialogCustom.Confirm(
						LanguageManagerBase.Instance.LocalizeText("UtageDialogMessageLoadConfirm"),
						() =>
						{
							Debug.Log($"[SaveLoad] Load clicked. isLoadingSaveData={isLoadingSaveData}");
							// The check sits inside the confirm callback, so a second confirmation
							// while a load is still running is ignored.
							if (isLoadingSaveData) return;
							StartCoroutine(CoLoadSaveDataAndRefreshSlgMain(item));
						},
						() => { });
				}
				else
				{
					Debug.Log($"[SaveLoad] Load clicked. isLoadingSaveData={isLoadingSaveData}");
					if (isLoadingSaveData) return;
					StartCoroutine(CoLoadSaveDataAndRefreshSlgMain(item));
				}
			}
		}

		void OnEnable()
		{
			// Coroutines stop when the object is deactivated. Without this reset, a load
			// interrupted that way would leave the flag true and block every later load.
			isLoadingSaveData = false;
		}

		IEnumerator CoLoadSaveDataAndRefreshSlgMain(UtageUguiSaveLoadItem item)
		{
			isLoadingSaveData = true;

			if (item == null || item.Data == null)
			{
				isLoadingSaveData = false;
				yield break;
			}

			//セーブデータをロード(非同期)
			mainGame.OpenLoadGame(item.Data);

			//ロード中演出
			if (waitTimeOnLoad > 0)
			{
				yield return StartCoroutine(CoWaitOnLoad(item));
			}

			//ロード完了待ち
			while (Engine != null && (Engine.IsWaitBootLoading || Engine.IsLoading))
			{
				yield return null;
			}

			yield return null;
			yield return null;

			//View状態を先に整える
			yield return StartCoroutine(CoReopenSlgMain());

			isLoadingSaveData = false;
			yield return null;

			//セーブロード画面を閉じる
			Close();
		}

		IEnumerator CoReopenSlgMain()
		{
			// The searches include inactive objects, since SlgMain may be hidden at this point.
			UserScripts.Slg slg = FindFirstObjectByType<UserScripts.Slg>(FindObjectsInactive.Include);
			UserScripts.SlgMain slgMain = FindFirstObjectByType<UserScripts.SlgMain>(FindObjectsInactive.Include);

			if (slg == null || slgMain == null)
			{
				Debug.LogWarning("[SaveLoad] Slg or SlgMain not found.");
				yield break;
			}

			// The background is reapplied after the close step, after Open, and two frames later,
			// so it ends up shown whatever those steps did to it before UpdateUi runs.
			RestoreSlgBg(slg);

			//今開いているSlgMainを閉じる
			if (slgMain.gameObject.activeInHierarchy)
			{
				slgMain.CloseMainOnly();
				yield return null;
			}

			RestoreSlgBg(slg);

			//復元済みSlgMainを開く
			slgMain.Open();

			yield return null;
			yield return null;

			RestoreSlgBg(slg);

			//最後にUIを整える
			slgMain.UpdateUi();
		}

		/// <summary>
		/// Activates the background and every CanvasGroup under it, including inactive ones, making
		/// each fully opaque, interactive and raycast-blocking; then enables bgImage.
		/// </summary>
		void RestoreSlgBg(UserScripts.Slg slg)
		{
			if (slg == null) return;
			if (slg.bg == null) return;

			slg.bg.gameObject.SetActive(true);

			CanvasGroup[] groups =
				slg.bg.GetComponentsInChildren<CanvasGroup>(true);

			foreach (CanvasGroup group in groups)
			{
				group.gameObject.SetActive(true);
				group.alpha = 1;
				group.interactable = true;
				group.blocksRaycasts = true;
			}

			if (slg.bg.bgImage != null)
			{
				slg.bg.bgImage.gameObject.SetActive(true);
				slg.bg.bgImage.enabled = true;
			}
		}
	}
}
