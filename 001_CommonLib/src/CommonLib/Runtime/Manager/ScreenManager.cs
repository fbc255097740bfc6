/*
 * Keeps a three-way screen-size choice (exclusive full screen, 1920x1080 window, 1280x720 window)
 * in sync between the real display, a localized label and a selector. On Awake the stored value is
 * derived from the current resolution and only the label is refreshed, so startup does not change
 * the display. Step, used by the left/right handlers, cycles the value with wraparound, applies
 * it, relabels and pushes the index to the selector. SetScreenSize and SetScreenSizeByIndex apply
 * and relabel without touching the selector.
 */
using UnityEngine;
using TMPro;
using Utage;


namespace CommonLib.Manager
{


    [DisallowMultipleComponent]
    public class ScreenManager : MonoBehaviour
    {
        [SerializeField]
        private ScreenSizeType currentScreenSize = ScreenSizeType.HD_1920x1080;

        [SerializeField]
        private TextMeshProUGUI screenSizeLabel;

        [SerializeField]
        private SelectorManager selectorManager;
        public ScreenSizeType CurrentScreenSize => currentScreenSize;
        /// <summary>
        /// The index is the enum's declaration order, so reordering ScreenSizeType changes every
        /// index-based caller and the selector's start position.
        /// </summary>
        public int CurrentScreenSizeIndex => (int)currentScreenSize;

        /// <summary>
        /// Step and SetScreenSizeByIndex read the member count from this enum and assume values run
        /// contiguously from 0, so a new member joins the cycle with no other change.
        /// </summary>
        public enum ScreenSizeType
        {
            FullScreen,
            HD_1920x1080,
            HD_1280x720
        }

        // ---------------------------
        // UnityEvent用
        // ---------------------------
        // Awake
        private void Awake()
        {
            RefreshFromCurrentResolution();
            RefreshLabel();
        }
        // OnEnable 
        private void OnEnable()
        {
            RefreshLabel();
            SyncSelector();
        }


        /// <summary>
        /// Selectorが「Shift Left」された時に呼ぶ
        /// </summary>
        public void OnTapShiftLeft()
        {
            Step(-1); // 左（後ろへ）
        }

        /// <summary>
        /// Selectorが「Shift Right」された時に呼ぶ
        /// </summary>
        public void OnTapShiftRight()
        {
            Step(+1); // 右（前へ）
        }

        // ---------------------------
        // 共通処理
        // direction: -1 / +1
        // ---------------------------
        public void Step(int dir)
        {
            int count = System.Enum.GetValues(typeof(ScreenSizeType)).Length;

            int index = (int)currentScreenSize;
            index += dir;

            // Out-of-range results snap to the far end rather than wrapping by remainder: from
            // HD_1280x720 (2) a +1 step gives 0, and from FullScreen (0) a -1 step gives 2.
            if (index < 0)
            {
                index = count - 1; // 末尾へ
            }
            if (index >= count)
            {
                index = 0; // 先頭へ
            }

            currentScreenSize = (ScreenSizeType)index;

            ApplyCurrentScreenSize();
            RefreshLabel();
            SyncSelector();
        }

        public void SetScreenSize(ScreenSizeType type)
        {
            currentScreenSize = type;
            ApplyCurrentScreenSize();
            RefreshLabel();
        }

        /// <summary>
        /// Indexes outside 0..count-1 are ignored, so a bad selector value leaves both the stored
        /// size and the display unchanged.
        /// </summary>
        public void SetScreenSizeByIndex(int index)
        {
            int count = System.Enum.GetValues(typeof(ScreenSizeType)).Length;

            if (index < 0 || index >= count)
                return;

            SetScreenSize((ScreenSizeType)index);
        }
        /// <summary>
        /// Only StartIndex is written; it is called from OnEnable and Step but not from
        /// SetScreenSize.
        /// </summary>
        private void SyncSelector()
        {
            if (selectorManager == null)
                return;

            selectorManager.StartIndex = (int)currentScreenSize;
        }

        // ---------------------------
        // 現在の解像度からこの型自体の値を合わせる
        // 画面表示は変更しない
        // ---------------------------
        public void RefreshFromCurrentResolution()
        {
            // Full-screen state wins over the pixel size, and any windowed size other than the two
            // presets is recorded as HD_1920x1080 without resizing the window.
            if (Screen.fullScreen)
            {
                currentScreenSize = ScreenSizeType.FullScreen;
                return;
            }

            if (Screen.width == 1920 && Screen.height == 1080)
            {
                currentScreenSize = ScreenSizeType.HD_1920x1080;
                return;
            }

            if (Screen.width == 1280 && Screen.height == 720)
            {
                currentScreenSize = ScreenSizeType.HD_1280x720;
                return;
            }

            currentScreenSize = ScreenSizeType.HD_1920x1080;
        }

        // ---------------------------
        // 内部ラベル更新
        // ---------------------------
        public void RefreshLabel()
        {
            if (screenSizeLabel == null)
                return;

            // Each enum member has its own localization key; a member without a case leaves the
            // label's previous text in place.
            switch (currentScreenSize)
            {
                case ScreenSizeType.FullScreen:
                    screenSizeLabel.text = LanguageManagerBase.Instance.LocalizeText("ConfigScreenSizeFull");
                    break;
                case ScreenSizeType.HD_1920x1080:
                    screenSizeLabel.text = LanguageManagerBase.Instance.LocalizeText("ConfigScreenSize1920");
                    break;
                case ScreenSizeType.HD_1280x720:
                    screenSizeLabel.text = LanguageManagerBase.Instance.LocalizeText("ConfigScreenSize1280");
                    break;
            }

        }

        public void ApplyCurrentScreenSize()
        {
            switch (currentScreenSize)
            {
                case ScreenSizeType.FullScreen:
                    // Full screen takes the main display's native resolution instead of a fixed
                    // size, while the windowed presets switch the mode to Windowed before
                    // requesting their size.
                    Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
                    Screen.SetResolution(
                        Display.main.systemWidth,
                        Display.main.systemHeight,
                        true
                    );
                    break;

                case ScreenSizeType.HD_1920x1080:
                    Screen.fullScreenMode = FullScreenMode.Windowed;
                    Screen.SetResolution(1920, 1080, false);
                    break;

                case ScreenSizeType.HD_1280x720:
                    Screen.fullScreenMode = FullScreenMode.Windowed;
                    Screen.SetResolution(1280, 720, false);
                    break;
            }
        }

    }

}
