/*
 * Covers the screen with a fade so a caller's action can happen out of sight. TryTransition checks
 * its arguments, activates this object, and starts a coroutine on the caller's runner. The
 * coroutine fades the canvas group's alpha from 0 to 1, holds, runs the action, waits two frames,
 * and fades back to 0. While it runs, raycasts can be blocked, the UI selection cleared and the
 * InputActionManager turned off. Its finally block undoes all of this and can deactivate the
 * object again, ready for the next call.
 */
using System.Collections;
using CommonLib.EventSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utage;

namespace CommonLib.View
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CanvasGroup))]
    public class ScreenTransition : MonoBehaviour
    {
        [Header("Ref")]
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Image fadeImage;
        /// <summary>
        /// Only takes effect when clearSelectedOnTransition is also on, since otherwise no
        /// selection is stored to put back.
        /// </summary>
        [SerializeField] private bool restoreSelectionAfterTransition = false;

        [Header("Fade Settings")]
        [SerializeField, Utage.Min(0f)] private float fadeInDuration = 0.25f;
        [SerializeField, Utage.Min(0f)] private float holdDuration = 0.05f;
        [SerializeField, Utage.Min(0f)] private float fadeOutDuration = 0.25f;
        [SerializeField] private bool ignoreTimeScale = true;

        [Header("Input Block")]
        [SerializeField] private bool blockRaycastsDuringTransition = true;
        [SerializeField] private bool clearSelectedOnTransition = true;
        [SerializeField] private bool disableInputActionManagerDuringTransition = true;
        [SerializeField] private bool forceReselectAfterTransition = true;

        [Header("Lifecycle")]
        [SerializeField] private bool autoDisableAfterTransition = true;

        [Header("Debug")]
        [SerializeField] private bool debugLog = false;

        private Coroutine transitionRoutine;
        /// <summary>
        /// Becomes true on the coroutine's first step, which runs inside StartCoroutine, so a
        /// second TryTransition in the same frame is already refused.
        /// </summary>
        private bool isTransitioning;
        private GameObject cachedSelectedObject;
        /// <summary>
        /// The manager found when input was blocked, kept so that release re-enables that same
        /// instance.
        /// </summary>
        private InputActionManager cachedInputActionManager;

        public bool IsTransitioning => isTransitioning;

        /// <summary>
        /// Called by the editor when the component is added or reset, to fill in the references
        /// automatically.
        /// </summary>
        private void Reset()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            if (fadeImage == null)
            {
                fadeImage = GetComponentInChildren<Image>(true);
            }
        }

        private void Awake()
        {
            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
            }

            if (fadeImage == null)
            {
                fadeImage = GetComponentInChildren<Image>(true);
            }

            InitializeVisualState();
        }

        private void OnEnable()
        {
            InitializeVisualState();
        }

        private void OnDestroy()
        {
            ReleaseInputBlock();
        }

        /// <summary>
        /// Starts hidden and not blocking. The image's own alpha is forced to 1, so the canvas
        /// group's alpha alone decides how opaque the cover is.
        /// </summary>
        private void InitializeVisualState()
        {
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 0f;
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }

            if (fadeImage != null)
            {
                var color = fadeImage.color;
                color.a = 1f;
                fadeImage.color = color;
            }
        }

        /// <summary>
        /// Returns false and starts nothing for a null runner or action, or if a transition is
        /// already running. The coroutine runs on the caller's runner, so it is not stopped when
        /// this object deactivates itself at the end.
        /// </summary>
        public bool TryTransition(MonoBehaviour runner, System.Action onMidAction)
        {
            if (runner == null)
            {
                SafeLog("TryTransition failed: runner is null");
                return false;
            }

            if (onMidAction == null)
            {
                SafeLog("TryTransition failed: onMidAction is null");
                return false;
            }

            if (isTransitioning)
            {
                SafeLog("TryTransition skipped: already transitioning");
                return false;
            }

            if (!gameObject.activeSelf)
            {
                // Turns the object back on in case an earlier transition turned it off; this also
                // runs OnEnable, which resets the alpha to 0.
                gameObject.SetActive(true);
            }

            // Still fails if a parent is inactive, because activating this object alone does not
            // make it active in the hierarchy.
            if (!gameObject.activeInHierarchy)
            {
                SafeLog("TryTransition failed: ScreenTransition is not active in hierarchy");
                return false;
            }

            transitionRoutine = runner.StartCoroutine(CoTransition(onMidAction));
            return true;
        }

        /// <summary>
        /// Same as TryTransition, with the result thrown away.
        /// </summary>
        public void Transition(MonoBehaviour runner, System.Action onMidAction)
        {
            TryTransition(runner, onMidAction);
        }

        private IEnumerator CoTransition(System.Action onMidAction)
        {
            if (isTransitioning) yield break;
            isTransitioning = true;
            SafeLog("Transition Start");

            // The finally block also runs if onMidAction throws, so the input block and the busy
            // flag are still released.
            try
            {
                ApplyInputBlock();

                yield return Fade(0f, 1f, fadeInDuration);

                if (holdDuration > 0f)
                {
                    yield return Wait(holdDuration);
                }

                // The action runs while the screen is fully covered, after the fade-in and the
                // hold.
                onMidAction?.Invoke();

                // Two extra frames pass at full cover after the action before the fade-out begins.
                yield return null;
                yield return null;

                yield return Fade(1f, 0f, fadeOutDuration);
            }
            finally
            {
                ReleaseInputBlock();
                isTransitioning = false;
                transitionRoutine = null;
                SafeLog("Transition End");

                // this != null is false once the component has been destroyed, which keeps
                // SetActive from being called on a destroyed object.
                if (autoDisableAfterTransition && this != null && gameObject != null)
                {
                    gameObject.SetActive(false);
                }
            }
        }

        private void ApplyInputBlock()
        {
            if (canvasGroup != null)
            {
                // Both flags take the same setting, so with blocking turned off the overlay
                // neither catches clicks nor takes part in interaction.
                canvasGroup.interactable = blockRaycastsDuringTransition;
                canvasGroup.blocksRaycasts = blockRaycastsDuringTransition;
            }

            if (clearSelectedOnTransition && UnityEngine.EventSystems.EventSystem.current != null)
            {
                cachedSelectedObject = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            }
            else
            {
                cachedSelectedObject = null;
            }

            if (disableInputActionManagerDuringTransition)
            {
                // Only the first InputActionManager found is turned off and remembered.
                cachedInputActionManager = FindFirstObjectByType<InputActionManager>();
                if (cachedInputActionManager != null)
                {
                    cachedInputActionManager.enabled = false;
                }
            }
            else
            {
                cachedInputActionManager = null;
            }
        }

        /// <summary>
        /// Safe to call more than once, including from OnDestroy, because the stored manager and
        /// selection are cleared after use.
        /// </summary>
        private void ReleaseInputBlock()
        {
            if (canvasGroup != null)
            {
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }

            if (disableInputActionManagerDuringTransition && cachedInputActionManager != null)
            {
                cachedInputActionManager.enabled = true;
                if (forceReselectAfterTransition)
                {
                    // ForceReselect runs only on a manager that this transition turned off.
                    cachedInputActionManager.ForceReselect();
                }
                cachedInputActionManager = null;
            }

            if (restoreSelectionAfterTransition &&
                UnityEngine.EventSystems.EventSystem.current != null &&
                cachedSelectedObject != null)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(cachedSelectedObject);
            }

            cachedSelectedObject = null;
        }

        /// <summary>
        /// Steps alpha over time measured with the chosen clock, clamping t and setting the exact
        /// end value at the end. Example: duration 0.25 with 0.1-second frames gives alpha 0.4,
        /// then 0.8, then 1 when fading in. A zero duration jumps straight to the end value, and
        /// with no canvas group nothing changes.
        /// </summary>
        private IEnumerator Fade(float from, float to, float duration)
        {
            if (canvasGroup == null) yield break;

            if (duration <= 0f)
            {
                canvasGroup.alpha = to;
                yield break;
            }

            float time = 0f;
            canvasGroup.alpha = from;

            while (time < duration)
            {
                time += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                float t = Mathf.Clamp01(time / duration);
                canvasGroup.alpha = Mathf.Lerp(from, to, t);
                yield return null;
            }

            canvasGroup.alpha = to;
        }

        /// <summary>
        /// Waits until the summed frame time reaches the given seconds, using the same clock choice
        /// as Fade.
        /// </summary>
        private IEnumerator Wait(float seconds)
        {
            if (seconds <= 0f) yield break;

            float time = 0f;
            while (time < seconds)
            {
                time += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                yield return null;
            }
        }

        private void SafeLog(string message)
        {
            if (!debugLog) return;
            Debug.Log($"[ScreenTransition] {message}", this);
        }
    }
}
