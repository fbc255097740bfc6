/*
 * Fades a CanvasGroup in on Open, and on Close fades it out while scaling a target RectTransform
 * up from the first scale it was seen at. Tweens run through SimpleTween. Their handles are kept
 * in a list so that every Open, Close or cancel kills the earlier ones first. isPlaying is set
 * when a run starts and is cleared by the tween completion callbacks. CancelClosing kills the
 * tweens and puts back the alpha and scale cached at the start of the last Open or Close.
 */
using UnityEngine;
using Utage;

namespace CommonLib.Animator
{
    /// <summary>
    /// uGUI用のシンプルなアニメーションコントローラー
    /// </summary>
    [AddComponentMenu("UtageCustom/Transition/AnimatorController")]
    [RequireComponent(typeof(RectTransform))]
    public class AnimatorController : MonoBehaviour, ITransition
    {
        [Header("Root (This) Settings")]
        [SerializeField, Tooltip("ルートのフェードに使用する CanvasGroup。未指定なら自動付与")]
        CanvasGroup rootCanvasGroup;

        [SerializeField, Tooltip("Close時にズームアウトさせたい RectTransform")]
        RectTransform zoomOutTarget;

        [SerializeField, Tooltip("Open のフェード時間")] float openDuration = 0.25f;
        [SerializeField, Tooltip("Close のフェード時間（ズームは同時間）")] float closeDuration = 0.2f;
        [SerializeField, Tooltip("Open のイージング")] SimpleTween.SimpleTweenEase openEase = SimpleTween.SimpleTweenEase.OutCubic;
        [SerializeField, Tooltip("Close のイージング")] SimpleTween.SimpleTweenEase closeEase = SimpleTween.SimpleTweenEase.InCubic;
        
        [SerializeField, Tooltip("ズームの開始遅延")]
        private float startDelay = 0f;

        [SerializeField, Tooltip("ズームアウトの最終倍率（例: 1.05 = 1.05倍）")]
        private float zoomOutToScale = 1.05f;

        [SerializeField, Tooltip("Tweenに unscaledTime を使う")]
        private bool useUnscaledTime = true;

        // 実行中のTween管理
        private readonly System.Collections.Generic.List<SimpleTween.Handle> runningTweens = new System.Collections.Generic.List<SimpleTween.Handle>();
        /// <summary>
        /// These two values are cached at the start of each Open and Close by CacheOriginals and
        /// are written back only by CancelClosing.
        /// </summary>
        private float originalRootAlpha = 1f;
        private Vector3 originalTargetScale = Vector3.one;
        /// <summary>
        /// This scale is captured once, the first time zoomOutTarget is set, and is never updated
        /// after that. Repeated closes therefore don't compound. With a baseline of 1 and
        /// zoomOutToScale 1.05, every Close zooms to 1.05, not 1.05 then 1.1025.
        /// </summary>
        private Vector3 baselineTargetScale = Vector3.one; // ★ ベース

        private bool isPlaying = false;
        public bool IsPlaying => isPlaying;
        private bool hasBaselineTargetScale = false;

        private void Awake()
        {
            EnsureRootCanvasGroup();
            CaptureBaselineIfNeeded();
        }

        /// <summary>
        /// Runs only in edit mode, so a CanvasGroup is found or added as soon as the component is
        /// edited in the inspector. At runtime Awake does this instead.
        /// </summary>
        private void OnValidate()
        {
            if (!Application.isPlaying)
            {
                EnsureRootCanvasGroup();
            }
        }

        /// <summary>
        /// Kills the tweens so their completion callbacks don't fire on a disabled object. Alpha
        /// and scale are not restored here.
        /// </summary>
        private void OnDisable()
        {
            KillRunning();
            isPlaying = false;
        }

