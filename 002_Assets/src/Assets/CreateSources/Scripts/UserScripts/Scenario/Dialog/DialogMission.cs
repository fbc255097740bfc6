/*
 * Shows a mission notice with a single OK button and an optional title. It closes the same way as
 * the item dialog but uses its own static host and input-block counter. Alert and Confirm set the
 * message, clear the stored OK callback, raise the block count and call Open, then select the OK
 * button when it is active. An OK tap starts a coroutine on a persistent host that closes the
 * view, waits for its animation, releases input and finally runs the callback. Static state is
 * reset at subsystem registration when play starts.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Utage;                // ★ Utage
using UtageExtensions;      // ★ GetAdvEngineCacheFindIfMissing
using UtageCustom;          // ★ UtageUguiSaveLoadCustom, UtageUguiConfigCustom, UtageUguiGalleryCustom, AdvUguiManagerCustom
using UnityEngine.Events;
using CommonLib.EventSystem;
using UnityEngine.EventSystems;

namespace UserScripts
{
    /// <summary>
    /// シナリオ用のミッション通知ダイアログ
    /// </summary>
    public class DialogMission : UguiView
    {
        // ==== Static coroutine host ====
        private static DialogCoroutineHost s_Host;
        
        /// <summary>
        /// Optional: Engine finds it and caches it here by ref.
        /// </summary>
        [SerializeField] protected AdvEngine engine;
        [SerializeField] public  AdvUguiManagerCustom   advUguiManager;
        [SerializeField] public  TextMeshProUGUI message;
        [SerializeField] public  GameObject title;
        [SerializeField] public  Button       ok;

        [SerializeField] public InputActionManager inputActionManager;

        /// <summary>
        /// Cleared on every open before Alert stores onOk, and on each tap before the close
        /// coroutine starts.
        /// </summary>
        private UnityAction actionOk;
        /// <summary>
        /// Blocks repeated OK taps from the first tap until Open, the end of the coroutine, or
        /// OnDisable clears it.
        /// </summary>
        private bool        isClosing;
        
        /// <summary>
        /// This count is separate from DialogItemScenario's, so each class saves and restores
        /// EnableInput on its own.
        /// </summary>
        private static int s_InputBlockCount = 0;
        private static bool s_InputWasEnabledBeforeBlock = true;

        // ---- Static host（生成とライフサイクル） ----
        private static DialogCoroutineHost EnsureHost()
        {
            // Created once on a DontDestroyOnLoad object and recreated if destroyed, so closing
            // continues when this dialog's object becomes inactive.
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
        protected virtual AdvConfig Config
        {
            get{ return (Engine==null)?null:Engine.Config; }
        }
        
        /// <summary>
        /// SubsystemRegistration runs before the first scene loads, so statics left from an earlier
        /// play session start fresh, as happens when domain reload is off.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStaticFields()
        {
            s_Host = null;
            s_InputBlockCount = 0;
            s_InputWasEnabledBeforeBlock = true;
        }

        // ---- 初期化 ----
        void Awake()
        {
            // Only OK is wired. A null button or handler is skipped.
            RebindOnClick(ok,  OnTapOk);
        }

        void OnEnable()
        {
            if ((Engine != null) && (Engine.Config != null))
            {
                Engine.Config.IsMouseWheelSendMessage = false;
            }
            if (advUguiManager != null) advUguiManager.DisableMouseWheelBackLog = true;
        }

        public override void Open()
        {
            base.Open();
            // Cleared after opening, so a callback that reopens the dialog can be tapped again.
            isClosing = false;
        }

        // ---- 1ボタン（OKのみ） ----
        public void Alert(string text = "", UnityAction onOk = null)
        {
            // The default alert hides the title.
            Alert(text, onOk, false);
        }

        public void Alert(string text, UnityAction onOk, bool showTitle)
        {
            // Set on every Alert, so a title shown by an earlier call does not carry over.
            SetTitleActive(showTitle);
            
            SetAllMessageText(text);
            ResetActions();
            actionOk = onOk;

            // The count rises before Open and falls when the close coroutine ends or when the
            // GameObject is deactivated.
            BlockGlobalInput();
            Open(); // 表示

            // Runs after Open, because OK is selected only if it is active in the hierarchy at
            // that moment.
            FocusDefaultForAlert();
        }

        public void Confirm(string text = "", UnityAction onYes = null, UnityAction onNo = null)
        {
            // The title is left as the last Alert set it, and actionOk stays cleared, so OK only
            // closes.
            SetAllMessageText(text);
            ResetActions();
            
            BlockGlobalInput();
            Open(); // 表示

            FocusDefaultForConfirm();
        }

        #region タップ時処理
        // ---- クリック処理 ----
        public void OnTapOk()
        {
            // Only the first tap in an opening proceeds.
            if (isClosing) return;
            isClosing = true;
            RunCloseAndInvokeNextFrame(actionOk);
        }
        #endregion

        /// <summary>
        /// Alert（OKのみ）で DialogMission を開いたときに、
        /// 「OKボタン」を初期状態として選択する。
        /// </summary>
        private void FocusDefaultForAlert()
        {
            // Selecting OK gives EventSystem navigation a starting point. Nothing is selected if
            // OK is missing or inactive, and a missing EventSystem is skipped by ?.
            try
            {
                GameObject target = null;

                // 画面内で「実際に見えているか」を基準に OK を拾う
                if (ok != null && ok.gameObject.activeInHierarchy)
                {
                    target = ok.gameObject;
                }

                if (target != null)
                    EventSystem.current?.SetSelectedGameObject(target);
            }
            catch 
            {
                // Focus制御は UX補助なので、例外は握りつぶして良い
            }
        }

        private void FocusDefaultForConfirm()
        {
            // Makes the same selection as for Alert.
            try
            {
                GameObject target = null;

                // 画面内で「実際に見えているか」を基準に OK を拾う
                if (ok != null && ok.gameObject.activeInHierarchy)
                {
                    target = ok.gameObject;
                }

                if (target != null)
                    EventSystem.current?.SetSelectedGameObject(target);
            }
            catch 
            {
                // Focus制御は UX補助なので、例外は握りつぶして良い
            }
        }
        
        private void RunCloseAndInvokeNextFrame(UnityAction cb)
        {
            // Clearing actionOk does not affect the coroutine, because cb has already been passed
            // in.
            var host = EnsureHost();

            // ダブルタップ防止＆参照クリア（渡された cb は保持しない）
            ResetActions();

            // Started on the host, so the wait continues even if this dialog's object is
            // deactivated.
            host.StartCoroutine(CoCloseAndInvokeWhenTransitionEnds(this, cb));
        }

        /// <summary>
        /// Closes, waits one frame, then waits up to 3 s of unscaled time while
        /// UguiViewAnimator.IsPlaying is true. Without an animator it continues after one frame.
        /// The callback always runs last, after input is released, even if dlg was destroyed in the
        /// meantime.
        /// </summary>
        private static System.Collections.IEnumerator CoCloseAndInvokeWhenTransitionEnds(DialogMission dlg, UnityEngine.Events.UnityAction cbLocal)
        {
            // Destroy されていなければ Close を試行
            if (dlg != null)
            {
                bool closed = false;
                // If Close throws, closed stays false and the wait is skipped, but input is still
                // released and the callback still runs.
                try { dlg.base_Close_Safe(); closed = true; }
                catch (System.Exception e) { UnityEngine.Debug.LogException(e); }

                // Utage の Close が Update で Close() を呼ぶ経路を一段待つ
                if (closed)
                {
                    // Example: at 30 fps about 0.033 s is added per pass, so a stuck animation
                    // ends the wait after roughly 90 frames.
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

                        elapsed += UnityEngine.Time.unscaledDeltaTime; // アニメ基準に合わせたいので unscaled
                        yield return null; // ★ try-catch の外なのでOK
                    }
                }
            }

            // ルートが生きていたら、入力ブロック解除を実行（存在チェック付き）
            if (dlg != null)
            {
                // Failures are swallowed so that the callback still runs.
                try { dlg.UnblockGlobalInput_Safe(); } catch { /* ignore */ }
            }

            // 最後にユーザーのコールバック（存在すれば）を実行
            try { cbLocal?.Invoke(); } catch (System.Exception e) { UnityEngine.Debug.LogException(e); }

            // フラグを戻す（オブジェクトが生きている場合のみ）
            if (dlg != null) dlg.isClosing = false;
        }

        /// <summary>
        /// Gives the static coroutine access to UguiView.Close.
        /// </summary>
        private void base_Close_Safe()
        {
            base.Close();
        }
        
        /// <summary>
        /// Only the first block saves EnableInput. For example, two Alerts give count 2, and input
        /// returns to the saved value only after both closes finish.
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
        /// Calls made while the count is zero are ignored.
        /// </summary>
        private void UnblockGlobalInput_Safe()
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
        /// Undoes OnEnable's wheel settings. When the GameObject itself is deactivated, it also
        /// zeroes this class's count and restores the saved input state, releasing every open
        /// DialogMission block at once.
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
        }

        /// <summary>
        /// Removing and then adding keeps one copy of the listener if binding repeats.
        /// </summary>
        private static void RebindOnClick(Button button, UnityAction onClick)
        {
            if (button == null || onClick == null) return;
            button.onClick.RemoveListener(onClick);
            button.onClick.AddListener(onClick);
        }
        
        private void SetAllMessageText(string text)
        {
            if (message == null) return;

            // Null text clears the message.
            message.text = text ?? string.Empty;
        }

        /// <summary>
        /// Ignores a missing title and calls SetActive only when the state changes.
        /// </summary>
        private void SetTitleActive(bool active)
        {
            if (title == null) return;

            if (title.activeSelf == active) return;
            title.SetActive(active);
        }

        // --- Runner（static）を生成して配置（コルーチン実行専用） ---
        class DialogCoroutineHost : MonoBehaviour {}
    }
}
