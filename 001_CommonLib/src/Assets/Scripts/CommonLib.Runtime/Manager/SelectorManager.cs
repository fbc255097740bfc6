/*
 * Drives a left/right option selector on a Unity UI. It holds a list of text and/or sprite options
 * and shows the selected one in a "current" text/image pair, while a second "new" pair slides and
 * cross-fades in the next one. Arrow-graphic clicks (wired through SelectorArrow in Awake),
 * left/right keys while the focus target is selected, or direct calls reach Previous and Next.
 * Those pick a target index and either commit it at once or start move-and-fade tweens whose
 * completion commits currentIndex. Settled changes share one refresh sequence: copy the option
 * into the current view, mirror it into the new view, reset positions and alpha, and update the
 * "n/total" indicator, while isAnimating blocks further steps until a slide finishes.
 */
using System.Collections;
using System.Collections.Generic;
using CommonLib.Animator;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace CommonLib.Manager
{
    using EventSystem = UnityEngine.EventSystems.EventSystem;

    /// <summary>
    /// Options are indexed from zero; currentIndex is the committed selection and newIndex the
    /// target shown while a slide runs, and the two are equal whenever no slide is in progress.
    /// </summary>
    [DisallowMultipleComponent]
    public class SelectorManager : MonoBehaviour
    {
        /// <summary>
        /// Plain Graphics rather than Buttons: Awake forces raycastTarget on and attaches a
        /// SelectorArrow bound to this selector with the matching direction.
        /// </summary>
        [Header("Click Areas (Button不要)")]
        [SerializeField] private Graphic clickPrevious;
        [SerializeField] private Graphic clickNext;

        /// <summary>
        /// Two overlapping view pairs: the Current text/image shows the committed option, and the
        /// New pair is loaded with the target option and slid in over it; at rest New sits at alpha
        /// 0 and mirrors the current option.
        /// </summary>
        [Header("Display")]
        [SerializeField] private Image imageNew;
        [SerializeField] private Image imageCurrent;
        [SerializeField] private TextMeshProUGUI textNew;
        [SerializeField] private TextMeshProUGUI textCurrent;

        [Header("Options")]
        [SerializeField] private bool loop;
        /// <summary>
        /// The indicator is shown and updated only when this is set and indicator is assigned;
        /// indicatorRect may be a separate object and is toggled along with it.
        /// </summary>
        [SerializeField] private bool hasIndicator = false;
        [SerializeField] private TextMeshProUGUI indicator;
        [SerializeField] private RectTransform indicatorRect;
        /// <summary>
        /// Applied in Start, clamped into the option range, without raising onValueChanged.
        /// </summary>
        [SerializeField] private int startIndex = 0;

        [Header("Animation")]
        [SerializeField] private bool useTweenAnimation = true;
        [SerializeField] private float duration = 0.25f;
        /// <summary>
        /// Horizontal offset in anchored-position units: outgoing views move this far away while
        /// incoming views start this far away on the opposite side.
        /// </summary>
        [SerializeField] private float slideDistance = 60f;
        [SerializeField] private SimpleTween.SimpleTweenEase ease = SimpleTween.SimpleTweenEase.OutCubic;
        [SerializeField] private bool ignoreTimeScale = true;

        [Header("Focus / Input")]
        [Tooltip("この Selector の操作中とみなすフォーカス対象。通常は親行の Button / Selectable を指定")]
        [SerializeField] private Selectable focusTarget;
        [Tooltip("クリック後に親フォーカスへ戻す")]
        [SerializeField] private bool restoreFocusAfterClick = true;
        [Tooltip("focusTarget にフォーカス中、左右キーで切り替え")]
        [SerializeField] private bool enableKeyboardLeftRight = true;
        [Tooltip("A / D キーでも左右切り替え")]
        [SerializeField] private bool useADKey = false;
        [Tooltip("親フォーカスへ戻すタイミングを EndOfFrame にする")]
        [SerializeField] private bool restoreFocusAtEndOfFrame = false;

        [SerializeField] private List<OptionItem> options = new List<OptionItem>();

        /// <summary>
        /// Raised with the committed index once a change settles: at once without animation,
        /// otherwise after every started tween has reported done. SetIndexWithoutNotify,
        /// StartIndex, AddOptions and ClearOptions never raise it.
        /// </summary>
        [SerializeField] private SelectorEvent onValueChanged = new SelectorEvent();

        /// <summary>
        /// Exposes the live list, not a copy; after editing it directly, RefreshAll re-clamps the
        /// index and redraws the views.
        /// </summary>
        public List<OptionItem> Options => options;
        public SelectorEvent OnValueChanged => onValueChanged;

        /// <summary>
        /// Setting clamps, cancels any running slide, applies immediately and then raises
        /// onValueChanged even if the value is unchanged; with 5 options, 9 selects 4 and -2
        /// selects 0. With no options it resets to 0 and raises nothing.
        /// </summary>
        public int CurrentIndex
        {
            get => currentIndex;
            set
            {
                if (options == null || options.Count == 0)
                {
                    currentIndex = 0;
                    newIndex = 0;
                    RefreshVisualEmpty();
                    RefreshIndicator(currentIndex);
                    return;
                }

                int safe = Mathf.Clamp(value, 0, options.Count - 1);
                SetCurrentOptionsImmediate(safe);
                onValueChanged.Invoke(currentIndex);
            }
        }
        /// <summary>
        /// Stores the raw value and, when options exist, jumps there at once (clamped) without
        /// notifying; Start reads it too, so a value set before Start takes effect then.
        /// </summary>
        public int StartIndex
        {
            get => startIndex;
            set
            {
                startIndex = value;
                if (options != null && options.Count > 0)
                {
                    SetCurrentOptionsImmediate(Mathf.Clamp(startIndex, 0, options.Count - 1));
                }
            }
        }

        private int currentIndex = 0;
        private int newIndex = 0;
        /// <summary>
        /// Handles of tweens started by PlayTween, kept so KillAllTweens can stop a slide before an
        /// immediate change, a clear or a disable.
        /// </summary>
        private readonly List<SimpleTween.Handle> runningTweens = new();
        /// <summary>
        /// At most one pending end-of-frame focus restore; a newer request or OnDisable stops the
        /// old one.
        /// </summary>
        private Coroutine restoreFocusCoroutine;
        /// <summary>
        /// True from PlayTween until its completion step or a kill path resets it; Previous, Next
        /// and keyboard input do nothing while it is set.
        /// </summary>
        private bool isAnimating = false;

        /// <summary>
        /// Filled by CacheRectsAndBasePositions; null when the matching view is unassigned, which
        /// makes the move and reset steps skip that view.
        /// </summary>
        private RectTransform textCurrentRect;
        private RectTransform textNewRect;
        private RectTransform imageCurrentRect;
        private RectTransform imageNewRect;

        /// <summary>
        /// Rest positions read from the layout; each slide offsets from and returns to these, and
        /// ResetVisualPositions snaps back to them.
        /// </summary>
        private Vector2 textCurrentBasePos;
        private Vector2 textNewBasePos;
        private Vector2 imageCurrentBasePos;
        private Vector2 imageNewBasePos;

        /// <summary>
        /// Editor reset hook: fills unassigned references from children found by exact name,
        /// leaving a field null when the child or component is missing. ItemCurrent and ItemNew are
        /// each searched for both a text and an image component, so one child can supply either.
        /// </summary>
        private void Reset()
        {
            if (clickPrevious == null)
            {
                Transform t = transform.Find("ButtonPrevious");
                if (t != null) clickPrevious = t.GetComponent<Graphic>();
            }

            if (clickNext == null)
            {
                Transform t = transform.Find("ButtonNext");
                if (t != null) clickNext = t.GetComponent<Graphic>();
            }

            if (textCurrent == null)
            {
                Transform t = transform.Find("ItemCurrent");
                if (t != null) textCurrent = t.GetComponent<TextMeshProUGUI>();
            }

            if (textNew == null)
            {
                Transform t = transform.Find("ItemNew");
                if (t != null) textNew = t.GetComponent<TextMeshProUGUI>();
            }

            if (imageCurrent == null)
            {
                Transform t = transform.Find("ItemCurrent");
                if (t != null) imageCurrent = t.GetComponent<Image>();
            }

            if (imageNew == null)
            {
                Transform t = transform.Find("ItemNew");
                if (t != null) imageNew = t.GetComponent<Image>();
            }

            if (indicator == null)
            {
                Transform t = transform.Find("Indicator");
                if (t != null) indicator = t.GetComponent<TextMeshProUGUI>();
            }

            if (indicatorRect == null && indicator != null)
                indicatorRect = indicator.rectTransform;

            AutoAssignFocusTargetIfNeeded();
        }

        /// <summary>
        /// Awake runs before OnEnable, so rects and base positions exist before RefreshAll first
        /// uses them; arrow wiring happens once, here.
        /// </summary>
        private void Awake()
        {
            AutoAssignFocusTargetIfNeeded();

            if (indicatorRect == null && indicator != null)
                indicatorRect = indicator.rectTransform;

            CacheRectsAndBasePositions();
            RefreshIndicatorVisibility();
            EnsureArrowClick(clickPrevious, SelectorArrow.ArrowType.Previous);
            EnsureArrowClick(clickNext, SelectorArrow.ArrowType.Next);
        }

        /// <summary>
        /// RefreshAll re-caches base positions, so the views need to be at rest when this runs.
        /// </summary>
        private void OnEnable()
        {
            RefreshAll();
        }

        /// <summary>
        /// Stops a pending focus restore and any running tweens before the object goes inactive.
        /// </summary>
        private void OnDisable()
        {
            if (restoreFocusCoroutine != null)
            {
                StopCoroutine(restoreFocusCoroutine);
                restoreFocusCoroutine = null;
            }

            KillAllTweens();
            // A half-finished slide leaves views offset; returning them to base stops the next
            // OnEnable's RefreshAll from caching those offsets as rest positions.
            if (isAnimating)
                ResetVisualPositions();
            isAnimating = false;
        }

        /// <summary>
        /// Runs after OnEnable's RefreshAll, so the first shown option becomes startIndex instead
        /// of the default 0; no event is raised.
        /// </summary>
        private void Start()
        {
            if (options != null && options.Count > 0)
            {
                int safe = Mathf.Clamp(startIndex, 0, options.Count - 1);
                SetCurrentOptionsImmediate(safe);
            }
            else
            {
                RefreshVisualEmpty();
                RefreshIndicator(currentIndex);
            }
        }

        /// <summary>
        /// Keyboard stepping acts only when focusTarget is the EventSystem's selected object, the
        /// list is non-empty and no slide is running. Keyboard.current is null with no keyboard,
        /// leaving both flags false; if left and right arrive in the same frame, only Previous
        /// runs.
        /// </summary>
        private void Update()
        {
            if (!enableKeyboardLeftRight)
                return;

            if (!IsFocusTargetSelected())
                return;

            if (options == null || options.Count <= 0)
                return;

            if (isAnimating)
                return;

            var keyboard = Keyboard.current;

            bool left = keyboard != null &&
                        (keyboard.leftArrowKey.wasPressedThisFrame ||
                         (useADKey && keyboard.aKey.wasPressedThisFrame));

            bool right = keyboard != null &&
                         (keyboard.rightArrowKey.wasPressedThisFrame ||
                          (useADKey && keyboard.dKey.wasPressedThisFrame));

            if (left)
            {
                Previous();
                return;
            }

            if (right)
            {
                Next();
                return;
            }
        }

        /// <summary>
        /// At the first option without loop there is no target, so nothing changes but focus is
        /// still handed back to focusTarget.
        /// </summary>
        public void Previous()
        {
            if (isAnimating) return;

            if (!TryGetTargetIndex(false, out int targetIndex))
            {
                RestoreFocusIfNeeded();
                return;
            }

            ChangeTo(targetIndex, false);
        }

        /// <summary>
        /// Mirror of Previous: with 3 options at index 2, it targets 0 when loop is on, and with
        /// loop off it only restores focus.
        /// </summary>
        public void Next()
        {
            if (isAnimating) return;

            if (!TryGetTargetIndex(true, out int targetIndex))
            {
                RestoreFocusIfNeeded();
                return;
            }

            ChangeTo(targetIndex, true);
        }

        /// <summary>
        /// Appends and keeps the current index, so the selection stays put; if the list was empty,
        /// index 0 becomes selected.
        /// </summary>
        public void AddOptions(List<OptionItem> optionList)
        {
            if (optionList == null) return;

            options.AddRange(optionList);
            ClampAndRefreshAfterOptionChange();
        }

        /// <summary>
        /// Each string becomes a text-only option with no sprite, so the image views are hidden
        /// while it is shown.
        /// </summary>
        public void AddOptions(List<string> optionList)
        {
            if (optionList == null) return;

            for (int i = 0; i < optionList.Count; i++)
                options.Add(new OptionItem(optionList[i]));

            ClampAndRefreshAfterOptionChange();
        }

        /// <summary>
        /// Each sprite becomes an option whose text stays at OptionItem's default "option", which
        /// still appears in any assigned text view.
        /// </summary>
        public void AddOptions(List<Sprite> optionList)
        {
            if (optionList == null) return;

            for (int i = 0; i < optionList.Count; i++)
                options.Add(new OptionItem(optionList[i]));

            ClampAndRefreshAfterOptionChange();
        }

        /// <summary>
        /// Stops tweens and clears isAnimating first, then blanks the views and shows 0/0 on the
        /// indicator; listeners are not notified.
        /// </summary>
        public void ClearOptions()
        {
            KillAllTweens();
            isAnimating = false;

            options.Clear();
            currentIndex = 0;
            newIndex = 0;

            RefreshVisualEmpty();
            RefreshIndicator(currentIndex);
        }

        /// <summary>
        /// Same clamping and immediate apply as the CurrentIndex setter without the onValueChanged
        /// call, for syncing the view to an outside value without triggering listeners.
        /// </summary>
        public void SetIndexWithoutNotify(int index)
        {
            if (options == null || options.Count == 0)
            {
                currentIndex = 0;
                newIndex = 0;
                RefreshVisualEmpty();
                RefreshIndicator(currentIndex);
                return;
            }

            int safe = Mathf.Clamp(index, 0, options.Count - 1);
            SetCurrentOptionsImmediate(safe);
        }

        /// <summary>
        /// Re-reads base positions and indicator visibility, clamps the index into the current list
        /// and redraws both view pairs at rest; unlike SetCurrentOptionsImmediate it neither kills
        /// tweens nor clears isAnimating.
        /// </summary>
        public void RefreshAll()
        {
            CacheRectsAndBasePositions();
            RefreshIndicatorVisibility();

            if (options == null || options.Count == 0)
            {
                currentIndex = 0;
                newIndex = 0;
                RefreshVisualEmpty();
                RefreshIndicator(currentIndex);
                return;
            }

            currentIndex = Mathf.Clamp(currentIndex, 0, options.Count - 1);
            newIndex = currentIndex;

            ApplyCurrentOptionToCurrentView();
            ApplyNewOptionToNewView(currentIndex);
            ResetVisualPositionsAndAlpha();
            RefreshIndicator(currentIndex);
        }

        /// <summary>
        /// Selects focusTarget through the current EventSystem and does nothing when either is
        /// missing.
        /// </summary>
        public void RestoreFocusNow()
        {
            if (focusTarget == null)
                return;

            if (EventSystem.current == null)
                return;

            EventSystem.current.SetSelectedGameObject(focusTarget.gameObject);
        }

                /// <summary>
                /// Only fills an unassigned focusTarget, trying this object, then its direct
                /// parent, then the nearest Selectable up the hierarchy; if none exists it stays
                /// null, which turns off keyboard stepping and focus restore.
                /// </summary>
                private void AutoAssignFocusTargetIfNeeded()
        {
            if (focusTarget != null)
                return;

            // 1) 自分自身に Selectable がいればそれを使う
            focusTarget = GetComponent<Selectable>();
            if (focusTarget != null)
                return;

            // 2) 直近の親から探す
            if (transform.parent != null)
            {
                focusTarget = transform.parent.GetComponent<Selectable>();
                if (focusTarget != null)
                    return;
            }

            // 3) 親階層まで探す
            focusTarget = GetComponentInParent<Selectable>();
        }

        /// <summary>
        /// Whatever anchoredPosition each view holds when this runs becomes the base that slides
        /// return to, so it must run with the views at rest.
        /// </summary>
        private void CacheRectsAndBasePositions()
        {
            textCurrentRect = textCurrent != null ? textCurrent.rectTransform : null;
            textNewRect = textNew != null ? textNew.rectTransform : null;
            imageCurrentRect = imageCurrent != null ? imageCurrent.rectTransform : null;
            imageNewRect = imageNew != null ? imageNew.rectTransform : null;

            if (textCurrentRect != null) textCurrentBasePos = textCurrentRect.anchoredPosition;
            if (textNewRect != null) textNewBasePos = textNewRect.anchoredPosition;
            if (imageCurrentRect != null) imageCurrentBasePos = imageCurrentRect.anchoredPosition;
            if (imageNewRect != null) imageNewBasePos = imageNewRect.anchoredPosition;
        }

        /// <summary>
        /// Reuses an existing SelectorArrow instead of adding a second one; raycastTarget is forced
        /// on because a Graphic with it off receives no pointer events.
        /// </summary>
        private void EnsureArrowClick(Graphic targetGraphic, SelectorArrow.ArrowType arrowType)
        {
            if (targetGraphic == null)
                return;

            targetGraphic.raycastTarget = true;

            SelectorArrow arrow = targetGraphic.GetComponent<SelectorArrow>();
            if (arrow == null)
                arrow = targetGraphic.gameObject.AddComponent<SelectorArrow>();

            arrow.Set(this, arrowType);
        }

        /// <summary>
        /// Shared by the AddOptions overloads: clamps currentIndex to keep the selection where
        /// possible, then redraws at rest.
        /// </summary>
        private void ClampAndRefreshAfterOptionChange()
        {
            if (options == null || options.Count == 0)
            {
                currentIndex = 0;
                newIndex = 0;
                RefreshVisualEmpty();
                RefreshIndicator(currentIndex);
                return;
            }

            currentIndex = Mathf.Clamp(currentIndex, 0, options.Count - 1);
            newIndex = currentIndex;

            ApplyCurrentOptionToCurrentView();
            ApplyNewOptionToNewView(currentIndex);
            ResetVisualPositionsAndAlpha();
            RefreshIndicator(currentIndex);
        }

        /// <summary>
        /// The single immediate-change path: stops tweens, clears isAnimating, clamps, and leaves
        /// both view pairs showing the same option with New hidden; callers decide whether to
        /// notify.
        /// </summary>
        private void SetCurrentOptionsImmediate(int newCurrentIndex)
        {
            if (options == null || options.Count == 0)
            {
                currentIndex = 0;
                newIndex = 0;
                RefreshVisualEmpty();
                RefreshIndicator(currentIndex);
                return;
            }

            KillAllTweens();
            isAnimating = false;

            currentIndex = Mathf.Clamp(newCurrentIndex, 0, options.Count - 1);
            newIndex = currentIndex;

            ApplyCurrentOptionToCurrentView();
            ApplyNewOptionToNewView(currentIndex);
            ResetVisualPositionsAndAlpha();
            RefreshIndicator(currentIndex);
        }

        /// <summary>
        /// Reads options[currentIndex] without clamping, so the index must already be in range;
        /// each caller clamps first or assigns an index that TryGetTargetIndex produced.
        /// </summary>
        private void ApplyCurrentOptionToCurrentView()
        {
            if (options == null || options.Count == 0)
            {
                RefreshVisualEmpty();
                return;
            }

            var current = options[currentIndex];

            if (textCurrent != null)
                textCurrent.text = current.optionText ?? string.Empty;

            if (imageCurrent != null)
            {
                // An option without a sprite hides the image object entirely rather than showing
                // an empty Image.
                bool hasImage = current.optionImage != null;
                imageCurrent.sprite = hasImage ? current.optionImage : null;
                imageCurrent.gameObject.SetActive(hasImage);
            }
        }

        /// <summary>
        /// Clamps its own argument, so unlike the current-view method it tolerates any index.
        /// </summary>
        private void ApplyNewOptionToNewView(int targetIndex)
        {
            if (options == null || options.Count == 0)
            {
                RefreshVisualEmpty();
                return;
            }

            int safe = Mathf.Clamp(targetIndex, 0, options.Count - 1);
            var next = options[safe];

            if (textNew != null)
                textNew.text = next.optionText ?? string.Empty;

            if (imageNew != null)
            {
                bool hasImage = next.optionImage != null;
                imageNew.sprite = hasImage ? next.optionImage : null;
                imageNew.gameObject.SetActive(hasImage);
            }
        }

        /// <summary>
        /// Blank state: texts emptied, images cleared and hidden, Current pair at alpha 1 and New
        /// at 0 so later options appear correctly, positions at rest, indicator at 0/0.
        /// </summary>
        private void RefreshVisualEmpty()
        {
            if (textCurrent != null) textCurrent.text = string.Empty;
            if (textNew != null) textNew.text = string.Empty;

            if (imageCurrent != null)
            {
                imageCurrent.sprite = null;
                imageCurrent.gameObject.SetActive(false);
            }

            if (imageNew != null)
            {
                imageNew.sprite = null;
                imageNew.gameObject.SetActive(false);
            }

            SetGraphicAlpha(textCurrent, 1f);
            SetGraphicAlpha(textNew, 0f);
            SetGraphicAlpha(imageCurrent, 1f);
            SetGraphicAlpha(imageNew, 0f);

            ResetVisualPositions();

            if (hasIndicator && indicator != null)
                indicator.text = "0/0";
        }

        /// <summary>
        /// Returns false when no step is possible (empty list, or an end reached without loop),
        /// leaving targetIndex at currentIndex. With 4 options and loop on, Previous from 0 yields
        /// 3.
        /// </summary>
        private bool TryGetTargetIndex(bool goNext, out int targetIndex)
        {
            targetIndex = currentIndex;

            if (options == null || options.Count == 0)
                return false;

            if (goNext)
            {
                if (currentIndex >= options.Count - 1)
                {
                    if (!loop) return false;
                    targetIndex = 0;
                }
                else
                {
                    targetIndex = currentIndex + 1;
                }
            }
            else
            {
                if (currentIndex <= 0)
                {
                    if (!loop) return false;
                    targetIndex = options.Count - 1;
                }
                else
                {
                    targetIndex = currentIndex - 1;
                }
            }

            return true;
        }

        /// <summary>
        /// Loads the target into the New views and advances the indicator before any animation, so
        /// the counter shows the target while currentIndex still holds the old value.
        /// </summary>
        private void ChangeTo(int targetIndex, bool goNext)
        {
            newIndex = targetIndex;
            ApplyNewOptionToNewView(newIndex);
            RefreshIndicator(newIndex);

            // Without animation the commit, redraw, event and focus restore all happen here in one
            // step.
            if (!useTweenAnimation || duration <= 0f)
            {
                currentIndex = newIndex;
                ApplyCurrentOptionToCurrentView();
                ApplyNewOptionToNewView(currentIndex);
                ResetVisualPositionsAndAlpha();
                onValueChanged.Invoke(currentIndex);
                RestoreFocusIfNeeded();
                return;
            }

            PlayTween(goNext);
        }

        /// <summary>
        /// With slideDistance 60 and goNext, Current views move from base to base+(60,0) while
        /// fading to 0, and New views start at base+(-60,0) at alpha 0 and move to base while
        /// fading to 1; Previous mirrors the signs.
        /// </summary>
        private void PlayTween(bool goNext)
        {
            KillAllTweens();
            isAnimating = true;

            float currentDir = goNext ? slideDistance : -slideDistance;
            float newDir = goNext ? -slideDistance : slideDistance;

            // Start from rest so offsets are measured from base, and raise the New views so the
            // incoming option draws over the outgoing one.
            ResetVisualPositions();
            BringNewVisualToFront();

            if (textNewRect != null)
                textNewRect.anchoredPosition = textNewBasePos + new Vector2(newDir, 0f);

            if (imageNewRect != null)
                imageNewRect.anchoredPosition = imageNewBasePos + new Vector2(newDir, 0f);

            SetGraphicAlpha(textCurrent, 1f);
            SetGraphicAlpha(textNew, 0f);
            SetGraphicAlpha(imageCurrent, 1f);
            SetGraphicAlpha(imageNew, 0f);

            // Both counters are captured by TryComplete; tweenCount counts view elements, not
            // single tweens, because StartMoveAndFade returns 1 per element and calls back once
            // when both its move and fade are done.
            int completedCount = 0;
            int tweenCount = 0;

            // Runs once per finished element; when all have reported, it commits newIndex, redraws
            // at rest, clears isAnimating and only then notifies listeners and restores focus.
            void TryComplete()
            {
                completedCount++;
                if (completedCount >= tweenCount)
                {
                    currentIndex = newIndex;

                    ApplyCurrentOptionToCurrentView();
                    ApplyNewOptionToNewView(currentIndex);
                    ResetVisualPositionsAndAlpha();
                    RefreshIndicator(currentIndex);

                    isAnimating = false;

                    onValueChanged.Invoke(currentIndex);
                    RestoreFocusIfNeeded();
                }
            }

            tweenCount += StartMoveAndFade(textCurrentRect, textCurrent,
                textCurrentBasePos + new Vector2(currentDir, 0f),
                0f,
                TryComplete);

            tweenCount += StartMoveAndFade(imageCurrentRect, imageCurrent,
                imageCurrentBasePos + new Vector2(currentDir, 0f),
                0f,
                TryComplete);

            tweenCount += StartMoveAndFade(textNewRect, textNew,
                textNewBasePos,
                1f,
                TryComplete);

            tweenCount += StartMoveAndFade(imageNewRect, imageNew,
                imageNewBasePos,
                1f,
                TryComplete);

            // No view is assigned, so no callback will arrive; commit here so isAnimating does not
            // stay set and block all further steps.
            if (tweenCount == 0)
            {
                currentIndex = newIndex;
                ApplyCurrentOptionToCurrentView();
                ApplyNewOptionToNewView(currentIndex);
                ResetVisualPositionsAndAlpha();
                RefreshIndicator(currentIndex);
                isAnimating = false;

                onValueChanged.Invoke(currentIndex);
                RestoreFocusIfNeeded();
            }
        }

        /// <summary>
        /// Starts up to two tweens for one view and returns 1 if any started, else 0. A missing
        /// part counts as already done, so with only a rect the element completes when the move
        /// ends.
        /// </summary>
        private int StartMoveAndFade(RectTransform targetRect, Graphic targetGraphic, Vector2 endPos, float endAlpha, System.Action onComplete)
        {
            int count = 0;
            System.Action tryComplete = null;
            bool moveDone = (targetRect == null);
            bool fadeDone = (targetGraphic == null);

            tryComplete = () =>
            {
                if (moveDone && fadeDone)
                    onComplete?.Invoke();
            };

            if (targetRect != null)
            {
                var handle = SimpleTween.MoveAnchor(
                    this,
                    targetRect,
                    endPos,
                    duration,
                    ease,
                    ignoreTimeScale,
                    0f,
                    SimpleTween.SimpleTweenLoopType.None,
                    1,
                    () =>
                    {
                        moveDone = true;
                        tryComplete();
                    });

                RegisterTween(handle);
                count++;
            }

            if (targetGraphic != null)
            {
                var handle = SimpleTween.FadeGraphic(
                    this,
                    targetGraphic,
                    endAlpha,
                    duration,
                    ease,
                    ignoreTimeScale,
                    0f,
                    SimpleTween.SimpleTweenLoopType.None,
                    1,
                    () =>
                    {
                        fadeDone = true;
                        tryComplete();
                    });

                RegisterTween(handle);
                count++;
            }

            return count > 0 ? 1 : 0;
        }

        /// <summary>
        /// Sibling order sets draw order, with later siblings drawn on top; image goes last first,
        /// then text, so the incoming text ends above the incoming image when they share a parent.
        /// </summary>
        private void BringNewVisualToFront()
        {
            if (imageNew != null)
                imageNew.transform.SetAsLastSibling();

            if (textNew != null)
                textNew.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Rest state applied after every settled change: views at base, Current fully visible and
        /// New transparent.
        /// </summary>
        private void ResetVisualPositionsAndAlpha()
        {
            ResetVisualPositions();
            SetGraphicAlpha(textCurrent, 1f);
            SetGraphicAlpha(textNew, 0f);
            SetGraphicAlpha(imageCurrent, 1f);
            SetGraphicAlpha(imageNew, 0f);
        }

        private void ResetVisualPositions()
        {
            if (textCurrentRect != null) textCurrentRect.anchoredPosition = textCurrentBasePos;
            if (textNewRect != null) textNewRect.anchoredPosition = textNewBasePos;
            if (imageCurrentRect != null) imageCurrentRect.anchoredPosition = imageCurrentBasePos;
            if (imageNewRect != null) imageNewRect.anchoredPosition = imageNewBasePos;
        }

        /// <summary>
        /// Graphic.color returns a struct value, so the alpha is changed on a copy and written
        /// back.
        /// </summary>
        private void SetGraphicAlpha(Graphic g, float alpha)
        {
            if (g == null) return;
            Color c = g.color;
            c.a = alpha;
            g.color = c;
        }

        /// <summary>
        /// Called from Awake and RefreshAll only, so changing hasIndicator at runtime takes effect
        /// on the next enable or RefreshAll.
        /// </summary>
        private void RefreshIndicatorVisibility()
        {
            bool enable = hasIndicator && indicator != null;

            if (indicator != null)
                indicator.gameObject.SetActive(enable);

            if (indicatorRect != null)
                indicatorRect.gameObject.SetActive(enable);
        }

        /// <summary>
        /// Shows a one-based position: index 0 of 5 reads 1/5, and an out-of-range 7 of 5 is
        /// clamped to read 5/5.
        /// </summary>
        private void RefreshIndicator(int index)
        {
            if (!hasIndicator || indicator == null)
                return;

            if (options == null || options.Count == 0)
            {
                indicator.text = "0/0";
                return;
            }

            int safe = Mathf.Clamp(index, 0, options.Count - 1) + 1;
            indicator.text = $"{safe}/{options.Count}";
        }

        // ----------------------------
        // Focus helpers
        // ----------------------------
        private bool IsFocusTargetSelected()
        {
            if (focusTarget == null)
                return false;

            if (EventSystem.current == null)
                return false;

            // Exact object match: a selected child of focusTarget does not count as focused.
            return EventSystem.current.currentSelectedGameObject == focusTarget.gameObject;
        }

        /// <summary>
        /// Does nothing unless restoreFocusAfterClick is set; it runs after every Previous or Next
        /// attempt, keyboard ones and no-op presses at an end included.
        /// </summary>
        private void RestoreFocusIfNeeded()
        {
            if (!restoreFocusAfterClick)
                return;

            if (focusTarget == null)
                return;

            // Cancel an earlier pending restore so at most one coroutine is waiting.
            if (restoreFocusCoroutine != null)
            {
                StopCoroutine(restoreFocusCoroutine);
                restoreFocusCoroutine = null;
            }

            if (restoreFocusAtEndOfFrame)
            {
                restoreFocusCoroutine = StartCoroutine(CoRestoreFocusAtEndOfFrame());
            }
            else
            {
                RestoreFocusNow();
            }
        }

        private IEnumerator CoRestoreFocusAtEndOfFrame()
        {
            // The field is cleared before selecting so later calls do not try to stop a coroutine
            // that has already finished.
            yield return new WaitForEndOfFrame();
            restoreFocusCoroutine = null;
            RestoreFocusNow();
        }

        // ----------------------------
        // Tween management
        // ----------------------------
        private void RegisterTween(SimpleTween.Handle handle)
        {
            // A null handle is not tracked and so cannot be killed later.
            if (handle == null) return;
            runningTweens.Add(handle);
        }

        /// <summary>
        /// Kills each tracked handle, including ones whose tweens already ended, since the list is
        /// emptied only here.
        /// </summary>
        private void KillAllTweens()
        {
            for (int i = 0; i < runningTweens.Count; i++)
            {
                if (runningTweens[i] == null) continue;
                runningTweens[i].Kill(false);
            }

            runningTweens.Clear();
        }

        // ----------------------------
        // Event Type
        // ----------------------------
        [System.Serializable]
        public class SelectorEvent : UnityEvent<int> { }

        /// <summary>
        /// One selectable entry in which either field may be unset; optionText defaults to "option"
        /// and only the string-taking constructors replace it, while a null text is displayed as
        /// empty.
        /// </summary>
        [System.Serializable]
        public class OptionItem
        {
            public Sprite optionImage;
            public string optionText = "option";

            public OptionItem() { }

            public OptionItem(string newText)
            {
                this.optionText = newText;
            }

            public OptionItem(Sprite newImage)
            {
                this.optionImage = newImage;
            }

            public OptionItem(string newText, Sprite newImage)
            {
                this.optionText = newText;
                this.optionImage = newImage;
            }
        }
    }
}