        private void EnsureRootCanvasGroup()
        {
            if (rootCanvasGroup == null)
            {
                rootCanvasGroup = GetComponent<CanvasGroup>();
                if (rootCanvasGroup == null)
                {
                    rootCanvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }
        }

        private void CaptureBaselineIfNeeded()
        {
            if (!hasBaselineTargetScale && zoomOutTarget != null)
            {
                baselineTargetScale = zoomOutTarget.localScale;
                hasBaselineTargetScale = true;
            }
        }

        /// <summary>
        /// The list is cleared after every handle is killed, so stale handles never build up
        /// between calls.
        /// </summary>
        private void KillRunning()
        {
            for (int i = 0; i < runningTweens.Count; i++)
            {
                var h = runningTweens[i];
                if (h != null)
                {
                    h.Kill(false);
                }
            }
            runningTweens.Clear();
        }

        /// <summary>
        /// Called by Open only after it has reset the scale to the baseline, so in Open
        /// originalTargetScale equals the baseline. In Close it is whatever scale is current.
        /// </summary>
        private void CacheOriginals()
        {
            EnsureRootCanvasGroup();
            originalRootAlpha = rootCanvasGroup != null ? rootCanvasGroup.alpha : 1f;
            if (zoomOutTarget != null)
            {
                originalTargetScale = zoomOutTarget.localScale;
            }
            CaptureBaselineIfNeeded();
        }

        private void RestoreOriginals()
        {
            if (rootCanvasGroup != null)
                rootCanvasGroup.alpha = originalRootAlpha;
            if (zoomOutTarget != null)
                zoomOutTarget.localScale = originalTargetScale;
        }

        private void AddRunning(SimpleTween.Handle handle)
        {
            if (handle != null)
                runningTweens.Add(handle);
        }

        /// <summary>
        /// Tweens are killed first so that a running Close scale tween can't go on writing after
        /// the scale is reset to the baseline below.
        /// </summary>
        public void Open()
        {
            KillRunning();

            CaptureBaselineIfNeeded();
            if (zoomOutTarget != null && hasBaselineTargetScale)
            {
                zoomOutTarget.localScale = baselineTargetScale;
            }

            CacheOriginals();
            // Without a CanvasGroup nothing is tweened, and the call ends as not playing.
            if (rootCanvasGroup == null)
            {
                isPlaying = false;
                return;
            }

            isPlaying = true;
            // Alpha is forced to 0 so that the fade always starts from transparent, even when Open
            // interrupts a Close halfway.
            rootCanvasGroup.alpha = 0f;

            var h = SimpleTween.FadeCanvasGroup(
                this,
                rootCanvasGroup,
                1f,
                openDuration,
                openEase,
                useUnscaledTime,
                0f,
                SimpleTween.SimpleTweenLoopType.None,
                1,
                onComplete: () => { isPlaying = false; }
            );
            AddRunning(h);
        }

        public void Close()
        {
            KillRunning();

            CacheOriginals();
            isPlaying = true;

            // Both completion lambdas capture total and completed, so isPlaying clears only when
            // the last tween finishes. With both targets set, total is 2: the first callback makes
            // completed 1 and leaves it set, and the second makes it 2 and clears it.
            int total = 0;
            int completed = 0;

            if (rootCanvasGroup != null)
            {
                total++;
                var h = SimpleTween.FadeCanvasGroup(
                    this,
                    rootCanvasGroup,
                    0f,
                    closeDuration,
                    closeEase,
                    useUnscaledTime,
                    0f,
                    SimpleTween.SimpleTweenLoopType.None,
                    1,
                    onComplete: () => 
                    {
                        completed++;
                        if (completed >= total)
                        {
                            isPlaying = false;
                        }
                    }
                );
                AddRunning(h);
            }

            // Only the zoom receives startDelay; the fade starts at once.
            if (zoomOutTarget != null)
            {
                total++;
                // The target comes from the baseline, not the current scale. A baseline of (1,1,1)
                // with zoomOutToScale 1.05 gives (1.05,1.05,1.05).
                var toScale = hasBaselineTargetScale ? (baselineTargetScale * zoomOutToScale) : (Vector3.one * zoomOutToScale);
                var h = SimpleTween.Scale(
                    this,
                    zoomOutTarget,
                    toScale,
                    closeDuration,
                    closeEase,
                    useUnscaledTime,
                    startDelay,
                    SimpleTween.SimpleTweenLoopType.None,
                    1,
                    onComplete: () => 
                    {
                        completed++;
                        if (completed >= total)
                        {
                            isPlaying = false;
                        }
                    }
                );
                AddRunning(h);
            }

            // With neither target set, no tween is started and no callback would ever clear the
            // flag, so it is cleared here.
            if (total == 0)
            {
                // No targets, finish immediately
                isPlaying = false;
            }
        }

        /// <summary>
        /// Stops whatever is running, not only a Close, and restores the values cached by the last
        /// Open or Close.
        /// </summary>
        public void CancelClosing()
        {
            KillRunning();
            RestoreOriginals();
            isPlaying = false;
        }
    }
}
