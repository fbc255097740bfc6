namespace UserScripts
{
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;
    using Utage;
    using CommonLib.EventSystem;

    /// <summary>
    /// 段階に応じてフレーム画像とスクロールバーを切替える UI。
    /// </summary>
    public class FinishCount : MonoBehaviour
    {
        // フレーム
        [SerializeField] public Image frame;

        // 段階ごとのフレーム画像 (0..5)
        [SerializeField] public Sprite[] frameSprites = new Sprite[6];
        // スクロールバー
        [SerializeField] public Scrollbar scrollbar;
        // パラメータ (終了回数表示フラグを参照)
        [SerializeField] public SystemParam systemParam;

        // 表示 / 非表示状態
        bool isActive;
        public bool IsActive { get => isActive; set => isActive = value; }

        // 進行中の sizeTween (新規呼び出し時に直前の tween を殺す)
        Tween sizeTween;

        // 連打時に Punch で拡大が累積しないよう、1 度だけキャプチャしたスケールを基準にする
        private Vector3 baseScale = Vector3.one;
        // baseScale がキャプチャ済みか (Awake 未呼出の場合は FinishCountShow() で遅延キャプチャする)
        bool baseScaleCaptured;

        void Awake()
        {
            CaptureBaseScale();
        }

        /// <summary>
        /// baseScale を 1 度だけキャプチャする (Awake / FinishCountShow の遅延キャプチャの双方から呼ぶ)。
        /// </summary>
        void CaptureBaseScale()
        {
            if (!baseScaleCaptured)
            {
                baseScale = transform.localScale;
                baseScaleCaptured = true;
            }
        }

        /// <summary>
        /// 外部から明示的に非表示にする。
        /// Punch 取消 + sizeTween kill + baseScale への復元を行う。
        /// </summary>
        public void FinishCountHide()
        {
            IsActive = false;
            sizeTween?.Kill();
            transform.DOKill();
            if (baseScaleCaptured)
            {
                transform.localScale = baseScale;
            }
            gameObject.SetActive(false);
        }

        public void FinishCountShow(string count)
        {
            // When the option is off the object is hidden, but IsActive and any running tweens are
            // left as they are.
            if (!systemParam.FinishCount)
            {
                // オプション側で「終了回数表示 = オフ」のときは非表示に倒す
                gameObject.SetActive(false);
                return;
            }

            IsActive = true;
            // count must be an integer string from 0 to 5. Other text throws on parse, and numbers
            // outside that range throw on the sprite index.
            int index = int.Parse(count);

            frame.sprite = frameSprites[0];

            gameObject.SetActive(true);
            frame.sprite = frameSprites[index];

            if (index == 5)
            {
                // At stage 5 the bar restarts from empty and tweens up to 0.2.
                scrollbar.size = 0f;
            }
            // Examples: index 5 gives 0.2, 3 gives 0.6 and 0 gives 1.2, which Scrollbar clamps to
            // 1.
            float target = (5 - index) * 0.2f + 0.2f;

            // 連打時の baseline 安定化:
            // - 前回 Punch の取消 (transform.DOKill)
            // - baseScale に強制補正して次の Punch の baseline を確定
            CaptureBaseScale();
            transform.DOKill();
            // Resetting to baseScale before each punch stops repeated calls from growing the scale
            // step by step.
            transform.localScale = baseScale;

            // 呼ばれるたびに拡大縮小を再生 (ヒットフィードバック)。
            transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0f), 0.3f, 10, 1f);

            sizeTween?.Kill();
            sizeTween = DOTween.To(
                () => scrollbar.size,
                x => scrollbar.size = x,
                target,
                0.5f
            ).SetEase(Ease.OutCubic);
        }
    }
}
