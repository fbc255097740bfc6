/*
 * Lists the gifts the selected heroine can receive as paged prefab rows, and carries out giving
 * one. Each enable reloads the item table and spawns one row per item that has stock, passes the
 * "ClubPresent" condition and matches the selected heroine or "All"; GetAvailablePresentCount
 * counts by the same rules without spawning rows. ShowPage turns on only the current page's rows
 * and sets the shift buttons. Update moves between pages when left or right is pressed on a page's
 * first or last row. Tapping a row consumes one of that item, applies its results and closes the
 * view. It then jumps to a qualifying map event, or else to the item's scenario, or else to
 * "ClubPresent". A "Main" return reopens the club main menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utage;
using CommonLib.Manager;
using CommonLib.EventSystem;
using UnityEngine.InputSystem;
using UtageCustom;

namespace UserScripts
{
	// ClubメインからPushするシナリオで使う送り物選択画面コントローラー（ページ対応版）
	public class ClubPresent : UguiView, IScenarioReturnReceiver
	{
		[Header("Ref")]
		[SerializeField] public Adv adv;
		[SerializeField] public Slg slg;
		[SerializeField] public Club club;
		[SerializeField] public Param param;    //基幹パラメータ
		[SerializeField] public Sound sound;    //サウンド

		[Header("UI")]
		[SerializeField] public GameObject content;         //項目生成親
		[SerializeField] public GameObject itemPrefub;      //項目生成インスタンス

		/// <summary>
		/// OnEnable raises values of zero or less to 1, so the page arithmetic never divides by
		/// zero.
		/// </summary>
		[Header("UI - Page")]
		[SerializeField] private int pageItemNum = 5;       //1ページあたりの表示数（デフォルト5）

		// 内部データ
		private List<ItemData> presentList = new List<ItemData>();
		/// <summary>
		/// Holds only the rows that passed the filters, in table order; page p covers indices p *
		/// pageItemNum up to pageItemNum entries.
		/// </summary>
		private readonly List<GameObject> spawnedItems = new List<GameObject>();
		/// <summary>
		/// Both TrySelectItem and a selection change seen in HandleItemEdgeShiftInput set this, so
		/// the arrow press that moved focus onto an edge row does not also turn the page.
		/// </summary>
		private int selectedChangedFrame = -1;  //同フレーム中に発生したページシフト端検出を抑止する
		[SerializeField]public AdvUguiManagerCustom advUguiManager;
		[SerializeField] public GameObject hotkey;  // マニュアル用
		/// <summary>
		/// UpdateShiftButtonState makes shiftLeft interactable only when currentPage &gt; 0, and
		/// shiftRight only before the last page.
		/// </summary>
		[SerializeField] public Button shiftLeft;     // ページ進む
		[SerializeField] public Button shiftRight;    // ページ戻る
		/// <summary>
		/// Zero-based; ShowPage clamps it into 0..totalPages-1, and both are 0 when no rows exist.
		/// </summary>
		private int currentPage;
		private int totalPages;
		[SerializeField] public InputActionManager inputActionManager;
		private Coroutine shiftButtonRefreshCoroutine;
		private GameObject lastSelectedItem;

		public bool HasAvailablePresents()
		{
			return GetAvailablePresentCount() > 0;
		}

		/// <summary>
		/// Returns 0 when any needed reference or the table is missing, so callers can check
		/// availability before the view is opened.
		/// </summary>
		public int GetAvailablePresentCount()
		{
			if (slg == null || param == null || param.tbl == null || param.club == null)
			{
				return 0;
			}

			List<ItemData> source = param.tbl.GetClubPresentItemData();
			if (source == null)
			{
				return 0;
			}

			int count = 0;
			for (int i = 0; i < source.Count; i++)
			{
				ItemData data = source[i];
				bool hasStock = data.Num >= 1;
				bool condOk = slg.EvalCond<ItemData>(data, "ClubPresent", true);
				// A row tagged "All" matches every heroine.
				bool heroineOk = (data.Heroine == param.club.SelectHeroine || data.Heroine == "All");

				if (hasStock && condOk && heroineOk)
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// フレーム毎の更新（ページ画像送り等）
		/// </summary>
		protected virtual void Update()
		{
			//ポーズ中はいかなる入力も受け付けない
			if (slg != null && slg.manual != null && slg.manual.isActiveAndEnabled)
			{
				return;
			}

			// Normally, it is preferable to back with a cancel button, but for compatibility reasons, 
			if (InputUtil.IsInputGuiClose())
			{
				// Back hides the club status, calls the base Back, then resets the status position
				// and shows it again.
				Back();
			}

			HandleItemEdgeShiftInput();
		}

		/// <summary>
		/// Paging by arrows needs more than one page and a selection that has stayed the same since
		/// an earlier frame. The first frame of a new selection only records it. Example with 12
		/// rows at 5 per page: page 2 starts at 10 and ends at min(15,12)-1 = 11. Left on the first
		/// row of a later page goes back one page and selects that page's last usable row. Right on
		/// the last row of an earlier page goes forward one page and selects its first usable row.
		/// </summary>
		private void HandleItemEdgeShiftInput()
		{
			if (EventSystem.current == null)
			{
				return;
			}

			if (totalPages <= 1)
			{
				return;
			}

			GameObject current = EventSystem.current.currentSelectedGameObject;
			if (current == null)
			{
				return;
			}

			if (lastSelectedItem != current)
			{
				lastSelectedItem = current;
				selectedChangedFrame = Time.frameCount;
				return;
			}

			//選択項目が変わった直後のフレームは検知しない
			if (selectedChangedFrame == Time.frameCount)
			{
				return;
			}

			int start = currentPage * pageItemNum;
			// This end index is inclusive, unlike the exclusive end used in
			// SelectItemInCurrentPage and ShowPage.
			int end = Mathf.Min(start + pageItemNum, spawnedItems.Count) - 1;
			// Skips the check when currentPage points past the spawned rows.
			if (start < 0 || end < start)
			{
				return;
			}

			GameObject firstInPage = spawnedItems[start];
			GameObject lastInPage = spawnedItems[end];

			if (IsLeftPressedThisFrame())
			{
				// This return also skips the right-arrow check for this frame.
				if (currentPage <= 0)
				{
					return;
				}

				if (IsSelectedItem(current, firstInPage))
				{
					OnTapShiftLeft();
					// OnTapShiftLeft has already lowered currentPage, so this picks from the newly
					// shown page.
					SelectLastItemCurrentPage();
				}
			}

			if (IsRightPressedThisFrame())
			{
				if (currentPage >= totalPages - 1)
				{
					return;
				}

				if (IsSelectedItem(current, lastInPage))
				{
					OnTapShiftRight();
					SelectFirstItemCurrentPage();
				}
			}
		}

		private bool IsLeftPressedThisFrame()
		{
			bool keyboard = Keyboard.current != null && Keyboard.current.leftArrowKey.wasPressedThisFrame;
			bool gamepad = Gamepad.current != null && Gamepad.current.dpad.left.wasPressedThisFrame;
			return keyboard || gamepad;
		}

		private bool IsRightPressedThisFrame()
		{
			bool keyboard = Keyboard.current != null && Keyboard.current.rightArrowKey.wasPressedThisFrame;
			bool gamepad = Gamepad.current != null && Gamepad.current.dpad.right.wasPressedThisFrame;
			return keyboard || gamepad;
		}

		/// <summary>
		/// A row counts as selected when focus is on its root or on any object beneath it, such as
		/// a nested button.
		/// </summary>
		private bool IsSelectedItem(GameObject selected, GameObject itemRoot)
		{
			if (selected == null || itemRoot == null)
			{
				return false;
			}

			if (selected == itemRoot)
			{
				return true;
			}

			return selected.transform.IsChildOf(itemRoot.transform);
		}

		private void SelectFirstItemCurrentPage()
		{
			SelectItemInCurrentPage(true);
		}

		private void SelectLastItemCurrentPage()
		{
			SelectItemInCurrentPage(false);
		}

		/// <summary>
		/// Scans the current page forward from its start or backward from its end. It stops at the
		/// first row whose Button is interactable. If none qualifies, the selection stays as it
		/// was.
		/// </summary>
		private void SelectItemInCurrentPage(bool first)
		{
			if (EventSystem.current == null)
			{
				return;
			}

			int start = currentPage * pageItemNum;
			int end = Mathf.Min(start + pageItemNum, spawnedItems.Count);
			if (first)
			{
				for (int i = start; i < end; i++)
				{
					if (TrySelectItem(spawnedItems[i]))
					{
						return;
					}
				}

				return;
			}

			for (int i = end - 1; i >= start; i--)
			{
				if (TrySelectItem(spawnedItems[i]))
				{
					return;
				}
			}
		}

		/// <summary>
		/// Uses the Button on the row root, or else the first Button among its children, inactive
		/// ones included. Recording the selection here keeps the edge-paging logic from treating
		/// this programmatic change as a user move.
		/// </summary>
		private bool TrySelectItem(GameObject itemRoot)
		{
			if (itemRoot == null)
			{
				return false;
			}

			Button button = itemRoot.GetComponent<Button>();
			if (button == null)
			{
				button = itemRoot.GetComponentInChildren<Button>(true);
			}

			if (button == null)
			{
				return false;
			}

			if (!button.interactable)
			{
				return false;
			}

			EventSystem.current.SetSelectedGameObject(button.gameObject);
			lastSelectedItem = button.gameObject;
			selectedChangedFrame = Time.frameCount;
			return true;
		}

		/// <summary>
		/// アクティブ時処理（アイテム生成＆初期ページ表示）
		/// </summary>
		private void OnEnable()
		{
			// The view is rebuilt on every enable, so it returns early and builds nothing without
			// slg.
			if (slg == null)
			{
				return;
			}

			// ヘルプボタン表示も、クラブの操作状態も共通化
			ClubHelpButton.Apply(this, param, slg);

			// ステータス表示（ここはClub専用）
			if (club != null && club.status != null)
			{
				// The status panel is moved up by 120 only outside the tutorial; Back later sets
				// it to 0.
				if (param == null || param.system == null || !param.system.Tutorial)
				{
					club.status.SetTop(120f);
				}
				club.status.Show();
			}

			// Reloading the list on each enable picks up stock counts changed by an earlier gift.
			presentList = param.tbl != null ? param.tbl.GetClubPresentItemData() : new List<ItemData>();
			if (pageItemNum <= 0)
			{
				pageItemNum = 1;
			}

			// The order matters. Rows are cleared before building so spawnedItems holds only new
			// rows. Pages are counted before ShowPage. ShowPage activates page 0's rows before
			// SelectFirstItemCurrentPage focuses one.
			ClearContent();
			BuildItems();
			RecalculateTotalPages();
			currentPage = 0;
			lastSelectedItem = null;
			selectedChangedFrame = -1;
			ShowPage(currentPage);
			SelectFirstItemCurrentPage();

			if (sound != null) sound.se.PlayByKey("MenuOpen");

			//マニュアルボタンを表示
			slg.manual.Show(this, hotkey);
		}

		/// <summary>
		/// 左ボタンタップ時（ページ戻る）
		/// </summary>
		public void OnTapShiftLeft()
		{
			// Ignored when there are no pages or already on the first page; the sound plays only
			// when the page actually changes.
			if (totalPages <= 0)
			{
				return;
			}

			if (currentPage <= 0)
			{
				return;
			}

			if (sound != null) sound.se.PlayByKey("MenuShift");
			currentPage--;
			ShowPage(currentPage);
		}

		/// <summary>
		/// 右ボタンタップ時（ページ送り）
		/// </summary>
		public void OnTapShiftRight()
		{
			// Ignored when there are no pages or already on the last page.
			if (totalPages <= 0)
			{
				return;
			}

			if (currentPage >= totalPages - 1)
			{
				return;
			}

			if (sound != null) sound.se.PlayByKey("MenuShift");
			currentPage++;
			ShowPage(currentPage);
		}

		/// <summary>
		/// 生成済み項目の破棄
		/// </summary>
		private void ClearContent()
		{
			// The list is emptied even when content is unset. In play mode Destroy takes effect
			// later in the frame, and outside play mode DestroyImmediate is used. Walking children
			// from the end keeps indices valid as they are removed.
			spawnedItems.Clear();
			if (content == null)
			{
				return;
			}

			for (int i = content.transform.childCount - 1; i >= 0; i--)
			{
				Transform child = content.transform.GetChild(i);
				if (Application.isPlaying)
				{
					UnityEngine.Object.Destroy(child.gameObject);
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(child.gameObject);
				}
			}
		}

		/// <summary>
		/// アイテム自動生成処理
		/// </summary>
		private void BuildItems()
		{
			// ClubパラメーターとSlgオブジェクト未対面は処理破棄
			if (slg == null || param.club == null)
			{
				return;
			}

			//項目生成親とアイテム生成インスタンスがない場合は処理破棄
			if (content == null || itemPrefub == null)
			{
				return;
			}

			//アイテムリストがない場合は処理破棄
			if (presentList == null)
			{
				return;
			}

			// Applies, in order, the same stock, condition and heroine filters as
			// GetAvailablePresentCount, keeping table order.
			for (int i = 0; i < presentList.Count; i++)
			{
				ItemData data = presentList[i];

				// Debug: Log P15 check
				if (data.Id == "P15")
				{
					UnityEngine.Debug.Log($"[ClubPresent] P15 Check: Num={data.Num}, Heroine={data.Heroine}, SelectHeroine={param.club.SelectHeroine}, Cond={slg.EvalCond<ItemData>(data, "ClubPresent", true)}");
				}

				// 所持数チェック
				if (data.Num < 1)
				{
					continue;
				}

				//Cond（状態条件）チェック
				if (!slg.EvalCond<ItemData>(data, "ClubPresent", true))
				{
					continue;
				}

				// Heroine属性条件チェック
				if (data.Heroine != param.club.SelectHeroine && data.Heroine != "All")
				{
					continue;
				}

				//項目インスタンス作成
				GameObject obj = UnityEngine.Object.Instantiate(itemPrefub, content.transform);
				// Forces unit scale on each row regardless of the prefab's own scale.
				obj.transform.localScale = Vector3.one;
				ClubPresentItem item = obj.GetComponent<ClubPresentItem>();
				if (item != null)
				{
					//アイテムイメージが設定されているかチェック
					Sprite sprite = slg.LoadSpriteSafe(data.Id, "Item");

					//除外項目判定
					bool interactable = true;
					// The tint state comes from the root Button as instantiated; a row with no
					// root Button is shown as interactable.
					Button tmpButton = obj.GetComponent<Button>();
					if (tmpButton != null)
					{
						interactable = tmpButton.interactable;
					}

					// 送り物データ
					item.SetItem(data, sprite, interactable);
				}

				//ボタン押下設定
				Button button = obj.GetComponent<Button>();
				if (button == null)
				{
					button = obj.GetComponentInChildren<Button>(true);
				}
				if (button != null)
				{
					button.interactable = true;
					ItemData captured = data;
					// Existing listeners are removed first, so the only listener left passes this
					// row's data to OnTapItem.
					button.onClick.RemoveAllListeners();
					button.onClick.AddListener(() => OnTapItem(captured));
				}

				// Every instantiated row is added, even one lacking a ClubPresentItem component.
				spawnedItems.Add(obj);
			}
		}

		private void RecalculateTotalPages()
		{
			int itemCount = spawnedItems.Count;
			// Ceiling division: 12 rows at 5 per page gives (12 + 4) / 5 = 3 pages; 10 rows gives
			// 2.
			totalPages = itemCount == 0 ? 0 : (itemCount + pageItemNum - 1) / pageItemNum;
		}

		/// <summary>
		/// 指定ページ表示（それ以外は非表示）
		/// </summary>
		private void ShowPage(int page)
		{
			// With no rows it resets the counters and still updates the shift buttons. Otherwise
			// it clamps the page and activates only that page's rows. Example with 12 rows at 5
			// per page: page 2 shows indices 10 and 11 and hides 0 through 9.
			int itemCount = spawnedItems.Count;
			if (itemCount == 0)
			{
				totalPages = 0;
				currentPage = 0;
				UpdateShiftButtonState();
				return;
			}

			RecalculateTotalPages();
			page = Mathf.Clamp(page, 0, Mathf.Max(0, totalPages - 1));
			currentPage = page;

			int start = page * pageItemNum;
			int end = Mathf.Min(start + pageItemNum, itemCount);
			for (int i = 0; i < itemCount; i++)
			{
				bool show = i >= start && i < end;
				if (spawnedItems[i] != null)
				{
					spawnedItems[i].SetActive(show);
				}
			}
			UpdateShiftButtonState();
			if (inputActionManager != null)
			{
				inputActionManager.ForceReselect();
			}
		}

		private void UpdateShiftButtonState()
		{
			bool hasPages = totalPages > 0;
			// Both shift buttons become non-interactable when there are no pages, and both do on a
			// single page as well.
			SetShiftButtonInteractable(shiftLeft, hasPages && currentPage > 0);
			SetShiftButtonInteractable(shiftRight, hasPages && currentPage < (totalPages - 1));
			RefreshShiftButtonVisuals();

			//初回表示時はUpdateのフォーカス整理より前に描画更新が走ることがあるため、次フレームでも反映する
			if (isActiveAndEnabled)
			{
				// Restarting keeps at most one next-frame visual refresh pending.
				if (shiftButtonRefreshCoroutine != null)
				{
					StopCoroutine(shiftButtonRefreshCoroutine);
				}
				shiftButtonRefreshCoroutine = StartCoroutine(CoRefreshShiftButtonVisualsNextFrame());
			}
		}

		/// <summary>
		/// When a button is disabled while it or its child has focus, the selection is cleared so
		/// focus does not stay on a disabled button.
		/// </summary>
		private void SetShiftButtonInteractable(Button targetButton, bool interactable)
		{
			if (targetButton == null)
			{
				return;
			}

			targetButton.interactable = interactable;
			if (interactable)
			{
				return;
			}

			//非選択中ボタンは押下状態の見た目を残さない
			if (EventSystem.current == null)
			{
				return;
			}

			GameObject current = EventSystem.current.currentSelectedGameObject;
			if (current == null)
			{
				return;
			}

			Transform currentTransform = current.transform;
			Transform targetTransform = targetButton.transform;
			if (currentTransform == null || targetTransform == null)
			{
				return;
			}

			if (current == targetButton.gameObject || currentTransform.IsChildOf(targetTransform))
			{
				EventSystem.current.SetSelectedGameObject(null);
			}
		}

		private void RefreshShiftButtonVisuals()
		{
			RefreshButtonManager(shiftLeft);
			RefreshButtonManager(shiftRight);
		}

		private void RefreshButtonManager(Button targetButton)
		{
			if (targetButton == null)
			{
				return;
			}

			//ButtonManager配下の画像はManagerStateに従うため、直接の状態更新を必ず通す
			ButtonManager manager = targetButton.GetComponent<ButtonManager>();
			if (manager != null)
			{
				manager.ForceRefresh();
			}
		}

		private IEnumerator CoRefreshShiftButtonVisualsNextFrame()
		{
			yield return null;
			RefreshShiftButtonVisuals();
			shiftButtonRefreshCoroutine = null;
		}

		/// <summary>
		/// Stops a pending next-frame refresh so it does not run after the view is disabled.
		/// </summary>
		private void OnDisable()
		{
			if (shiftButtonRefreshCoroutine != null)
			{
				StopCoroutine(shiftButtonRefreshCoroutine);
				shiftButtonRefreshCoroutine = null;
			}
		}

		/// <summary>
		/// 項目タップ時処理
		/// </summary>
		public void OnTapItem(ItemData data)
		{
			// Stock and flags change before the view closes and any jump happens, so a scenario
			// started here sees the updated values. PresentCount rises by one per gift.
			string id = data.Id;
			if (string.IsNullOrEmpty(id))
			{
				UnityEngine.Debug.LogWarning("[ClubPresent] Invalid or empty Present ID");
				return;
			}

			// 所持数がゼロなら処理を中断させて警告
			if (data.Num <= 0)
			{
				UnityEngine.Debug.LogWarning("[ClubPresent] Present stock is 0. id=" + id);
				return;
			}

			if (sound != null) sound.se.PlayByKey("MenuSubmit");

			param.club.SelectPresent = id;
			param.club.Present = true;
			param.club.PresentCount++;

			// 消耗処理
			ConsumeItemNum(data);

			// const / Param更新（非Scenario結果は従来どおりSlg側で反映）
			UpdateParam(data);

			if (sound != null) sound.se.PlayByKey("Present");
			//閉じる（イベントマップ判定より先に実行）
			Close();

			// A qualifying map event takes priority. In that case the item's own scenario never
			// runs, even though UpdateParam skipped its result.
			if (TryPlayClubPresentMapEvent())
			{
				return;
			}

			// A "Scenario" item with an empty Result falls through to the default "ClubPresent"
			// scenario, and no result of its own is executed.
			if (string.Equals(data.ResultType, "Scenario", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(data.Result))
			{
				advUguiManager.DisableMouseWheelBackLog = false;
				slg.JumpScenario(data.Result, this, "Main");
				return;
			}

			slg.JumpScenario("ClubPresent", this, "Main");
		}

		private bool TryPlayClubPresentMapEvent()
		{
			// An empty Id from FindClubPresentMapEvent means no event qualified.
			SubEventData data = FindClubPresentMapEvent();
			if (string.IsNullOrEmpty(data.Id))
			{
				return false;
			}

			ApplyMapEventResult(data);
			slg.JumpScenario(data.Id, this, "Main");
			return true;
		}

		/// <summary>
		/// Returns the first entry in table order that has an Id, a usable count and a true
		/// condition; otherwise it returns an empty SubEventData.
		/// </summary>
		private SubEventData FindClubPresentMapEvent()
		{
			if (param == null || param.tbl == null)
			{
				return new SubEventData();
			}

			List<SubEventData> source = param.tbl.GetSubEventData("ClubPresent");
			if (source == null || source.Count == 0)
			{
				return new SubEventData();
			}

			for (int i = 0; i < source.Count; i++)
			{
				SubEventData data = source[i];
				if (string.IsNullOrEmpty(data.Id) || !IsMapCountAvailable(data) || !EvalMapCondition(data))
				{
					continue;
				}

				return data;
			}

			return new SubEventData();
		}

		/// <summary>
		/// Example: CountCond "3" with Count 2 qualifies, but with Count 3 it does not. A value of
		/// 0 or less means no limit. Blank or non-numeric values never qualify.
		/// </summary>
		private bool IsMapCountAvailable(SubEventData data)
		{
			if (string.IsNullOrWhiteSpace(data.CountCond))
			{
				//発生回数未指定はマップ側の条件に含めないため発動対象外
				return false;
			}

			int maxCount;
			if (!int.TryParse(data.CountCond, out maxCount))
			{
				//変換不能な発生回数は不正データとして発動対象外
				return false;
			}

			if (maxCount <= 0)
			{
				return true;
			}

			return data.Count < maxCount;
		}

		/// <summary>
		/// A blank condition counts as true. The literals TRUE and FALSE are read
		/// case-insensitively without the engine. Any other expression goes to the engine, and a
		/// missing engine or a thrown exception yields false.
		/// </summary>
		private bool EvalMapCondition(SubEventData data)
		{
			if (string.IsNullOrWhiteSpace(data.Cond))
			{
				return true;
			}

			string expression = data.Cond.Trim();
			if (string.Equals(expression, "TRUE", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			if (string.Equals(expression, "FALSE", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			if (param == null || param.tbl == null || param.tbl.Engine == null || param.tbl.Engine.Param == null)
			{
				return false;
			}

			try
			{
				return param.tbl.Engine.Param.CalcExpressionBoolean(expression);
			}
			catch (System.Exception ex)
			{
				UnityEngine.Debug.LogWarning($"[ClubPresent] Map Cond error. Id={data.Id}, Cond={expression}\n{ex}");
				return false;
			}
		}

		/// <summary>
		/// The event's count is raised before its results run. If SetSubEventCount reports failure,
		/// the same increment is applied as a result expression. ResultParam then runs before
		/// ResultItem.
		/// </summary>
		private void ApplyMapEventResult(SubEventData data)
		{
			if (slg == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(data.Id))
			{
				return;
			}

			bool countUpdated = false;
			if (param != null && param.tbl != null)
			{
				countUpdated = param.tbl.SetSubEventCount(data.Id, data.Count + 1);
			}

			if (!countUpdated)
			{
				string fallback = $"Map[{data.Id}].Count+=1";
				UnityEngine.Debug.LogWarning("[ClubPresent] SetSubEventCount failed. Fallback ExecResult: " + fallback);
				slg.ExecResult(fallback, data.Id, "ClubPresent");
			}

			if (!string.IsNullOrWhiteSpace(data.ResultParam))
			{
				slg.ExecResult(data.ResultParam, data.Id, "ClubPresent");
			}

			if (!string.IsNullOrWhiteSpace(data.ResultItem))
			{
				slg.ExecResult(data.ResultItem, data.Id, "ClubPresent");
			}
		}

		/// <summary>
		/// Stock is lowered both through Slg and on this ItemData, clamped at 0: a Num of 1 becomes
		/// 0.
		/// </summary>
		private void ConsumeItemNum(ItemData data)
		{
			if (string.IsNullOrEmpty(data.Id))
			{
				return;
			}

			string expression = "Item[" + data.Id + "].Num-=1";
			slg.ExecResult(expression, data.Id, "ClubPresent");
			data.Num = Mathf.Max(0, data.Num - 1);
		}

		/// <summary>
		/// Only logs a message; it changes no state.
		/// </summary>
		public void OnTapItem()
		{
			UnityEngine.Debug.Log("[ClubPresent] OnTapItem() called, but no data was provided.");
		}

		/// <summary>
		/// Runs the item's result through Slg for every type except "Scenario", which OnTapItem
		/// handles by jumping to it.
		/// </summary>
		public void UpdateParam(ItemData data)
		{
			if (slg == null)
			{
				return;
			}

			// Scenario系ItemEventはSlg側をスキップし、ClubPresent側のJumpScenarioで実行する
			if (string.Equals(data.ResultType, "Scenario", StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			if (string.IsNullOrEmpty(data.Result))
			{
				return;
			}

			slg.ExecResult(data.Result, data.Id, "ClubPresent");
		}

		/// <summary>
		/// The status panel stays hidden while the base Back runs. It then returns to top 0,
		/// undoing the 120 offset set on enable.
		/// </summary>
		public override void Back()
		{
			// Backを戻ってきた時に土台も戻るよう対策
			if (club != null && club.status != null)
			{
				club.status.Hide();
			}
			
			base.Back();

			if (club != null && club.status != null)
			{
				club.status.SetTop(0f);    // 一度上に行っているので座標を戻す
				club.status.Show();
			}
		}

		/// <summary>
		/// Every jump in this class passes "Main", so each return reopens the club main menu.
		/// </summary>
		public void OnScenarioReturn(string returnTag)
		{
			if (slg == null)
			{
				return;
			}

			if (returnTag == "Main")
			{
				club.main.OpenFromFoodOrPresent();
			}
		}
	}
}
