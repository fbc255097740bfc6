/*
 * Runs a coroutine-driven open and close transition for a UguiView. Open first fades the
 * background (main) in, and then slides or zooms the content while fading it in. Close animates
 * the content and background together down to zero alpha, then snaps the content back to its rest
 * pose. The content's anchored position and scale are cached once, on the first run, and serve as
 * the rest pose for every lerp. Starting either Open or Close stops a running coroutine of both
 * kinds. Input on the view's CanvasGroup is blocked while each runs, and only Open turns it back
 * on.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using Utage;
using UtageExtensions;

namespace CommonLib.Animator
{
    [AddComponentMenu("UtageCustom/Lib/UI/UguiViewAnimator")]
    [RequireComponent(typeof(UguiView))]
    public class UguiViewAnimator : MonoBehaviour, Utage.ITransition
    {
        /// <summary>
        /// Slide names give the direction of travel in both phases. Open SlideUp starts below the
        /// rest pose and rises, and Close SlideDown moves down away from it.
        /// </summary>
        public enum AnimationType { None, SlideUp, SlideDown, SlideLeft, SlideRight, ZoomIn, ZoomOut }

        UguiView uguiView;
        public UguiView UguiView => this.GetComponentCache(ref uguiView);
        
        // ============================================================
        // Inspector
        // ============================================================
        [Tooltip("背景のフェード時間（秒）")]
        public float mainTime = 0.15f;

        [Header("Background")]
        [Tooltip("背景(ブラー/黒板)などのフェード対象")]
        public GameObject main;

        [Header("Content Roots")]
        [Tooltip("内容パネルのフェード/モーション対象（ボタン群やテキストを含むルート）")]
        public GameObject content;
        
        [Header("Content Times")]
        [Tooltip("（互換用）Open/Close 共通のフェード/モーション時間")]
        public float contentTime = 0.10f;

        [Header("Content Animation")]
        [Tooltip("Open（入場）時のアニメーションタイプ")]
        public AnimationType openAnimation = AnimationType.SlideUp;
        [Tooltip("Close（退場）時のアニメーションタイプ")]
        public AnimationType closeAnimation = AnimationType.SlideDown;

        [Header("Motion Params")]
        [Tooltip("スライド量（アンカー座標系のpx）")]
        public float slideDistance = 50f;
        [Tooltip("ズーム倍率（例: 1.2 推奨）")]
        public float zoomScale = 1.2f;

        [Tooltip("Time.deltaTime ではなく Time.unscaledDeltaTime を使用する場合 true")]
        public bool unscaledTime = false;

        // ---- 内部キャッシュ ----
        Vector2 contentAnchoredPosDefault;
        /// <summary>
        /// The rest pose is cached once by CacheDefaultsIfNeeded and not refreshed later, even if
        /// the content's layout changes.
        /// </summary>
        Vector3 contentLocalScaleDefault = Vector3.one;
        bool contentDefaultsCached = false;

        // ---- ガード ----
        bool isPlaying = false;
        public bool IsPlaying => isPlaying;

        // ---- 再生制御 ----
        Coroutine coOpenHandle = null;
        /// <summary>
        /// Handles are kept so that Open, Close and CancelClosing can stop a running coroutine.
        /// Each coroutine nulls its own handle when it finishes.
        /// </summary>
        Coroutine coCloseHandle = null;

        // ---- ユーティリティ ----
        float DT() => TimeUtil.GetDeltaTime(unscaledTime);

        // ---- 内部定数 ----
        const float kMinScale = 0.01f;
        const float kMaxScale = 3f;

        // ---- ZoomIn / ZoomOut ----
        float ZoomInStartScale()
        {
            // Returns the reciprocal, clamped to [0.01, 1], so ZoomIn starts no larger than the
            // rest scale. A zoomScale of 1.2 gives about 0.833. A zoomScale of 0.5 gives 2,
            // clamped to 1, so there is no visible zoom. A zoomScale of 0 becomes 0.01, then 100,
            // then 1.
            var s = Mathf.Abs(zoomScale);
            if (s < kMinScale) s = kMinScale;
            var t = 1f / s;
            return Mathf.Clamp(t, kMinScale, 1f);
        }

        float ZoomOutStartScale()
        {
            var s = Mathf.Abs(zoomScale);
            if (s < kMinScale) s = kMinScale;
            // Takes the larger of s and 1/s, so the result is at least 1, and caps it at 3. A
            // zoomScale of 1.2 gives 1.2, 0.5 gives 2, and 0.2 gives 5, capped to 3.
            var t = Mathf.Max(s, 1f / s);
            return Mathf.Clamp(t, 1f, kMaxScale);
        }

        // =========================================================
        // Public API
        // =========================================================
        public void Open()
        {
            // A Close stopped here leaves the content mid-pose; CoOpen sets its own starting pose,
            // so this doesn't matter.
            isPlaying = true;
            StopRunning(ref coCloseHandle);
            StopRunning(ref coOpenHandle);
            coOpenHandle = StartCoroutine(CoOpen());
        }

        public void Close()
        {
            isPlaying = true;
            StopRunning(ref coOpenHandle);
            StopRunning(ref coCloseHandle);
            coCloseHandle = StartCoroutine(CoClose());
        }

        /// <summary>
        /// Stops only the close coroutine. Alpha, content pose and the view's interactable and
        /// blocksRaycasts are left as they were when it stopped.
        /// </summary>
        public void CancelClosing()
        {
            StopRunning(ref coCloseHandle);
            isPlaying = false;
        }

        // =========================================================
        // Common Helpers
        // =========================================================
        void StopRunning(ref Coroutine handle)
        {
            if (handle != null)
            {
                StopCoroutine(handle);
                handle = null;
            }
        }

        CanvasGroup EnsureCanvasGroup(GameObject go)
        {
            // Unity's bool conversion also treats destroyed objects as missing.
            if (!go) return null;
            var cg = go.GetComponent<CanvasGroup>();
            // Adds a CanvasGroup as a side effect whenever main or content has none.
            if (!cg) cg = go.AddComponent<CanvasGroup>();
            return cg;
        }

        RectTransform RT(GameObject go)
        {
            if (!go) return null;
            return go.GetComponent<RectTransform>();
        }

        void CacheDefaultsIfNeeded()
        {
            // The flag is set only when a RectTransform is found, so caching is retried on each
            // run until content has one.
            if (contentDefaultsCached) return;
            var crt = RT(content);
            if (crt)
            {
                contentAnchoredPosDefault = crt.anchoredPosition;
                contentLocalScaleDefault = crt.localScale;
                contentDefaultsCached = true;
            }
        }

        void ResetContentDefaults()
        {
            var crt = RT(content);
            if (!crt) return;
            crt.anchoredPosition = contentAnchoredPosDefault;
            crt.localScale = contentLocalScaleDefault;
        }

        /// <summary>
        /// Gives the starting offset from the rest position. SlideUp with slideDistance 50 gives
        /// (0,-50): the content starts 50 px below and moves up.
        /// </summary>
        Vector2 SlideOffsetIn(AnimationType t)
        {
            switch (t)
            {
                case AnimationType.SlideUp:    return new Vector2(0f, -slideDistance);
                case AnimationType.SlideDown:  return new Vector2(0f,  slideDistance);
                case AnimationType.SlideLeft:  return new Vector2( slideDistance, 0f);
                case AnimationType.SlideRight: return new Vector2(-slideDistance, 0f);
                default: return Vector2.zero;
            }
        }

        /// <summary>
        /// The exit offset is the negated entry offset. For SlideDown the entry offset is (0,50),
        /// so Close ends at (0,-50) and moves down.
        /// </summary>
        Vector2 SlideOffsetOut(AnimationType t)
        {
            return -SlideOffsetIn(t);
        }

        float OpenDur()  => Mathf.Max(0f, contentTime);
        float CloseDur() => Mathf.Max(0f, contentTime);

        // =========================================================
        // Open (入場)
        // =========================================================
        IEnumerator CoOpen()
        {
            var g = UguiView.CanvasGroup;
            g.interactable   = false;
            g.blocksRaycasts = false;

            CanvasGroup bgCg = EnsureCanvasGroup(main);
            CanvasGroup ctCg = EnsureCanvasGroup(content);
            CacheDefaultsIfNeeded();

            // 初期姿勢
            if (bgCg) bgCg.alpha = 0f;

            // --- 同期フェード ---
            if (bgCg && mainTime > 0f)
            {
                // The background fades fully before the content begins. Alpha follows t/dur each
                // frame, and after the loop it is snapped to 1 because the last frame's ratio is
                // below 1.
                float t = 0f, dur = Mathf.Max(0.0001f, mainTime);
                while (t < dur)
                {
                    bgCg.alpha = t / dur;
                    t += DT();
                    yield return null;
                }
                bgCg.alpha = 1f;
            }
            else if (bgCg)
            {
                // A mainTime of zero or less makes the background opaque at once.
                bgCg.alpha = 1f;
            }

            // --- コンテンツ ---
            if (content)
            {
                var crt = RT(content);
                if (crt)
                {
                    // 初期姿勢
                    crt.anchoredPosition = contentAnchoredPosDefault + SlideOffsetIn(openAnimation);
                    switch (openAnimation)
                    {
                        case AnimationType.ZoomIn:
                            crt.localScale = contentLocalScaleDefault * ZoomInStartScale();
                            crt.anchoredPosition = contentAnchoredPosDefault;
                            break;
                        case AnimationType.ZoomOut:
                            crt.localScale = contentLocalScaleDefault * ZoomOutStartScale();
                            crt.anchoredPosition = contentAnchoredPosDefault;
                            break;
                        default:
                            crt.localScale = contentLocalScaleDefault;
                            break;
                    }

                    if (ctCg) ctCg.alpha = 0f;

                    float dur = OpenDur();
                    if (dur > 0f)
                    {
                        float t = 0f, den = Mathf.Max(0.0001f, dur);
                        while (t < den)
                        {
                            // Position or scale and content alpha share one linear ratio. With
                            // contentTime 0.1, a frame at t = 0.05 gives r = 0.5: halfway along
                            // and half transparent.
                            float r = t / den;
                            ApplyOpenLerp(crt, openAnimation, r);
                            if (ctCg) ctCg.alpha = r;
                            t += DT();
                            yield return null;
                        }
                    }

                    // The final pose is snapped because the loop exits with r still below 1, or
                    // never runs when the duration is 0.
                    ApplyOpenLerp(crt, openAnimation, 1f);
                    if (ctCg) ctCg.alpha = 1f;
                }
            }

            // Input comes back only after the content has finished, or at once when there is no
            // content.
            g.interactable   = true;
            g.blocksRaycasts = true;
            isPlaying = false;
            coOpenHandle = null;
        }

        void ApplyOpenLerp(RectTransform rt, AnimationType anim, float r)
        {
            // Slides move the position from offset to rest with the scale held at rest. Zooms move
            // the scale from the start scale to rest with the position held at rest.
            r = Mathf.Clamp01(r);
            switch (anim)
            {
                case AnimationType.SlideUp:
                case AnimationType.SlideDown:
                case AnimationType.SlideLeft:
                case AnimationType.SlideRight:
                {
                    var from = contentAnchoredPosDefault + SlideOffsetIn(anim);
                    var to = contentAnchoredPosDefault;
                    rt.anchoredPosition = Vector2.Lerp(from, to, r);
                    rt.localScale = contentLocalScaleDefault;
                }
                break;

                case AnimationType.ZoomIn:
                {
                    float sStart = ZoomInStartScale();
                    var sFrom = contentLocalScaleDefault * sStart;
                    var sTo = contentLocalScaleDefault;
                    rt.localScale = Vector3.Lerp(sFrom, sTo, r);
                    rt.anchoredPosition = contentAnchoredPosDefault;
                }
                break;

                case AnimationType.ZoomOut:
                {
                    float sStart = ZoomOutStartScale();
                    var sFrom = contentLocalScaleDefault * sStart;
                    var sTo = contentLocalScaleDefault;
                    rt.localScale = Vector3.Lerp(sFrom, sTo, r);
                    rt.anchoredPosition = contentAnchoredPosDefault;
                }
                break;

                default:
                {
                    rt.anchoredPosition = contentAnchoredPosDefault;
                    rt.localScale = contentLocalScaleDefault;
                }
                break;
            }
        }

        // =========================================================
        // Close (退場)
        // =========================================================
        IEnumerator CoClose()
        {
            var g = UguiView.CanvasGroup;
            g.interactable   = false;
            g.blocksRaycasts = false;

            CanvasGroup bgCg = EnsureCanvasGroup(main);
            CanvasGroup ctCg = EnsureCanvasGroup(content);
            CacheDefaultsIfNeeded();

            // The content uses contentTime and the background uses mainTime, and the loop runs
            // until the longer of the two is done. With cDur 0.1 and bDur 0.15, at t = 0.12 the
            // content ratio is clamped to 1 while the background ratio is 0.8.
            float cDur = CloseDur();
            float bDur = Mathf.Max(0f, mainTime);
            float maxDur = Mathf.Max(cDur, bDur);

            // 初期状態
            float contentAlpha0 = ctCg ? ctCg.alpha : 1f;
            // Fades start from the current alphas, so a Close that interrupts an Open fades from
            // wherever it had got to.
            float bgAlpha0      = bgCg ? bgCg.alpha : 1f;

            var crt = RT(content);
            // Close motion always starts from the rest pose, so content still offset by an
            // interrupted Open jumps there on the first frame.
            if (crt)
            {
                crt.anchoredPosition = contentAnchoredPosDefault;
                crt.localScale      = contentLocalScaleDefault;
            }

            // --- Update: content & background ---
            if (maxDur > 0f)
            {
                float t = 0f;
                float cDen = Mathf.Max(0.0001f, cDur);
                float bDen = Mathf.Max(0.0001f, bDur);

                while (t < maxDur)
                {
                    // A zero duration gives a ratio of 1 straight away, so that part jumps to its
                    // end state.
                    float cR = (cDur > 0f) ? Mathf.Clamp01(t / cDen) : 1f;
                    float bR = (bDur > 0f) ? Mathf.Clamp01(t / bDen) : 1f;

                    if (crt) ApplyCloseLerp(crt, closeAnimation, cR);
                    if (ctCg) ctCg.alpha = Mathf.Lerp(contentAlpha0, 0f, cR);
                    if (bgCg) bgCg.alpha = Mathf.Lerp(bgAlpha0,      0f, bR);

                    t += DT();
                    yield return null;
                }
            }

            // --- End state ---
            if (crt) ApplyCloseLerp(crt, closeAnimation, 1f);
            if (ctCg) ctCg.alpha = 0f;
            if (bgCg) bgCg.alpha = 0f;

            // The pose is restored only after alpha reaches 0, so the jump isn't visible and the
            // next Open starts from rest. The view's CanvasGroup stays non-interactable.
            ResetContentDefaults();

            isPlaying = false;
            coCloseHandle = null;
        }

        /// <summary>
        /// Mirrors ApplyOpenLerp, running from rest to the exit pose. ZoomIn shrinks toward
        /// ZoomInStartScale, for example 0.833, and ZoomOut grows toward ZoomOutStartScale, for
        /// example 1.2.
        /// </summary>
        void ApplyCloseLerp(RectTransform rt, AnimationType anim, float r)
        {
            r = Mathf.Clamp01(r);
            switch (anim)
            {
                case AnimationType.SlideUp:
                case AnimationType.SlideDown:
                case AnimationType.SlideLeft:
                case AnimationType.SlideRight:
                {
                    var from = contentAnchoredPosDefault;
                    var to   = contentAnchoredPosDefault + SlideOffsetOut(anim);
                    rt.anchoredPosition = Vector2.Lerp(from, to, r);
                    rt.localScale       = contentLocalScaleDefault;
                }
                break;

                case AnimationType.ZoomIn:
                {
                    float sStart = ZoomInStartScale();
                    var sFrom = contentLocalScaleDefault;
                    var sTo   = contentLocalScaleDefault * sStart;
                    rt.localScale       = Vector3.Lerp(sFrom, sTo, r);
                    rt.anchoredPosition = contentAnchoredPosDefault;
                }
                break;

                case AnimationType.ZoomOut:
                {
                    float sStart = ZoomOutStartScale();
                    var sFrom = contentLocalScaleDefault;
                    var sTo   = contentLocalScaleDefault * sStart;
                    rt.localScale       = Vector3.Lerp(sFrom, sTo, r);
                    rt.anchoredPosition = contentAnchoredPosDefault;
                }
                break;

                default:
                {
                    rt.anchoredPosition = contentAnchoredPosDefault;
                    rt.localScale       = contentLocalScaleDefault;
                }
                break;
            }
        }
    }
}
