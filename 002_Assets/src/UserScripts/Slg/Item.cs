/*
 * Fills one row of the item list. SetItem fills the image and labels from ItemData, sets whether
 * the use button is interactable, and grays the row when it is not. The name label's color is
 * captured once, on the first SetItem or SetGrayOut. Every later gray-out is derived from that
 * saved color, so toggling does not compound the alpha.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    /// <summary>
    /// アイテム画面（SlgItem）一覧の1行
    /// </summary>
    public class Item : MonoBehaviour
    {
        [Header("画像・ラベル")]
        [SerializeField] public Image itemImage;
        [SerializeField] public TextMeshProUGUI itemName;
        [SerializeField] public TextMeshProUGUI itemDetail;
        [SerializeField] public TextMeshProUGUI itemNum;

        [Header("ボタン")]
        [SerializeField] public Button buttonUse;

        [Header("非アクティブ時のカラー設定")]
        [SerializeField] private Color normalColor = Color.white;
        [SerializeField] private Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 0.6f);
        [SerializeField] private float disabledTextAlpha = 0.5f;

        /// <summary>
        /// Captured once, so a later change to the label's color is not picked up.
        /// </summary>
        private Color originalNameColor;
        private bool colorsCached;

        public void SetItem(ItemData data, Sprite sprite, bool interactable)
        {
            if (itemImage != null)
            {
                itemImage.sprite = sprite;
            }

            if (itemName != null)
            {
                itemName.text = data.ItemName;
            }

            if (itemDetail != null)
            {
                itemDetail.text = data.Detail;
            }

            if (itemNum != null)
            {
                itemNum.text = data.Num.ToString();
            }

            if (buttonUse != null)
            {
                buttonUse.interactable = interactable;
            }

            CacheOriginalTextColors();
            // Graying follows the inverse of interactable, so after SetItem a disabled button
            // always comes with a grayed row.
            SetGrayOut(!interactable);
        }

        public void SetGrayOut(bool grayOut)
        {
            CacheOriginalTextColors();

            if (itemImage != null)
            {
                itemImage.color = grayOut ? disabledColor : normalColor;
            }

            if (itemName != null)
            {
                // Replaces the alpha outright instead of scaling it. An original alpha of 0.8
                // becomes 0.5 with the default setting.
                itemName.color = grayOut
                    ? new Color(originalNameColor.r, originalNameColor.g, originalNameColor.b, disabledTextAlpha)
                    : originalNameColor;
            }
        }

        private void CacheOriginalTextColors()
        {
            if (colorsCached)
            {
                return;
            }

            if (itemName != null) originalNameColor = itemName.color;
            // Set even when itemName is null, so the capture runs at most once.
            colorsCached = true;
        }
    }
}
