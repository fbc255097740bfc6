/*
 * Shows a paged manual of sprites for one view name, opening only when the page table has pages
 * for that view and, unless the read flag is ignored, a trigger for it. The Show overloads compute
 * prologue state, decide whether to open, store currentView, the hotkey and any close callback,
 * flag the view's pages as read, hide the hotkey and then call Open. OnOpen blocks story input and
 * Build copies the view's pages into the list, starting at page one, while the shift taps move
 * currentIndex and RefreshVisible redraws the sprite, page numbers and button states. Closing
 * through Update or Back leads to OnClose, which restores input and the hotkey and runs the stored
 * callback once.
 */
using System;
using System.Collections.Generic;
using CommonLib;
using CommonLib.Manager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utage;
using UtageExtensions;
using GirlsClub;
using TMPro;
using UnityEngine.InputSystem;

namespace UserScripts
{
	/// <summary>
	/// マニュアル画面
	/// View 名で絞り込んだページを表示する
	/// 閉じる入力（戻る操作・右クリック）で閉じる
	/// ページ送りは左右シフトボタンのタップで行う
	/// </summary>
	public class Manual : UguiView
	{
		/// <summary>
		/// Engine reference resolved lazily through the Engine property below.
		/// </summary>
		[UnityEngine.SerializeField] protected AdvEngine engine;
		[UnityEngine.SerializeField] public Sound sound;
		/// <summary>
		/// Used for prologue detection and sprite loading; when it is null, prologue counts as
		/// false and sprites come from Resources directly.
		/// </summary>
		[UnityEngine.SerializeField] public Slg slg;
		/// <summary>
		/// Its tbl holds the manual page data and read flags; with no param or tbl, no view can
		/// show pages.
		/// </summary>
		[UnityEngine.SerializeField] public Param param;

		//! 画像置き場（Resources 配下）
		private const string ResourceFolder = "Manual";

		public virtual AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref this.engine);

		[HeaderAttribute("UI")]
		[SerializeField] protected Button shitLeftButton;
		[SerializeField] protected Button shitRightButton;
		[SerializeField] protected GameObject pageNumRoot;
		[SerializeField] protected TextMeshProUGUI pageNum;
		[SerializeField] protected TextMeshProUGUI pageNumAll;
		/// <summary>
		/// Receives the current page's sprite and is disabled whenever there is no page or the
		/// sprite failed to load.
		/// </summary>
		[SerializeField] protected Image pageRoot;

		// 表示対象の View 名
		private string currentView = "";
		// 現在ページ index
		private int currentIndex = 0;
		// 展開後に表示するページ一覧
		private readonly List<ManualData> pages = new List<ManualData>();
		// Manual 自身が開いたホットキー（Close 時に戻す）
		private GameObject hotkey;
		// 閉じたあとに実行する処理（章進行の再開など）
		private Action onClosedCallback;
		/// <summary>
		/// InputUtil.EnableInput as saved by BlockAdvInput, written back by UnblockAdvInput.
		/// </summary>
		private bool prevEnableInput = true;
		// 開閉時のマウスオーバー抑止時間（秒）
		[SerializeField] private float hoverSuppressSeconds = 0.18f;

		// 開いている間だけ進行入力を無効化する
		private bool advInputBlocked = false;

		/// <summary>
		/// 表示（通常の別画面と同じ。prevView で一方向に戻る）
		/// </summary>
		public void Show(UguiView prevView, GameObject hotkey = null)
		{
			// The previous view's GameObject name doubles as the manual view name; a null prevView
			// gives an empty name.
			Show(prevView != null ? prevView.name : "", prevView, hotkey);
		}

		/// <summary>
		/// 表示（View名指定）
		/// </summary>
		/// <param name="ignoreReadFlg">
		/// true のとき、既読ページも表示し、トリガー判定を省く
		/// </param>
		public void Show(string view, UguiView prevView = null, GameObject hotkey = null, bool ignoreReadFlg = false)
		{
			// Prologue is read once so the page query, trigger check and log all use the same
			// value.
			bool prologue = IsPrologue();
			// プロローグは表示済みフラグで絞らない
			bool ignoreReadFlgForQuery = ignoreReadFlg || prologue;
			// Without the ignore flag, every page must still be unread, so once a view's pages are
			// flagged read this check fails and later automatic calls stop opening it.
			bool canShow = ignoreReadFlgForQuery
				? HasAnyManualPages(view)
				: HasManualPages(view);

			// Only the explicit ignore flag skips the trigger check; prologue alone relaxes the
			// read check but still needs a trigger, so ShowFromButton needs nothing more than one
			// page.
			bool canShowAdvBlock = ignoreReadFlg
				|| (param != null && param.tbl != null && param.tbl.HasManualTrigger(view, prologue));
			bool shouldShow = canShow && canShowAdvBlock;
			LogManualDiagnostic(view, prologue, shouldShow, ignoreReadFlg || prologue);

			// 表示できるページがないなら開かない
			if (!shouldShow)
			{
				return;
			}

			// 章進行の再開用コールバックをクリア（別画面からの表示では引き継がれると、
			// 戻ったときに意図しない処理が走る）
			onClosedCallback = null;
			currentView = view;
			LogShow(view);
			// Pages are flagged read before Open, so a later call for the same view that does not
			// ignore the flag finds them read.
			MarkViewAllRead(view);
			this.hotkey = hotkey;
			// The hotkey stays hidden while the manual is open and OnClose shows it again.
			SetHotkeyActive(false);
			Open(prevView);
		}

