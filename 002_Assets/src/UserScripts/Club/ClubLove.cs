/*
 * Shows the selected heroine's Love number and the LovePoint heart and partial-heart gauges, and
 * animates increases. Each frame, Update calls UpdateLove, which reads the heroine data from
 * param, writes the three UI parts and then passes the values to CheckLoveIncrease. That method
 * compares them with the previous frame's baseline. A Love rise plays the bounce and the love
 * effect, and a LovePoint rise plays the gauge effect. The baseline is dropped on enable, on an
 * empty display and on a heroine change, so those moments never count as gains. The bounce scales
 * a resolved target around a rest scale captured once.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    /// <summary>
    /// 選択中ヒロインの Love / LovePoint をUIに表示する MonoBehaviour。
    ///
    /// 値の増加を検知して、数値のバウンドとキラキラエフェクトを再生する。
    /// </summary>
    public class ClubLove : MonoBehaviour
    {
        /// <summary>情報管理本体</summary>
        [SerializeField]
        public Adv adv;

        /// <summary>指揮(未設定時は親から取得)</summary>
        [SerializeField]
        public Slg slg;

        /// <summary>セーブ情報</summary>
        [SerializeField]
        public Param param;

        [Header("UI")]

        /// <summary>ハートゲージ(値0〜5)</summary>
        [SerializeField]
        public Slider loveSlider;

        /// <summary>Love の数値</summary>
        [SerializeField]
        public TextMeshProUGUI loveNum;

        /// <summary>LovePoint(ハート1つ分の進み具合 0〜1)のスライダー</summary>
        [SerializeField]
        public Slider lovePointSlider;

        [Header("Bounce")]

        [Tooltip("バウンドさせる対象。未設定なら子オブジェクト \"Love\"(無ければ自身)。")]
        [SerializeField]
        private Transform bounceTarget;

        /// <summary>bounceTarget 未設定時に子から探す対象名。</summary>
        [Tooltip("bounceTarget 未設定時に子から探す対象名。")]
        [SerializeField]
        private string bounceTargetChildName = "Love";

        /// <summary>最初のポンの最大スケール倍率(大きさ)。1=変化なし。</summary>
        [Tooltip("最初のポンの最大スケール倍率(大きさ)。1=変化なし。")]
        [SerializeField]
        private float bounceScale = 1.3f;

        /// <summary>バウンド全体の時間(秒)。小さいほど速い。</summary>
        [Tooltip("バウンド全体の時間(秒)。小さいほど速い。")]
        [SerializeField]
        private float bounceDuration = 0.4f;

        /// <summary>弾む回数。1=ポン1回、2以上でぼよんぼよんと繰り返す。</summary>
        [Tooltip("弾む回数。1=ポン1回、2以上でぼよんぼよんと繰り返す。")]
        [SerializeField]
        private int bounceCount = 2;

        /// <summary>弾みの減衰の強さ。大きいほど2回目以降が小さく早く収まる。</summary>
        [Tooltip("弾みの減衰の強さ。大きいほど2回目以降が小さく早く収まる。")]
        [SerializeField]
        private float bounceDamping = 1.5f;

        [Header("Effect")]

        [Tooltip("Love(数値)が増えた時に出すキラキラ。Love/Effect を割り当てる。")]
        [SerializeField]
        private ClubLovePointEffect loveEffect;

        [Tooltip("LovePoint(ゲージ)が増えた時に出すキラキラ。LovePoint/Effect を割り当てる。")]
        [SerializeField]
        private ClubLovePointEffect lovePointEffect;

        /// <summary>LovePointは100が1ハート分</summary>
        private const int PointStep = 100;

        /// <summary>ハート最大は5</summary>
        private const int PointMaxSteps = 5;

        /// <summary>直前フレームのLove値(増加検知用)</summary>
        private int prevLove;

        /// <summary>直前フレームのLovePoint値(増加検知用)</summary>
        private int prevLovePoint;

        /// <summary>直前フレームの選択ヒロインID(ヒロイン切替を増加と誤検知しない用)</summary>
        private string prevHeroineId;

        /// <summary>prevLove/prevLovePoint がその時点の値で初期化済みか</summary>
        private bool loveInitialized;

        /// <summary>GameObjectが有効化された時に、基準値を取り直して表示を更新する。</summary>
        private void OnEnable()
        {
            // Values may have changed while the object was disabled. Clearing the flag makes the
            // next read a new baseline instead of an increase that would fire effects on re-show.
            loveInitialized = false;
            UpdateLove();
        }
        private void Update()
        {
            // 毎フレーム表示を更新する
            UpdateLove();
        }

        /// <summary>
        /// 選択中ヒロインの LovePoint/Love を読み、各UIを更新する。
        ///
        /// ・ハートゲージは LovePoint を100で割って切り上げた本数(0〜5)。
        /// ・数値は Love をそのまま表示する。
        /// ・LovePoint スライダーは 100 で割った余りの割合(余り0で満タン、0以下は空)。
        /// </summary>
        public void UpdateLove()
        {
            // Missing save data or tables clear the display and the baseline.
            if (param == null || param.club == null || param.tbl == null)
            {
                ClearLoveUI();
                return;
            }

            string heroineId = param.club.SelectHeroine;

            // ヒロイン未選択時は表示を空にする
            if (string.IsNullOrEmpty(heroineId))
            {
                ClearLoveUI();
                return;
            }

            HeroineData heroineData = param.tbl.GetHeroineData(heroineId);
            // Negative stored values are treated as 0, both for display and for increase
            // detection.
            int love = Mathf.Max(0, heroineData.Love);
            int lovePoint = Mathf.Max(0, heroineData.LovePoint);

            // ハート本数。LovePoint を PointStep で割って切り上げ、0〜PointMaxSteps に収める。
            int heartCount = 0;
            if (lovePoint > 0)
            {
                // Example: 250 points gives 2.5, rounded up to 3 hearts. 101 already gives 2
                // hearts, and 600 gives 6, which is clamped to 5 below.
                heartCount = Mathf.CeilToInt((float)lovePoint / PointStep);
            }
            heartCount = Mathf.Clamp(heartCount, 0, PointMaxSteps);

            if (loveSlider != null)
            {
                loveSlider.minValue = 0f;
                loveSlider.maxValue = PointMaxSteps;
                loveSlider.wholeNumbers = true;
                loveSlider.value = heartCount;
            }

            if (loveNum != null)
            {
                loveNum.text = love.ToString();
            }

            // ---- LovePoint(ゲージ) → スライダー(0〜1) ----
            // ハート1つ分(PointStep)で割った余りを割合にする。余り0は満タン。
            float pointSliderValue = 0f;
            if (lovePoint > 0)
            {
                // Example: 250 leaves 50, so the gauge shows 0.5. 300 leaves 0 and shows a full
                // gauge, matching the 3 hearts counted above. 0 points keeps the gauge empty.
                int pointMod = lovePoint % PointStep;
                if (pointMod == 0)
                {
                    pointSliderValue = 1f;
                }
                else
                {
                    pointSliderValue = (float)pointMod / PointStep;
                }
            }

            if (lovePointSlider != null)
            {
                lovePointSlider.minValue = 0f;
                lovePointSlider.maxValue = 1f;
                lovePointSlider.value = Mathf.Clamp01(pointSliderValue);
            }

            // Detection runs after the UI is written, so effects play on the frame the new values
            // first appear.
            CheckLoveIncrease(heroineId, love, lovePoint);
        }

        /// <summary>
        /// Love(数値)/LovePoint(ゲージ)の増加を検知してエフェクトを出す。
        /// - LovePoint増 → LovePointのエフェクト
        /// - Love増     → バウンド + Loveのエフェクト
        /// 初回やヒロイン切替時は基準値を取り直すだけで、増加とはみなさない。
        /// </summary>
        private void CheckLoveIncrease(string heroineId, int love, int lovePoint)
        {
            // 初回 または ヒロイン切替時はベースラインを取り直す
            if (!loveInitialized || heroineId != prevHeroineId)
            {
                // Re-baselining on a heroine change stops a switch to a heroine with higher values
                // from looking like a gain.
                prevHeroineId = heroineId;
                prevLove = love;
                prevLovePoint = lovePoint;
                loveInitialized = true;
                return;
            }

            // Only strict rises count. A drop or no change just moves the baseline and plays
            // nothing.
            bool loveIncreased = love > prevLove;
            bool pointIncreased = lovePoint > prevLovePoint;

            prevLove = love;
            prevLovePoint = lovePoint;

            if (loveIncreased)
            {
                PlayBounce();
            }

            if (pointIncreased && lovePointEffect != null)
            {
                lovePointEffect.Play();
            }

            if (loveIncreased && loveEffect != null)
            {
                loveEffect.Play();
            }
        }

        /// <summary>
        /// Love増加時の「ポン」。対象のスケールを数回弾ませて戻す。
        /// 有効時のみコルーチンを起動する(無効時は何もしない)。
        /// </summary>
        public void PlayBounce()
        {
            // Coroutines cannot start on an inactive object, so a rise while hidden plays no
            // bounce.
            if (!isActiveAndEnabled)
            {
                return;
            }

            // The rest scale is taken only once, so a bounce that interrupts another restarts from
            // the true rest scale rather than from a mid-bounce size.
            CaptureRestScale();

            // Stopping the running bounce leaves only one coroutine writing the target's scale.
            if (bounceCoroutine != null)
            {
                StopCoroutine(bounceCoroutine);
                bounceCoroutine = null;
            }

            bounceCoroutine = StartCoroutine(BounceRoutine());
        }

        /// <summary>元スケールを一度だけ採取する</summary>
        private void CaptureRestScale()
        {
            if (restScaleCaptured)
            {
                return;
            }

            restScale = ResolveTarget().localScale;
            restScaleCaptured = true;
        }

        /// <summary>バウンド対象。優先: bounceTarget → 子名 bounceTargetChildName → 自身</summary>
        private Transform ResolveTarget()
        {
            // The result is cached, including the fallback to this object, so a matching child
            // added later is not picked up.
            if (resolvedTarget != null)
            {
                return resolvedTarget;
            }

            if (bounceTarget != null)
            {
                resolvedTarget = bounceTarget;
                return resolvedTarget;
            }

            if (!string.IsNullOrEmpty(bounceTargetChildName))
            {
                Transform child = FindDeepChild(transform, bounceTargetChildName);
                if (child != null)
                {
                    resolvedTarget = child;
                    return resolvedTarget;
                }
            }

            resolvedTarget = transform;
            return resolvedTarget;
        }

        /// <summary>名前でサブツリーを探索する(直下を先に調べ、次に各子の配下を調べる)</summary>
        private static Transform FindDeepChild(Transform root, string name)
        {
            // Direct children are checked before any grandchild, so a direct child named Love wins
            // over a deeper one. The search then recurses into each child in order.
            int count = root.childCount;
            for (int i = 0; i < count; i++)
            {
                Transform child = root.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }
            }
            for (int i = 0; i < count; i++)
            {
                Transform found = FindDeepChild(root.GetChild(i), name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// ポン: 「ぼよん」と弾ませる(ローカルスケール)。
        /// localScale = restScale * (1 + amp * decay * |sin(pi*n*b)|)
        ///  amp   = bounceScale - 1
        ///  n     = bounceCount(弾む回数)
        ///  b     = 経過割合(0〜1)
        ///  decay = (1-b)^damping を最初の山の位置で1になるよう正規化した減衰
        /// </summary>
        private IEnumerator BounceRoutine()
        {
            Transform target = ResolveTarget();

            float amp = bounceScale - 1f;
            // These guards keep the math defined: duration is at least 0.0001 s to avoid dividing
            // by zero, there is at least one hump, and damping is never negative.
            float total = Mathf.Max(0.0001f, bounceDuration);
            int humps = Mathf.Max(1, bounceCount);
            float damping = Mathf.Max(0f, bounceDamping);

            // 最初の山(b = 1/(2n))で減衰が1になるように正規化する
            float maxBase = 1f / (2f * humps);
            // With the defaults (count 2, damping 1.5, scale 1.3), maxBase is 0.25 and norm =
            // 0.75^1.5 ≈ 0.65. At b = 0.25 decay is 1 and the wave peaks, giving 1.3. At b = 0.75
            // decay is 0.125/0.65 ≈ 0.19, giving about 1.06.
            float norm = Mathf.Pow(1f - maxBase, damping);
            // A tiny norm, such as one hump with damping above about 13, is replaced by 1.
            // Dividing by it would otherwise blow the peak up to a huge scale.
            if (norm < 0.0001f)
            {
                norm = 1f;
            }

            float t = 0f;
            while (t < total)
            {
                // Unscaled time lets the bounce play even while Time.timeScale is 0.
                t += Time.unscaledDeltaTime;
                float b = Mathf.Clamp01(t / total);

                // 減衰
                float decay = Mathf.Pow(1f - b, damping) / norm;

                // 弾みの波(n個の山)
                float wave = Mathf.Abs(Mathf.Sin(Mathf.PI * humps * b));

                float factor = 1f + amp * decay * wave;
                target.localScale = restScale * factor;

                yield return null;
            }

            // The last frame can leave a small offset, so the scale is set back exactly and the
            // running-bounce marker is cleared.
            target.localScale = restScale;
            bounceCoroutine = null;
        }

        /// <summary>表示を空にし、増加検知の基準値をリセットして誤検知を防ぐ</summary>
        private void ClearLoveUI()
        {
            // Resetting the baseline means the first valid read after an empty state is not taken
            // as an increase.
            loveInitialized = false;

            if (loveSlider != null)
            {
                loveSlider.minValue = 0f;
                loveSlider.maxValue = PointMaxSteps;
                loveSlider.value = 0f;
            }

            if (loveNum != null)
            {
                loveNum.text = "0";
            }

            if (lovePointSlider != null)
            {
                lovePointSlider.minValue = 0f;
                lovePointSlider.maxValue = 1f;
                lovePointSlider.value = 0f;
            }
        }

        /// <summary>静止時スケール(バウンド対象の localScale の初期値)</summary>
        private Vector3 restScale = Vector3.one;
        public bool IsAnimating
        {
            get
            {
                // True while the bounce or either sparkle effect is still running.
                return bounceCoroutine != null ||
                       (loveEffect != null && loveEffect.IsPlaying) ||
                       (lovePointEffect != null && lovePointEffect.IsPlaying);
            }
        }

        private void Reset()
        {
            if (slg == null)
            {
                // Reset runs when the component is added or reset in the editor. The search
                // includes this object and inactive parents.
                slg = GetComponentInParent<Slg>(true);
            }
        }

        private void Awake()
        {
            if (slg == null)
            {
                slg = GetComponentInParent<Slg>(true);
            }

            // Capturing here, before any bounce can run, records the target's untouched scale.
            CaptureRestScale();
        }

        private void OnDisable()
        {
            if (bounceCoroutine != null)
            {
                StopCoroutine(bounceCoroutine);
                bounceCoroutine = null;
            }

            // バウンド途中で止めた場合に備えてスケールを静止位置に戻す。
            if (restScaleCaptured)
            {
                // Without this, stopping mid-bounce would leave the target enlarged the next time
                // it is shown.
                ResolveTarget().localScale = restScale;
            }
        }

        /// <summary>進行中のバウンドコルーチン(重複再生防止)</summary>
        private Coroutine bounceCoroutine;

        /// <summary>解決済みのバウンド対象キャッシュ</summary>
        private Transform resolvedTarget;

        /// <summary>restScale を採取済みか</summary>
        private bool restScaleCaptured;
    }
}
