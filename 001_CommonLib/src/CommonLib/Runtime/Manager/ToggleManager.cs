/*
 * Lets input code flip a Unity Toggle by calling Toggle(), and reports through IsFocusTarget
 * whether the object should take automatic focus. The Toggle reference is looked up lazily, so a
 * call that comes before Awake still finds the component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CommonLib.Manager
{
    /// <summary>
    /// Toggle 版の ButtonManager。
    /// SelectableManager / InputActionManager から Submit・左右入力で切り替えられ、
    /// IsFocusTarget で自動フォーカスの対象にするかを決める。
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Toggle))]
    public class ToggleManager : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Toggle toggle;

        [Header("Focus")]
        [SerializeField] private bool focusTarget = true;

        public bool IsFocusTarget
        {
            get { return focusTarget; }
        }

        private void Awake()
        {
            CacheComponents();
        }

        /// <summary>
        /// Submit / 左右入力から呼び出し。ON/OFF を反転する
        /// </summary>
        public void Toggle()
        {
            // The component is looked up again here because Toggle() may be called before Awake
            // has run or with the serialized reference left empty.
            CacheComponents();
            if (toggle == null) return;
            // A non-interactable Toggle is left as it is, the same way a disabled control ignores
            // clicks.
            if (!toggle.interactable) return;

            toggle.isOn = !toggle.isOn;
        }

        private void CacheComponents()
        {
            if (toggle == null)
                toggle = GetComponent<Toggle>();
        }
    }
}