		/// <summary>
		/// 呼び出しボタンの表示/非表示
		/// </summary>
		private void SetHotkeyActive(bool visible)
		{
			if (hotkey != null)
			{
				hotkey.gameObject.SetActive(visible);
			}
		}

		/// <summary>
		/// 章制御用。閉じたあとに onClosed を呼ぶ
		/// </summary>
		public void Show(UguiView prevView, GameObject hotkey, Action onClosed)
		{
			Show(prevView != null ? prevView.name : "", prevView, hotkey, onClosed);
		}

		/// <summary>
		/// 章制御用（View名指定。閉じたあとに onClosed を呼ぶ）
		/// </summary>
		public void Show(string view, UguiView prevView, GameObject hotkey, Action onClosed)
		{
			//! プロローグ中は既読ページも含めて判定する
			bool prologue = IsPrologue();
			// Unlike the other overload there is no ignore flag, so outside the prologue every
			// page must be unread and the trigger check is always required.
			bool canShow = prologue ? HasAnyManualPages(view) : HasManualPages(view);
			bool canShowAdvBlock = param != null && param.tbl != null && param.tbl.HasManualTrigger(view, prologue);
			bool shouldShow = canShow && canShowAdvBlock;
			LogManualDiagnostic(view, prologue, shouldShow, true);

			// ページがないならコールバックだけ呼んで抜ける
			if (!shouldShow)
			{
				// The callback runs at once so the chapter flow continues even when nothing is
				// shown, and the field is cleared so a stale callback cannot run on a later close.
				onClosedCallback = null;
				if (onClosed != null)
				{
					onClosed();
				}
				return;
			}

			// Kept until OnClose, which invokes and clears it.
			onClosedCallback = onClosed;
			currentView = view;
			LogShow(view);
			MarkViewAllRead(view);
			this.hotkey = hotkey;
			SetHotkeyActive(false);
			Open(prevView);
		}

		/// <summary>
		/// 指定Viewに表示対象のページがあるか
		/// 条件：ページが1件以上あり、全ページが未読（ReadFlg が false）のときだけ true＝表示する。
		/// 既読ページが1件でもあれば表示しない。
		/// </summary>
		private bool HasManualPages(string view)
		{
			if (param == null || param.tbl == null)
			{
				return false;
			}
			var list = param.tbl.GetManualData(view, IsPrologue());
			if (list == null || list.Count == 0)
			{
				return false;
			}
			foreach (var data in list)
			{
				if (data.ReadFlg)
				{
					//! 既読ページが1件でもあれば表示しない
					return false;
				}
			}
			//! 全ページ未読
			return true;
		}

		/// <summary>
		/// フラグ無視表示用。表示済みでもViewにページが1件でもあればtrue
		/// </summary>
		private bool HasAnyManualPages(string view)
		{
			if (param == null || param.tbl == null)
			{
				return false;
			}
			// Same query as HasManualPages, but read flags are ignored and any non-empty list
			// counts.
			var list = param.tbl.GetManualData(view, IsPrologue());
			return list != null && list.Count > 0;
		}

		/// <summary>
		/// Show 実行時に該当Viewの全ページを既読にする
		/// </summary>
		private void MarkViewAllRead(string view)
		{
			if (param == null || param.tbl == null)
			{
				return;
			}
			param.tbl.SetManualReadFlgByView(view, true, IsPrologue());
		}

		/// <summary>
		/// 本編 Prologue 中か
		/// </summary>
		private bool IsPrologue()
		{
			if (slg != null && slg.adv != null && slg.adv.mainGame != null)
			{
				return slg.adv.mainGame.IsTutorialFlowActive;
			}
			return false;
		}

		private void LogShow(string view)
		{
			int count = param != null && param.tbl != null
				? param.tbl.GetManualData(view, IsPrologue()).Count : 0;
			Debug.Log($"[Manual] Show view=\"{view}\" pages={count}");
		}

