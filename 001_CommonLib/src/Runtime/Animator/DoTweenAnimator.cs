/*
 * Plays an open animation on a UI RectTransform, or on each of its direct children, every time the
 * component is enabled or Replay is called, and plays a close animation when PlayClose is called.
 * Each run first puts targets back to their cached final position and scale and hides them through
 * CanvasGroup alpha. It then waits a set number of frames while forcing layout rebuilds, and can
 * switch off this object's LayoutGroup and ContentSizeFitter so they do not overwrite the tweens.
 * Every target gets its own coroutine that waits a staggered delay, runs SimpleTween move, scale
 * and fade tweens, and lowers a shared pending counter when it finishes; the last one releases the
 * guard, ends the input block and turns child UguiButtonSe components back on. A version number
 * raised by StopPlayRoutine makes stale coroutines quit, and a static reference count lets several
 * instances share one block on the current EventSystem's input modules and navigation events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utage;

namespace CommonLib.Animator
{
    using EventSystem = UnityEngine.EventSystems.EventSystem;

    public class DoTweenAnimator : MonoBehaviour
    {
        /// <summary>
        /// Open reads animationType and close reads closeAnimationType. The four Slide values
        /// offset anchoredPosition by slideDistance, and the remaining non-None values take the
        /// scale tween path in IsZoom.
        /// </summary>
        public enum AnimationType
        {
            /// <summary>
            /// With None, position and scale stay where they are and the coroutine just waits
            /// duration (or closeDuration) before finishing, while the fade still runs if it is
            /// enabled.
            /// </summary>
            None,
            SlideUp,
            SlideDown,
            SlideLeft,
            SlideRight,
            /// <summary>
            /// On open the target starts at a uniform zoomScale and shrinks to its cached scale. On
            /// close it grows from its current scale to zoomScale.
            /// </summary>
            ZoomIn,
            /// <summary>
            /// On open the target grows from zero scale to its cached scale. On close it shrinks to
            /// zero.
            /// </summary>
            ZoomOut,
            ScaleXY_Out,    // 開: スケールなし / 閉: XY とも 0 へ
            ScaleX_In_Out,  // 開: X を 0 から / 閉: X を 0 へ
        }

        [Header("レイアウト確定待ち（重要）")]
        [Tooltip("ContentSizeFitter / LayoutGroup などの最終配置が確定するまで待つフレーム数（1〜2推奨）")]
        [SerializeField] private int layoutWaitFrames = 2;

        [Tooltip("アニメーション中は LayoutGroup / ContentSizeFitter を一時停止して配置を固定する")]
        [SerializeField] private bool freezeLayoutDuringAnimation = true;

        [Header("表示アニメーション設定")]
        [SerializeField] private AnimationType animationType = AnimationType.SlideLeft;
        /// <summary>
        /// Seconds before the first target starts, counted in unscaled time. useViewTransitionDelay
        /// can add to it for open runs.
        /// </summary>
        [SerializeField] private float startDelay = 0.2f;
        /// <summary>
        /// Length of the open move or scale tween. With None it is also the plain wait before the
        /// motion counts as done.
        /// </summary>
        [SerializeField] private float duration = 0.3f;
        /// <summary>
        /// Stagger between targets: the target at index i waits baseDelay + interval * i. For
        /// example, with startDelay 0.2 and interval 0.1, the third child (index 2) starts at 0.4
        /// s. Close uses the same interval with closeStartDelay as its base.
        /// </summary>
        [SerializeField] private float intervalBetweenEach = 0.1f;
        [SerializeField] private SimpleTween.SimpleTweenEase easeType = SimpleTween.SimpleTweenEase.OutCubic;

        [Tooltip("表示アニメーションと同時にフェードインする")]
        [SerializeField] private bool playFadeOnOpen = true;

        [Tooltip("表示フェードの時間")]
        [SerializeField] private float fadeDuration = 0.1f;

        /// <summary>
        /// Length of the close move or scale tween, and the plain wait for None on close.
        /// </summary>
        [SerializeField] private float closeDuration = 0.25f;
        [SerializeField] private SimpleTween.SimpleTweenEase closeEaseType = SimpleTween.SimpleTweenEase.InCubic;

        [Tooltip("Closeアニメーションと同時にフェードアウトする")]
        [SerializeField] private bool playFadeOnClose = true;

        [Tooltip("Closeフェードの時間")]
        [SerializeField] private float closeFadeDuration = 0.25f;

        [Header("対象設定")]
        [SerializeField] private bool targetChildren = false;
        /// <summary>
        /// Adds the time of a UguiViewTransitionCrossFade on the parent to the open delay only.
        /// CoPlayClose ignores it.
        /// </summary>
        [SerializeField] private bool useViewTransitionDelay = false;

        [Header("スライド距離 or 拡大率")]
        [SerializeField] private float slideDistance = 20f;
        /// <summary>
        /// Used as a uniform scale that replaces the whole localScale rather than multiplying the
        /// cached scale.
        /// </summary>
        [SerializeField] private float zoomScale = 1.05f;

        [Header("入力制御（アニメ中）")]
        [Tooltip("アニメーション中に EventSystem の入力モジュール(UI入力)を無効化して、キーボード/パッド操作を止める")]
        [SerializeField] private bool blockUiInputDuringAnimation = true;

        [Tooltip("Navigation/Submit 等のイベント送出だけ止めたい場合はこちら（InputModule自体は有効のまま）")]
        [SerializeField] private bool disableSendNavigationEvents = false;

        [Tooltip("追加で無効化したいBehaviour（あなたの InputActionManager 等があればここへ）")]
        [SerializeField] private List<Behaviour> extraInputBehavioursToDisable = new List<Behaviour>();

        [Header("Closeアニメーション設定")]
        [SerializeField] private AnimationType closeAnimationType = AnimationType.None;
        /// <summary>
        /// Base delay for close targets before the stagger is added. CloseTotalDuration also uses
        /// it.
        /// </summary>
        [SerializeField] private float closeStartDelay = 0f;

        [Header("SE制御")]
        [Tooltip("アニメーション完了まで子オブジェクトの UguiButtonSeCustom を無効化する")]
        [SerializeField] private bool disableChildButtonSeDuringAnimation = true;

        /// <summary>
        /// Enabled state of each extra behaviour, captured in BeginInputBlock. Duplicate list
        /// entries are recorded only once, so the state before the first disable is the one that
        /// gets restored.
        /// </summary>
        private readonly Dictionary<Behaviour, bool> _prevExtraEnabled = new Dictionary<Behaviour, bool>();
        /// <summary>
        /// Rebuilt before every run, so components added or removed since the last run are picked
        /// up.
        /// </summary>
        private readonly List<Utage.UguiButtonSe> _childButtonSeList = new List<Utage.UguiButtonSe>();

        /// <summary>
        /// Number of target coroutines still running in the current run. AnimateTargetOpen/Close
        /// raise it before starting each coroutine, and each coroutine lowers it at its end;
        /// reaching zero releases the guard.
        /// </summary>
        private int _pendingTweenCount = 0;
        /// <summary>
        /// Makes EnterGuard and ExitGuardIfNeeded a pair that runs once each per run, so
        /// UiAnimationGuard.Begin/End and the input block stay balanced.
        /// </summary>
        private bool _guardEntered = false;

        /// <summary>
        /// Handles for the tweens of the current run, so StopPlayRoutine and KillRunningTweens can
        /// stop them partway.
        /// </summary>
        private readonly List<SimpleTween.Handle> _runningTweens = new List<SimpleTween.Handle>();

        // 表示開始前の配置/スケールを確実に固定する（“一瞬見える”対策の要）
        private readonly Dictionary<RectTransform, Vector2> _openFinalPositions = new Dictionary<RectTransform, Vector2>();
        /// <summary>
        /// Uses the same RectTransform keys as _openFinalPositions. Entries whose objects were
        /// destroyed are skipped by the null checks when the state is restored.
        /// </summary>
        private readonly Dictionary<RectTransform, Vector3> _openFinalScales = new Dictionary<RectTransform, Vector3>();

        /// <summary>
        /// Looked up once in Awake. Only this GameObject is searched.
        /// </summary>
        private LayoutGroup _layoutGroup;
        private ContentSizeFitter _fitter;
        /// <summary>
        /// Enabled state captured by FreezeLayoutComponents and written back by
        /// UnfreezeLayoutComponents.
        /// </summary>
        private bool _layoutGroupPrevEnabled;
        private bool _fitterPrevEnabled;

        /// <summary>
        /// Holds only the outer CoPlay/CoPlayClose coroutine. Per-target coroutines are not stored;
        /// they stop themselves through the version check.
        /// </summary>
        private Coroutine _playRoutine;
        /// <summary>
        /// Raised by every StopPlayRoutine call. Each per-target coroutine compares its captured
        /// copy with this value and quits once they differ.
        /// </summary>
        private int _playVersion;

        /// <summary>
        /// True from EnterGuard until the guard is released, which is after the layout wait has
        /// ended.
        /// </summary>
        public bool IsAnimating { get; private set; }
        /// <summary>
        /// Set to true as soon as a run is requested, before the layout wait, so it also covers the
        /// waiting frames that IsAnimating does not.
        /// </summary>
        public bool IsFocusBlocked { get; private set; } = false;
        /// <summary>
        /// Added to cached positions whenever they are restored or opened to, but never stored into
        /// the cache itself.
        /// </summary>
        private Vector2 _openFinalExtraOffset = Vector2.zero;

        /// <summary>
        /// Negative settings count as 0, e.g. closeStartDelay 0.1 and closeDuration 0.25 give 0.35.
        /// closeFadeDuration and the per-child stagger are not part of this sum.
        /// </summary>
        public float CloseTotalDuration => Mathf.Max(0f, closeStartDelay) + Mathf.Max(0f, closeDuration);

        /// <summary>
        /// For any other type the close type stays as it was.
        /// </summary>
        public void SetAnimationType(AnimationType type)
        {
            animationType = type;
            if (type == AnimationType.ScaleXY_Out || type == AnimationType.ScaleX_In_Out) closeAnimationType = type; // 開閉の両方を決める
        }

        /// <summary>
        /// For example, a cached position of (0,100) with offset (10,0) is restored to (10,100).
        /// During a run the new offset is only used at the next restore or open.
        /// </summary>
        public void SetOpenFinalOffset(Vector2 offset)
        {
            if (_openFinalExtraOffset == offset) return;
            _openFinalExtraOffset = offset;

            // アニメ再生中にズレを避けるため、再生中は次回の再生で反映
            if (isActiveAndEnabled && !IsAnimating)
            {
                RestoreOpenFinalStateIfCached();
            }
        }

        /// <summary>
        /// The order is: stop the outer routine (raising the version and restoring cached state),
        /// kill tweens, force-release any guard that is held, disable child button components, hide
        /// the targets, then start CoPlay.
        /// </summary>
        public void Replay()
        {
            if (!isActiveAndEnabled) return;

            StopPlayRoutine();
            KillRunningTweens();
            // Forced, because the abandoned target coroutines quit on the version change and would
            // never lower the pending count themselves.
            ExitGuardIfNeeded(force: true);

            CacheChildButtonSe();
            SetChildButtonSeEnabled(false);
            IsFocusBlocked = true;

            PrepareInitialVisualStateForOpen();

            _playRoutine = StartCoroutine(CoPlay());
        }

        /// <summary>
        /// Does not hide targets first; close starts from the open-final state that StopPlayRoutine
        /// puts back. onComplete runs once when the last target finishes, right after the layout
        /// wait if there is nothing to animate, and not at all if the run is interrupted or the
        /// object is disabled.
        /// </summary>
        public void PlayClose(System.Action onComplete = null)
        {
            if (!isActiveAndEnabled) return;

            StopPlayRoutine();
            KillRunningTweens();
            ExitGuardIfNeeded(force: true);

            CacheChildButtonSe();
            SetChildButtonSeEnabled(false);
            IsFocusBlocked = true;

            _playRoutine = StartCoroutine(CoPlayClose(onComplete));
        }

        /// <summary>
        /// OnEnable runs after Awake, so the layout components and the cached final state exist
        /// before the first automatic open.
        /// </summary>
        private void Awake()
        {
            _layoutGroup = GetComponent<LayoutGroup>();
            _fitter = GetComponent<ContentSizeFitter>();

            CacheChildButtonSe();

            // Awake 時点で「開始前に確実に戻せる配置」を保存しておく
            CacheOpenFinalState();
        }
        
        /// <summary>
        /// Called only from Awake. Targets not present then are cached lazily by AnimateTargetOpen
        /// at their first open.
        /// </summary>
        private void CacheOpenFinalState()
        {
            _openFinalPositions.Clear();
            _openFinalScales.Clear();

            if (targetChildren)
            {
                int childCount = transform.childCount;
                for (int i = 0; i < childCount; i++)
                {
                    RectTransform child = transform.GetChild(i).GetComponent<RectTransform>();
                    if (child == null) continue;

                    _openFinalPositions[child] = child.anchoredPosition;
                    _openFinalScales[child] = child.localScale;
                }
            }
            else
            {
                RectTransform self = transform as RectTransform;
                if (self == null) return;

                _openFinalPositions[self] = self.anchoredPosition;
                _openFinalScales[self] = self.localScale;
            }
        }

        /// <summary>
        /// Every enable plays the open animation automatically. OnDisable has already forced the
        /// guard off, so this does not repeat that step.
        /// </summary>
        private void OnEnable()
        {
            StopPlayRoutine();

            CacheChildButtonSe();
            SetChildButtonSeEnabled(false);
            IsFocusBlocked = true;

            PrepareInitialVisualStateForOpen();

            _playRoutine = StartCoroutine(CoPlay());
        }

        /// <summary>
        /// Stopping the routine restores cached positions and scales, so the next enable starts
        /// from the final layout. The forced exit also releases this instance's share of the static
        /// input block.
        /// </summary>
        private void OnDisable()
        {
            StopPlayRoutine();

            ExitGuardIfNeeded(force: true);
            IsAnimating = false;
            IsFocusBlocked = false;

            if (freezeLayoutDuringAnimation)
            {
                UnfreezeLayoutComponents();
            }
        }

        /// <summary>
        /// The version is raised first, so per-target coroutines quit at their next check even
        /// though they are not stopped directly.
        /// </summary>
        private void StopPlayRoutine()
        {
            _playVersion++;

            if (_playRoutine != null)
            {
                StopCoroutine(_playRoutine);
                _playRoutine = null;
            }

            KillRunningTweens();
            // Restoring after the kill snaps partly moved targets back to their final pose plus
            // the extra offset.
            RestoreOpenFinalStateIfCached();
        }

        /// <summary>
        /// Searches inactive children too, and skips any UguiButtonSe on this GameObject itself.
        /// </summary>
        private void CacheChildButtonSe()
        {
            _childButtonSeList.Clear();

            if (!disableChildButtonSeDuringAnimation)
                return;

            UguiButtonSe[] allButtons = GetComponentsInChildren<UguiButtonSe>(true);
            if (allButtons == null)
                return;

            for (int i = 0; i < allButtons.Length; i++)
            {
                if (allButtons[i] == null) continue;
                if (allButtons[i].gameObject == gameObject) continue;

                _childButtonSeList.Add(allButtons[i]);
            }
        }

        private void SetChildButtonSeEnabled(bool enabled)
        {
            if (!disableChildButtonSeDuringAnimation)
                return;

            for (int i = 0; i < _childButtonSeList.Count; i++)
            {
                if (_childButtonSeList[i] == null) continue;
                _childButtonSeList[i].enabled = enabled;
            }
        }

        /// <summary>
        /// Runs even while nothing was animating; with empty caches it does nothing.
        /// </summary>
        private void RestoreOpenFinalStateIfCached()
        {
            foreach (var kv in _openFinalPositions)
            {
                if (kv.Key == null) continue;
                kv.Key.anchoredPosition = kv.Value + _openFinalExtraOffset;
            }

            foreach (var kv in _openFinalScales)
            {
                if (kv.Key == null) continue;
                kv.Key.localScale = kv.Value;
            }
        }

        /// <summary>
        /// Only alpha and raycast blocking are set here. Position and scale were already restored
        /// by StopPlayRoutine, and the pre-animation pose is applied later in AnimateTargetOpen. A
        /// CanvasGroup is added where one is missing.
        /// </summary>
        private void PrepareInitialVisualStateForOpen()
        {
            if (targetChildren)
            {
                int childCount = transform.childCount;
                for (int i = 0; i < childCount; i++)
                {
                    Transform child = transform.GetChild(i);
                    if (child == null) continue;
                    if (child == transform) continue;

                    RectTransform rectChild = child.GetComponent<RectTransform>();
                    if (rectChild == null) continue;

                    CanvasGroup childCanvasGroup = rectChild.GetComponent<CanvasGroup>();
                    if (childCanvasGroup == null)
                    {
                        childCanvasGroup = rectChild.gameObject.AddComponent<CanvasGroup>();
                    }

                    // Alpha is 0 only when fading in; without a fade the target stays visible at
                    // its final pose through the layout wait.
                    childCanvasGroup.alpha = playFadeOnOpen ? 0f : 1f;
                    childCanvasGroup.blocksRaycasts = false;
                }
                return;
            }

            RectTransform rectSelf = transform as RectTransform;
            if (rectSelf != null)
            {
                CanvasGroup selfCanvasGroup = rectSelf.GetComponent<CanvasGroup>();
                if (selfCanvasGroup == null)
                {
                    selfCanvasGroup = rectSelf.gameObject.AddComponent<CanvasGroup>();
                }

                selfCanvasGroup.alpha = playFadeOnOpen ? 0f : 1f;
                selfCanvasGroup.blocksRaycasts = false;
            }
        }

        /// <summary>
        /// Outer open routine: computes the base delay, waits for layout, freezes layout, schedules
        /// one target coroutine per target, then holds the guard until they finish.
        /// </summary>
        private IEnumerator CoPlay()
        {
            // Captured before the layout wait and passed to every target coroutine of this run.
            int version = _playVersion;

            float delay = startDelay;
            if (useViewTransitionDelay)
            {
                UguiViewTransitionCrossFade viewTransition =
                    transform.parent?.GetComponent<UguiViewTransitionCrossFade>();
                if (viewTransition != null)
                {
                    // For example, startDelay 0.2 plus a cross-fade time of 0.5 gives a base delay
                    // of 0.7 s.
                    delay += viewTransition.time;
                }
            }

            // Reset before scheduling, so counts and handles from a previous run do not carry
            // over.
            _pendingTweenCount = 0;
            _runningTweens.Clear();

            // ★ ここが “一瞬見える” の正体を潰す
            yield return CoWaitForLayout(layoutWaitFrames);

            // Frozen only after the wait, so the LayoutGroup and ContentSizeFitter have already
            // placed everything at its final spot.
            if (freezeLayoutDuringAnimation)
            {
                FreezeLayoutComponents();
            }

            if (targetChildren)
            {
                // Counts only children that have a RectTransform, so the stagger has no gaps for
                // skipped children.
                int index = 0;
                int childCount = transform.childCount;

                for (int i = 0; i < childCount; i++)
                {
                    Transform child = transform.GetChild(i);
                    if (child == transform) continue; // 自分は除外

                    RectTransform childRect = child.GetComponent<RectTransform>();
                    if (childRect == null) continue;

                    AnimateTargetOpen(childRect, index, delay, version);
                    index++;
                }

                if (index > 0)
                {
                    EnterGuard();
                }
                else
                {
                    // No targets: undo the freeze, lift the focus block and turn the button
                    // components back on without ever taking the guard.
                    if (freezeLayoutDuringAnimation)
                    {
                        UnfreezeLayoutComponents();
                    }
                    IsFocusBlocked = false;
                    OnAnimationFullyCompleted();
                }
            }
            else
            {
                RectTransform selfRect = transform as RectTransform;
                if (selfRect != null)
                {
                    AnimateTargetOpen(selfRect, 0, delay, version);
                    EnterGuard();
                }
                else
                {
                    if (freezeLayoutDuringAnimation)
                    {
                        UnfreezeLayoutComponents();
                    }
                    IsFocusBlocked = false;
                    OnAnimationFullyCompleted();
                }
            }
        }

        /// <summary>
        /// Same layout wait and freeze as CoPlay, but with no view-transition delay. The version is
        /// captured inside each target coroutine instead.
        /// </summary>
        private IEnumerator CoPlayClose(System.Action onComplete)
        {
            _pendingTweenCount = 0;
            _runningTweens.Clear();

            yield return CoWaitForLayout(layoutWaitFrames);

            if (freezeLayoutDuringAnimation)
            {
                FreezeLayoutComponents();
            }

            if (targetChildren)
            {
                int index = 0;
                int childCount = transform.childCount;

                for (int i = 0; i < childCount; i++)
                {
                    Transform child = transform.GetChild(i);
                    if (child == transform) continue; // 自分は除外

                    RectTransform childRect = child.GetComponent<RectTransform>();
                    if (childRect == null) continue;

                    // Each target gets the same onComplete, but only the coroutine that brings the
                    // pending count to zero invokes it.
                    AnimateTargetClose(childRect, index, closeStartDelay, onComplete);
                    index++;
                }

                if (index > 0)
                {
                    EnterGuard();
                }
                else
                {
                    if (freezeLayoutDuringAnimation)
                    {
                        UnfreezeLayoutComponents();
                    }
                    IsFocusBlocked = false;
                    onComplete?.Invoke();
                }
            }
            else
            {
                RectTransform selfRect = transform as RectTransform;
                if (selfRect != null)
                {
                    AnimateTargetClose(selfRect, 0, closeStartDelay, onComplete);
                    EnterGuard();
                }
                else
                {
                    if (freezeLayoutDuringAnimation)
                    {
                        UnfreezeLayoutComponents();
                    }
                    IsFocusBlocked = false;
                    onComplete?.Invoke();
                }
            }
        }
        
        /// <summary>
        /// For example, with frames 2 the layout is rebuilt now and again after each of two
        /// end-of-frame waits, three rebuilds in all.
        /// </summary>
        private IEnumerator CoWaitForLayout(int frames)
        {
            Canvas.ForceUpdateCanvases();

            RectTransform selfRect = transform as RectTransform;
            if (selfRect != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(selfRect);
            }

            int wait = Mathf.Max(0, frames);
            for (int i = 0; i < wait; i++)
            {
                // 「1フレーム待つ→再計算」を繰り返すと、ContentSizeFitter が最終サイズへ収束しやすい
                yield return new WaitForEndOfFrame();
                Canvas.ForceUpdateCanvases();

                if (selfRect != null)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(selfRect);
                }
            }
        }

        /// <summary>
        /// The previous enabled states are taken at freeze time and written back by
        /// UnfreezeLayoutComponents when the guard is released or the object is disabled.
        /// </summary>
        private void FreezeLayoutComponents()
        {
            if (_layoutGroup != null)
            {
                _layoutGroupPrevEnabled = _layoutGroup.enabled;
                _layoutGroup.enabled = false;
            }

            if (_fitter != null)
            {
                _fitterPrevEnabled = _fitter.enabled;
                _fitter.enabled = false;
            }
        }

        private void UnfreezeLayoutComponents()
        {
            if (_layoutGroup != null)
            {
                _layoutGroup.enabled = _layoutGroupPrevEnabled;
            }

            if (_fitter != null)
            {
                _fitter.enabled = _fitterPrevEnabled;
            }
        }

        /// <summary>
        /// Also sets the pending count to zero, since the coroutines waiting on these tweens are
        /// being abandoned.
        /// </summary>
        private void KillRunningTweens()
        {
            for (int i = 0; i < _runningTweens.Count; i++)
            {
                SimpleTween.Handle handle = _runningTweens[i];
                if (handle != null)
                {
                    handle.Kill(false);
                }
            }

            _runningTweens.Clear();
            _pendingTweenCount = 0;
        }

        private void RegisterTween(SimpleTween.Handle handle)
        {
            if (handle == null) return;
            _runningTweens.Add(handle);
        }

        /// <summary>
        /// Called once after all targets of a run are scheduled. Begins the global UiAnimationGuard
        /// and, if any input setting asks for it, the input block.
        /// </summary>
        private void EnterGuard()
        {
            if (_guardEntered) return;

            _guardEntered = true;
            IsAnimating = true;

            UiAnimationGuard.Begin();

            // The same condition is checked in ExitGuardIfNeeded, which keeps BeginInputBlock and
            // EndInputBlock paired as long as these settings do not change during a run.
            if (blockUiInputDuringAnimation || disableSendNavigationEvents || (extraInputBehavioursToDisable != null && extraInputBehavioursToDisable.Count > 0))
            {
                BeginInputBlock();
            }
        }

        /// <summary>
        /// Without force it returns while tweens are pending. With force, used by Replay, PlayClose
        /// and OnDisable, it releases everything at once and clears the flags even when no guard
        /// was held.
        /// </summary>
        private void ExitGuardIfNeeded(bool force = false)
        {
            if (!_guardEntered)
            {
                if (force)
                {
                    IsAnimating = false;
                    IsFocusBlocked = false;
                }
                return;
            }

            if (!force && _pendingTweenCount > 0)
            {
                return;
            }

            _guardEntered = false;
            IsAnimating = false;
            IsFocusBlocked = false;
            UiAnimationGuard.End();
            _pendingTweenCount = 0;

            if (blockUiInputDuringAnimation || disableSendNavigationEvents || (extraInputBehavioursToDisable != null && extraInputBehavioursToDisable.Count > 0))
            {
                EndInputBlock();
            }

            if (freezeLayoutDuringAnimation)
            {
                UnfreezeLayoutComponents();
            }

            // The button components are turned back on last, after the input and layout state is
            // restored.
            OnAnimationFullyCompleted();
        }
        
        private void OnAnimationFullyCompleted()
        {
            SetChildButtonSeEnabled(true);
        }

        // =========================
        // 入力（静的）ブロック管理
        // =========================
        private static int s_inputBlockCount = 0;
        /// <summary>
        /// The static fields are shared by all instances. Only the first BeginInputBlock (count 0
        /// to 1) touches the EventSystem and only the last EndInputBlock (1 to 0) restores it, e.g.
        /// A begins (1, modules off), B begins (2), A ends (1, still off), B ends (0, restored).
        /// </summary>
        private static EventSystem s_cachedEventSystem = null;
        private static bool s_prevSendNavEvents = true;
        private static bool s_navBlocked = false;
        private static BaseInputModule[] s_cachedModules = null;
        private static bool[] s_prevModuleEnabled = null;

        /// <summary>
        /// This instance's extra behaviours are disabled before the shared count is touched, so
        /// they are blocked even when another instance already holds the EventSystem block.
        /// </summary>
        private void BeginInputBlock()
        {
            // 追加で外から指定された入力系も止める
            _prevExtraEnabled.Clear();
            if (extraInputBehavioursToDisable != null)
            {
                foreach (var b in extraInputBehavioursToDisable)
                {
                    if (b == null) continue;
                    if (_prevExtraEnabled.ContainsKey(b)) continue;

                    _prevExtraEnabled.Add(b, b.enabled);
                    b.enabled = false;
                }
            }

            s_inputBlockCount++;
            // Later blockers only raise the count; the first blocker's snapshot stays the one that
            // gets restored.
            if (s_inputBlockCount != 1)
                return;

            s_cachedEventSystem = EventSystem.current;
            // With no current EventSystem the count still stays raised, and the matching
            // EndInputBlock lowers it again.
            if (s_cachedEventSystem == null)
                return;

            // The flags of the first blocker decide what is changed. Instances that begin later
            // with other flags add nothing.
            if (disableSendNavigationEvents)
            {
                s_prevSendNavEvents = s_cachedEventSystem.sendNavigationEvents;
                s_cachedEventSystem.sendNavigationEvents = false;
                s_navBlocked = true;
            }

            if (blockUiInputDuringAnimation)
            {
                s_cachedModules = s_cachedEventSystem.GetComponents<BaseInputModule>();
                if (s_cachedModules != null && s_cachedModules.Length > 0)
                {
                    // The previous states are indexed the same way as s_cachedModules so they can
                    // be restored in pairs.
                    s_prevModuleEnabled = new bool[s_cachedModules.Length];
                    for (int i = 0; i < s_cachedModules.Length; i++)
                    {
                        var m = s_cachedModules[i];
                        if (m == null) continue;
                        s_prevModuleEnabled[i] = m.enabled;
                        m.enabled = false;
                    }
                }
            }
        }

        private void EndInputBlock()
        {
            // extraInputBehavioursToDisable の復帰（今回開始した人だけ戻す）
            foreach (var kv in _prevExtraEnabled)
            {
                if (kv.Key != null)
                {
                    kv.Key.enabled = kv.Value;
                }
            }
            _prevExtraEnabled.Clear();

            // Clamped so that an extra End can never push the count below zero.
            s_inputBlockCount = Mathf.Max(0, s_inputBlockCount - 1);
            if (s_inputBlockCount != 0)
                return;

            if (s_cachedEventSystem != null)
            {
                if (s_navBlocked)
                {
                    s_cachedEventSystem.sendNavigationEvents = s_prevSendNavEvents;
                }

                if (s_cachedModules != null && s_prevModuleEnabled != null)
                {
                    for (int i = 0; i < s_cachedModules.Length; i++)
                    {
                        var m = s_cachedModules[i];
                        if (m == null) continue;
                        // A module with no recorded state is set back to enabled.
                        bool prev = (i < s_prevModuleEnabled.Length) ? s_prevModuleEnabled[i] : true;
                        m.enabled = prev;
                    }
                }
            }

            // Cleared so that the next first blocker reads EventSystem.current again.
            s_cachedModules = null;
            s_prevModuleEnabled = null;
            s_cachedEventSystem = null;
            s_navBlocked = false;
        }

        // =========================
        // 各ターゲットのアニメ
        // =========================
        private static bool IsSlide(AnimationType t)
        {
            return t == AnimationType.SlideUp
                || t == AnimationType.SlideDown
                || t == AnimationType.SlideLeft
                || t == AnimationType.SlideRight;
        }

        /// <summary>
        /// ScaleXY_Out and ScaleX_In_Out also take the scale tween path here.
        /// </summary>
        private static bool IsZoom(AnimationType t)
        {
            return t == AnimationType.ZoomIn || t == AnimationType.ZoomOut
                || t == AnimationType.ScaleXY_Out || t == AnimationType.ScaleX_In_Out;
        }
        
        /// <summary>
        /// Sets the pre-animation pose at once, so a target waiting for its staggered delay is
        /// never shown at its final pose.
        /// </summary>
        private void AnimateTargetOpen(RectTransform rect, int index, float baseDelay, int version)
        {
            if (rect == null) return;

            CanvasGroup canvasGroup = rect.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = rect.gameObject.AddComponent<CanvasGroup>();
            }

            // 期待位置（Awake/開始時にキャッシュしても良いが、ここでは最新値を保険に使う）
            Vector2 finalPos;
            // Lazily caches targets that were not present in Awake.
            if (!_openFinalPositions.TryGetValue(rect, out finalPos))
            {
                finalPos = rect.anchoredPosition;
                _openFinalPositions[rect] = finalPos;
            }
            // The offset is added to a local copy only; the cache keeps the raw position.
            finalPos += _openFinalExtraOffset;
            Vector3 finalScale;
            if (!_openFinalScales.TryGetValue(rect, out finalScale))
            {
                finalScale = rect.localScale;
                _openFinalScales[rect] = finalScale;
            }

            // 再生中は必ず「開始前の見た目」に固定してから待つ（最重要）
            canvasGroup.alpha = playFadeOnOpen ? 0f : 1f;
            canvasGroup.blocksRaycasts = false; // ★ Utage入力の暴発を抑止

            // ★ アニメ開始前に「表示開始位置」に確実に固定する
            Vector2 preOffset = Vector2.zero;
            Vector3 preScale = finalScale;

            switch (animationType)
            {
                case AnimationType.SlideUp:
                    preOffset = new Vector2(0f, -slideDistance);
                    break;

                case AnimationType.SlideDown:
                    preOffset = new Vector2(0f, slideDistance);
                    break;

                case AnimationType.SlideLeft:
                    preOffset = new Vector2(slideDistance, 0f);
                    break;

                case AnimationType.SlideRight:
                    preOffset = new Vector2(-slideDistance, 0f);
                    break;

                case AnimationType.ZoomIn:
                    // ZoomIn ignores finalScale for its start; e.g. zoomScale 1.05 starts every
                    // axis at 1.05.
                    preScale = Vector3.one * zoomScale;
                    break;

                case AnimationType.ZoomOut:
                    preScale = Vector3.zero;
                    break;

                case AnimationType.ScaleX_In_Out:
                    // Only X starts at zero; Y and Z keep their final values, so the target opens
                    // sideways.
                    preScale = new Vector3(0f, finalScale.y, finalScale.z);
                    break;

                case AnimationType.None:
                default:
                    break;
            }

            // Slide types reset scale to final, and scale types reset position to final, so
            // leftovers from an earlier run do not mix in.
            if (IsSlide(animationType))
            {
                rect.anchoredPosition = finalPos + preOffset;
                rect.localScale = finalScale;
            }
            else if (IsZoom(animationType))
            {
                rect.localScale = preScale;
                rect.anchoredPosition = finalPos;
            }
            else
            {
                rect.anchoredPosition = finalPos;
                rect.localScale = finalScale;
            }

            // Raised before the coroutine starts, so the count already includes this target when
            // any coroutine checks it.
            _pendingTweenCount++;
            StartCoroutine(CoAnimateTargetOpen(rect, canvasGroup, finalPos, finalScale, index, baseDelay, version));
        }

        /// <summary>
        /// Waits the staggered delay, starts the motion and fade, waits for both, then fixes the
        /// final pose and lowers the pending count.
        /// </summary>
        private IEnumerator CoAnimateTargetOpen(
            RectTransform rect,
            CanvasGroup canvasGroup,
            Vector2 finalPos,
            Vector3 finalScale,
            int index,
            float baseDelay,
            int version)
        {
            // For example, baseDelay 0.2, interval 0.1 and index 3 give 0.5 s.
            float totalDelay = baseDelay + (intervalBetweenEach * index);

            if (totalDelay > 0f)
            {
                float t = 0f;
                // Counted with unscaled time so a zero Time.timeScale does not stall it. The
                // version is checked every frame.
                while (t < totalDelay)
                {
                    if (version != _playVersion) yield break;
                    t += Time.unscaledDeltaTime;
                    yield return null;
                }
            }

            if (version != _playVersion) yield break;

            bool motionDone = false;
            // Counts as done from the start when no fade is played, so only the motion is waited
            // on.
            bool fadeDone = !playFadeOnOpen;

            // モーション
            if (IsSlide(animationType))
            {
                var moveHandle = SimpleTween.MoveAnchor(
                    this,
                    rect,
                    finalPos,
                    duration,
                    easeType,
                    useUnscaledTime: true,
                    delay: 0f,
                    loopType: SimpleTween.SimpleTweenLoopType.None,
                    loops: 1,
                    onComplete: () => { motionDone = true; }
                );
                RegisterTween(moveHandle);
            }
            else if (IsZoom(animationType))
            {
                var scaleHandle = SimpleTween.Scale(
                    this,
                    rect,
                    finalScale,
                    duration,
                    easeType,
                    useUnscaledTime: true,
                    delay: 0f,
                    loopType: SimpleTween.SimpleTweenLoopType.None,
                    loops: 1,
                    onComplete: () => { motionDone = true; }
                );
                RegisterTween(scaleHandle);
            }
            else
            {
                // None has no tween, so the motion lasts as long as this countdown of duration.
                float t = Mathf.Max(0f, duration);
                while (t > 0f)
                {
                    if (version != _playVersion) yield break;
                    t -= Time.unscaledDeltaTime;
                    yield return null;
                }
                motionDone = true;
            }

            // フェード
            if (playFadeOnOpen)
            {
                var fadeHandle = SimpleTween.FadeCanvasGroup(
                    this,
                    canvasGroup,
                    1f,
                    fadeDuration,
                    SimpleTween.SimpleTweenEase.Linear,
                    useUnscaledTime: true,
                    delay: 0f,
                    loopType: SimpleTween.SimpleTweenLoopType.None,
                    loops: 1,
                    onComplete: () => { fadeDone = true; }
                );
                RegisterTween(fadeHandle);
            }
            else
            {
                canvasGroup.alpha = 1f;
            }

            // Also stops waiting when the version changes, so an interrupted run does not hang
            // here.
            yield return new WaitUntil(() => (version != _playVersion) || (motionDone && fadeDone));
            if (version != _playVersion) yield break;

            // 終了後は必ず最終位置/スケールに固定
            rect.anchoredPosition = finalPos;
            rect.localScale = finalScale;

            canvasGroup.alpha = 1f;
            // Raycasts come back only here, so a target from an interrupted run stays non-blocking
            // until a later run finishes.
            canvasGroup.blocksRaycasts = true;

            // The last target to finish releases the guard; earlier ones only lower the count.
            _pendingTweenCount--;
            if (_pendingTweenCount <= 0)
            {
                ExitGuardIfNeeded();
            }
        }
        
        /// <summary>
        /// Starts from the target's current pose, which StopPlayRoutine has just restored to the
        /// cached final state plus the extra offset.
        /// </summary>
        private void AnimateTargetClose(RectTransform rect, int index, float baseDelay, System.Action onComplete)
        {
            if (rect == null) return;

            CanvasGroup canvasGroup = rect.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = rect.gameObject.AddComponent<CanvasGroup>();
            }

            Vector2 startPos = rect.anchoredPosition;
            Vector3 startScale = rect.localScale;

            Vector2 endPos = startPos;
            Vector3 endScale = startScale;
            Vector2 posOffset = Vector2.zero;

            switch (closeAnimationType)
            {
                case AnimationType.SlideUp:
                    // Close SlideUp moves upward (+Y), e.g. from (0,0) to (0,20) with
                    // slideDistance 20, while open SlideUp starts below and rises.
                    posOffset = new Vector2(0f, slideDistance);
                    break;

                case AnimationType.SlideDown:
                    posOffset = new Vector2(0f, -slideDistance);
                    break;

                case AnimationType.SlideLeft:
                    posOffset = new Vector2(-slideDistance, 0f);
                    break;

                case AnimationType.SlideRight:
                    posOffset = new Vector2(slideDistance, 0f);
                    break;

                case AnimationType.ZoomIn:
                    endScale = Vector3.one * zoomScale;
                    break;

                case AnimationType.ZoomOut:
                case AnimationType.ScaleXY_Out:
                    endScale = Vector3.zero;
                    break;

                case AnimationType.ScaleX_In_Out:
                    endScale = new Vector3(0f, startScale.y, startScale.z);
                    break;

                case AnimationType.None:
                default:
                    break;
            }

            if (IsSlide(closeAnimationType))
            {
                endPos = startPos + posOffset;
            }

            // Alpha is set to 1 first so the fade-out always starts from fully visible.
            canvasGroup.alpha = 1f;
            canvasGroup.blocksRaycasts = false;

            _pendingTweenCount++;
            StartCoroutine(CoAnimateTargetClose(rect, canvasGroup, startPos, startScale, endPos, endScale, index, baseDelay, onComplete));
        }

        /// <summary>
        /// Same flow as the open coroutine, but ends by putting the pose back and leaving the
        /// target hidden or visible according to playFadeOnClose.
        /// </summary>
        private IEnumerator CoAnimateTargetClose(
            RectTransform rect,
            CanvasGroup canvasGroup,
            Vector2 startPos,
            Vector3 startScale,
            Vector2 endPos,
            Vector3 endScale,
            int index,
            float baseDelay,
            System.Action onComplete)
        {
            float totalDelay = baseDelay + (intervalBetweenEach * index);
            // Captured when this coroutine starts, which happens in the same call as the
            // scheduling in CoPlayClose.
            int version = _playVersion;
            if (totalDelay > 0f)
            {
                float t = 0f;
                while (t < totalDelay)
                {
                    if (version != _playVersion) yield break;
                    t += Time.unscaledDeltaTime;
                    yield return null;
                }
            }

            if (version != _playVersion) yield break;

            bool motionDone = false;
            bool fadeDone = !playFadeOnClose;

            if (IsSlide(closeAnimationType))
            {
                var moveHandle = SimpleTween.MoveAnchor(
                    this,
                    rect,
                    endPos,
                    closeDuration,
                    closeEaseType,
                    useUnscaledTime: true,
                    delay: 0f,
                    loopType: SimpleTween.SimpleTweenLoopType.None,
                    loops: 1,
                    onComplete: () => { motionDone = true; }
                );
                RegisterTween(moveHandle);
            }
            else if (IsZoom(closeAnimationType))
            {
                var scaleHandle = SimpleTween.Scale(
                    this,
                    rect,
                    endScale,
                    closeDuration,
                    closeEaseType,
                    useUnscaledTime: true,
                    delay: 0f,
                    loopType: SimpleTween.SimpleTweenLoopType.None,
                    loops: 1,
                    onComplete: () => { motionDone = true; }
                );
                RegisterTween(scaleHandle);
            }
            else
            {
                float t = Mathf.Max(0f, closeDuration);
                while (t > 0f)
                {
                    if (version != _playVersion) yield break;
                    t -= Time.unscaledDeltaTime;
                    yield return null;
                }
                motionDone = true;
            }

            if (playFadeOnClose)
            {
                var fadeHandle = SimpleTween.FadeCanvasGroup(
                    this,
                    canvasGroup,
                    0f,
                    closeFadeDuration,
                    SimpleTween.SimpleTweenEase.Linear,
                    useUnscaledTime: true,
                    delay: 0f,
                    loopType: SimpleTween.SimpleTweenLoopType.None,
                    loops: 1,
                    onComplete: () => { fadeDone = true; }
                );
                RegisterTween(fadeHandle);
            }

            yield return new WaitUntil(() => (version != _playVersion) || (motionDone && fadeDone));
            if (version != _playVersion) yield break;

            // After closing, position and scale go back to their start values while alpha stays at
            // 0 (when fading), so a later open or restore begins from the open layout.
            rect.anchoredPosition = startPos;
            rect.localScale = startScale;
            canvasGroup.alpha = playFadeOnClose ? 0f : 1f;
            canvasGroup.blocksRaycasts = false;

            // Only the coroutine that brings the count to zero releases the guard and then calls
            // onComplete, after the input and layout state has been restored.
            _pendingTweenCount--;
            if (_pendingTweenCount <= 0)
            {
                ExitGuardIfNeeded();
                onComplete?.Invoke();
            }
        }
    }
}
