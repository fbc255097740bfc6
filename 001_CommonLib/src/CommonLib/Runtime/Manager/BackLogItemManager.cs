/*
 * Drives the look and sound of one UI button in a back-log list. It tracks pointer hover and
 * EventSystem selection, resolves them into a Normal, Highlight or Disable visual state, and
 * applies colors, sprites, a looping alpha blink and a small scale pulse. Pointer, select and
 * submit callbacks update isPointerOver and isSelected, then call RefreshVisual, which resolves
 * the state and hands it to ApplyState. Update polls the mouse as a second hover path, mirrors the
 * enabled flag of the nearest parent InputActionManager onto Button.interactable, and reacts to
 * interactable changes made elsewhere. Static fields are shared by every instance: one exclusive
 * hover owner and counters that mute sound effects. A focus-target item moves EventSystem
 * selection to itself on hover, while other items only remember the selection and give it back
 * when the pointer leaves.
 */
using System.Collections;
using System.Collections.Generic;
using CommonLib.Animator;
using CommonLib.EventSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utage;

namespace CommonLib.Manager
{
    using EventSystem = UnityEngine.EventSystems.EventSystem;

    /// <summary>
    /// The Button is read on nearly every path for interactable and isActiveAndEnabled; Update,
    /// RefreshVisual and the sound gates return early when it is missing.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class BackLogItemManager : MonoBehaviour,
        ISelectHandler,
        IDeselectHandler,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerDownHandler,
        IPointerClickHandler,
        ISubmitHandler
    {
        /// <summary>
        /// Shared colors, sprites and blink timing; when null every getter falls back to white
        /// colors, gray disabled labels, no sprite and fixed blink values.
        /// </summary>
        [Header("Profile")]
        [SerializeField] private CommonLib.Profile.ButtonProfile profile;
        /// <summary>
        /// Fallback sound settings, used only when the matching direct clickSe or highlightSe field
        /// is null; its flags decide whether enter, select and submit play at all in that fallback
        /// case.
        /// </summary>
        [SerializeField] private CommonLib.Profile.SeProfile seProfile;

        /// <summary>
        /// When false, ApplyColors returns without touching any color, so state changes only swap
        /// sprites, and StopBlink then also resets the alpha of a blink image that is the
        /// background itself.
        /// </summary>
        [Header("SpriteColor")]
        [SerializeField] private bool SpriteColorRreflect = true;

        /// <summary>
        /// When false, a non-interactable button resolves to Normal instead of Disable, so it looks
        /// idle rather than greyed out.
        /// </summary>
        [Header("Disable")]
        [SerializeField] private bool prioritizeDisableVisual = true;

        /// <summary>
        /// A non-null clickSe plays on a valid left press and on submit without consulting
        /// seProfile; only the profile fallback honours the profile's own flags.
        /// </summary>
        [Header("SE Clips")]
        [SerializeField] public AudioClip clickSe;
        /// <summary>
        /// A non-null highlightSe plays on pointer enter and on non-pointer selection even when
        /// seProfile turns those events off, though seProfile can still skip the enter sound for an
        /// already selected item.
        /// </summary>
        [SerializeField] public AudioClip highlightSe;

        /// <summary>
        /// Rebuilt from the labels array by CacheComponents, which clears both lists on every call,
        /// so edits to labels take effect on the next enable.
        /// </summary>
        private readonly List<TextMeshProUGUI> labelTexts = new List<TextMeshProUGUI>();
        private readonly List<Image> labelImages = new List<Image>();

        /// <summary>
        /// Play modes handed to SoundManager when a direct clip is played; profile clips use the
        /// profile's own play modes.
        /// </summary>
        private Utage.SoundPlayMode clickPlayMode;
        private Utage.SoundPlayMode highlightPlayMode;

        /// <summary>
        /// When set, OnEnable blocks pointer focus stealing and select sounds for
        /// pointerFocusSuppressDurationOnEnable seconds of unscaled time.
        /// </summary>
        private bool suppressPointerFocusBrieflyOnEnable;

        private float pointerFocusSuppressDurationOnEnable;

        [Header("References")]
        [SerializeField] private Image bgImage;
        /// <summary>
        /// Each label object may carry a TextMeshProUGUI, an Image or both; every one found
        /// receives the label color.
        /// </summary>
        [SerializeField] private GameObject[] labels;
        /// <summary>
        /// With blink on and no image assigned, CacheComponents reuses bgImage, so the blink fades
        /// the background itself and SetBlinkVisible leaves its active flag alone.
        /// </summary>
        [SerializeField] private Image blinkImage;

        /// <summary>
        /// Local sprites override the profile sprites per state; having any of them set is also
        /// enough for SetupButtonTransitionOverride to turn off the Button's own transition.
        /// </summary>
        [Header("Sprite Override")]
        [SerializeField] private Sprite normalSprite;
        [SerializeField] private Sprite highlightSprite;
        [SerializeField] private Sprite disabledSprite;

        [Header("Button Sprite Swap")]
        [SerializeField] private bool preferButtonSpriteSwap = false;

        [Header("Animator")]
        [SerializeField] private bool blink;
        [SerializeField] private bool scale;

        [Header("Focus")]
        [SerializeField] private bool focusTarget;

        /// <summary>
        /// highlightOnPointer gates both pointer highlight and the mouse polling in
        /// UpdateHoverStateByPointer; highlightOnSelected lets EventSystem selection alone produce
        /// Highlight.
        /// </summary>
        private bool highlightOnPointer = true;
        private bool highlightOnSelected = true;
        /// <summary>
        /// Being true makes SetupButtonTransitionOverride replace the Button transition whenever
        /// sprite swap is not preferred, even with no local sprites assigned.
        /// </summary>
        private bool useCustomSpriteState = true;
        /// <summary>
        /// When the blink image is the background, deactivating it would hide the whole button, so
        /// SetBlinkVisible skips it.
        /// </summary>
        private bool ignoreBlinkVisibilityIfSameAsBg = true;

        /// <summary>
        /// While the global UiHoverBlocker is suppressed, pointer callbacks and Update drop hover
        /// state instead of highlighting.
        /// </summary>
        private bool useGlobalHoverBlocker = true;
        private bool clearPointerStateWhileHoverBlocked = true;

        private bool playClickSeOnPointerClick = true;
        private bool playClickSeOnSubmit = true;

        /// <summary>
        /// When true, a disabled parent InputActionManager forces the Button non-interactable, and
        /// the earlier interactable value comes back once the manager is enabled again.
        /// </summary>
        private bool syncInteractableWithParentInputActionManager = true;
        private bool keepCurrentVisualWhenParentInputActionManagerDisabled = true;

        public bool IsFocusTarget => focusTarget;

        private Button button;
        private TextMeshProUGUI labelText;
        private Image labelImage;

        private bool isPointerOver;
        private bool isSelected;
        /// <summary>
        /// Set when selection moves elsewhere while the pointer still rests on this item, so the
        /// stale hover stops highlighting; the next mouse movement over the item clears it.
        /// </summary>
        private bool suppressPointerHighlightUntilMouseMove = false;

        private CommonLib.Animator.SimpleTween.Handle blinkTween;
        /// <summary>
        /// Pending one-frame-delayed refresh after deselect; every new select or deselect cancels
        /// it first.
        /// </summary>
        private Coroutine deselectDelayCoroutine;

        /// <summary>
        /// The sprite the blink image showed before the profile blink sprite was swapped in;
        /// blinkSpriteApplied tells StopBlink whether there is anything to put back.
        /// </summary>
        private Sprite blinkRestoreSprite;
        private bool blinkSpriteApplied;

        private RectTransform scaleTargetRect;
        /// <summary>
        /// Local scale captured by SetupScaleAnimator; every pulse is relative to it and every stop
        /// returns to it.
        /// </summary>
        private Vector3 scaleBase;

        private Coroutine scaleLoopCoroutine;
        private Coroutine scaleResetCoroutine;
        private bool scaleAnimating;

        /// <summary>
        /// The pulse runs from 1.0 to 1.02 of the base scale, one way per 0.5 seconds, so a full
        /// in-and-out cycle lasts 1 second; easing back to base takes 0.12 seconds.
        /// </summary>
        private const float ScaleMin = 1.0f;
        private const float ScaleMax = 1.02f;
        private const float ScaleHalfPeriodSeconds = 0.5f;
        private const bool ScaleUseUnscaledTime = true;
        private const float ScaleResetDurationSeconds = 0.12f;

        /// <summary>
        /// Selection that existed when hover began, given back on pointer exit;
        /// hadSelectionToRestore is true only if something was selected at that moment.
        /// </summary>
        private GameObject previousSelectedObjectForHover;
        private bool hadSelectionToRestore;

        /// <summary>
        /// Snapshot compared each frame in Update to spot interactable or active changes that
        /// raised no event here.
        /// </summary>
        private bool lastInteractable;
        private bool lastActiveAndEnabled;
        /// <summary>
        /// Frame of the latest pointer down, click, enter or exit; select and submit sounds are
        /// skipped in that same frame so one pointer action does not also produce a
        /// navigation-style sound.
        /// </summary>
        private int lastPointerInputFrame = -1;

        /// <summary>
        /// Mouse position at the last poll; UpdateHoverStateByPointer does nothing until the mouse
        /// moves away from it.
        /// </summary>
        private Vector2 lastPointerScreenPosition;

        /// <summary>
        /// Unscaled time before which pointer focus stealing and select sounds are blocked; 0 means
        /// no block.
        /// </summary>
        private float pointerFocusSuppressUntilTime;

        private InputActionManager parentInputActionManager;
        /// <summary>
        /// Interactable value to restore when the parent manager is enabled again; captured only
        /// while not locked, so repeated disabled frames do not overwrite it with the forced false.
        /// </summary>
        private bool cachedInteractableBeforeParentDisabled = true;
        private bool parentInteractableLocked;

        /// <summary>
        /// While locked, ResolveCurrentVisualStateCore returns parentLockedVisualState for an
        /// interactable button instead of looking at hover and selection.
        /// </summary>
        private bool parentVisualLocked;
        private VisualState parentLockedVisualState = VisualState.Normal;

        /// <summary>
        /// Set in OnPointerDown only when a left press passed every check; OnPointerClick reads it
        /// and always clears it.
        /// </summary>
        private bool pointerDownWasValidForClickSe = false;
        private PointerEventData.InputButton pointerDownButton = PointerEventData.InputButton.Left;

        /// <summary>
        /// The non-focus-target item currently hovered, shared by all instances; while another item
        /// owns it, selection alone no longer highlights this one, so only the hovered item looks
        /// active.
        /// </summary>
        private static BackLogItemManager exclusiveHoverOwner;

        private enum VisualState
        {
            Normal,
            Highlight,
            Disable
        }

        /// <summary>
        /// Starts outside the enum range so the first RefreshVisual can never match it and always
        /// applies a state.
        /// </summary>
        private VisualState currentState = (VisualState)(-1);

        /// <summary>
        /// Last frame number in which highlight sounds from selection stay muted; shared by all
        /// instances.
        /// </summary>
        private static int suppressHighlightSeUntilFrame = -1;
        /// <summary>
        /// Nesting counters rather than flags, so overlapping Begin/End pairs from different
        /// callers stay balanced.
        /// </summary>
        private static int suppressAllSeCount = 0;
        private static int suppressProgrammaticSelectSeCount = 0;

        private static bool IsAllSeSuppressed => suppressAllSeCount > 0;
        private static bool IsProgrammaticSelectSeSuppressed => suppressProgrammaticSelectSeCount > 0;

        /// <summary>
        /// Each Begin must be paired with one End; End clamps at zero, so an extra End cannot push
        /// the count negative and block later Begins from muting.
        /// </summary>
        public static void BeginSuppressProgrammaticSelectSe()
        {
            suppressProgrammaticSelectSeCount++;
        }

        public static void EndSuppressProgrammaticSelectSe()
        {
            suppressProgrammaticSelectSeCount = Mathf.Max(0, suppressProgrammaticSelectSeCount - 1);
        }

        /// <summary>
        /// Mutes click, enter, select and submit sounds from all instances until the matching End
        /// call.
        /// </summary>
        public static void BeginSuppressAllSe()
        {
            suppressAllSeCount++;
        }

        public static void EndSuppressAllSe()
        {
            suppressAllSeCount = Mathf.Max(0, suppressAllSeCount - 1);
        }

        /// <summary>
        /// Covers the current and the next frame so a selection change caused by the same pointer
        /// action, even one landing a frame later, stays silent; Max keeps a later deadline already
        /// set. Example: called in frame 100, sounds stay muted through frame 101.
        /// </summary>
        private static void SuppressHighlightSeThisAndNextFrame()
        {
            suppressHighlightSeUntilFrame = Mathf.Max(
                suppressHighlightSeUntilFrame,
                Time.frameCount + 1);
        }

        private static bool IsHighlightSeTemporarilySuppressed()
        {
            return Time.frameCount <= suppressHighlightSeUntilFrame;
        }

        /// <summary>
        /// Prepares components and caches, then sets only the background sprite for the current
        /// state, with no colors, animations or sounds; the forced RefreshVisual comes from
        /// OnEnable.
        /// </summary>
        private void Awake()
        {
            CacheComponents();
            ResolveParentInputActionManager();
            SetupButtonTransitionOverride();
            SetupScaleAnimator();

            SyncSelectedStateFromEventSystem();
            CacheRuntimeState();
            CachePointerScreenPosition();

            CacheCurrentInteractableAsRestoreSource();
            ApplyCurrentVisualImmediate();
        }

        /// <summary>
        /// Editor reset runs the same setup as Awake plus a forced RefreshVisual so the reset
        /// component shows its resolved look at once.
        /// </summary>
        private void Reset()
        {
            CacheComponents();
            ResolveParentInputActionManager();
            SetupButtonTransitionOverride();
            SetupScaleAnimator();

            SyncSelectedStateFromEventSystem();
            CacheRuntimeState();
            CachePointerScreenPosition();

            CacheCurrentInteractableAsRestoreSource();
            ApplyCurrentVisualImmediate();

            RefreshVisual(true);
        }

        /// <summary>
        /// Hover, selection and press state are wiped because the item may have been disabled while
        /// hovered or pressed; state is then rebuilt from the parent manager and the EventSystem
        /// before the visual is forced.
        /// </summary>
        private void OnEnable()
        {
            CacheComponents();
            ResolveParentInputActionManager();
            SetupButtonTransitionOverride();
            SetupScaleAnimator();

            isPointerOver = false;
            isSelected = false;
            suppressPointerHighlightUntilMouseMove = false;
            pointerDownWasValidForClickSe = false;
            pointerDownButton = PointerEventData.InputButton.Left;
            ClearHoverRestoreState();
            ClearParentVisualLock();

            // Any scale or blink left over is cleared so a new pulse starts from the base scale.
            StopScaleAnimatorImmediate();
            SetBlinkVisible(false);

            SyncParentInteractableState();
            SyncSelectedStateFromEventSystem();
            CacheRuntimeState();
            CachePointerScreenPosition();

            // Example: with a 0.3 second duration enabled at unscaled time 10.0, pointer focus and
            // select sounds stay blocked until 10.3; a negative duration is clamped to no block.
            if (suppressPointerFocusBrieflyOnEnable)
            {
                pointerFocusSuppressUntilTime = Time.unscaledTime + Mathf.Max(0f, pointerFocusSuppressDurationOnEnable);
            }
            else
            {
                pointerFocusSuppressUntilTime = 0f;
            }

            ApplyCurrentVisualImmediate();
            RefreshVisual(true);
        }

        /// <summary>
        /// Releases the shared hover owner slot so other items do not stay with their selection
        /// highlight switched off, then stops animations and leaves the scale at its base.
        /// </summary>
        private void OnDisable()
        {
            if (deselectDelayCoroutine != null)
            {
                StopCoroutine(deselectDelayCoroutine);
                deselectDelayCoroutine = null;
            }

            // Other items and SelectableManagers were kept from highlighting while this one owned
            // hover; refreshing the whole root lets them show their selection again.
            if (exclusiveHoverOwner == this)
            {
                exclusiveHoverOwner = null;
                SelectableManager.EndExternalHoverSuppress(gameObject);
                RefreshAllSelectableVisualsInRoot();
            }

            StopBlink();
            StopScaleAnimatorImmediate();

            isPointerOver = false;
            isSelected = false;
            suppressPointerHighlightUntilMouseMove = false;
            ClearHoverRestoreState();
            ClearParentVisualLock();
            SetBlinkVisible(false);

            isPointerOver = false;
            isSelected = false;
            suppressPointerHighlightUntilMouseMove = false;
            pointerDownWasValidForClickSe = false;
        }

        /// <summary>
        /// Per-frame path: sync with the parent manager, repaint on interactable or active changes,
        /// drop hover while blocked, then handle lost selection and mouse movement.
        /// </summary>
        private void Update()
        {
            if (button == null)
            {
                return;
            }

            ResolveParentInputActionManager();
            SyncParentInteractableState();

            // Other code can flip interactable or disable the Button without any event reaching
            // this component; comparing with the last snapshot forces one repaint when that
            // happens.
            bool interactableChanged = lastInteractable != button.interactable;
            bool activeChanged = lastActiveAndEnabled != button.isActiveAndEnabled;

            if (interactableChanged || activeChanged)
            {
                CacheRuntimeState();
                SyncSelectedStateFromEventSystem();
                RefreshVisual(true);
            }

            // Returns before the focus and mouse checks, so while blocked this item can neither
            // take focus nor regain hover.
            if (IsHoverBlocked())
            {
                CancelPointerHoverStateIfNeeded(false);
                return;
            }

            bool previousSelected = isSelected;
            SyncSelectedStateFromEventSystem();

            // A focus target that lost selection to navigation in a frame with no pointer event
            // still has a stale hover flag; clearing it and setting the suppress flag stops it
            // looking highlighted until the mouse moves again.
            if (focusTarget && previousSelected && !isSelected && isPointerOver && lastPointerInputFrame != Time.frameCount)
            {
                isPointerOver = false;
                suppressPointerHighlightUntilMouseMove = true;
                ClearHoverRestoreState();
                RefreshVisual(true);
                RefreshAllSelectableVisualsInRoot();
            }

            // Same cleanup when something else is selected while the pointer rests here, which
            // also covers an item that was never selected at all.
            if (focusTarget && isPointerOver && !isSelected)
            {
                if (EventSystem.current != null &&
                    EventSystem.current.currentSelectedGameObject != null &&
                    EventSystem.current.currentSelectedGameObject != gameObject)
                {
                    isPointerOver = false;
                    suppressPointerHighlightUntilMouseMove = true;
                    ClearHoverRestoreState();
                    RefreshVisual(true);
                    RefreshAllSelectableVisualsInRoot();
                }
            }

            // Runs last so a real mouse movement can undo the suppression set just above.
            UpdateHoverStateByPointer();
        }

        /// <summary>
        /// True for any event raised by a pointer; OnSelect uses it so a click selects silently and
        /// leaves sound to the press path.
        /// </summary>
        private bool IsPointerDrivenSelect(BaseEventData eventData)
        {
            if (eventData == null) return false;

            // 通常のPointerEventData
            if (eventData is PointerEventData) return true;

            // 同名型を別asmで使ってるケース対策（保険）
            if (eventData.GetType().Name == "ExtendedPointerEventData") return true;

            return false;
        }

        /// <summary>
        /// A pending delayed deselect refresh is cancelled so it cannot overwrite the fresh
        /// selected state one frame later.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            if (deselectDelayCoroutine != null)
            {
                StopCoroutine(deselectDelayCoroutine);
                deselectDelayCoroutine = null;
            }

            isSelected = true;
            RefreshVisual(true);

            // Pointer押下起因のSelectはSEを鳴らさない
            if (!IsPointerDrivenSelect(eventData) && ShouldPlaySelectSe())
            {
                TryPlaySelectSe();
            }
        }

