/*
 * Shows a confirmation dialog for using, buying or selling one item, where the player picks a
 * quantity with ±1 and ±10 buttons before the change is applied to the item table and to money.
 * ConfirmByItemId looks up the ItemData and passes it to Confirm. Confirm works out the allowed
 * quantity range for the mode, blocks global input and opens the view. OnTapYes applies the stock
 * and money changes and hands a follow-up callback to a coroutine on a persistent host; that
 * coroutine waits for the close animation, unblocks input, then runs the callback. Use effects run
 * from OnDisable after confirmation. A static, reference-counted input block and the coroutine
 * host are shared by every instance.
 */
using System;
using System.Collections;
using System.Linq;
using CommonLib.Manager;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utage;
using UtageExtensions;
using UtageCustom;
using CommonLib.View;

#nullable enable

namespace UserScripts
{
    /// <summary>
    /// アイテム使用／購入／売却確認ダイアログ
    ///
    /// 役割：
    /// - OnTapYes / OnTapNo 等の実処理
    /// - AddQuantity による数量増減
    /// - Yes / No / Shift 系 Button の interactable 管理
    /// - ButtonManager.ForceRefresh() による見た目リフレッシュ要求
    ///
    /// 前画面が SlgShopBuySell の場合、ダイアログ表示中はそのホットキー表示を隠す。
    /// </summary>
    public class DialogItem : UguiView
    {
        /// <summary>
        /// Hidden persistent object that runs the close sequence. Unity stops coroutines when their
        /// GameObject is deactivated, so running them on the dialog itself could cut the sequence
        /// short mid-close.
        /// </summary>
        private static DialogCoroutineHost? s_Host;

        [Header("Ref")]
        [SerializeField] protected AdvEngine engine = default!;
        [SerializeField] public AdvUguiManagerCustom advUguiManager = default!;
        [SerializeField] public Adv adv = default!;
        [SerializeField] public Slg slg = default!;
        [SerializeField] public Param param = default!;
        [SerializeField] public SlgItem slgItem = default!;
        [SerializeField] public Dialog dialog = default!;
        [SerializeField] public CommonLib.Manager.Sound sound = default!;

        [Header("UI")]
        [SerializeField] public TextMeshProUGUI message = default!;
        [SerializeField] public TextMeshProUGUI? itemName;
        [SerializeField] public Image? itemImage;
        [SerializeField] public TextMeshProUGUI num = default!;
        [SerializeField] public Button yes = default!;
        [SerializeField] public Button no = default!;

        [Header("Shift Buttons (Optional)")]
        [SerializeField] public Button? ShiftLeft;
        [SerializeField] public Button? ShiftLeft10;
        [SerializeField] public Button? ShiftRight;
        [SerializeField] public Button? ShiftRight10;

        /// <summary>
        /// Item being confirmed. Changes made to it are written back through param.tbl.SetItemData,
        /// keyed by its Id.
        /// </summary>
        private ItemData currentItemData;
        private string currentItemId = string.Empty;
        private DialogMode currentMode;
        private UguiView? currentPrevView;
        /// <summary>
        /// Negative means no override. GetBuyUnitPrice uses this value instead of BuyPrice only
        /// when it is 0 or more.
        /// </summary>
        private int currentPriceOverride = -1;

        /// <summary>
        /// Allowed range for the selected quantity, reset by every Confirm. When nothing can be
        /// used, sold or bought, maxQuantity ends below minQuantity (for example 0 &lt; 1);
        /// UpdateYesInteractable treats that as the locked state.
        /// </summary>
        private int quantity = 1;
        private int minQuantity = 1;
        private int maxQuantity = 99;

        /// <summary>
        /// Set by OnTapYes and read in OnDisable to decide whether the Use result runs; cleared
        /// again at the end of OnDisable.
        /// </summary>
        private bool isConfirmed;
        /// <summary>
        /// Guards the Yes/No handlers against repeated taps from the first tap until the close
        /// sequence resets it.
        /// </summary>
        private bool isClosing;

        private Coroutine? refreshButtonVisualCoroutine;

        /// <summary>
        /// Number of open input blocks, shared by all dialogs. Global input is restored only when
        /// this count returns to zero.
        /// </summary>
        private static int s_InputBlockCount = 0;
        /// <summary>
        /// Value of InputUtil.EnableInput captured when the first block started; it is restored
        /// after the last unblock.
        /// </summary>
        private static bool s_InputWasEnabledBeforeBlock = true;

        /// <summary>
        /// Creates the host lazily on first use and marks it DontDestroyOnLoad, so later calls
        /// reuse it across scene loads.
        /// </summary>
        private static DialogCoroutineHost EnsureHost()
        {
            if (s_Host != null) return s_Host;
            var go = new GameObject("[DialogCoroutineHost]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_Host = go.AddComponent<DialogCoroutineHost>();
            return s_Host;
        }

        /// <summary>
        /// Resolves the engine, using the serialized field as a cache through
        /// GetAdvEngineCacheFindIfMissing.
        /// </summary>
        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);

        /// <summary>
        /// Null when no engine is found, so callers check it before touching mouse-wheel settings.
        /// </summary>
        protected virtual AdvConfig? Config
        {
            get
            {
                if (this.Engine == null) return null;
                return this.Engine.Config;
            }
        }

        /// <summary>
        /// Runs at SubsystemRegistration so the static host and input counters start fresh on each
        /// play session, even when the editor keeps the domain loaded between runs.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStaticFields()
        {
            s_Host = null;
            s_InputBlockCount = 0;
            s_InputWasEnabledBeforeBlock = true;
        }

        /// <summary>
        /// Detaches each button from parent interactable syncing, then binds the handlers. Missing
        /// optional shift buttons are skipped by RebindOnClick.
        /// </summary>
        void Awake()
        {
            DisableDialogButtonParentSync();
            DisableShiftButtonParentSync();
            RebindOnClick(yes, OnTapYes);
            RebindOnClick(no, OnTapNo);
            RebindOnClick(ShiftLeft, OnTapShiftLeft);
            RebindOnClick(ShiftRight, OnTapShiftRight);
            RebindOnClick(ShiftLeft10, OnTapShiftLeft10);
            RebindOnClick(ShiftRight10, OnTapShiftRight10);
        }

