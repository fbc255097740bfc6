/*
 * Wraps a Unity Slider so its raw value can be shown as a formatted number in another range,
 * optionally reversed, and changed in fixed steps by left and right buttons. Refresh is the shared
 * update path: it shows or hides the text, disables each shift button at its end of the range, and
 * writes the rounded display value. OnEnable subscribes Refresh to the slider's onValueChanged and
 * OnDisable removes it, so while the component is enabled every notified value change redraws the
 * label.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CommonLib.Manager
{
    [DisallowMultipleComponent]
    public class SliderManager : MonoBehaviour, IPointerDownHandler
    {
        [Header("Ref")]
        [SerializeField] private Slider slider;
        [SerializeField] private UnityEngine.Animator animator;
        [SerializeField] private TMPro.TextMeshProUGUI text;
        [SerializeField] private Button shiftLeft;
        [SerializeField] private Button shiftRight;

        [SerializeField] private bool hasText = true;

        [Header("Input")]
        [SerializeField]
        [Tooltip("true のとき、スライダー本体の直接ドラッグ/クリック操作を無効化し、左右ボタンのみで値を変更します。左右ボタンが両方割り当てられている場合のみ有効。")]
        private bool buttonOnly = true;

        [SerializeField] private float displayMax = 100f;

        [Header("Display Mapping")]
        [SerializeField] private float displayMin = 0f;
        [SerializeField] private bool invertDisplay = false;

        [Header("Display Format")]
        [SerializeField, Range(0, 4)] private int fractionDigits = 1;

        [Header("Step")]
        [SerializeField] private float wholeNumberStep = 1f;
        [SerializeField, Tooltip("wholeNumbers=false のとき、(max-min) に対する割合")]
        private float normalizedStep = 0.05f;

        public Slider Slider => slider;
        /// <summary>
        /// True only when buttonOnly is set and both shift buttons exist; if either button is
        /// missing, the slider stays directly usable.
        /// </summary>
        private bool ShouldBlockDirectInput => buttonOnly && shiftLeft != null && shiftRight != null;

        public bool HasText
        {
            get => hasText;
            set { hasText = value; Refresh(); }
        }

        public bool InvertDisplay
        {
            get => invertDisplay;
            set { invertDisplay = value; Refresh(); }
        }

        public int FractionDigits
        {
            get => fractionDigits;
            set { fractionDigits = Mathf.Clamp(value, 0, 4); Refresh(); }
        }

        /// 実スライダー値（Slider.minValue ～ Slider.maxValue）
        public float RawValue
        {
            get
            {
                EnsureSlider();
                return slider != null ? slider.value : 0f;
            }
            set
            {
                EnsureSlider();
                if (slider == null) return;
                // Writes without firing onValueChanged, so no listener runs and Refresh has to be
                // called here. Values outside the slider range are clamped.
                slider.SetValueWithoutNotify(Mathf.Clamp(value, slider.minValue, slider.maxValue));
                Refresh();
            }
        }

        /// 表示上の値（displayMin ～ displayMax）
        public float DisplayValue
        {
            get => ToDisplayValue(RawValue);
            set
            {
                EnsureSlider();
                if (slider == null) return;
                // Converts through ToRawValue, whose InverseLerp clamps to 0..1, so display values
                // beyond displayMin or displayMax land on the slider's ends.
                RawValue = ToRawValue(value);
            }
        }

        private void Reset()
        {
            EnsureSlider();
            Refresh();
        }

        private void Awake()
        {
            EnsureSlider();
            ApplyInputMode();
        }

        private void OnEnable()
        {
            EnsureSlider();
            ApplyInputMode();

            if (slider != null)
                slider.onValueChanged.AddListener(OnSliderValueChanged);

            Refresh();
        }

        private void ApplyInputMode()
        {
            // buttonOnly かつ左右ボタンが設定されている場合、スライダー本体の直接操作を無効化する。
            // 日付系など Slider をフィールドに持ち回してロジック側から読んでいるケースを壊さないよう、
            // interactable を無効化するだけにとどめ、Slider.value の更新経路は温存する。
            if (slider != null && ShouldBlockDirectInput)
            {
                slider.interactable = false;
            }
        }

        private void OnDisable()
        {
            if (slider != null)
                slider.onValueChanged.RemoveListener(OnSliderValueChanged);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Restarts the Transition state on layer 0 from its beginning on every press.
            if (animator != null)
                animator.Play("Transition", 0, 0);
        }

        /// <summary>
        /// +1 / -1。
        /// 現在の minValue / maxValue / wholeNumbers から自動判定する。
        /// </summary>
        public void Step(int dir)
        {
            EnsureSlider();
            if (slider == null) return;
            // buttonOnly + 左右ボタン構成では Slider.interactable=false にしているが、
            // Step 自体はボタンから呼ばれるため、ガードは interactable ではなく別途存在チェックで行う。
            if (!ShouldBlockDirectInput && !slider.interactable) return;

            float stepSize;

            if (slider.wholeNumbers)
            {
                // The step is at least 1, so a whole-number slider never gets a zero or fractional
                // step.
                stepSize = Mathf.Max(1f, wholeNumberStep);
            }
            else
            {
                float range = slider.maxValue - slider.minValue;
                // The step is a fraction of the range: for 0..1 with normalizedStep 0.05 the step
                // is 0.05. The 0.0001 floor keeps a zero-width range from giving a zero step.
                stepSize = Mathf.Max(0.0001f, range * normalizedStep);
            }

            // Only the sign of dir matters, and Mathf.Sign(0) is 1, so 0 steps up. Assigning value
            // fires onValueChanged, so while enabled Refresh also runs through the listener.
            slider.value = Mathf.Clamp(
                slider.value + stepSize * Mathf.Sign(dir),
                slider.minValue,
                slider.maxValue
            );

            Refresh();
        }

        public void Refresh()
        {
            if (text != null)
                text.gameObject.SetActive(hasText);

            if (slider != null)
            {
                // Each button is disabled when the value sits at its end of the raw range; left
                // stays tied to minValue even when the display is inverted.
                bool atMin = Mathf.Approximately(slider.value, slider.minValue);
                bool atMax = Mathf.Approximately(slider.value, slider.maxValue);

                if (shiftLeft != null)
                    shiftLeft.interactable = !atMin;

                if (shiftRight != null)
                    shiftRight.interactable = !atMax;
            }

            if (!hasText || text == null)
                return;

            // Rounds half away from zero before formatting: a display value of 12.25 with
            // fractionDigits 1 becomes 12.3 and prints as "12.3" with format F1.
            double rounded =
                System.Math.Round(ToDisplayValue(RawValue), fractionDigits, System.MidpointRounding.AwayFromZero);

            string format = "F" + fractionDigits;
            text.text = ((float)rounded).ToString(format);
        }

        private void OnSliderValueChanged(float _)
        {
            Refresh();
        }

        private float ToDisplayValue(float rawValue)
        {
            EnsureSlider();
            if (slider == null) return 0f;

            // Example: for a slider of 0..10, raw 2.5 gives 0.25; with invertDisplay it becomes
            // 0.75, and a display range of 0..100 yields 75.
            float normalized = Mathf.InverseLerp(slider.minValue, slider.maxValue, rawValue);

            if (invertDisplay)
                normalized = 1f - normalized;

            return Mathf.Lerp(displayMin, displayMax, normalized);
        }

        private float ToRawValue(float displayValue)
        {
            EnsureSlider();
            if (slider == null) return 0f;

            // Inverse of ToDisplayValue. If displayMin equals displayMax, InverseLerp returns 0,
            // which maps every input to minValue, or to maxValue when inverted.
            float normalized = Mathf.InverseLerp(displayMin, displayMax, displayValue);

            if (invertDisplay)
                normalized = 1f - normalized;

            return Mathf.Lerp(slider.minValue, slider.maxValue, normalized);
        }

        private void EnsureSlider()
        {
            // Falls back to a Slider on the same GameObject when none is assigned. It stays null
            // if there is none, and callers check for that.
            if (slider == null)
                slider = GetComponent<Slider>();
        }

        public void OnTapShiftLeft() => Step(-1);
        public void OnTapShiftRight() => Step(1);
    }
}
