/*
 * A system menu that opens over a caller view and hides the caller's hotkey object while open.
 * Taps are routed to the save/load, config and manual sub views, with the caller as their return
 * view. Open records the caller, hides the hotkey, activates the menu and stamps the frame. Close
 * and OnDisable restore the hotkey to exactly the state it was found in. Update closes the menu
 * once a load starts, leaves back input to any open sub view, and otherwise closes on a back press
 * accepted by SlgBackInput.
 */
using CommonLib.EventSystem;
using CommonLib.Manager;
using UnityEngine;
using Utage;
using UtageCustom;

namespace UserScripts
{
    /// <summary>
    /// システムメニュー（セーブ・ロード・コンフィグ・マニュアル）
    /// 呼び出し元の View を覚えてサブ画面をその上に開き、開いている間は呼び出し元のホットキー表示を隠す
    /// サブ画面を表示中は IsSubViewOpen が true（ADV の本文送り・メッセージウィンドウ非表示を止める）
    /// </summary>
    public class MenuGroup : MonoBehaviour
    {
        [Header("Sub View")]
        [SerializeField] public UtageUguiSaveLoadCustom saveLoad;
        [SerializeField] public UtageUguiConfigCustom config;
        [SerializeField] public Manual manual;

        [Header("Ref")]
        [SerializeField] public Sound sound;

        // 呼び出し元（ADV のメニューからは null）
        private UguiView currentView;
        // 隠した呼び出し元のホットキー
        private InputDeviceHotkey hiddenHotkey;
        /// <summary>
        /// The hotkey's own active state before hiding. RestoreHotkey puts this state back, so a
        /// hotkey that was already hidden stays hidden.
        /// </summary>
        private bool hiddenHotkeyWasActive;

        // 開いた / サブ画面が閉じたフレーム（同じフレームの戻る入力は他画面のもの）
        private int ignoreBackUntilFrame = -1;

        /// <summary>
        /// ADV のメニューボタンから
        /// </summary>
        public void Open(InputDeviceHotkey idh)
        {
            // The ADV path has no caller view, so the sub views receive null as their return view.
            Open(null, idh);
        }

        /// <summary>
        /// SLG のメニューボタンから（idh は null 可。null なら呼び出し元 View のホットキー）
        /// </summary>
        public void Open(UguiView currentView, InputDeviceHotkey idh)
        {
            this.currentView = currentView;

            if (idh == null && currentView != null)
            {
                // The search includes inactive children, so it finds a hotkey that is already
                // hidden on the caller.
                idh = currentView.GetComponentInChildren<InputDeviceHotkey>(true);
            }
            // HideHotkey first restores any hotkey hidden earlier, so reopening over another view
            // does not leave the previous one hidden.
            HideHotkey(idh);

            gameObject.SetActive(true);
            // A back press in the same frame as opening belongs to another screen, because
            // IsPressed rejects every frame up to and including this one.
            ignoreBackUntilFrame = Time.frameCount;

            if (sound != null && sound.se != null)
            {
                sound.se.PlayByKey("MenuOpen");
            }
        }

        public void Close()
        {
            // Restores before deactivating. The OnDisable that follows calls RestoreHotkey again,
            // which does nothing because hiddenHotkey is already null.
            RestoreHotkey();
            currentView = null;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// サブ画面（セーブ・ロード・コンフィグ・マニュアル）を表示中か
        /// </summary>
        public bool IsSubViewOpen()
        {
            return IsActive(saveLoad) || IsActive(config) || IsActive(manual);
        }

        private static bool IsActive(Component c)
        {
            return c != null && c.gameObject.activeInHierarchy;
        }

        private void OnDisable()
        {
            RestoreHotkey();
        }

        protected virtual void Update()
        {
            // ロードが始まったら閉じる（ロード後はタイトルからのロードと同じ画面）
            if (saveLoad != null && saveLoad.Engine.IsLoading)
            {
                // Deactivating this object stops Update, so the check does not repeat while the
                // load runs.
                Close();
                return;
            }

            // サブ画面の戻る入力はサブ画面側で処理する
            if (IsSubViewOpen())
            {
                // The frame is restamped while a sub view is open. The back press that closes the
                // sub view is therefore ignored here too, and the menu waits for a later press.
                ignoreBackUntilFrame = Time.frameCount;
                return;
            }

            // Passes no manual, since an active manual has already been caught by IsSubViewOpen
            // above.
            if (SlgBackInput.IsPressed(ignoreBackUntilFrame, null))
            {
                Close();
            }
        }

        // ==============
        // ボタン
        // ==============

        public void OnTapSave()
        {
            if (saveLoad != null)
            {
                saveLoad.OpenSave(currentView);
            }
        }

        public void OnTapLoad()
        {
            if (saveLoad != null)
            {
                saveLoad.OpenLoad(currentView);
            }
        }

        public void OnTapConfig()
        {
            if (config != null)
            {
                config.Open(currentView);
            }
        }

        public void OnTapManual()
        {
            if (manual != null)
            {
                // Passes the caller's object name, or an empty string when the menu was opened
                // from ADV.
                manual.Show(currentView != null ? currentView.name : "", currentView, null, true);
            }
        }

        public void OnTapClose()
        {
            Close();
        }

        // ==============
        // ホットキー
        // ==============

        private void HideHotkey(InputDeviceHotkey idh)
        {
            RestoreHotkey();
            if (idh == null)
            {
                return;
            }

            hiddenHotkey = idh;
            hiddenHotkeyWasActive = idh.gameObject.activeSelf;
            idh.gameObject.SetActive(false);
        }

        private void RestoreHotkey()
        {
            if (hiddenHotkey != null)
            {
                // Restores the saved state rather than forcing the hotkey active.
                hiddenHotkey.gameObject.SetActive(hiddenHotkeyWasActive);
            }
            hiddenHotkey = null;
        }
    }
}