		/// <summary>
		/// 表示できない時の原因をシート行数で切り分ける
		/// </summary>
		private void LogManualDiagnostic(string view, bool prologue, bool canShow, bool ignoreRead)
		{
			// A value of -1 in the log means the table was missing or returned no list, as opposed
			// to 0 rows.
			int rows = -1;
			int unread = -1;
			if (param != null && param.tbl != null)
			{
				var list = param.tbl.GetManualData(view, prologue);
				if (list != null)
				{
					rows = list.Count;
					unread = 0;
					foreach (var d in list)
					{
						if (!d.ReadFlg)
						{
							unread++;
						}
					}
				}
			}
			Debug.Log($"[Manual][診断] view=\"{view}\" prologue={prologue} canShow={canShow} ignoreRead={ignoreRead} rows(絞込後)={rows} unread={unread}");
		}

		/// <summary>
		/// 選択中ボタンの選択とハイライトを解除する
		/// </summary>
		private void ClearButtonHighlight()
		{
			var es = EventSystem.current;
			if (es == null)
			{
				return;
			}
			var current = es.currentSelectedGameObject;
			// Deselecting alone can leave the hover look, so a pointer exit is also sent to the
			// previously selected control.
			es.SetSelectedGameObject(null);
			if (current != null)
			{
				var selectable = current.GetComponent<Selectable>();
				if (selectable != null)
				{
					selectable.OnPointerExit(new PointerEventData(es));
				}
			}
		}

		/// <summary>
		/// ボタンから表示（hotkey の Parent 連鎖から View 名を推定する）
		/// </summary>
		public void ShowFromButton(GameObject hotkey)
		{
			string viewName = ResolveManualViewName(hotkey);
			ClearButtonHighlight();
			// 「？」から開くときは、表示済みページも見られるようにする
			Show(viewName, null, hotkey, true);
		}

		/// <summary>
		/// hotkey の Parent を上にたどり、ページを持つ View 名を探す。
		/// 一致しなければ直上の Parent 名を返す。
		/// </summary>
		private string ResolveManualViewName(GameObject hotkey)
		{
			if (hotkey == null)
			{
				return "";
			}
			// The search starts at the hotkey's parent, not the hotkey itself.
			Transform parent = hotkey.transform.parent;
			if (parent == null)
			{
				return "";
			}
			// For a hotkey under A under B where only B has pages, this returns "B"; if no
			// ancestor has pages it returns "A".
			for (Transform t = parent; t != null; t = t.parent)
			{
				if (HasAnyManualPages(t.name))
				{
					return t.name;
				}
			}
			return parent.name;
		}

		/// <summary>
		/// ボタンから表示（View名指定なし。戻るは一方向）
		/// </summary>
		public void ShowFromButton()
		{
			// ボタンの選択ハイライトを消してから開く
			ClearButtonHighlight();

			// An empty view name with the read flag ignored opens only if the table has pages
			// under that empty name.
			Show("", null, null, true);
		}

		// View開いたタイミングで呼ばれる
		private void OnOpen()
		{
			// Input is blocked before the page list is built; the previous EnableInput value is
			// kept for OnClose.
			BlockAdvInput();
			UiHoverBlocker.SuppressForSeconds(hoverSuppressSeconds);
			Build();
		}

		// View閉じたタイミングで呼ばれる
		private void OnClose()
		{
			UnblockAdvInput();
			// 閉じる時もマウスオーバー音・ハイライトを抑止する
			UiHoverBlocker.SuppressForSeconds(hoverSuppressSeconds);
			// 開始時に隠した呼び出しボタンを戻す
			SetHotkeyActive(true);
			hotkey = null;
			// 閉じたあとの処理を実行する
			var callback = onClosedCallback;
			onClosedCallback = null;
			if (callback != null)
			{
				callback();
			}
		}

		/// <summary>
		/// 戻る（元の画面に戻す）
		/// </summary>
		public override void Back()
		{
			Close();
		}

		/// <summary>
		/// 閉じる入力で閉じる
		/// </summary>
		protected virtual void Update()
		{
			// Close input is only acted on while the view is fully opened.
			if (this.status == Status.Opened && IsCloseInput())
			{
				CommonLib.View.BackInputConsumeGuard.MarkConsumed();
				Close();
			}
		}

