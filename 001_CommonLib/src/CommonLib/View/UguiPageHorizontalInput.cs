/*
 * Turns grid pages from left/right keyboard keys or gamepad d-pad presses, checking once per frame
 * and calling the grid page's previous or next handler. It acts only while CanProcess() holds.
 * CanProcess is public so that other input code can test it. When both directions are pressed in
 * the same frame, previous wins because it is checked first.
 */
using UnityEngine;
using Utage;

namespace CommonLib.View
{
    /// <summary>
    /// 左右入力でグリッドのページを切り替える（ScrollRectPageInput の横ページ版）。
    /// CanProcess() が true の間、同じ GameObject の InputActionManager は左右端のイベントを送らない。
    /// </summary>
    public class UguiPageHorizontalInput : MonoBehaviour
    {
        [SerializeField] private UguiGridPage gridPage;

        [Header("入力設定")]
        [SerializeField] private KeyCode keyPrev = KeyCode.LeftArrow;
        [SerializeField] private KeyCode keyNext = KeyCode.RightArrow;
        [SerializeField] private bool useGamepadDpad = true;

        private void Awake()
        {
            if (gridPage == null)
            {
                // Falls back to the first UguiGridPage among the children, inactive ones included,
                // when none is assigned in the inspector.
                gridPage = GetComponentInChildren<UguiGridPage>(true);
            }
        }

        /// <summary>
        /// ページ送りを処理できる状態か（有効で、ページが 2 つ以上ある）
        /// </summary>
        public bool CanProcess()
        {
            // MaxPage must be above 0, so a grid whose MaxPage is 0 is treated as having nothing
            // to page through.
            return isActiveAndEnabled
                && gridPage != null
                && gridPage.isActiveAndEnabled
                && gridPage.MaxPage > 0;
        }

        private void Update()
        {
            if (!CanProcess()) return;

            if (IsPrevDown())
            {
                gridPage.OnClickPrevPage();
            }
            else if (IsNextDown())
            {
                gridPage.OnClickNextPage();
            }
        }

        private bool IsPrevDown()
        {
            if (IsConfiguredKeyDown(keyPrev)) return true;
            // The d-pad is tried only after the configured key, and only when useGamepadDpad is
            // set and a gamepad is connected.
            var gamepad = UnityEngine.InputSystem.Gamepad.current;
            return useGamepadDpad && gamepad != null && gamepad.dpad.left.wasPressedThisFrame;
        }

        private bool IsNextDown()
        {
            if (IsConfiguredKeyDown(keyNext)) return true;
            var gamepad = UnityEngine.InputSystem.Gamepad.current;
            return useGamepadDpad && gamepad != null && gamepad.dpad.right.wasPressedThisFrame;
        }

        private static bool IsConfiguredKeyDown(KeyCode keyCode)
        {
            var keyboard = UnityEngine.InputSystem.Keyboard.current;
            if (keyboard == null) return false;

            // Only four KeyCode values are mapped to Input System keys. For any other configured
            // key, for example KeyCode.Q, the keyboard path returns false.
            switch (keyCode)
            {
                case KeyCode.LeftArrow: return keyboard.leftArrowKey.wasPressedThisFrame;
                case KeyCode.RightArrow: return keyboard.rightArrowKey.wasPressedThisFrame;
                case KeyCode.A: return keyboard.aKey.wasPressedThisFrame;
                case KeyCode.D: return keyboard.dKey.wasPressedThisFrame;
                default: return false;
            }
        }
    }
}
