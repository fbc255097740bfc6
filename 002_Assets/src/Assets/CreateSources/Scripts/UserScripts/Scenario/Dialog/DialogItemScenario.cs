/*
 * Shows an item dialog in one of two layouts: an OK-only alert that puts an item's name before the
 * message and shows its sprite, or a yes/no confirm with plain text. Opening through Alert or
 * Confirm stores the callbacks, switches to the matching button panel, raises a static input-block
 * counter and calls Open. A tap copies the callback out, clears the stored actions and starts a
 * coroutine on a persistent host. That coroutine closes the view, waits for its animation,
 * suppresses hover, releases the input block and runs the callback before or after closing.
 * OnEnable and OnDisable switch Utage's mouse-wheel handling off and back on.
 */
using CommonLib.EventSystem;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using Utage;
using UtageExtensions;
using UtageCustom;
using CommonLib.Manager;

namespace UserScripts
{
    /// <summary>
    /// シナリオ分岐用のダイアログ
    /// </summary>
    public class DialogItemScenario : UguiView
    {
        // ==== Static coroutine host ====
        private static DialogCoroutineHost s_Host;

        /// <summary>
        /// May be left empty: Engine fills it through GetAdvEngineCacheFindIfMissing, which takes
        /// this field by ref.
        /// </summary>
        [UnityEngine.SerializeField] protected AdvEngine engine;
        [UnityEngine.SerializeField] public  Adv        adv;
        [UnityEngine.SerializeField] public  Slg        slg;
        /// <summary>
        /// Alert reads param.tbl to look up item data by id.
        /// </summary>
        [UnityEngine.SerializeField] public Param param;
        [UnityEngine.SerializeField] private UtageUguiSaveLoadCustom saveLoad;
        [UnityEngine.SerializeField] private UtageUguiConfigCustom  config;
        [UnityEngine.SerializeField] private UtageUguiGalleryCustom gallery;
        [UnityEngine.SerializeField] public  AdvUguiManagerCustom   advUguiManager;

        [UnityEngine.Header("UI")]
        [UnityEngine.SerializeField] private TextMeshProUGUI message;
        [UnityEngine.SerializeField] private Image           itemImage;
        [UnityEngine.SerializeField] private GameObject confirm; // 「はい／いいえ」
        [UnityEngine.SerializeField] private GameObject alert;   // 「はい」（OK相当）
        [UnityEngine.SerializeField] private Button    ok;       // はい（OK）
        [UnityEngine.SerializeField] private Button    yes;      // はい
        [UnityEngine.SerializeField] private Button    no;       // いいえ

        /// <summary>
        /// Callbacks for the current opening. ResetActions clears all three, and each opening then
        /// sets only the ones its layout uses.
        /// </summary>
        private UnityAction actionYes;
        private UnityAction actionNo;
        private UnityAction actionOk;
        /// <summary>
        /// When true, the callback runs before Close. Otherwise it runs after the close animation,
        /// the hover suppression and the input unblock.
        /// </summary>
        private bool        invokeBeforeClose;
        /// <summary>
        /// Set by the first tap. Cleared by Open, by the end of the close coroutine, or by
        /// OnDisable, so taps made while closing are ignored.
        /// </summary>
        private bool        isClosing;
        
        [UnityEngine.Header("Hover Suppress After Close")]
        [UnityEngine.SerializeField] private bool  suppressHoverAfterClose             = true;
        /// <summary>
        /// Seconds of hover suppression requested from UiHoverBlocker once the dialog has closed.
        /// Not used when suppressHoverAfterClose is false.
        /// </summary>
        [UnityEngine.SerializeField] private float hoverSuppressSecondsAfterClose      = 0.18f;
        
        /// <summary>
        /// Shared by every DialogItemScenario instance and counts opens not yet released. Example:
        /// two opens save EnableInput=true, set it false and reach count 2. The first close drops
        /// the count to 1 and input stays off. The second drops it to 0 and restores true.
        /// </summary>
        private static int s_InputBlockCount = 0;
        private static bool s_InputWasEnabledBeforeBlock = true;

