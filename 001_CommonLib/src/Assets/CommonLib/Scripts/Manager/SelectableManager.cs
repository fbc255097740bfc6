/*
 * Drives a UI Button's focus, hover highlight, sound effects and left/right value stepping from
 * keyboard, gamepad and mouse. Unity event callbacks (select, deselect, pointer enter, exit and
 * click, submit) and a per-frame Update all feed a small set of flags: isPointerOver,
 * isSelectedNow and several suppression counters and timers. Update also polls the mouse position
 * and directional input. Those paths end in ForceRefresh, which picks a color from the
 * SelectableProfile and starts or stops the blink and scale coroutines on blinkImage. Selection is
 * written to the EventSystem and, when an InputActionManager sits up the hierarchy, to its visual
 * selection, which IsSelected prefers. Static state lets outside code mute every instance's sounds
 * or highlights at once.
 */
using CommonLib.Profile;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using CommonLib.EventSystem;
using CommonLib.View;
using Utage;

namespace CommonLib.Manager
{
    using EventSystem = UnityEngine.EventSystems.EventSystem;

    /// <summary>
    /// Needs a Button on the same object. Reset, Awake and OnEnable fetch it when the serialized
    /// reference is empty. With manual visual control, the button's own transition is switched off
    /// and this component paints the target graphic itself.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Button))]
    public class SelectableManager : MonoBehaviour,
        ISelectHandler,
        IDeselectHandler,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerClickHandler,
        ISubmitHandler
    {
        /// <summary>
        /// Supplies the ColorBlock read by RefreshVisual, ApplyCurrentColorInstant and
        /// ApplyProfile. When it is null, all three return without touching the button or its
        /// graphic.
        /// </summary>
        [Header("Profile")]
        [SerializeField] private SelectableProfile profile;
        /// <summary>
        /// Fallback source of clips, play modes and per-event enable flags. It is consulted only
        /// when the matching clip field on this component is null.
        /// </summary>
        [SerializeField] private SeProfile seProfile;

        [Header("Focus")]
        [SerializeField] private bool focusTarget = true;

        [Header("SE Clips")]
        [SerializeField] public AudioClip clickSe;
        [SerializeField] public AudioClip highlightSe;

        [Header("References")]
        [SerializeField] private Button button;
        /// <summary>
        /// The one Image animated by both coroutines: blink changes its alpha and scale changes its
        /// localScale.
        /// </summary>
        [SerializeField] private Image blinkImage;

        [Header("Animator")]
        [SerializeField] private bool blink;
        [SerializeField] private bool scale;


        /// <summary>
        /// Read by other instances' FindFallbackFocusTarget to decide which objects may receive
        /// restored focus.
        /// </summary>
        public bool IsFocusTarget => focusTarget;


        /// <summary>
        /// Behaviour switches that Unity does not serialize. The comments below describe behaviour
        /// with these initial values.
        /// </summary>
        private bool playClickSeOnPointerClick = true;
        private bool playClickSeOnSubmit = true;
        private bool suppressPointerFocusBrieflyOnEnable = true;
        /// <summary>
        /// Duration in unscaled seconds. With 0.15 and an enable at unscaledTime 10.0, select
        /// sounds before 10.15 are muted.
        /// </summary>
        private float pointerFocusSuppressDurationOnEnable = 0.15f;
        private bool suppressReselectIfAlreadySelected = true;
        private bool allowLeftRightInput = true;
        private bool allowSubmit = true;
        /// <summary>
        /// Decides whether a switch or toggle is tried before a slider when a left or right press
        /// arrives in Update.
        /// </summary>
        private bool switchHasPriorityOverSlider = true;
        private bool highlightOnPointerHover = true;
        /// <summary>
        /// While true, ApplyProfile sets the button transition to None, and Update repaints the
        /// graphic every frame.
        /// </summary>
        private bool manualVisualControl = true;
        private bool delayVisualRefreshOnDeselect = true;
        private bool forceNormalColorOnEnable = true;
        /// <summary>
        /// Number of Update frames forced to the normal color after enable. With 1, the first
        /// Update decrements the count to 0 and paints normal; highlighting can appear from the
        /// next frame on.
        /// </summary>
        private int skipHighlightFramesOnEnable = 1;
        private bool onlyWhenInteractable = true;

        /// <summary>
        /// Child controls found by AutoBindChildren. Left and right input and submit are routed to
        /// them.
        /// </summary>
        private SliderManager sliderManager;
        private ToggleManager toggleManager;
        private SwitchManager switchManager;
        private ScreenManager screenManager;

        /// <summary>
        /// Play modes used with this component's own clips; clips taken from seProfile use
        /// seProfile's modes instead.
        /// </summary>
        private SoundPlayMode clickPlayMode;
        private SoundPlayMode highlightPlayMode;

        /// <summary>
        /// With a delay of 0 frames, TrySelectWithDelay selects in the same call rather than
        /// starting a coroutine.
        /// </summary>
        private bool selectOnEnable = false;
        private int selectDelayFrames = 0;

        private bool isSelectedNow;
        private bool isPointerOver;
        /// <summary>
        /// Frame number of the latest pointer enter, exit or click, or -1 for none. Select and
        /// submit sounds are skipped in that same frame, so one pointer action does not also sound
        /// through the select or submit path.
        /// </summary>
        private int lastPointerInputFrame = -1;

        /// <summary>
        /// Debug mirrors of the restore state; every writer of the two fields below updates these
        /// as well.
        /// </summary>
        private GameObject previousSelectedObjectForHoverDebug;
        private bool hadSelectionToRestoreDebug;

        private Coroutine selectRoutine;
        private Coroutine deselectRefreshRoutine;
        /// <summary>
        /// Counts down in Update. While it is above zero, every repaint forces the normal color and
        /// stops the animations.
        /// </summary>
        private int suppressHighlightFrameCount;

        /// <summary>
        /// The selection that was in place when the pointer arrived, used as the first restore
        /// target on pointer exit. hadSelectionToRestore records whether one existed.
        /// </summary>
        private GameObject previousSelectedObjectForHover;
        private bool hadSelectionToRestore;
        /// <summary>
        /// An unscaledTime value; select sounds are muted until it passes. 0 disables the mute.
        /// </summary>
        private float pointerFocusSuppressUntilTime;

        /// <summary>
        /// Baseline for movement detection in UpdateHoverStateByPointer, so a stationary mouse
        /// causes no hover work.
        /// </summary>
        private Vector2 lastPointerScreenPosition;

        /// <summary>
        /// Last frame's stick direction state. Holding the stick past the threshold therefore
        /// yields one press per crossing, not one per frame.
        /// </summary>
        private bool stickLeftHeld;
        private bool stickRightHeld;

        /// <summary>
        /// Set when a pointer enter is refused because mouse focus is not accepted. It blocks hover
        /// and selection highlighting until the polled mouse moves over this object while mouse
        /// focus is accepted again, or until enable or disable resets it.
        /// </summary>
        private bool suppressPointerHighlightUntilMouseMove;

        private Coroutine blinkCoroutine;
        private Coroutine scaleCoroutine;
        /// <summary>
        /// Captured from blinkImage by CacheAnimatorTargets and written back whenever the scale
        /// animation stops.
        /// </summary>
        private Vector3 blinkImageBaseScale = Vector3.one;

        /// <summary>
        /// Nesting counter shared by every instance. Each BeginSuppressAllSe should be matched by
        /// one EndSuppressAllSe.
        /// </summary>
        private static int suppressAllSeCount;

        private static bool IsAllSeSuppressed => suppressAllSeCount > 0;

        public static void BeginSuppressAllSe()
        {
            suppressAllSeCount++;
        }

        public static void EndSuppressAllSe()
        {
            // Clamped at zero, so extra End calls cannot drive the count negative. A later Begin
            // still takes effect after one matching End.
            suppressAllSeCount = Mathf.Max(0, suppressAllSeCount - 1);
        }

        /// <summary>
        /// A single flag with one owner, not a counter. The latest Begin replaces the owner.
        /// </summary>
        private static bool suppressVisualByExternalHover;
        private static GameObject suppressVisualOwner;

        public static void BeginExternalHoverSuppress(GameObject owner)
        {
            suppressVisualByExternalHover = true;
            suppressVisualOwner = owner;
        }

        public static void EndExternalHoverSuppress(GameObject owner)
        {
            // Only the current owner can lift the suppression. A stale End from an earlier owner,
            // after another owner has begun, is ignored.
            if (!suppressVisualByExternalHover) return;
            if (suppressVisualOwner != owner) return;

            suppressVisualByExternalHover = false;
            suppressVisualOwner = null;
        }

        /// <summary>
        /// The owner is not checked here, so while the flag is set every instance, the owner
        /// included, skips hover and selection highlighting.
        /// </summary>
        private bool IsVisualSuppressedByExternalHover()
        {
            return suppressVisualByExternalHover;
        }

        /// <summary>
        /// Prefers the InputActionManager's visual selection when one is set. In that case an
        /// object can hold the EventSystem selection and still report false. Without a manager or a
        /// visual selection, the EventSystem's current selection decides.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                var inputMgr = GetComponentInParent<InputActionManager>(true);
                if (inputMgr != null && inputMgr.VisualSelectedObject != null)
                {
                    return inputMgr.VisualSelectedObject == gameObject;
                }

                return EventSystem.current != null &&
                       EventSystem.current.currentSelectedGameObject == gameObject;
            }
        }

        /// <summary>
        /// Requires the button to be set, interactable and enabled, and this component and its
        /// object to be active. A false value paints the disabled color and blocks input and
        /// selection.
        /// </summary>
        private bool IsInteractable
        {
            get
            {
                return button != null &&
                       button.interactable &&
                       button.isActiveAndEnabled &&
                       isActiveAndEnabled &&
                       gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// Editor-time setup. RefreshVisual fades with duration 0 outside play mode, so the color
        /// shown is applied at once.
        /// </summary>
        private void Reset()
        {
            button = GetComponent<Button>();
            AutoBindChildren();
            CacheAnimatorTargets();
            ApplyProfile();
            ForceRefresh();
        }

        /// <summary>
        /// Awake and OnEnable both run the binding steps. References filled in by either call are
        /// kept, because AutoBindChildren only fills empty fields.
        /// </summary>
        private void Awake()
        {
            if (button == null)
            {
                button = GetComponent<Button>();
            }

            AutoBindChildren();
            CacheAnimatorTargets();
            ApplyProfile();
            ForceRefresh();
        }

        /// <summary>
        /// Resets all per-activation state so hover, selection and animations from a previous
        /// activation cannot carry over.
        /// </summary>
        private void OnEnable()
        {
            if (button == null)
            {
                button = GetComponent<Button>();
            }

            AutoBindChildren();
            CacheAnimatorTargets();
            ApplyProfile();

            isPointerOver = false;
            isSelectedNow = false;
            lastPointerInputFrame = -1;

            ClearHoverRestoreState();

            // Taken before any Update runs, so a mouse that has not moved since enable is not
            // treated as a fresh hover.
            CachePointerScreenPosition();
            suppressPointerHighlightUntilMouseMove = false;

            StopBlinkAnimation();
            StopScaleAnimation(true);

            if (suppressPointerFocusBrieflyOnEnable)
            {
                pointerFocusSuppressUntilTime = Time.unscaledTime + Mathf.Max(0f, pointerFocusSuppressDurationOnEnable);
            }
            else
            {
                pointerFocusSuppressUntilTime = 0f;
            }

            // Paints the normal color immediately and starts the frame countdown that Update and
            // ForceRefresh honour.
            if (forceNormalColorOnEnable)
            {
                suppressHighlightFrameCount = Mathf.Max(0, skipHighlightFramesOnEnable);
                ApplyCurrentColorInstant(forceNormal: true);
            }
            else
            {
                suppressHighlightFrameCount = 0;
                ForceRefresh();
            }

            if (selectOnEnable)
            {
                TrySelectWithDelay();
            }
        }

        /// <summary>
        /// Stops pending selection and deselect coroutines so they cannot act on a disabled object,
        /// clears hover and restore state, then repaints with the cleared flags.
        /// </summary>
        private void OnDisable()
        {
            if (selectRoutine != null)
            {
                StopCoroutine(selectRoutine);
                selectRoutine = null;
            }

            if (deselectRefreshRoutine != null)
            {
                StopCoroutine(deselectRefreshRoutine);
                deselectRefreshRoutine = null;
            }

            StopBlinkAnimation();
            StopScaleAnimation(true);

            suppressHighlightFrameCount = 0;
            isSelectedNow = false;
            isPointerOver = false;
            lastPointerInputFrame = -1;
            suppressPointerHighlightUntilMouseMove = false;

            ClearHoverRestoreState();

            ForceRefresh();
        }

        /// <summary>
        /// Order matters. Pointer hover is polled first, then selection is re-read, then the
        /// graphic is repainted, and only then is directional input handled, which may move
        /// selection and repaint again.
        /// </summary>
        private void Update()
        {
            UpdateHoverStateByPointer();

            isSelectedNow = IsSelected;

            // If the pointer rests on this focus target but another object now holds the
            // EventSystem selection, for example after keyboard navigation, hover is dropped. The
            // highlight then follows the new selection.
            if (focusTarget && isPointerOver && !isSelectedNow)
            {
                if (EventSystem.current != null &&
                    EventSystem.current.currentSelectedGameObject != null &&
                    EventSystem.current.currentSelectedGameObject != gameObject)
                {
                    isPointerOver = false;
                    ClearHoverRestoreState();
                }
            }

            if (manualVisualControl)
            {
                if (suppressHighlightFrameCount > 0)
                {
                    suppressHighlightFrameCount--;
                    ApplyCurrentColorInstant(forceNormal: true);
                }
                else
                {
                    RefreshVisual();
                }
            }

            // Left and right input acts only on the selected, interactable instance. Other
            // instances return here before polling, which leaves their stick-held flags untouched.
            if (!allowLeftRightInput) return;
            if (!IsSelected) return;
            if (onlyWhenInteractable && !IsInteractable) return;

            bool leftDown = GetLeftDown();
            bool rightDown = GetRightDown();

            if (!leftDown && !rightDown) return;

            // If both directions arrive in one frame, left wins: dir is -1.
            int dir = leftDown ? -1 : 1;

            // At most one handler acts per press. TryOperateSwitch covers both a switch and a
            // toggle, and the screen manager is always tried last. A successful handler reselects
            // this object and repaints.
            if (switchHasPriorityOverSlider)
            {
                if (TryOperateSwitch(dir))
                {
                    ReselectSelf();
                    ForceRefresh();
                    return;
                }

                if (TryOperateSlider(dir))
                {
                    ReselectSelf();
                    ForceRefresh();
                    return;
                }

                if (TryOperateScreen(dir))
                {
                    ReselectSelf();
                    ForceRefresh();
                    return;
                }
            }
            else
            {
                if (TryOperateSlider(dir))
                {
                    ReselectSelf();
                    ForceRefresh();
                    return;
                }

                if (TryOperateSwitch(dir))
                {
                    ReselectSelf();
                    ForceRefresh();
                    return;
                }

                if (TryOperateScreen(dir))
                {
                    ReselectSelf();
                    ForceRefresh();
                    return;
                }
            }
        }

        private void CachePointerScreenPosition()
        {
            var mouse = Mouse.current;
            if (mouse != null)
            {
                lastPointerScreenPosition = mouse.position.ReadValue();
            }
            else
            {
                lastPointerScreenPosition = Vector2.zero;
            }
        }

        /// <summary>
        /// Polling counterpart of the pointer events that runs every frame. It acts only when the
        /// mouse has moved, so hover follows the real cursor position, including cases where no
        /// pointer event arrives.
        /// </summary>
        private void UpdateHoverStateByPointer()
        {
            var mouse = Mouse.current;
            if (mouse == null) return;

            Vector2 screenPos = mouse.position.ReadValue();
            float distSqr = (screenPos - lastPointerScreenPosition).sqrMagnitude;

            // The squared threshold of 0.01 means a move of 0.1 pixels or less is ignored. For
            // example, a shift of (0.05, 0.05) gives 0.005 and returns early.
            if (distSqr <= 0.01f) return;

            lastPointerScreenPosition = screenPos;

            // On leaving, a non-focus target tries to give focus back, while a focus target only
            // forgets the stored selection.
            if (!IsPointerCurrentlyOverThis(screenPos))
            {
                if (isPointerOver)
                {
                    isPointerOver = false;

                    if (!focusTarget)
                    {
                        RestoreFocusOnPointerExit();
                    }
                    else
                    {
                        ClearHoverRestoreState();
                    }

                    ForceRefresh();
                }
                return;
            }

            // Returns before changing any state. A refused hover keeps its previous isPointerOver
            // value, and suppressPointerHighlightUntilMouseMove stays set.
            if (!InputActionManager.CanAcceptMouseFocus)
            {
                return;
            }

            // While any dialog is open, objects outside a Dialog lose hover and are not
            // highlighted.
            if (Dialog.IsAnyDialogOpen && GetComponentInParent<Dialog>(true) == null)
            {
                if (isPointerOver)
                {
                    isPointerOver = false;
                    ClearHoverRestoreState();
                    ForceRefresh();
                }
                return;
            }

            suppressPointerHighlightUntilMouseMove = false;

            bool wasOver = isPointerOver;
            isPointerOver = true;

            if (focusTarget)
            {
                TrySelectWithDelay();
            }
            else
            {
                CacheCurrentFocusForRestoreOnly();
            }

            ForceRefresh();

            // The sound plays only on the transition into hover, not on every frame the mouse
            // moves across the object.
            if (!wasOver)
            {
                bool wasAlreadySelected =
                    EventSystem.current != null &&
                    EventSystem.current.currentSelectedGameObject == gameObject;

                if (ShouldPlayPointerEnterSe())
                {
                    TryPlayPointerEnterSe(wasAlreadySelected);
                }
            }
        }

        /// <summary>
        /// A pure rectangle test. Other UI drawn on top is not considered. Overlay canvases use a
        /// null camera; other render modes use the canvas's world camera.
        /// </summary>
        private bool IsPointerCurrentlyOverThis(Vector2 screenPos)
        {
            if (!gameObject.activeInHierarchy) return false;

            RectTransform rect = transform as RectTransform;
            if (rect == null) return false;

            Canvas canvas = GetComponentInParent<Canvas>();
            Camera cam = null;

            if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                cam = canvas.worldCamera;
            }

            return RectTransformUtility.RectangleContainsScreenPoint(rect, screenPos, cam);
        }

        /// <summary>
        /// Cancels a pending deselect refresh so it cannot repaint after the object has just been
        /// reselected.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            if (deselectRefreshRoutine != null)
            {
                StopCoroutine(deselectRefreshRoutine);
                deselectRefreshRoutine = null;
            }

            isSelectedNow = true;
            ForceRefresh();

            if (ShouldPlaySelectSe())
            {
                TryPlaySelectSe();
            }
        }

        /// <summary>
        /// With the delayed refresh, repainting waits one frame and then re-reads IsSelected. If
        /// selection lands back on this object within that frame, the highlight does not flicker
        /// off.
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
            isSelectedNow = false;

            if (!delayVisualRefreshOnDeselect)
            {
                ForceRefresh();
                return;
            }

            if (deselectRefreshRoutine != null)
            {
                StopCoroutine(deselectRefreshRoutine);
            }

            deselectRefreshRoutine = StartCoroutine(CoRefreshAfterDeselect());
        }

        private IEnumerator CoRefreshAfterDeselect()
        {
            yield return null;

            deselectRefreshRoutine = null;
            isSelectedNow = IsSelected;
            ForceRefresh();
        }

        /// <summary>
        /// Records the frame first, so an OnSelect caused by this hover in the same frame skips its
        /// own select sound and only the pointer-enter sound plays.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            // When mouse focus is refused, hover highlighting stays blocked until
            // UpdateHoverStateByPointer sees the mouse move over this object while focus is
            // accepted again.
            if (!InputActionManager.CanAcceptMouseFocus)
            {
                isPointerOver = false;
                suppressPointerHighlightUntilMouseMove = true;
                ClearHoverRestoreState();
                ForceRefresh();
                return;
            }

            if (Dialog.IsAnyDialogOpen && GetComponentInParent<Dialog>(true) == null)
            {
                isPointerOver = false;
                ClearHoverRestoreState();
                ForceRefresh();
                return;
            }

            lastPointerInputFrame = Time.frameCount;
            isPointerOver = true;

            bool wasAlreadySelected =
                EventSystem.current != null &&
                EventSystem.current.currentSelectedGameObject == gameObject;

            if (focusTarget)
            {
                TrySelectWithDelay();
            }
            else
            {
                CacheCurrentFocusForRestoreOnly();
            }

            ForceRefresh();

            if (ShouldPlayPointerEnterSe())
            {
                TryPlayPointerEnterSe(wasAlreadySelected);
            }
        }

        /// <summary>
        /// Mirrors the polled exit in UpdateHoverStateByPointer. The frame stamp also mutes a
        /// submit sound in the same frame.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            lastPointerInputFrame = Time.frameCount;
            isPointerOver = false;

            if (!focusTarget)
            {
                RestoreFocusOnPointerExit();
            }
            else
            {
                ClearHoverRestoreState();
            }

            ForceRefresh();
        }

        /// <summary>
        /// The click sound needs a left-button click on this object or one of its children.
        /// HandleSubmitLike runs whether or not a sound played.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            lastPointerInputFrame = Time.frameCount;

            if (playClickSeOnPointerClick && CanAcceptPointerClickForClickSe(eventData))
            {
                if (ShouldPlayPointerClickSe())
                {
                    TryPlayPointerClickSe();
                }
            }

            HandleSubmitLike();
            ForceRefresh();
        }

        /// <summary>
        /// ShouldPlaySubmitSe skips the sound when a pointer event already happened this frame, so
        /// a click that also raises submit is heard once.
        /// </summary>
        public void OnSubmit(BaseEventData eventData)
        {
            if (playClickSeOnSubmit)
            {
                if (ShouldPlaySubmitSe())
                {
                    TryPlaySubmitSe();
                }
            }

            HandleSubmitLike();
            ForceRefresh();
        }

        /// <summary>
        /// In manual mode, only the button's transition is turned off, and the colors are left to
        /// RefreshVisual. Otherwise the profile's ColorBlock is handed to the button.
        /// </summary>
        public void ApplyProfile()
        {
            if (button == null) return;
            if (profile == null) return;

            if (manualVisualControl)
            {
                button.transition = Selectable.Transition.None;
                return;
            }

            button.transition = Selectable.Transition.ColorTint;
            button.colors = profile.ToColorBlock();
        }

        public void RefreshTheme()
        {
            ApplyProfile();
            ForceRefresh();
        }

        /// <summary>
        /// Single repaint entry point used by almost every state change. It re-reads IsSelected,
        /// then either forces the normal color during the post-enable countdown or runs the full
        /// highlight rule.
        /// </summary>
        public void ForceRefresh()
        {
            isSelectedNow = IsSelected;

            if (suppressHighlightFrameCount > 0)
            {
                ApplyCurrentColorInstant(forceNormal: true);
                return;
            }

            RefreshVisual();
        }

        /// <summary>
        /// Sets hover for outside callers without selecting or playing a sound.
        /// </summary>
        public void ForcePointerHover()
        {
            isPointerOver = true;
            ForceRefresh();
        }

        public void ForceClearPointerHover()
        {
            if (!isPointerOver) return;

            isPointerOver = false;
            ForceRefresh();
        }

        /// <summary>
        /// Tries a switch, then a toggle, then the button, and only the first one present and
        /// enabled acts. Each path ends by reselecting this object so focus stays here after the
        /// action.
        /// </summary>
        private void HandleSubmitLike()
        {
            if (!allowSubmit) return;
            if (onlyWhenInteractable && !IsInteractable) return;

            if (switchManager != null && switchManager.isActiveAndEnabled)
            {
                switchManager.Toggle();
                ReselectSelf();
                return;
            }

            if (toggleManager != null && toggleManager.isActiveAndEnabled)
            {
                toggleManager.Toggle();
                ReselectSelf();
                return;
            }

            if (button != null)
            {
                // A Button invokes its own onClick when it is clicked or submitted. Invoking only
                // a button that lives on another object avoids firing the same onClick twice.
                if (button.gameObject != gameObject)
                {
                    button.onClick.Invoke();
                }
                ReselectSelf();
            }
        }

        /// <summary>
        /// Returns true whenever an enabled slider exists, even if Step changes nothing, so the
        /// press is consumed.
        /// </summary>
        private bool TryOperateSlider(int dir)
        {
            if (sliderManager == null || !sliderManager.isActiveAndEnabled) return false;

            sliderManager.Step(dir);
            return true;
        }

        /// <summary>
        /// A switch uses the direction. A toggle ignores it and flips either way.
        /// </summary>
        private bool TryOperateSwitch(int dir)
        {
            if (switchManager != null && switchManager.isActiveAndEnabled)
            {
                if (dir < 0)
                {
                    switchManager.Previous();
                }
                else
                {
                    switchManager.Next();
                }
                return true;
            }

            if (toggleManager != null && toggleManager.isActiveAndEnabled)
            {
                toggleManager.Toggle();
                return true;
            }

            return false;
        }

        private bool TryOperateScreen(int dir)
        {
            if (screenManager == null || !screenManager.isActiveAndEnabled) return false;

            screenManager.Step(dir);
            return true;
        }

        /// <summary>
        /// Does nothing without an EventSystem, on a non-interactable object, or when this object
        /// is already selected. A pending delayed select is restarted, not stacked.
        /// </summary>
        private void TrySelectWithDelay()
        {
            if (EventSystem.current == null) return;
            if (onlyWhenInteractable && !IsInteractable) return;

            if (suppressReselectIfAlreadySelected && IsSelected)
            {
                return;
            }

            if (selectRoutine != null)
            {
                StopCoroutine(selectRoutine);
                selectRoutine = null;
            }

            if (selectDelayFrames <= 0)
            {
                SelectSelfAndRemember();
                return;
            }

            selectRoutine = StartCoroutine(CoSelectDelayed());
        }

        /// <summary>
        /// Waits selectDelayFrames frames, re-running the guards inside SelectSelfAndRemember
        /// before selecting.
        /// </summary>
        private IEnumerator CoSelectDelayed()
        {
            for (int i = 0; i < selectDelayFrames; i++)
            {
                yield return null;
            }

            SelectSelfAndRemember();
            selectRoutine = null;
        }

        /// <summary>
        /// The prior selection is captured before SetSelectedGameObject overwrites it. The
        /// InputActionManager's visual selection and remembered focus are then set to match.
        /// </summary>
        private void SelectSelfAndRemember()
        {
            if (EventSystem.current == null) return;
            if (onlyWhenInteractable && !IsInteractable) return;

            GameObject current = EventSystem.current.currentSelectedGameObject;
            previousSelectedObjectForHover = current;
            hadSelectionToRestore = current != null;

            EventSystem.current.SetSelectedGameObject(gameObject);

            var inputMgr = GetComponentInParent<InputActionManager>(true);
            if (inputMgr != null)
            {
                inputMgr.ForceSetVisualSelectedObject(gameObject);

                if (button != null)
                {
                    inputMgr.RememberFocus(button);
                }

                inputMgr.ForceRefresh();
            }

            previousSelectedObjectForHoverDebug = previousSelectedObjectForHover;
            hadSelectionToRestoreDebug = hadSelectionToRestore;
        }

        /// <summary>
        /// Used by non-focus targets. It stores the current selection for a later restore without
        /// changing it.
        /// </summary>
        private void CacheCurrentFocusForRestoreOnly()
        {
            if (EventSystem.current == null) return;

            GameObject current = EventSystem.current.currentSelectedGameObject;
            previousSelectedObjectForHover = current;
            hadSelectionToRestore = current != null;

            previousSelectedObjectForHoverDebug = previousSelectedObjectForHover;
            hadSelectionToRestoreDebug = hadSelectionToRestore;
        }

        /// <summary>
        /// Applies focus to the target only after GetValidRestoreTarget accepts it, and keeps the
        /// InputActionManager in step. Returns false when nothing was applied.
        /// </summary>
        private bool TryApplyFocusToTarget(GameObject target)
        {
            if (target == null) return false;
            if (EventSystem.current == null) return false;

            GameObject valid = GetValidRestoreTarget(target);
            if (valid == null) return false;

            EventSystem.current.SetSelectedGameObject(valid);

            var inputMgr = GetComponentInParent<InputActionManager>(true);
            if (inputMgr != null)
            {
                inputMgr.ForceSetVisualSelectedObject(valid);

                Selectable selectable = valid.GetComponent<Selectable>();
                if (selectable != null)
                {
                    inputMgr.RememberFocus(selectable);
                }

                inputMgr.ForceRefresh();
            }

            return true;
        }

        /// <summary>
        /// Searches the whole root hierarchy, inactive children included, in four passes: other
        /// SelectableManager focus targets, ButtonManager focus targets, ToggleManager focus
        /// targets, then any Selectable. The first active, enabled, interactable match in hierarchy
        /// order is returned. With no match, it returns null.
        /// </summary>
        private GameObject FindFallbackFocusTarget()
        {
            Transform root = transform.root;
            if (root == null) return null;

            var allSelectables = root.GetComponentsInChildren<SelectableManager>(true);

            foreach (var candidate in allSelectables)
            {
                if (candidate == null) continue;
                if (candidate == this) continue;
                if (!candidate.IsFocusTarget) continue;

                Selectable selectable = candidate.GetComponent<Selectable>();
                if (selectable == null) continue;

                if (!selectable.gameObject.activeInHierarchy) continue;
                if (!selectable.isActiveAndEnabled) continue;
                if (!selectable.interactable) continue;

                return selectable.gameObject;
            }

            var buttons = root.GetComponentsInChildren<ButtonManager>(true);
            foreach (var candidate in buttons)
            {
                if (candidate == null) continue;
                if (!candidate.IsFocusTarget) continue;

                Selectable selectable = candidate.GetComponent<Selectable>();
                if (selectable == null) continue;

                if (!selectable.gameObject.activeInHierarchy) continue;
                if (!selectable.isActiveAndEnabled) continue;
                if (!selectable.interactable) continue;

                return selectable.gameObject;
            }

            var toggles = root.GetComponentsInChildren<ToggleManager>(true);
            foreach (var candidate in toggles)
            {
                if (candidate == null) continue;
                if (!candidate.IsFocusTarget) continue;

                Selectable selectable = candidate.GetComponent<Selectable>();
                if (selectable == null) continue;

                if (!selectable.gameObject.activeInHierarchy) continue;
                if (!selectable.isActiveAndEnabled) continue;
                if (!selectable.interactable) continue;

                return selectable.gameObject;
            }

            var selectables = root.GetComponentsInChildren<Selectable>(true);
            foreach (var candidate in selectables)
            {
                if (candidate == null) continue;
                if (candidate.gameObject == gameObject) continue;
                if (!candidate.gameObject.activeInHierarchy) continue;
                if (!candidate.isActiveAndEnabled) continue;
                if (!candidate.interactable) continue;

                return candidate.gameObject;
            }

            return null;
        }

        /// <summary>
        /// Tries the selection recorded on hover first, then the fallback search. Returns false
        /// when neither could take focus.
        /// </summary>
        private bool RestoreFocusOrFallback()
        {
            if (TryApplyFocusToTarget(previousSelectedObjectForHover))
            {
                return true;
            }

            GameObject fallback = FindFallbackFocusTarget();
            if (TryApplyFocusToTarget(fallback))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Restores only when nothing is selected or selection still rests on this object. If focus
        /// has moved elsewhere meanwhile, that choice is kept. The stored state is cleared on every
        /// path.
        /// </summary>
        private void RestoreFocusOnPointerExit()
        {
            if (EventSystem.current == null)
            {
                ClearHoverRestoreState();
                return;
            }

            GameObject current = EventSystem.current.currentSelectedGameObject;

            if (current != null && current != gameObject)
            {
                ClearHoverRestoreState();
                return;
            }

            RestoreFocusOrFallback();
            ClearHoverRestoreState();
        }

        /// <summary>
        /// A target with no Selectable is accepted as long as it is active in the hierarchy.
        /// </summary>
        private GameObject GetValidRestoreTarget(GameObject target)
        {
            if (target == null) return null;
            if (!target.activeInHierarchy) return null;

            Selectable selectable = target.GetComponent<Selectable>();
            if (selectable != null)
            {
                if (!selectable.isActiveAndEnabled) return null;
                if (!selectable.interactable) return null;
            }

            return target;
        }

        private void ClearHoverRestoreState()
        {
            previousSelectedObjectForHover = null;
            hadSelectionToRestore = false;

            previousSelectedObjectForHoverDebug = null;
            hadSelectionToRestoreDebug = false;
        }

        /// <summary>
        /// Keeps focus on this object after an action and syncs the InputActionManager. The
        /// EventSystem is only touched when selection is not already here.
        /// </summary>
        private void ReselectSelf()
        {
            if (EventSystem.current == null) return;

            if (EventSystem.current.currentSelectedGameObject != gameObject)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }

            var inputMgr = GetComponentInParent<InputActionManager>(true);
            if (inputMgr != null)
            {
                inputMgr.ForceSetVisualSelectedObject(gameObject);

                if (button != null)
                {
                    inputMgr.RememberFocus(button);
                }

                inputMgr.ForceRefresh();
            }
        }

        /// <summary>
        /// Faded repaint. Highlight needs an interactable object, the countdown at zero, no
        /// pointer-highlight block, no external hover suppression, and either selection or pointer
        /// hover. The blink and scale animations run only while highlighted.
        /// </summary>
        private void RefreshVisual()
        {
            if (!manualVisualControl) return;
            if (button == null) return;
            if (profile == null) return;
            if (button.targetGraphic == null) return;

            var c = profile.ToColorBlock();

            Color target;
            if (!IsInteractable)
            {
                target = c.disabledColor;
                StopBlinkAnimation();
                StopScaleAnimation(false);
            }
            else
            {
                // Example: hovered but not selected, with highlightOnPointerHover true, the
                // countdown at 0 and no suppression, gives the highlighted color. The same state
                // with the countdown at 1 gives the normal color.
                bool highlight =
                    suppressHighlightFrameCount <= 0 &&
                    !suppressPointerHighlightUntilMouseMove &&
                    !IsVisualSuppressedByExternalHover() &&
                    (IsSelected || (highlightOnPointerHover && isPointerOver));

                target = highlight ? c.highlightedColor : c.normalColor;

                if (highlight)
                {
                    StartBlinkAnimation();
                    StartScaleAnimation();
                }
                else
                {
                    StopBlinkAnimation();
                    StopScaleAnimation(false);
                }
            }

            // Outside play mode the fade duration is 0, so editor calls such as Reset apply the
            // color at once.
            float duration = Application.isPlaying ? c.fadeDuration : 0f;
            button.targetGraphic.CrossFadeColor(target, duration, true, true);
        }

        /// <summary>
        /// Instant repaint. Setting the canvas renderer color and issuing a zero-length crossfade
        /// replaces any fade still in progress. Unlike RefreshVisual, it does not check the frame
        /// countdown, and its non-highlight paths reset the scale immediately.
        /// </summary>
        private void ApplyCurrentColorInstant(bool forceNormal)
        {
            if (!manualVisualControl) return;
            if (button == null) return;
            if (profile == null) return;
            if (button.targetGraphic == null) return;

            var c = profile.ToColorBlock();

            Color target;
            if (!IsInteractable)
            {
                target = c.disabledColor;
                StopBlinkAnimation();
                StopScaleAnimation(true);
            }
            else if (forceNormal)
            {
                target = c.normalColor;
                StopBlinkAnimation();
                StopScaleAnimation(true);
            }
            else
            {
                bool highlight =
                    !suppressPointerHighlightUntilMouseMove &&
                    !IsVisualSuppressedByExternalHover() &&
                    (IsSelected || (highlightOnPointerHover && isPointerOver));

                target = highlight ? c.highlightedColor : c.normalColor;

                if (highlight)
                {
                    StartBlinkAnimation();
                    StartScaleAnimation();
                }
                else
                {
                    StopBlinkAnimation();
                    StopScaleAnimation(true);
                }
            }

            button.targetGraphic.canvasRenderer.SetColor(target);
            button.targetGraphic.CrossFadeColor(target, 0f, true, true);
        }

        /// <summary>
        /// Records the resting scale, so scale animation and its reset are relative to the scale
        /// set in the editor.
        /// </summary>
        private void CacheAnimatorTargets()
        {
            if (blinkImage != null)
            {
                blinkImageBaseScale = blinkImage.rectTransform.localScale;
            }
        }

        /// <summary>
        /// Idempotent: an already running blink is left alone, so repeated repaints do not stack
        /// coroutines.
        /// </summary>
        private void StartBlinkAnimation()
        {
            if (!blink) return;
            if (blinkImage == null) return;
            if (!gameObject.activeInHierarchy || !isActiveAndEnabled) return;
            if (blinkCoroutine != null) return;

            blinkCoroutine = StartCoroutine(CoBlinkAnimation());
        }

        /// <summary>
        /// Alpha is reset to 1 on every stop, even when no blink was running.
        /// </summary>
        private void StopBlinkAnimation()
        {
            if (blinkCoroutine != null)
            {
                StopCoroutine(blinkCoroutine);
                blinkCoroutine = null;
            }

            if (blinkImage != null)
            {
                Color c = blinkImage.color;
                c.a = 1f;
                blinkImage.color = c;
            }
        }

        /// <summary>
        /// PingPong of unscaledTime times 2 over 1 sweeps t from 0 to 1 and back once per second,
        /// mapped to alpha 0.35 to 1. At unscaledTime 0.25, t is 0.5 and alpha is 0.675. Unscaled
        /// time keeps it running while timeScale is 0.
        /// </summary>
        private IEnumerator CoBlinkAnimation()
        {
            while (true)
            {
                if (blinkImage == null)
                {
                    blinkCoroutine = null;
                    yield break;
                }

                float t = Mathf.PingPong(Time.unscaledTime * 2f, 1f);

                Color c = blinkImage.color;
                c.a = Mathf.Lerp(0.35f, 1f, t);
                blinkImage.color = c;

                yield return null;
            }
        }

        private void StartScaleAnimation()
        {
            if (!scale) return;
            if (blinkImage == null) return;
            if (!gameObject.activeInHierarchy || !isActiveAndEnabled) return;
            if (scaleCoroutine != null) return;

            scaleCoroutine = StartCoroutine(CoScaleAnimation());
        }

        /// <summary>
        /// Both paths put the image back to its recorded base scale after stopping the coroutine.
        /// </summary>
        private void StopScaleAnimation(bool immediate)
        {
            if (scaleCoroutine != null)
            {
                StopCoroutine(scaleCoroutine);
                scaleCoroutine = null;
            }

            if (blinkImage != null && immediate)
            {
                blinkImage.rectTransform.localScale = blinkImageBaseScale;
                return;
            }

            if (blinkImage != null)
            {
                blinkImage.rectTransform.localScale = blinkImageBaseScale;
            }
        }

        /// <summary>
        /// Same one-second ping-pong as blink, mapped to a scale factor of 1 to 1.02 on the base
        /// scale. At t = 0.5 the factor is 1.01.
        /// </summary>
        private IEnumerator CoScaleAnimation()
        {
            while (true)
            {
                if (blinkImage == null)
                {
                    scaleCoroutine = null;
                    yield break;
                }

                float t = Mathf.PingPong(Time.unscaledTime * 2f, 1f);
                float scale = Mathf.Lerp(1f, 1.02f, t);

                blinkImage.rectTransform.localScale = blinkImageBaseScale * scale;

                yield return null;
            }
        }

        /// <summary>
        /// Searches this object and its children, inactive ones included. Fields that are already
        /// set are kept, so repeated calls from Reset, Awake and OnEnable do not rebind.
        /// </summary>
        private void AutoBindChildren()
        {
            if (sliderManager == null)
            {
                sliderManager = GetComponentInChildren<SliderManager>(true);
            }

            if (toggleManager == null)
            {
                toggleManager = GetComponentInChildren<ToggleManager>(true);
            }

            if (switchManager == null)
            {
                switchManager = GetComponentInChildren<SwitchManager>(true);
            }

            if (screenManager == null)
            {
                screenManager = GetComponentInChildren<ScreenManager>(true);
            }
        }

        /// <summary>
        /// Shared gate for every sound: the button must be present, enabled and interactable, the
        /// object active, and no global suppression in force.
        /// </summary>
        private bool CanPlayInteractionSe()
        {
            if (button == null) return false;
            if (!button.isActiveAndEnabled) return false;
            if (!button.interactable) return false;
            if (!gameObject.activeInHierarchy) return false;
            if (IsAllSeSuppressed) return false;
            return true;
        }

        /// <summary>
        /// Accepts only left-button clicks whose click target is this object or one of its
        /// descendants.
        /// </summary>
        private bool CanAcceptPointerClickForClickSe(PointerEventData eventData)
        {
            if (!CanPlayInteractionSe()) return false;
            if (eventData == null) return false;
            if (eventData.button != PointerEventData.InputButton.Left) return false;

            GameObject clicked = eventData.pointerClick;
            if (clicked == null) return false;

            return clicked == gameObject || clicked.transform.IsChildOf(transform);
        }

        /// <summary>
        /// Routes the clip through the SoundManager singleton when one exists, keyed by the clip's
        /// name. Otherwise it plays the clip once at the world origin.
        /// </summary>
        private void PlaySe(AudioClip clip, SoundPlayMode mode)
        {
            if (clip == null) return;

            SoundManager soundManager = SoundManager.GetInstance();
            if (soundManager != null)
            {
                soundManager.PlaySe(clip, clip.name, mode, false);
                return;
            }

            AudioSource.PlayClipAtPoint(clip, Vector3.zero);
        }

        /// <summary>
        /// An assigned highlightSe bypasses seProfile's playSeOnPointerEnter flag. The profile clip
        /// needs that flag.
        /// </summary>
        private bool ShouldPlayPointerEnterSe()
        {
            if (!CanPlayInteractionSe()) return false;

            if (Dialog.IsAnyDialogOpen && GetComponentInParent<Dialog>(true) == null)
            {
                return false;
            }

            if (highlightSe != null) return true;
            if (seProfile == null) return false;
            if (!seProfile.playSeOnPointerEnter) return false;
            if (seProfile.highlightSe == null) return false;
            return true;
        }

        /// <summary>
        /// Besides the shared gate and the dialog rule, this skips select sounds during the
        /// post-enable window and in a frame that already had pointer input.
        /// </summary>
        private bool ShouldPlaySelectSe()
        {
            if (!CanPlayInteractionSe()) return false;

            if (Dialog.IsAnyDialogOpen && GetComponentInParent<Dialog>(true) == null)
            {
                return false;
            }

            if (Time.unscaledTime < pointerFocusSuppressUntilTime)
            {
                return false;
            }

            if (lastPointerInputFrame == Time.frameCount) return false;
            if (highlightSe != null) return true;
            if (seProfile == null) return false;
            if (!seProfile.playSeOnSelect) return false;
            if (seProfile.highlightSe == null) return false;
            return true;
        }

        /// <summary>
        /// Unlike submit, this path checks no seProfile enable flag; a profile click clip is
        /// enough.
        /// </summary>
        private bool ShouldPlayPointerClickSe()
        {
            if (!CanPlayInteractionSe()) return false;
            if (clickSe != null) return true;
            if (seProfile == null) return false;
            if (seProfile.clickSe == null) return false;
            return true;
        }

        private bool ShouldPlaySubmitSe()
        {
            if (!CanPlayInteractionSe()) return false;
            if (lastPointerInputFrame == Time.frameCount) return false;
            if (clickSe != null) return true;
            if (seProfile == null) return false;
            if (!seProfile.playSeOnSubmit) return false;
            if (seProfile.clickSe == null) return false;
            return true;
        }

        /// <summary>
        /// Skips the hover sound when the object was already selected, if seProfile asks for that,
        /// for both the own clip and the profile clip.
        /// </summary>
        private void TryPlayPointerEnterSe(bool wasAlreadySelected)
        {
            if (!CanPlayInteractionSe()) return;

            if (highlightSe != null)
            {
                if (seProfile != null &&
                    seProfile.suppressPointerEnterSeIfAlreadySelected &&
                    wasAlreadySelected)
                {
                    return;
                }

                PlaySe(highlightSe, highlightPlayMode);
                return;
            }

            if (seProfile == null) return;
            if (seProfile.highlightSe == null) return;

            if (seProfile.suppressPointerEnterSeIfAlreadySelected && wasAlreadySelected)
            {
                return;
            }

            PlaySe(seProfile.highlightSe, seProfile.highlightPlayMode);
        }

        /// <summary>
        /// Re-checks the post-enable window because it can be called independently of
        /// ShouldPlaySelectSe.
        /// </summary>
        private void TryPlaySelectSe()
        {
            if (!CanPlayInteractionSe()) return;

            if (Time.unscaledTime < pointerFocusSuppressUntilTime)
            {
                return;
            }

            if (highlightSe != null)
            {
                PlaySe(highlightSe, highlightPlayMode);
                return;
            }

            if (seProfile == null) return;
            if (seProfile.highlightSe == null) return;

            PlaySe(seProfile.highlightSe, seProfile.highlightPlayMode);
        }

        /// <summary>
        /// Relies on its caller for the CanPlayInteractionSe gate. OnPointerClick checks it through
        /// CanAcceptPointerClickForClickSe and ShouldPlayPointerClickSe.
        /// </summary>
        private void TryPlayPointerClickSe()
        {
            if (clickSe != null)
            {
                PlaySe(clickSe, clickPlayMode);
                return;
            }

            if (seProfile == null) return;
            if (seProfile.clickSe == null) return;

            PlaySe(seProfile.clickSe, seProfile.clickPlayMode);
        }

        /// <summary>
        /// Returns whether a clip was played. OnSubmit does not use the result.
        /// </summary>
        private bool TryPlaySubmitSe()
        {
            if (!CanPlayInteractionSe()) return false;

            if (clickSe != null)
            {
                PlaySe(clickSe, clickPlayMode);
                return true;
            }

            if (seProfile == null) return false;
            if (seProfile.clickSe == null) return false;

            PlaySe(seProfile.clickSe, seProfile.clickPlayMode);
            return true;
        }

        /// <summary>
        /// A left press is the left arrow or A key, the d-pad left, or the stick crossing into the
        /// left zone. The keyboard returns first, so on such frames the stick-held flag keeps its
        /// previous value.
        /// </summary>
        private bool GetLeftDown()
        {
            if (Keyboard.current != null)
            {
                if (Keyboard.current.leftArrowKey.wasPressedThisFrame ||
                    Keyboard.current.aKey.wasPressedThisFrame)
                {
                    return true;
                }
            }

            if (Gamepad.current != null)
            {
                var axis = Gamepad.current.leftStick.ReadValue();

                // The stick counts when x is -0.5 or less and |y| is below 0.75. For example,
                // (-0.6, 0.2) counts, while (-0.6, 0.8) is rejected as too diagonal.
                bool stickLeft = axis.x <= -0.5f && Mathf.Abs(axis.y) < 0.75f;
                bool stickLeftPressed = stickLeft && !stickLeftHeld;
                stickLeftHeld = stickLeft;

                if (Gamepad.current.dpad.left.wasPressedThisFrame ||
                    stickLeftPressed)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Mirror of GetLeftDown for the right arrow, D key, d-pad right and a stick x of 0.5 or
        /// more.
        /// </summary>
        private bool GetRightDown()
        {
            if (Keyboard.current != null)
            {
                if (Keyboard.current.rightArrowKey.wasPressedThisFrame ||
                    Keyboard.current.dKey.wasPressedThisFrame)
                {
                    return true;
                }
            }

            if (Gamepad.current != null)
            {
                var axis = Gamepad.current.leftStick.ReadValue();

                bool stickRight = axis.x >= 0.5f && Mathf.Abs(axis.y) < 0.75f;
                bool stickRightPressed = stickRight && !stickRightHeld;
                stickRightHeld = stickRight;

                if (Gamepad.current.dpad.right.wasPressedThisFrame ||
                    stickRightPressed)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
