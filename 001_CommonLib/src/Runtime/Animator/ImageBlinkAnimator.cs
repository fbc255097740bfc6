/*
 * Makes an Image blink by fading its alpha from fromAlpha toward toAlpha through SimpleTween with
 * the Yoyo loop type, starting on enable and stopping on disable. StartBlink always stops any
 * previous tween first, and both start and stop put the alpha back at fromAlpha, so the image
 * rests at the starting level whenever it is not blinking.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CommonLib.Animator
{
    [RequireComponent(typeof(Image))]
    public class ImageBlinkAnimator : MonoBehaviour
    {
        [Header("点滅設定")]
        [Tooltip("フェードにかかる時間（秒）")]
        [SerializeField] private float duration = 1.0f;

        [Tooltip("開始時のアルファ値 (0～1)")]
        [Range(0f, 1f)]
        [SerializeField] private float fromAlpha = 0.05f;

        [Tooltip("到達するアルファ値 (0～1)")]
        [Range(0f, 1f)]
        [SerializeField] private float toAlpha = 0.15f;

        [SerializeField] private SimpleTween.SimpleTweenEase easeType = SimpleTween.SimpleTweenEase.InOutSine;
        [SerializeField] private bool useUnscaledTime = true;

        private Image targetImage;
        private SimpleTween.Handle blinkTween;

        private void Awake()
        {
            targetImage = GetComponent<Image>();
        }

        private void OnEnable()
        {
            StartBlink();
        }

        private void OnDisable()
        {
            StopBlink();
        }

        public void StartBlink()
        {
            // Kills a running blink and resets alpha before a new one starts, so calling
            // StartBlink twice leaves only one tween.
            StopBlink();

            if (targetImage == null)
            {
                targetImage = GetComponent<Image>();
                if (targetImage == null)
                {
                    return;
                }
            }

            // ループ開始前に必ず from にセット
            Color c = targetImage.color;
            c.a = fromAlpha;
            targetImage.color = c;

            // Only the target alpha is passed, so the fade begins from the fromAlpha just written;
            // the handle is kept so StopBlink can kill this tween.
            blinkTween = SimpleTween.FadeGraphic(
                this,
                targetImage,
                toAlpha,
                duration,
                easeType,
                useUnscaledTime,
                0f,
                SimpleTween.SimpleTweenLoopType.Yoyo,
                -1,
                null
            );
        }

        public void StopBlink()
        {
            if (blinkTween != null)
            {
                blinkTween.Kill(false);
                blinkTween = null;
            }

            if (targetImage != null)
            {
                Color c = targetImage.color;
                c.a = fromAlpha;
                targetImage.color = c;
            }
        }
    }
}
