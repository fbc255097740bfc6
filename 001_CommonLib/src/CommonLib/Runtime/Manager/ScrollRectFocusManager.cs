/*
 * Keeps the item highlighted by InputActionManager visible inside a ScrollRect by moving the
 * content's anchoredPosition. Each LateUpdate first advances any pending smooth scroll, then
 * scrolls when the highlighted object has changed, lies under content, and the current input is a
 * kind the settings allow. The move is built in viewport-local space: the smallest delta that
 * brings the target inside the padded viewport, clamped so the content edges stay outside the
 * viewport. The content is then pinned to an edge when the target has no focusable neighbour that
 * way, and finally clamped again. The result is applied at once or handed to the smooth-scroll
 * state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using CommonLib.EventSystem;

namespace CommonLib.Manager
{
    [AddComponentMenu("UtageCustom/Lib/UI/ScrollRectFocusManager")]
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollRectFocusManager : MonoBehaviour
    {
        [Header("References")]
        [SerializeField]
        private ScrollRect scrollRect;

        [SerializeField]
        private CommonLib.EventSystem.InputActionManager inputActionManager;

        [Header("Behavior")]
        [SerializeField]
        private bool followOnUpdate = true;

        [SerializeField]
        private bool includeInactiveTarget = false;

                /// <summary>
                /// These four input settings are private fields with fixed defaults;
                /// CanAutoScrollByCurrentInput reads them to decide whether a focus change scrolls.
                /// </summary>
                private bool autoScrollOnMouseSelect = false;

                private bool autoScrollOnGamepadNavigate = true;

                private bool autoScrollOnKeyboardNavigate = true;

                /// <summary>
                /// Compared as a square: at 0.5 the stick vector needs sqrMagnitude of at least
                /// 0.25, meaning a length of at least 0.5.
                /// </summary>
                private float gamepadStickThreshold = 0.5f;

        [Header("Smooth")]
        [SerializeField]
        private bool useSmoothScroll = false;

        /// <summary>
        /// Cached in Awake from the ScrollRect; if the ScrollRect has no viewport, its own
        /// RectTransform serves as the viewport.
        /// </summary>
        private RectTransform content;
        private RectTransform viewport;
        /// <summary>
        /// The object scrolled to most recently; LateUpdate reacts only when the highlight differs
        /// from it, so keeping focus on one item does not re-scroll each frame.
        /// </summary>
        private GameObject lastFocusedObject;
        /// <summary>
        /// Destination and flag for the smooth scroll, set by ScrollToRectFullyVisible and consumed
        /// by UpdateSmoothScroll.
        /// </summary>
        private Vector2 targetAnchoredPosition;
        private bool hasPendingSmooth = false;

        [Header("Padding")]
        [SerializeField]
        private float paddingLeft = 12f;

        [SerializeField]
        private float paddingRight = 12f;

        [SerializeField]
        private float paddingTop = 12f;

        [SerializeField]
        private float paddingBottom = 12f;

        /// <summary>
        /// Lerp factor per second of unscaled time; UpdateSmoothScroll raises values below 0.01 to
        /// 0.01.
        /// </summary>
        [SerializeField]
        private float smoothSpeed = 15f;

        void Reset()
        {
            // Runs when the component is added or reset in the editor, so a new component is wired
            // without manual setup.
            scrollRect = GetComponent<ScrollRect>();
            AutoFindInputActionManager();
        }

        void Awake()
        {
            if (scrollRect == null)
            {
                scrollRect = GetComponent<ScrollRect>();
            }

            if (scrollRect != null)
            {
                // content and viewport are read only once here; assigning a different
                // ScrollRect.content later is not picked up.
                content = scrollRect.content;
                viewport = scrollRect.viewport != null ? scrollRect.viewport : scrollRect.GetComponent<RectTransform>();
            }

            if (inputActionManager == null)
            {
                AutoFindInputActionManager();
            }
        }

        void LateUpdate()
        {
            if (!IsReady())
            {
                return;
            }

            // Smooth movement advances even when following is off or nothing is focused, so a
            // scroll started by ScrollToTarget still finishes.
            UpdateSmoothScroll();

            if (!followOnUpdate)
            {
                return;
            }

            GameObject focused = inputActionManager.VisualSelectedObject;
            if (focused == null)
            {
                return;
            }

            if (!includeInactiveTarget && !focused.activeInHierarchy)
            {
                return;
            }

            // Focus outside this content is ignored without updating lastFocusedObject, so leaving
            // the list and returning to the same item does not scroll again.
            if (!focused.transform.IsChildOf(content))
            {
                return;
            }

            if (focused != lastFocusedObject)
            {
                // Updated even when the input kind forbids scrolling, so an item picked with the
                // mouse is not scrolled to later when keyboard input starts while it stays
                // highlighted.
                lastFocusedObject = focused;

                if (CanAutoScrollByCurrentInput())
                {
                    ScrollToFocusedObject(focused);
                }
            }
        }

        private bool CanAutoScrollByCurrentInput()
        {
            // Gamepad is checked first, then keyboard, then mouse, and the first kind found
            // decides; when none is active this frame, as with focus set from code, nothing
            // scrolls.
            if (IsGamepadNavigateInput())
            {
                return autoScrollOnGamepadNavigate;
            }

            if (IsKeyboardNavigateInput())
            {
                return autoScrollOnKeyboardNavigate;
            }

            if (IsMouseInput())
            {
                return autoScrollOnMouseSelect;
            }

            return false;
        }

        private bool IsGamepadNavigateInput()
        {
            Gamepad gamepad = Gamepad.current;
            if (gamepad == null)
            {
                return false;
            }

            if (gamepad.dpad.up.isPressed)
            {
                return true;
            }

            if (gamepad.dpad.down.isPressed)
            {
                return true;
            }

            if (gamepad.dpad.left.isPressed)
            {
                return true;
            }

            if (gamepad.dpad.right.isPressed)
            {
                return true;
            }

            Vector2 stick = gamepad.leftStick.ReadValue();
            return stick.sqrMagnitude >= gamepadStickThreshold * gamepadStickThreshold;
        }

        private bool IsKeyboardNavigateInput()
        {
            Keyboard keyboard = Keyboard.current;
            if (keyboard == null)
            {
                return false;
            }

            // Arrows and WASD count while held, not only on the press frame; focus moved by any
            // other key, such as Tab, does not count as navigation.
            return keyboard.upArrowKey.isPressed
                || keyboard.downArrowKey.isPressed
                || keyboard.leftArrowKey.isPressed
                || keyboard.rightArrowKey.isPressed
                || keyboard.wKey.isPressed
                || keyboard.aKey.isPressed
                || keyboard.sKey.isPressed
                || keyboard.dKey.isPressed;
        }

        private bool IsMouseInput()
        {
            Mouse mouse = Mouse.current;
            if (mouse == null)
            {
                return false;
            }

            // Only a button press in this same frame counts; moving the mouse or turning the wheel
            // does not.
            return mouse.leftButton.wasPressedThisFrame
                || mouse.rightButton.wasPressedThisFrame
                || mouse.middleButton.wasPressedThisFrame;
        }

        private void UpdateSmoothScroll()
        {
            if (!useSmoothScroll)
            {
                return;
            }

            if (!hasPendingSmooth)
            {
                return;
            }

            // Exponential ease: each frame covers the fraction unscaledDeltaTime*smoothSpeed of
            // the remaining distance, e.g. 1/60 s at speed 15 is 0.25. Lerp clamps the fraction to
            // 1, so at very low frame rates the content simply jumps to the target. Unscaled time
            // keeps it moving while timeScale is 0.
            Vector2 current = content.anchoredPosition;
            Vector2 next = Vector2.Lerp(
                current,
                targetAnchoredPosition,
                Time.unscaledDeltaTime * Mathf.Max(0.01f, smoothSpeed)
            );

            content.anchoredPosition = next;

            // Snaps to the target once within 0.1 units (squared distance 0.01), since the ease
            // only ever approaches the target.
            if ((next - targetAnchoredPosition).sqrMagnitude < 0.01f)
            {
                content.anchoredPosition = targetAnchoredPosition;
                hasPendingSmooth = false;
            }
        }

        // -------------------------------------------------
        // 現在のフォーカスを見直して、その位置まで移動
        // 外部からもたたける
        // -------------------------------------------------
        public void RefreshFollow()
        {
            // Unlike LateUpdate, this scrolls whatever the input kind, even if focus has not
            // changed, and does not check activeInHierarchy.
            if (!IsReady())
            {
                return;
            }

            GameObject focused = inputActionManager != null ? inputActionManager.VisualSelectedObject : null;
            if (focused == null)
            {
                return;
            }

            if (!focused.transform.IsChildOf(content))
            {
                return;
            }

            lastFocusedObject = focused;
            ScrollToFocusedObject(focused);
        }

        // -------------------------------------------------
        // 外部指定でスクロール
        // -------------------------------------------------
        public void ScrollToTarget(RectTransform target)
        {
            if (!IsReady())
            {
                return;
            }

            if (target == null)
            {
                return;
            }

            // The Selectable used for edge pinning is looked for on the target or its parents;
            // lastFocusedObject is left unchanged.
            ScrollToRectFullyVisible(target, GetSelectableFromTarget(target.gameObject));
        }

        private void ScrollToFocusedObject(GameObject focused)
        {
            RectTransform targetRect = focused.GetComponent<RectTransform>();
            if (targetRect == null)
            {
                // An object without a RectTransform of its own is measured by a parent's box,
                // which may be a larger container.
                targetRect = focused.GetComponentInParent<RectTransform>();
            }

            if (targetRect == null)
            {
                return;
            }

            Selectable selectable = GetSelectableFromTarget(focused);
            ScrollToRectFullyVisible(targetRect, selectable);
        }

        private void ScrollToRectFullyVisible(RectTransform target, Selectable selectable)
        {
            if (target == null)
            {
                return;
            }

            if (content == null || viewport == null)
            {
                return;
            }

            if (!target.transform.IsChildOf(content))
            {
                return;
            }

            // Forcing canvas and layout updates makes the bounds below reflect changes made this
            // frame, such as items just added, instead of last frame's sizes.
            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);

            Bounds viewBounds = GetViewportBounds(viewport);
            // Both boxes are measured in the viewport's local space, and deltas from them are
            // added straight to content.anchoredPosition; the two spaces match when content is an
            // unscaled direct child of the viewport.
            Bounds targetBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(viewport, target);

            Vector2 delta = Vector2.zero;

            if (scrollRect.horizontal)
            {
                float viewMinX = viewBounds.min.x + paddingLeft;
                float viewMaxX = viewBounds.max.x - paddingRight;

                // The left edge takes priority, so a target wider than the padded view is aligned
                // by its left side. Example: padded view min.x -188 and target min.x -220 give
                // delta.x = 32, moving content right by 32.
                if (targetBounds.min.x < viewMinX)
                {
                    delta.x = viewMinX - targetBounds.min.x;
                }
                else if (targetBounds.max.x > viewMaxX)
                {
                    delta.x = viewMaxX - targetBounds.max.x;
                }
            }

            if (scrollRect.vertical)
            {
                float viewMinY = viewBounds.min.y + paddingBottom;
                float viewMaxY = viewBounds.max.y - paddingTop;

                // The top edge takes priority here, so a target taller than the padded view is
                // aligned by its top.
                if (targetBounds.max.y > viewMaxY)
                {
                    delta.y = viewMaxY - targetBounds.max.y;
                }
                else if (targetBounds.min.y < viewMinY)
                {
                    delta.y = viewMinY - targetBounds.min.y;
                }
            }

            Bounds contentBoundsRelativeView =
                RectTransformUtility.CalculateRelativeRectTransformBounds(viewport, content);

            // Uses the content box before the move. The delta is cut back so a content edge does
            // not come inside the viewport, and it is zeroed on any axis where the content fits or
            // that does not scroll.
            Vector2 clampedDelta = ClampDeltaToScrollableRange(
                delta,
                contentBoundsRelativeView,
                viewBounds
            );

            Vector2 newAnchoredPosition = content.anchoredPosition + clampedDelta;

            // Pinning works on where the content would be after the clamped delta; the real
            // transform is not moved yet.
            Bounds virtualContentBounds = MoveBounds(contentBoundsRelativeView, clampedDelta);
            ApplyScrollEdgeIfNeeded(selectable, ref newAnchoredPosition, virtualContentBounds, viewBounds);

            // ClampAnchoredPosition measures the content where it currently sits, not at
            // newAnchoredPosition, and adds the correction needed there.
            newAnchoredPosition = ClampAnchoredPosition(newAnchoredPosition);

            // In smooth mode the position is only stored, and UpdateSmoothScroll moves toward it
            // in later frames; a new call replaces the target part-way through.
            if (useSmoothScroll)
            {
                targetAnchoredPosition = newAnchoredPosition;
                hasPendingSmooth = true;
            }
            else
            {
                content.anchoredPosition = newAnchoredPosition;
                hasPendingSmooth = false;
            }
        }
        /// <summary>
        /// When the target has no focusable neighbour in a direction, it is treated as the first or
        /// last item on that axis. The content is then shifted so its edge lines up with the
        /// viewport edge, revealing any non-focusable header or margin beyond the item. Nothing is
        /// pinned for a null Selectable or a navigation mode other than Automatic or Explicit.
        /// </summary>
        private void ApplyScrollEdgeIfNeeded(
            Selectable selectable,
            ref Vector2 newAnchoredPosition,
            Bounds currentContentBounds,
            Bounds viewBounds)
        {
            if (selectable == null)
            {
                return;
            }

            Navigation nav = selectable.navigation;

            // AutomaticかExplicit以外はここでは補正しない
            if (nav.mode != Navigation.Mode.Automatic && nav.mode != Navigation.Mode.Explicit)
            {
                return;
            }

            Bounds contentBounds = currentContentBounds;

            // 実際にフォーカス可能な子だけを見て端固定を判定
            if (TryGetFocusableBounds(out Bounds liveBounds))
            {
                contentBounds = liveBounds;
            }

            // 横方向
            if (scrollRect.horizontal)
            {
                // Neighbours come from the Selectable's navigation, and a neighbour that is
                // disabled, non-interactable or inactive counts as absent.
                bool canLeft  = HasFocusable(selectable.FindSelectableOnLeft());
                bool canRight = HasFocusable(selectable.FindSelectableOnRight());

                // Pinning applies only when the box is wider than the view; if neither neighbour
                // exists, both shifts run and the right alignment, applied second, is the final
                // one.
                if (contentBounds.size.x > viewBounds.size.x)
                {
                    if (!canLeft)
                    {
                        float diff = viewBounds.min.x - contentBounds.min.x;
                        newAnchoredPosition.x += diff;
                        contentBounds = MoveBounds(contentBounds, new Vector2(diff, 0f));
                    }

                    if (!canRight)
                    {
                        float diff = viewBounds.max.x - contentBounds.max.x;
                        newAnchoredPosition.x += diff;
                        contentBounds = MoveBounds(contentBounds, new Vector2(diff, 0f));
                    }
                }
            }

            // 縦方向
            if (scrollRect.vertical)
            {
                bool canUp   = HasFocusable(selectable.FindSelectableOnUp());
                bool canDown = HasFocusable(selectable.FindSelectableOnDown());

                // The top pin runs before the bottom one, so with no neighbour either way the
                // bottom alignment is the final one.
                if (contentBounds.size.y > viewBounds.size.y)
                {
                    if (!canUp)
                    {
                        float diff = viewBounds.max.y - contentBounds.max.y;
                        newAnchoredPosition.y += diff;
                        contentBounds = MoveBounds(contentBounds, new Vector2(0f, diff));
                    }

                    if (!canDown)
                    {
                        float diff = viewBounds.min.y - contentBounds.min.y;
                        newAnchoredPosition.y += diff;
                        contentBounds = MoveBounds(contentBounds, new Vector2(0f, diff));
                    }
                }
            }
        }

        private bool HasFocusable(Selectable selectable)
        {
            return selectable != null
                && selectable.IsActive()
                && selectable.IsInteractable()
                && selectable.gameObject.activeInHierarchy;
        }
                private bool TryGetFocusableBounds(out Bounds bounds)
        {
            bounds = default;

            if (content == null || viewport == null)
            {
                return false;
            }

            // The false argument skips inactive children, and HasFocusable drops the rest that
            // cannot take focus; the union of the remainder is built in viewport space.
            Selectable[] selectables = content.GetComponentsInChildren<Selectable>(false);
            bool hasBounds = false;

            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable sel = selectables[i];
                if (!HasFocusable(sel))
                {
                    continue;
                }

                RectTransform rt = sel.GetComponent<RectTransform>();
                if (rt == null)
                {
                    continue;
                }

                Bounds b = RectTransformUtility.CalculateRelativeRectTransformBounds(viewport, rt);

                if (!hasBounds)
                {
                    bounds = b;
                    hasBounds = true;
                }
                else
                {
                    bounds.Encapsulate(b);
                }
            }

            return hasBounds;
        }

        /// <summary>
        /// Example: view min.x -200, content min.x -250 and delta.x 80 would move the content's min
        /// to -170, inside the view, so 30 is taken off and delta.x becomes 50. The horizontal
        /// check tests the left edge first, the vertical check the top edge first.
        /// </summary>
        private Vector2 ClampDeltaToScrollableRange(
            Vector2 delta,
            Bounds contentBounds,
            Bounds viewBounds)
        {
            Vector2 result = delta;

            if (scrollRect.horizontal)
            {
                float contentWidth = contentBounds.size.x;
                float viewWidth = viewBounds.size.x;

                if (contentWidth <= viewWidth)
                {
                    result.x = 0f;
                }
                else
                {
                    float newMinX = contentBounds.min.x + result.x;
                    float newMaxX = contentBounds.max.x + result.x;

                    if (newMinX > viewBounds.min.x)
                    {
                        result.x += (viewBounds.min.x - newMinX);
                    }

                    newMinX = contentBounds.min.x + result.x;
                    newMaxX = contentBounds.max.x + result.x;

                    if (newMaxX < viewBounds.max.x)
                    {
                        result.x += (viewBounds.max.x - newMaxX);
                    }
                }
            }
            else
            {
                result.x = 0f;
            }

            if (scrollRect.vertical)
            {
                float contentHeight = contentBounds.size.y;
                float viewHeight = viewBounds.size.y;

                if (contentHeight <= viewHeight)
                {
                    result.y = 0f;
                }
                else
                {
                    float newMinY = contentBounds.min.y + result.y;
                    float newMaxY = contentBounds.max.y + result.y;

                    if (newMaxY < viewBounds.max.y)
                    {
                        result.y += (viewBounds.max.y - newMaxY);
                    }

                    newMinY = contentBounds.min.y + result.y;
                    newMaxY = contentBounds.max.y + result.y;

                    if (newMinY > viewBounds.min.y)
                    {
                        result.y += (viewBounds.min.y - newMinY);
                    }
                }
            }
            else
            {
                result.y = 0f;
            }

            return result;
        }

        /// <summary>
        /// A second clamp on the real content box: on an axis where the content is larger than the
        /// view and one edge has come inside the viewport, the offset that moves that edge back out
        /// is added.
        /// </summary>
        private Vector2 ClampAnchoredPosition(Vector2 anchoredPosition)
        {
            if (content == null || viewport == null)
            {
                return anchoredPosition;
            }

            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);

            Bounds viewBounds = GetViewportBounds(viewport);
            Bounds contentBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(viewport, content);

            Vector2 offset = Vector2.zero;

            if (scrollRect.horizontal)
            {
                float contentWidth = contentBounds.size.x;
                float viewWidth = viewBounds.size.x;

                if (contentWidth > viewWidth)
                {
                    if (contentBounds.min.x > viewBounds.min.x)
                    {
                        offset.x = viewBounds.min.x - contentBounds.min.x;
                    }
                    else if (contentBounds.max.x < viewBounds.max.x)
                    {
                        offset.x = viewBounds.max.x - contentBounds.max.x;
                    }
                }
            }

            if (scrollRect.vertical)
            {
                float contentHeight = contentBounds.size.y;
                float viewHeight = viewBounds.size.y;

                if (contentHeight > viewHeight)
                {
                    if (contentBounds.max.y < viewBounds.max.y)
                    {
                        offset.y = viewBounds.max.y - contentBounds.max.y;
                    }
                    else if (contentBounds.min.y > viewBounds.min.y)
                    {
                        offset.y = viewBounds.min.y - contentBounds.min.y;
                    }
                }
            }

            return anchoredPosition + offset;
        }

        private Bounds MoveBounds(Bounds bounds, Vector2 delta)
        {
            bounds.center += new Vector3(delta.x, delta.y, 0f);
            return bounds;
        }

        /// <summary>
        /// Local corners 0 (bottom-left) and 2 (top-right) give a box in the viewport's own space,
        /// the same space CalculateRelativeRectTransformBounds uses with the viewport as reference.
        /// </summary>
        private Bounds GetViewportBounds(RectTransform view)
        {
            Vector3[] corners = new Vector3[4];
            view.GetLocalCorners(corners);

            Vector3 min = corners[0];
            Vector3 max = corners[2];

            return new Bounds((min + max) * 0.5f, max - min);
        }

        private Selectable GetSelectableFromTarget(GameObject target)
        {
            if (target == null)
            {
                return null;
            }

            Selectable sel = target.GetComponent<Selectable>();
            if (sel != null)
            {
                return sel;
            }

            return target.GetComponentInParent<Selectable>();
        }

        /// <summary>
        /// All four references are required, so ScrollToTarget and ScrollToTopImmediate also do
        /// nothing without an InputActionManager.
        /// </summary>
        private bool IsReady()
        {
            if (scrollRect == null)
            {
                return false;
            }

            if (content == null)
            {
                return false;
            }

            if (viewport == null)
            {
                return false;
            }

            if (inputActionManager == null)
            {
                return false;
            }

            return true;
        }

        private void AutoFindInputActionManager()
        {
            if (inputActionManager != null)
            {
                return;
            }

            // An InputActionManager on this object or a parent, including inactive ones, is
            // preferred before the scene-wide search; whichever is found is stored in the
            // serialized field.
            inputActionManager = GetComponentInParent<CommonLib.EventSystem.InputActionManager>(true);
            if (inputActionManager != null)
            {
                return;
            }

            inputActionManager = FindFirstObjectByType<CommonLib.EventSystem.InputActionManager>(FindObjectsInactive.Include);
        }

        /// <summary>
        /// 進行中のスムーズスクロールを止める
        /// </summary>
        public void StopCurrentSmoothScroll()
        {
            // The content stays wherever the ease has reached; targetAnchoredPosition is kept but
            // unused until a new scroll sets the flag again.
            hasPendingSmooth = false;
        }

        // lastFocusedObject を外部から指定できるようにする
        public void SetLastFocusedObject(GameObject target)
        {
            // Setting this to the current highlight stops LateUpdate's next scroll; setting it to
            // null makes the next frame treat the current highlight as new.
            lastFocusedObject = target;
        }

        /// <summary>
        /// 一瞬で最上部へ移動したい時に使う
        /// </summary>
        public void ScrollToTopImmediate()
        {
            if (!IsReady())
            {
                return;
            }

            hasPendingSmooth = false;

            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);

            // Stopping inertia keeps the ScrollRect's own velocity from carrying the content away
            // from the top; a vertical normalized position of 1 is the top and a horizontal one of
            // 0 is the left edge.
            scrollRect.StopMovement();
            scrollRect.velocity = Vector2.zero;

            if (scrollRect.vertical)
            {
                scrollRect.verticalNormalizedPosition = 1f;
            }

            if (scrollRect.horizontal)
            {
                scrollRect.horizontalNormalizedPosition = 0f;
            }

            Canvas.ForceUpdateCanvases();
        }
    }
}
