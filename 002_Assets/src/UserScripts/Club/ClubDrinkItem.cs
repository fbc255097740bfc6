/*
 * Shows one drink entry in the club drink list. SetItem fills the name, price and amount label,
 * plus a gauge of alcohol icons, from a DrinkData, then greys the entry out when it cannot be
 * chosen. Selection and pointer events from the EventSystem flip two flags, and each event
 * recomputes the gauge sprite through IsAlcoholHighlight. The gauge therefore switches to its
 * highlight sprite only while the item is interactable and selected or hovered. One material copy
 * made from grayScaleMaterial is shared by the item image and the gauge images, and it is
 * destroyed along with the component.
 */
using CommonLib.Manager;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UserScripts
{
    /// <summary>
    /// RequireComponent ensures GetComponent&lt;Button&gt; in CacheComponents finds a button on
    /// this object.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ClubDrinkItem : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("画像・ラベル")]
        [SerializeField] public Image itemImage;
        /// <summary>
        /// Gauge icons in display order. SetAlcoholActive shows the first Alcohol-level entries,
        /// and UpdateAlcoholVisual changes the sprite and colour of active entries only.
        /// </summary>
        [SerializeField] public List<GameObject> itemAlcohol = new List<GameObject>();
        /// <summary>
        /// Normal gauge sprite, also used while the item is disabled. itemAlcoholSpriteEnter is
        /// used only when IsAlcoholHighlight returns true.
        /// </summary>
        [SerializeField] public Sprite itemAlcoholSprite;
        [SerializeField] public Sprite itemAlcoholSpriteEnter;
        [SerializeField] public TextMeshProUGUI itemAmount;
        [SerializeField] public TextMeshProUGUI itemName;
        [SerializeField] public TextMeshProUGUI itemPrice;

        [Header("ButtonManager 対応")]
        [SerializeField] private Button button;
        [SerializeField] private ButtonManager buttonManager;

        [Tooltip("ButtonManager の FocusTarget=false 時でも、マウスホバーで酒量ゲージをハイライト表示する")]
        [SerializeField] private bool highlightOnPointerHover=true;

        [Header("非アクティブ時のカラー設定")]
        [SerializeField] private UnityEngine.Material grayScaleMaterial;
        /// <summary>
        /// Per-item copy of grayScaleMaterial, created lazily by EnsureRuntimeGrayMaterial. It is
        /// assigned to itemImage and every active gauge image, so a single _GrayScale value applies
        /// to all of them.
        /// </summary>
        private UnityEngine.Material runtimeGrayMaterial;
        // 非アクティブ状態の画像色（通常アイテムと明確に見分けられるよう単色のグレー）。
        // 透明度は保持せず、提供画像自体を潰さずグレーに単色化する。
        private static readonly byte kDisabledAlphaByte = 50; // 0-255 系（テキスト・酒AL用）
        /// <summary>
        /// Disabled text and gauge alpha is 50/255, about 0.196. The disabled item image instead
        /// keeps full alpha and is tinted with this opaque grey.
        /// </summary>
        private static readonly Color32 kDisabledImageColor = new Color32(170, 170, 170, 255);
        [SerializeField] private Color normalColor = Color.white;

        /// <summary>
        /// Text colours are captured once, the first time CacheOriginalTextColors runs (normally
        /// from Awake). colorsCached stops later calls from overwriting them, so disabled alpha is
        /// always rebuilt from these originals.
        /// </summary>
        private Color originalNameColor;
        private Color originalPriceColor;
        private Color originalAmountColor;
        private bool colorsCached;

        /// <summary>
        /// Selection and hover flags feed IsAlcoholHighlight. isInteractable holds the value from
        /// the last SetItem call and is passed to every gauge refresh.
        /// </summary>
        private bool isSelected;
        private bool isPointerOver;
        private bool isInteractable = true;

        private void Awake()
        {
            CacheComponents();
            CacheOriginalTextColors();
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, so references are
        /// filled in there as well.
        /// </summary>
        private void Reset()
        {
            CacheComponents();
        }

        private void OnDestroy()
        {
            // Materials created at runtime are not destroyed together with the GameObject, so this
            // copy is freed here.
            if (runtimeGrayMaterial != null)
            {
                Destroy(runtimeGrayMaterial);
                runtimeGrayMaterial = null;
            }
        }

        /// <summary>
        /// Fills only missing references from this GameObject, so references assigned in the
        /// inspector are kept.
        /// </summary>
        private void CacheComponents()
        {
            if (button == null)
            {
                button = GetComponent<Button>();
            }

            if (buttonManager == null)
            {
                buttonManager = GetComponent<ButtonManager>();
            }
        }

        /// <summary>
        /// The flags are cleared so a selection or hover from the previous item does not carry
        /// over. Order matters: SetAlcoholActive must run before ApplyInteractableVisual, because
        /// the gauge refresh only touches active icons.
        /// </summary>
        public void SetItem(DrinkData data, Sprite imageSprite, bool interactable)
        {
            CacheComponents();
            isInteractable = interactable;
            isSelected = false;
            isPointerOver = false;

            if (button != null)
            {
                button.interactable = interactable;
            }

            if (itemImage != null)
            {
                itemImage.sprite = imageSprite;
            }

            if (itemName != null)
            {
                itemName.text = data.DrinkName;
            }

            if (itemPrice != null)
            {
                // N0 gives no decimals and uses the current culture's group separator; for
                // example, 1500 becomes 1,500円 where that separator is a comma.
                itemPrice.text = data.Price.ToString("N0") + "円";
            }

            if (itemAmount != null)
            {
                // Only amounts 2, 3 and 4 have labels. Any other value, including 0 and 1, clears
                // the text.
                switch (data.Amount)
                {
                    case 2:
                        itemAmount.text = "少なめ";
                        break;
                    case 3:
                        itemAmount.text = "普通";
                        break;
                    case 4:
                        itemAmount.text = "多め";
                        break;
                    default:
                        itemAmount.text = "";
                        break;
                }
            }

            SetAlcoholActive(data.Alcohol);
            // Does nothing once the colours are cached. It captures them here only if Awake has
            // not run yet.
            CacheOriginalTextColors();
            ApplyInteractableVisual(isInteractable);
            // Skipped when the ButtonManager is missing or not active and enabled, so ForceRefresh
            // only reaches an active component.
            RefreshButtonManager();
        }

        private void CacheOriginalTextColors()
        {
            if (colorsCached)
            {
                return;
            }

            if (itemName != null)
            {
                originalNameColor = itemName.color;
            }

            if (itemPrice != null)
            {
                originalPriceColor = itemPrice.color;
            }

            if (itemAmount != null)
            {
                originalAmountColor = itemAmount.color;
            }

            colorsCached = true;
        }

        /// <summary>
        /// Creates the copy at most once, and only when a source material is assigned; otherwise
        /// runtimeGrayMaterial stays null.
        /// </summary>
        private void EnsureRuntimeGrayMaterial()
        {
            if (runtimeGrayMaterial == null && grayScaleMaterial != null)
            {
                runtimeGrayMaterial = new UnityEngine.Material(grayScaleMaterial);
            }
        }

        /// <summary>
        /// With a grey material, the item image gets _GrayScale 0 or 1 and is tinted normalColor or
        /// the opaque grey. Without one, the material is cleared and only the tint changes. Price
        /// and amount keep their original RGB and drop to alpha 50/255 when disabled, while the
        /// name keeps its original colour in both states.
        /// </summary>
        private void ApplyInteractableVisual(bool interactable)
        {
            if (itemImage != null)
            {
                // grayScaleMaterial が設定されていれば、非操作時はマテリアル自体を差し替えて完全な単色グレーにする。
                // マテリアル未設定の場合でも提供色を不透明のままグレーに上書きするフォールバックを用意する。
                if (grayScaleMaterial != null)
                {
                    EnsureRuntimeGrayMaterial();
                    itemImage.material = runtimeGrayMaterial;
                    itemImage.material.SetFloat("_GrayScale", interactable ? 0f : 1f);
                    itemImage.color = interactable ? normalColor : kDisabledImageColor;
                }
                else
                {
                    itemImage.material = null;
                    itemImage.color = interactable ? normalColor : kDisabledImageColor;
                }
            }

            // IsAlcoholHighlight returns false while isInteractable is false, so a disabled item
            // never shows the highlight sprite.
            UpdateAlcoholVisual(interactable, IsAlcoholHighlight());

            if (!colorsCached)
            {
                CacheOriginalTextColors();
            }

            if (itemAmount != null)
            {
                float alpha = interactable ? originalAmountColor.a : (kDisabledAlphaByte / 255f);
                itemAmount.color = new Color(
                    originalAmountColor.r,
                    originalAmountColor.g,
                    originalAmountColor.b,
                    alpha);
            }

            if (itemPrice != null)
            {
                float alpha = interactable ? originalPriceColor.a : (kDisabledAlphaByte / 255f);
                itemPrice.color = new Color(
                    originalPriceColor.r,
                    originalPriceColor.g,
                    originalPriceColor.b,
                    alpha);
            }

            if (itemName != null)
            {
                itemName.color = originalNameColor;
            }
        }

        /// <summary>
        /// Priority order: a non-interactable item gives false, then selection gives true, and
        /// hover counts only when highlightOnPointerHover is set.
        /// </summary>
        private bool IsAlcoholHighlight()
        {
            if (!isInteractable)
            {
                return false;
            }

            if (isSelected)
            {
                return true;
            }

            if (highlightOnPointerHover && isPointerOver)
            {
                return true;
            }

            return false;
        }

        private void UpdateAlcoholVisual(bool interactable, bool highlighted)
        {
            // Disabled items use the normal sprite regardless of highlight. For example,
            // interactable with highlighted true picks itemAlcoholSpriteEnter, and highlighted
            // false picks itemAlcoholSprite.
            Sprite targetSprite = !interactable
                ? itemAlcoholSprite
                : highlighted
                    ? itemAlcoholSpriteEnter
                    : itemAlcoholSprite;

            foreach (GameObject alcoholObj in itemAlcohol)
            {
                // Inactive icons are left untouched, so icons hidden by SetAlcoholActive keep
                // whatever sprite and colour they last had.
                if (alcoholObj == null || !alcoholObj.activeSelf)
                {
                    continue;
                }

                var img = alcoholObj.GetComponent<Image>();
                if (img == null)
                {
                    continue;
                }

                img.sprite = targetSprite;
                // Both branches set alpha to 1 or 50/255 and keep the icon's RGB. They differ only
                // in whether the shared grey material is assigned.
                if (grayScaleMaterial != null)
                {
                    // アイテム画像と同様、マテリアルでグレー化する（単色化）。
                    EnsureRuntimeGrayMaterial();
                    img.material = runtimeGrayMaterial;
                    img.material.SetFloat("_GrayScale", interactable ? 0f : 1f);

                    Color c = img.color;
                    c.a = interactable ? 1f : (kDisabledAlphaByte / 255f);
                    img.color = c;
                }
                else
                {
                    img.material = null;

                    Color c = img.color;
                    c.a = interactable ? 1f : (kDisabledAlphaByte / 255f);
                    img.color = c;
                }
            }
        }

        /// <summary>
        /// Shows icons by list index and hides the rest; for example, level 3 with five entries
        /// activates indices 0 to 2. A null entry still uses up its index, level 0 or below hides
        /// all icons, and a level above the count shows all.
        /// </summary>
        private void SetAlcoholActive(int level)
        {
            for (int i = 0; i < itemAlcohol.Count; i++)
            {
                if (itemAlcohol[i] == null)
                {
                    continue;
                }

                itemAlcohol[i].SetActive(i < level);
            }
        }

        private void RefreshButtonManager()
        {
            if (buttonManager == null || !buttonManager.isActiveAndEnabled)
            {
                return;
            }

            buttonManager.ForceRefresh();
        }

        public void OnSelect(BaseEventData eventData)
        {
            // Each of the four event handlers sets one flag and refreshes only the gauge; text and
            // item image colours are left as they are.
            isSelected = true;
            UpdateAlcoholVisual(isInteractable, IsAlcoholHighlight());
        }

        public void OnDeselect(BaseEventData eventData)
        {
            isSelected = false;
            UpdateAlcoholVisual(isInteractable, IsAlcoholHighlight());
        }

        /// <summary>マウスでこのアイテムにホバーした際、酒量ゲージをハイライト表示する。</summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            isPointerOver = true;
            UpdateAlcoholVisual(isInteractable, IsAlcoholHighlight());
        }

        /// <summary>マウスがこのアイテムから外れた際、酒量ゲージを通常表示に戻す。</summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            isPointerOver = false;
            UpdateAlcoholVisual(isInteractable, IsAlcoholHighlight());
        }
    }
}
