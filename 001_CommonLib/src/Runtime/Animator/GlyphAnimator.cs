/*
 * Bobs a UI element up and down without end by tweening its RectTransform's local position with
 * DOTween, starting on enable when playOnEnable is set. The rest position is captured before each
 * start and, when resetOnDisable is set, restored on stop.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CommonLib.Animator
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(RectTransform))]
    public class GlyphAnimator : MonoBehaviour
	{
		public enum MoveDirection
		{
			Up,
			Down
		}

		[Header("Animation")]
		[SerializeField] private MoveDirection direction = MoveDirection.Down;
		[SerializeField] private float moveY = 20f;
		[SerializeField] private float duration = 0.8f;
		[SerializeField] private Ease ease = Ease.InOutSine;
		[SerializeField] private bool useUnscaledTime = true;

		[Header("Play")]
		[SerializeField] private bool playOnEnable = true;
		[SerializeField] private bool resetOnDisable = true;

		private RectTransform rectTransform;
		private Vector3 baseLocalPosition;
		private Tween tween;

		private void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
			baseLocalPosition = rectTransform.localPosition;
		}

		private void OnEnable()
		{
			if (rectTransform == null)
			{
				rectTransform = GetComponent<RectTransform>();
			}

			baseLocalPosition = rectTransform.localPosition;

			if (playOnEnable)
			{
				Play();
			}
		}

		private void OnDisable()
		{
			Stop();
		}

		public void Play()
		{
			if (rectTransform == null)
			{
				rectTransform = GetComponent<RectTransform>();
			}

			// Snaps back to the rest position before the old tween is killed, so the base captured
			// below is not a point partway along the bob.
			if (tween != null && tween.IsActive())
			{
				rectTransform.localPosition = baseLocalPosition;
			}

			StopTweenOnly();

			baseLocalPosition = rectTransform.localPosition;

			// With moveY 20 and Down, a base y of 100 gives a target y of 80; Up would give 120.
			float yOffset = direction == MoveDirection.Down ? -moveY : moveY;
			Vector3 targetLocalPosition = baseLocalPosition + new Vector3(0f, yOffset, 0f);

			// Loops of -1 with Yoyo bob without end, and SetLink kills the tween when the
			// GameObject is destroyed.
			tween = rectTransform
				.DOLocalMove(targetLocalPosition, duration, false)
				.SetEase(ease)
				.SetLoops(-1, LoopType.Yoyo)
				.SetUpdate(useUnscaledTime)
				.SetLink(gameObject);
		}

		public void Stop()
		{
			StopTweenOnly();

			// resetOnDisable also applies to explicit Stop calls; when false, the element stays
			// mid-bob and the next OnEnable captures that spot as its base.
			if (resetOnDisable && rectTransform != null)
			{
				rectTransform.localPosition = baseLocalPosition;
			}
		}

		private void StopTweenOnly()
		{
			if (tween == null)
			{
				return;
			}

			tween.Kill(false);
			tween = null;
		}
	}
}
