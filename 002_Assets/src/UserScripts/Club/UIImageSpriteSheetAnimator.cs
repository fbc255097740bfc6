/*
 * Steps a UI Image through an array of sprites at a fixed rate, either looping or holding on the
 * last frame. Play resets the position if asked, activates the object and the image, and shows the
 * current frame. Update adds scaled or unscaled time, advances frameIndex by whole frame steps and
 * then assigns the sprite through ApplyFrame. Stop either clears playing at once or sets
 * stopAtEnd, so that Update halts on the last frame the next time it would wrap.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    /// <summary>
    /// UI Image のスプライトを連番で切り替えるアニメーター（例: Effect_00〜29 のループ）。
    /// Play(true) で先頭から再生、Stop(false) で即停止、Stop(true) で最終コマまで再生して止める。
    /// </summary>
    [RequireComponent(typeof(Image))]
    [AddComponentMenu("UtageCustom/UI/UIImageSpriteSheetAnimator")]
    public class UIImageSpriteSheetAnimator : MonoBehaviour
    {
        /// <summary>
        /// An empty array makes Play leave playing false and makes ApplyFrame do nothing.
        /// </summary>
        [Tooltip("連番スプライト（例: Effect_00〜29）")]
        [SerializeField] private Sprite[] frames = new Sprite[0];

        [Tooltip("1秒あたりのコマ数")]
        [SerializeField] private float framesPerSecond = 30f;

        [Tooltip("ループ再生するか")]
        [SerializeField] private bool loop = true;

        [Tooltip("Time.timeScale の影響を受けない")]
        [SerializeField] private bool useUnscaledTime = true;

        [Tooltip("有効化時に自動再生する")]
        [SerializeField] private bool playOnEnable = false;

        [SerializeField] private Image image;

        /// <summary>
        /// frameIndex and elapsed survive Stop, so Play(false) resumes from the same frame and the
        /// same fractional time.
        /// </summary>
        private int frameIndex;
        private float elapsed;
        private bool playing;
        // 最終コマまで再生してから止める
        private bool stopAtEnd;

        /// <summary>
        /// Fills image lazily from the Image on this object when the serialized reference is unset.
        /// RequireComponent guarantees that such an Image exists.
        /// </summary>
        private Image TargetImage
        {
            get
            {
                if (image == null)
                {
                    image = GetComponent<Image>();
                }
                return image;
            }
        }

        private void OnEnable()
        {
            if (playOnEnable)
            {
                Play(true);
            }
        }

        /// <summary>
        /// 再生する（reset=true で先頭コマから）。非表示なら表示する。
        /// </summary>
        public void Play(bool reset = true)
        {
            // Play activates the object itself, so calling it on a hidden effect both shows it and
            // starts it.
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            if (reset)
            {
                frameIndex = 0;
                elapsed = 0f;
            }
            stopAtEnd = false;
            // Playback only starts with at least one frame, and Update checks this same condition
            // again.
            playing = frames != null && frames.Length > 0;

            if (TargetImage != null)
            {
                TargetImage.enabled = true;
            }
            ApplyFrame();
        }

        /// <summary>
        /// 停止する。playCompleteHold=true なら最終コマまで再生してそこで止める。false なら即停止。
        /// </summary>
        public void Stop(bool playCompleteHold = false)
        {
            // A deferred stop only applies while playing. Otherwise the method falls through and
            // clears both flags.
            if (playCompleteHold && playing)
            {
                stopAtEnd = true;
                return;
            }
            playing = false;
            stopAtEnd = false;
        }

        private void Update()
        {
            if (!playing || frames == null || frames.Length == 0)
            {
                return;
            }

            // The clamp prevents a zero or negative frame time. At 30 fps, frameTime is about
            // 0.0333 s.
            float fps = Mathf.Max(0.01f, framesPerSecond);
            elapsed += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            float frameTime = 1f / fps;

            // Consumes every whole frame step in elapsed, so a slow frame skips sprites instead of
            // slowing the animation. For example, elapsed 0.1 at 30 fps advances three frames and
            // leaves about 0.
            while (elapsed >= frameTime && playing)
            {
                elapsed -= frameTime;
                int next = frameIndex + 1;
                if (next >= frames.Length)
                {
                    // When not looping, or after a deferred stop, with 30 frames the index stays
                    // at 29 and playing turns false. Time left over in elapsed is kept.
                    if (!loop || stopAtEnd)
                    {
                        // 最終コマで止める
                        frameIndex = frames.Length - 1;
                        playing = false;
                        stopAtEnd = false;
                        break;
                    }
                    next = 0;
                }
                frameIndex = next;
            }
            // The sprite is reassigned on every playing frame, even when the index has not
            // changed.
            ApplyFrame();
        }

        private void ApplyFrame()
        {
            if (TargetImage == null || frames == null || frames.Length == 0)
            {
                return;
            }
            // The clamp keeps the index valid if frames was replaced by a shorter array after the
            // index was set.
            frameIndex = Mathf.Clamp(frameIndex, 0, frames.Length - 1);
            TargetImage.sprite = frames[frameIndex];
        }
    }
}
