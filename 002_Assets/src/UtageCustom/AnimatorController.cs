/*
 * Implements a UI transition: opening fades a CanvasGroup on this object from 0 to 1, and closing
 * fades it to 0 while scaling an optional target RectTransform up to zoomOutToScale. Both run as
 * DOTween tweens that ignore Time.timeScale. The tweens are stored in runningTweens, so every
 * Open, Close or CancelClosing call kills them first. IsPlaying is true from the start of a
 * transition until its last tween completes. The target's first seen scale is kept as a baseline
 * and reapplied at each Open, and the alpha and scale at the start of each call are saved so
 * CancelClosing can put them back.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Utage;

namespace UserScripts
{
    // GameObject の Inspector の追加から "UtageCustom/Transition/AnimatorController" で追加できます
    [AddComponentMenu("UtageCustom/Transition/AnimatorController")]
    [RequireComponent(typeof(RectTransform))]
    public class AnimatorController : MonoBehaviour, ITransition
    {
        // ITransition インターフェースに必須のプロパティ
        public bool IsPlaying => isPlaying;

        /// <summary>
        /// Private and not marked SerializeField, so at runtime it is filled by
        /// EnsureRootCanvasGroup from this object's own CanvasGroup, which is added if absent.
        /// </summary>
        [Header("Root (This) Settings")]
        [Tooltip("ルートのフェードに使用する CanvasGroup。未指定なら自動付与")]
        private CanvasGroup rootCanvasGroup;

        [Tooltip("Close時にズームアウトさせたい RectTransform")]
        [SerializeField]
        private RectTransform zoomOutTarget;

        [Tooltip("Open のフェード時間")]
        private float openDuration = 0.25f;
        [Tooltip("Open のイージング")]
        private Ease openEase = Ease.OutCubic;

        [Tooltip("Close のフェード時間（ズームは同時間）")]
        private float closeDuration = 0.20f;
        [Tooltip("Close のイージング")]
        private Ease closeEase = Ease.InCubic;

        /// <summary>
        /// DOScale applies this as a uniform scale on all three axes; with 1.05 the target grows 5%
        /// over closeDuration.
        /// </summary>
        [Tooltip("ズームアウトの最終倍率（例: 1.5 = 1.5倍）")]
        private float zoomOutToScale = 1.05f;

        /// <summary>
        /// Delays only the zoom, so with a delay above zero Close lasts startDelay + closeDuration
        /// and IsPlaying stays true until then.
        /// </summary>
        [Tooltip("ズームの開始遅延")]
        private float startDelay = 0f;
    
        // Open / Close の進行状態
        private bool isPlaying;

        /// <summary>
        /// Holds the tweens started by the latest Open or Close; KillRunning empties it.
        /// </summary>
        private readonly List<Tween> runningTweens = new List<Tween>();

        // Open 開始時の状態保存（Close から戻すため）
        private float originalRootAlpha = 1f;

        // 対象の元スケール（Open で毎回このスケールになるように戻す）
        private Vector3 originalTargetScale = Vector3.one;

        // 対象の基準スケール（最初に取得した値を保持）
        private Vector3 baselineTargetScale = Vector3.one;
        /// <summary>
        /// Set once the baseline is captured, after which later captures are skipped, so a scale
        /// changed at runtime does not replace the baseline.
        /// </summary>
        private bool hasBaselineTargetScale = false;

        private void Awake()
        {
            EnsureRootCanvasGroup();
            CaptureBaselineIfNeeded();
        }

        private void OnValidate()
        {
            if (!Application.isPlaying)
            {
                EnsureRootCanvasGroup();
            }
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
            // Needs zoomOutTarget assigned; while it is null, the capture is retried on the next
            // Open or Close.
            if (!hasBaselineTargetScale && zoomOutTarget != null)
            {
                baselineTargetScale = zoomOutTarget.localScale;
                hasBaselineTargetScale = true;
            }
        }

        private void KillRunning()
        {
            for (int i = 0; i < runningTweens.Count; i++)
            {
                var t = runningTweens[i];
                if (t != null && t.IsActive())
                {
                    // Kill(false) stops without jumping to the end value, and DOTween does not
                    // call OnComplete for a killed tween, so an interrupted fade or zoom stays
                    // where it was.
                    t.Kill(false);
                }
            }
            runningTweens.Clear();
        }

        private void CacheOriginals()
        {
            EnsureRootCanvasGroup();
            // The fallback of 1 only matters if no CanvasGroup exists after the ensure call.
            originalRootAlpha = (rootCanvasGroup != null) ? rootCanvasGroup.alpha : 1f;

            if (zoomOutTarget != null)
            {
                originalTargetScale = zoomOutTarget.localScale;
            }

            // 基準スケールを（未確立なら）確立
            CaptureBaselineIfNeeded();
        }

        private void RestoreOriginals()
        {
            if (rootCanvasGroup != null)
            {
                rootCanvasGroup.alpha = originalRootAlpha;
            }

            if (zoomOutTarget != null)
            {
                zoomOutTarget.localScale = originalTargetScale;
            }
        }

        // 開く処理
        public void Open()
        {
            // 進行中があれば停止
            KillRunning();

            // スケールの基準を（未確立なら）確立
            CaptureBaselineIfNeeded();

            // 前回の Close で拡大/拡大途中の状態から戻せるよう、開く直前に基準スケールへ復帰
            if (zoomOutTarget != null && hasBaselineTargetScale)
            {
                // Without this reset, an Open after a finished or interrupted Close would keep the
                // enlarged scale, for example 1.05.
                zoomOutTarget.localScale = baselineTargetScale;
            }

            // 開く前の元スケールを保存
            CacheOriginals();

            if (rootCanvasGroup == null)
            {
                // フェード用CanvasGroup が無い場合でも、状態は完了扱いにする
                isPlaying = false;
                return;
            }

            isPlaying = true;
            // フェードイン開始時は透明にする
            rootCanvasGroup.alpha = 0f;

            // SetUpdate(true) runs the fade on unscaled time, so it still plays while
            // Time.timeScale is 0.
            var openTween = rootCanvasGroup
                .DOFade(1f, openDuration)
                .SetEase(openEase)
                .SetUpdate(true)
                .OnComplete(() => { isPlaying = false; });

            runningTweens.Add(openTween);
        }

        // 閉じる処理
        public void Close()
        {
            // 進行中があれば停止
            KillRunning();

            // 閉じ開始前の状態を保存
            CacheOriginals();

            isPlaying = true;

            // 終了判定に使うカウンタ
            int completed = 0;
            // The closures below capture total and completed, so the last tween to finish clears
            // isPlaying; with both tweens total is 2, and the second completion sets it false.
            int total = 0;

            // フェードアウトのTween
            if (rootCanvasGroup != null)
            {
                total++;
                var fadeOut = rootCanvasGroup
                    .DOFade(0f, closeDuration)
                    .SetEase(closeEase)
                    .SetUpdate(true)
                    .OnComplete(() =>
                    {
                        completed++;
                        if (completed >= total)
                        {
                            isPlaying = false;
                        }
                    });

                runningTweens.Add(fadeOut);
            }

            // ズームアウトのTween（開始遅延を適用）
            if (zoomOutTarget != null)
            {
                total++;
                var zoomOut = zoomOutTarget
                    .DOScale(zoomOutToScale, closeDuration)
                    .SetEase(closeEase)
                    .SetDelay(startDelay)
                    .SetUpdate(true)
                    .OnComplete(() =>
                    {
                        completed++;
                        if (completed >= total)
                        {
                            isPlaying = false;
                        }
                    });

                runningTweens.Add(zoomOut);
            }

            // どちらも未指定なら即完了
            if (total == 0)
            {
                // Reached only when neither a CanvasGroup nor a zoom target is present.
                isPlaying = false;
            }
        }

        // 閉じる処理のキャンセル
        public void CancelClosing()
        {
            // 進行中があれば停止して状態を戻す
            KillRunning();
            // Puts back the alpha and scale that CacheOriginals saved at the start of this Close.
            RestoreOriginals();
            isPlaying = false;
        }
    }
}
