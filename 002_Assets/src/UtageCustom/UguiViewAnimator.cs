/*
 * Animates the opening and closing of a Utage UguiView with coroutines. Opening fades a background
 * object in first and then brings a content object in with a slide or zoom plus a fade, while
 * closing fades both out together and moves the content out. The view's own CanvasGroup blocks
 * input during either transition and becomes interactive again only when Open finishes. Open and
 * Close each stop both coroutines before starting their own, so only one runs at a time, and
 * IsPlaying stays true until it ends. The content's first anchored position and scale are cached
 * as defaults; every motion is computed relative to them, and they are restored after Close.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Utage;
using UtageExtensions;

namespace UserScripts
{
    [AddComponentMenu("UtageCustom/Lib/UI/UguiViewAnimator")]
    [RequireComponent(typeof(UguiView))]
    public class UguiViewAnimator : MonoBehaviour, ITransition
    {
        /// <summary>
        /// Slide values pick a direction for the content's anchoredPosition, zoom values pick a
        /// start or end scale derived from zoomScale, and None only fades.
        /// </summary>
        public enum AnimationType
        {
            None,
            SlideUp,
            SlideDown,
            SlideLeft,
            SlideRight,
            ZoomIn,
            ZoomOut
        }

        // 同じ GameObject の UguiView をキャッシュして取得
        private UguiView uguiView;
        /// <summary>
        /// RequireComponent keeps a UguiView on this object; the lookup goes through
        /// GetComponentCache with uguiView as its cache.
        /// </summary>
        public UguiView UguiView => this.GetComponentCache(ref uguiView);

        private bool isPlaying;
        public bool IsPlaying => isPlaying;

        [Tooltip("Time.deltaTime ではなく Time.unscaledDeltaTime を使用する場合 true")]
        public bool unscaledTime = false;

        // 背景のフェード＝ main に統一
        [Header("Background")]
        [Tooltip("背景(ブラー/黒板)などのフェード対象")]
        public GameObject main;
        /// <summary>
        /// Used for the background fade in both directions; in CoOpen it runs before the content
        /// animation, so opening takes about mainTime + contentTime.
        /// </summary>
        [Tooltip("背景のフェード時間（秒）")]
        public float mainTime = 0.15f;

        // 内容（Icons/Board）をひとまとめに
        [Header("Content Roots")]
        [Tooltip("内容パネルのフェード/モーション対象（ボタン群やテキストを含むルート）")]
        public GameObject content;

        /// <summary>
        /// Shared by OpenDur and CloseDur, which treat negative values as zero; at zero the content
        /// snaps to its final state.
        /// </summary>
        [Header("Content Times")]
        [Tooltip("（互換用）Open/Close 共通のフェード/モーション時間")]
        public float contentTime  = 0.10f;

        [Header("Content Animation")]
        [Tooltip("Open（入場）時のアニメーションタイプ")]
        public AnimationType openAnimation  = AnimationType.SlideUp;
        [Tooltip("Close（退場）時のアニメーションタイプ")]
        public AnimationType closeAnimation = AnimationType.SlideDown;

        /// <summary>
        /// Measured in anchored units; with 50, an opening SlideUp starts 50 below the default
        /// position.
        /// </summary>
        [Header("Motion Params")]
        [Tooltip("スライド量（アンカー座標系のpx）")]
        public float slideDistance = 50f;
        [Tooltip("ズーム倍率（例: 1.2 推奨）")]
        public float zoomScale = 1.2f;

        // 既定値（スライドは anchoredPosition、ズームは localScale）
        private Vector2 contentAnchoredPosDefault;
        private Vector3 contentLocalScaleDefault = Vector3.one;
        /// <summary>
        /// Stays false if content has no RectTransform, and the defaults then keep their initial
        /// zero position and unit scale.
        /// </summary>
        private bool contentDefaultsCached;

        private Coroutine coOpenHandle;
        private Coroutine coCloseHandle;

        private const float kMinScale = 0.01f; // ゼロ除算防止
        private const float kMaxScale = 3f;    // 過度な拡大は抑止

        /// <summary>
        /// Start scale for ZoomIn is the reciprocal of |zoomScale| kept within 0.01..1: 1.2 gives
        /// about 0.833, while 0.5 gives 2, which is clamped to 1 and so shows no zoom.
        /// </summary>
        private float ZoomInStartScale()
        {
            float s = Mathf.Abs(zoomScale);
            if (s < kMinScale) s = kMinScale;
            return Mathf.Clamp(1f / s, kMinScale, 1f);
        }
        /// <summary>
        /// Start scale for ZoomOut is the larger of |zoomScale| and its reciprocal, kept within
        /// 1..3: 1.2 gives 1.2, 0.5 gives 2, and 0 becomes 0.01, giving 100, which is clamped to 3.
        /// </summary>
        private float ZoomOutStartScale()
        {
            float s = Mathf.Abs(zoomScale);
            if (s < kMinScale) s = kMinScale;
            return Mathf.Clamp(Mathf.Max(s, 1f / s), 1f, kMaxScale);
        }

        public void Open()
        {
            isPlaying = true;

            // Stopping the close coroutine first lets Open interrupt a running Close at any point,
            // because CoOpen then sets alpha and position itself.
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

        public void CancelClosing()
        {
            // Stops only the close coroutine; alphas, position and the blocked input on the view
            // stay as the interrupted Close left them.
            StopRunning(ref coCloseHandle);
            isPlaying = false;
        }

        /// <summary>
        /// A stopped coroutine never reaches the line that nulls its own handle, so the handle is
        /// cleared here.
        /// </summary>
        private void StopRunning(ref Coroutine handle)
        {
            if (handle != null)
            {
                StopCoroutine(handle);
                handle = null;
            }
        }

        /// <summary>
        /// Unity's bool test also treats destroyed objects as missing; a CanvasGroup is added when
        /// absent so that alpha can be driven.
        /// </summary>
        private CanvasGroup EnsureCanvasGroup(GameObject go)
        {
            if (!go) return null;
            CanvasGroup cg = go.GetComponent<CanvasGroup>();
            if (!cg) cg = go.AddComponent<CanvasGroup>();
            return cg;
        }

        private RectTransform RT(GameObject go) => go ? go.GetComponent<RectTransform>() : null;

        /// <summary>
        /// Captures defaults once, on the first Open or Close where content has a RectTransform,
        /// from whatever position and scale it has at that moment.
        /// </summary>
        private void CacheDefaultsIfNeeded()
        {
            if (contentDefaultsCached) return;
            var ctRT = RT(content);
            if (ctRT)
            {
                contentAnchoredPosDefault = ctRT.anchoredPosition;
                contentLocalScaleDefault  = ctRT.localScale;
                contentDefaultsCached = true;
            }
        }
        private void ResetContentDefaults()
        {
            var ctRT = RT(content);
            if (!ctRT) return;
            ctRT.anchoredPosition = contentAnchoredPosDefault;
            ctRT.localScale       = contentLocalScaleDefault;
        }

        // Open/Close で方向を明確化
        private Vector2 SlideOffsetIn(AnimationType t)
        {
            // Returns the offset from the default where an opening slide starts: SlideUp starts at
            // (0, -slideDistance) and moves up, and SlideLeft starts to the right and moves left;
            // other types give zero.
            switch (t)
            {
                case AnimationType.SlideUp:    return new Vector2(0,  -slideDistance);
                case AnimationType.SlideDown:  return new Vector2(0,   slideDistance);
                case AnimationType.SlideLeft:  return new Vector2(  slideDistance, 0);
                case AnimationType.SlideRight: return new Vector2( -slideDistance, 0);
                default: return Vector2.zero;
            }
        }
        /// <summary>
        /// Closing reuses the same table negated, so a closing SlideDown ends at (0,
        /// -slideDistance), below the default.
        /// </summary>
        private Vector2 SlideOffsetOut(AnimationType t) => -SlideOffsetIn(t);

        /// <summary>
        /// Delta time comes from TimeUtil, with unscaledTime selecting which clock is used.
        /// </summary>
        private float DT() => TimeUtil.GetDeltaTime(unscaledTime);

        private float OpenDur()  => Mathf.Max(0f, contentTime);
        private float CloseDur() => Mathf.Max(0f, contentTime);

        // --- ここから: Utage の UguiView.CanvasGroup をルートの操作制御に使用 ---

        private IEnumerator CoOpen()
        {
            // Input on the whole view stays blocked until the end of this coroutine.
            CanvasGroup canvasGroup = UguiView.CanvasGroup;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;

            CanvasGroup bgCg = EnsureCanvasGroup(main);
            CanvasGroup ctCg = EnsureCanvasGroup(content);

            CacheDefaultsIfNeeded();

            // 背景 Fade In（main）
            if (bgCg)
            {
                bgCg.alpha = 0f;
            }
            // When mainTime is zero or less, the background shows at once.
            if (bgCg && mainTime > 0f)
            {
                float t = 0f;
                float dur = Mathf.Max(0.0001f, mainTime);
                // Alpha is set before t advances, so the last frame stays below 1, and the line
                // after the loop sets it exactly.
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
                bgCg.alpha = 1f;
            }

            // 内容 開く（contentTime / openAnimation）
            if (content)
            {
                RectTransform rt = RT(content);
                if (rt)
                {
                    // For slide types this places content at its start offset; None yields a zero
                    // offset, and the zoom cases override it below.
                    rt.anchoredPosition = contentAnchoredPosDefault + SlideOffsetIn(openAnimation);

                    switch (openAnimation)
                    {
                        case AnimationType.ZoomIn:
                            rt.localScale = contentLocalScaleDefault * ZoomInStartScale();
                            rt.anchoredPosition = contentAnchoredPosDefault;
                            break;
                        case AnimationType.ZoomOut:
                            rt.localScale = contentLocalScaleDefault * ZoomOutStartScale();
                            rt.anchoredPosition = contentAnchoredPosDefault;
                            break;
                        default:
                            rt.localScale = contentLocalScaleDefault;
                            break;
                    }

                    // Content fades in over the same time as its motion, with alpha equal to the
                    // progress r.
                    if (ctCg) ctCg.alpha = 0f;

                    float dur = OpenDur();
                    if (dur > 0f)
                    {
                        float t = 0f;
                        float den = Mathf.Max(0.0001f, dur);
                        while (t < den)
                        {
                            float r = t / den;
                            ApplyOpenLerp(rt, openAnimation, r);
                            if (ctCg) ctCg.alpha = r;
                            t += DT();
                            yield return null;
                        }
                    }

                    // This final call snaps to exact end values, which also covers a duration of
                    // zero, when the loop is skipped.
                    ApplyOpenLerp(rt, openAnimation, 1f);
                    if (ctCg) ctCg.alpha = 1f;
                }
            }

            // Only a completed Open makes the view interactive again; CoClose leaves it blocked.
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
            isPlaying = false;
            coOpenHandle = null;
        }

        /// <summary>
        /// Maps progress r (0..1) from the start offset or scale back to the defaults; for ZoomIn
        /// with zoomScale 1.2 and r 0.5, the scale is about 0.917 of the default.
        /// </summary>
        private void ApplyOpenLerp(RectTransform rt, AnimationType anim, float r)
        {
            r = Mathf.Clamp01(r);

            switch (anim)
            {
                case AnimationType.SlideUp:
                case AnimationType.SlideDown:
                case AnimationType.SlideLeft:
                case AnimationType.SlideRight:
                {
                    Vector2 from = contentAnchoredPosDefault + SlideOffsetIn(anim);
                    rt.anchoredPosition = Vector2.Lerp(from, contentAnchoredPosDefault, r);
                    rt.localScale       = contentLocalScaleDefault;
                    break;
                }

                case AnimationType.ZoomIn:
                {
                    float s = ZoomInStartScale();
                    rt.localScale       = Vector3.Lerp(contentLocalScaleDefault * s, contentLocalScaleDefault, r);
                    rt.anchoredPosition = contentAnchoredPosDefault;
                    break;
                }

                case AnimationType.ZoomOut:
                {
                    float s = ZoomOutStartScale();
                    rt.localScale       = Vector3.Lerp(contentLocalScaleDefault * s, contentLocalScaleDefault, r);
                    rt.anchoredPosition = contentAnchoredPosDefault;
                    break;
                }

                default:
                {
                    rt.anchoredPosition = contentAnchoredPosDefault;
                    rt.localScale       = contentLocalScaleDefault;
                    break;
                }
            }
        }

        private IEnumerator CoClose()
        {
            CanvasGroup rootCg = UguiView.CanvasGroup;
            rootCg.interactable = false;
            rootCg.blocksRaycasts = false;

            CanvasGroup bgCg = EnsureCanvasGroup(main);
            CanvasGroup ctCg = EnsureCanvasGroup(content);

            CacheDefaultsIfNeeded();

            // Unlike in CoOpen, background and content fade in parallel here, and the loop lasts
            // as long as the longer of the two.
            float cDur = CloseDur();
            float bDur = Mathf.Max(0f, mainTime);
            float maxDur = Mathf.Max(cDur, bDur);

            // Fades start from the current alphas, so a Close that interrupts an Open continues
            // from the alpha the fade had reached.
            float contentAlpha0 = ctCg ? ctCg.alpha : 1f;
            float bgAlpha0      = bgCg ? bgCg.alpha : 1f;

            RectTransform rt = RT(content);
            if (rt)
            {
                // Motion restarts from the defaults, so content that was partly moved snaps back
                // before it slides or zooms out.
                rt.anchoredPosition = contentAnchoredPosDefault;
                rt.localScale       = contentLocalScaleDefault;
            }

            if (maxDur > 0f)
            {
                float t = 0f;
                float cDen = Mathf.Max(0.0001f, cDur);
                float bDen = Mathf.Max(0.0001f, bDur);

                while (t < maxDur)
                {
                    // A zero duration gives progress 1 at once; otherwise progress is clamped, so
                    // the shorter part holds its end value while the longer one finishes: with
                    // contentTime 0.10 and mainTime 0.15, the content is done after 0.10 s.
                    float rc = cDur > 0f ? Mathf.Clamp01(t / cDen) : 1f;
                    float rb = bDur > 0f ? Mathf.Clamp01(t / bDen) : 1f;

                    if (rt) ApplyCloseLerp(rt, closeAnimation, rc);
                    if (ctCg) ctCg.alpha = Mathf.Lerp(contentAlpha0, 0f, rc);
                    if (bgCg) bgCg.alpha = Mathf.Lerp(bgAlpha0,      0f, rb);

                    t += DT();
                    yield return null;
                }
            }

            if (rt) ApplyCloseLerp(rt, closeAnimation, 1f);
            if (ctCg) ctCg.alpha = 0f;
            if (bgCg) bgCg.alpha = 0f;

            // Returning position and scale to the defaults leaves content invisible at alpha 0 but
            // ready for the next Open.
            ResetContentDefaults();
            isPlaying = false;
            coCloseHandle = null;
        }

        /// <summary>
        /// Mirrors ApplyOpenLerp by moving from the defaults to the exit offset or zoom scale;
        /// ZoomIn shrinks content toward its start scale and ZoomOut enlarges it.
        /// </summary>
        private void ApplyCloseLerp(RectTransform rt, AnimationType anim, float r)
        {
            r = Mathf.Clamp01(r);

            switch (anim)
            {
                case AnimationType.SlideUp:
                case AnimationType.SlideDown:
                case AnimationType.SlideLeft:
                case AnimationType.SlideRight:
                {
                    Vector2 to = contentAnchoredPosDefault + SlideOffsetOut(anim);
                    rt.anchoredPosition = Vector2.Lerp(contentAnchoredPosDefault, to, r);
                    rt.localScale       = contentLocalScaleDefault;
                    break;
                }

                case AnimationType.ZoomIn:
                {
                    float s = ZoomInStartScale();
                    rt.localScale       = Vector3.Lerp(contentLocalScaleDefault, contentLocalScaleDefault * s, r);
                    rt.anchoredPosition = contentAnchoredPosDefault;
                    break;
                }

                case AnimationType.ZoomOut:
                {
                    float s = ZoomOutStartScale();
                    rt.localScale       = Vector3.Lerp(contentLocalScaleDefault, contentLocalScaleDefault * s, r);
                    rt.anchoredPosition = contentAnchoredPosDefault;
                    break;
                }

                default:
                {
                    rt.anchoredPosition = contentAnchoredPosDefault;
                    rt.localScale       = contentLocalScaleDefault;
                    break;
                }
            }
        }
    }
}
