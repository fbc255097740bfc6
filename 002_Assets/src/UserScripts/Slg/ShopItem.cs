/*
 * Fills one row of the shop list in buy or sell mode. SetItem fills the image, name, detail, price
 * with separators and count, and shows only the buy button or only the sell button depending on
 * the mode. The name, price and detail colors are captured once. SetGrayOut derives both grayed
 * and normal colors from those saved values, so repeated calls do not compound the alpha. Unlike
 * Item, SetItem here leaves graying to the caller.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    /// <summary>
    /// ショップ（購入・売却）一覧の1行
    /// </summary>
    public class ShopItem : MonoBehaviour
    {
        [Header("画像・ラベル")]
        [SerializeField] public Image itemImage;
        [SerializeField] public TextMeshProUGUI itemName;
        [SerializeField] public TextMeshProUGUI itemDetail;
        [SerializeField] public TextMeshProUGUI itemPrice;
        [SerializeField] public TextMeshProUGUI itemNum;

        [Header("ボタン")]
        [SerializeField] public GameObject buttonBuy;
        [SerializeField] public GameObject buttonSell;

        [Header("グレー表示")]
        [SerializeField] private Color normalColor = Color.white;
        [SerializeField] private Color disabledImageColor = new Color(0.67f, 0.67f, 0.67f, 1f);
        [SerializeField] private float disabledTextAlpha = 0.5f;

        /// <summary>
        /// Saved once, on the first SetItem or SetGrayOut.
        /// </summary>
        private Color originalNameColor;
        private Color originalPriceColor;
        private Color originalDetailColor;
        private bool colorsCached;

        public void SetItem(ItemData data, Sprite thumb, bool isBuyMode, int price)
        {
            if (itemImage != null)
            {
                itemImage.sprite = thumb;
            }

            if (itemName != null)
            {
                itemName.text = data.ItemName;
            }

            if (itemDetail != null)
            {
                itemDetail.text = data.Detail;
            }

            if (itemPrice != null)
            {
                // "N0" formats with group separators and no decimals under the current culture, so
                // 12000 becomes "12,000円" where the culture uses commas.
                itemPrice.text = price.ToString("N0") + "円";
            }

            // 所持数（購入時は上限も出す）
            if (itemNum != null)
            {
                // In buy mode with a positive NumMax this shows "3/10". In sell mode, or when
                // NumMax is 0, it shows just "3".
                itemNum.text = (isBuyMode && data.NumMax > 0)
                    ? string.Format("{0}/{1}", data.Num, data.NumMax)
                    : data.Num.ToString();
            }

            // Exactly one of the two buttons ends up visible.
            SetBuyButtonVisible(isBuyMode);
            SetSellButtonVisible(!isBuyMode);

            // Capturing here, before any graying, saves the untinted colors, as long as
            // SetGrayOut(true) was not called first.
            CacheOriginalTextColors();
        }

        public void SetBuyButtonVisible(bool visible)
        {
            if (buttonBuy != null)
            {
                buttonBuy.SetActive(visible);
            }
        }

        public void SetSellButtonVisible(bool visible)
        {
            if (buttonSell != null)
            {
                buttonSell.SetActive(visible);
            }
        }

        public void SetGrayOut(bool grayOut)
        {
            CacheOriginalTextColors();

            if (itemImage != null)
            {
                itemImage.color = grayOut ? disabledImageColor : normalColor;
            }

            if (itemName != null)
            {
                itemName.color = WithAlpha(originalNameColor, grayOut);
            }

            if (itemPrice != null)
            {
                itemPrice.color = WithAlpha(originalPriceColor, grayOut);
            }

            if (itemDetail != null)
            {
                itemDetail.color = WithAlpha(originalDetailColor, grayOut);
            }
        }

        private Color WithAlpha(Color c, bool grayOut)
        {
            // Scales the saved alpha: 1 becomes 0.5 and 0.8 becomes 0.4 with the default setting.
            // When not grayed, the saved color is returned unchanged.
            return new Color(c.r, c.g, c.b, grayOut ? c.a * disabledTextAlpha : c.a);
        }

        private void CacheOriginalTextColors()
        {
            if (colorsCached)
            {
                return;
            }

            if (itemName != null) originalNameColor = itemName.color;
            if (itemPrice != null) originalPriceColor = itemPrice.color;
            if (itemDetail != null) originalDetailColor = itemDetail.color;
            colorsCached = true;
        }
    }
}
