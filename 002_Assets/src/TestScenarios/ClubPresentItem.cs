/*
 * Fills one gift row with the item's sprite, name and club gift description, then tints it for its
 * interactable state. SetItem records the state, writes the fields and stores the name's colour
 * once. It then sets the image to normalColor and restores that name colour, or sets the image to
 * disabledColor and gives the name the same colour with alpha set to disabledTextAlpha.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
	public class ClubPresentItem : MonoBehaviour
	{
		[Header("画像・ラベル")]
		[SerializeField] public Image itemImage;           // 画像
		[SerializeField] public TextMeshProUGUI itemName;  // 項目名
		[SerializeField] public TextMeshProUGUI itemDetail;// 説明文
		[Header("非アクティブ時のカラー設定")]
		[SerializeField] private Color normalColor = Color.white;       // アクティブ時のカラー
		[SerializeField] private Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 0.6f); // 非アクティブ時のカラー
		[SerializeField] private float disabledTextAlpha = 0.5f;        // 非アクティブ時の項目名の透明度
		private bool isInteractable = true;                // タップ可否
		private Color originalNameColor;
		private Color originalPriceColor;
		private Color originalAmountColor;
		private bool colorsCached;

		public void SetItem(ItemData data, Sprite imageSprite, bool interactable)
		{
			isInteractable = interactable;

			// 画像
			if (itemImage != null)
			{
				itemImage.sprite = imageSprite;
			}

			// 項目名
			if (itemName != null)
			{
				itemName.text = data.ItemName;
			}

			// 説明文
			if (itemDetail != null)
			{
				itemDetail.text = data.ClubPresentDetail;
			}

			CacheOriginalTextColors();
			ApplyInteractableVisual(isInteractable);
		}

		private void CacheOriginalTextColors()
		{
			// The name colour is stored only on the first call per instance, so later calls
			// restore that first colour rather than any colour set since.
			if (colorsCached)
			{
				return;
			}

			if (itemName != null) originalNameColor = itemName.color;

			colorsCached = true;
		}

		private void ApplyInteractableVisual(bool interactable)
		{
			Color targetColor = interactable ? normalColor : disabledColor;

			if (itemImage != null)
			{
				itemImage.color = targetColor;
			}

			if (!colorsCached)
			{
				CacheOriginalTextColors();
			}

			if (itemName != null)
			{
				if (interactable)
				{
					itemName.color = originalNameColor;
				}
				else
				{
					// Only the alpha changes, so a white name with disabledTextAlpha 0.5 becomes
					// half-transparent white.
					itemName.color = new Color(originalNameColor.r, originalNameColor.g, originalNameColor.b, disabledTextAlpha);
				}
			}
		}
	}
}
