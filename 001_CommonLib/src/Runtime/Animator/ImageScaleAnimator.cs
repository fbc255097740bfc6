/*
 * Pulses an Image's scale between minScale and maxScale times its resting scale while the element
 * is selected or hovered, depending on which trigger flags are on. Select and pointer events feed
 * one focus counter, so overlapping triggers start the coroutine loop once and stop it only when
 * the count drops to zero. Stopping keeps, snaps back or eases back the scale according to
 * stopBehavior, and disabling cancels both coroutines and snaps back to the scale captured on
 * enable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CommonLib.Animator
{
    [DisallowMultipleComponent]
    public class ImageScaleAnimator
        : MonoBehaviour,
          ISelectHandler,
          IDeselectHandler,
          IPointerEnterHandler,
          IPointerExitHandler
    {
        public enum StopBehavior
        {
            KeepCurrent,
            ResetImmediately,
            SmoothReset
        }

        [Header("Target (Self Only)")]
        [Tooltip("空ならこの GameObject 自身の Image を自動取得（子要素は対象外）")]
        [SerializeField] private Image targetImage;

        [Header("Trigger")]
        [SerializeField] private bool playOnSelect = true;
        [SerializeField] private bool stopOnDeselect = true;

        [SerializeField] private bool playOnPointerEnter = false;
        [SerializeField] private bool stopOnPointerExit = false;

        [Header("Scale Loop")]
        [SerializeField] private float minScale = 1.00f;
        [SerializeField] private float maxScale = 1.03f;
        [SerializeField] private float halfPeriodSeconds = 0.7f;
        [SerializeField] private bool useUnscaledTime = true;

        [Header("Stop")]
        [SerializeField] private StopBehavior stopBehavior = StopBehavior.SmoothReset;
        [SerializeField] private float resetDurationSeconds = 0.12f;

        private RectTransform targetRect;
        private Vector3 baseScale;

        private Coroutine scaleLoop;
        private Coroutine resetCoroutine;

        /// <summary>
        /// Number of active focus sources: with select and pointer triggers both on, select makes
        /// it 1 and starts the loop, hover makes it 2, deselect drops it to 1 while the loop keeps
        /// running, and pointer exit brings it to 0 and stops it.
        /// </summary>
        private int focusRefCount;

        private void Awake()
        {
            if (targetImage == null)
            {
                targetImage = GetComponent<Image>();
            }

            if (targetImage != null)
            {
                targetRect = targetImage.rectTransform;
                baseScale = targetRect.localScale;
            }
        }

        private void OnEnable()
        {
            // Cleared because OnDisable stops the loop without releasing focus, and a stale count
            // of 1 would make the next select reach 2 and never start the loop.
            focusRefCount = 0;

            if (targetRect != null)
            {
                baseScale = targetRect.localScale;
            }
        }

        private void OnDisable()
        {
            StopAll();

            if (targetRect != null)
            {
                targetRect.localScale = baseScale;
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (!playOnSelect)
            {
                return;
            }

            AcquireFocus();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            if (!stopOnDeselect)
            {
                return;
            }

            ReleaseFocus();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!playOnPointerEnter)
            {
                return;
            }

            AcquireFocus();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!stopOnPointerExit)
            {
                return;
            }

            ReleaseFocus();
        }

        private void AcquireFocus()
        {
            focusRefCount++;
            if (focusRefCount == 1)
            {
                StartLoop();
            }
        }

        private void ReleaseFocus()
        {
            // Clamped at zero so extra deselect or exit events never leave a negative count that
            // later acquires would have to climb out of.
            focusRefCount = Mathf.Max(0, focusRefCount - 1);
            if (focusRefCount == 0)
            {
                StopLoop();
            }
        }

        private void StartLoop()
        {
            if (targetRect == null || scaleLoop != null)
            {
                return;
            }

            // A pending smooth reset is cancelled so the two coroutines never write the scale in
            // the same frame.
            if (resetCoroutine != null)
            {
                StopCoroutine(resetCoroutine);
                resetCoroutine = null;
            }

            scaleLoop = StartCoroutine(CoScaleLoop());
        }

        private void StopLoop()
        {
            if (scaleLoop != null)
            {
                StopCoroutine(scaleLoop);
                scaleLoop = null;
            }

            switch (stopBehavior)
            {
                case StopBehavior.ResetImmediately:
                    targetRect.localScale = baseScale;
                    break;

                case StopBehavior.SmoothReset:
                    resetCoroutine = StartCoroutine(CoSmoothReset());
                    break;

                case StopBehavior.KeepCurrent:
                default:
                    break;
            }
        }

        private IEnumerator CoScaleLoop()
        {
            // The clamps keep the scale above zero, stop max from falling below min and prevent a
            // division by zero in t / half.
            float min = Mathf.Max(0.0001f, minScale);
            float max = Mathf.Max(min, maxScale);
            float half = Mathf.Max(0.0001f, halfPeriodSeconds);

            float t = 0f;
            while (true)
            {
                float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                t += dt;

                // With the defaults 1.00, 1.03 and 0.7 s, t = 0.35 gives p = 0.5 and a scale of
                // 1.015, t = 0.7 gives 1.03, and t = 1.4 is back at 1.00, so one full pulse takes
                // 1.4 s.
                float p = Mathf.PingPong(t / half, 1f);
                float s = Mathf.Lerp(min, max, p);

                targetRect.localScale = baseScale * s;
                yield return null;
            }
        }

        private IEnumerator CoSmoothReset()
        {
            if (targetRect == null)
            {
                yield break;
            }

            // Starts from wherever the loop left the scale, so the ease begins without a jump.
            Vector3 from = targetRect.localScale;
            float dur = Mathf.Max(0.0001f, resetDurationSeconds);

            float t = 0f;
            while (t < dur)
            {
                float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                t += dt;

                float u = t / dur;
                // Smoothstep easing, slow at both ends: u = 0.25 becomes 0.15625 and u = 0.5 stays
                // 0.5.
                u = u * u * (3f - 2f * u);

                targetRect.localScale = Vector3.Lerp(from, baseScale, u);
                yield return null;
            }

            // Sets the exact base scale, since the last frame's u is not exactly 1.
            targetRect.localScale = baseScale;
            resetCoroutine = null;
        }

        private void StopAll()
        {
            if (scaleLoop != null)
            {
                StopCoroutine(scaleLoop);
            }

            if (resetCoroutine != null)
            {
                StopCoroutine(resetCoroutine);
            }

            // References are cleared so that StartLoop's null check lets a new loop start after
            // re-enable.
            scaleLoop = null;
            resetCoroutine = null;
        }
    }
}