        /// <summary>
        /// Creates the host lazily on a DontDestroyOnLoad object, so close coroutines keep running
        /// if this dialog's GameObject is deactivated or its scene unloads. Later calls reuse it,
        /// and a destroyed host is recreated because of Unity's null check.
        /// </summary>
        private static DialogCoroutineHost EnsureHost()
        {
            if (s_Host == null)
            {
                var go = new GameObject("[DialogCoroutineHost]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_Host = go.AddComponent<DialogCoroutineHost>();
            }
            return s_Host;
        }

        // ---- Utage Config 差し替えポイント ----
        public AdvEngine Engine
        {
            get { return this.GetAdvEngineCacheFindIfMissing(ref engine); }
        }
        /// <summary>
        /// Null whenever no engine is found, so callers must check before use.
        /// </summary>
        protected virtual AdvConfig Config
        {
            get{ return (Engine==null)?null:Engine.Config; }
        }

        // ---- 初期化 ----
        void Awake()
        {
            // ボタンクリック配線（重複防止で一度外してから付ける）
            RebindOnClick(yes, OnTapYes);
            RebindOnClick(no,  OnTapNo);
            RebindOnClick(ok,  OnTapOk);
        }

        void OnEnable()
        {
            if (Engine != null && Engine.Config != null)
            {
                Engine.Config.IsMouseWheelSendMessage = false; // マウスホイールで早送りを避ける
            }
            if (advUguiManager != null) advUguiManager.DisableMouseWheelBackLog = true; // 履歴抑止
        }

        // ---- 1ボタン（OKのみ） ----
        public override void Open()
        {
            base.Open();
            // Cleared after base.Open, so a callback that reopens the dialog from the close
            // coroutine can be tapped again.
            isClosing = false;
        }
        
        /// <summary>内部：onOkは OK 時に呼ばれる</summary>
        public void Alert(string id, string message = "", UnityAction onOk = null)
        {
            // By default onOk runs after the dialog has closed.
            Alert(id, message, onOk, invokeBeforeClose:false);
        }

        /// <summary>内部：より制御したい場合</summary>
        public void Alert(string id, string message, UnityAction onOk, bool invokeBeforeClose)
        {
            // The item's ItemName is wrapped in 『』 and placed before message. For example, name
            // Potion with message X gives 『Potion』X.
            ItemData itemData = param.tbl.GetItemData(id);
            
            SetMessageText("『" + itemData.ItemName + "』" + message);
            
            // Spriteを読み込んで代入
            TrySetItemSpriteFromItemData(itemData);
            
            // Drops callbacks left from an earlier opening before onOk is stored, so a yes/no
            // action from Confirm cannot fire here.
            ResetActions();
            actionOk        = onOk;
            this.invokeBeforeClose = invokeBeforeClose;

            // Shows only the OK panel. SafeActivate skips panels that are already in the wanted
            // state.
            SafeActivate(confirm, false);
            SafeActivate(alert, true);
            
            // Raised before Open and released only by the close coroutine or OnDisable, so every
            // Alert or Confirm must end in one of those to keep the count balanced.
            BlockGlobalInput();
            Open(); // 表示
        }
        
        /// <summary>
        /// アイテムデータの Id から画像を読み込んで表示する。
        /// Id が空、または読み込みに失敗した場合は画像を非表示にする。
        /// </summary>
        private void TrySetItemSpriteFromItemData(ItemData itemData)
        {
            // Without an Image, no sprite is loaded.
            if (itemImage == null) return;

            // An empty id hides the image instead of keeping the previous item's sprite.
            if (string.IsNullOrEmpty(itemData.Id))
            {
                itemImage.sprite = null;
                itemImage.enabled = false;
                return;
            }
            try
            {
                // アイテムのSpriteを読み込む（シート名: Item）
                Sprite s = slg.LoadSpriteSafe(itemData.Id, "Item");

                itemImage.sprite  = s;
                // A null result from LoadSpriteSafe also hides the image.
                itemImage.enabled = (s != null);
            }
            catch (Exception e)
            {
                // The failure is only logged. The image stays hidden and the dialog still opens
                // with its text.
                Debug.LogWarning($"[DialogItem] Load Sprite failed: {e.Message}");
                itemImage.sprite  = null;
                itemImage.enabled = false;
            }
        }
        
        // -------- Confirm(Yes / No) ----------

        /// <summary>
        /// Utage内部呼び出し用：既に番号mapping済みの文言を想定
        /// </summary>
        public void Confirm(string text, UnityAction onYes)
        {
            // Both short overloads run their callbacks after closing. A null onNo makes No simply
            // close.
            Confirm(text, onYes, null, invokeBeforeClose:false);
        }

        /// <summary>
        /// Utage内部呼び出し用：既に番号mapping済みの文言を想定
        /// </summary>
        public void Confirm(string text, UnityAction onYes, UnityAction onNo)
        {
            Confirm(text, onYes, onNo, invokeBeforeClose:false);
        }

        /// <summary>内部：onYes/onNoは Yes/No 時に呼ばれる</summary>
        public void Confirm(string text, UnityAction onYes, UnityAction onNo, bool invokeBeforeClose)
        {
            // Text is shown as given, without the item-name prefix that Alert adds, and itemImage
            // is not touched.
            SetMessageText(text);
            ResetActions();
            actionYes = onYes;
            actionNo  = onNo;
            this.invokeBeforeClose = invokeBeforeClose;

            // Shows only the yes/no panel.
            SafeActivate(confirm, true);
            SafeActivate(alert, false);
            
            BlockGlobalInput();
            Open();
        }

        // 押下ハンドラ（安全に閉じてからコールバック）
        public void OnTapYes()
        {
            // All three tap handlers share this guard, so only the first tap in an opening
            // proceeds. Pressing No after Yes is ignored too.
            if (isClosing) return;
            isClosing = true;
            RunCloseAndInvoke(actionYes);
        }
        public void OnTapNo()
        {
            if (isClosing) return;
            isClosing = true;
            RunCloseAndInvoke(actionNo);
        }
        public void OnTapOk()
        {
            if (isClosing) return;
            isClosing = true;
            RunCloseAndInvoke(actionOk);
        }
        
        // ---- 共通クリック処理（閉じてからコールバック） ----
        private void RunCloseAndInvoke(UnityAction cb)
        {
            var host = EnsureHost();

            // ローカルに退避
            var  cbLocal = cb;
            // Copied before ResetActions, because that call clears invokeBeforeClose along with
            // the actions.
            bool invokeBeforeCloseCopy = this.invokeBeforeClose;

            // ダブルタップ防止＆参照クリア（渡された cb は保持しない）
            ResetActions();

            // Runs on the host rather than this component, so the wait is not cut off if the
            // dialog's GameObject becomes inactive during closing.
            host.StartCoroutine(CoCloseAndInvokeWhenTransitionEnds(this, cbLocal, invokeBeforeCloseCopy));
        }

        /// <summary>
        /// Steps in order: an optional early callback, Close, one frame, then up to 3 s of unscaled
        /// time while a UguiViewAnimator reports IsPlaying. After that come hover suppression, the
        /// input unblock, the late callback and clearing isClosing. With only an ITransition, or
        /// neither component, the loop exits on its first check, so the wait is one frame. dlg !=
        /// null uses Unity's destroyed-object check: a dialog destroyed mid-wait skips its own
        /// steps, but the callback still runs.
        /// </summary>
        private static System.Collections.IEnumerator CoCloseAndInvokeWhenTransitionEnds(DialogItemScenario dlg, UnityEngine.Events.UnityAction cbLocal, bool invokeBeforeClose)
        {
            // 閉じる前に実行する指定なら、先にコールバックを実行
            if (invokeBeforeClose)
                {
                    try
                {
                    // Exceptions are logged and do not stop the close.
                    cbLocal?.Invoke();
                }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            
            // Destroy されていなければ Close を試行
            if (dlg != null)
            {
                bool closed = false;

                // If Close throws, closed stays false: the animation wait is skipped, but input is
                // still unblocked.
                try { dlg.BaseCloseSafe(); closed = true; }
                catch (Exception e) { Debug.LogException(e); }

                // Utage の Close が Update で Close() を呼ぶ経路を一段待つ
                if (closed)
                {
                    // Example: at 60 fps each pass adds about 0.0167 s, so an animation that never
                    // stops is abandoned after roughly 180 frames.
                    float timeout = 3f, elapsed = 0f;

                    yield return null;

                    var animator = dlg.GetComponent<UguiViewAnimator>();
                    var transition = dlg.GetComponent<ITransition>();

                    while (elapsed < timeout)
                    {
                        bool playing = false;

                        if (animator != null)
                        {
                            // UguiViewAnimator（Utage派生デフォルト）: DOTween/再生中ならここで true
                            playing = animator.IsPlaying;
                        }
                        else if (transition != null)
                        {
                            // ITransition（一般）: API差異で確実に取れないため、
                            // 「もう Update 内なので素通し」に倒す（false 固定）
                            playing = false;
                        }

                        if (!playing) break;

                        elapsed += Time.unscaledDeltaTime; // アニメ基準に合わせたいので unscaled
                        yield return null; // ★ try-catch の外なのでOK
                    }
                }
            }

            // ルートが生きていたら、ヒット抑止と入力ブロック解除を実行（存在チェック付き）
            if (dlg != null)
            {
                if (dlg.suppressHoverAfterClose)
                {
                    UiHoverBlocker.SuppressForSeconds(dlg.hoverSuppressSecondsAfterClose);
                }
                // Errors here are swallowed so that the callback below still runs.
                try { dlg.UnblockGlobalInputSafe(); } catch { /* ignore */ }
            }

            // 閉じる前に実行していなければ、閉じた後にコールバックを実行
            if (!invokeBeforeClose)
            {
                // Runs after the unblock, so a callback that opens another dialog starts from a
                // released count.
                try { cbLocal?.Invoke(); } catch (System.Exception e) { Debug.LogException(e); }
            }

            // フラグを戻す（オブジェクトが生きている場合のみ）
            if (dlg != null)
                dlg.isClosing = false;
        }
        
        /// <summary>
        /// Gives the static coroutine access to UguiView.Close.
        /// </summary>
        private void BaseCloseSafe()
        {
            base.Close();
        }

        /// <summary>
        /// Only the first block records EnableInput, so a nested open does not save the
        /// already-disabled state.
        /// </summary>
        private void BlockGlobalInput()
        {
            if (s_InputBlockCount == 0)
            {
                // 最初にブロックを開始するときだけ元の状態を保存
                s_InputWasEnabledBeforeBlock = InputUtil.EnableInput;
                InputUtil.EnableInput = false;
            }
            s_InputBlockCount += 1;
        }

        /// <summary>
        /// Calls made while the count is zero are ignored, so the count never goes negative.
        /// </summary>
        private void UnblockGlobalInputSafe()
        {
            if (s_InputBlockCount > 0)
            {
                s_InputBlockCount -= 1;
                if (s_InputBlockCount == 0)
                {
                    // 最後のブロック解除で元の状態へ戻す
                    InputUtil.EnableInput = s_InputWasEnabledBeforeBlock;
                }
            }
        }

        /// <summary>
        /// Undoes the wheel settings that OnEnable changed.
        /// </summary>
        protected void OnDisable()
        {
            if ((Engine != null) && (Engine.Config != null))
            {
                Engine.Config.IsMouseWheelSendMessage = true;
            }
            if (advUguiManager != null) advUguiManager.DisableMouseWheelBackLog = false;
            
            // 非アクティブ化された場合は入力ブロック状態と状態フラグをリセット
            if (gameObject.activeInHierarchy == false)
            {
                // Runs only when the GameObject itself is inactive in the hierarchy, not when just
                // this component is disabled. The static count is zeroed, which also releases
                // blocks held by any other open DialogItemScenario.
                s_InputBlockCount = 0;
                InputUtil.EnableInput = s_InputWasEnabledBeforeBlock;
                ResetActions();
                isClosing = false;
            }
        }

        // ---- ヘルパ ----
        private void ResetActions()
        {
            actionOk  = null;
            actionYes = null;
            actionNo  = null;
            invokeBeforeClose = false;
        }

        /// <summary>
        /// Removing and then adding keeps a single copy of this handler even if binding runs again.
        /// An unassigned button is skipped.
        /// </summary>
        private static void RebindOnClick(Button button, UnityAction onClick)
        {
            if (button == null) return;
            if (button.onClick != null)
            {
                button.onClick.RemoveListener(onClick);
                button.onClick.AddListener(onClick);
            }
        }

        private void SetMessageText(string text)
        {
            if(message != null)
            {
                // Null text shows an empty message instead of leaving the old one.
                message.text = text ?? string.Empty;
            }
        }

        /// <summary>
        /// Ignores a missing object and calls SetActive only when the state actually changes.
        /// </summary>
        private static void SafeActivate(GameObject go, bool active)
        {
            if (go == null) return;

            // DOTween等の駆動予定がある可能性を見込み、直接SetActiveで十分
            // （余計な再アクティブ化をしないための「差分あるときだけ」）
            if (go.activeSelf == active) return;
            go.SetActive(active);
        }

        // --- Runner（static）を生成して配置（コルーチン実行専用）
        class DialogCoroutineHost : MonoBehaviour {}
    }
}
