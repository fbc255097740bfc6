/*
 * Adds keyboard paging with smooth easing to a vertical ScrollRect. Update reads the keys and
 * moves a target position by one viewport height, measured as a share of the content height.
 * LateUpdate eases the real position toward that target with SmoothDamp, unless the wheel is
 * turning, a drag is under way or inertia is moving the content; in those cases the target just
 * follows the current position. Writes made by this component are flagged, so its onValueChanged
 * listener can tell them apart from outside changes. OnDisable saves the position, and OnEnable
 * starts at the top, the bottom or that saved position.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CommonLib.View
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollRectPageInput : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        // 初期位置の選択肢
        public enum InitialScrollPosition
        {
            Top,        // 最上部（デフォルト）
            Bottom,     // 最下部
            Keep        // 前回の位置を維持
        }

        [SerializeField] private ScrollRect scrollRect;

        [Header("入力設定")]
        [SerializeField] private KeyCode keyUp = KeyCode.UpArrow;
        [SerializeField] private KeyCode keyDown = KeyCode.DownArrow;

        [Header("スクロール設定")]
        [SerializeField, Range(0.1f, 2.0f)] private float pageMultiplier = 1.0f;
        [SerializeField] private float smoothTime = 0.15f;
        [SerializeField] private bool useUnscaledTime = true;

        [Header("初期位置設定")]
        [SerializeField] private InitialScrollPosition initialPosition = InitialScrollPosition.Top;

        /// <summary>
        /// Cached from the ScrollRect; if either is missing, IsValid turns off both input and
        /// easing.
        /// </summary>
        private RectTransform content;
        private RectTransform viewport;

        // 目標スクロール位置 (0.0~1.0)
        private float targetNormalizedPosition;

        // SmoothDamp用の速度変数
        private float velocity = 0f;

        // 前回のスクロール位置を保持（Keepモード用）
        private float lastNormalizedPosition = 1f;

        // マウス/タッチドラッグ中かどうか
        private bool isDragging = false;

        // 内部でscrollRect.verticalNormalizedPositionを書き換え中かどうか
        // （その変更で OnScrollRectValueChanged が発火しても無視するためのフラグ）
        private bool isApplyingScroll = false;

        private void Awake()
        {
            // ScrollRect未アサイン時は自身から取得
            if (scrollRect == null)
            {
                scrollRect = GetComponent<ScrollRect>();
            }

            if (scrollRect != null)
            {
                content = scrollRect.content;
                viewport = scrollRect.viewport;
                // Positions are normalized the ScrollRect way: 1 is the top and 0 is the bottom.
                targetNormalizedPosition = scrollRect.verticalNormalizedPosition;
            }
        }

        private void OnEnable()
        {
            if (scrollRect == null)
            {
                scrollRect = GetComponent<ScrollRect>();
            }

            if (scrollRect != null)
            {
                content = scrollRect.content;
                viewport = scrollRect.viewport;

                // Jumps to the start position at once and sets the target to match with zero
                // speed, so no easing runs on the first frame.
                float targetPosition = GetInitialPosition();
                SetScrollPosition(targetPosition);
                targetNormalizedPosition = targetPosition;
                velocity = 0f;

                // 自前プール由来の value / velocity リセットが即反映されない問題対策
                scrollRect.onValueChanged.AddListener(OnScrollRectValueChanged);
            }

            isDragging = false;
        }

        private void OnDisable()
        {
            if (scrollRect != null)
            {
                // 次回のKeepモードのために位置を保存
                lastNormalizedPosition = scrollRect.verticalNormalizedPosition;

                // Removed here to pair with the listener added in OnEnable, so repeated enables do
                // not stack listeners.
                scrollRect.onValueChanged.RemoveListener(OnScrollRectValueChanged);
            }
        }

        // ScrollRect側の値が変わったら、ドラッグ中の左クリック押下中のみ目標位置を同期する。
        // プールからの再利用時など「デフォルト値に戻した」タイミングを捕まえるため
        private void OnScrollRectValueChanged(Vector2 _)
        {
            // Skips changes flagged as this component's own writes; other changes update the
            // target only while the mouse button or a touch is held.
            if (isApplyingScroll) return;

            if (!IsPointerPressed()) return;

            SyncTargetToCurrent();
        }

        private static bool IsPointerPressed()
        {
            if (UnityEngine.InputSystem.Mouse.current != null && UnityEngine.InputSystem.Mouse.current.leftButton.isPressed) return true;
            if (UnityEngine.InputSystem.Touchscreen.current != null && UnityEngine.InputSystem.Touchscreen.current.primaryTouch.press.isPressed) return true;
            return false;
        }

        private void SetScrollPosition(float value)
        {
            // The flag is raised only for this one assignment; any value-changed event raised
            // during it is ignored.
            isApplyingScroll = true;
            scrollRect.verticalNormalizedPosition = value;
            isApplyingScroll = false;
        }

        private float GetInitialPosition()
        {
            switch (initialPosition)
            {
                case InitialScrollPosition.Top:
                    return 1.0f;
                case InitialScrollPosition.Bottom:
                    return 0.0f;
                case InitialScrollPosition.Keep:
                    // Keep uses the position saved in OnDisable. Its starting value of 1 means the
                    // first enable in Keep mode shows the top.
                    return lastNormalizedPosition;
                default:
                    return 1.0f;
            }
        }

        private void Update()
        {
            if (!IsValid()) return;
            if (!scrollRect.vertical) return;

            // Only one key is handled per frame, and Down is checked before Up.
            HandleKeyboardInput();
        }

        private void LateUpdate()
        {
            if (!IsValid()) return;
            if (!scrollRect.vertical) return;

            // 1. マウスホイールスクロール中は target を毎フレーム同期して
            //    SmoothDamp が ScrollRect の増分と戦わないようにする
            if (IsMouseWheelScrolling())
            {
                // Wheel scrolling takes priority: the target follows the ScrollRect so SmoothDamp
                // does not pull against the wheel.
                SyncTargetToCurrent();
                return;
            }

            // 2. ドラッグ中は ScrollRectPageInput 側は何もせず OS/Unity のスクロールに任せる。
            //    ただし target を毎フレーム同期して離した瞬間にカクつかないようにする
            if (isDragging || scrollRect.velocity.y != 0f)
            {
                // During a drag or inertia, the target follows the content, so easing resumes from
                // where it stops instead of jumping back.
                SyncTargetToCurrent();
                return;
            }

            UpdateSmoothScroll();
        }

        private bool IsValid()
        {
            return scrollRect != null && content != null && viewport != null;
        }

        private void HandleKeyboardInput()
        {
            if (IsConfiguredKeyDown(keyDown))
            {
                // -1 moves toward the bottom, because lower normalized values are further down.
                ScrollPage(-1);
            }
            else if (IsConfiguredKeyDown(keyUp))
            {
                ScrollPage(1);
            }
        }

        private void ScrollPage(int direction)
        {
            float contentHeight = content.rect.height;
            float viewportHeight = viewport.rect.height;

            // Content no taller than the viewport can't scroll, and this return also avoids a step
            // of 1 or more.
            if (contentHeight <= viewportHeight) return;

            // 慣性を止めてページ送りを優先する
            scrollRect.StopMovement();

            // StopMovement was called just before this, which zeroes the inertia; otherwise
            // LateUpdate would see a nonzero velocity and overwrite the new target. Example:
            // content 2000 and viewport 500 with multiplier 1 give a step of 0.25, so one press of
            // Down from the top sets the target to 0.75.
            float normalizedStep = (viewportHeight / contentHeight) * pageMultiplier;

            targetNormalizedPosition += normalizedStep * direction;
            // Clamped to 0–1, so paging past either end stops at the edge.
            targetNormalizedPosition = Mathf.Clamp01(targetNormalizedPosition);
        }

        private void UpdateSmoothScroll()
        {
            float current = scrollRect.verticalNormalizedPosition;
            float deltaTime = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

            // 目標位置との差が非常に小さい場合は完了
            if (Mathf.Abs(current - targetNormalizedPosition) <= 0.0001f)
            {
                // Within 0.0001 of the target, the position snaps to it and the speed is reset, so
                // SmoothDamp does not keep making tiny changes every frame.
                SetScrollPosition(targetNormalizedPosition);
                velocity = 0f;
                return;
            }

            // SmoothDampで滑らかに目標位置へ移動
            float smoothed = Mathf.SmoothDamp(
                current,
                targetNormalizedPosition,
                ref velocity,
                smoothTime,
                Mathf.Infinity,
                deltaTime
            );

            // The delta time is passed in explicitly so useUnscaledTime is honored; the max speed
            // is unlimited, so only smoothTime limits the motion.
            SetScrollPosition(smoothed);
        }

        private bool IsMouseWheelScrolling()
        {
            // A vertical wheel reading above 0.01 counts as scrolling; with no mouse present this
            // is always false.
            return UnityEngine.InputSystem.Mouse.current != null && Mathf.Abs(UnityEngine.InputSystem.Mouse.current.scroll.ReadValue().y) > 0.01f;
        }

        /// <summary>
        /// Maps the inspector's KeyCode to the matching Input System key. Keys not listed never
        /// fire, and Return and KeypadEnter each accept either Enter key.
        /// </summary>
        private static bool IsConfiguredKeyDown(KeyCode keyCode)
        {
            var keyboard = UnityEngine.InputSystem.Keyboard.current;
            if (keyboard == null) return false;

            switch (keyCode)
            {
                case KeyCode.UpArrow: return keyboard.upArrowKey.wasPressedThisFrame;
                case KeyCode.DownArrow: return keyboard.downArrowKey.wasPressedThisFrame;
                case KeyCode.LeftArrow: return keyboard.leftArrowKey.wasPressedThisFrame;
                case KeyCode.RightArrow: return keyboard.rightArrowKey.wasPressedThisFrame;
                case KeyCode.W: return keyboard.wKey.wasPressedThisFrame;
                case KeyCode.A: return keyboard.aKey.wasPressedThisFrame;
                case KeyCode.S: return keyboard.sKey.wasPressedThisFrame;
                case KeyCode.D: return keyboard.dKey.wasPressedThisFrame;
                case KeyCode.PageUp: return keyboard.pageUpKey.wasPressedThisFrame;
                case KeyCode.PageDown: return keyboard.pageDownKey.wasPressedThisFrame;
                case KeyCode.Home: return keyboard.homeKey.wasPressedThisFrame;
                case KeyCode.End: return keyboard.endKey.wasPressedThisFrame;
                case KeyCode.Space: return keyboard.spaceKey.wasPressedThisFrame;
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    return keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame;
                default: return false;
            }
        }

        // 現在のスクロール位置に目標位置を合わせる（SmoothDampの速度もリセット）
        private void SyncTargetToCurrent()
        {
            targetNormalizedPosition = scrollRect.verticalNormalizedPosition;
            // Resetting the SmoothDamp speed along with the target stops leftover momentum from
            // carrying past the new target.
            velocity = 0f;
        }

        // ドラッグ操作（マウス/タッチ問わず）でのスクロール検知
        public void OnBeginDrag(PointerEventData eventData)
        {
            isDragging = true;
            // Both drag edges sync the target, so easing neither fights the drag nor snaps back
            // when the drag ends.
            SyncTargetToCurrent();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            isDragging = false;
            SyncTargetToCurrent();
        }

        /// <summary>
        /// プール等から再利用される時など、外部でスクロール位置を強制的に上に戻した直後に呼ぶ。
        /// 次のフレームで update が target に向かって補間しないようにする。
        /// </summary>
        public void SetTargetToCurrentPosition()
        {
            // Does nothing before a ScrollRect is available.
            if (scrollRect == null) return;
            SyncTargetToCurrent();
        }

        /// <summary>
        /// UI ボタン等から「1 ページ上にスクロール」を呼び出すためのパブリック API。
        /// </summary>
        public void ScrollUpOnePage() => ScrollPage(1);

        /// <summary>
        /// UI ボタン等から「1 ページ下にスクロール」を呼び出すためのパブリック API。
        /// </summary>
        public void ScrollDownOnePage() => ScrollPage(-1);
    }
}
