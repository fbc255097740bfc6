/*
 * Fills one food card and dims it when the item cannot be chosen. SetItem writes the sprite, name,
 * detail and a price string, records the text colours once, then calls ApplyInteractableVisual.
 * When the card is disabled, the image is tinted light grey. If a grayscale material is assigned,
 * a per-card copy of it also gets its _GrayScale value set to 1. Price and detail text fall to a
 * fixed low alpha, while the name keeps its recorded colour. Every later call restores colours
 * from the values recorded on the first call, so the card can switch between states repeatedly
 * without drifting.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace UserScripts
{
    public class ClubFoodItem : MonoBehaviour
    {
        [Header("画像・ラベル")]
        [SerializeField] public Image itemImage;
        [SerializeField] public TextMeshProUGUI itemName;
        [SerializeField] public TextMeshProUGUI itemDetail;
        [SerializeField] public TextMeshProUGUI itemPrice;

        [Header("表示設定")]
        [Tooltip("有効時のベース色（通常は白）")]
        [SerializeField] private Color normalColor = Color.white;

        [Header("グレースケール（任意）")]
        [Tooltip("UI/GrayScale を使ったマテリアルを割り当て（任意）。未指定なら色変更のみで代替")]
        [SerializeField] private Material grayScaleMaterial;

        // 状態
        private bool isInteractable = true;

        // 実行時マテリアル（共有を避ける）
        private Material runtimeGrayMaterial;

        // 元の文字色キャッシュ（ほのかに薄く戻す用）
        private Color originalNameColor;
        /// <summary>
        /// Baseline colours are restored when the card is interactable, and their RGB is kept when
        /// it is faded.
        /// </summary>
        private Color originalPriceColor;
        private Color originalDetailColor;
        /// <summary>
        /// Stays true after the first capture, so faded colours are never recorded as the baseline.
        /// </summary>
        private bool colorsCached = false;

        // ほのかに薄くする定数
        private static readonly byte kDisabledAlphaByte = 50;
        /// <summary>
        /// Disabled text alpha is 50/255, about 0.196, no matter what alpha the text had before.
        /// </summary>
        private static readonly Color32 kDisabledImageColor = new Color32(170, 170, 170, 255); // ほのかに白寄りグレー（明るめ）

        public void SetItem(FoodData data, Sprite imageSprite, bool interactable)
        {
            this.isInteractable = interactable;

            if (itemImage != null)
            {
                itemImage.sprite = imageSprite;
            }

            if (itemName != null)
            {
                itemName.text = data.FoodName;
            }

            if (itemDetail != null)
            {
                itemDetail.text = data.Detail;
            }

            if (itemPrice != null)
            {
                // N0 adds the current culture's digit grouping with no decimals, so 1200 becomes
                // "1,200円" where the separator is a comma.
                itemPrice.text = data.Price.ToString("N0") + "円";
            }

            CacheOriginalTextColors();
            ApplyInteractableVisual(isInteractable);
        }

        private void CacheOriginalTextColors()
        {
            // Captures only once, because a second capture after a disabled state would store the
            // faded alpha and lose the real one.
            if (colorsCached) return;
            if (itemName != null) originalNameColor = itemName.color;
            if (itemDetail != null) originalDetailColor = itemDetail.color;
            if (itemPrice != null) originalPriceColor = itemPrice.color;
            colorsCached = true;
        }

        private void EnsureRuntimeGrayMaterial()
        {
            if (runtimeGrayMaterial == null && grayScaleMaterial != null)
            {
                // The copy is made once and reused, so setting _GrayScale on it does not change
                // the shared asset used by other cards.
                runtimeGrayMaterial = new Material(grayScaleMaterial);
            }
        }

        private void ApplyInteractableVisual(bool interactable)
        {
            // 画像処理（ほのかに薄くする版）
            if (itemImage != null)
            {
                if (grayScaleMaterial != null)
                {
                    EnsureRuntimeGrayMaterial();
                    itemImage.material = runtimeGrayMaterial;
                    // 0 leaves the sprite in colour and 1 makes it grey. The tint on the next line
                    // is applied in both cases.
                    itemImage.material.SetFloat("_GrayScale", interactable ? 0f : 1f);
                    itemImage.color = interactable ? normalColor : kDisabledImageColor;
                }
                else
                {
                    // マテリアルを外してデフォルトのマテリアルに戻す
                    itemImage.material = null;
                    // Without the material, greying falls back to the tint colour alone.
                    itemImage.color = interactable ? normalColor : kDisabledImageColor;
                }
            }

            if (!colorsCached) CacheOriginalTextColors();

            // 名前は色は変えない（統一）
            if (itemName != null)
            {
                // The name is reset every time so that it reads the same whether the card is
                // enabled or not.
                itemName.color = originalNameColor;
            }

            // 価格はアルファのみ下げる
            if (itemPrice != null)
            {
                // With an original price alpha of 1, an enabled card shows 1 and a disabled one
                // shows 50/255, about 0.2.
                float alpha = interactable ? originalPriceColor.a : (kDisabledAlphaByte / 255f);
                itemPrice.color = new Color(originalPriceColor.r, originalPriceColor.g, originalPriceColor.b, alpha);
            }

            // 明細もアルファのみ下げる
            if (itemDetail != null)
            {
                float alpha = interactable ? originalDetailColor.a : (kDisabledAlphaByte / 255f);
                itemDetail.color = new Color(originalDetailColor.r, originalDetailColor.g, originalDetailColor.b, alpha);
            }
        }
    }
}
