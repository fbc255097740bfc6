/*
 * Makes the attached Image pulse its alpha between two values with a looping DOTween fade, started
 * on enable and stopped on disable.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
namespace UserScripts
{
    /// <summary>
    /// ImageをDOTweenで点滅させるスクリプト
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class ImageBlinkAnimator : MonoBehaviour
    {
        [Header("点滅設定")]
        [Tooltip("フェードにかかる時間（秒）")]
        [SerializeField] private float duration = 1f;
        [Tooltip("開始時のアルファ値 (0～1)")]
        [SerializeField, Range(0f, 1f)] private float fromAlpha = 0.05f;
        [Tooltip("到達するアルファ値 (0～1)")]
        [SerializeField, Range(0f, 1f)] private float toAlpha = 0.15f;

        private Image targetImage;
        private Tween blinkTween;

        void Awake()
        {
            targetImage = GetComponent<Image>();
        }

        void OnEnable()
        {
            StartBlink();
        }

        void OnDisable()
        {
            StopBlink();
        }

        /// <summary>
        /// 点滅アニメーションを開始
        /// </summary>
        public void StartBlink()
        {
            // 一度停止してから新規生成
            StopBlink();

            // 初期アルファを設定
            Color c = targetImage.color;
            // DOFade starts from the current alpha, so setting fromAlpha first makes each cycle
            // run from fromAlpha to toAlpha and back. Each half takes duration seconds, and the
            // yoyo loops never end.
            c.a = fromAlpha;
            targetImage.color = c;

            blinkTween = targetImage
                .DOFade(toAlpha, duration)
                .SetLoops(-1, LoopType.Yoyo)
                .SetEase(Ease.InOutSine);
        }

        /// <summary>
        /// 点滅アニメーションを停止
        /// </summary>
        public void StopBlink()
        {
            if (blinkTween != null && blinkTween.IsActive())
            {
                // The tween is killed without completing, so the alpha stays wherever the fade
                // was.
                blinkTween.Kill(false);
                blinkTween = null;
            }
        }
    }
}