        /// <summary>
        /// ダイアログ本体の Yes / No を、親の ButtonManager の
        /// interactable と二重に同期させない（各ダイアログは DialogItem 側の条件で操作する）。
        /// </summary>
        void DisableDialogButtonParentSync()
        {
            DisableParentSync(yes);
            DisableParentSync(no);
        }

        /// <summary>
        /// While the dialog is enabled, the mouse wheel no longer sends messages or opens the
        /// backlog; OnDisable undoes both. Visuals are refreshed now and once more on the next
        /// frame.
        /// </summary>
        public void OnEnable()
        {
            if (Config != null) Config.IsMouseWheelSendMessage = false;
            if (advUguiManager != null) advUguiManager.DisableMouseWheelBackLog = true;

            RefreshAllButtonVisualsImmediate();
            RequestRefreshAllButtonVisualsNextFrame();
        }

        /// <summary>
        /// Hides the shop hotkey strip before opening, and clears isClosing so a reopened dialog
        /// accepts taps again.
        /// </summary>
        public override void Open()
        {
            SetShopBuySellHotkeyVisible(false);
            base.Open();
            isClosing = false;
            RefreshAllButtonVisualsImmediate();
            RequestRefreshAllButtonVisualsNextFrame();
        }

        /// <summary>
        /// Immediate close, used by OnTapNo: it restores the hotkey and releases one input block
        /// right away, without waiting for the close animation.
        /// </summary>
        public override void Close()
        {
            SetShopBuySellHotkeyVisible(true);
            base.Close();
            UnblockGlobalInput_Safe();
            isClosing = false;
        }

        /// <summary>
        /// itemId（Id）から商品を検索し、確認ダイアログを開く。
        /// 文言は無指定時 Use/Buy/Sell に応じ DialogItemUse/Buy/Sell を使う。
        /// 通知だけのダイアログ等は overrideMessage / overrideItemName で固定文言を直接渡す。
        /// </summary>
        public void ConfirmByItemId(
            string itemId,
            DialogMode mode = DialogMode.Use,
            UguiView? prevView = null,
            string? overrideMessage = null,
            string? overrideItemName = null)
        {
            // Both failure paths return before anything is opened, so no input block is taken.
            if (string.IsNullOrEmpty(itemId))
            {
                UnityEngine.Debug.LogWarning("[DialogItem] ConfirmByItemId failed: itemId is null or empty.");
                return;
            }

            ItemData itemData;
            if (!TryFindItemDataById(itemId, out itemData))
            {
                UnityEngine.Debug.LogWarning($"[DialogItem] ConfirmByItemId failed: ItemData not found. Id={itemId}");
                return;
            }

            // Without an override, the item name is wrapped in 「」 brackets.
            var itemName = string.IsNullOrEmpty(overrideItemName) ? $"「{itemData.ItemName}」" : overrideItemName;
            var message = string.IsNullOrEmpty(overrideMessage) ? GetDefaultMessageByMode(mode) : overrideMessage;
            this.Confirm(itemName, message, itemData, mode, prevView);
        }

        /// <summary>
        /// ダイアログを開いて確認画面を表示する
        /// priceOverride を指定すると、Buy時の料金計算で ItemData.BuyPrice の代わりにそのGoldを使用する。
        /// </summary>
        public void Confirm(string itemName, string message, ItemData itemData, DialogMode mode, UguiView? prevView, int priceOverride = -1)
        {
            // State for the new confirmation replaces anything left over from the previous one,
            // including isConfirmed, so an earlier confirmation cannot run again here.
            currentItemData = itemData;
            currentItemId = itemData.Id ?? string.Empty;
            currentMode = mode;
            currentPrevView = prevView;
            currentPriceOverride = priceOverride;
            isClosing = false;
            isConfirmed = false;
            SetCancelButtonInteractable(true);

            SetMessageTextSafe(message);
            SetItemNameTextSafe(itemName);

            // Defaults before the mode-specific limits are applied.
            quantity = 1;
            minQuantity = 1;
            maxQuantity = 99;

            int newMin = 1;
            int newMax = 99;

            switch (mode)
            {
                case DialogMode.Use:
                case DialogMode.Sell:
                    {
                        // For Use and Sell, the upper limit is the number held, with negatives
                        // treated as 0.
                        newMax = Mathf.Max(0, itemData.Num);
                        // Nothing held (Num 0 gives max 0 < min 1): the dialog still opens to show
                        // the item, but Yes and every shift button are disabled and focus goes to
                        // No.
                        if (newMax < newMin)
                        {
                            quantity = newMin;
                            minQuantity = newMin;
                            maxQuantity = newMax;
                            UpdateQuantityTextSafe();
                            TrySetItemSpriteFromItemData(itemData);
                            SetActiveSafe(yes?.gameObject, true);
                            SetActiveSafe(no?.gameObject, true);
                            if (yes != null) yes.interactable = false;
                            SetShiftButtonsInteractable(false, false, false, false);
                            RefreshAllButtonVisualsImmediate();
                            BlockGlobalInput();
                            Open();
                            FocusButton(no);
                            return;
                        }
                        // With newMin 1 ≤ newMax, this always yields 1, so the quantity starts at
                        // one.
                        quantity = Mathf.Clamp(1, newMin, newMax);
                        break;
                    }

                case DialogMode.Buy:
                    {
                        int currentMoney = 0;
                        try
                        {
                            // Money is read inside try; any failure, or a missing param/manage,
                            // counts as 0 money.
                            currentMoney = (param != null && param.manage != null) ? param.manage.Money : 0;
                        }
                        catch { currentMoney = 0; }

                        int unitPrice = GetBuyUnitPrice(itemData);
                        // A price of 0 leaves money with no practical limit. Example: 250 money at
                        // price 100 gives 250/100 = 2.
                        int maxByMoney = unitPrice > 0 ? Mathf.Max(0, currentMoney / unitPrice) : 999999;
                        int maxByStock;
                        // With a positive NumMax, the limit is the remaining capacity, for example
                        // NumMax 10 and Num 7 gives 3. Otherwise the limit is 99.
                        if (itemData.NumMax > 0)
                        {
                            maxByStock = Mathf.Max(0, itemData.NumMax - itemData.Num);
                        }
                        else
                        {
                            maxByStock = 99;
                        }

                        // The tighter limit wins: with the examples above, min(3, 2) = 2.
                        newMax = Mathf.Min(maxByStock, maxByMoney);
                        // Cannot afford even one, or already full: the same locked state as an
                        // empty Use/Sell.
                        if (newMax < newMin)
                        {
                            quantity = newMin;
                            minQuantity = newMin;
                            maxQuantity = newMax;
                            UpdateQuantityTextSafe();
                            TrySetItemSpriteFromItemData(itemData);
                            SetActiveSafe(yes?.gameObject, true);
                            SetActiveSafe(no?.gameObject, true);
                            if (yes != null) yes.interactable = false;
                            SetShiftButtonsInteractable(false, false, false, false);
                            RefreshAllButtonVisualsImmediate();
                            BlockGlobalInput();
                            Open();
                            FocusButton(no);
                            return;
                        }
                        quantity = Mathf.Clamp(1, newMin, newMax);
                        break;
                    }
            }

            // Extra limits that apply only to Use, after the common range has been set.
            if (mode == DialogMode.Use)
            {
                if (itemData.SlgItemLock)
                {
                    // 1個固定プレイ用：数量変更不可
                    newMin = 1;
                    // A locked item can be used one at a time only, and AddQuantity and the shift
                    // buttons keep it at 1.
                    newMax = Mathf.Min(newMax, 1);
                    quantity = 1;
                }
                else
                {
                    // Otherwise the maximum may shrink so the target parameter does not pass its
                    // _MAX value.
                    LimitMaxQuantityByResultParamMax(itemData, ref newMax);
                }
            }

            minQuantity = newMin;
            maxQuantity = newMax;
            // Pulls the starting quantity into the final range.
            quantity = Mathf.Clamp(quantity, minQuantity, maxQuantity);

            UpdateQuantityTextSafe();
            TrySetItemSpriteFromItemData(itemData);

            SetActiveSafe(yes?.gameObject, true);
            SetActiveSafe(no?.gameObject, true);

            UpdateShiftButtonsInteractivity();
            UpdateYesInteractable();
            RefreshAllButtonVisualsImmediate();
            BlockGlobalInput();
            Open();

            // フォーカス先は最終状態で決める
            FocusButton(yes != null && yes.interactable ? yes : no);
        }

