/*
 * Keeps keyboard and gamepad focus inside the UI subtree under this component. It restores a
 * remembered, initial or first usable Selectable when the component is enabled, and again when
 * focus is lost during Update. The EventSystem's current selection is the shared state: each path
 * reads it, writes it through two selection helpers, and mirrors the result into
 * VisualSelectedObject. lastSelected and a one-shot remembered target persist across disable and
 * enable. Update also raises an event when left or right input hits the edge of navigation, and it
 * tracks mouse movement in static fields that all instances share.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using CommonLib.View;
using CommonLib.Manager;

namespace CommonLib.EventSystem
{
    using EventSystem = UnityEngine.EventSystems.EventSystem;

    public class InputActionManager : MonoBehaviour
    {
        [Header("Focus")]
        [SerializeField] bool FocusLastSelected = true;
        /// <summary>
        /// Not serialized, so enable-time focus restore is always on.
        /// </summary>
        bool focusOnEnable = true;
        bool fallbackToAnyInteractable = true;
        /// <summary>
        /// While true, Selectables whose navigation mode is None do not count as valid focus
        /// targets.
        /// </summary>
        bool excludeNavigationNoneFromAutoFocus = true;

        [Header("Focus Watch")]
        [SerializeField] bool watchFocusInUpdate = true;
        /// <summary>
        /// Number of consecutive frames with no valid focus before Update restores it; values below
        /// 1 are treated as 1.
        /// </summary>
        [SerializeField, Utage.Min(1f)] int focusRestoreDelayFrame = 1;
        bool sendEdgeNavigationEvent = true;

        [Header("Initial Focus")]
        [SerializeField] private Selectable initialSelectable;
        [SerializeField] private Button initialButton;
        [SerializeField] private Toggle initialToggle;

        [Header("Initial Sub Focus")]
        [SerializeField] private Selectable initialSelectableSub;
        [SerializeField] private Button initialButtonSub;
        [SerializeField] private Toggle initialToggleSub;

        [Header("Debug")]
        [SerializeField] private Selectable lastSelected;
        [SerializeField] private GameObject visualSelectedObjectDebug;
        [SerializeField] private Selectable explicitRememberedSelectableDebug;

        /// <summary>
        /// Holds whichever focus coroutine is running, either the enable restore or the forced
        /// reselect, so that a new one can stop the old one.
        /// </summary>
        private Coroutine enableRestoreCoroutine;

        /// <summary>
        /// Update does nothing but the mouse gate until OnEnable sets this.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Rebuilt on each CacheSelectables call. It includes inactive children, so entries must
        /// still pass IsSelectableValid before use.
        /// </summary>
        private readonly List<Selectable> cachedSelectables = new List<Selectable>();

        private Dialog cachedParentDialog;
        private bool parentDialogChecked;

        /// <summary>
        /// A one-shot target chosen by a caller. It takes priority over lastSelected in both
        /// resolve paths until it is cleared or sanitized away.
        /// </summary>
        private Selectable explicitRememberedSelectableForNextEnable;

        /// <summary>
        /// Edge events are ignored up to and including this frame number.
        /// </summary>
        private int horizontalEdgeLockUntilFrame = -1;
        [SerializeField] private NavigateEdgeEvent onNavigateHorizontalEdge = new NavigateEdgeEvent();
        public NavigateEdgeEvent OnNavigateHorizontalEdge => onNavigateHorizontalEdge;

        /// <summary>
        /// The stick X value from the last GetHorizontalMoveDown call, used to detect crossings of
        /// the ±0.5 threshold.
        /// </summary>
        float lastHorizontalAxisValue = 0f;
        /// <summary>
        /// Counts consecutive Update frames in which the EventSystem selection was not a valid
        /// Selectable under this transform.
        /// </summary>
        int lostFocusFrameCount = 0;

        UguiPageHorizontalInput cachedPageHorizontalInput;
        bool pageHorizontalInputChecked;

        public GameObject VisualSelectedObject { get; private set; }

        private void Awake()
        {
            CacheSelectables();
            SanitizeRememberedFocus();
            SyncVisualSelectedObjectImmediate();
        }

        private void OnEnable()
        {
            CacheSelectables();
            SanitizeRememberedFocus();
            StopAllRunningCoroutinesForFocus();
            lostFocusFrameCount = 0;
            initialized = true;

            if (!focusOnEnable)
                return;

            ClearCurrentSelectionForce();
            // Clearing the selection first means no selection from outside this subtree survives
            // while the coroutine waits its first frame.
            enableRestoreCoroutine = StartCoroutine(CoRestoreFocusOnEnable());
        }

        System.Collections.IEnumerator CoRestoreFocusOnEnable()
        {
            // Waits one frame so that children enabled in the same frame are active before targets
            // are resolved.
            yield return null;

            // Tries for up to 8 frames. ResolveBestFocusTarget returns null while a remembered
            // target exists but is not yet valid, for example still non-interactable, so retrying
            // gives that target time to become usable.
            for (int i = 0; i < restoreRetryFramesOnEnable; i++)
            {
                if (!isActiveAndEnabled)
                {
                    enableRestoreCoroutine = null;
                    yield break;
                }

                CacheSelectables();
                SanitizeRememberedFocus();

                Selectable target = ResolveBestFocusTarget();
                if (target != null)
                {
                    SelectNow(target);
                    SetVisualSelectedObject(target.gameObject);
                    ForceRefreshManagedVisual(target);
                    enableRestoreCoroutine = null;
                    yield break;
                }

                yield return null;
            }

            // After all retries fail, the remembered targets are abandoned in favour of the first
            // usable child in hierarchy order.
            Selectable fallback = FindFirstInteractableSelectable();
            if (fallback != null)
            {
                SelectNow(fallback);
                SetVisualSelectedObject(fallback.gameObject);
                ForceRefreshManagedVisual(fallback);
            }

            enableRestoreCoroutine = null;
        }

        void ClearCurrentSelectionForce()
        {
            if (EventSystem.current == null)
                return;

            EventSystem.current.SetSelectedGameObject(null);
        }

        private void OnDisable()
        {
            // Saving must come before clearing, because clearing would empty the selection that
            // SaveFocusOnDisable reads.
            SaveFocusOnDisable();
            ClearCurrentFocusOnDisable();
            StopAllRunningCoroutinesForFocus();
            lostFocusFrameCount = 0;

            initialized = false;
            SetVisualSelectedObject(null);
        }

        void SaveFocusOnDisable()
        {
            Selectable current = GetCurrentSelectedSelectable();
            // The live selection is preferred. The visual object below is only used when the live
            // selection has already left this subtree.
            if (IsSelectableValid(current) && current.transform.IsChildOf(transform) && !IsAutoFocusExcludedByManager(current))
            {
                lastSelected = current;
                return;
            }

            if (VisualSelectedObject != null && VisualSelectedObject.transform.IsChildOf(transform))
            {
                Selectable visual = VisualSelectedObject.GetComponent<Selectable>();
                if (visual != null && visual.transform.IsChildOf(transform) && !IsAutoFocusExcludedByManager(visual))
                    lastSelected = visual;
            }
        }

        void ClearCurrentFocusOnDisable()
        {
            if (EventSystem.current == null)
                return;

            GameObject current = EventSystem.current.currentSelectedGameObject;
            if (current == null)
                return;

            // Only a selection inside this subtree is cleared, so focus held by another panel is
            // left alone.
            if (current.transform.IsChildOf(transform))
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        private void Update()
        {
            // Runs before the initialized check so the shared mouse gate is still refreshed.
            UpdateMouseFocusGate();

            if (!initialized)
                return;

            if (EventSystem.current == null)
                return;

            // Children are re-collected every frame so that Selectables added or destroyed at
            // runtime are seen.
            CacheSelectables();
            SanitizeRememberedFocus();

            bool hasValidFocus = HasValidFocusInManager();

            if (hasValidFocus)
            {
                lostFocusFrameCount = 0;

                Selectable current = GetCurrentSelectedSelectable();
                // Excluded Selectables can hold focus and be shown as visually selected, but they
                // are not remembered.
                if (!IsAutoFocusExcludedByManager(current))
                    lastSelected = current;

                SetVisualSelectedObject(current.gameObject);
            }
            else
            {
                if (watchFocusInUpdate)
                {
                    // When a dialog is open and this manager is not inside one, the counter is
                    // held at zero so that focus is not pulled away from the dialog.
                    if (Dialog.IsAnyDialogOpen && !IsInsideDialog())
                    {
                        lostFocusFrameCount = 0;
                    }
                    else
                    {
                        lostFocusFrameCount++;

                        // With a delay of 3, the restore runs on the third consecutive unfocused
                        // frame. If no target is found, the counter keeps rising and a restore is
                        // attempted every frame after that.
                        if (lostFocusFrameCount >= Mathf.Max(1, focusRestoreDelayFrame))
                        {
                            if (RestoreFocusToTarget(ResolveInPlaceRestoreTarget()))
                                lostFocusFrameCount = 0;
                        }
                    }
                }
            }

            HandleHorizontalEdgeNavigation();
        }

        /// <summary>
        /// Starts a clean reselect two frames later, for use after the contents have been rebuilt;
        /// it cancels any enable restore in progress.
        /// </summary>
        public void ForceReselectNextFrame()
        {
            if (!isActiveAndEnabled)
                return;

            StopAllRunningCoroutinesForFocus();
            enableRestoreCoroutine = StartCoroutine(CoForceReselectNextFrame());
        }

        System.Collections.IEnumerator CoForceReselectNextFrame()
        {
            yield return null;
            yield return null;

            // Layout is forced up to date so that the hierarchy and geometry are settled before
            // the first usable child is chosen.
            Canvas.ForceUpdateCanvases();

            CacheSelectables();

            // All remembered focus is dropped, so the result is always the first usable child and
            // never a saved target.
            explicitRememberedSelectableForNextEnable = null;
            explicitRememberedSelectableDebug = null;
            lastSelected = null;

            ClearCurrentSelectionForce();

            Selectable target = FindFirstInteractableSelectable();
            if (target != null)
            {
                SelectNow(target);
                SetVisualSelectedObject(target.gameObject);
                ForceRefreshManagedVisual(target);
            }

            enableRestoreCoroutine = null;
        }

        /// <summary>
        /// Restores focus at once through the same priority order as enabling: one-shot target,
        /// lastSelected, initial fields, then first usable child.
        /// </summary>
        public void ForceReselect()
        {
            CacheSelectables();
            SanitizeRememberedFocus();
            RestoreFocusImmediately();
        }

        /// <summary>
        /// Keeps the current selection when it lies in this subtree and only refreshes its visuals;
        /// otherwise it falls back to a full restore.
        /// </summary>
        public void ForceRefresh()
        {
            CacheSelectables();
            SanitizeRememberedFocus();

            Selectable current = GetCurrentSelectedSelectable();
            if (IsSelectableValid(current) && current.transform.IsChildOf(transform))
            {
                if (!IsAutoFocusExcludedByManager(current))
                    lastSelected = current;

                SetVisualSelectedObject(current.gameObject);
                ForceRefreshManagedVisual(current);
                return;
            }

            RestoreFocusImmediately();
        }

        /// <summary>
        /// Objects outside this subtree are ignored. No validity or exclusion check is made here,
        /// unlike in RememberCurrentFocus.
        /// </summary>
        public void RememberFocus(Selectable selectable)
        {
            if (selectable != null && selectable.transform.IsChildOf(transform))
            {
                lastSelected = selectable;
            }
        }

        /// <summary>
        /// Also overwrites lastSelected, so the target is used even if the one-shot slot is cleared
        /// before the next enable.
        /// </summary>
        public void RememberFocusForNextEnable(Selectable selectable)
        {
            if (selectable == null)
                return;

            if (!selectable.transform.IsChildOf(transform))
                return;

            explicitRememberedSelectableForNextEnable = selectable;
            explicitRememberedSelectableDebug = selectable;
            lastSelected = selectable;
        }

        public void ClearRememberedFocusForNextEnable()
        {
            explicitRememberedSelectableForNextEnable = null;
            explicitRememberedSelectableDebug = null;
        }

        /// <summary>
        /// Sanitizes first, so a target that has been destroyed or moved out of this subtree comes
        /// back as null.
        /// </summary>
        public Selectable GetRememberedSelectable()
        {
            SanitizeRememberedFocus();

            if (lastSelected != null && lastSelected.transform.IsChildOf(transform))
                return lastSelected;

            return null;
        }

        public void FocusSelectable(Selectable selectable)
        {
            if (selectable == null)
                return;

            if (!selectable.transform.IsChildOf(transform))
                return;

            SelectNow(selectable);
        }

        /// <summary>
        /// A target without a Selectable is selected directly and set as the visual object here. A
        /// Selectable target goes through SelectNow, and its visual is updated by the next Update.
        /// </summary>
        public void FocusGameObject(GameObject target)
        {
            if (target == null)
                return;

            if (EventSystem.current == null)
                return;

            if (!target.activeInHierarchy)
                return;

            if (!target.transform.IsChildOf(transform))
                return;

            Selectable selectable = target.GetComponent<Selectable>();
            if (selectable != null)
            {
                SelectNow(selectable);
                return;
            }

            SelectGameObject(target);
            SetVisualSelectedObject(target);
        }

        public void ForceSetVisualSelectedObject(GameObject target)
        {
            // Null is accepted and clears the visual object; only a non-null object outside this
            // subtree is rejected.
            if (target != null && !target.transform.IsChildOf(transform))
                return;

            SetVisualSelectedObject(target);
        }

        public void NotifyHorizontalEdge(int direction)
        {
            if (!sendEdgeNavigationEvent)
                return;

            // Only -1 (left) and 1 (right) are forwarded to listeners.
            if (direction != -1 && direction != 1)
                return;

            onNavigateHorizontalEdge?.Invoke(direction);
        }

        /// <summary>
        /// Focus counts as valid only when the selected object has a Selectable that is active,
        /// enabled, interactable and navigable, and it lies under this transform.
        /// </summary>
        bool HasValidFocusInManager()
        {
            Selectable current = GetCurrentSelectedSelectable();

            if (!IsSelectableValid(current))
                return false;

            if (!current.transform.IsChildOf(transform))
                return false;

            return true;
        }

        /// <summary>
        /// When a one-shot or remembered target exists but is invalid, this returns null instead of
        /// falling back, so the enable coroutine waits for it. Only an excluded lastSelected sends
        /// control straight to the fallback.
        /// </summary>
        Selectable ResolveBestFocusTarget()
        {
            SanitizeRememberedFocus();

            if (FocusLastSelected)
            {
                if (explicitRememberedSelectableForNextEnable != null && explicitRememberedSelectableForNextEnable.transform.IsChildOf(transform))
                {
                    if (IsSelectableValid(explicitRememberedSelectableForNextEnable))
                        return explicitRememberedSelectableForNextEnable;

                    return null;
                }

                if (lastSelected != null && lastSelected.transform.IsChildOf(transform))
                {
                    if (IsAutoFocusExcludedByManager(lastSelected))
                        return ResolveFallbackFocusTarget();

                    if (IsSelectableValid(lastSelected))
                        return lastSelected;

                    return null;
                }
            }

            return ResolveFallbackFocusTarget();
        }

        /// <summary>
        /// The primary initial group is tried, then the sub group, then, since
        /// fallbackToAnyInteractable is always true, the first usable child.
        /// </summary>
        Selectable ResolveFallbackFocusTarget()
        {
            Selectable resolved = GetResolvedInitialSelectable();
            if (IsSelectableValid(resolved))
                return resolved;

            if (fallbackToAnyInteractable)
                return FindFirstInteractableSelectable();

            return null;
        }

        void BeginSuppressAutoFocusSe()
        {
            ButtonManager.BeginSuppressAllSe();
            GalleryManager.BeginSuppressAllSe();
        }

        /// <summary>
        /// The two Begin calls are undone in reverse order.
        /// </summary>
        void EndSuppressAutoFocusSe()
        {
            GalleryManager.EndSuppressAllSe();
            ButtonManager.EndSuppressAllSe();
        }

        bool RestoreFocusImmediately()
        {
            return RestoreFocusToTarget(ResolveBestFocusTarget());
        }

        /// <summary>
        /// Returns true once the target passes the null and subtree checks, and records it as
        /// lastSelected. Validity is left to the resolver that picked it.
        /// </summary>
        bool RestoreFocusToTarget(Selectable target)
        {
            if (EventSystem.current == null)
                return false;

            if (target == null)
                return false;

            if (!target.transform.IsChildOf(transform))
                return false;

            BeginSuppressAutoFocusSe();
            try
            {
                SelectGameObject(target.gameObject);
                lastSelected = target;
                SetVisualSelectedObject(target.gameObject);
                ForceRefreshManagedVisual(target);
                return true;
            }
            finally
            {
                EndSuppressAutoFocusSe();
            }
        }

        /// <summary>
        /// Used by Update's watch. Unlike ResolveBestFocusTarget, an invalid remembered target
        /// falls through to the fallback here, so the watch does not stall on it.
        /// </summary>
        Selectable ResolveInPlaceRestoreTarget()
        {
            SanitizeRememberedFocus();

            if (explicitRememberedSelectableForNextEnable != null && explicitRememberedSelectableForNextEnable.transform.IsChildOf(transform) && IsSelectableValid(explicitRememberedSelectableForNextEnable))
                return explicitRememberedSelectableForNextEnable;

            if (lastSelected != null && lastSelected.transform.IsChildOf(transform) && !IsAutoFocusExcludedByManager(lastSelected) && IsSelectableValid(lastSelected))
                return lastSelected;

            return ResolveFallbackFocusTarget();
        }

        /// <summary>
        /// Requires an active, interactable target. It also records the target as lastSelected
        /// without checking exclusion.
        /// </summary>
        void SelectNow(Selectable target)
        {
            if (target == null)
                return;

            GameObject go = target.gameObject;
            if (EventSystem.current == null)
                return;

            if (!go.activeInHierarchy)
                return;

            if (!target.IsInteractable())
                return;

            ButtonManager.BeginSuppressProgrammaticSelectSe();
            try
            {
                // Clearing first means that reselecting the object that is already selected still
                // goes through a deselect and a select.
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(go);
            }
            finally
            {
                ButtonManager.EndSuppressProgrammaticSelectSe();
            }
            lastSelected = target;
        }

        /// <summary>
        /// Unlike SelectNow, this does not check interactability and does not touch lastSelected.
        /// </summary>
        void SelectGameObject(GameObject target)
        {
            if (EventSystem.current == null)
                return;

            if (target == null)
                return;

            if (!target.activeInHierarchy)
                return;

            ButtonManager.BeginSuppressProgrammaticSelectSe();
            try
            {
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(target);
            }
            finally
            {
                ButtonManager.EndSuppressProgrammaticSelectSe();
            }
        }

        UguiPageHorizontalInput GetCachedPageHorizontalInput()
        {
            if (!pageHorizontalInputChecked)
            {
                cachedPageHorizontalInput = GetComponent<UguiPageHorizontalInput>();
                pageHorizontalInputChecked = true;
            }

            return cachedPageHorizontalInput;
        }

        /// <summary>
        /// Edge events fire when a fresh left or right press has no neighbour in that direction, or
        /// when this subtree has nothing valid to select at all. Each event locks further edge
        /// events for 8 frames: an event at frame 100 blocks frames 101 to 108.
        /// </summary>
        void HandleHorizontalEdgeNavigation()
        {
            if (!sendEdgeNavigationEvent)
                return;

            if (EventSystem.current == null)
                return;

            if (Time.frameCount <= horizontalEdgeLockUntilFrame)
                return;

            UguiPageHorizontalInput pageInput = GetCachedPageHorizontalInput();
            // While the page input component reports that it can process input, horizontal input
            // is left to it.
            if (pageInput != null && pageInput.CanProcess())
                return;

            // This call is skipped on locked or deferred frames, so the stored stick value is only
            // updated on frames that reach it.
            int moveDirection = GetHorizontalMoveDown();
            if (moveDirection == 0)
                return;

            CacheSelectables();

            Selectable current = GetCurrentSelectedSelectable();
            if (!IsSelectableValid(current) || !current.transform.IsChildOf(transform))
            {
                // When the selection lies outside this subtree, an event is raised only if no
                // child is valid, so an empty page can still pass input on.
                if (!HasAnyValidSelectableInManager())
                {
                    NotifyHorizontalEdge(moveDirection);
                    horizontalEdgeLockUntilFrame = Time.frameCount + Mathf.Max(1, horizontalEdgeInputLockFrames);
                }
                return;
            }

            Navigation nav = current.navigation;
            // Under modes such as None or the single-axis modes, no edge is reported.
            if (nav.mode != Navigation.Mode.Automatic && nav.mode != Navigation.Mode.Explicit)
                return;

            Selectable explicitTarget = (moveDirection > 0)
                ? current.FindSelectableOnRight()
                : current.FindSelectableOnLeft();

            // A neighbour exists, so the EventSystem's normal navigation handles the move.
            if (explicitTarget != null)
                return;

            NotifyHorizontalEdge(moveDirection);
            horizontalEdgeLockUntilFrame = Time.frameCount + Mathf.Max(1, horizontalEdgeInputLockFrames);
        }

        /// <summary>
        /// Returns -1, 1 or 0 for a newly pressed left or right this frame, from arrow keys, A/D,
        /// the d-pad or the left stick. The stick counts only when it crosses ±0.5: going from 0.3
        /// to 0.6 gives right, going from 0.6 to 0.8 gives nothing. Left and right pressed together
        /// give 0.
        /// </summary>
        int GetHorizontalMoveDown()
        {
            bool pressedLeft = false;
            bool pressedRight = false;
            float axisX = 0f;

            if (Keyboard.current != null)
            {
                if (Keyboard.current.leftArrowKey.wasPressedThisFrame || Keyboard.current.aKey.wasPressedThisFrame)
                    pressedLeft = true;

                if (Keyboard.current.rightArrowKey.wasPressedThisFrame || Keyboard.current.dKey.wasPressedThisFrame)
                    pressedRight = true;
            }

            if (Gamepad.current != null)
            {
                if (Gamepad.current.dpad.left.wasPressedThisFrame)
                    pressedLeft = true;

                if (Gamepad.current.dpad.right.wasPressedThisFrame)
                    pressedRight = true;

                // When no gamepad is present, axisX stays 0, which also resets the crossing state.
                axisX = Gamepad.current.leftStick.ReadValue().x;
            }

            if (axisX <= -0.5f && lastHorizontalAxisValue > -0.5f)
                pressedLeft = true;

            if (axisX >= 0.5f && lastHorizontalAxisValue < 0.5f)
                pressedRight = true;

            lastHorizontalAxisValue = axisX;

            if (pressedLeft && !pressedRight)
                return -1;

            if (pressedRight && !pressedLeft)
                return 1;

            return 0;
        }

        void CacheSelectables()
        {
            cachedSelectables.Clear();
            // Passing true includes inactive children, and the list is reused so that no new one
            // is allocated each frame.
            GetComponentsInChildren(true, cachedSelectables);
        }

        void SyncVisualSelectedObjectImmediate()
        {
            if (EventSystem.current == null)
            {
                SetVisualSelectedObject(null);
                return;
            }

            GameObject current = EventSystem.current.currentSelectedGameObject;
            if (current != null && current.transform.IsChildOf(transform))
            {
                SetVisualSelectedObject(current);
                return;
            }

            SetVisualSelectedObject(null);
        }

        /// <summary>
        /// Drops remembered references that are destroyed or no longer under this transform, for
        /// example after being moved to another parent.
        /// </summary>
        void SanitizeRememberedFocus()
        {
            if (lastSelected != null)
            {
                if (lastSelected.transform == null || !lastSelected.transform.IsChildOf(transform))
                    lastSelected = null;
            }

            if (explicitRememberedSelectableForNextEnable != null)
            {
                if (explicitRememberedSelectableForNextEnable.transform == null || !explicitRememberedSelectableForNextEnable.transform.IsChildOf(transform))
                {
                    explicitRememberedSelectableForNextEnable = null;
                    explicitRememberedSelectableDebug = null;
                }
            }

            if (VisualSelectedObject != null && !VisualSelectedObject.transform.IsChildOf(transform))
                SetVisualSelectedObject(null);
        }

        /// <summary>
        /// Every call also refreshes the manager components on the target, and Update calls this on
        /// each frame that has focus.
        /// </summary>
        void SetVisualSelectedObject(GameObject target)
        {
            VisualSelectedObject = target;
            visualSelectedObjectDebug = target;
            RefreshManagedVisualByGameObject(target);
        }

        /// <summary>
        /// Falls back to the sub group only when the primary pick is invalid.
        /// </summary>
        Selectable GetResolvedInitialSelectable()
        {
            Selectable primary = GetPrimaryInitialSelectable();
            if (IsSelectableValid(primary))
                return primary;

            Selectable secondary = GetSubInitialSelectable();
            if (IsSelectableValid(secondary))
                return secondary;

            return null;
        }

        /// <summary>
        /// The first assigned field wins even when it is invalid. In that case the caller moves on
        /// to the sub group, not to the next field here.
        /// </summary>
        Selectable GetPrimaryInitialSelectable()
        {
            if (initialSelectable != null)
                return initialSelectable;

            if (initialButton != null)
                return initialButton;

            if (initialToggle != null)
                return initialToggle;

            return null;
        }

        Selectable GetSubInitialSelectable()
        {
            if (initialSelectableSub != null)
                return initialSelectableSub;

            if (initialButtonSub != null)
                return initialButtonSub;

            if (initialToggleSub != null)
                return initialToggleSub;

            return null;
        }

        Selectable GetCurrentSelectedSelectable()
        {
            if (EventSystem.current == null)
                return null;

            GameObject go = EventSystem.current.currentSelectedGameObject;
            if (go == null)
                return null;

            return go.GetComponent<Selectable>();
        }

        /// <summary>
        /// Returns the first child in hierarchy order that is valid and not excluded. The list is
        /// as fresh as the last CacheSelectables call.
        /// </summary>
        Selectable FindFirstInteractableSelectable()
        {
            foreach (var s in cachedSelectables)
            {
                if (s != null && s.transform.IsChildOf(transform) && IsSelectableValid(s) && !IsAutoFocusExcludedByManager(s))
                    return s;
            }

            return null;
        }

        /// <summary>
        /// A Selectable is excluded when any one of the three attached manager components reports
        /// IsFocusTarget as false.
        /// </summary>
        bool IsAutoFocusExcludedByManager(Selectable selectable)
        {
            if (selectable == null)
                return false;

            ButtonManager buttonManager = selectable.GetComponent<ButtonManager>();
            if (buttonManager != null && !buttonManager.IsFocusTarget)
                return true;

            ToggleManager toggleManager = selectable.GetComponent<ToggleManager>();
            if (toggleManager != null && !toggleManager.IsFocusTarget)
                return true;

            SelectableManager selectableManager = selectable.GetComponent<SelectableManager>();
            if (selectableManager != null && !selectableManager.IsFocusTarget)
                return true;

            return false;
        }

        /// <summary>
        /// Unlike FindFirstInteractableSelectable, this ignores exclusion, so an excluded but
        /// usable child still blocks the empty-page edge event.
        /// </summary>
        bool HasAnyValidSelectableInManager()
        {
            foreach (var s in cachedSelectables)
            {
                if (s != null && s.transform.IsChildOf(transform) && IsSelectableValid(s))
                    return true;
            }

            return false;
        }

        bool IsSelectableValid(Selectable selectable)
        {
            if (selectable == null)
                return false;

            if (!selectable.isActiveAndEnabled)
                return false;

            if (!selectable.gameObject.activeInHierarchy)
                return false;

            if (!selectable.interactable)
                return false;

            if (excludeNavigationNoneFromAutoFocus && selectable.navigation.mode == Navigation.Mode.None)
                return false;

            return true;
        }

        /// <summary>
        /// The parent Dialog is looked up once, including inactive parents, and cached for the life
        /// of the component, so a later reparent is not seen.
        /// </summary>
        bool IsInsideDialog()
        {
            if (!parentDialogChecked)
            {
                cachedParentDialog = GetComponentInParent<Dialog>(true);
                parentDialogChecked = true;
            }

            return cachedParentDialog != null;
        }

        void StopAllRunningCoroutinesForFocus()
        {
            if (enableRestoreCoroutine != null)
            {
                StopCoroutine(enableRestoreCoroutine);
                enableRestoreCoroutine = null;
            }
        }

        void ForceRefreshManagedVisual(Selectable selectable)
        {
            if (selectable == null)
                return;

            ButtonManager buttonManager = selectable.GetComponent<ButtonManager>();
            if (buttonManager != null)
                buttonManager.ForceRefresh();

            SelectableManager selectableManager = selectable.GetComponent<SelectableManager>();
            if (selectableManager != null)
                selectableManager.ForceRefresh();
        }

        /// <summary>
        /// For an object without a Selectable, its manager components are refreshed directly.
        /// </summary>
        void RefreshManagedVisualByGameObject(GameObject go)
        {
            if (go == null) return;

            Selectable selectable = go.GetComponent<Selectable>();
            if (selectable != null)
            {
                ForceRefreshManagedVisual(selectable);
                return;
            }

            ButtonManager buttonManager = go.GetComponent<ButtonManager>();
            if (buttonManager != null)
                buttonManager.ForceRefresh();

            SelectableManager selectableManager = go.GetComponent<SelectableManager>();
            if (selectableManager != null)
                selectableManager.ForceRefresh();
        }

        /// <summary>
        /// Records the current selection only when it is inside this subtree, valid and not
        /// excluded; anything else leaves lastSelected unchanged.
        /// </summary>
        public void RememberCurrentFocus()
        {
            Selectable current = GetCurrentSelectedSelectable();

            if (current == null)
                return;

            if (!current.transform.IsChildOf(transform))
                return;

            if (!IsSelectableValid(current))
                return;

            if (IsAutoFocusExcludedByManager(current))
                return;

            lastSelected = current;
        }

        /// <summary>
        /// Enter, Space, gamepad south and gamepad east all count as submit.
        /// </summary>
        public bool IsSubmitPressedThisFrame()
        {
            if (Keyboard.current != null &&
                Keyboard.current.enterKey.wasPressedThisFrame)
            {
                return true;
            }

            if (Keyboard.current != null &&
                Keyboard.current.spaceKey.wasPressedThisFrame)
            {
                return true;
            }

            if (Gamepad.current != null &&
                Gamepad.current.buttonSouth.wasPressedThisFrame)
            {
                return true;
            }

            if (Gamepad.current != null &&
                Gamepad.current.buttonEast.wasPressedThisFrame)
            {
                return true;
            }

            return false;
        }

        [Header("Mouse Focus")]
        [SerializeField] private bool allowMouseFocusOnlyWhenMouseMoved = true;
        [SerializeField] private float mouseMoveThreshold = 0.01f;
        [SerializeField] private int mouseFocusAllowFramesAfterMove = 2;
        private const bool rememberLastFocus = true;
        private const bool rememberFocusOnDisable = true;
        private const bool keepFocusIfCleared = true;
        private const int restoreRetryFramesOnEnable = 8;
        private const bool delayInitialSelectOneFrame = true;
        private const int horizontalEdgeInputLockFrames = 8;

        /// <summary>
        /// These are static and shared by all instances, and every active instance writes them from
        /// its own Update.
        /// </summary>
        static int mouseFocusAllowedUntilFrame = -1;
        static bool globalMouseFocusAllowed;

        /// <summary>
        /// When gating is off, mouse focus is allowed up to the current frame, and this is renewed
        /// every frame. When gating is on, a movement of at least the threshold opens a window:
        /// with the defaults, a move at frame 50 allows mouse focus through frame 52. A delta of
        /// (0.005, 0.005) has a squared length of 0.00005, below 0.0001, so it does not count.
        /// </summary>
        void UpdateMouseFocusGate()
        {
            if (!allowMouseFocusOnlyWhenMouseMoved)
            {
                globalMouseFocusAllowed = true;
                mouseFocusAllowedUntilFrame = Time.frameCount;
                return;
            }

            if (Mouse.current == null)
                return;

            Vector2 delta = Mouse.current.delta.ReadValue();

            if (delta.sqrMagnitude >= mouseMoveThreshold * mouseMoveThreshold)
            {
                globalMouseFocusAllowed = true;
                mouseFocusAllowedUntilFrame = Time.frameCount + Mathf.Max(0, mouseFocusAllowFramesAfterMove);
            }
        }

        /// <summary>
        /// True only inside the window set by the most recent qualifying mouse movement among all
        /// instances.
        /// </summary>
        public static bool CanAcceptMouseFocus
        {
            get
            {
                if (!globalMouseFocusAllowed)
                    return false;

                return Time.frameCount <= mouseFocusAllowedUntilFrame;
            }
        }
    }
}
