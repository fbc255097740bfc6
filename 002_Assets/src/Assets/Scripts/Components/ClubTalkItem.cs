/*
 * Shows one gift entry of the club talk item list: its sprite, name and detail text, with a dimmed
 * look when it cannot be chosen. SetItem fills the fields, records the name color once, then tints
 * the image and sets the name alpha from the interactable flag.
 */
using CommonLib;
using CommonLib.EventSystem;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UserScripts
{
    /// <summary>
    /// クラブトークのアイテム選択画面に表示される個別アイテムの管理クラス
    /// </summary>
    public class ClubTalkItem : MonoBehaviour
    {
        [Header("画像・ラベル")]
        [SerializeField] public Image itemImage;
        [SerializeField] public TextMeshProUGUI itemName;
        [SerializeField] public TextMeshProUGUI itemDetail;

        [Header("非アクティブ時のカラー設定")]
        [SerializeField] private Color normalColor = Color.white;
        /// <summary>
        /// Image tint for items that cannot be chosen; normalColor is used otherwise.
        /// </summary>
        [SerializeField] private Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 0.6f);
        [SerializeField] private float disabledTextAlpha = 0.5f;

        /// <summary>
        /// Name color captured the first time SetItem runs. Later calls reuse it, so a dimmed alpha
        /// is never recorded as the original.
        /// </summary>
        private Color originalNameColor;
        private Color originalPriceColor;
        private Color originalAmountColor;
        private bool colorsCached;
        private bool isInteractable = true;

        public void SetItem(ItemData data, Sprite imageSprite, bool interactable)
        {
            isInteractable = interactable;

            if (itemImage != null)
                itemImage.sprite = imageSprite;

            if (itemName != null)
                itemName.text = data.ItemName;

            if (itemDetail != null)
                itemDetail.text = data.ClubTalkDetail;
       
            CacheOriginalTextColors();
            ApplyInteractableVisual(isInteractable);
        }

        private void CacheOriginalTextColors()
        {
            if (colorsCached)
                return;

            if (itemName != null)
                originalNameColor = itemName.color;

            colorsCached = true;
        }

        private void ApplyInteractableVisual(bool interactable)
        {
            Color imageColor = interactable ? normalColor : disabledColor;

            if (itemImage != null)
                itemImage.color = imageColor;

            if (!colorsCached)
                CacheOriginalTextColors();

            if (itemName != null)
            {
                if (interactable)
                {
                    itemName.color = originalNameColor;
                }
                else
                {
                    // Keeps the original red, green and blue and replaces only alpha; for example,
                    // a white name with disabledTextAlpha 0.5 becomes (1, 1, 1, 0.5).
                    itemName.color = new Color(
                        originalNameColor.r,
                        originalNameColor.g,
                        originalNameColor.b,
                        disabledTextAlpha);
                }
            }
        }
    }
}