        /// <summary>
        /// Also refreshes the visual through ButtonManager, because ButtonManager does not follow
        /// interactable on its own here.
        /// </summary>
        void SetCancelButtonInteractable(bool interactable)
        {
            if (no == null) return;

            no.interactable = interactable;
            RefreshButtonVisualImmediate(no);
        }

        /// <summary>
        /// A price override of 0 or more replaces BuyPrice. Negative prices are treated as 0, which
        /// makes the item free.
        /// </summary>
        int GetBuyUnitPrice(ItemData itemData)
        {
            if (currentPriceOverride >= 0)
            {
                return Mathf.Max(0, currentPriceOverride);
            }
            return Mathf.Max(0, itemData.BuyPrice);
        }

        // -------------------------
        // Button handlers
        // -------------------------

        public void OnTapYes()
        {
            // Ignores taps while closing or after a confirmation, so effects cannot apply twice.
            if (isClosing || isConfirmed) return;

            isClosing = true;
            isConfirmed = true;

            // All buttons are locked before any data changes, so nothing can be tapped during the
            // close animation.
            if (yes != null) yes.interactable = false;
            if (no != null) no.interactable = false;
            SetShiftButtonsInteractable(false, false, false, false);
            RefreshAllButtonVisualsImmediate();

            // Captured here so the callback still has the bought item and count after the dialog
            // has closed.
            bool shouldUseItemDataAfterBuy = false;
            ItemData useItemDataAfterBuy = default;
            int useCountAfterBuy = 1;
            UguiView? refreshViewAfterBuy = null;

            try
            {
                switch (currentMode)
                {
                    case DialogMode.Use:
                        {
                            // A locked item always consumes exactly one, whatever quantity shows.
                            int useCount = currentItemData.SlgItemLock ? 1 : quantity;
                            // Stock never drops below 0. It is written back only when the table
                            // exists and the item has an Id.
                            currentItemData.Num = Mathf.Max(0, currentItemData.Num - useCount);
                            if (param != null && param.tbl != null && !string.IsNullOrEmpty(currentItemData.Id))
                            {
                                param.tbl.SetItemData(currentItemData.Id, "Num", currentItemData.Num);
                                if (currentItemData.SlgItemLock)
                                {
                                    currentItemData.SlgItemLockUsed = true;
                                    // Marks a locked item as spent; UpdateYesInteractable keeps
                                    // Yes disabled for it from then on.
                                    param.tbl.SetItemData(currentItemData.Id, "SlgItemLockUsed", true);
                                }
                            }

                            // Stores the count actually used, because OnDisable passes quantity to
                            // ExecuteUseResult.
                            quantity = useCount;
                            break;
                        }

                    case DialogMode.Sell:
                        {
                            int nowNum = Mathf.Max(0, currentItemData.Num);
                            // Nothing left to sell: nothing changes and isConfirmed is cleared,
                            // but the dialog still closes below.
                            if (nowNum <= 0)
                            {
                                isConfirmed = false;
                                break;
                            }

                            int count = Mathf.Clamp(quantity, 1, nowNum);
                            if (count <= 0)
                            {
                                isConfirmed = false;
                                break;
                            }

                            int unitPrice = Mathf.Max(0, currentItemData.SellPrice);

                            currentItemData.Num = Mathf.Max(0, currentItemData.Num - count);
                            if (param != null && param.tbl != null && !string.IsNullOrEmpty(currentItemData.Id))
                            {
                                param.tbl.SetItemData(currentItemData.Id, "Num", currentItemData.Num);
                            }

                            int currentMoney = 0;
                            try
                            {
                                currentMoney = (param != null && param.manage != null) ? param.manage.Money : 0;
                            }
                            catch { currentMoney = 0; }

                            // Multiplies in long and clamps into the int range so a large sale
                            // cannot wrap. Example: price 50 × 3 added to 100 money gives 250.
                            long earned = (long)unitPrice * count;
                            long newMoney = currentMoney + earned;
                            int clampedMoney = newMoney > int.MaxValue ? int.MaxValue : (newMoney < 0 ? 0 : (int)newMoney);

                            if (param != null && param.manage != null)
                            {
                                param.manage.Money = clampedMoney;
                            }

                            // Sound failures, including a missing sound reference, are swallowed
                            // so they cannot stop the sale.
                            try { sound.se.PlayByKey("MoneyUp"); } catch { }
                            break;
                        }

                    // Limits are recomputed at confirmation time from current money and stock
                    // rather than trusting the displayed quantity.
                    case DialogMode.Buy:
                        {
                            int currentMoney = 0;
                            try
                            {
                                currentMoney = (param != null && param.manage != null) ? param.manage.Money : 0;
                            }
                            catch { currentMoney = 0; }

                            int unitPrice = GetBuyUnitPrice(currentItemData);
                            // A free item is not capped by money: the limit equals quantity
                            // itself.
                            int maxByMoney = unitPrice > 0 ? Mathf.Max(0, currentMoney / unitPrice) : quantity;

                            int maxByStock;
                            if (currentItemData.NumMax > 0)
                            {
                                maxByStock = Mathf.Max(0, currentItemData.NumMax - currentItemData.Num);
                            }
                            else
                            {
                                // Without NumMax, stock does not cap the purchase; the limit again
                                // equals quantity.
                                maxByStock = quantity;
                            }

                            int actualMax = Mathf.Min(maxByMoney, maxByStock);
                            // If actualMax is 0, Unity's Mathf.Clamp checks the minimum first and
                            // then returns the maximum, so buyCount becomes 0 and nothing is
                            // bought.
                            int buyCount = Mathf.Clamp(quantity, 1, actualMax);

                            if (buyCount > 0)
                            {
                                long cost = (long)unitPrice * buyCount;
                                long newMoney = (long)currentMoney - cost;
                                // Money is floored at 0. Example: 250 money minus 2 × 100 leaves
                                // 50.
                                int clampedMoney = newMoney < 0 ? 0 : (newMoney > int.MaxValue ? int.MaxValue : (int)newMoney);
                                if (param != null && param.manage != null)
                                {
                                    param.manage.Money = clampedMoney;
                                }

                                // Stock rises by the bought count and is capped at NumMax when one
                                // is set.
                                currentItemData.Num = Mathf.Max(0, currentItemData.Num + buyCount);
                                if (currentItemData.NumMax > 0)
                                {
                                    currentItemData.Num = Mathf.Min(currentItemData.Num, currentItemData.NumMax);
                                }
                                if (param != null && param.tbl != null && !string.IsNullOrEmpty(currentItemData.Id))
                                {
                                    param.tbl.SetItemData(currentItemData.Id, "Num", currentItemData.Num);
                                }

                                // Items flagged SlgShopUse take effect right after purchase, with
                                // the bought count, once the dialog has closed.
                                if (currentItemData.SlgShopUse)
                                {
                                    shouldUseItemDataAfterBuy = true;
                                    useItemDataAfterBuy = currentItemData;
                                    useCountAfterBuy = buyCount;
                                    refreshViewAfterBuy = currentPrevView;
                                }

                                try { sound.se.PlayByKey("MoneyDown"); } catch { }
                            }
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged; the dialog still closes and input is still released
                // below.
                UnityEngine.Debug.LogError($"[DialogItem.OnTapYes] Exception: {e}");
            }

            UnityAction? cb = null;
            if (shouldUseItemDataAfterBuy)
            {
                // Applies the item's result first, then refreshes the previous view. Each step is
                // isolated so a failure in one does not skip the other.
                cb = () =>
                {
                    try
                    {
                        int count = Mathf.Max(1, useCountAfterBuy);
                        ExecuteUseResult(useItemDataAfterBuy, count);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }

                    if (refreshViewAfterBuy is IRefreshView refreshView)
                    {
                        try { refreshView.Refresh(); }
                        catch (Exception e) { UnityEngine.Debug.LogException(e); }
                    }
                };
            }
            else
            {
                // Without a post-buy use, the previous view is refreshed if it supports
                // IRefreshView; otherwise slgItem is refreshed if it was the previous view.
                var prev = currentPrevView;
                if (prev is IRefreshView iview)
                {
                    cb = () =>
                    {
                        try { iview.Refresh(); } catch (Exception e) { UnityEngine.Debug.LogException(e); }
                    };
                }
                else if (slgItem != null && currentPrevView != null && (object)currentPrevView == (object)slgItem)
                {
                    cb = () =>
                    {
                        try { slgItem.Refresh(); } catch (Exception e) { UnityEngine.Debug.LogException(e); }
                    };
                }
            }

            // Closing and the callback both go through the persistent host, so the callback runs
            // after the close animation ends.
            RunCloseAndInvokeNextFrame(cb);
        }

        /// <summary>
        /// Cancel changes no data. It locks the buttons and closes at once, releasing the input
        /// block through Close.
        /// </summary>
        public void OnTapNo()
        {
            if (isClosing) return;
            isClosing = true;
            isConfirmed = false;
            if (yes != null) yes.interactable = false;
            SetCancelButtonInteractable(false);
            SetShiftButtonsInteractable(false, false, false, false);
            RefreshAllButtonVisualsImmediate();

            Close();
        }

        /// <summary>
        /// Each shift button maps to a step size, and AddQuantity handles clamping and tens
        /// alignment.
        /// </summary>
        public void OnTapShiftLeft() => AddQuantity(-1);
        public void OnTapShiftLeft10() => AddQuantity(-10);
        public void OnTapShiftRight() => AddQuantity(+1);
        public void OnTapShiftRight10() => AddQuantity(+10);

        /// <summary>
        /// Both helpers expect non-negative input. RoundDownTo10(23) is 20; StepToNext10(23) is 30,
        /// while StepToNext10(20) stays 20, so callers add 10 themselves when already aligned.
        /// </summary>
        private static int RoundDownTo10(int x) => (x / 10) * 10;
        private static int StepToNext10(int x) => ((x + 9) / 10) * 10;

        void AddQuantity(int delta)
        {
            // A locked Use item stays pinned at 1, and its buttons are refreshed in the disabled
            // state.
            if (currentMode == DialogMode.Use && currentItemData.SlgItemLock)
            {
                quantity = 1;
                UpdateQuantityTextSafe();
                UpdateShiftButtonsInteractivity();
                UpdateYesInteractable();
                RefreshAllButtonVisualsImmediate();
                return;
            }

            int before = quantity;
            int next = quantity;

            // ±10 snaps to multiples of ten. From 23: +10 gives 30 and -10 gives 20. From 30: +10
            // gives 40. From 10: -10 gives 0, which is clamped up to minQuantity 1.
            if (Mathf.Abs(delta) == 10)
            {
                if (delta > 0)
                {
                    bool isAligned = (quantity % 10) == 0;
                    int target = isAligned ? quantity + 10 : StepToNext10(quantity);
                    next = Mathf.Clamp(target, minQuantity, maxQuantity);
                }
                else
                {
                    bool isAligned = (quantity % 10) == 0;
                    int target = isAligned ? quantity - 10 : RoundDownTo10(quantity);
                    next = Mathf.Clamp(target, minQuantity, maxQuantity);
                }
            }
            else
            {
                // ±1 steps are clamped into [minQuantity, maxQuantity].
                next = Mathf.Clamp(quantity + delta, minQuantity, maxQuantity);
            }

            // Text, buttons and visuals are updated only when the value actually changed, for
            // example not when -1 is tapped at the minimum.
            if (next != before)
            {
                quantity = next;
                UpdateQuantityTextSafe();
                UpdateShiftButtonsInteractivity();
                UpdateYesInteractable();
                RefreshAllButtonVisualsImmediate();
            }
        }

        // -------------------------
        // UI helpers
        // -------------------------

        void UpdateQuantityTextSafe()
        {
            try
            {
                // The quantity label is skipped if unassigned. Errors are logged as warnings
                // instead of thrown.
                if (num != null) num.text = quantity.ToString();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("[DialogItem] UpdateQuantityTextSafe failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Each button is enabled only if pressing it would change the quantity, using the same
        /// targets as AddQuantity. Example: with max 25 and quantity 25 both increase buttons turn
        /// off; at quantity 1 the -10 target of 0 clamps back to 1, so -10 turns off.
        /// </summary>
        void UpdateShiftButtonsInteractivity()
        {
            if (currentMode == DialogMode.Use && currentItemData.SlgItemLock)
            {
                SetShiftButtonsInteractable(false, false, false, false);
                return;
            }

            bool dec1 = quantity > minQuantity;
            bool inc1 = quantity < maxQuantity;

            int nextInc10Raw = (quantity % 10) == 0 ? quantity + 10 : StepToNext10(quantity);
            int nextInc10 = Mathf.Clamp(nextInc10Raw, minQuantity, maxQuantity);
            bool inc10 = nextInc10 > quantity;

            int nextDec10Raw = (quantity % 10) == 0 ? quantity - 10 : RoundDownTo10(quantity);
            int nextDec10 = Mathf.Clamp(nextDec10Raw, minQuantity, maxQuantity);
            bool dec10 = nextDec10 < quantity;

            SetShiftButtonsInteractable(dec1, dec10, inc1, inc10);
        }

        /// <summary>
        /// Any shift button that is not assigned is skipped. Visuals are refreshed straight after.
        /// </summary>
        void SetShiftButtonsInteractable(bool dec1, bool dec10, bool inc1, bool inc10)
        {
            if (ShiftLeft != null) ShiftLeft.interactable = dec1;
            if (ShiftLeft10 != null) ShiftLeft10.interactable = dec10;
            if (ShiftRight != null) ShiftRight.interactable = inc1;
            if (ShiftRight10 != null) ShiftRight10.interactable = inc10;

            RefreshShiftButtonsVisualImmediate();
        }

        void DisableShiftButtonParentSync()
        {
            DisableParentSync(ShiftLeft);
            DisableParentSync(ShiftLeft10);
            DisableParentSync(ShiftRight);
            DisableParentSync(ShiftRight10);
        }

        /// <summary>
        /// Buttons without a ButtonManager are left alone.
        /// </summary>
        void DisableParentSync(Button? target)
        {
            if (target == null) return;

            var buttonManager = target.GetComponent<ButtonManager>();
            if (buttonManager != null)
            {
                // ダイアログのボタンはシーン側の手動有効/無効設定を真として扱う。
                // 親の InputActionManager の状態へは追従させない。
                buttonManager.SetSyncInteractableWithParentInputActionManager(false);
            }
        }

        /// <summary>
        /// Recomputes whether Yes may be pressed, using the current quantity and live item and
        /// money data.
        /// </summary>
        void UpdateYesInteractable()
        {
            if (yes == null) return;

            bool canYes = false;

            switch (currentMode)
            {
                case DialogMode.Use:
                    {
                        int nowNum = Mathf.Max(0, currentItemData.Num);
                        // A locked item that has already been spent can never be confirmed again.
                        if (currentItemData.SlgItemLockUsed)
                        {
                            canYes = false;
                        }
                        else
                        {
                            // maxQuantity ≥ minQuantity rules out the locked "nothing possible"
                            // state set up in Confirm.
                            canYes = nowNum > 0
                                && quantity >= minQuantity
                                && quantity <= nowNum
                                && maxQuantity >= minQuantity;
                        }

                        break;
                    }

                case DialogMode.Sell:
                    {
                        int nowNum = Mathf.Max(0, currentItemData.Num);
                        // Selling more than is held is refused.
                        canYes = nowNum > 0
                                 && quantity >= minQuantity
                                 && quantity <= nowNum
                                 && maxQuantity >= minQuantity;
                        break;
                    }

                case DialogMode.Buy:
                    {
                        int currentMoney = 0;
                        try
                        {
                            currentMoney = (param != null && param.manage != null) ? param.manage.Money : 0;
                        }
                        catch { currentMoney = 0; }

                        // Cost is computed in long before comparing with money. Example: price 100
                        // × 3 = 300 against 250 money disables Yes.
                        long cost = (long)GetBuyUnitPrice(currentItemData) * quantity;
                        bool canAfford = cost <= currentMoney;

                        canYes = quantity >= minQuantity && canAfford && maxQuantity >= minQuantity;
                        break;
                    }
            }

            yes.interactable = canYes;
            RefreshButtonVisualImmediate(yes);
        }

        /// <summary>
        /// Only an active button is selected. A missing EventSystem or any error is ignored,
        /// leaving focus unchanged.
        /// </summary>
        void FocusButton(Button? btn)
        {
            try
            {
                var go = GetActiveGameObject(btn);
                if (go != null)
                {
                    EventSystem.current?.SetSelectedGameObject(go);
                }
            }
            catch { }
        }

        // -------------------------
        // Close / next-frame invoke
        // -------------------------

        void RunCloseAndInvokeNextFrame(UnityAction? cb)
        {
            // The coroutine runs on the persistent host, so deactivating the dialog during close
            // does not stop it.
            var host = EnsureHost();
            host.StartCoroutine(CoCloseAndInvokeWhenTransitionEnds(this, cb));
        }

        /// <summary>
        /// Closes the view, waits one frame, then polls the UguiViewAnimator until it stops playing
        /// or 3 seconds pass. It then releases the input block, clears isClosing and runs the
        /// callback. With only an ITransition, or neither component, the wait ends at the first
        /// check. If closing throws, waiting is skipped but cleanup and the callback still run.
        /// </summary>
        static IEnumerator CoCloseAndInvokeWhenTransitionEnds(DialogItem dlg, UnityAction? cbLocal)
        {
            if (dlg != null)
            {
                bool closeStarted = false;
                try
                {
                    dlg.base_Close_Safe();
                    closeStarted = true;
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }

                if (closeStarted)
                {
                    const float timeout = 3.0f;
                    float elapsed = 0f;

                    // Waits one frame before polling IsPlaying.
                    yield return null;

                    var animator = dlg.GetComponent<UguiViewAnimator>();
                    var transition = dlg.GetComponent<ITransition>();

                    while (elapsed < timeout)
                    {
                        bool isPlaying = false;

                        if (animator != null)
                        {
                            isPlaying = animator.IsPlaying;
                        }
                        else if (transition != null)
                        {
                            isPlaying = false;
                        }

                        if (!isPlaying)
                        {
                            break;
                        }

                        // Unscaled time lets the 3-second timeout advance even when Time.timeScale
                        // is 0.
                        elapsed += Time.unscaledDeltaTime;
                        yield return null;
                    }
                }
            }

            if (dlg != null)
            {
                // The input block is released here, not in base_Close_Safe, so input stays blocked
                // until the close animation is done.
                try { dlg.UnblockGlobalInput_Safe(); } catch { }
                dlg.isClosing = false;
            }

            try
            {
                cbLocal?.Invoke();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Same as Close, but it leaves the input block in place for the coroutine to release.
        /// </summary>
        void base_Close_Safe()
        {
            SetShopBuySellHotkeyVisible(true);
            base.Close();
        }

        bool IsCurrentPrevViewSlgShopBuySell()
        {
            // Falls back to prevView when Confirm was given none. The match is on the GameObject
            // name "SlgShopBuySell" only.
            var targetPrevView = currentPrevView != null ? currentPrevView : prevView;
            return targetPrevView != null && targetPrevView.name == "SlgShopBuySell";
        }

        /// <summary>
        /// The hotkey strip is hidden by disabling its component and, when it has a CanvasGroup,
        /// setting alpha to 0.
        /// </summary>
        void SetShopBuySellHotkeyVisible(bool visible)
        {
            if (!IsCurrentPrevViewSlgShopBuySell()) return;
            if (slg == null || slg.shopBuySell == null || slg.shopBuySell.inputDeviceHotkey == null) return;

            slg.shopBuySell.inputDeviceHotkey.enabled = visible;
            var group = slg.shopBuySell.inputDeviceHotkey.GetComponent<CanvasGroup>();
            if (group != null) group.alpha = visible ? 1f : 0f;
        }

        /// <summary>
        /// Nested blocks only increase the count. Example: two dialogs blocking gives a count of 2,
        /// and input returns only after both unblock.
        /// </summary>
        void BlockGlobalInput()
        {
            if (s_InputBlockCount == 0)
            {
                s_InputWasEnabledBeforeBlock = InputUtil.EnableInput;
                InputUtil.EnableInput = false;
            }
            s_InputBlockCount++;
        }

        /// <summary>
        /// Does nothing at zero, so an extra unblock cannot push the count negative or restore
        /// input too early.
        /// </summary>
        void UnblockGlobalInput_Safe()
        {
            if (s_InputBlockCount <= 0) return;

            s_InputBlockCount--;
            if (s_InputBlockCount == 0)
            {
                InputUtil.EnableInput = s_InputWasEnabledBeforeBlock;
            }
        }

        /// <summary>
        /// Stops any pending visual refresh, because a coroutine on this object cannot continue
        /// once it is disabled.
        /// </summary>
        protected void OnDisable()
        {
            if (refreshButtonVisualCoroutine != null)
            {
                StopCoroutine(refreshButtonVisualCoroutine);
                refreshButtonVisualCoroutine = null;
            }

            if (Config != null) Config.IsMouseWheelSendMessage = true;
            if (advUguiManager != null) advUguiManager.DisableMouseWheelBackLog = false;

            // When the whole object is inactive, every dialog's block is dropped at once and the
            // saved input state is restored, so input cannot stay blocked after the dialog goes
            // away.
            if (!gameObject.activeInHierarchy)
            {
                s_InputBlockCount = 0;
                InputUtil.EnableInput = s_InputWasEnabledBeforeBlock;
                isClosing = false;
            }

            // Use effects run here, after the dialog is disabled, with the count OnTapYes stored
            // in quantity. Clearing isConfirmed below makes them run once per confirmation.
            if (isConfirmed && currentMode == DialogMode.Use)
            {
                try
                {
                    ExecuteUseResult(currentItemData, quantity);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError($"[DialogItem.OnDisable] Exception: {e}");
                }
            }

            isConfirmed = false;
        }

        /// <summary>
        /// 「使う」の実行結果（Resultの種類）に応じた処理。
        /// </summary>
        void ExecuteUseResult(ItemData itemData, int count)
        {
            // Nothing runs without an engine. Result types are compared case-insensitively; types
            // other than Scenario and Param do nothing.
            if (this.Engine == null)
            {
                UnityEngine.Debug.LogWarning("[DialogItem] ExecuteUseResult failed: Engine is null.");
                return;
            }

            string resultType = itemData.ResultType ?? String.Empty;

            if (string.Equals(resultType, "Scenario", StringComparison.OrdinalIgnoreCase))
            {
                // For Scenario, the SLG UI is hidden and play jumps to the scenario named in
                // Result, if one is given.
                slg?.HideUi("");
                if (!string.IsNullOrEmpty(itemData.Result))
                {
                    slg.JumpScenario(itemData.Result);
                }
                return;
            }

            if (string.Equals(resultType, "Param", StringComparison.OrdinalIgnoreCase))
            {
                // For Param, the Result expression is evaluated once per unit, so 3 units apply it
                // 3 times.
                string expr = itemData.Result;
                if (!string.IsNullOrEmpty(expr) && this.Engine.Param != null)
                {
                    int loop = Mathf.Max(1, count);
                    for (int j = 0; j < loop; j++)
                    {
                        var parser = this.Engine.Param.CreateExpression(expr);
                        this.Engine.Param.CalcExpression(parser);
                    }
                }

                // Afterwards the target parameter is pulled back down to its _MAX value if it went
                // over.
                ClampItemParamToMax(itemData);

                // An empty message, or "None", shows no alert and plays no sound.
                string msg = itemData.ResultDialogMessage;
                if (!string.IsNullOrEmpty(msg) && !string.Equals(msg, "None", StringComparison.OrdinalIgnoreCase))
                {
                    int per = 0;
                    if (!Int32.TryParse(itemData.ResultValue, out per))
                    {
                        per = 0;
                    }

                    // {Num} becomes ResultValue × count. Example: ResultValue "5" and count 3
                    // shows 15; a non-numeric ResultValue shows 0.
                    int total = per * Mathf.Max(1, count);
                    msg = msg.Replace("{Num}", total.ToString());

                    try
                    {
                        if (sound != null && sound.se != null && !string.IsNullOrEmpty(itemData.ResultSe))
                        {
                            sound.se.PlayByKey(itemData.ResultSe);
                        }
                    }
                    catch { }

                    if (dialog != null)
                    {
                        dialog.Alert(msg, null);
                    }
                }

                return;
            }
        }

        private void ClampItemParamToMax(ItemData itemData)
        {
            // Needs a numeric-looking ResultValue that is not "None", a ResultParam, and both the
            // parameter and its "_MAX" counterpart to exist. Example: HP 120 with HP_MAX 100
            // evaluates "HP=HP_MAX".
            if (this.Engine == null || this.Engine.Param == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(itemData.ResultValue) ||
                string.Equals(itemData.ResultValue, "None", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (string.IsNullOrEmpty(itemData.ResultParam))
            {
                return;
            }

            var targetParam = itemData.ResultParam;
            var maxParamName = targetParam + "_MAX";

            if (!this.Engine.Param.ExistParameter(targetParam))
            {
                return;
            }
            if (!this.Engine.Param.ExistParameter(maxParamName))
            {
                return;
            }

            float current = this.Engine.Param.GetParameterFloat(targetParam);
            float max = this.Engine.Param.GetParameterFloat(maxParamName);

            if (current > max)
            {
                string clampExpr = targetParam + "=" + maxParamName;
                var parser = this.Engine.Param.CreateExpression(clampExpr);
                this.Engine.Param.CalcExpression(parser);
            }
        }

        private bool TryFindItemDataById(string itemId, out ItemData result)
        {
            // Returns the first entry whose Id matches exactly (case-sensitive). result stays
            // default on every failure path.
            result = default;

            if (string.IsNullOrEmpty(itemId))
            {
                return false;
            }

            if (param == null || param.tbl == null)
            {
                UnityEngine.Debug.LogWarning("[DialogItem] TryFindItemDataById failed: param or param.tbl is null.");
                return false;
            }

            var list = param.tbl.GetItemData();
            if (list == null || list.Count == 0)
            {
                return false;
            }

            for (int i = 0; i < list.Count; ++i)
            {
                if (list[i].Id == itemId)
                {
                    result = list[i];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Localized key by mode; any mode not listed falls back to the Use text.
        /// </summary>
        private string GetDefaultMessageByMode(DialogMode mode)
        {
            switch (mode)
            {
                case DialogMode.Buy:
                    return LanguageManagerBase.Instance.LocalizeText("UtageDialogItemBuy");
                case DialogMode.Sell:
                    return LanguageManagerBase.Instance.LocalizeText("UtageDialogItemSell");
                default:
                    return LanguageManagerBase.Instance.LocalizeText("UtageDialogItemUse");
            }
        }

        /// <summary>
        /// Removing first prevents the same runtime listener from being registered twice on the
        /// button.
        /// </summary>
        private static void RebindOnClick(Button? button, UnityAction onClick)
        {
            if (button == null || onClick == null) return;
            button.onClick.RemoveListener(onClick);
            button.onClick.AddListener(onClick);
        }

        /// <summary>
        /// Calls SetActive only when the state differs.
        /// </summary>
        private static void SetActiveSafe(GameObject? target, bool active)
        {
            if (target == null) return;
            if (target.activeSelf != active)
            {
                target.SetActive(active);
            }
        }

        private void SetItemNameTextSafe(string text)
        {
            try
            {
                if (itemName != null)
                {
                    itemName.text = text ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("[DialogItem] SetItemNameTextSafe failed: " + ex.Message);
            }
        }

        private void SetMessageTextSafe(string text)
        {
            try
            {
                if (message != null)
                {
                    message.text = text ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("[DialogItem] SetMessageTextSafe failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns null for a missing button or one inactive in the hierarchy, so focus never lands
        /// on a hidden object.
        /// </summary>
        private static GameObject? GetActiveGameObject(Button? button)
        {
            if (button == null) return null;
            var go = button.gameObject;
            return (go != null && go.activeInHierarchy) ? go : null;
        }

        /// <summary>
        /// The image is hidden when the item has no Id, when no sprite is found under the "Item"
        /// category, or when loading throws.
        /// </summary>
        private void TrySetItemSpriteFromItemData(ItemData itemData)
        {
            if (itemImage == null) return;

            if (string.IsNullOrEmpty(itemData.Id))
            {
                itemImage.sprite = null;
                itemImage.enabled = false;
                return;
            }

            try
            {
                var sprite = slg != null ? slg.LoadSpriteSafe(itemData.Id, "Item") : null;
                itemImage.sprite = sprite;
                itemImage.enabled = sprite != null;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("[DialogItem] Load Sprite failed: " + ex.Message);
                itemImage.sprite = null;
                itemImage.enabled = false;
            }
        }

        /// <summary>
        /// Caps how many may be used so the parameter stays within its max. The name is trimmed,
        /// and the max name is that name in upper case plus "_MAX" (e.g. "hp" looks up "HP_MAX").
        /// Example: HP 70, HP_MAX 100, ResultValue "10", newMax 5 gives remain 30, 30/10 = 3, so
        /// newMax becomes 3.
        /// </summary>
        private void LimitMaxQuantityByResultParamMax(ItemData itemData, ref int newMax)
        {
            if (string.IsNullOrEmpty(itemData.ResultParam) ||
                string.Equals(itemData.ResultParam, "None", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var targetParam = itemData.ResultParam.Trim();
            var maxParamName = targetParam.ToUpperInvariant() + "_MAX";

            if (this.Engine == null || this.Engine.Param == null)
            {
                return;
            }

            if (!this.Engine.Param.ExistParameter(targetParam))
            {
                return;
            }
            if (!this.Engine.Param.ExistParameter(maxParamName))
            {
                return;
            }

            int current = 0;
            int max = 0;
            try
            {
                current = this.Engine.Param.GetParameterInt(targetParam);
                max = this.Engine.Param.GetParameterInt(maxParamName);
            }
            catch
            {
                return;
            }

            // Already at or above max leaves remain 0, yet the Max(1, …) below still allows one
            // use.
            int remain = Mathf.Max(0, max - current);

            int per = 0;
            // A missing, non-numeric or non-positive ResultValue counts as 1 per use.
            if (!Int32.TryParse(itemData.ResultValue, out per) || per <= 0)
            {
                per = 1;
            }
            var maxFromParam = remain / per;
            newMax = Mathf.Max(1, Mathf.Min(newMax, maxFromParam));
        }

        /// <summary>
        /// Refreshes all four shift buttons; unassigned ones are skipped inside
        /// RefreshButtonVisualImmediate.
        /// </summary>
        private void RefreshShiftButtonsVisualImmediate()
        {
            RefreshButtonVisualImmediate(ShiftLeft);
            RefreshButtonVisualImmediate(ShiftLeft10);
            RefreshButtonVisualImmediate(ShiftRight);
            RefreshButtonVisualImmediate(ShiftRight10);
        }

        /// <summary>
        /// Refreshes Yes and No, then every shift button.
        /// </summary>
        private void RefreshAllButtonVisualsImmediate()
        {
            RefreshButtonVisualImmediate(yes);
            RefreshButtonVisualImmediate(no);
            RefreshShiftButtonsVisualImmediate();
        }

        /// <summary>
        /// ボタンに付いた ButtonManager へ ForceRefresh を要求し、
        /// 現在の interactable に合わせて見た目をその場で更新する。
        /// </summary>
        private void RefreshButtonVisualImmediate(Button? button)
        {
            if (button == null) return;
            var buttonManager = button.GetComponent<ButtonManager>();
            if (buttonManager != null)
            {
                buttonManager.ForceRefresh();
            }
        }

        private void RequestRefreshAllButtonVisualsNextFrame()
        {
            // Unity cannot start a coroutine on an inactive object, so the request is dropped in
            // that case.
            if (!gameObject.activeInHierarchy) return;

            // A pending request is replaced, so at most one delayed refresh is queued.
            if (refreshButtonVisualCoroutine != null)
            {
                StopCoroutine(refreshButtonVisualCoroutine);
            }

            refreshButtonVisualCoroutine = StartCoroutine(CoRefreshAllButtonVisualsNextFrame());
        }

        /// <summary>
        /// Waits one frame, refreshes every button, then clears the handle so the next request
        /// starts clean.
        /// </summary>
        IEnumerator CoRefreshAllButtonVisualsNextFrame()
        {
            yield return null;
            RefreshAllButtonVisualsImmediate();
            refreshButtonVisualCoroutine = null;
        }

        // -------------------------
        // Getter / Debug
        // -------------------------
        public int GetSelectedQuantity() => quantity;
        /// <summary>
        /// These getters report the state from the last Confirm, which remains after the dialog
        /// closes.
        /// </summary>
        public ItemData GetCurrentItemData() => currentItemData;
        public string GetCurrentItemId() => currentItemId;
        public DialogMode GetCurrentMode() => currentMode;

        // -------------------------
        // Nested host
        // -------------------------
        private class DialogCoroutineHost : MonoBehaviour { }

        /// <summary>
        /// Numeric values are fixed at 0–2; any other value is handled as Use by
        /// GetDefaultMessageByMode.
        /// </summary>
        public enum DialogMode
        {
            Use = 0,
            Buy = 1,
            Sell = 2,
        }
    }
}
