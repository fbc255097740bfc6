/*
 * Shows a bar of hotkey hints and, each frame, turns a press of a hotkey's InputAction into a
 * click on its bound Button. Enabling the component enables the actions and shows the bar through
 * its CanvasGroup, and disabling it disables them and hides the bar. Single hotkeys can be
 * suppressed by the name of their hint object. The shared InputDeviceHotkeyBlocker keeps one press
 * from firing more than one hotkey.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace CommonLib.EventSystem
{
    /// <summary>
    /// 画面ごとのキー/パッドのヒントバー。
    /// 子の各ホットキー（例: TriggerRight）は押下で対応ボタンをクリックする。
    /// 無効（enabled = false）の間は非表示・入力無効（ダイアログ、バックログ、ジョブ進行中など）。
    /// </summary>
    public class InputDeviceHotkey : MonoBehaviour
    {
        [Serializable]
        public class Hotkey
        {
            [Tooltip("ヒント表示の子オブジェクト（この名前で SetHotkeySuppressed から指定: 例 TriggerRight）")]
            public GameObject hint;

            [Tooltip("押下を検出する InputAction（Bindingは複数割当可能）")]
            public InputAction action;

            [Tooltip("押下時にクリックするボタン")]
            public Button button;

            [NonSerialized] public bool suppressed;

            /// <summary>
            /// Name is empty when no hint is assigned, so SetHotkeySuppressed can match such a
            /// hotkey only when given an empty string.
            /// </summary>
            public string Name => hint != null ? hint.name : "";

            /// <summary>
            /// A hotkey needs both an action and a button to fire; the hint is optional.
            /// </summary>
            public bool IsWired => action != null && button != null;
        }

        [Header("Hotkeys")]
        [SerializeField] private List<Hotkey> hotkeys = new List<Hotkey>();

        private CanvasGroup canvasGroup;

        private void Awake()
        {
            // The CanvasGroup is optional; without one SetVisible does nothing and the bar stays
            // as it is.
            canvasGroup = GetComponent<CanvasGroup>();
        }

        private void OnEnable()
        {
            foreach (var h in hotkeys)
            {
                // An InputAction must be enabled before it reports input, so without this
                // WasPressedThisFrame would never see a press.
                if (h != null && h.action != null && !h.action.enabled) h.action.Enable();
            }
            SetVisible(true);
        }

        private void OnDisable()
        {
            foreach (var h in hotkeys)
            {
                if (h != null && h.action != null && h.action.enabled) h.action.Disable();
            }
            SetVisible(false);
        }

        private void Update()
        {
            if (InputDeviceHotkeyBlocker.IsBlocked) return;

            foreach (var h in hotkeys)
            {
                if (h == null || !h.IsWired || h.suppressed) continue;
                // A hint that is inactive in the hierarchy mutes its hotkey as well, so hiding the
                // hint is enough to stop it.
                if (h.hint != null && !h.hint.activeInHierarchy) continue;
                if (!h.action.WasPressedThisFrame()) continue;
                if (!h.button.isActiveAndEnabled || !h.button.interactable) continue;

                // 同じ押下で遷移先のホットキーが続けて反応しないようにする
                InputDeviceHotkeyBlocker.Block();
                h.button.onClick.Invoke();
                // Returning after the first click means at most one hotkey fires per frame, taken
                // in list order.
                return;
            }
        }

        /// <summary>
        /// 名前（子オブジェクト名）で指定したホットキーを抑制する。抑制中は非表示・入力無効。
        /// </summary>
        public void SetHotkeySuppressed(string hotkeyChildName, bool suppressed)
        {
            foreach (var h in hotkeys)
            {
                if (h == null || h.Name != hotkeyChildName) continue;

                h.suppressed = suppressed;
                if (h.hint != null) h.hint.SetActive(!suppressed);
            }
        }

        /// <summary>
        /// 押下でボタンが反応するホットキーが 1 つでもあるか
        /// </summary>
        public bool HasAnyWiredHotkey()
        {
            foreach (var h in hotkeys)
            {
                if (h != null && h.IsWired && !h.suppressed) return true;
            }
            return false;
        }

        private void SetVisible(bool visible)
        {
            if (canvasGroup == null) return;

            canvasGroup.alpha = visible ? 1f : 0f;
            canvasGroup.interactable = visible;
            canvasGroup.blocksRaycasts = visible;
        }
    }
}
