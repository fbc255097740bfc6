/*
 * Runs a shop screen that lists shop items in a buy or a sell mode, split across tab toggles, and
 * tracks what each purchase or sale changed. BuyOpen or SellOpen records the wanted mode and, when
 * slg is set, starts the scenario first; OnScenarioReturn then activates the view and ApplyMode
 * loads the item table, sets the tabs and rebuilds the rows from itemPrefub. Tapping a row opens
 * the confirm dialog after storing the item's Num, price and scroll position. The next Refresh
 * reloads the items, compares Num with the stored value to add buy or sell totals once, and
 * restores the scroll and focus. Item fields such as BuyPrice, Num and SlgShopTab are read by
 * member name through reflection, so their real types on ItemData may vary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utage;
using CommonLib.Manager;
using CommonLib.View;

namespace UserScripts
{
    /// <summary>
    /// Shop view reached through BuyOpen or SellOpen; Refresh does the work after a dialog or
    /// scenario returns, and the pending* and preserved* fields carry state from a row tap to that
    /// next Refresh.
    /// </summary>
    public class SlgShopBuySell : UguiView, IScenarioReturnReceiver, IRefreshView
    {
        /// <summary>
        /// Chooses the price column, the row filter, which title is shown and whether rows show the
        /// buy or the sell button.
        /// </summary>
        private enum ShopMode
        {
            Buy,
            Sell
        }
        
        /// <summary>
        /// このスクリプトから参照する AdvEngine
        /// </summary>
        [Header("Ref")]
        [SerializeField]
        protected AdvEngine engine;

        [SerializeField]
        public Adv adv;

        /// <summary>
        /// Used to start scenarios on open and on Back, and to load row thumbnails by item id.
        /// </summary>
        [SerializeField]
        public Slg slg;
        /// <summary>
        /// Supplies the item table (tbl), Week and Money (manage), the sale flag and running shop
        /// totals (slg) and the status that is clamped on each Refresh.
        /// </summary>
        [SerializeField]
        public Param param;
        [SerializeField]
        public SlgMoney money;

        // --- UI ---
        [Header("UI")]
        [SerializeField]
        public DialogItem dialog;

        [SerializeField]
        public Dialog dialogResult;

        /// <summary>
        /// Shown in buy mode only; titleSell is its opposite.
        /// </summary>
        [SerializeField]
        public GameObject titleBuy;
        [SerializeField]
        public GameObject titleSell;

        /// <summary>
        /// In buy mode this button is hidden through its CanvasGroup and the sell button is shown,
        /// so the visible button always switches to the other mode.
        /// </summary>
        [SerializeField]
        public UnityEngine.UI.Button buttonBuy;
        [SerializeField]
        public UnityEngine.UI.Button buttonSell;

        /// <summary>
        /// Parent of the instantiated rows; its nearest ScrollRect ancestor is the one scrolled and
        /// restored.
        /// </summary>
        [SerializeField]
        public GameObject content;

        /// <summary>
        /// Each row is named after this prefab plus "_" and the item id, and the focus search
        /// matches rows by that name.
        /// </summary>
        [SerializeField]
        public GameObject itemPrefub;

        /// <summary>
        /// Toggles under this object are collected in hierarchy order; toggle i shows items whose
        /// SlgShopTab equals i plus tabValueOffset.
        /// </summary>
        [SerializeField]
        public UguiToggleGroupIndexed tabButtons;

        [SerializeField]
        public CommonLib.EventSystem.InputActionManager inputActionManager;
        [SerializeField]
        public ScrollRectFocusManager scrollRectFocusManager;
        [SerializeField]
        public CommonLib.EventSystem.InputDeviceHotkey inputDeviceHotkey;

        // --- 表示切り替え ---
        [Header("Option")]
        [SerializeField]
        private string scenarioName = "ShopBuySell";
        /// <summary>
        /// When true, tabs without items are deactivated; when false they stay visible but are not
        /// interactable.
        /// </summary>
        [SerializeField]
        private bool hideTabIfNoItem = true;

        /// <summary>
        /// Maps toggle indexes to SlgShopTab values; with an offset of 1, toggle 0 lists items
        /// whose SlgShopTab is 1.
        /// </summary>
        [SerializeField]
        private int tabValueOffset = 0;

        /// <summary>
        /// Shown by RefreshSaleIcon only when the week value equals 3.
        /// </summary>
        [SerializeField]
        public GameObject IconSale;

        /// <summary>
        /// An item whose ResultParam parameter has reached this value cannot be bought.
        /// </summary>
        private const int ResultParamMaxValue = 100;

        /// <summary>
        /// Shop items copied from param.tbl on each load; every filter, tab check and Num lookup
        /// after a transaction reads this list.
        /// </summary>
        private readonly List<ItemData> itemDataList = new List<ItemData>();
        /// <summary>
        /// Tab toggles in the order found; their index is the tab index used everywhere.
        /// </summary>
        private readonly List<Toggle> cachedTabToggles = new List<Toggle>();
        /// <summary>
        /// Listeners added by BindTabEvents, in the same order as the toggles, so UnbindTabEvents
        /// can remove each one from its toggle by index.
        /// </summary>
        private readonly List<UnityAction<bool>> cachedTabActions = new List<UnityAction<bool>>();

        /// <summary>
        /// Created or fetched once in Awake; SetButtonVisible skips them when null.
        /// </summary>
        private CanvasGroup buttonBuyCanvasGroup;
        private CanvasGroup buttonSellCanvasGroup;

        /// <summary>
        /// Mode that the list, prices and row states currently use.
        /// </summary>
        private ShopMode currentMode = ShopMode.Buy;
        /// <summary>
        /// Mode to apply once the opening scenario returns.
        /// </summary>
        private ShopMode pendingOpenMode = ShopMode.Buy;

        /// <summary>
        /// The running scroll and focus coroutine; it is stopped before another starts so two
        /// cannot fight over the ScrollRect.
        /// </summary>
        private Coroutine resetScrollFocusCoroutine;

        /// <summary>
        /// One-shot request, set by a row tap and consumed by the next Refresh, to keep the scroll
        /// position and focus instead of going back to the first row.
        /// </summary>
        private bool preserveScrollOnNextRefresh = false;
        private float preservedVerticalNormalizedPosition = 1f;
        private float preservedHorizontalNormalizedPosition = 0f;
        /// <summary>
        /// The tapped item's id and its row index, used to refocus the same row after rebuild or
        /// the nearest row if it is gone.
        /// </summary>
        private string preservedFocusItemId = "";
        private int preservedFocusItemSiblingIndex = -1;

        /// <summary>
        /// Buy tracking: an empty id or a Num of -1 means nothing is pending; these values are set
        /// on tap and cleared in the first Refresh that checks them.
        /// </summary>
        private string pendingBuyItemId = "";
        private int pendingBuyItemNumBefore = -1;
        private int pendingBuyUnitPrice = 0;

        /// <summary>
        /// Sell tracking, with the same empty-id and -1 rules as the buy tracking fields.
        /// </summary>
        private string pendingSellItemId = "";
        private int pendingSellItemNumBefore = -1;
        private int pendingSellUnitPrice = 0;

        /// <summary>
        /// このスクリプトから参照する AdvEngine
        /// </summary>
        public AdvEngine Engine
        {
            // The found engine is written back to the serialized field through ref, so later reads
            // reuse it.
            get{ return UtageExtensions.AdvEngineExtensions.GetAdvEngineCacheFindIfMissing(this, ref engine); }
        }
        
        // UI差分で非選択アイテム表示時に使うグレー表示
        // 下は白寄りのまま変更なしで使う
        private float disabledItemAlpha = 1.0f;

        /// <summary>
        /// Result of GetBuyAvailability; when several apply, the parameter limit wins, then the
        /// count limit, then money.
        /// </summary>
        private enum BuyAvailability
        {
            CanBuy,
            NoMoney,
            NumMaxReached,
            ParamMaxReached
        }

        /// <summary>
        /// Awake and OnEnable both bind; each bind removes the same listeners first, so running
        /// both adds no duplicate calls.
        /// </summary>
        private void Awake()
        {
            BindModeButtons();
            CacheTabToggles();
            BindTabEvents();
            SetupButtonCanvasGroups();
        }

        /// <summary>
        /// Checked every frame while the view is enabled, so the close input works from any tab or
        /// mode.
        /// </summary>
        protected virtual void Update()
        {
            if (InputUtil.IsInputGuiClose())
            {
                Back();
            }
        }

        /// <summary>
        /// Starts the closing scenario before the base view closes.
        /// </summary>
        public override void Back()
        {
            slg.JumpScenario("HideShopBuySell");
            base.Back();
        }

        /// <summary>
        /// Rebinds tab listeners removed by OnDisable, so tab clicks work again after the view is
        /// reactivated.
        /// </summary>
        private void OnEnable()
        {
            BindModeButtons();
            CacheTabToggles();
            BindTabEvents();
        }

        private void OnDisable()
        {
            UnbindTabEvents();
        }

        // ---------------------------------------------------------
        // ScenarioReturn 復帰
        // ---------------------------------------------------------

        /// <summary>
        /// 表示更新
        /// </summary>
        public void Refresh()
        {
            // The flag is taken and cleared at once so a preserve request applies to one Refresh
            // only.
            bool preserveThisRefresh = preserveScrollOnNextRefresh;
            preserveScrollOnNextRefresh = false;

            if (preserveThisRefresh)
            {
                // Reads the position again at Refresh time, which replaces the values saved when
                // the row was tapped.
                CaptureCurrentScrollPosition();
            }

            // Ref
            RefreshMoney();

            // Item
            LoadItemDataList();

            // Must follow LoadItemDataList, because it compares the Num values just reloaded with
            // the values saved on tap.
            ApplyPendingShopTransactionIfConfirmed();

            // Runs on each Refresh, after the transaction totals are added.
            ClampStatusAfterResultParam();

            // Kind
            CacheTabToggles();
            BindTabEvents();
            RefreshTabVisibility();
            // True means a tab was switched and its listener already rebuilt the list and reset
            // the scroll, so the list is not rebuilt again here.
            bool applyFirstTabRefresh = EnsureCurrentTabIsValid();

            if (!applyFirstTabRefresh)
            {
                RefreshItemList();
            }

            // Restores the position only when the same tab stayed selected; after a tab change the
            // saved row index would point into a different list.
            if (preserveThisRefresh && !applyFirstTabRefresh)
            {
                RestorePreservedScrollAndFocus();
            }
            else
            {
                // 初回表示と同じ形で、スクロール位置と選択位置を 1 項目目へ戻す
                ResetScrollAndFocusFirstItem();
            }
        }

        /// <summary>
        /// Returns quietly when param or its status is missing, so Refresh still goes on.
        /// </summary>
        private void ClampStatusAfterResultParam()
        {
            if(param == null)
            {
                return;
            }

            if(param.status == null)
            {
                return;
            }

            param.status.ClampAll();
        }

        // ---------------------------------------------------------
        // 画面ヘッダ更新
        // ---------------------------------------------------------

        private void RefreshMoney()
        {
            // The sale icon is refreshed even when money is not assigned.
            if(money != null)
            {
                money.Refresh();
            }

            RefreshSaleIcon();
        }

        private void RefreshSaleIcon()
        {
            if(IconSale == null)
            {
                return;
            }

            // Missing param or manage counts as week 0, which hides the icon.
            int week = param != null && param.manage != null ? param.manage.Week : 0;
            IconSale.SetActive(week == 3);
        }

        private void SetupButtonCanvasGroups()
        {
            // Makes sure each mode button has a CanvasGroup, adding one if absent, so
            // SetButtonVisible can hide it without deactivating the object.
            buttonBuyCanvasGroup = GetOrAddCanvasGroup(buttonBuy);
            buttonSellCanvasGroup = GetOrAddCanvasGroup(buttonSell);
        }

        private CanvasGroup GetOrAddCanvasGroup(UnityEngine.UI.Button button)
        {
            if(button == null)
            {
                return null;
            }

            CanvasGroup cg = button.GetComponent<CanvasGroup>();
            if(cg == null)
            {
                cg = button.gameObject.AddComponent<CanvasGroup>();
            }

            return cg;
        }

        // ---------------------------------------------------------
        // 購入 / 売却モード
        // ---------------------------------------------------------

        public void BuyOpen(UguiView prevView)
        {
            // The previous view and mode are stored before the scenario starts, since opening
            // finishes later in OnScenarioReturn.
            this.prevView = prevView;
            pendingOpenMode = ShopMode.Buy;

            if(slg != null)
            {
                // With slg present, opening waits for the scenario to return with the
                // "ShopBuySell" tag; without it the view opens at once.
                slg.JumpScenario(scenarioName, this, "ShopBuySell");
                return;
            }

            OpenAfterScenario();
        }

        /// <summary>
        /// Same flow as BuyOpen but opens in sell mode.
        /// </summary>
        public void SellOpen(UguiView prevView)
        {
            this.prevView = prevView;
            pendingOpenMode = ShopMode.Sell;

            if(slg != null)
            {
                slg.JumpScenario(scenarioName, this, "ShopBuySell");
                return;
            }

            OpenAfterScenario();
        }

        /// <summary>
        /// OnEvent で指定した returnTag
        /// </summary>
        public void OnScenarioReturn(string returnTag)
        {
            // Returns from other scenarios that reach this receiver are ignored.
            if(returnTag != "ShopBuySell")
            {
                return;
            }

            OpenAfterScenario();
        }

        /// <summary>
        /// Activates the object before applying the mode, because SetFirstAvailableTab only accepts
        /// toggles active in the hierarchy and coroutines need an active object.
        /// </summary>
        private void OpenAfterScenario()
        {
            gameObject.SetActive(true);
            RefreshMoney();
            // Forces the first usable tab, so each opening starts from the first tab rather than
            // the one left selected last time.
            ApplyMode(pendingOpenMode, true);
        }

        /// <summary>
        /// Removing before adding keeps a single listener even though this runs from both Awake and
        /// OnEnable.
        /// </summary>
        private void BindModeButtons()
        {
            if(buttonBuy != null)
            {
                buttonBuy.onClick.RemoveListener(OnClickBuyButton);
                buttonBuy.onClick.AddListener(OnClickBuyButton);
            }

            if(buttonSell != null)
            {
                buttonSell.onClick.RemoveListener(OnClickSellButton);
                buttonSell.onClick.AddListener(OnClickSellButton);
            }
        }
        /// <summary>
        /// Switches to the other mode while keeping the current tab if it is still valid.
        /// </summary>
        public void OnTapChangeShopMode()
        {
            ShopMode modeChange = (currentMode == ShopMode.Buy)? ShopMode.Sell: ShopMode.Buy;
            ApplyMode(modeChange, false);
        }
        private void OnClickBuyButton()
        {
            ApplyMode(ShopMode.Buy, false);
        }

        private void OnClickSellButton()
        {
            ApplyMode(ShopMode.Sell, false);
        }

        /// <summary>
        /// Any preserve request is dropped, so a mode change always starts at the top with the
        /// first row focused.
        /// </summary>
        private void ApplyMode(ShopMode mode, bool forceTabReset)
        {
            ClearPreserveScrollRequest();

            currentMode = mode;

            RefreshModeHeader();
            RefreshMoney();
            LoadItemDataList();

            // モード変更時は、最初に見えるタブと 1 項目目へ戻す
            CacheTabToggles();
            BindTabEvents();
            RefreshTabVisibility();

            bool applyFirstTabRefresh = false;
            if(forceTabReset)
            {
                // True when a tab toggle was turned on, whose listener has already rebuilt the
                // list and reset the scroll.
                applyFirstTabRefresh = SetFirstAvailableTab();
            }
            else
            {
                applyFirstTabRefresh = EnsureCurrentTabIsValid();
            }

            // When no tab changed, the list is rebuilt here and the scroll reset here.
            if(!applyFirstTabRefresh)
            {
                RefreshItemList();
                ResetScrollAndFocusFirstItem();
            }
        }

        /// <summary>
        /// In buy mode the buy title and the sell button are shown; in sell mode the reverse.
        /// </summary>
        private void RefreshModeHeader()
        {
            bool isBuy = currentMode == ShopMode.Buy;

            if(titleBuy != null)
            {
                titleBuy.SetActive(isBuy);
            }

            if(titleSell != null)
            {
                titleSell.SetActive(!isBuy);
            }

            SetButtonVisible(buttonSellCanvasGroup, isBuy);
            SetButtonVisible(buttonBuyCanvasGroup, !isBuy);
        }

        /// <summary>
        /// Hides by alpha and also turns off interaction and raycasts, so an invisible button
        /// cannot be clicked or focused while its layout space stays.
        /// </summary>
        private void SetButtonVisible(CanvasGroup canvasGroup, bool visible)
        {
            if(canvasGroup == null)
            {
                return;
            }

            canvasGroup.alpha = visible ? 1f : 0f;
            canvasGroup.interactable = visible;
            canvasGroup.blocksRaycasts = visible;
        }

        // ---------------------------------------------------------
        // ItemData 解決
        // ---------------------------------------------------------

        private void LoadItemDataList()
        {
            // Cleared first, so a missing param or table leaves an empty list rather than stale
            // items.
            itemDataList.Clear();

            if(param == null)
            {
                Debug.LogWarning("[SlgShopBuySell] param が未設定です", this);
                return;
            }

            if(param.tbl == null)
            {
                Debug.LogWarning("[SlgShopBuySell] param.tbl が未設定です", this);
                return;
            }

            // 専用リストに ItemData をコピー
            List<ItemData> work = param.tbl.GetShopItemData();

            if(work != null)
            {
                // Only the list container is new; the items are whatever the table returns.
                itemDataList.AddRange(work);
                Debug.Log("[SlgShopBuySell] itemDataList.Count=" + itemDataList.Count, this);
                return;
            }

            Debug.LogWarning("[SlgShopBuySell] ショップ用 ItemData を param.tbl から取得できませんでした", this);
        }

        // ---------------------------------------------------------
        // タブ / アイテム表示
        // ---------------------------------------------------------

        private void CacheTabToggles()
        {
            // Listeners are removed before the list is rebuilt, since UnbindTabEvents pairs
            // actions with toggles by index.
            UnbindTabEvents();
            cachedTabToggles.Clear();

            if(tabButtons == null)
            {
                return;
            }

            // Inactive toggles are included so hidden tabs keep their index and the index-to-tab
            // mapping does not shift.
            Toggle[] toggles = tabButtons.GetComponentsInChildren<Toggle>(true);

            for(int i = 0; i < toggles.Length; i++)
            {
                if(toggles[i] != null)
                {
                    cachedTabToggles.Add(toggles[i]);
                }
            }
        }

        /// <summary>
        /// Removes earlier listeners first, so rebinding never stacks duplicates.
        /// </summary>
        private void BindTabEvents()
        {
            UnbindTabEvents();

            for(int i = 0; i < cachedTabToggles.Count; i++)
            {
                Toggle toggle = cachedTabToggles[i];

                if(toggle == null)
                {
                    continue;
                }

                // A copy of the loop index for the lambda, so each listener reports its own tab.
                int index = i;
                UnityAction<bool> action = (isOn) =>
                {
                    // A toggle group sends an off event to the old toggle and an on event to the
                    // new one; only the on event reloads.
                    if(!isOn)
                    {
                        return;
                    }

                    OnTabChanged(index);
                };

                toggle.onValueChanged.AddListener(action);
                cachedTabActions.Add(action);
            }
        }

        private void UnbindTabEvents()
        {
            // Pairs toggles and actions by index, stopping at the shorter list.
            int count = Mathf.Min(cachedTabToggles.Count, cachedTabActions.Count);

            for(int i = 0; i < count; i++)
            {
                Toggle toggle = cachedTabToggles[i];
                UnityAction<bool> action = cachedTabActions[i];

                if(toggle == null || action == null)
                {
                    continue;
                }

                toggle.onValueChanged.RemoveListener(action);
            }

            cachedTabActions.Clear();
        }

        /// <summary>
        /// Drops any preserve request, refreshes money and the sale icon, rebuilds the rows and
        /// focuses the first row.
        /// </summary>
        private void OnTabChanged(int tabIndex)
        {
            ClearPreserveScrollRequest();
            Debug.Log("[SlgShopBuySell] OnTabChanged tabIndex=" + tabIndex, this);
            RefreshMoney();
            RefreshItemList();
            ResetScrollAndFocusFirstItem();
        }

        /// <summary>
        /// StartCoroutine needs an active object, so an inactive view skips the reset.
        /// </summary>
        private void ResetScrollAndFocusFirstItem()
        {
            if(!gameObject.activeInHierarchy)
            {
                return;
            }

            StopScrollFocusCoroutine();
            resetScrollFocusCoroutine = StartCoroutine(CoResetScrollAndFocusFirstItem());
        }

        /// <summary>
        /// Puts the scroll at the top left and focuses the first usable row after the new rows are
        /// in place.
        /// </summary>
        private IEnumerator CoResetScrollAndFocusFirstItem()
        {
            // Destroy only removes the old rows at the end of the frame, so waiting one frame
            // keeps them out of the layout and selection.
            yield return null;
            RebuildContentLayout();

            ScrollRect scrollRect = GetContentScrollRect();

            if(scrollRect != null)
            {
                scrollRect.StopMovement();
                scrollRect.velocity = Vector2.zero;
                scrollRect.verticalNormalizedPosition = 1f;
                scrollRect.horizontalNormalizedPosition = 0f;
            }

            // A second frame lets the layout settle after the scroll change before a row is
            // chosen.
            yield return null;

            Selectable firstSelectable = GetFirstSelectableInContent();

            if(firstSelectable != null && EventSystem.current != null)
            {
                // 同じ対象の再選択では選択状態が入りにくいことがあるため、一度クリアしてから 1 項目目を選ぶ
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(firstSelectable.gameObject);
            }

            resetScrollFocusCoroutine = null;
        }

        /// <summary>
        /// Stores the tapped row's id, its current index in content and the scroll position before
        /// the dialog opens; a null id becomes empty and gives index -1.
        /// </summary>
        private void RequestPreserveScrollOnNextRefresh(ItemData data)
        {
            preserveScrollOnNextRefresh = true;
            preservedFocusItemId = data.Id ?? "";
            preservedFocusItemSiblingIndex = GetContentChildIndexByItemId(preservedFocusItemId);
            CaptureCurrentScrollPosition();
        }

        /// <summary>
        /// Resets the request and focus target but keeps the stored scroll values, which are only
        /// read while the flag is set.
        /// </summary>
        private void ClearPreserveScrollRequest()
        {
            preserveScrollOnNextRefresh = false;
            preservedFocusItemId = "";
            preservedFocusItemSiblingIndex = -1;
        }

        /// <summary>
        /// Keeps the previous stored values when no ScrollRect is found.
        /// </summary>
        private void CaptureCurrentScrollPosition()
        {
            ScrollRect scrollRect = GetContentScrollRect();
            if(scrollRect == null)
            {
                return;
            }

            preservedVerticalNormalizedPosition = scrollRect.verticalNormalizedPosition;
            preservedHorizontalNormalizedPosition = scrollRect.horizontalNormalizedPosition;
        }

        /// <summary>
        /// Same active-object check as the reset, then starts the restore with the values stored
        /// now, so later changes to the fields do not affect the running coroutine.
        /// </summary>
        private void RestorePreservedScrollAndFocus()
        {
            if(!gameObject.activeInHierarchy)
            {
                return;
            }

            StopScrollFocusCoroutine();
            resetScrollFocusCoroutine = StartCoroutine(
                CoRestorePreservedScrollAndFocus(
                    preservedVerticalNormalizedPosition,
                    preservedHorizontalNormalizedPosition,
                    preservedFocusItemId,
                    preservedFocusItemSiblingIndex));
        }

        /// <summary>
        /// Re-applies the saved position and focus on each of six frames, so layout passes after
        /// the rebuild do not leave the view at a wrong offset.
        /// </summary>
        private IEnumerator CoRestorePreservedScrollAndFocus(
            float verticalNormalizedPosition,
            float horizontalNormalizedPosition,
            string focusItemId,
            int focusItemSiblingIndex)
        {
            // Ref復帰直後はレイアウト再計算がまだ走ることがあるので、数フレームだけ追従する
            for(int frame = 0; frame < 6; frame++)
            {
                // Each pass waits a frame, rebuilds the layout, sets the scroll, then picks the
                // row by id or else the nearest row to the saved index.
                yield return null;
                RebuildContentLayout();
                RestoreScrollPosition(verticalNormalizedPosition, horizontalNormalizedPosition);

                Selectable focusSelectable = GetSelectableInContentByItemId(focusItemId);

                if(focusSelectable == null)
                {
                    focusSelectable = GetSelectableNearContentChildIndex(focusItemSiblingIndex);
                }

                TrySelectSelectable(focusSelectable);
                // Set again after selecting, so the saved position is the last one applied in the
                // frame even if selection moved the view.
                RestoreScrollPosition(verticalNormalizedPosition, horizontalNormalizedPosition);
            }

            resetScrollFocusCoroutine = null;
        }

        /// <summary>
        /// Clears the field as well, so a finished or stopped coroutine is never stopped twice.
        /// </summary>
        private void StopScrollFocusCoroutine()
        {
            if(resetScrollFocusCoroutine == null)
            {
                return;
            }

            StopCoroutine(resetScrollFocusCoroutine);
            resetScrollFocusCoroutine = null;
        }

        /// <summary>
        /// Searches from content upward, so the ScrollRect may sit on content itself or on any
        /// ancestor.
        /// </summary>
        private ScrollRect GetContentScrollRect()
        {
            if(content == null)
            {
                return null;
            }

            return content.GetComponentInParent<ScrollRect>();
        }

        /// <summary>
        /// Canvases are updated before and after the forced rebuild, so sizes read right after this
        /// call match the new rows.
        /// </summary>
        private void RebuildContentLayout()
        {
            Canvas.ForceUpdateCanvases();

            RectTransform contentRect = content != null ? content.GetComponent<RectTransform>() : null;

            if(contentRect != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(contentRect);
            }

            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Returns the first active, interactable Selectable in hierarchy order, or null when none
        /// qualifies.
        /// </summary>
        private Selectable GetFirstSelectableInContent()
        {
            if(content == null)
            {
                return null;
            }

            Selectable[] selectables = content.GetComponentsInChildren<Selectable>(true);

            for(int i = 0; i < selectables.Length; i++)
            {
                Selectable selectable = selectables[i];

                if(selectable == null)
                {
                    continue;
                }

                if(!selectable.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if(!selectable.interactable)
                {
                    continue;
                }

                return selectable;
            }

            return null;
        }

        /// <summary>
        /// Returns the index of the first child whose name matches the item id, or -1 when content
        /// is missing, the id is empty or nothing matches.
        /// </summary>
        private int GetContentChildIndexByItemId(string itemId)
        {
            if(content == null)
            {
                return -1;
            }

            if(string.IsNullOrEmpty(itemId))
            {
                return -1;
            }

            // The expected row name built by RefreshItemList, such as "ShopItem_P13" for a prefab
            // named ShopItem and item id P13.
            string exactName = itemPrefub != null ? itemPrefub.name + "_" + itemId : itemId;
            int childCount = content.transform.childCount;

            for(int i = 0; i < childCount; i++)
            {
                Transform child = content.transform.GetChild(i);

                if(child == null)
                {
                    continue;
                }

                if(IsItemObjectMatch(child.gameObject, exactName, itemId))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Finds the row for the id the same way, then returns its usable Selectable, or null if
        /// that row has none.
        /// </summary>
        private Selectable GetSelectableInContentByItemId(string itemId)
        {
            if(content == null)
            {
                return null;
            }

            if(string.IsNullOrEmpty(itemId))
            {
                return null;
            }

            string exactName = itemPrefub != null ? itemPrefub.name + "_" + itemId : itemId;
            int childCount = content.transform.childCount;

            for(int i = 0; i < childCount; i++)
            {
                Transform child = content.transform.GetChild(i);

                if(child == null)
                {
                    continue;
                }

                if(!IsItemObjectMatch(child.gameObject, exactName, itemId))
                {
                    continue;
                }

                return GetUsableSelectableFromItem(child);
            }

            return null;
        }

        /// <summary>
        /// Matches a full name equal to prefab name plus "_" plus id, or any name ending in "_"
        /// plus the id, ignoring case both times.
        /// </summary>
        private bool IsItemObjectMatch(GameObject itemObject, string exactName, string itemId)
        {
            if(itemObject == null)
            {
                return false;
            }

            if(string.IsNullOrEmpty(itemId))
            {
                return false;
            }

            return
                string.Equals(itemObject.name, exactName, StringComparison.OrdinalIgnoreCase) ||
                itemObject.name.EndsWith("_" + itemId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Picks the row at the saved index, or else the nearest usable row, checking the next
        /// index before the previous one at each distance.
        /// </summary>
        private Selectable GetSelectableNearContentChildIndex(int childIndex)
        {
            if(content == null)
            {
                return null;
            }

            int childCount = content.transform.childCount;
            if(childCount <= 0)
            {
                return null;
            }

            // A negative index, such as -1 when the tapped id was not found, falls back to the
            // first usable row.
            if(childIndex < 0)
            {
                return GetFirstSelectableInContent();
            }

            // An index past the end is pulled in: with 5 rows and index 7 it becomes 4, then rows
            // 3, 2, 1 and 0 are tried because no higher row exists.
            int safeIndex = Mathf.Clamp(childIndex, 0, childCount - 1);

            // 前回と同じ項目を優先し、消えていたら近い項目へ外側に広がる
            Selectable selectable = GetUsableSelectableFromItem(content.transform.GetChild(safeIndex));
            if(selectable != null)
            {
                return selectable;
            }

            for(int offset = 1; offset < childCount; offset++)
            {
                int nextIndex = safeIndex + offset;
                if(nextIndex < childCount)
                {
                    selectable = GetUsableSelectableFromItem(content.transform.GetChild(nextIndex));
                    if(selectable != null)
                    {
                        return selectable;
                    }
                }

                int prevIndex = safeIndex - offset;
                if(prevIndex >= 0)
                {
                    selectable = GetUsableSelectableFromItem(content.transform.GetChild(prevIndex));
                    if(selectable != null)
                    {
                        return selectable;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Checks the row object first, then its children including inactive ones, and returns the
        /// Selectable only if it is active in the hierarchy and interactable.
        /// </summary>
        private Selectable GetUsableSelectableFromItem(Transform itemTransform)
        {
            if(itemTransform == null)
            {
                return null;
            }

            Selectable selectable = itemTransform.GetComponent<Selectable>();

            if(selectable == null)
            {
                selectable = itemTransform.GetComponentInChildren<Selectable>(true);
            }

            if(selectable == null)
            {
                return null;
            }

            if(!selectable.gameObject.activeInHierarchy)
            {
                return null;
            }

            if(!selectable.interactable)
            {
                return null;
            }

            return selectable;
        }

        /// <summary>
        /// Values are clamped to the 0 to 1 range and any motion is stopped, so inertia cannot
        /// carry the view off the restored offset.
        /// </summary>
        private void RestoreScrollPosition(float verticalNormalizedPosition, float horizontalNormalizedPosition)
        {
            ScrollRect scrollRect = GetContentScrollRect();
            if(scrollRect == null)
            {
                return;
            }

            scrollRect.StopMovement();
            scrollRect.velocity = Vector2.zero;
            scrollRect.verticalNormalizedPosition = Mathf.Clamp01(verticalNormalizedPosition);
            scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(horizontalNormalizedPosition);
        }

        /// <summary>
        /// Returns false without changing selection when the target is null, inactive or not
        /// interactable, or when no EventSystem exists.
        /// </summary>
        private bool TrySelectSelectable(Selectable selectable)
        {
            if(selectable == null)
            {
                return false;
            }

            if(!selectable.gameObject.activeInHierarchy)
            {
                return false;
            }

            if(!selectable.interactable)
            {
                return false;
            }

            if(EventSystem.current == null)
            {
                return false;
            }

            // 同じ対象の再選択では Select しないことがあるため、一度クリアしてから同じ対象を選び直す
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(selectable.gameObject);
            // Select is also called directly, so the Selectable gets its selected state even if
            // the EventSystem call alone did not give it.
            selectable.Select();
            return true;
        }

        /// <summary>
        /// Shows or enables each tab by whether it has a listable item in the current mode; with no
        /// toggles it does nothing.
        /// </summary>
        private void RefreshTabVisibility()
        {
            if(cachedTabToggles.Count <= 0)
            {
                return;
            }

            bool hasAnyVisibleTab = false;

            for(int i = 0; i < cachedTabToggles.Count; i++)
            {
                Toggle toggle = cachedTabToggles[i];
                if(toggle == null)
                {
                    continue;
                }

                // Tab i is checked against item tab i plus tabValueOffset.
                bool visible = HasAnyItemInTab(i);
                hasAnyVisibleTab |= visible;

                if(hideTabIfNoItem)
                {
                    toggle.gameObject.SetActive(visible);
                }
                else
                {
                    toggle.gameObject.SetActive(true);
                    toggle.interactable = visible;
                }
            }

            // When no tab has an item, every tab is shown and enabled again, so the tab row never
            // ends up empty.
            if(!hasAnyVisibleTab)
            {
                for(int i = 0; i < cachedTabToggles.Count; i++)
                {
                    Toggle toggle = cachedTabToggles[i];
                    if(toggle == null)
                    {
                        continue;
                    }

                    toggle.gameObject.SetActive(true);
                    toggle.interactable = true;
                }
            }
        }

        /// <summary>
        /// Example with the sale flag set: a base price of 15 gives 15 times 0.7, which is 10.5,
        /// rounded up to 11; without the flag it stays 15, and negatives become 0.
        /// </summary>
        private int GetBuyPrice(ItemData data)
        {
            int result = Mathf.Max(0, GetIntValue(data, "BuyPrice"));

            if(param != null && param.slg != null && param.slg.ShopSale)
            {
                result = Mathf.CeilToInt(result * 0.7f);
            }

            return result;
        }

        /// <summary>
        /// Returns true on the first listable item in the tab, so the cost grows with the list only
        /// when the tab is empty.
        /// </summary>
        private bool HasAnyItemInTab(int tabIndex)
        {
            for(int i = 0; i < itemDataList.Count; i++)
            {
                ItemData data = itemDataList[i];
                if(!IsTabVisibleItem(data))
                {
                    continue;
                }

                if(GetItemTab(data) == tabIndex + tabValueOffset)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same as IsModeMatch in buy mode, but in sell mode it does not require Num above zero, so
        /// a tab can stay visible with only unowned items while its list is empty.
        /// </summary>
        private bool IsTabVisibleItem(ItemData data)
        {
            if(!GetBoolValue(data, "SlgShop"))
            {
                return false;
            }

            if(currentMode == ShopMode.Buy)
            {
                // Uses the raw BuyPrice, not the sale price, to decide if an item is listed.
                return GetIntValue(data, "BuyPrice") > 0 && !IsNumMaxReached(data);
            }

            return GetIntValue(data, "SellPrice") > 0;
        }

        /// <summary>
        /// NumMax of 0 means no limit; with Num 3 and NumMax 3 the limit is reached.
        /// </summary>
        private bool IsNumMaxReached(ItemData data)
        {
            int num = Mathf.Max(0, GetIntValue(data, "Num"));
            int numMax = Mathf.Max(0, GetIntValue(data, "NumMax"));

            return numMax > 0 && num >= numMax;
        }

        /// <summary>
        /// Selects the first active, interactable toggle and returns true, or false when none
        /// exists; listeners must be bound first, since turning a toggle on is what reloads the
        /// list.
        /// </summary>
        private bool SetFirstAvailableTab()
        {
            if(cachedTabToggles.Count <= 0)
            {
                return false;
            }

            for(int i = 0; i < cachedTabToggles.Count; i++)
            {
                Toggle toggle = cachedTabToggles[i];

                if(toggle == null)
                {
                    continue;
                }

                if(!toggle.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if(!toggle.interactable)
                {
                    continue;
                }

                // Setting isOn to a value it already has fires no event, so an already-on toggle
                // reloads through a direct call.
                if(toggle.isOn)
                {
                    OnTabChanged(i);
                }
                else
                {
                    toggle.isOn = true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when an on toggle is still active and interactable, so nothing changes;
        /// otherwise it falls back to the first usable tab.
        /// </summary>
        private bool EnsureCurrentTabIsValid()
        {
            if(cachedTabToggles.Count <= 0)
            {
                return false;
            }

            for(int i = 0; i < cachedTabToggles.Count; i++)
            {
                Toggle toggle = cachedTabToggles[i];

                if(toggle == null)
                {
                    continue;
                }

                if(toggle.isOn && toggle.gameObject.activeInHierarchy && toggle.interactable)
                {
                    return false;
                }
            }

            return SetFirstAvailableTab();
        }

        /// <summary>
        /// Returns the index of the first usable toggle that is on, or 0 when none is, so tab 0's
        /// items are listed even with no selection.
        /// </summary>
        private int GetCurrentTabIndex()
        {
            for(int i = 0; i < cachedTabToggles.Count; i++)
            {
                Toggle toggle = cachedTabToggles[i];

                if(toggle == null)
                {
                    continue;
                }

                if(!toggle.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if(!toggle.interactable)
                {
                    continue;
                }

                if(toggle.isOn)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Old rows are removed before the null checks, so a missing prefab still leaves the list
        /// empty.
        /// </summary>
        private void RefreshItemList()
        {
            ClearContent();

            if(content == null || itemPrefub == null)
            {
                return;
            }

            int currentTab = GetCurrentTabIndex();
            int createCount = 0;

            Debug.Log("[SlgShopBuySell] RefreshItemList currentMode=" + currentMode + " currentTab=" + currentTab, this);

            for(int i = 0; i < itemDataList.Count; i++)
            {
                ItemData data = itemDataList[i];

                if(!IsModeMatch(data))
                {
                    continue;
                }

                // Only items whose SlgShopTab equals the selected toggle index plus tabValueOffset
                // become rows.
                if(GetItemTab(data) != currentTab + tabValueOffset)
                {
                    continue;
                }

                GameObject item = GameObject.Instantiate(itemPrefub, content.transform);
                // The row name carries the item id that the focus restore searches for.
                item.name = itemPrefub.name + "_" + data.Id;

                ShopItem view = item.GetComponent<ShopItem>();
                Sprite thumbnail = slg.LoadSpriteSafe(data.Id, "Item");

                bool isBuyMode = (currentMode == ShopMode.Buy);

                if(view != null)
                {
                    // The price shown is the one the tap will use: the sale-adjusted BuyPrice in
                    // buy mode or SellPrice in sell mode.
                    view.SetItem(data, thumbnail, isBuyMode, GetPrice(data));
                }

                ApplyItemState(item, data);
                createCount++;
            }

            Debug.Log("[SlgShopBuySell] createdCount=" + createCount, this);

            // Forces the layout at once so the scroll coroutines measure the new row sizes.
            RectTransform c = content.GetComponent<RectTransform>();
            if(c != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(c);
            }
        }

        /// <summary>
        /// Buy mode follows the same steps as GetBuyPrice; sell mode returns SellPrice with
        /// negatives turned to 0.
        /// </summary>
        private int GetPrice(ItemData data)
        {
            if(currentMode == ShopMode.Buy)
            {
                int result = Mathf.Max(0, GetIntValue(data, "BuyPrice"));

                if(param != null && param.slg != null && param.slg.ShopSale)
                {
                    result = Mathf.CeilToInt(result * 0.7f);
                }

                return result;
            }

            return Mathf.Max(0, GetIntValue(data, "SellPrice"));
        }

        /// <summary>
        /// Rows without a Button get no click handler, and only a warning is logged.
        /// </summary>
        private void SetupItemClick(GameObject go, ItemData data, bool enableClick)
        {
            Button button = go.GetComponent<Button>();

            if(button == null)
            {
                button = go.GetComponentInChildren<Button>(true);
            }

            if(button == null)
            {
                Debug.LogWarning("[SlgShopBuySell] Button が見つからないためクリック設定できません: " + go.name, go);
                return;
            }

            // Removes listeners added from script before adding the new one, so a row never opens
            // two dialogs.
            button.onClick.RemoveAllListeners();

            if(enableClick)
            {
                // The lambda holds this row's item, so each row opens its own dialog.
                button.onClick.AddListener(() =>
                {
                    OnTapItem(data);
                });
            }
        }

        private void OnTapItem(ItemData data)
        {
            if(currentMode == ShopMode.Buy)
            {
                BuyAvailability availability = GetBuyAvailability(data);

                // Checked again at tap time, since money or counts may have changed after the row
                // was built.
                if(availability != BuyAvailability.CanBuy)
                {
                    Debug.Log("[SlgShopBuySell] Buy不可のためDialogを開きません: "
                        + data.Id
                        + " reason="
                        + availability, this);
                    return;
                }

                int buyPrice = GetBuyPrice(data);

                // Both records are stored before the dialog opens, so the following Refresh can
                // keep the position and count what changed.
                RequestPreserveScrollOnNextRefresh(data);
                BeginBuyConfirmTracking(data, buyPrice);

                // The buy dialog receives the sale-adjusted unit price; the sell dialog receives
                // -1 in that argument.
                dialog.Confirm(
                    "「" + data.ItemName + "」",
                    LanguageManagerBase.Instance.LocalizeText("UtageDialogItemBuy"),
                    data,
                    DialogItem.DialogMode.Buy,
                    this,
                    buyPrice);
            }
            else
            {
                RequestPreserveScrollOnNextRefresh(data);
                // The sell unit price recorded for the totals is SellPrice.
                BeginSellConfirmTracking(data, GetPrice(data));
                dialog.Confirm(
                    "「" + data.ItemName + "」",
                    LanguageManagerBase.Instance.LocalizeText("UtageDialogItemSell"),
                    data,
                    DialogItem.DialogMode.Sell,
                    this,
                    -1);
            }
        }

        // 購入・売却の累計集計は、数量が確実に変わった時だけ1回行う
        // ここをOpenCloseで止めると、確認ダイアログ表示だけでも累計だけ進んでしまう

        private void BeginBuyConfirmTracking(ItemData data, int unitPrice)
        {
            // Stores the id, the Num before the dialog and the unit price; a later tap replaces
            // these values before the earlier ones are checked.
            pendingBuyItemId = data.Id ?? "";
            pendingBuyItemNumBefore = Mathf.Max(0, GetIntValue(data, "Num"));
            pendingBuyUnitPrice = Mathf.Max(0, unitPrice);
        }

        /// <summary>
        /// An empty id and -1 mark that no purchase is waiting to be checked.
        /// </summary>
        private void ClearBuyConfirmTracking()
        {
            pendingBuyItemId = "";
            pendingBuyItemNumBefore = -1;
            pendingBuyUnitPrice = 0;
        }

        /// <summary>
        /// Same record as for buying, kept in separate fields, so a buy and a sell record never
        /// overwrite each other.
        /// </summary>
        private void BeginSellConfirmTracking(ItemData data, int unitPrice)
        {
            pendingSellItemId = data.Id ?? "";
            pendingSellItemNumBefore = Mathf.Max(0, GetIntValue(data, "Num"));
            pendingSellUnitPrice = Mathf.Max(0, unitPrice);
        }

        /// <summary>
        /// An empty id and -1 mark that no sale is waiting to be checked.
        /// </summary>
        private void ClearSellConfirmTracking()
        {
            pendingSellItemId = "";
            pendingSellItemNumBefore = -1;
            pendingSellUnitPrice = 0;
        }

        /// <summary>
        /// Buy totals are handled before sell totals; both read Num from the list reloaded in the
        /// same Refresh.
        /// </summary>
        private void ApplyPendingShopTransactionIfConfirmed()
        {
            ApplyBuyTotalsIfConfirmed();
            ApplySellTotalsAndKakejikuFlagsIfConfirmed();
        }

        /// <summary>
        /// Returns at once when no buy is recorded, so a Refresh after a tab change or mode change
        /// adds nothing.
        /// </summary>
        private void ApplyBuyTotalsIfConfirmed()
        {
            if(string.IsNullOrEmpty(pendingBuyItemId))
            {
                return;
            }

            if(pendingBuyItemNumBefore < 0)
            {
                return;
            }

            string itemId = pendingBuyItemId;
            int unitPrice = pendingBuyUnitPrice;
            // Stays 0 when the item is no longer in the list, which counts as no items bought.
            int numAfter = 0;

            ItemData data;
            if(TryGetItemDataById(itemId, out data))
            {
                numAfter = Mathf.Max(0, GetIntValue(data, "Num"));
            }

            // Example: Num 1 before and 3 after gives 2 bought; at a unit price of 70 the buy
            // total grows by 140.
            int boughtCount = numAfter - pendingBuyItemNumBefore;

            // 戻っただけで数量が増えていない時は何もしない
            ClearBuyConfirmTracking();

            // Tracking is already cleared here, so a closed dialog that changed nothing is
            // forgotten and never counted later.
            if(boughtCount <= 0)
            {
                return;
            }

            AddShopBuyResult(boughtCount, unitPrice);
        }

        /// <summary>
        /// Adds sell totals and sets flags only when Num went down since the tap.
        /// </summary>
        private void ApplySellTotalsAndKakejikuFlagsIfConfirmed()
        {
            if(string.IsNullOrEmpty(pendingSellItemId))
            {
                return;
            }

            if(pendingSellItemNumBefore < 0)
            {
                return;
            }

            string itemId = pendingSellItemId;
            int unitPrice = pendingSellUnitPrice;
            // Stays 0 when the item is missing from the reloaded list, so all earlier items count
            // as sold.
            int numAfter = 0;

            ItemData data;
            if(TryGetItemDataById(itemId, out data))
            {
                numAfter = Mathf.Max(0, GetIntValue(data, "Num"));
            }

            // Example: Num 4 before and 1 after gives 3 sold.
            int soldCount = pendingSellItemNumBefore - numAfter;

            // 戻っただけで数量が減っていない時は何もしない
            ClearSellConfirmTracking();

            // The record is already cleared here, so an unchanged count adds nothing now or later.
            if(soldCount <= 0)
            {
                return;
            }

            AddShopSellResult(soldCount, unitPrice);
            // Flags depend on the item id and are set only after a sale actually happened.
            ApplyKakejikuFlagBySoldItemId(itemId);
        }

        /// <summary>
        /// Adds the count and count times unit price to the running buy totals; negative inputs
        /// become 0, so the totals never go down.
        /// </summary>
        private void AddShopBuyResult(int count, int unitPrice)
        {
            if(param == null || param.slg == null)
            {
                return;
            }

            int safeCount = Mathf.Max(0, count);
            int total = Mathf.Max(0, unitPrice) * safeCount;

            param.slg.ShopBuyCount += safeCount;
            param.slg.ShopBuyTotal += total;
        }

        /// <summary>
        /// Adds to the sell count and sell total the same way as buying, with negative inputs
        /// treated as 0.
        /// </summary>
        private void AddShopSellResult(int count, int unitPrice)
        {
            if(param == null || param.slg == null)
            {
                return;
            }

            int safeCount = Mathf.Max(0, count);
            int total = Mathf.Max(0, unitPrice) * safeCount;

            param.slg.ShopSellCount += safeCount;
            param.slg.ShopSellTotal += total;
        }

        /// <summary>
        /// Returns the first item whose id equals the given one, ignoring case, with result left at
        /// its default when nothing matches.
        /// </summary>
        private bool TryGetItemDataById(string itemId, out ItemData result)
        {
            result = default;

            if(string.IsNullOrEmpty(itemId))
            {
                return false;
            }

            for(int i = 0; i < itemDataList.Count; i++)
            {
                ItemData data = itemDataList[i];

                if(string.Equals(data.Id, itemId, StringComparison.OrdinalIgnoreCase))
                {
                    result = data;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each flag is only ever set to true here; selling a matching item never clears it.
        /// </summary>
        private void ApplyKakejikuFlagBySoldItemId(string itemId)
        {
            if(param == null || param.slg == null)
            {
                return;
            }

            if(string.IsNullOrEmpty(itemId))
            {
                return;
            }

            // 売却で掛け軸系を外した時だけ反映
            if(IsKakejikuNgSellItem(itemId))
            {
                // Raised after selling any of the four ids listed in IsKakejikuNgSellItem.
                param.slg.ShopKakejikuNg = true;
            }

            if(IsKakejikuOkSellItem(itemId))
            {
                param.slg.ShopKakejikuOk = true;
            }
        }

        /// <summary>
        /// Id check ignoring case; any of these four ids counts.
        /// </summary>
        private bool IsKakejikuNgSellItem(string itemId)
        {
            return
                string.Equals(itemId, "Item8", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(itemId, "Item9-1", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(itemId, "Item9-2", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(itemId, "Item9-3", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only the id P13 sets the other flag, ignoring case.
        /// </summary>
        private bool IsKakejikuOkSellItem(string itemId)
        {
            return string.Equals(itemId, "P13", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sets click, focus and look for one row from the mode and, in buy mode, the result of
        /// GetBuyAvailability.
        /// </summary>
        private void ApplyItemState(GameObject go, ItemData data)
        {
            ShopItem view = go != null ? go.GetComponent<ShopItem>() : null;

            if(currentMode == ShopMode.Buy)
            {
                BuyAvailability availability = GetBuyAvailability(data);

                switch(availability)
                {
                    // Only this case adds a click handler and shows the buy button.
                    case BuyAvailability.CanBuy:
                        SetupItemClick(go, data, true);
                        SetItemInteractable(go, true);
                        SetItemGrayOut(go, false);

                        if(view != null)
                        {
                            view.SetBuyButtonVisible(true);
                            view.SetSellButtonVisible(false);
                        }
                        break;
                    // Left interactable so the row can be focused and clicked, but with no click
                    // handler; it is greyed and both buttons hidden.
                    case BuyAvailability.NoMoney:
                        SetupItemClick(go, data, false);
                        SetItemInteractable(go, true);
                        SetItemGrayOut(go, true);

                        if(view != null)
                        {
                            view.SetBuyButtonVisible(false);
                            view.SetSellButtonVisible(false);
                        }
                        break;

                    // Focus only: keyboard or pad navigation can reach the row, while raycasts are
                    // blocked so the pointer cannot click it.
                    case BuyAvailability.NumMaxReached:
                    case BuyAvailability.ParamMaxReached:
                        SetupItemClick(go, data, false);
                        SetItemFocusOnly(go, true);
                        SetItemGrayOut(go, true);

                        if(view != null)
                        {
                            view.SetBuyButtonVisible(false);
                            view.SetSellButtonVisible(false);
                        }
                        break;
                }

                return;
            }

            // 売却
            bool canSell = GetIntValue(data, "Num") > 0;

            // For rows built by RefreshItemList this is true, since sell mode already requires Num
            // above zero.
            SetupItemClick(go, data, canSell);
            SetItemInteractable(go, true);
            SetItemGrayOut(go, !canSell);

            if(view != null)
            {
                view.SetBuyButtonVisible(false);
                view.SetSellButtonVisible(canSell);
            }
        }

        /// <summary>
        /// Checks the parameter limit, then the item count limit, then money, and returns the first
        /// reason that applies.
        /// </summary>
        private BuyAvailability GetBuyAvailability(ItemData data)
        {
            if(IsResultParamMaxed(data))
            {
                return BuyAvailability.ParamMaxReached;
            }

            int money = 0;
            try
            {
                // Any exception from reading money counts as 0 money.
                money = (param != null && param.manage != null) ? param.manage.Money : 0;
            }
            catch
            {
                money = 0;
            }

            int buyPrice = GetBuyPrice(data);
            int num = Mathf.Max(0, GetIntValue(data, "Num"));
            int numMax = Mathf.Max(0, GetIntValue(data, "NumMax"));

            if(numMax > 0 && num >= numMax)
            {
                return BuyAvailability.NumMaxReached;
            }

            // A price of 0 or less is always affordable; otherwise, with 50 money and a price of
            // 70 the result is NoMoney.
            bool hasMoney = buyPrice <= 0 || money >= buyPrice;

            if(!hasMoney)
            {
                return BuyAvailability.NoMoney;
            }

            return BuyAvailability.CanBuy;
        }

        /// <summary>
        /// True only when the item names an existing engine parameter whose integer value is 100 or
        /// more; a missing engine, missing parameter or failed read counts as not maxed.
        /// </summary>
        private bool IsResultParamMaxed(ItemData data)
        {
            string resultParam = data.ResultParam;

            if(string.IsNullOrEmpty(resultParam))
            {
                return false;
            }

            // Compared before trimming, so "None" with surrounding spaces goes on to the parameter
            // lookup.
            if(string.Equals(resultParam, "None", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            resultParam = resultParam.Trim();

            AdvEngine engine = Engine;
            if(engine == null)
            {
                return false;
            }

            if(engine.Param == null)
            {
                return false;
            }

            if(!engine.Param.ExistParameter(resultParam))
            {
                return false;
            }

            int value;

            try
            {
                value = engine.Param.GetParameterInt(resultParam);
            }
            catch
            {
                return false;
            }

            // 仕様通り「100になったら買えない」
            return value >= ResultParamMaxValue;
        }

        // interactable を false にすると誰からのクリックも受けないので、Dialog を出さない時はクリックだけ無効化する
        private void SetItemInteractable(GameObject go, bool interactable)
        {
            // Changes every Selectable in the row, inactive children included, and adds a
            // CanvasGroup if missing so raycasts are switched together with interaction.
            if(go == null)
            {
                return;
            }

            Selectable[] selectables = go.GetComponentsInChildren<Selectable>(true);

            for(int i = 0; i < selectables.Length; i++)
            {
                Selectable selectable = selectables[i];

                if(selectable == null)
                {
                    continue;
                }

                selectable.interactable = interactable;
            }

            CanvasGroup canvasGroup = go.GetComponent<CanvasGroup>();
            if(canvasGroup == null)
            {
                canvasGroup = go.AddComponent<CanvasGroup>();
            }

            canvasGroup.interactable = interactable;
            canvasGroup.blocksRaycasts = interactable;
        }

        /// <summary>
        /// Keeps Selectables focusable while always blocking raycasts, so the row can be reached by
        /// navigation but not by the pointer.
        /// </summary>
        private void SetItemFocusOnly(GameObject go, bool focusable)
        {
            if(go == null)
            {
                return;
            }

            Selectable[] selectables = go.GetComponentsInChildren<Selectable>(true);

            for(int i = 0; i < selectables.Length; i++)
            {
                Selectable selectable = selectables[i];

                if(selectable == null)
                {
                    continue;
                }

                selectable.interactable = focusable;
            }

            CanvasGroup canvasGroup = go.GetComponent<CanvasGroup>();
            if(canvasGroup == null)
            {
                canvasGroup = go.AddComponent<CanvasGroup>();
            }

            canvasGroup.interactable = focusable;
            canvasGroup.blocksRaycasts = false;
        }

        // UI差分を壊さないよう、薄くするだけの見た目変更に留める
        private void SetItemGrayOut(GameObject go, bool grayOut)
        {
            // Adds a CanvasGroup if the row lacks one, so alpha can be set.
            if(go == null)
            {
                return;
            }

            CanvasGroup canvasGroup = go.GetComponent<CanvasGroup>();
            if(canvasGroup == null)
            {
                canvasGroup = go.AddComponent<CanvasGroup>();
            }

            // With disabledItemAlpha at 1.0, alpha is 1 in both states, so any visible change
            // depends on ShopItem.SetGrayOut.
            canvasGroup.alpha = grayOut ? disabledItemAlpha : 1.0f;

            // ShopItem 側でボタン色も落としているなら追加対応
            ShopItem shopItem = go.GetComponent<ShopItem>();
            // The row's ShopItem gets the same grey-out state when one is present.
            if(shopItem != null)
            {
                shopItem.SetGrayOut(grayOut);
            }
        }

        /// <summary>
        /// Goes from the last child down so indexes stay valid while destroying; the children stay
        /// until the end of the frame.
        /// </summary>
        private void ClearContent()
        {
            if(content == null)
            {
                return;
            }

            for(int i = content.transform.childCount - 1; i >= 0; i--)
            {
                GameObject.Destroy(content.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Row filter for RefreshItemList: the SlgShop value must be true, then buy mode needs a
        /// raw BuyPrice above 0 and an unmet count limit, and sell mode needs SellPrice and Num
        /// above 0.
        /// </summary>
        private bool IsModeMatch(ItemData data)
        {
            if(!GetBoolValue(data, "SlgShop"))
            {
                return false;
            }

            if(currentMode == ShopMode.Buy)
            {
                return GetIntValue(data, "BuyPrice") > 0 && !IsNumMaxReached(data);
            }

            return GetIntValue(data, "SellPrice") > 0 && GetIntValue(data, "Num") > 0;
        }

        /// <summary>
        /// A missing or non-numeric SlgShopTab reads as 0.
        /// </summary>
        private int GetItemTab(ItemData data)
        {
            return GetIntValue(data, "SlgShopTab");
        }

        // ---------------------------------------------------------
        // リフレクションによる値取得
        // ---------------------------------------------------------

        private bool TryGetMemberValue(object obj, string memberName, out object value)
        {
            // Looks for a public or non-public instance property first and a field second; it
            // returns true even when the found member holds null.
            value = null;

            if(obj == null)
            {
                return false;
            }

            Type type = obj.GetType();

            PropertyInfo prop = type.GetProperty(
                memberName,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if(prop != null)
            {
                value = prop.GetValue(obj);
                return true;
            }

            FieldInfo field = type.GetField(
                memberName,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if(field != null)
            {
                value = field.GetValue(obj);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Missing members, null values and failed conversions all read as 0; a string "120" gives
        /// 120, and a double 2.5 gives 2 because Convert rounds halves to even.
        /// </summary>
        private int GetIntValue(object obj, string memberName)
        {
            object value;

            if(!TryGetMemberValue(obj, memberName, out value))
            {
                return 0;
            }

            if(value == null)
            {
                return 0;
            }

            try
            {
                return Convert.ToInt32(value);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// A bool is used as is; text "true" or "false" in any case is parsed directly; other text
        /// is evaluated as an engine expression.
        /// </summary>
        private bool GetBoolValue(object obj, string memberName)
        {
            object value;

            if(!TryGetMemberValue(obj, memberName, out value))
            {
                return false;
            }

            if(value == null)
            {
                return false;
            }

            if(value is bool)
            {
                return (bool)value;
            }

            string s = value.ToString();

            if(string.IsNullOrWhiteSpace(s))
            {
                return false;
            }

            s = s.Trim();

            if(string.Equals(s, "TRUE", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if(string.Equals(s, "FALSE", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // --- ここから Utage 式評価 ---
            try
            {
                // A missing engine or parameter table throws here and, like a failed expression,
                // is caught, logged and read as false.
                return Engine.Param.CalcExpressionBoolean(s);
            }
            catch(Exception e)
            {
                Debug.LogWarning(
                    "[SlgShopBuySell] Bool条件式の評価に失敗: "
                    + memberName + "='" + s + "'\n"
                    + e,
                    this);
                return false;
            }
        }
    }
}
