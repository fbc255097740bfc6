/*
 * Shows a modal message box in one of two modes: an alert with a single OK button, or a confirm
 * with Yes and No. Alert and Confirm set the text, store the callbacks, switch the panels, add to
 * a static input-block count shared by every Dialog, open the view, and focus a default button one
 * frame later. A button tap clears the stored callbacks and hands the chosen one to a coroutine on
 * a hidden persistent host. That coroutine closes the view, waits for the close animation,
 * restores input, then calls the callback before or after closing. While enabled, the dialog also
 * turns off engine mouse-wheel messages, backlog wheel scrolling and the listed hotkeys.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utage;
using UtageExtensions;
using TMPro;
using CommonLib.EventSystem;
using UnityEngine.EventSystems;

namespace CommonLib.View
{
    public class Dialog : UguiView
    {
        /// <summary>
        /// Empty component that exists only to run the close coroutine, so it keeps going after
        /// this dialog's own GameObject is deactivated by Close, which would stop coroutines
        /// started on the dialog itself.
        /// </summary>
        private class DialogCoroutineHost : MonoBehaviour { }
        private static DialogCoroutineHost s_Host;

        /// <summary>
        /// Creates the single host on first use and marks it DontDestroyOnLoad, so later calls and
        /// scene loads reuse the same object.
        /// </summary>
        private static DialogCoroutineHost EnsureHost()
        {
            if (s_Host == null)
            {
                var go = new GameObject("[DialogCoroutineHost]");
                DontDestroyOnLoad(go);
                s_Host = go.AddComponent<DialogCoroutineHost>();
            }
            return s_Host;
        }

        [SerializeField] protected AdvEngine engine = null;
        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);
        protected virtual AdvConfig Config => Engine != null ? Engine.Config : null;

        [SerializeField] private GameObject bg;
        [SerializeField] private GameObject bgImage;

        [SerializeField] public AdvUguiManager advUguiManager = default;

        [Header("UI")]
        [SerializeField] private TextMeshProUGUI message = default;
        [SerializeField] private GameObject confirm = default;
        [SerializeField] private GameObject alert;
        [SerializeField] private Button ok = default;
        [SerializeField] private Button yes = default;
        [SerializeField] private Button no = default;
        [SerializeField] private List<InputDeviceHotkey> hotkeys = default;

        [Header("Hover Suppress After Close")]
        [SerializeField] private bool suppressHoverAfterClose = true;
        [SerializeField] private float hoverSuppressSecondsAfterClose = 0.18f;

        private UnityAction actionYes;
        private UnityAction actionNo;
        private UnityAction actionOk;

        /// <summary>
        /// When true, the chosen callback runs before the view closes; otherwise it runs after
        /// input has been restored.
        /// </summary>
        private bool invokeBeforeClose;

        /// <summary>
        /// Set on the first tap and cleared when the close coroutine ends, so extra taps during the
        /// close animation are ignored.
        /// </summary>
        private bool isClosing;

        /// <summary>
        /// Counts open blocks across all dialogs. The input state is saved only on the first block
        /// and restored only when the count falls back to zero. Example: two dialogs open give
        /// count 2, closing one leaves input off at 1, and closing the other restores the saved
        /// value.
        /// </summary>
        private static int s_InputBlockCount = 0;
        private static bool s_InputWasEnabledBeforeBlock = true;

        public static bool IsAnyDialogOpen => s_InputBlockCount > 0;

        private void Awake()
        {
            // RebindOnClick removes each listener before adding it, so a handler that is already
            // wired is not registered twice.
            RebindOnClick(yes, OnTapYes);
            RebindOnClick(no, OnTapNo);
            RebindOnClick(ok, OnTapOk);
        }

        void OnEnable()
        {
            // While the dialog is visible, wheel input is kept from reaching the engine and the
            // backlog, and the hotkeys are turned off; OnDisable reverses all three.
            if (Engine != null && Engine.Config != null)
            {
                Engine.Config.IsMouseWheelSendMessage = false;
            }

            if (advUguiManager != null)
            {
                advUguiManager.DisableMouseWheelBackLog = true;
            }

            foreach (var hotkey in hotkeys)
            {
                if (hotkey == null) continue;
                hotkey.enabled = false;
            }
        }

        protected void OnDisable()
        {
            if (Engine != null && Engine.Config != null)
            {
                Engine.Config.IsMouseWheelSendMessage = true;
            }

            if (advUguiManager != null)
            {
                advUguiManager.DisableMouseWheelBackLog = false;
            }

            // This branch runs only when the object or a parent was deactivated, not when only
            // this component was disabled. It then forces the shared count to zero and restores
            // the saved input state, even if other dialogs were still counted.
            if (!this.gameObject.activeInHierarchy)
            {
                s_InputBlockCount = 0;
                InputUtil.EnableInput = s_InputWasEnabledBeforeBlock;

                ResetActions();
                isClosing = false;
            }

            foreach (var hotkey in hotkeys)
            {
                if (hotkey == null) continue;
                hotkey.enabled = true;
            }
        }

        public override void Open()
        {
            base.Open();
            // Clears any leftover closing flag so a reopened dialog accepts taps again.
            isClosing = false;
        }

        public void Alert(string text = "", UnityAction onOk = null)
        {
            Alert(text, onOk, false);
        }

        public void Alert(string text, UnityAction onOk, bool invokeBeforeClose)
        {
            SetMessageText(text);
            // Clears the callbacks left by an earlier call, so a Yes or No action from a previous
            // confirm can't fire from this alert.
            ResetActions();

            actionOk = onOk;
            this.invokeBeforeClose = invokeBeforeClose;

            SafeActivate(confirm, false);
            SafeActivate(alert, true);

            // Input is blocked before Open, so nothing reaches the rest of the game during the
            // open transition.
            BlockGlobalInput();
            Open();
            StartCoroutine(CoFocusPrimaryButton());
        }

        public void Confirm(string text, UnityAction onYes)
        {
            Confirm(text, onYes, null, false);
        }

        public void Confirm(string text, UnityAction onYes, UnityAction onNo)
        {
            Confirm(text, onYes, onNo, false);
        }

        public void Confirm(string text, UnityAction onYes, UnityAction onNo, bool invokeBeforeClose)
        {
            SetMessageText(text);
            // Clears the callbacks and timing flag left by an earlier call before the new ones are
            // stored. A null onNo makes No simply close the dialog.
            ResetActions();

            actionYes = onYes;
            actionNo = onNo;
            this.invokeBeforeClose = invokeBeforeClose;

            SafeActivate(confirm, true);
            SafeActivate(alert, false);

            BlockGlobalInput();
            Open();
            StartCoroutine(CoFocusPrimaryButton());
        }

        private IEnumerator CoFocusPrimaryButton()
        {
            // Waits one frame so the panel switches and Open have taken effect before
            // isActiveAndEnabled is checked.
            yield return null;

            Button target = null;
            // Picks No in confirm mode and OK in alert mode, and only a button that is active and
            // interactable; if neither qualifies, the selection is left unchanged.
            if (confirm != null
                && confirm.activeSelf
                && no != null
                && no.isActiveAndEnabled
                && no.interactable
            )
            {
                target = no;
            }
            else if (alert != null
                && alert.activeSelf
                && ok != null
                && ok.isActiveAndEnabled
                && ok.interactable
            )
            {
                target = ok;
            }

            if (target != null && UnityEngine.EventSystems.EventSystem.current != null)
            {
                // The selection is cleared first because selecting the object that is already
                // selected does nothing, so this makes the target's select handling run again.
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(target.gameObject);
            }
        }

        // ===== UI から呼ばれる入口（ボタン直結用）=====
        public void OnTapYes()
        {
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

        // ===== 閉じて→アニメ待ち→入力復帰→コールバック実行 =====
        private void RunCloseAndInvoke(UnityAction cb)
        {
            // The timing flag is copied before ResetActions clears it, and the callback is passed
            // in as a parameter, so the coroutine no longer reads the dialog's fields.
            var host = EnsureHost();
            bool invokeBefore = invokeBeforeClose;

            ResetActions();

            host.StartCoroutine(CoCloseAndInvokeWhenTransitionEnds(this, cb, invokeBefore));
        }

        /// <summary>
        /// Static and driven by the host, so it keeps running while the dialog is inactive; each
        /// use of dlg is checked against null in case the dialog was destroyed.
        /// </summary>
        private static IEnumerator CoCloseAndInvokeWhenTransitionEnds(Dialog dlg, UnityAction cbLocal, bool invokeBeforeClose)
        {
            if (invokeBeforeClose)
            {
                try { cbLocal?.Invoke(); }
                catch (System.Exception e) { Debug.LogException(e); }
            }

            if (dlg != null)
            {
                bool closed = false;
                try
                {
                    dlg.BaseCloseSafe();   // ← Dialog.Close() ではなくこれ
                    // closed becomes true only when Close did not throw, so a failed close skips
                    // the animation wait but still goes on to unblock input and run the callback.
                    closed = true;
                }
                catch (System.Exception e) { Debug.LogException(e); }

                if (closed)
                {
                    // The wait is capped at three seconds of unscaled time. The frame yielded
                    // first lets the close animation start before IsPlaying is read; without a
                    // UguiViewAnimator, the loop ends on its first pass.
                    const float timeout = 3.0f;
                    float elapsed = 0f;

                    yield return null;

                    var animator = dlg.GetComponent<CommonLib.Animator.UguiViewAnimator>();
                    var transition = dlg.GetComponent<Utage.ITransition>();

                    while (elapsed < timeout)
                    {
                        bool playing = false;

                        if (animator != null)
                        {
                            playing = animator.IsPlaying;
                        }
                        else if (transition != null)
                        {
                            playing = false;
                        }

                        if (!playing) break;

                        elapsed += Time.unscaledDeltaTime;
                        yield return null;
                    }
                }
            }

            if (dlg != null && dlg.suppressHoverAfterClose)
            {
                // Hover is suppressed before input comes back, so a button under the pointer does
                // not react right away.
                CommonLib.Manager.UiHoverBlocker.SuppressForSeconds(dlg.hoverSuppressSecondsAfterClose);
            }

            if (dlg != null)
            {
                try
                {
                    dlg.UnblockGlobalInputSafe();
                }
                catch
                {
                }
            }

            // The after-close callback runs once input has been restored, so it can open another
            // dialog, which then starts a new block from the count left here.
            if (invokeBeforeClose == false)
            {
                try { cbLocal?.Invoke(); }
                catch (System.Exception e) { Debug.LogException(e); }
            }

            if (dlg != null)
            {
                // isClosing is cleared only at the very end, so taps during the whole close
                // sequence are ignored.
                dlg.isClosing = false;
            }
        }

        private void BaseCloseSafe()
        {
            base.Close();
        }

        private void BlockGlobalInput()
        {
            if (s_InputBlockCount == 0)
            {
                s_InputWasEnabledBeforeBlock = InputUtil.EnableInput;
                InputUtil.EnableInput = false;
            }
            s_InputBlockCount++;
        }

        private void UnblockGlobalInputSafe()
        {
            // The count never goes below zero, so extra unblock calls (for example after OnDisable
            // has reset it) change nothing.
            if (s_InputBlockCount > 0)
            {
                s_InputBlockCount--;
                if (s_InputBlockCount == 0)
                {
                    InputUtil.EnableInput = s_InputWasEnabledBeforeBlock;
                }
            }
        }

        /// <summary>
        /// Also resets the timing flag, so an action set up later defaults to running after close.
        /// </summary>
        private void ResetActions()
        {
            actionOk = null;
            actionYes = null;
            actionNo = null;
            invokeBeforeClose = false;
        }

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
            if (message != null)
            {
                // A null text is shown as empty.
                message.text = text ?? string.Empty;
            }
        }

        private static void SafeActivate(GameObject go, bool active)
        {
            if (go == null) return;
            // Skips SetActive when the object is already in the wanted state, so OnEnable and
            // OnDisable on it do not run again.
            if (go.activeSelf == active) return;
            go.SetActive(active);
        }
    }
}
