/*
 * Keeps a post item's height in step with its text wrap: height = offsetFromTop + wrap height +
 * bottomPadding, but never below minHeight. UpdateSize rebuilds the wrap layout, reads its height
 * and writes the result to a LayoutElement if one is present, or to the root's sizeDelta
 * otherwise. Update runs it every frame but writes only when the wrap height changed; OnEnable and
 * RefreshNow force a write.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    /// <summary>
    /// ExecuteAlways makes Awake, OnEnable and Update run in the editor too, so sizes update while
    /// editing the prefab.
    /// </summary>
    [ExecuteAlways]
    public class ZItemAutoResize : MonoBehaviour
    {
        [Header("ZItem のルート RectTransform（未指定なら自動取得）")]
        [SerializeField]
        private RectTransform zItemRoot;

        [Header("高さの基準にするラッパー (postWrap: Name/Account/Text をまとめた親)")]
        [SerializeField]
        private GameObject postWrap;
        [Header("最低高さ（Frame や Icon を含めたベース高さ）")]
        [SerializeField]
        private float minHeight = 200f;

        [Header("postWrap の下に空ける余白")]
        [SerializeField]
        private float bottomPadding = 16f;

        [Header("ZItem上端 → postWrap上端 までの距離（正の値）")]
        [Tooltip("postWrap の Anchor を上にして PosY = -70 なら 70 を指定します")]
        [SerializeField]
        private float offsetFromTop = 70f;

        [Header("※ZItem が LayoutGroup の子なら指定（任意）")]
        [SerializeField]
        private LayoutElement layoutElement;

        private RectTransform postWrapRect;

        /// <summary>
        /// Starts at -1 so that the first unforced call with an ordinary height still writes the
        /// size.
        /// </summary>
        private float lastWrapHeight = -1f;

        /// <summary>
        /// postWrapRect is resolved only here, so assigning a different postWrap later has no
        /// effect until Awake runs again.
        /// </summary>
        private void Awake()
        {
            if (zItemRoot == null)
            {
                zItemRoot = GetComponent<RectTransform>();
            }

            ResolvePostWrapRect();

            if (layoutElement == null)
            {
                layoutElement = GetComponent<LayoutElement>();
            }
        }

        private void OnEnable()
        {
            UpdateSize(force: true);
        }

        private void Update()
        {
            // postWrap の RectTransform を毎回確認して高さを取得
            UpdateSize(force: false);
        }

        private void ResolvePostWrapRect()
        {
            postWrapRect = null;

            if (postWrap != null)
            {
                postWrapRect = postWrap.GetComponent<RectTransform>();
            }
        }

        private void UpdateSize(bool force)
        {
            // Without the root or the wrap's RectTransform, nothing is measured or written.
            if (zItemRoot == null || postWrapRect == null)
            {
                return;
            }

            // postWrap のレイアウトを強制リビルド
            Canvas.ForceUpdateCanvases();
            // Rebuilding before reading means the height includes text changes from this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(postWrapRect);

            float wrapHeight = postWrapRect.rect.height;

            // --- 変化が小さければスキップ（毎フレームの無駄を減らす） ---
            if (!force && Mathf.Approximately(wrapHeight, lastWrapHeight))
            {
                return;
            }

            // Only the wrap height is compared, so edits to minHeight, bottomPadding or
            // offsetFromTop apply at the next forced call or wrap height change.
            lastWrapHeight = wrapHeight;

            // --- ZItem 全体の高さ算出 ---
            // offsetFromTop: ZItem/frame上端 → postWrap上端
            float calculatedHeight = offsetFromTop + wrapHeight + bottomPadding;
            // Example: 70 + 150 + 16 = 236 is used as is. A wrap of 80 gives 166, which is raised
            // to minHeight 200.
            calculatedHeight = Mathf.Max(minHeight, calculatedHeight);

            // --- 高さを ZItem 全体に反映 ---
            if (layoutElement != null)
            {
                // 親が LayoutGroup なら LayoutElement の preferredHeight に設定
                layoutElement.preferredHeight = calculatedHeight;
            }
            else
            {
                // 親がレイアウトでも無い場合は sizeDelta に設定
                Vector2 size = zItemRoot.sizeDelta;
                // sizeDelta.y equals the height only when the root's top and bottom anchors
                // coincide.
                size.y = calculatedHeight;
                zItemRoot.sizeDelta = size;
            }
        }

        // --- 外部から「今すぐ反映したい」とき用（Name の padding を変えた直後など） ---
        public void RefreshNow()
        {
            // Forces a write even if the wrap height matches the last one, for callers that just
            // changed content, such as ZItem.SetItem.
            UpdateSize(force: true);
        }
    }
}
