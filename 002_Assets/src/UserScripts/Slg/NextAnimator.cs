/*
 * Plays the week-advance card. On enable it waits one frame and then an optional delay. It then
 * fades in the previous date, holds it, hides it, fades in the next date, holds that, and clears
 * IsAnimating. IsAnimating is set true before the coroutine starts and false both at its end and
 * in OnDisable, so a waiter never blocks on a card turned off mid-play. Each enable restarts the
 * sequence from the beginning.
 */
using System.Collections;
using UnityEngine;

namespace UserScripts
{
    /// <summary>
    /// 週送りカード（SlgNext）の演出
    /// 表示されると 前の日付 → 次の日付 の順に出し、終わると IsAnimating を false にする
    /// Slg.WaitForNextAnimation が IsAnimating を待つので、必ず false に戻すこと
    /// </summary>
    public class NextAnimator : MonoBehaviour
    {
        [SerializeField]
        private SlgNext next;

        [Header("Timing")]
        [SerializeField]
        private float startDelay = 0.2f;
        [SerializeField]
        private float prevHoldSeconds = 0.8f;
        [SerializeField]
        private float nextHoldSeconds = 1.0f;
        [SerializeField]
        private float fadeSeconds = 0.2f;

        private Coroutine playRoutine;

        public bool IsAnimating { get; private set; }

        private void OnEnable()
        {
            if (next == null)
            {
                // Falls back to a SlgNext on this object. If there is none, both dates are null
                // and the sequence only waits.
                next = GetComponent<SlgNext>();
            }

            // Drops any earlier routine handle before starting a fresh run.
            StopPlay();
            IsAnimating = true;
            playRoutine = StartCoroutine(CoPlay());
        }

        private void OnDisable()
        {
            StopPlay();
            IsAnimating = false;
        }

        private void StopPlay()
        {
            if (playRoutine != null)
            {
                StopCoroutine(playRoutine);
                playRoutine = null;
            }
        }

        private IEnumerator CoPlay()
        {
            // SlgNext.OnEnable で日付が非表示に初期化されるのを待つ
            yield return null;

            if (startDelay > 0f)
            {
                yield return new WaitForSeconds(startDelay);
            }

            // Null dates are skipped by CoShow and by the SetActive guard, leaving only the timed
            // waits.
            GameObject datePrev = next != null ? next.datePrev : null;
            GameObject dateNext = next != null ? next.dateNext : null;

            // 前の日付
            yield return CoShow(datePrev);
            if (prevHoldSeconds > 0f)
            {
                yield return new WaitForSeconds(prevHoldSeconds);
            }
            if (datePrev != null)
            {
                datePrev.SetActive(false);
            }

            // 次の日付
            yield return CoShow(dateNext);
            if (nextHoldSeconds > 0f)
            {
                yield return new WaitForSeconds(nextHoldSeconds);
            }

            // Cleared so that a later StopPlay does not try to stop a routine that has already
            // finished.
            playRoutine = null;
            IsAnimating = false;
        }

        private IEnumerator CoShow(GameObject target)
        {
            if (target == null)
            {
                yield break;
            }

            target.SetActive(true);

            CanvasGroup group = target.GetComponent<CanvasGroup>();
            // Without a CanvasGroup, or with fadeSeconds at 0, the target appears at once.
            if (group == null || fadeSeconds <= 0f)
            {
                yield break;
            }

            float time = 0f;
            group.alpha = 0f;
            while (time < fadeSeconds)
            {
                time += Time.deltaTime;
                // Uses scaled deltaTime, as do the WaitForSeconds holds, so timeScale 0 stalls the
                // card. Example: fadeSeconds 0.2 with 0.05 s frames gives alpha 0.25, 0.5, 0.75
                // and 1.
                group.alpha = Mathf.Clamp01(time / fadeSeconds);
                yield return null;
            }
            // Sets alpha to exactly 1 once the loop ends.
            group.alpha = 1f;
        }
    }
}
