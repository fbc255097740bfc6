/*
 * Coordinates a status panel made of love, tokimeki and money displays: showing the panel
 * activates and refreshes each part, and disabling it hides the money display. A top offset pushes
 * the panel's upper edge down and moves the money display down by moneyFollowRatio of that offset,
 * through its DoTweenAnimator when it has one or by setting its anchored position otherwise.
 * Coroutines show the panel again over the next frames during scenarios, and delay hiding until
 * love and tokimeki stop animating, for at most three seconds.
 */
using System.Collections;
using CommonLib.Animator;
using UnityEngine;

namespace UserScripts
{
	/// <summary>
	/// 愛情度・ときめき・所持金表示の統合管理
	/// </summary>
	public class ClubStatus : MonoBehaviour
	{
		[SerializeField]
		public ClubLove love;

		[SerializeField]
		public ClubTokimeki tokimeki;

		[SerializeField]
		public ClubMoney money;

		/// <summary>
		/// Fraction of the top offset that the money display follows; a top of 100 with 0.5 moves
		/// it down 50.
		/// </summary>
		[SerializeField]
		private float moneyFollowRatio = 0.5f;

		private RectTransform rectTransform;
		private float topOffset;
		private RectTransform moneyRect;
		/// <summary>
		/// Captured once on the first successful resolve, and follow offsets are added to it, so
		/// repeated SetTop calls do not accumulate.
		/// </summary>
		private Vector2 moneyBaseAnchoredPos;
		private DoTweenAnimator moneyAnimator;
		private bool moneyRefsResolved;
		private Coroutine ensureVisibleRoutine;

		public bool IsAnimating =>
			(love != null && love.IsAnimating) ||
			(tokimeki != null && tokimeki.IsAnimating);

		private void Awake()
		{
			ResolveMoneyRefs();
		}

		public void Show()
		{
			gameObject.SetActive(true);
			ApplyTop();
			Refresh();
		}

		/// <summary>
		/// 上端位置を反映する
		/// </summary>
		public void SetTop(float top)
		{
			topOffset = top;
			ApplyTop();
		}

		private void ApplyTop()
		{
			if (rectTransform == null)
			{
				rectTransform = transform as RectTransform;
			}
			if (rectTransform == null) return;

			var offset = rectTransform.offsetMax;
			// Negating the top keeps the upper edge that far below its anchor; a top of 40 gives
			// offsetMax.y of -40.
			offset.y = -topOffset;
			rectTransform.offsetMax = offset;
			ApplyMoneyTop();
		}

		private void ApplyMoneyTop()
		{
			ResolveMoneyRefs();
			if (money == null) return;

			Vector2 followOffset = new(0f, -topOffset * moneyFollowRatio);
			if (moneyAnimator != null)
			{
				moneyAnimator.SetOpenFinalOffset(followOffset);
			}
			else if (moneyRect != null)
			{
				moneyRect.anchoredPosition = moneyBaseAnchoredPos + followOffset;
			}
		}

		private void ResolveMoneyRefs()
		{
			if (moneyRefsResolved) return;
			if (money == null) return;
			moneyRect = money.transform as RectTransform;
			// The resolved flag stays false here, so a later call tries again.
			if (moneyRect == null) return;
			moneyBaseAnchoredPos = moneyRect.anchoredPosition;
			moneyAnimator = money.GetComponent<DoTweenAnimator>();
			moneyRefsResolved = true;
		}

		private void OnEnable()
		{
			ShowMoney();
		}

		private void OnDisable()
		{
			HideMoney();
		}

		private void ShowMoney()
		{
			if (money == null) return;

			// チュートリアル中は所持金表示を隠す
			bool tutorial = money.param != null && money.param.system != null && money.param.system.Tutorial;
			money.gameObject.SetActive(!tutorial);
			// Values are refreshed only when shown, but the follow position is applied either way.
			if (!tutorial)
			{
				money.Refresh();
			}
			ApplyMoneyTop();
		}

		private void HideMoney()
		{
			if (money != null)
			{
				money.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// ステータス表示を更新
		/// </summary>
		public void Refresh()
		{
			if (love != null)
			{
				love.gameObject.SetActive(true);
				love.UpdateLove();
			}
			if (tokimeki != null)
			{
				tokimeki.gameObject.SetActive(true);
				tokimeki.UpdateTokimeki();
			}
			ShowMoney();

			// レイアウト即時反映
			Canvas.ForceUpdateCanvases();
		}

		public void Hide()
		{
			HideMoney();
			gameObject.SetActive(false);
		}

		/// <summary>
		/// シナリオ中にステータス表示を確実に出す
		/// </summary>
		public void EnsureVisibleDuringScenario()
		{
			Show();
			// Stopping the earlier run leaves at most one retry sequence.
			if (ensureVisibleRoutine != null)
			{
				StopCoroutine(ensureVisibleRoutine);
				ensureVisibleRoutine = null;
			}
			// StartCoroutine needs an active object; a parent can still be inactive after Show.
			if (gameObject.activeInHierarchy)
			{
				ensureVisibleRoutine = StartCoroutine(CoEnsureVisibleDuringScenario());
			}
		}

		private IEnumerator CoEnsureVisibleDuringScenario()
		{
			// Shows again after the next frame and at that frame's end.
			yield return null;
			Show();
			yield return new WaitForEndOfFrame();
			Show();
			ensureVisibleRoutine = null;
		}

		/// <summary>
		/// スタッツアニメ完了後に非表示にする
		/// </summary>
		public void HideAfterAnimation(System.Action onComplete)
		{
			// Inactive objects cannot run coroutines, so the panel hides and the callback runs at
			// once.
			if (!gameObject.activeInHierarchy)
			{
				Hide();
				onComplete?.Invoke();
				return;
			}

			StartCoroutine(CoHideAfterAnimation(onComplete));
		}

		private IEnumerator CoHideAfterAnimation(System.Action onComplete)
		{
			// Two frames pass before IsAnimating is polled, so animations started in the calling
			// frame have time to begin.
			yield return null;
			yield return null;

			float timeout = 3f;
			while (IsAnimating && timeout > 0f)
			{
				// Unscaled time lets the timeout run out even when timeScale is zero.
				timeout -= Time.unscaledDeltaTime;
				yield return null;
			}

			Hide();
			onComplete?.Invoke();
		}
	}
}
