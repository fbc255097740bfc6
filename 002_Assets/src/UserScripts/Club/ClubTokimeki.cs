/*
 * Draws the club tokimeki gauge, number and state marker, and the remaining-time gauge, number and
 * slot icons, from ClubParam. It redraws every frame so scenario changes appear. A rise in
 * tokimeki over the previous reading plays a sparkle; the first reading after enable, or after the
 * club data was missing, only sets a baseline. Time changes made through UpdateTime or
 * RefreshTimeUIAfterMaxChanged are animated by a coroutine, and the per-frame time redraw is
 * skipped while it runs. IsAnimating covers both that animation and the effects.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    /// <summary>
    /// クラブのときめき（club_tokimeki / CLUB_TOKIMEKI_LINE / club_tokimeki_flg）と
    /// 滞在時間（club_time / CLUB_TIME_MAX）をUIに表示する MonoBehaviour。
    ///
    /// UpdateTime(n) で滞在時間を n 消費してゲージを更新する（0 なら表示更新のみ）。
    /// ときめきの増加ではキラキラを再生する。
    /// </summary>
    public class ClubTokimeki : MonoBehaviour
    {
        /// <summary>セーブ情報</summary>
        [SerializeField]
        public Param param;

        [Header("Tokimeki UI")]

        /// <summary>ときめきゲージ(0〜CLUB_TOKIMEKI_LINE)</summary>
        [SerializeField]
        public Slider tokimekiSlider;

        /// <summary>ときめきの数値</summary>
        [SerializeField]
        public TextMeshProUGUI tokimekiNum;

        /// <summary>ときめき状態(club_tokimeki_flg)の時に表示する</summary>
        [SerializeField]
        public GameObject tokimekiOn;

        [Header("Time UI")]

        /// <summary>残り時間ゲージ(0〜CLUB_TIME_MAX)</summary>
        [SerializeField]
        public Slider timeSlider;

        /// <summary>残り時間の数値</summary>
        [SerializeField]
        public TextMeshProUGUI timeNum;

        /// <summary>時間の枠(CLUB_TIME_MAX 個まで表示)</summary>
        [SerializeField]
        public List<GameObject> timeSlots = new List<GameObject>();

        /// <summary>時間の中身(club_time 個まで表示)</summary>
        [SerializeField]
        public List<GameObject> timeFills = new List<GameObject>();

        [Header("Time Animation")]

        /// <summary>時間ゲージが減る/増える演出の秒数</summary>
        [SerializeField]
        private float timeAnimDuration = 0.3f;

        [Header("Effect")]

        [Tooltip("ときめきが増えた時に出すキラキラ")]
        [SerializeField]
        private ClubLovePointEffect tokimekiEffect;

        [Tooltip("滞在時間の上限が増えた時に出すキラキラ")]
        [SerializeField]
        private ClubLovePointEffect timeEffect;

        /// <summary>直前のときめき値(増加検知用)</summary>
        private int prevTokimeki;

        /// <summary>prevTokimeki を初期化済みか</summary>
        private bool tokimekiInitialized;

        private Coroutine timeCoroutine;

        public bool IsAnimating
        {
            get
            {
                return timeCoroutine != null ||
                       (tokimekiEffect != null && tokimekiEffect.IsPlaying) ||
                       (timeEffect != null && timeEffect.IsPlaying);
            }
        }

        /// <summary>有効化時に基準値を取り直して表示を更新する</summary>
        private void OnEnable()
        {
            // Resetting the baseline means a tokimeki gain made while disabled does not play the
            // sparkle on enable.
            tokimekiInitialized = false;
            UpdateTokimeki();
            DrawTime(CurrentTime());
        }

        private void Update()
        {
            // 毎フレーム表示を更新する(シナリオでの変更も反映)
            UpdateTokimeki();
            // While the coroutine runs it owns the time display, and drawing the current value
            // here would override the tween.
            if (timeCoroutine == null)
            {
                DrawTime(CurrentTime());
            }
        }

        private void OnDisable()
        {
            if (timeCoroutine != null)
            {
                // Clearing the handle makes IsAnimating false after disable, and OnEnable then
                // draws the current value directly.
                StopCoroutine(timeCoroutine);
                timeCoroutine = null;
            }
        }

        // ===== ときめき =====

        /// <summary>
        /// club_tokimeki を CLUB_TOKIMEKI_LINE に対して表示し、club_tokimeki_flg で状態表示を切り替える。
        /// </summary>
        public void UpdateTokimeki()
        {
            if (!HasClub())
            {
                ClearTokimekiUI();
                return;
            }

            ClubParam club = param.club;
            int tokimeki = Mathf.Max(0, club.Tokimeki);
            int line = Mathf.Max(0, club.TOKIMEKI_LINE);

            if (tokimekiSlider != null)
            {
                tokimekiSlider.minValue = 0f;
                // A line of 0 gives the slider a range of 0 to 1 with value 0. Otherwise the value
                // is capped at the line; for example, 130 against a line of 100 fills the bar
                // while the number shows 130.
                tokimekiSlider.maxValue = line > 0 ? line : 1f;
                tokimekiSlider.value = line > 0 ? Mathf.Min(tokimeki, line) : 0f;
            }

            if (tokimekiNum != null)
            {
                tokimekiNum.text = tokimeki.ToString();
            }

            if (tokimekiOn != null)
            {
                bool on = club.TokimekiFlg;
                // SetActive is called only on a change, so the marker is not set again every
                // frame.
                if (tokimekiOn.activeSelf != on)
                {
                    tokimekiOn.SetActive(on);
                }
            }

            CheckTokimekiIncrease(tokimeki);
        }

        /// <summary>ときめきの増加でキラキラ。初回は基準値を取るだけ。</summary>
        private void CheckTokimekiIncrease(int tokimeki)
        {
            if (!tokimekiInitialized)
            {
                prevTokimeki = tokimeki;
                tokimekiInitialized = true;
                return;
            }

            // The baseline updates on every call, so each rise plays the effect once; for example,
            // 10 to 15 plays it, while a later 15 to 12 only lowers the baseline.
            bool increased = tokimeki > prevTokimeki;
            prevTokimeki = tokimeki;
            if (!increased)
            {
                return;
            }

            if (tokimekiEffect != null)
            {
                tokimekiEffect.Play();
            }
        }

        private void ClearTokimekiUI()
        {
            tokimekiInitialized = false;
            if (tokimekiSlider != null)
            {
                tokimekiSlider.value = 0f;
            }
            if (tokimekiNum != null)
            {
                tokimekiNum.text = "0";
            }
            if (tokimekiOn != null && tokimekiOn.activeSelf)
            {
                tokimekiOn.SetActive(false);
            }
        }

        // ===== 滞在時間 =====

        /// <summary>
        /// 滞在時間(club_time)を used 消費してゲージを更新する。used=0 は表示更新のみ。
        /// </summary>
        public void UpdateTime(int used)
        {
            if (!HasClub())
            {
                return;
            }

            ClubParam club = param.club;
            int before = club.Time;
            // before is read first, so the animation starts from the value shown before the time
            // is consumed. A used of 0 or less skips consuming and draws the current value at
            // once.
            if (used > 0 && !club.TryConsumeClubTime(used))
            {
                // 残りが足りない場合も 0 まで減らす
                club.AddClubTime(-used);
            }

            AnimateTime(before, club.Time);
        }

        /// <summary>
        /// CLUB_TIME_MAX が変わった後（料理の効果など）にゲージを描き直す。
        /// </summary>
        public void RefreshTimeUIAfterMaxChanged(int beforeMax, int beforeTime)
        {
            if (!HasClub())
            {
                return;
            }

            ClubParam club = param.club;
            // The sparkle plays only when the max rose and this object is active. The time then
            // animates from the caller's beforeTime to the current value.
            if (club.TIME_MAX > beforeMax && timeEffect != null && isActiveAndEnabled)
            {
                timeEffect.Play();
            }
            AnimateTime(beforeTime, club.Time);
        }

        private int CurrentTime()
        {
            return HasClub() ? param.club.Time : 0;
        }

        private int CurrentTimeMax()
        {
            return HasClub() ? param.club.TIME_MAX : 0;
        }

        private void AnimateTime(int from, int to)
        {
            // Any running tween is stopped first, so the new one starts from the caller's from
            // value rather than from the midpoint on screen.
            if (timeCoroutine != null)
            {
                StopCoroutine(timeCoroutine);
                timeCoroutine = null;
            }

            // There is no tween for an unchanged value, an inactive object (StartCoroutine needs
            // an active one) or a duration of 0 or less; in those cases the final value is drawn
            // at once.
            if (from == to || !isActiveAndEnabled || timeAnimDuration <= 0f)
            {
                DrawTime(to);
                return;
            }
            timeCoroutine = StartCoroutine(CoAnimateTime(from, to));
        }

        private IEnumerator CoAnimateTime(float from, float to)
        {
            float t = 0f;
            while (t < timeAnimDuration)
            {
                // Unscaled time keeps the tween running when the time scale is 0.
                t += Time.unscaledDeltaTime;
                DrawTime(Mathf.Lerp(from, to, Mathf.Clamp01(t / timeAnimDuration)));
                yield return null;
            }
            // The end value is drawn before the handle is cleared, so the last frame lands exactly
            // on the target.
            DrawTime(to);
            timeCoroutine = null;
        }

        /// <summary>時間ゲージ・数値・枠を描く</summary>
        private void DrawTime(float time)
        {
            // The max is read from ClubParam on every draw, so a change to the max shows even in
            // the middle of a tween.
            int max = Mathf.Max(0, CurrentTimeMax());

            if (timeSlider != null)
            {
                timeSlider.minValue = 0f;
                timeSlider.maxValue = max > 0 ? max : 1f;
                timeSlider.value = Mathf.Clamp(time, 0f, max);
            }

            // Fractional tween values are rounded for the number and the fill count; for example,
            // 2.6 shows 3 and lights three fills.
            int shown = Mathf.Max(0, Mathf.RoundToInt(time));
            if (timeNum != null)
            {
                timeNum.text = shown.ToString();
            }

            for (int i = 0; i < timeSlots.Count; i++)
            {
                // Slots show up to the max, and fills show up to both the shown time and the max;
                // for example, max 5 with time 3 shows five slots, the first three filled.
                SetActive(timeSlots[i], i < max);
            }
            for (int i = 0; i < timeFills.Count; i++)
            {
                SetActive(timeFills[i], i < shown && i < max);
            }
        }

        private static void SetActive(GameObject go, bool active)
        {
            if (go != null && go.activeSelf != active)
            {
                go.SetActive(active);
            }
        }

        private bool HasClub()
        {
            return param != null && param.club != null;
        }
    }
}
