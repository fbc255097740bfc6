/*
 * Plays named sound effects for a uGUI Selectable. Pointer enter and selection play a hover key,
 * pointer click and submit play a click key, and a change on an attached Toggle plays a toggle
 * key. Each handler checks the same things in turn: the component is enabled, its own option flag
 * is on, and IsSelectableUsable passes; then it hands the key to PlaySe, which plays it through
 * the Sound component's se member. The Sound reference comes from the Inspector or is searched for
 * on enable, and the Toggle listener is added and removed with the component's enabled state. A
 * static counter shared by all instances lets outside code mute only the selection sound for a
 * while.
 */
using CommonLib.Manager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UtageCustom
{
    /// <summary>
    /// Unity 6 / 新Input System向け UI汎用SEカスタムコンポーネント
    /// 
    /// 役割:
    /// - UI要素にマウスカーソルが乗ったときSE再生
    /// - UI要素が選択されたときSE再生
    /// - Submit (決定) されたときSE再生
    /// - クリックされたときSE再生
    /// - Toggle値変更時SE再生
    /// 
    /// 注意:
    /// - 新Input System前提
    /// - Canvas下の StandaloneInputModule は削除してください
    /// - InputActionManager をシーンへ配置してください
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Selectable))]
    [AddComponentMenu("UtageCustom/Lib/UI/UguiButtonSeCustom")]
    public class UguiButtonSeCustom :
        MonoBehaviour,
        IPointerClickHandler,
        ISubmitHandler,
        IPointerEnterHandler,
        ISelectHandler
    {
        // ============================================================
        // Suppress Select SE
        // ============================================================

        // どの UguiButtonSeCustom から呼ばれても共有で効くようにstaticにする
        static int s_suppressSelectSeCount = 0;

        /// <summary>
        /// ISelectHandler 由来の hoverSe を抑制開始
        /// player placeholder 選択などで「選択SEだけ」を止めたい時に使う
        /// </summary>
        public static void BeginSuppressSelectSe()
        {
            // Calls nest, and each Begin needs one matching End. Selection stays muted while the
            // count is above zero: Begin, Begin, End leaves the count at 1 and OnSelect still
            // silent. Only OnSelect reads the counter, so pointer-enter sounds are unaffected.
            s_suppressSelectSeCount++;
        }

        /// <summary>
        /// ISelectHandler 由来の hoverSe 抑制終了
        /// </summary>
        public static void EndSuppressSelectSe()
        {
            // Clamped at zero so an extra End cannot push the count negative and cancel out a
            // later Begin.
            s_suppressSelectSeCount = Mathf.Max(0, s_suppressSelectSeCount - 1);
        }

        /// <summary>
        /// 現在 hoverSe を抑制中か
        /// </summary>
        public static bool IsSelectSeSuppressed => s_suppressSelectSeCount > 0;

        // ============================================================
        // Inspector
        // ============================================================

        [Header("SE Manager")]
        [SerializeField] public Sound sound;

        /// <summary>
        /// These keys are passed to sound.se.PlayByKey; a null or empty key makes that event silent
        /// without any warning.
        /// </summary>
        [Header("SE Name")]
        [SerializeField] private string clickSe = "Click";
        [SerializeField] private string hoverSe = "Highlight";
        [SerializeField] private string toggleSe = "Click";

        /// <summary>
        /// Each flag gates one handler. One pointer click on a Toggle can reach both OnPointerClick
        /// and, through the value change, OnToggleValueChanged, so both keys can play.
        /// </summary>
        [Header("Play Options")]
        [SerializeField] private bool playSeOnPointerEnter = true;
        [SerializeField] private bool playSeOnSelect = true;
        [SerializeField] private bool playSeOnSubmit = true;
        [SerializeField] private bool playSeOnPointerClick = true;
        [SerializeField] private bool playSeOnToggleValueChanged = true;

        [Header("PointerEnter")]
        [Tooltip("既に選択中の要素にマウスが乗ってもSEを鳴らさない")]
        [SerializeField] private bool suppressPointerEnterSeIfAlreadySelected = true;

        // ============================================================
        // Cache
        // ============================================================

        private Selectable selectable;
        private Button button;
        private Toggle toggle;

        /// <summary>
        /// Keeps the Toggle listener from being added twice, since both Awake and OnEnable try to
        /// register it.
        /// </summary>
        private bool toggleListenerRegistered = false;

        // ============================================================
        // Unity
        // ============================================================

        void Awake()
        {
            // Awake and OnEnable run the same setup, and each step acts only when its reference is
            // still missing or the listener is not yet added, so the second call on first enable
            // adds nothing.
            CacheComponents();
            AutoFindSeManager();
            RegisterToggleListener();
        }

        void OnEnable()
        {
            CacheComponents();
            AutoFindSeManager();
            RegisterToggleListener();
        }

        void OnDisable()
        {
            // Once the listener is removed, a disabled component no longer hears Toggle changes;
            // OnEnable adds it back.
            UnregisterToggleListener();
        }

        // ============================================================
        // Initialize
        // ============================================================

        void CacheComponents()
        {
            if (selectable == null)
            {
                selectable = GetComponent<Selectable>();
            }

            if (button == null)
            {
                button = GetComponent<Button>();
            }

            if (toggle == null)
            {
                toggle = GetComponent<Toggle>();
            }
        }

        void AutoFindSeManager()
        {
            // A Sound assigned in the Inspector or found earlier is kept, and no new search is
            // made.
            if (sound != null)
            {
                return;
            }

            // Parents are searched first, including inactive ones, so a Sound on an ancestor wins
            // over others in the scene; the scene-wide search runs only if none is found there.
            sound = GetComponentInParent<Sound>(true);

            if (sound == null)
            {
                sound = FindFirstObjectByType<Sound>();
            }
        }

        void RegisterToggleListener()
        {
            // Objects without a Toggle never register, so OnToggleValueChanged cannot run for
            // them.
            if (toggle == null)
            {
                return;
            }

            if (toggleListenerRegistered)
            {
                return;
            }

            toggle.onValueChanged.AddListener(OnToggleValueChanged);
            toggleListenerRegistered = true;
        }

        void UnregisterToggleListener()
        {
            if (toggle == null)
            {
                return;
            }

            if (!toggleListenerRegistered)
            {
                return;
            }

            toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
            toggleListenerRegistered = false;
        }

        // ============================================================
        // Pointer Event
        // ============================================================

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!enabled)
            {
                return;
            }

            if (!playSeOnPointerClick)
            {
                return;
            }

            // This check is shared by every handler, so inactive or non-interactable elements stay
            // silent even though they still receive pointer events.
            if (!IsSelectableUsable())
            {
                return;
            }

            PlaySe(clickSe);
        }

        // ============================================================
        // Submit Event
        // ============================================================

        public void OnSubmit(BaseEventData eventData)
        {
            // Submit comes from the EventSystem's submit action on the selected object, so a
            // keyboard or gamepad confirm plays the same click key as a pointer click.
            if (!enabled)
            {
                return;
            }

            if (!playSeOnSubmit)
            {
                return;
            }

            if (!IsSelectableUsable())
            {
                return;
            }

            PlaySe(clickSe);
        }

        // ============================================================
        // Pointer Enter
        // ============================================================

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!enabled)
            {
                return;
            }

            if (!playSeOnPointerEnter)
            {
                return;
            }

            if (!IsSelectableUsable())
            {
                return;
            }

            // With this on, moving the mouse onto the element that already holds EventSystem focus
            // plays nothing. Such an element already played the hover key through OnSelect when it
            // was reached by keyboard or gamepad.
            if (suppressPointerEnterSeIfAlreadySelected)
            {
                EventSystem currentEventSystem = EventSystem.current;

                // With no current EventSystem the check is skipped and the sound plays.
                if (currentEventSystem != null &&
                    currentEventSystem.currentSelectedGameObject == gameObject)
                {
                    return;
                }
            }

            PlaySe(hoverSe);
        }

        // ============================================================
        // Select
        // ============================================================

        public void OnSelect(BaseEventData eventData)
        {
            if (!enabled)
            {
                return;
            }

            if (!playSeOnSelect)
            {
                return;
            }

            if (!IsSelectableUsable())
            {
                return;
            }

            // placeholder 選択時だけ等、呼び出し側で抑制できる
            if (IsSelectSeSuppressed)
            {
                // The counter is static, so one Begin mutes selection sounds on every instance
                // until its matching End.
                return;
            }

            PlaySe(hoverSe);
        }

        // ============================================================
        // Toggle
        // ============================================================

        void OnToggleValueChanged(bool isOn)
        {
            // onValueChanged also fires when isOn is set from code, so programmatic changes play
            // toggleSe too, subject to the same checks.
            if (!enabled)
            {
                return;
            }

            if (!playSeOnToggleValueChanged)
            {
                return;
            }

            if (!IsSelectableUsable())
            {
                return;
            }

            // Toggle変更音はclick音でよい
            PlaySe(toggleSe);
        }

        // ============================================================
        // Utilities
        // ============================================================

        bool IsSelectableUsable()
        {
            // Returns true only when the Selectable exists, the GameObject is active in the
            // hierarchy, the component is active and IsInteractable passes. IsInteractable also
            // respects parent CanvasGroups, so a group with interactable off mutes its children.
            if (selectable == null)
            {
                return false;
            }

            if (!gameObject.activeInHierarchy)
            {
                return false;
            }

            if (!selectable.IsActive())
            {
                return false;
            }

            if (!selectable.IsInteractable())
            {
                return false;
            }

            return true;
        }

        void PlaySe(string seName)
        {
            // An empty key is skipped before the Sound check, so it never produces the
            // missing-manager warning.
            if (string.IsNullOrEmpty(seName))
            {
                return;
            }

            // The warning includes the key and passes this component as context, so the log entry
            // points at the object.
            if (sound == null)
            {
                Debug.LogWarning(
                    "UguiButtonSeCustom: SeManager が見つかりません。seName=" +
                    seName,
                    this);

                return;
            }

            sound.se.PlayByKey(seName);
        }
    }
}
