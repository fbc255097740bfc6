/*
 * Scrolls two copies of one bubble image upward in an endless loop and sways them sideways. Image
 * A sits at scrollY and image B exactly one image height below it, so when scrollY wraps back by
 * that height the pair looks the same and the motion appears seamless. Start caches the sizes,
 * picks a random speed and sway phase, and places the images. Update advances scrollY, picks a new
 * random horizontal offset on each wrap, eases toward it and calls UpdateBubblePositions, which
 * adds a sine sway and can clamp x inside the parent's width.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    /// <summary>
    /// 同じ泡画像2枚（TopBG, BottomBG）を縦に並べて下から上へループスクロールさせ、横方向に揺らす。
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class BubbleFloatAnimator : MonoBehaviour
    {
        [Header("スクロールさせる対象（同じ画像を2枚）")]
        [SerializeField] RectTransform bubbleA; // TopBG
        [SerializeField] RectTransform bubbleB; // BottomBG

        [Header("上昇速度 (px/sec)")]
        [SerializeField] float minSpeed = 30f;
        [SerializeField] float maxSpeed = 80f;

        [Header("横方向の揺れ（任意）")]
        [SerializeField] float swayAmplitude = 20f;
        [SerializeField] float swaySpeed = 1f;

        [Header("ループごとの横位置変化（任意）")]
        [SerializeField]
        bool enableLoopXShift = true;

        [Tooltip("ループ境目で中心Xをどれだけ変えるか（±）")]
        [SerializeField]
        float loopXShiftRange = 50f;

        [Tooltip("中心Xの変化を滑らかにする時間（秒）。0.1〜0.3推奨")]
        [SerializeField]
        float loopXShiftSmoothTime = 0.2f;

        [Header("はみ出し防止（任意）")]
        [SerializeField] bool clampInsideParent = true;

        RectTransform parentRect;

        float scrollY;
        /// <summary>
        /// Read once in Start from bubbleA and also used as the spacing for bubbleB, so later size
        /// changes are not picked up.
        /// </summary>
        float segmentHeight;

        float viewWidth;
        /// <summary>
        /// The scene x of bubbleA at Start; all horizontal motion is measured from it.
        /// </summary>
        float centerX;

        // Loop 境目で目標値を更新しておき、その後スムーズに収束させる
        float centerXOffsetTarget;   // 目標中心Xオフセット
        float centerXOffsetCurrent;  // 現在中心Xオフセット（スムーズ）
        float centerXOffsetVel;      // SmoothDamp用

        float swayPhase;

        float speed;

        void Start()
        {
            parentRect = GetComponent<RectTransform>();
            // Without both targets the component disables itself, which also stops Update.
            if (bubbleA == null || bubbleB == null)
            {
                Debug.LogError("[BubbleFloatAnimator] bubbleA / bubbleB をインスペクターで割り当ててください。");
                enabled = false;
                return;
            }

            segmentHeight = bubbleA.rect.height;
            viewWidth = parentRect.rect.width;

            // 初期はシーン配置の位置を中心にする
            centerX = bubbleA.anchoredPosition.x;

            centerXOffsetTarget = 0f;
            centerXOffsetCurrent = 0f;
            centerXOffsetVel = 0f;

            // A random phase in [0, 2π) means instances started together do not sway in step.
            swayPhase = Random.Range(0f, Mathf.PI * 2f);
            speed = Random.Range(minSpeed, maxSpeed);

            scrollY = 0f;

            // すぐに初期位置へ反映
            UpdateBubblePositions(immediate: true);
        }

        void Update()
        {
            // スクロール（下から上にループ）
            scrollY += speed * Time.deltaTime;

            // セグメントをまたいだら scrollY を戻して、次のループ用の中心Xを決める
            if (scrollY >= segmentHeight)
            {
                // Subtracting instead of zeroing keeps the overshoot: with height 400, scrollY 390
                // and a 25 px step, it becomes 15, not 0.
                scrollY -= segmentHeight;

                if (enableLoopXShift && loopXShiftRange > 0f)
                {
                    centerXOffsetTarget = Random.Range(-loopXShiftRange, loopXShiftRange);
                }
            }

            // スムーズに centerXOffsetTarget に近づける
            if (enableLoopXShift && loopXShiftSmoothTime > 0f)
            {
                // The offset eases toward a new target over roughly smoothTime seconds instead of
                // jumping at the wrap.
                centerXOffsetCurrent = Mathf.SmoothDamp(
                    centerXOffsetCurrent,
                    centerXOffsetTarget,
                    ref centerXOffsetVel,
                    loopXShiftSmoothTime
                );
            }
            else
            {
                centerXOffsetCurrent = centerXOffsetTarget;
            }

            UpdateBubblePositions(immediate: false);
        }

        void UpdateBubblePositions(bool immediate)
        {
            // 横は「初期中心X ＋ 周期ごとのオフセットSmoothDamp」＋サイン波の揺れ
            float swayOffsetX = Mathf.Sin(Time.time * swaySpeed + swayPhase) * swayAmplitude;

            float x = centerX + centerXOffsetCurrent + swayOffsetX;

            // 画面内にクランプ（泡の画像が画面外に出ないように）
            if (clampInsideParent)
            {
                float imageWidth = bubbleA.rect.width;
                float halfWidth = imageWidth * 0.5f;
                float viewHalf = viewWidth * 0.5f;

                // The bounds are symmetric around 0, so x = 0 is treated as the parent's center.
                // With a parent 1000 wide and an image 600 wide, x stays in [-200, 200]. An image
                // wider than the parent gives minX > maxX, and then no clamp is applied.
                float minX = -viewHalf + halfWidth;
                float maxX = viewHalf - halfWidth;

                if (minX <= maxX)
                    x = Mathf.Clamp(x, minX, maxX);
            }

            // Y は scrollY によるスクロール
            Vector2 posA = new Vector2(x, scrollY);
            Vector2 posB = new Vector2(x, scrollY - segmentHeight);

            bubbleA.anchoredPosition = posA;
            bubbleB.anchoredPosition = posB;
        }
    }
}
