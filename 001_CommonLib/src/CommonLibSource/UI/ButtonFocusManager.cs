/*
 * Shows or hides a target Image as the object gains and loses UI selection, with an option to
 * invert the mapping. Awake picks the Image, falling back to one on this object, and applies the
 * unfocused state; the select and deselect events then call the same Apply routine.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CommonLib.Manager
{
    /// <summary>
    /// 同じGameObjectにアタッチされたButtonManagerにアタッチして使用する<br />
    /// TargetImageを指定してSelectHandlerでそのImageをSetActive(true)に、<br />
    /// DeselectHandlerでそのImageをSetActive(false)にすることを想定したコンポーネントです。<br />
    /// 2種類の挙動を用意しています。<br />
    /// Inversion==falseの場合は通常の挙動（Selectで表示、Deselectで非表示）<br />
    /// Inversion==trueの場合は反転の挙動（Selectで非表示、Deselectで表示）<br />
    /// </summary>
    [RequireComponent(typeof(ButtonManager))]
    public class ButtonFocusManager : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// フォーカスするImage
        /// </summary>
        [Header("Target Image")]
        [SerializeField] private Image targetImage;
        /// <summary>
        /// 反転の挙動
        /// </summary>
        [Header("Option")]
        [SerializeField] private bool invert; 


        private void Awake()
        {
            if (targetImage == null)
                targetImage = GetComponent<Image>();

            // Starts in the unfocused state, so with invert on the image is visible from the
            // start.
            Apply(false);
        }

        public void OnSelect(BaseEventData eventData)
            => Apply(true);

        public void OnDeselect(BaseEventData eventData)
            => Apply(false);

        private void Apply(bool isFocused)
        {
            if (targetImage == null) return;

            // Example: invert true and selected gives false, hiding the image.
            bool active = invert ? !isFocused : isFocused;
            // When the Image sits on this same object, deactivating the object would also disable
            // this component and stop later select events, so only the Image component is toggled.
            if (targetImage.gameObject == gameObject)
                targetImage.enabled = active;
            else
                targetImage.gameObject.SetActive(active);
        }
    }
}