		/// <summary>
		/// 閉じる入力（入力デバイス上の戻る操作・右クリック）
		/// </summary>
		private bool IsCloseInput()
		{
			// Input Deviceの「戻る」設定
			if (InputUtil.IsInputGuiClose())
			{
				return true;
			}
			// 右クリック
			var mouse = Mouse.current;
			if (mouse != null && mouse.rightButton.wasPressedThisFrame)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// 進行入力を無効化する（元の状態を保存）
		/// </summary>
		private void BlockAdvInput()
		{
			// Without this guard a second call would save the already disabled value, and
			// unblocking would leave input off.
			if (advInputBlocked) return;
			prevEnableInput = InputUtil.EnableInput;
			InputUtil.EnableInput = false;
			advInputBlocked = true;
		}

		/// <summary>
		/// 進行入力を元の状態に戻す
		/// </summary>
		private void UnblockAdvInput()
		{
			// Restores only if this instance did the blocking, so input turned off elsewhere is
			// left alone.
			if (!advInputBlocked) return;
			InputUtil.EnableInput = prevEnableInput;
			advInputBlocked = false;
		}

		/// <summary>
		/// ページ構築
		/// </summary>
		private void Build()
		{
			// Every open starts at the first page and rebuilds the list from the table.
			currentIndex = 0;
			pages.Clear();
			if (param == null || param.tbl == null)
			{
				RefreshVisible();
				return;
			}
			var list = param.tbl.GetManualData(currentView, IsPrologue());
			if (list != null && list.Count > 0)
			{
				pages.AddRange(list);
			}
			RefreshVisible();
		}

		/// <summary>
		/// 表示更新
		/// </summary>
		private void RefreshVisible()
		{
			int count = pages.Count;
			// 念のため境界チェック
			if (currentIndex < 0) currentIndex = 0;
			// Clamps into range; with zero pages the index stays 0 and the empty branch below is
			// taken.
			if (count > 0 && currentIndex >= count) currentIndex = count - 1;

			if (pageRoot != null)
			{
				if (count > 0)
				{
					Sprite sprite = LoadSprite(pages[currentIndex]);
					pageRoot.sprite = sprite;
					// A failed load hides the image instead of showing a blank sprite.
					pageRoot.enabled = (sprite != null);
				}
				else
				{
					pageRoot.sprite = null;
					pageRoot.enabled = false;
				}
			}

			UpdatePageNum(count);
			UpdateShiftButtons(count);
		}

		/// <summary>
		/// 画像読み込み（Image 未指定なら Id を使う）
		/// </summary>
		private Sprite LoadSprite(ManualData data)
		{
			// Image is preferred and Id is the fallback; when both are empty the page shows no
			// image.
			string name = !string.IsNullOrEmpty(data.Image) ? data.Image : data.Id;
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			if (slg != null)
			{
				return slg.LoadSpriteSafe(name, ResourceFolder);
			}
			// フォールバック（slg 未配線時のみ）
			string path = "GirlsClub/Manual/" + name;
			var sprite = Resources.Load<Sprite>(path);
			if (sprite == null)
			{
				Debug.LogWarning("[Manual] Sprite not found: " + path);
			}
			return sprite;
		}

		/// <summary>
		/// ページ数表示
		/// </summary>
		private void UpdatePageNum(int count)
		{
			if (pageNumRoot != null)
			{
				pageNumRoot.SetActive(count > 0);
			}
			if (pageNum != null)
			{
				// Page numbers are 1-based: index 2 of 5 pages shows "3" and "5", while an empty
				// list shows "0" and "0".
				pageNum.text = count <= 0 ? "0" : (currentIndex + 1).ToString();
			}
			if (pageNumAll != null)
			{
				pageNumAll.text = count.ToString();
			}
		}

		/// <summary>
		/// シフトボタンの有効/無効
		/// </summary>
		private void UpdateShiftButtons(int count)
		{
			// For 3 pages, index 0 enables only right, index 2 only left, and a single page
			// disables both.
			bool canLeft = count > 0 && currentIndex > 0;
			bool canRight = count > 0 && currentIndex < count - 1;
			if (shitLeftButton != null)
			{
				shitLeftButton.interactable = canLeft;
			}
			if (shitRightButton != null)
			{
				shitRightButton.interactable = canRight;
			}
		}

		/// <summary>
		/// シフト左: 前のページへ
		/// </summary>
		public void OnTapShiftLeft()
		{
			if (pages.Count <= 0) return;
			// At the first page the index is kept and only the buttons are refreshed.
			if (currentIndex <= 0)
			{
				UpdateShiftButtons(pages.Count);
				return;
			}
			currentIndex--;
			RefreshVisible();
		}

		/// <summary>
		/// シフト右: 次のページへ
		/// </summary>
		public void OnTapShiftRight()
		{
			if (pages.Count <= 0) return;
			// At the last page the index is kept and only the buttons are refreshed.
			if (currentIndex >= pages.Count - 1)
			{
				UpdateShiftButtons(pages.Count);
				return;
			}
			currentIndex++;
			RefreshVisible();
		}
	}
}
