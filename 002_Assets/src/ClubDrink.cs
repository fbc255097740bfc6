/*
 * Builds a paged grid of drink items from the drink table, lets the player order one, charges for
 * it and hands control to the scenario. OnEnable clears and rebuilds the items, recomputes the
 * pages and shows page 0. Update moves between pages when a left or right key is pressed while an
 * edge column is selected. Ordering updates param.club, money and drink count, runs the drink's
 * Result, closes the view, may play the heroine effect and jumps to the ClubDrink scenario.
 * OnScenarioReturn with tag Main then reopens the club main screen. spawnedItems, currentPage and
 * totalPages are the state shared by building, paging and selection.
 */
namespace UserScripts
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using CommonLib.EventSystem;
    using CommonLib.Manager;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using Utage;
    using UtageExtensions;
    using UnityEngine.InputSystem;

    public class ClubDrink : UguiView, IScenarioReturnReceiver
    {
        [Header("Ref")]
        [SerializeField] public Slg slg;
        [SerializeField] public Club club;
        [SerializeField] public Param param;
        [SerializeField] public CommonLib.Manager.Sound sound;

        [Header("UI")]
        [SerializeField] public GameObject drink;
        [SerializeField] public GameObject content;
        [SerializeField] public GameObject itemPrefub;
        [SerializeField] public GameObject money;
        [SerializeField] public GameObject hotkey;

        [Header("UI - Page")]
        [SerializeField] private int pageItemNum = 6;
        [SerializeField] public Button shiftLeft;
        [SerializeField] public Button shiftRight;
        /// <summary>
        /// Columns per grid row, used only to tell whether the selected item sits in the first or
        /// last column of its page.
        /// </summary>
        [SerializeField] int gridColumnCount = 3;
        [SerializeField] public InputActionManager inputActionManager;

        [Header("Effect")]
        [Tooltip("選択ヒロインの A/B/C フラグが立ったドリンクで、立ち絵に重ねて表示する画像。ClubDrink ビューの外(立ち絵の上に来る常時表示レイヤー)に配置すること")]
        [SerializeField] public UIImageSpriteSheetAnimator clubDrinkEffect;

        /// <summary>
        /// Zero-based page index; ShowPage clamps it into 0..totalPages-1.
        /// </summary>
        private int currentPage;
        /// <summary>
        /// Page count derived from spawnedItems; 0 when no item was built.
        /// </summary>
        private int totalPages;
        /// <summary>
        /// Items created for the current opening, in display order; index i belongs to page i /
        /// pageItemNum.
        /// </summary>
        private readonly List<GameObject> spawnedItems = new List<GameObject>();
        private List<DrinkData> drinkList = new List<DrinkData>();
        /// <summary>
        /// Last selected object seen by the edge-shift check or set by TrySelectItem.
        /// </summary>
        private UnityEngine.GameObject lastSelectedItem;
        /// <summary>
        /// Frame on which lastSelectedItem last changed; -1 until the first change.
        /// </summary>
        int selectedChangedFrame = -1;
        /// <summary>
        /// Handle of the running CoEnsureClubStatusVisible, kept so a restart or OnDisable can stop
        /// it.
        /// </summary>
        private Coroutine ensureStatusRoutine;
        /// <summary>
        /// Set by the first valid order and cleared in OnEnable, so one opening accepts one order.
        /// </summary>
        private bool isOrdering = false;

        /// <summary>
        /// Polled every frame; the edge check returns early when there is at most one page.
        /// </summary>
        protected virtual void Update()
        {
            HandleItemEdgeShiftInput();
        }

        /// <summary>
        /// ページ端のアイテムに選択カーソルがある時に 左右方向キー(D-pad 左・右を含む)を押すと、
        /// OnTapShiftLeft/Right() と同等のルート(SE / currentPage 更新 / ShowPage)を通して
        /// 前後ページへ移動し、移動後ページの先頭の操作可能なアイテムを選択する。
        ///
        /// 選択が変化したフレームではキー判定をスキップし、
        /// 旧ページの selectedGameObject が残ることによる誤判定を避ける。
        /// </summary>
        void HandleItemEdgeShiftInput()
        {
            if (EventSystem.current == null) { return; }
            if (totalPages <= 1) { return; }

            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (selected == null) { return; }

            // 選択が変化した直後のフレームでは判定せず、誤ってページ切替する事故を防ぐ
            if (lastSelectedItem != selected)
            {
                lastSelectedItem = selected;
                selectedChangedFrame = Time.frameCount;
                return;
            }
            // Catches a selection that TrySelectItem made earlier in this same frame, since it
            // records the frame as well.
            if (selectedChangedFrame == Time.frameCount) { return; }

            int spawnedIndex = GetSelectedSpawnedItemIndex(selected);
            if (spawnedIndex < 0) { return; }

            // Example with 6 items per page and 3 columns: on page 1, spawned index 9 gives
            // pageLocal 3 and column 0 (start column), and index 11 gives pageLocal 5 and column 2
            // (end column).
            int pageStart = currentPage * pageItemNum;
            int pageLocal = spawnedIndex - pageStart;
            // A selected item that is not on the shown page is ignored.
            if (pageLocal < 0 || pageLocal >= pageItemNum) { return; }

            int col = pageLocal % gridColumnCount;
            bool isPageStartCol = col == 0;
            bool isPageEndCol = col == gridColumnCount - 1;

            if (IsLeftPressedThisFrame())
            {
                // Returning here also skips the right-key check for this frame.
                if (currentPage <= 0) { return; }
                if (isPageStartCol)
                {
                    // OnTapShiftLeft runs ShowPage first, so the new page's items are active
                    // before TrySelectItem checks activeInHierarchy.
                    OnTapShiftLeft();
                    SelectFirstItemCurrentPage();
                }
            }

            if (IsRightPressedThisFrame())
            {
                if (currentPage >= totalPages - 1) { return; }
                if (isPageEndCol)
                {
                    // Same order as the left case. The item chosen is the first selectable one on
                    // the new page, not the one in the mirrored column.
                    OnTapShiftRight();
                    SelectFirstItemCurrentPage();
                }
            }
        }

        /// <summary>
        /// 今回 Update 実行フレームに左方向入力(キーボード/D-pad) が押されたか(長押しリピートではなく 押した瞬間のみ)。
        /// </summary>
        private static bool IsLeftPressedThisFrame()
        {
            // wasPressedThisFrame is true only on the frame the key goes down, so one press moves
            // at most one page.
            bool keyboard = Keyboard.current != null && Keyboard.current.leftArrowKey.wasPressedThisFrame;
            bool gamepad = Gamepad.current != null && Gamepad.current.dpad.left.wasPressedThisFrame;
            return keyboard || gamepad;
        }

        private static bool IsRightPressedThisFrame()
        {
            bool keyboard = Keyboard.current != null && Keyboard.current.rightArrowKey.wasPressedThisFrame;
            bool gamepad = Gamepad.current != null && Gamepad.current.dpad.right.wasPressedThisFrame;
            return keyboard || gamepad;
        }

        /// <summary>
        /// selected が spawnedItems の何番目か。子オブジェクトに currentSelectedGameObject が乗る
        /// 状況に備え、spawnedItems[i] 自身またはその子孫であれば該当 index を返す。
        /// </summary>
        private int GetSelectedSpawnedItemIndex(GameObject selected)
        {
            if (selected == null) { return -1; }
            for (int i = 0; i < spawnedItems.Count; i++)
            {
                GameObject item = spawnedItems[i];
                if (item == null) { continue; }
                if (selected == item) { return i; }
                // Covers a Button below the item root, which is what TrySelectItem selects when
                // the root has no Button.
                if (selected.transform.IsChildOf(item.transform)) { return i; }
            }
            return -1;
        }

        /// <summary>
        /// ページ切替後に currentPage のアイテムを先頭から見て、
        /// 操作可能な (= activeInHierarchy, Button.interactable) アイテムを探し、見つかれば選択状態にする。
        /// ここで Game オブジェクト本体ではなく内部の Button を選択する (クリック時の event は Button に紐付いているため)。
        /// </summary>
        private void SelectFirstItemCurrentPage()
        {
            if (EventSystem.current == null) { return; }

            int start = currentPage * pageItemNum;
            // end is capped at the item count, so the last, partly filled page scans only its real
            // items.
            int end = Mathf.Min(start + pageItemNum, spawnedItems.Count);
            for (int i = start; i < end; i++)
            {
                if (TrySelectItem(i)) { return; }
            }
        }

        /// <summary>
        /// spawnedItems[index] の操作可能な Button(本体またはその子) を選択状態にする。
        /// 成功したら選択した GameObject を lastSelectedItem に記録する。
        /// </summary>
        private bool TrySelectItem(int index)
        {
            if (index < 0 || index >= spawnedItems.Count) { return false; }
            GameObject item = spawnedItems[index];
            if (item == null) { return false; }
            // Items on other pages are inactive after ShowPage, so they are never chosen here.
            if (!item.activeInHierarchy) { return false; }

            // クリック event は Button に紐付いているので Button を選ぶ。
            Button button = item.GetComponent<Button>();
            // Passing true includes inactive children in the search; the interactable check below
            // still rejects unusable buttons.
            if (button == null) { button = item.GetComponentInChildren<Button>(true); }
            if (button == null) { return false; }
            // Drinks that can't be paid for had interactable set false in BuildItems, so they are
            // skipped.
            if (!button.interactable) { return false; }

            EventSystem.current.SetSelectedGameObject(button.gameObject);
            // 次フレーム以降のキー判定で「selected が変化したか」を正しく判定できるよう、
            // 選択した Button の GameObject を記録する。
            lastSelectedItem = button.gameObject;
            selectedChangedFrame = Time.frameCount;
            return true;
        }

        void OnEnable()
        {
            // Reset before the slg check so a reopened view can accept an order again.
            isOrdering = false;

            // Without slg nothing is cleared or built, and the page state from the previous
            // opening remains.
            if (slg == null) { return; }

            // 所持金表示は TUTORIAL 中以外で表示する。
            if (money != null)
            {
                // This view's own money object is always hidden; the money display on the club
                // status bar is used instead.
                money.SetActive(false);
            }
            if (club != null && club.status != null && club.status.money != null)
            {
                bool showMoney = !(param != null && param.system != null && param.system.Tutorial);
                club.status.money.gameObject.SetActive(showMoney);
                if (showMoney)
                {
                    club.status.money.Refresh();
                }
            }

            // OnDisable で演出を停止していないため、新規 Enable 開始時に念のためリセットする。
            HideClubDrinkEffect();
            hotkey.SetActive(true);
            ClubHelpButton.Apply(this, param, slg);

            // A missing table yields an empty list, which leads to zero pages and both shift
            // buttons disabled.
            drinkList = (param.tbl != null) ? param.tbl.GetDrinkData() : new List<DrinkData>();
            if (pageItemNum <= 0)
            {
                pageItemNum = 1;
            }

            // ClearContent empties spawnedItems before BuildItems fills it again, so old items
            // never count toward paging, even though Destroy removes them only later in the frame.
            ClearContent();
            BuildItems();

            RecalculateTotalPages();
            // Every opening starts at the first page.
            currentPage = 0;
            ShowPage(currentPage);

            if (sound != null)
            {
                sound.se.PlayByKey("MenuOpen");
            }

            if (drink != null)
            {
                drink.SetActive(true);
            }

            // Called with a null receiver and an empty tag, unlike the order path, which passes
            // this view and the tag Main.
            slg.JumpScenario("ClubMain", null, "");

            slg.manual.Show(this, hotkey);

            // Runs last so the status bar is shown after everything else in OnEnable.
            EnsureClubStatusVisible();
        }

        void OnDisable()
        {
            // Clears the handle so EnsureClubStatusVisible starts fresh on the next opening.
            if (ensureStatusRoutine != null)
            {
                StopCoroutine(ensureStatusRoutine);
                ensureStatusRoutine = null;
            }
        }

        private void EnsureClubStatusVisible()
        {
            ShowClubStatusNow();

            // A running copy is stopped first, so at most one re-show sequence is active.
            if (ensureStatusRoutine != null)
            {
                StopCoroutine(ensureStatusRoutine);
                ensureStatusRoutine = null;
            }

            // StartCoroutine needs an active and enabled component. Otherwise only the immediate
            // show above happens.
            if (isActiveAndEnabled)
            {
                ensureStatusRoutine = StartCoroutine(CoEnsureClubStatusVisible());
            }
        }

        private void ShowClubStatusNow()
        {
            if (club != null && club.status != null)
            {
                club.status.SetTop(0f);
                club.status.Show();
            }
        }

        private IEnumerator CoEnsureClubStatusVisible()
        {
            // 次のフレームでも表示状態を確定する。
            yield return null;
            ShowClubStatusNow();

            // uGUI/Utage 側の遅延 Enable / Disable が同フレーム終端で効いた場合に備える。
            yield return new WaitForEndOfFrame();
            ShowClubStatusNow();

            // Clearing the handle marks that no re-show is pending.
            ensureStatusRoutine = null;
        }






        // --- ページ移動 ---

        public void OnTapShiftLeft()
        {
            // Does nothing with no items or on the first page, so neither the sound nor ShowPage
            // runs.
            if (totalPages <= 0)
            {
                return;
            }
            if (currentPage <= 0)
            {
                return;
            }

            if (sound != null)
            {
                sound.se.PlayByKey("MenuShift");
            }
            currentPage -= 1;
            ShowPage(currentPage);
        }

        public void OnTapShiftRight()
        {
            // The upper bound is totalPages - 1; with 2 pages, a right shift works only from page
            // 0.
            if (totalPages <= 0)
            {
                return;
            }
            if (currentPage >= totalPages - 1)
            {
                return;
            }

            if (sound != null)
            {
                sound.se.PlayByKey("MenuShift");
            }
            currentPage += 1;
            ShowPage(currentPage);
        }

        // --- 構築ユーティリティ ---
        private void ClearContent()
        {
            spawnedItems.Clear();
            if (content == null)
            {
                return;
            }

            // Iterates from the last child down so removals don't disturb indexes still to visit.
            // DestroyImmediate covers calls in edit mode, where Destroy can't be used.
            for (int i = content.transform.childCount - 1; i >= 0; i--)
            {
                Transform child = content.transform.GetChild(i);
                if (Application.isPlaying)
                {
                    Destroy(child.gameObject);
                }
                else
                {
                    DestroyImmediate(child.gameObject);
                }
            }
        }

        private void BuildItems()
        {
            // A missing slg, param.club, content, prefab or list leaves spawnedItems empty.
            if (slg == null || param.club == null) { return; }
            if (content == null || itemPrefub == null) { return; }
            if (drinkList == null) { return; }

            for (int i = 0; i < drinkList.Count; i++)
            {
                DrinkData data = drinkList[i];
                // Drinks whose Cond fails get no item, so spawnedItems indexes do not match
                // drinkList indexes.
                if (!slg.EvalCond(data, "Cond", true)) { continue; }

                GameObject itemObj = UnityEngine.Object.Instantiate(itemPrefub, content.transform);
                itemObj.transform.localScale = Vector3.one;
                ClubDrinkItem item = itemObj.GetComponent<ClubDrinkItem>();
                // Example: money 300 and price 500 gives canPay false. The tutorial rule below
                // overrides this in both directions, since only D1 is then payable whatever the
                // money.
                bool canPay = param.manage.Money >= data.Price;
                //TUTORIALのみ飲み物は一種しか買えない
                if (param.system.Tutorial) { canPay = data.Id == "D1"; }
                // canPay を Selectable.interactable に反映し、
                // 購入できないアイテムを押しても onClick が発火しないようにする。
                Button btn = itemObj.GetComponent<Button>();
                if (btn == null) { btn = itemObj.GetComponentInChildren<Button>(true); }
                if (btn != null) { btn.interactable = canPay; }

                if (item != null)
                {
                    Sprite sprite = slg.LoadSpriteSafe(data.Id, "Drink");
                    item.SetItem(data, sprite, canPay);
                }

                // 内部の Button を解決できない場合は warning を出す。
                // （クリック処理が無音で欠落する事故に気づけるようにするため）。
                if (btn != null)
                {
                    DrinkData captured = data;
                    // Clears any listener added at runtime before binding this drink, so each item
                    // calls OnTapItem with its own drink.
                    btn.onClick.RemoveAllListeners();
                    btn.onClick.AddListener(() => { OnTapItem(captured); });
                }
                else
                {
                    Debug.LogWarning("[ClubDrink] Button component not found in item prefab.");
                }

                // Added even without a Button, so the item still takes a page slot.
                spawnedItems.Add(itemObj);
            }
        }

        private void RecalculateTotalPages()
        {
            int count = spawnedItems.Count;
            // Ceiling division: 7 items with 6 per page gives (7 + 5) / 6 = 2 pages, 6 items give
            // 1 page and 0 items give 0 pages.
            totalPages = (count == 0) ? 0 : ((count + pageItemNum - 1) / pageItemNum);
        }

        private void ShowPage(int page)
        {
            int count = spawnedItems.Count;
            // With no items, the page state is reset to 0 and only the shift buttons are updated.
            if (count == 0)
            {
                totalPages = 0;
                currentPage = 0;
                UpdateShiftButtonState();
                return;
            }

            RecalculateTotalPages();
            // Out-of-range pages are clamped; page 5 with 2 pages shows page 1.
            page = Mathf.Clamp(page, 0, Mathf.Max(0, totalPages - 1));
            currentPage = page;

            // Example with 7 items and 6 per page: page 1 gives start 6 and end 7, so only item 6
            // stays active and the rest are hidden.
            int start = page * pageItemNum;
            int end = Mathf.Min(start + pageItemNum, count);

            for (int i = 0; i < count; i++)
            {
                bool active = (i >= start && i < end);
                if (spawnedItems[i] != null)
                {
                    spawnedItems[i].SetActive(active);
                }
            }
            UpdateShiftButtonState();
            // ForceReselect runs on every page show, including the first one from OnEnable.
            inputActionManager.ForceReselect();
        }

        private void UpdateShiftButtonState()
        {
            bool hasPages = totalPages > 0;
            if (shiftLeft != null)
            {
                shiftLeft.interactable = hasPages && currentPage > 0;
            }
            if (shiftRight != null)
            {
                shiftRight.interactable = hasPages && currentPage < totalPages - 1;
            }
            // In the tutorial, both shift buttons are disabled whatever the page state.
            if (param.system.Tutorial)
            {
                shiftLeft.interactable = false;
                shiftRight.interactable = false;
            }
        }

        public void OnTapItem(DrinkData data)
        {
            if (slg == null)
            {
                return;
            }

            // Ignores taps after the first order until OnEnable resets the flag.
            if (isOrdering) { return; }

            // An empty Id only logs a warning; isOrdering stays false and nothing is charged.
            if (!string.IsNullOrEmpty(data.Id))
            {
                isOrdering = true;
                // 注文成立の時点で発注ドリンクID と所持金を反映する。
                param.club.SelectDrink = data.Id;
                // UpdateMoney receives the price, and the money on the status bar is refreshed
                // afterwards.
                club.main.UpdateMoney(data.Price);
                if (club != null && club.status != null && club.status.money != null)
                {
                    club.status.money.Refresh();
                }
            }
            else
            {
                Debug.LogWarning("[ClubDrink] Invalid or empty Drink ID: " + data.Id);
                return;
            }

            // 瓶タイプは注文 SE を別キーで鳴らす。
            if (sound != null)
            {
                if (data.Bottle)
                {
                    sound.se.PlayByKey("DrinkOrderBottle");
                }
                else
                {
                    sound.se.PlayByKey("DrinkOrder");
                }
            }

            // Counted once for every valid order.
            param.club.DrinkCount += 1;

            // Order of steps: the Result is run, the main screen's drink display is refreshed, the
            // view closes, the effect may play, and the jump passes this view and the tag Main,
            // which OnScenarioReturn checks for.
            ParamUpdate(data);
            club.main.DrinkRefresh();

            Close();

            // 選択中ヒロインの A/B/C フラグが立っているドリンクのときだけ、
            // 立ち絵へ重ねて演出を再生する
            if (IsHeroineDrinkEffect(data))
            {
                ShowClubDrinkEffect();
            }

            slg.JumpScenario("ClubDrink", this, "Main");
        }

        private bool IsHeroineDrinkEffect(DrinkData data)
        {
            // True only when the selected heroine is A, B or C and the drink's matching flag is
            // set; any other heroine value gives false.
            if (param == null || param.club == null) { return false; }
            switch (param.club.GetSelectHeroine())
            {
                case HeroineParam.Heroine.A:
                    return data.A;
                case HeroineParam.Heroine.B:
                    return data.B;
                case HeroineParam.Heroine.C:
                    return data.C;
                default:
                    return false;
            }
        }

        /// <summary>立ち絵に重ねる演出の再生</summary>
        private void ShowClubDrinkEffect()
        {
            if (clubDrinkEffect != null)
            {
                clubDrinkEffect.Play(true);
            }
        }

        /// <summary>立ち絵に重ねる演出を停止して非表示に戻す</summary>
        public void HideClubDrinkEffect()
        {
            if (clubDrinkEffect == null) { return; }
            // Called from OnEnable and from OnScenarioReturn, so the effect lasts from the order
            // until the scenario returns with Main.
            clubDrinkEffect.Stop(false);
            clubDrinkEffect.gameObject.SetActive(false);
        }

        /// <summary>
        /// This overload takes no drink and only logs; no order is placed.
        /// </summary>
        public void OnTapItem()
        {
            Debug.Log("[ClubDrink] OnTapItem() called, but no data was provided.");
        }

        public void ParamUpdate(DrinkData data)
        {
            if (slg == null)
            {
                return;
            }
            // A drink with an empty Result runs nothing. Otherwise the Result is executed with the
            // drink Id and the name ClubDrink.
            if (string.IsNullOrEmpty(data.Result))
            {
                return;
            }
            //シナリオにパラメーターを渡す
            slg.ExecResult(data.Result, data.Id, "ClubDrink");
        }

        public void OnScenarioReturn(string returnTag)
        {
            if (slg == null)
            {
                return;
            }

            // Only the Main tag, which OnTapItem's scenario jump passes, is handled; other tags
            // are ignored.
            if (returnTag == "Main")
            {
                Close();
                //シナリオ演出の終了時にも立ち絵演出を止める
                HideClubDrinkEffect();
                // SuppressAutoDrinkOnce runs before the forced-talk attempt, and the main screen
                // opens only when TryBeginForcedFirstDrinkTalk returns false.
                club.main.SuppressAutoDrinkOnce();
                if (!club.main.TryBeginForcedFirstDrinkTalk())
                {
                    club.main.Open();
                }
            }
        }
    }
}