        /// <summary>
        /// The refresh waits one frame so isSelected is read from the EventSystem after the
        /// selection change has settled, not from the order in which deselect and select callbacks
        /// arrive.
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
            if (deselectDelayCoroutine != null)
            {
                StopCoroutine(deselectDelayCoroutine);
                deselectDelayCoroutine = null;
            }

            // Coroutines cannot start on an inactive object, so an inactive item refreshes at once
            // instead.
            if (!CanStartUnityCoroutine())
            {
                SyncSelectedStateFromEventSystem();
                RefreshVisual(true);
                return;
            }

            deselectDelayCoroutine = StartCoroutine(CoDelayDeselectRefresh());
        }

        private IEnumerator CoDelayDeselectRefresh()
        {
            yield return null;

            deselectDelayCoroutine = null;
            SyncSelectedStateFromEventSystem();
            RefreshVisual(true);
        }

        /// <summary>
        /// The click sound plays on press rather than release; the frame stamp and highlight mute
        /// apply to every press, including rejected ones, so the selection caused by the press
        /// stays silent.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            lastPointerInputFrame = Time.frameCount;

            SuppressHighlightSeThisAndNextFrame();
            // Reset before the checks so a rejected press never leaves an earlier press marked
            // valid.
            pointerDownWasValidForClickSe = false;
            pointerDownButton = PointerEventData.InputButton.Left;

            if (eventData == null)
            {
                return;
            }

            // Remembered even when it is not Left, so OnPointerClick can reject a click whose
            // press came from another button.
            pointerDownButton = eventData.button;

            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            if (button == null)
            {
                return;
            }

            if (!button.isActiveAndEnabled)
            {
                return;
            }

            if (!button.interactable)
            {
                return;
            }

            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (IsAllSeSuppressed)
            {
                return;
            }

            pointerDownWasValidForClickSe = true;

            if (playClickSeOnPointerClick)
            {
                TryPlayPointerClickSe();
            }
        }

        /// <summary>
        /// When InputActionManager refuses mouse focus, the hover is dropped and marked as waiting
        /// for mouse movement, so entering alone highlights nothing.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!InputActionManager.CanAcceptMouseFocus)
            {
                isPointerOver = false;
                suppressPointerHighlightUntilMouseMove = true;
                ClearHoverRestoreState();
                RefreshVisual(true);
                return;
            }

            if (IsHoverBlocked())
            {
                CancelPointerHoverStateIfNeeded(false);
                return;
            }

            lastPointerInputFrame = Time.frameCount;
            isPointerOver = true;
            suppressPointerHighlightUntilMouseMove = false;

            // Read before any focus change, so a focus target that takes selection below still
            // knows whether it was selected already; seProfile can use this to skip the enter
            // sound.
            bool wasAlreadySelected = EventSystem.current != null &&
                                      EventSystem.current.currentSelectedGameObject == gameObject;

            // A focus target moves EventSystem selection to itself; any other item becomes the
            // exclusive hover owner, records the current selection for restoring on exit, and
            // calls BeginExternalHoverSuppress, which is paired with End on exit, disable or
            // cancel.
            if (focusTarget)
            {
                if (IsPointerFocusAllowed())
                {
                    StealFocusOnPointerEnter();
                }
            }
            else
            {
                exclusiveHoverOwner = this;
                CacheCurrentFocusForRestoreOnly();
                SelectableManager.BeginExternalHoverSuppress(gameObject);
            }

            SyncSelectedStateFromEventSystem();
            RefreshVisual(true);
            // The whole root is refreshed because a new hover owner or selection changes how
            // sibling items must look.
            RefreshAllSelectableVisualsInRoot();

            if (ShouldPlayPointerEnterSe())
            {
                TryPlayPointerEnterSe(wasAlreadySelected);
            }
        }

        /// <summary>
        /// Undoes OnPointerEnter: a non-focus item releases ownership and ends the external
        /// suppress before giving selection back; a focus target keeps the selection it took and
        /// only forgets the saved target.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (IsHoverBlocked())
            {
                CancelPointerHoverStateIfNeeded(false);
                return;
            }

            lastPointerInputFrame = Time.frameCount;
            isPointerOver = false;
            suppressPointerHighlightUntilMouseMove = false;

            if (!focusTarget)
            {
                if (exclusiveHoverOwner == this)
                {
                    exclusiveHoverOwner = null;
                }

                SelectableManager.EndExternalHoverSuppress(gameObject);
                RestoreFocusOnPointerExit();
            }
            else
            {
                ClearHoverRestoreState();
            }

            SyncSelectedStateFromEventSystem();
            RefreshVisual(true);
            RefreshAllSelectableVisualsInRoot();
        }

        /// <summary>
        /// Plays nothing itself; it stamps the frame, mutes highlight sounds and clears the pressed
        /// flag on every path, so the next click needs a fresh valid press.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            lastPointerInputFrame = Time.frameCount;
            SuppressHighlightSeThisAndNextFrame();

            if (!playClickSeOnPointerClick)
            {
                pointerDownWasValidForClickSe = false;
                return;
            }

            if (!CanAcceptPointerClickForClickSe(eventData))
            {
                pointerDownWasValidForClickSe = false;
                return;
            }

            ShouldPlayPointerClickSe();
            pointerDownWasValidForClickSe = false;
        }

        /// <summary>
        /// Skipped in any frame that saw pointer input, so a pointer action and a submit in the
        /// same frame do not both sound.
        /// </summary>
        public void OnSubmit(BaseEventData eventData)
        {
            if (!playClickSeOnSubmit)
            {
                return;
            }

            if (button == null)
            {
                return;
            }

            if (IsAllSeSuppressed)
            {
                return;
            }

            if (lastPointerInputFrame == Time.frameCount)
            {
                return;
            }

            if (!ShouldPlaySubmitSe())
            {
                return;
            }

            TryPlaySubmitSe();
        }

        /// <summary>
        /// The direct clickSe wins regardless of seProfile.playSeOnSubmit; only the profile
        /// fallback honours that flag.
        /// </summary>
        private bool ShouldPlaySubmitSe()
        {
            if (IsAllSeSuppressed) return false;

            if (clickSe != null) return true;

            if (seProfile == null) return false;
            if (!seProfile.playSeOnSubmit) return false;
            if (seProfile.clickSe == null) return false;

            return true;
        }

        /// <summary>
        /// Public entry for outside code that changed selection, interactable state or the parent
        /// manager; it resyncs everything and repaints even if the resolved state is unchanged.
        /// </summary>
        public void ForceRefresh()
        {
            ResolveParentInputActionManager();
            SyncParentInteractableState();
            CacheRuntimeState();
            SyncSelectedStateFromEventSystem();
            RefreshVisual(true);
        }

        /// <summary>
        /// Drops hover, ownership and saved selection, and refreshes the whole root even when
        /// nothing was set.
        /// </summary>
        public void ForceClearPointerHover()
        {
            CancelPointerHoverStateIfNeeded(true);
        }

        /// <summary>
        /// Can be called repeatedly: missing references are filled from this GameObject and the
        /// label lists are rebuilt from scratch each time, skipping null entries.
        /// </summary>
        private void CacheComponents()
        {
            if (button == null)
            {
                button = GetComponent<Button>();
            }

            if (bgImage == null)
            {
                bgImage = GetComponent<Image>();
            }

            labelTexts.Clear();
            labelImages.Clear();

            if (labels != null)
            {
                for (int i = 0; i < labels.Length; i++)
                {
                    GameObject labelObject = labels[i];
                    if (labelObject == null)
                    {
                        continue;
                    }

                    TextMeshProUGUI text = labelObject.GetComponent<TextMeshProUGUI>();
                    if (text != null)
                    {
                        labelTexts.Add(text);
                    }

                    Image image = labelObject.GetComponent<Image>();
                    if (image != null)
                    {
                        labelImages.Add(image);
                    }
                }
            }

            // Falls back to the background only when blink is on at the time of the call, so later
            // blink calls fade bgImage.
            if (blink && blinkImage == null)
            {
                blinkImage = bgImage;
            }
        }

        /// <summary>
        /// Turns off the Button's built-in transition so it does not overwrite the colors and
        /// sprites set here, and points targetGraphic at bgImage.
        /// </summary>
        private void SetupButtonTransitionOverride()
        {
            if (button == null)
            {
                return;
            }

            if (ShouldPreferButtonSpriteSwap())
            {
                return;
            }

            bool hasLocalSprites =
                normalSprite != null ||
                highlightSprite != null ||
                disabledSprite != null;

            // With useCustomSpriteState true this branch never returns, so the transition is
            // replaced whenever sprite swap is not preferred.
            if (!useCustomSpriteState && !hasLocalSprites)
            {
                return;
            }

            button.transition = Selectable.Transition.None;

            if (bgImage != null && button.targetGraphic != bgImage)
            {
                button.targetGraphic = bgImage;
            }
        }

        private bool ShouldPreferButtonSpriteSwap()
        {
            return preferButtonSpriteSwap &&
                   button != null &&
                   button.transition == Selectable.Transition.SpriteSwap;
        }

        /// <summary>
        /// GetComponentsInParent lists this object first and then ancestors upward, inactive ones
        /// included; the nearest enabled manager wins, and if every one is disabled the nearest is
        /// kept so a disabled parent can still lock the button.
        /// </summary>
        private void ResolveParentInputActionManager()
        {
            InputActionManager[] managers = GetComponentsInParent<InputActionManager>(true);
            if (managers == null || managers.Length == 0)
            {
                parentInputActionManager = null;
                return;
            }

            for (int i = 0; i < managers.Length; i++)
            {
                if (managers[i] != null && managers[i].enabled)
                {
                    parentInputActionManager = managers[i];
                    return;
                }
            }

            parentInputActionManager = managers[0];
        }

        /// <summary>
        /// Turning sync off clears both locks and resets the cache to true while leaving
        /// button.interactable as it is, then runs a full refresh.
        /// </summary>
        public void SetSyncInteractableWithParentInputActionManager(bool sync)
        {
            syncInteractableWithParentInputActionManager = sync;
            if (!sync)
            {
                parentInteractableLocked = false;
                cachedInteractableBeforeParentDisabled = true;
                ClearParentVisualLock();
            }
            ForceRefresh();
        }

        /// <summary>
        /// Records a non-interactable button at startup so a later parent re-enable does not switch
        /// it on; skipped while locked, because interactable then holds the value forced by the
        /// parent.
        /// </summary>
        private void CacheCurrentInteractableAsRestoreSource()
        {
            if (button == null)
            {
                return;
            }

            if (parentInteractableLocked)
            {
                return;
            }

            if (!button.interactable)
            {
                cachedInteractableBeforeParentDisabled = false;
                return;
            }

            if (cachedInteractableBeforeParentDisabled)
            {
                cachedInteractableBeforeParentDisabled = true;
            }
        }

        /// <summary>
        /// Three cases: no manager releases any lock and restores the cached value; a disabled
        /// manager locks the button non-interactable and clears hover, selection flags, ownership
        /// and animations; an enabled manager releases the lock or keeps caching the live value.
        /// </summary>
        private void SyncParentInteractableState()
        {
            if (button == null)
            {
                return;
            }

            if (!syncInteractableWithParentInputActionManager)
            {
                return;
            }

            ResolveParentInputActionManager();

            if (parentInputActionManager == null)
            {
                if (parentInteractableLocked)
                {
                    if (button.interactable != cachedInteractableBeforeParentDisabled)
                    {
                        button.interactable = cachedInteractableBeforeParentDisabled;
                    }

                    parentInteractableLocked = false;
                }

                ClearParentVisualLock();
                return;
            }

            if (!parentInputActionManager.enabled)
            {
                // The cache is taken only on the first disabled frame; later frames would read the
                // false forced below. Example: an interactable button under a manager that gets
                // disabled caches true, is forced false, and gets true back when the manager is
                // enabled.
                if (!parentInteractableLocked)
                {
                    cachedInteractableBeforeParentDisabled = button.interactable;
                    parentInteractableLocked = true;
                }

                isPointerOver = false;
                isSelected = false;
                suppressPointerHighlightUntilMouseMove = false;
                pointerDownWasValidForClickSe = false;
                ClearHoverRestoreState();

                if (exclusiveHoverOwner == this)
                {
                    exclusiveHoverOwner = null;
                    SelectableManager.EndExternalHoverSuppress(gameObject);
                }

                StopBlink();
                StopScaleAnimatorImmediate();
                SetBlinkVisible(false);

                // The locked visual is Normal; ResolveCurrentVisualStateCore consults it only
                // after its non-interactable check, so hover and selection cannot show through
                // while the lock holds.
                if (keepCurrentVisualWhenParentInputActionManagerDisabled)
                {
                    parentLockedVisualState = VisualState.Normal;
                    parentVisualLocked = true;
                }
                else
                {
                    ClearParentVisualLock();
                }

                if (button.interactable)
                {
                    button.interactable = false;
                }

                return;
            }

            // Parent enabled: give back the value from before the lock, or, when not locked, track
            // the live value so the next disable caches the latest setting.
            if (parentInteractableLocked)
            {
                button.interactable = cachedInteractableBeforeParentDisabled;
                parentInteractableLocked = false;
            }
            else
            {
                cachedInteractableBeforeParentDisabled = button.interactable;
            }

            ClearParentVisualLock();
        }

        private void LockCurrentVisualForParentDisable()
        {
            parentLockedVisualState = VisualState.Normal;
            parentVisualLocked = true;
        }

        private void ClearParentVisualLock()
        {
            parentVisualLocked = false;
            parentLockedVisualState = VisualState.Normal;
        }

        /// <summary>
        /// OnDisable returns the scale to base before this runs again on enable, so the captured
        /// base is not a mid-pulse value; with no bgImage every scale call does nothing.
        /// </summary>
        private void SetupScaleAnimator()
        {
            scaleTargetRect = null;

            if (bgImage != null)
            {
                scaleTargetRect = bgImage.rectTransform;
                scaleBase = scaleTargetRect.localScale;
            }
        }

        private void CacheRuntimeState()
        {
            if (button == null)
            {
                return;
            }

            lastInteractable = button.interactable;
            lastActiveAndEnabled = button.isActiveAndEnabled;
        }

        /// <summary>
        /// Without a mouse the position is zero; polling stays idle because Mouse.current is
        /// checked again there.
        /// </summary>
        private void CachePointerScreenPosition()
        {
            if (Mouse.current == null)
            {
                lastPointerScreenPosition = Vector2.zero;
                return;
            }

            lastPointerScreenPosition = Mouse.current.position.ReadValue();
        }

        /// <summary>
        /// Derives isSelected from the EventSystem's current selection; no EventSystem means not
        /// selected.
        /// </summary>
        private void SyncSelectedStateFromEventSystem()
        {
            if (EventSystem.current == null)
            {
                isSelected = false;
                return;
            }

            isSelected = EventSystem.current.currentSelectedGameObject == gameObject;
        }

        /// <summary>
        /// Second hover path next to the pointer callbacks: it tests this item's rect directly and
        /// applies the same enter and exit handling, but only after the mouse has moved.
        /// </summary>
        private void UpdateHoverStateByPointer()
        {
            if (!highlightOnPointer)
            {
                return;
            }

            if (Mouse.current == null)
            {
                return;
            }

            Vector2 currentPointer = Mouse.current.position.ReadValue();
            // Squared distance above 0.0001 means a move of more than 0.01 pixels since the last
            // poll.
            bool pointerMoved = (currentPointer - lastPointerScreenPosition).sqrMagnitude > 0.0001f;
            if (!pointerMoved)
            {
                return;
            }

            lastPointerScreenPosition = currentPointer;

            bool pointerOverThis = IsPointerCurrentlyOverThis(currentPointer);

            if (!pointerOverThis)
            {
                if (isPointerOver)
                {
                    isPointerOver = false;

                    suppressPointerHighlightUntilMouseMove = false;

                    if (!focusTarget)
                    {
                        if (exclusiveHoverOwner == this)
                        {
                            exclusiveHoverOwner = null;
                        }

                        SelectableManager.EndExternalHoverSuppress(gameObject);
                        RestoreFocusOnPointerExit();
                    }
                    else
                    {
                        ClearHoverRestoreState();
                    }

                    RefreshVisual(true);
                    RefreshAllSelectableVisualsInRoot();
                }

                return;
            }

            if (!InputActionManager.CanAcceptMouseFocus)
            {
                return;
            }

            if (suppressPointerHighlightUntilMouseMove)
            {
                suppressPointerHighlightUntilMouseMove = false;
            }

            bool wasOver = isPointerOver;
            isPointerOver = true;

            if (focusTarget)
            {
                if (IsPointerFocusAllowed())
                {
                    StealFocusOnPointerEnter();
                }
            }
            else
            {
                // Only the first frame of a hover takes ownership and caches the selection; later
                // frames would overwrite the saved selection with the current one.
                if (exclusiveHoverOwner != this)
                {
                    exclusiveHoverOwner = this;
                    CacheCurrentFocusForRestoreOnly();
                    SelectableManager.BeginExternalHoverSuppress(gameObject);
                }
            }

            SyncSelectedStateFromEventSystem();
            RefreshVisual(true);
            RefreshAllSelectableVisualsInRoot();

            // The enter sound plays only on the change from not-over to over, so further movement
            // inside the item stays silent.
            if (!wasOver && ShouldPlayPointerEnterSe())
            {
                bool wasAlreadySelectedBeforeRefresh =
                EventSystem.current != null &&
                EventSystem.current.currentSelectedGameObject == gameObject;

                TryPlayPointerEnterSe(wasAlreadySelectedBeforeRefresh);
            }
        }

        /// <summary>
        /// Overlay canvases test without a camera; camera and world-space canvases use their
        /// worldCamera.
        /// </summary>
        private bool IsPointerCurrentlyOverThis(Vector2 screenPos)
        {
            if (!gameObject.activeInHierarchy)
            {
                return false;
            }

            RectTransform rt = transform as RectTransform;
            if (rt == null)
            {
                return false;
            }

            Canvas canvas = GetComponentInParent<Canvas>();
            Camera uiCamera = null;

            if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                uiCamera = canvas.worldCamera;
            }

            return RectTransformUtility.RectangleContainsScreenPoint(rt, screenPos, uiCamera);
        }

        /// <summary>
        /// Example: this item is selected by navigation while another item owns hover, so
        /// pointerActive is false, selectedActive is forced false, and the state resolves to
        /// Normal.
        /// </summary>
        private bool IsHighlightActive()
        {
            if (button == null)
            {
                return false;
            }

            if (!button.interactable)
            {
                return false;
            }

            bool pointerActive = highlightOnPointer && isPointerOver && !suppressPointerHighlightUntilMouseMove;
            bool selectedActive = highlightOnSelected && isSelected;

            if (exclusiveHoverOwner != null && exclusiveHoverOwner != this)
            {
                selectedActive = false;
            }

            return pointerActive || selectedActive;
        }

        private VisualState ResolveCurrentVisualState()
        {
            return ResolveCurrentVisualStateCore(false);
        }

        /// <summary>
        /// Order matters: non-interactable wins over everything, then the parent lock, then hover
        /// or selection; as a side effect it clears isPointerOver while hover is blocked.
        /// </summary>
        private VisualState ResolveCurrentVisualStateCore(bool ignoreParentVisualLock)
        {
            if (button == null)
            {
                return VisualState.Normal;
            }

            if (!button.interactable)
            {
                if (!prioritizeDisableVisual)
                {
                    return VisualState.Normal;
                }

                return VisualState.Disable;
            }

            if (!ignoreParentVisualLock && parentVisualLocked)
            {
                return parentLockedVisualState;
            }

            if (IsHoverBlocked() && clearPointerStateWhileHoverBlocked && isPointerOver)
            {
                isPointerOver = false;
            }

            if (IsHighlightActive())
            {
                return VisualState.Highlight;
            }

            return VisualState.Normal;
        }

        /// <summary>
        /// Sets only the background sprite for the resolved state, with no colors, blink, scale or
        /// currentState update; a state without its local sprite keeps the current sprite, and
        /// profile sprites are not consulted here.
        /// </summary>
        private void ApplyCurrentVisualImmediate()
        {
            if (bgImage == null)
            {
                return;
            }

            VisualState state = ResolveCurrentVisualState();

            if (state == VisualState.Disable)
            {
                if (disabledSprite != null)
                {
                    bgImage.sprite = disabledSprite;
                }
                return;
            }

            if (state == VisualState.Highlight)
            {
                if (highlightSprite != null)
                {
                    bgImage.sprite = highlightSprite;
                }
                return;
            }

            if (normalSprite != null)
            {
                bgImage.sprite = normalSprite;
            }
        }

        /// <summary>
        /// With force false the state is applied only on change; every call in this class passes
        /// true, so colors and sprites are reapplied each time.
        /// </summary>
        private void RefreshVisual(bool force)
        {
            if (button == null)
            {
                return;
            }

            if (IsHoverBlocked() && clearPointerStateWhileHoverBlocked && isPointerOver)
            {
                isPointerOver = false;
            }

            VisualState newState = ResolveCurrentVisualState();

            if (!force && newState == currentState)
            {
                return;
            }

            ApplyState(newState);
            currentState = newState;
        }

        /// <summary>
        /// Highlight starts blink and scale pulse; Normal and Disable stop both, and the scale
        /// eases back over 0.12 seconds rather than jumping.
        /// </summary>
        private void ApplyState(VisualState state)
        {
            switch (state)
            {
                case VisualState.Normal:
                    ApplyColors(GetNormalBg(), GetNormalLabel());
                    ApplyBgSprite(GetNormalBgSprite());
                    StopBlink();
                    SetBlinkVisible(false);
                    StopScaleAnimator();
                    break;

                case VisualState.Highlight:
                    ApplyColors(GetHighlightBg(), GetHighlightLabel());
                    ApplyBgSprite(GetHighlightBgSprite());

                    if (blink)
                    {
                        SetBlinkVisible(true);
                        StartBlink();
                    }
                    else
                    {
                        StopBlink();
                        SetBlinkVisible(false);
                    }

                    StartScaleAnimator();
                    break;

                case VisualState.Disable:
                    ApplyColors(GetDisableBg(), GetDisableLabel());
                    ApplyBgSprite(GetDisableBgSprite());
                    StopBlink();
                    SetBlinkVisible(false);
                    StopScaleAnimator();
                    break;
            }
        }

        /// <summary>
        /// The blink image keeps its own alpha and takes only the label RGB, because its alpha is
        /// driven by the blink tween; when it is the background it already received the background
        /// color above.
        /// </summary>
        private void ApplyColors(Color bgColor, Color labelColor)
        {
            if(!SpriteColorRreflect)
            {
                return;
            }

            if (bgImage != null)
            {
                bgImage.color = bgColor;
            }

            foreach (TextMeshProUGUI text in labelTexts)
            {
                if (text != null)
                {
                    text.color = labelColor;
                }
            }

            foreach (Image image in labelImages)
            {
                if (image != null)
                {
                    image.color = labelColor;
                }
            }

            if (blinkImage != null && blinkImage != bgImage)
            {
                Color c = blinkImage.color;
                c.r = labelColor.r;
                c.g = labelColor.g;
                c.b = labelColor.b;
                blinkImage.color = c;
            }
        }

        /// <summary>
        /// A null sprite keeps the current one, so a state with no local or profile sprite looks
        /// like the previous state apart from colors.
        /// </summary>
        private void ApplyBgSprite(Sprite sprite)
        {
            if (ShouldPreferButtonSpriteSwap())
            {
                return;
            }

            if (bgImage == null)
            {
                return;
            }

            if (sprite == null)
            {
                return;
            }

            if (bgImage.sprite != sprite)
            {
                bgImage.sprite = sprite;
            }
        }

        /// <summary>
        /// With blink off the image is always hidden, whatever the caller asks for.
        /// </summary>
        private void SetBlinkVisible(bool visible)
        {
            if (!blink)
            {
                visible = false;
            }

            if (blinkImage == null)
            {
                return;
            }

            if (ignoreBlinkVisibilityIfSameAsBg && blinkImage == bgImage)
            {
                return;
            }

            if (blinkImage.gameObject.activeSelf != visible)
            {
                blinkImage.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// Does nothing while a tween is still playing, so repeated Highlight refreshes do not
        /// restart the fade.
        /// </summary>
        private void StartBlink()
        {
            if (!blink)
            {
                return;
            }

            if (blinkImage == null)
            {
                return;
            }

            // Activates a separate blink image that is hidden, so the tween has something visible
            // to fade.
            if (ignoreBlinkVisibilityIfSameAsBg && blinkImage != null && blinkImage != bgImage && !blinkImage.gameObject.activeSelf)
            {
                blinkImage.gameObject.SetActive(true);
            }

            if (blinkTween != null && blinkTween.IsPlaying)
            {
                return;
            }

            Sprite blinkSprite = GetBlinkSprite();
            if (blinkSprite != null)
            {
                // Only the first swap records the original sprite; a second start before a stop
                // would otherwise save the blink sprite itself as the one to restore.
                if (!blinkSpriteApplied)
                {
                    blinkRestoreSprite = blinkImage.sprite;
                    blinkSpriteApplied = true;
                }

                blinkImage.sprite = blinkSprite;
            }

            // The alpha jumps to the start value, then the tween yoyos to the end value with
            // unlimited loops. Without a profile: from 0.15 to 0.05 with duration 1, on unscaled
            // time.
            Color c = blinkImage.color;
            c.a = Mathf.Clamp01(GetBlinkFromAlpha());
            blinkImage.color = c;

            blinkTween = SimpleTween.FadeGraphic(
                this,
                blinkImage,
                Mathf.Clamp01(GetBlinkToAlpha()),
                GetBlinkDuration(),
                SimpleTween.SimpleTweenEase.InOutSine,
                useUnscaledTime: true,
                delay: 0f,
                loopType: SimpleTween.SimpleTweenLoopType.Yoyo,
                loops: -1);
        }

        /// <summary>
        /// Alpha returns to 1 for a separate blink image; a background used as blink image is reset
        /// only when colors are not managed, because otherwise ApplyColors has just set its color.
        /// </summary>
        private void StopBlink()
        {
            if (blinkTween != null)
            {
                blinkTween.Kill();
                blinkTween = null;
            }

            if (blinkImage != null && (blinkImage != bgImage || !SpriteColorRreflect))
            {
                Color c = blinkImage.color;
                c.a = 1f;
                blinkImage.color = c;
            }

            if (blinkSpriteApplied && blinkImage != null)
            {
                // 状態切替で別のスプライトが入っていれば、それを残す
                if (blinkImage.sprite == GetBlinkSprite())
                {
                    blinkImage.sprite = blinkRestoreSprite;
                }
                blinkRestoreSprite = null;
                blinkSpriteApplied = false;
            }
        }

        /// <summary>
        /// scaleAnimating guards against restarting; a running reset coroutine is stopped so it
        /// cannot pull the scale back while the pulse runs.
        /// </summary>
        private void StartScaleAnimator()
        {
            if (!scale)
            {
                return;
            }

            if (scaleTargetRect == null)
            {
                return;
            }

            if (scaleAnimating)
            {
                return;
            }

            if (!CanStartUnityCoroutine())
            {
                if (scaleTargetRect != null)
                {
                    scaleTargetRect.localScale = scaleBase;
                }

                scaleAnimating = false;
                return;
            }

            if (scaleResetCoroutine != null)
            {
                StopCoroutine(scaleResetCoroutine);
                scaleResetCoroutine = null;
            }

            if (scaleLoopCoroutine == null)
            {
                scaleLoopCoroutine = StartCoroutine(CoScaleLoop());
            }

            scaleAnimating = true;
        }

        /// <summary>
        /// Eases back to base from wherever the pulse stopped; with scale off, or on an inactive
        /// object, it snaps instead.
        /// </summary>
        private void StopScaleAnimator()
        {
            if (scaleTargetRect == null)
            {
                scaleAnimating = false;
                return;
            }

            if (scaleLoopCoroutine != null)
            {
                StopCoroutine(scaleLoopCoroutine);
                scaleLoopCoroutine = null;
            }

            if (!scale)
            {
                scaleTargetRect.localScale = scaleBase;
                scaleAnimating = false;
                return;
            }

            if (!CanStartUnityCoroutine())
            {
                scaleTargetRect.localScale = scaleBase;
                scaleResetCoroutine = null;
                scaleAnimating = false;
                return;
            }

            if (scaleResetCoroutine != null)
            {
                StopCoroutine(scaleResetCoroutine);
            }

            scaleResetCoroutine = StartCoroutine(CoScaleReset());
            scaleAnimating = false;
        }

        /// <summary>
        /// Snaps to base with no easing; used on enable, disable and parent lock, where a running
        /// coroutine would be stopped anyway.
        /// </summary>
        private void StopScaleAnimatorImmediate()
        {
            if (scaleLoopCoroutine != null)
            {
                StopCoroutine(scaleLoopCoroutine);
                scaleLoopCoroutine = null;
            }

            if (scaleResetCoroutine != null)
            {
                StopCoroutine(scaleResetCoroutine);
                scaleResetCoroutine = null;
            }

            if (scaleTargetRect != null)
            {
                scaleTargetRect.localScale = scaleBase;
            }

            scaleAnimating = false;
        }

        /// <summary>
        /// PingPong over t / 0.5 walks 0 to 1 and back. Example: t = 0.25 gives ping 0.5 and factor
        /// 1.01; t = 0.75 gives ping 0.5 again on the way down. The Max guards keep the minimum
        /// positive and the half period non-zero.
        /// </summary>
        private IEnumerator CoScaleLoop()
        {
            float min = Mathf.Max(0.0001f, ScaleMin);
            float max = Mathf.Max(min, ScaleMax);
            float half = Mathf.Max(0.0001f, ScaleHalfPeriodSeconds);

            float t = 0f;

            while (true)
            {
                float dt = ScaleUseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                t += dt;

                float ping = Mathf.PingPong(t / half, 1f);
                float factor = Mathf.Lerp(min, max, ping);

                if (scaleTargetRect != null)
                {
                    scaleTargetRect.localScale = scaleBase * factor;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Smoothstep easing k*k*(3-2k). Example: at t = 0.06 of 0.12, k = 0.5 and the eased value
        /// is 0.5; the last step can pass the duration, so the scale is set exactly to base
        /// afterwards.
        /// </summary>
        private IEnumerator CoScaleReset()
        {
            if (scaleTargetRect == null)
            {
                scaleResetCoroutine = null;
                yield break;
            }

            Vector3 fromScale = scaleTargetRect.localScale;
            float dur = Mathf.Max(0.0001f, ScaleResetDurationSeconds);
            float t = 0f;

            while (t < dur)
            {
                float dt = ScaleUseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                t += dt;

                float k = t / dur;
                k = (k * k) * (3f - 2f * k);

                if (scaleTargetRect != null)
                {
                    scaleTargetRect.localScale = Vector3.Lerp(fromScale, scaleBase, k);
                }

                yield return null;
            }

            if (scaleTargetRect != null)
            {
                scaleTargetRect.localScale = scaleBase;
            }

            scaleResetCoroutine = null;
        }

        /// <summary>
        /// Unity refuses StartCoroutine on an inactive or disabled component, so every coroutine
        /// start checks this first.
        /// </summary>
        private bool CanStartUnityCoroutine()
        {
            return gameObject.activeInHierarchy && isActiveAndEnabled;
        }

        /// <summary>
        /// Common gate for enter and select sounds: a present, enabled, interactable, active button
        /// and no global mute.
        /// </summary>
        private bool CanPlayInteractionSe()
        {
            if (button == null)
            {
                return false;
            }

            if (!button.isActiveAndEnabled)
            {
                return false;
            }

            if (!button.interactable)
            {
                return false;
            }

            if (!gameObject.activeInHierarchy)
            {
                return false;
            }

            if (IsAllSeSuppressed)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts the click only if the same left press was valid and the click lands on this
        /// object or one of its children.
        /// </summary>
        private bool CanAcceptPointerClickForClickSe(PointerEventData eventData)
        {
            if (button == null)
            {
                return false;
            }

            if (IsAllSeSuppressed)
            {
                return false;
            }

            if (!pointerDownWasValidForClickSe)
            {
                return false;
            }

            if (eventData == null)
            {
                return false;
            }

            if (pointerDownButton != PointerEventData.InputButton.Left)
            {
                return false;
            }

            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return false;
            }

            GameObject pointerTarget = eventData.pointerClick;
            if (pointerTarget == null)
            {
                return false;
            }

            return pointerTarget == gameObject ||
                   pointerTarget.transform.IsChildOf(transform);
        }

        /// <summary>
        /// Goes through SoundManager when one exists; otherwise plays the clip at the world origin
        /// with AudioSource.PlayClipAtPoint, where the play mode has no effect.
        /// </summary>
        private void PlaySe(AudioClip clip, SoundPlayMode mode, string source)
        {
            if (clip == null)
            {
                return;
            }

            SoundManager manager = SoundManager.GetInstance();
            if (manager != null)
            {
                manager.PlaySe(clip, clip.name, mode, false);
                return;
            }

            AudioSource.PlayClipAtPoint(clip, Vector3.zero);
        }

        private bool ShouldPlayPointerEnterSe()
        {
            if (!CanPlayInteractionSe())
            {
                return false;
            }

            if (highlightSe != null)
            {
                return true;
            }

            if (seProfile == null)
            {
                return false;
            }

            if (!seProfile.playSeOnPointerEnter)
            {
                return false;
            }

            if (seProfile.highlightSe == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Select has extra timing gates beyond enter: the programmatic-select mute, the post-press
        /// frame mute, the enable focus block and same-frame pointer input.
        /// </summary>
        private bool ShouldPlaySelectSe()
        {
            if (!CanPlayInteractionSe())
            {
                return false;
            }

            if (IsProgrammaticSelectSeSuppressed)
            {
                return false;
            }

            if (IsHighlightSeTemporarilySuppressed())
            {
                return false;
            }

            if (Time.unscaledTime < pointerFocusSuppressUntilTime)
            {
                return false;
            }

            if (lastPointerInputFrame == Time.frameCount)
            {
                return false;
            }

            if (highlightSe != null)
            {
                return true;
            }

            if (seProfile == null)
            {
                return false;
            }

            if (!seProfile.playSeOnSelect)
            {
                return false;
            }

            if (seProfile.highlightSe == null)
            {
                return false;
            }

            return true;
        }

        private bool ShouldPlayPointerClickSe()
        {
            if (IsAllSeSuppressed)
            {
                return false;
            }

            if (!pointerDownWasValidForClickSe)
            {
                return false;
            }

            if (clickSe != null)
            {
                return true;
            }

            if (seProfile == null)
            {
                return false;
            }

            if (seProfile.clickSe == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Example: with seProfile set to skip for already selected items, a focus target that
        /// navigation had selected and is then hovered plays no enter sound, while an unselected
        /// one plays it.
        /// </summary>
        private void TryPlayPointerEnterSe(bool wasAlreadySelected)
        {
            if (!CanPlayInteractionSe())
            {
                return;
            }

            if (highlightSe != null)
            {
                if (seProfile != null && seProfile.suppressPointerEnterSeIfAlreadySelected && wasAlreadySelected)
                {
                    return;
                }

                PlaySe(highlightSe, highlightPlayMode, "PointerEnter/directHighlight");
                return;
            }

            if (seProfile == null)
            {
                return;
            }

            if (seProfile.highlightSe == null)
            {
                return;
            }

            if (seProfile.suppressPointerEnterSeIfAlreadySelected && wasAlreadySelected)
            {
                return;
            }

            PlaySe(seProfile.highlightSe, seProfile.highlightPlayMode, "PointerEnter/seProfileHighlight");
        }

        /// <summary>
        /// Rechecks the timing gates from ShouldPlaySelectSe; the profile's playSeOnSelect flag is
        /// consulted only there.
        /// </summary>
        private void TryPlaySelectSe()
        {
            if (!CanPlayInteractionSe())
            {
                return;
            }

            if (IsProgrammaticSelectSeSuppressed)
            {
                return;
            }

            if (IsHighlightSeTemporarilySuppressed())
            {
                return;
            }

            if (Time.unscaledTime < pointerFocusSuppressUntilTime)
            {
                return;
            }

            if (highlightSe != null)
            {
                PlaySe(highlightSe, highlightPlayMode, "Select/directHighlight");
                return;
            }

            if (seProfile == null)
            {
                return;
            }

            if (seProfile.highlightSe == null)
            {
                return;
            }

            PlaySe(seProfile.highlightSe, seProfile.highlightPlayMode, "Select/seProfileHighlight");
        }

        /// <summary>
        /// No gating here; OnPointerDown runs every check before calling it.
        /// </summary>
        private void TryPlayPointerClickSe()
        {
            if (clickSe != null)
            {
                PlaySe(clickSe, clickPlayMode, "PointerClick/directClick");
                return;
            }

            if (seProfile == null)
            {
                return;
            }

            if (seProfile.clickSe == null)
            {
                return;
            }

            PlaySe(seProfile.clickSe, seProfile.clickPlayMode, "PointerClick/seProfileClick");
        }

        private bool TryPlaySubmitSe()
        {
            if (IsAllSeSuppressed)
            {
                return false;
            }

            if (clickSe != null)
            {
                PlaySe(clickSe, clickPlayMode, "Submit/directClick");
                return true;
            }

            if (seProfile == null)
            {
                return false;
            }

            if (seProfile.clickSe == null)
            {
                return false;
            }

            PlaySe(seProfile.clickSe, seProfile.clickPlayMode, "Submit/seProfileClick");
            return true;
        }

        private bool IsPointerFocusAllowed()
        {
            return Time.unscaledTime >= pointerFocusSuppressUntilTime;
        }

        /// <summary>
        /// Records the prior selection and selects this item; the nearest InputActionManager, even
        /// an inactive one, is then given this object as visual selection and remembered focus and
        /// is refreshed.
        /// </summary>
        private void StealFocusOnPointerEnter()
        {
            if (EventSystem.current == null)
            {
                return;
            }

            if (button == null || !button.interactable)
            {
                return;
            }

            if (!button.isActiveAndEnabled)
            {
                return;
            }

            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (!focusTarget)
            {
                return;
            }

            GameObject originalSelected = EventSystem.current.currentSelectedGameObject;
            previousSelectedObjectForHover = originalSelected;
            hadSelectionToRestore = originalSelected != null;

            if (originalSelected != gameObject)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);

                InputActionManager manager = GetComponentInParent<InputActionManager>(true);
                if (manager != null)
                {
                    manager.ForceSetVisualSelectedObject(gameObject);
                    manager.RememberFocus(button);
                    manager.ForceRefresh();
                }
            }
        }

        private void CacheCurrentFocusForRestoreOnly()
        {
            if (EventSystem.current == null)
            {
                return;
            }

            GameObject originalSelected = EventSystem.current.currentSelectedGameObject;

            previousSelectedObjectForHover = originalSelected;
            hadSelectionToRestore = originalSelected != null;
        }

        /// <summary>
        /// Gives selection back only if this item still holds it or nothing is selected; a
        /// selection the user moved elsewhere during hover is kept.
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

            if (!hadSelectionToRestore)
            {
                ClearHoverRestoreState();
                return;
            }

            GameObject restoreTarget = GetValidRestoreTarget(previousSelectedObjectForHover);
            if (restoreTarget == null)
            {
                ClearHoverRestoreState();
                return;
            }

            // The restore must not sound like a user selection, so both the frame mute and the
            // programmatic-select counter wrap it; finally keeps the counter balanced if anything
            // throws.
            SuppressHighlightSeThisAndNextFrame();
            BeginSuppressProgrammaticSelectSe();
            try
            {
                EventSystem.current.SetSelectedGameObject(restoreTarget);

                InputActionManager manager = GetComponentInParent<InputActionManager>(true);
                if (manager != null)
                {
                    manager.ForceSetVisualSelectedObject(restoreTarget);

                    Selectable restoreSelectable = restoreTarget.GetComponent<Selectable>();
                    if (restoreSelectable != null)
                    {
                        manager.RememberFocus(restoreSelectable);
                    }

                    manager.ForceRefresh();
                }
            }
            finally
            {
                EndSuppressProgrammaticSelectSe();
            }

            ClearHoverRestoreState();
        }

        /// <summary>
        /// A restore target must be active and, if it has a Selectable, enabled and interactable;
        /// objects without a Selectable pass when active.
        /// </summary>
        private GameObject GetValidRestoreTarget(GameObject target)
        {
            if (target == null)
            {
                return null;
            }

            if (!target.activeInHierarchy)
            {
                return null;
            }

            Selectable selectable = target.GetComponent<Selectable>();
            if (selectable != null)
            {
                if (!selectable.isActiveAndEnabled)
                {
                    return null;
                }

                if (!selectable.interactable)
                {
                    return null;
                }
            }

            return target;
        }

        private void ClearHoverRestoreState()
        {
            previousSelectedObjectForHover = null;
            hadSelectionToRestore = false;
        }

        private bool IsHoverBlocked()
        {
            return useGlobalHoverBlocker && UiHoverBlocker.IsSuppressed;
        }

        /// <summary>
        /// Clears pointer hover, the mouse-move suppression, hover ownership and saved selection;
        /// the root is repainted only when something changed unless forced. Example: called every
        /// blocked frame from Update, it repaints once and then stays quiet.
        /// </summary>
        private void CancelPointerHoverStateIfNeeded(bool forceRefresh = false)
        {
            bool changed = false;

            if (clearPointerStateWhileHoverBlocked && isPointerOver)
            {
                isPointerOver = false;
                changed = true;
            }

            if (suppressPointerHighlightUntilMouseMove)
            {
                suppressPointerHighlightUntilMouseMove = false;
                changed = true;
            }

            if (exclusiveHoverOwner == this)
            {
                exclusiveHoverOwner = null;
                SelectableManager.EndExternalHoverSuppress(gameObject);
                changed = true;
            }

            if (previousSelectedObjectForHover != null || hadSelectionToRestore)
            {
                ClearHoverRestoreState();
                changed = true;
            }

            if (forceRefresh || changed)
            {
                RefreshAllSelectableVisualsInRoot();
            }
        }

        /// <summary>
        /// Walks every BackLogItemManager and SelectableManager under the same root, inactive ones
        /// included, because the shared hover owner affects how each of them should look; its cost
        /// grows with the size of the hierarchy.
        /// </summary>
        private void RefreshAllSelectableVisualsInRoot()
        {
            Transform root = transform.root;
            if (root == null)
            {
                return;
            }

            BackLogItemManager[] managers = root.GetComponentsInChildren<BackLogItemManager>(true);
            for (int i = 0; i < managers.Length; i++)
            {
                if (managers[i] == null)
                {
                    continue;
                }

                managers[i].SyncSelectedStateFromEventSystem();
                managers[i].RefreshVisual(true);
            }

            SelectableManager[] selectableManagers = root.GetComponentsInChildren<SelectableManager>(true);
            for (int i = 0; i < selectableManagers.Length; i++)
            {
                if (selectableManagers[i] == null)
                {
                    continue;
                }

                selectableManagers[i].ForceRefresh();
            }
        }

        /// <summary>
        /// Without a profile colors fall back to white and disabled labels to gray; sprite getters
        /// prefer the local sprite over the profile one.
        /// </summary>
        private Color GetNormalBg()
        {
            return profile != null ? profile.NormalBg : Color.white;
        }

        private Color GetNormalLabel()
        {
            return profile != null ? profile.NormalLabel : Color.white;
        }

        private Color GetHighlightBg()
        {
            return profile != null ? profile.HighlightBg : Color.white;
        }

        private Color GetHighlightLabel()
        {
            return profile != null ? profile.HighlightLabel : Color.white;
        }

        private Color GetDisableBg()
        {
            return profile != null ? profile.DisableBg : Color.white;
        }

        private Color GetDisableLabel()
        {
            return profile != null ? profile.DisableLabel : Color.gray;
        }

        private Sprite GetNormalBgSprite()
        {
            if (normalSprite != null)
            {
                return normalSprite;
            }

            if (profile == null)
            {
                return null;
            }

            return profile.NormalBgSprite;
        }

        private Sprite GetHighlightBgSprite()
        {
            if (highlightSprite != null)
            {
                return highlightSprite;
            }

            if (profile == null)
            {
                return null;
            }

            return profile.HighlightBgSprite;
        }

        private Sprite GetDisableBgSprite()
        {
            if (disabledSprite != null)
            {
                return disabledSprite;
            }

            if (profile == null)
            {
                return null;
            }

            return profile.DisableBgSprite;
        }

        /// <summary>
        /// The blink sprite comes only from the profile; without one the blink image keeps its own
        /// sprite.
        /// </summary>
        private Sprite GetBlinkSprite()
        {
            if (profile == null)
            {
                return null;
            }

            return profile.BlinkSprite;
        }

        /// <summary>
        /// Defaults without a profile: duration 1 and alpha from 0.15 to 0.05.
        /// </summary>
        private float GetBlinkDuration()
        {
            return profile != null ? profile.BlinkDuration : 1f;
        }

        private float GetBlinkFromAlpha()
        {
            return profile != null ? profile.BlinkFromAlpha : 0.15f;
        }

        private float GetBlinkToAlpha()
        {
            return profile != null ? profile.BlinkToAlpha : 0.05f;
        }
    }
}
