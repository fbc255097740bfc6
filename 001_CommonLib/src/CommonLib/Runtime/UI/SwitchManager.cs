/*
 * Wraps a Toggle on the same GameObject and mirrors its on/off state into optional label text and
 * Animator states, re-raising each change through its own bool event. OnEnable registers
 * HandleToggleValueChanged and plays the init state, so every later notified change of toggle.isOn
 * updates the visuals and then invokes onValueChanged. SetValue with notify false skips both the
 * Toggle's event and this component's event, and redraws directly.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CommonLib.Manager
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Toggle))]
    public class SwitchManager : MonoBehaviour
    {
        /// <summary>
        /// Concrete subclass so that a bool UnityEvent can be serialized and wired in the
        /// Inspector.
        /// </summary>
        [Serializable]
        public class SwitchEvent : UnityEvent<bool> { }

        [Header("References")]
        [SerializeField] private Toggle toggle;
        [SerializeField] private UnityEngine.Animator animator;
        [SerializeField] private TextMeshProUGUI stateText;

        [Header("Display")]
        [SerializeField] private bool useText;
        [SerializeField] private string onText = "ON";
        [SerializeField] private string offText = "OFF";

        [Header("Animator State Names")]
        [SerializeField] private string onStateName = "On";
        [SerializeField] private string offStateName = "Off";
        [SerializeField] private string onInitStateName = "On Init";
        [SerializeField] private string offInitStateName = "Off Init";

        [Header("Events")]
        [SerializeField] private SwitchEvent onValueChanged = new SwitchEvent();

        public Toggle TargetToggle => toggle;

        public bool IsOn
        {
            get => toggle != null && toggle.isOn;
            // Unlike SetValue, this ignores interactable. Assigning isOn fires the Toggle's event,
            // and therefore the handler while enabled.
            set
            {
                if (toggle == null) return;
                if (toggle.isOn == value) return;

                toggle.isOn = value;
            }
        }

        public SwitchEvent OnValueChanged => onValueChanged;

        private void Reset()
        {
            CacheComponents();
            UpdateVisual(true);
        }

        private void Awake()
        {
            CacheComponents();
        }

        private void OnEnable()
        {
            CacheComponents();

            if (toggle != null)
            {
                // 多重登録防止
                toggle.onValueChanged.RemoveListener(HandleToggleValueChanged);
                toggle.onValueChanged.AddListener(HandleToggleValueChanged);
            }

            // Plays the Init state names rather than the regular ones.
            UpdateVisual(true);
        }

        private void OnDisable()
        {
            if (toggle != null)
            {
                toggle.onValueChanged.RemoveListener(HandleToggleValueChanged);
            }
        }

        /// <summary>
        /// ボタン押下などから呼び出し
        /// </summary>
        public void ToggleSwitch()
        {
            if (toggle == null) return;
            // A non-interactable toggle is left unchanged.
            if (!toggle.interactable) return;

            toggle.isOn = !toggle.isOn;
        }

        public void Toggle()
        {
            ToggleSwitch();
        }

        public void Next()
        {
            SetValue(true);
        }

        public void Previous()
        {
            SetValue(false);
        }

        public void SetValue(bool value, bool notify = true)
        {
            if (toggle == null) return;
            if (!toggle.interactable) return;

            // No state change is needed, but the regular state is replayed so the visuals match.
            if (toggle.isOn == value)
            {
                UpdateVisual(false);
                return;
            }

            if (notify)
            {
                toggle.isOn = value;
            }
            else
            {
                // Changes the state silently, so neither the handler nor onValueChanged runs; the
                // visuals are updated here instead.
                toggle.SetIsOnWithoutNotify(value);
                UpdateVisual(false);
            }
        }

        public void Refresh()
        {
            UpdateVisual(false);
        }

        private void HandleToggleValueChanged(bool value)
        {
            // Visuals are updated before subscribers are notified.
            UpdateVisual(false);
            onValueChanged.Invoke(value);
        }

        private void UpdateVisual(bool isInit)
        {
            if (toggle == null) return;

            UpdateTextVisual();
            UpdateAnimatorVisual(isInit);
        }

        private void UpdateTextVisual()
        {
            if (!useText) return;
            if (stateText == null) return;

            stateText.text = (toggle != null && toggle.isOn) ? onText : offText;
        }

        private void UpdateAnimatorVisual(bool isInit)
        {
            if (animator == null || toggle == null) return;

            // 編集モードや、Inspectorから呼ばれたタイミングでも落ちないようにガード
            if (!CanPlayAnimator(animator)) return;

            string animationName = GetStateName(isInit, toggle.isOn);
            // An empty state name set in the Inspector skips animation for that state.
            if (string.IsNullOrEmpty(animationName)) return;

            // Starts the state at normalized time 0 on layer 0. Update(0f) evaluates the Animator
            // at once, so the pose applies without advancing time.
            animator.Play(animationName, 0, 0f);
            animator.Update(0f);
        }

        private string GetStateName(bool isInit, bool isOn)
        {
            if (isInit)
            {
                // Init names are reached only from Reset and OnEnable; every other path uses the
                // regular names.
                return isOn ? onInitStateName : offInitStateName;
            }

            return isOn ? onStateName : offStateName;
        }

        /// <summary>
        /// Returns false unless the Animator is active and enabled, and both its GameObject and
        /// this one are active in the hierarchy.
        /// </summary>
        private bool CanPlayAnimator(UnityEngine.Animator targetAnimator)
        {
            if (targetAnimator == null) return false;
            if (!targetAnimator.isActiveAndEnabled) return false;
            if (!targetAnimator.gameObject.activeInHierarchy) return false;
            if (!gameObject.activeInHierarchy) return false;
            return true;
        }

        private void CacheComponents()
        {
            // Fills the field from the required Toggle component when none was assigned in the
            // Inspector.
            if (toggle == null)
                toggle = GetComponent<Toggle>();
        }
    }
}
