/*
 * Runs the hub screen that opens the map, Z, LINK and love screens and shows the weekend panel.
 * Weekend state is true when a request came through WeekendDialog or when param.manage.Weekend is
 * set. That state drives the panel, disables the map button and picks the BGM. Opening refreshes
 * schedule flags, badges and weekend state, turns the sub UI on through slg.SubUiSetActive, then
 * plays BGM; Close turns the sub UI off. Each button closes this view before opening its target
 * with this view as the previous one, except next week, which hands control to slg.NextCheck.
 */
using CommonLib.EventSystem;
using CommonLib.Manager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utage;
using UtageCustom;

namespace UserScripts
{
    /// <summary>
    /// SLG メイン画面（ハブ）
    /// マップ・Z・LINK・好感度画面への入口と、週末の「次の週へ」表示
    /// </summary>
    public class SlgMain : UguiView
    {
        [Header("Ref")]
        [SerializeField] public Slg slg;
        [SerializeField] public Param param;
        [SerializeField] public Sound sound;

        [Header("UI")]
        // 週末は押せなくする（ハンドラは OnTapMap）
        [SerializeField] public Button buttonMap;

        // 週末表示（行動力を使い切った後。次の週へ進むボタンを持つ）
        [SerializeField] public GameObject weekendDialog;

        [Header("Badge")]
        [SerializeField] public GameObject IconZ;
        [SerializeField] public TextMeshProUGUI IconZText;
        [SerializeField] public GameObject IconLink;

        [SerializeField] public InputDeviceHotkey inputDeviceHotkey;

        [Header("UI Layout")]
        [SerializeField] private SlgUiLayoutApplier uiLayoutApplier;

        private const string BgmWeekday = "Bgm04";
        private const string BgmWeekend = "Bgm01";

        /// <summary>
        /// Set only through WeekendDialog, or from loaded data in UpdateUi.
        /// </summary>
        private bool weekendDialogRequested;

        /// <summary>
        /// 週末表示の要求（Slg が行動力を使い切ったときに true、週送りで false）
        /// </summary>
        public bool WeekendDialog
        {
            // Write-only. Assigning it also updates the panel and the map button at once.
            set
            {
                weekendDialogRequested = value;
                RefreshWeekend();
            }
        }

        private bool IsWeekend
        {
            get
            {
                // A pending request wins even when the manage data says it is a weekday or is
                // missing.
                if (weekendDialogRequested)
                {
                    return true;
                }

                return param != null && param.manage != null && param.manage.Weekend;
            }
        }

        public override void Open(UguiView prevView)
        {
            // スケジュール表示フラグはメニューのバッジより先に更新する
            if (param != null && param.tbl != null)
            {
                param.tbl.CheckScheduleShowFlg();
            }

            // Badges and weekend state are set before base.Open, so the screen appears already in
            // its final state.
            RefreshBadges();
            RefreshWeekend();

            if (slg != null)
            {
                slg.SubUiSetActive(true, this, uiLayoutApplier, true);
            }

            base.Open(prevView);
            PlayBgm();

            if (slg != null && slg.manual != null)
            {
                slg.manual.Show(this, inputDeviceHotkey != null ? inputDeviceHotkey.gameObject : null);
            }
        }

        public override void Close()
        {
            if (slg != null)
            {
                slg.SubUiSetActive(false, this, null, true);
            }
            base.Close();
        }

        /// <summary>
        /// HUD（メニュー・日付・ステータス）を残したままメインだけ閉じる
        /// </summary>
        public void CloseMainOnly()
        {
            // Calls base.Close directly, skipping this class's Close and its SubUiSetActive(false)
            // call.
            base.Close();
        }

        /// <summary>
        /// ロード後などにバッジ・週末表示・HUD を読み直す
        /// </summary>
        public void UpdateUi()
        {
            // ロードしたデータの週末状態に合わせる
            if (param != null && param.manage != null)
            {
                // The loaded weekend value replaces any earlier request, so a pending request is
                // dropped when the loaded week is not a weekend.
                weekendDialogRequested = param.manage.Weekend;
            }

            RefreshBadges();
            RefreshWeekend();

            if (slg == null)
            {
                return;
            }

            if (slg.date != null)
            {
                slg.date.Refresh();
            }

            if (slg.status != null)
            {
                slg.status.Refresh();
            }

            if (slg.menu != null && slg.menu.gameObject.activeInHierarchy)
            {
                slg.menu.RefreshMissionIcon();
                slg.menu.RefreshScheduleIcon();
                slg.menu.RefreshItemIcon();
            }
        }

        private void RefreshBadges()
        {
            RefreshZIcon();
            RefreshLinkIcon();
        }

        /// <summary>
        /// Z の未読数バッジ
        /// </summary>
        public void RefreshZIcon()
        {
            // With no Z view the count is 0, which hides the badge and writes "0" to its text.
            int count = (slg != null && slg.z != null) ? slg.z.GetNewCount() : 0;

            if (IconZ != null)
            {
                IconZ.SetActive(count > 0);
            }

            if (IconZText != null)
            {
                IconZText.text = count.ToString();
            }
        }

        /// <summary>
        /// LINK の新着バッジ
        /// </summary>
        public void RefreshLinkIcon()
        {
            bool hasNew = false;
            if (slg != null && slg.link != null)
            {
                // CheckLinkNew goes through GetArrivedLinks, so updating this badge also records
                // any newly arrived links.
                hasNew = !string.IsNullOrEmpty(slg.link.CheckLinkNew().Id);
            }

            if (IconLink != null)
            {
                IconLink.SetActive(hasNew);
            }
        }

        private void RefreshWeekend()
        {
            bool weekend = IsWeekend;

            if (weekendDialog != null)
            {
                weekendDialog.SetActive(weekend);
            }

            // 週末は行動できないのでマップへは行けない
            if (buttonMap != null)
            {
                buttonMap.interactable = !weekend;
            }
        }

        private void PlayBgm()
        {
            if (sound == null || sound.bgm == null)
            {
                return;
            }

            sound.bgm.PlayIfNotPlaying(IsWeekend ? BgmWeekend : BgmWeekday);
        }

        // ==============
        // ボタン
        // ==============

        public void OnTapMap()
        {
            // IsWeekend is checked again here, so the call does nothing on a weekend even when it
            // is reached other than through the disabled button.
            if (slg == null || slg.map == null || IsWeekend)
            {
                return;
            }

            Close();
            slg.map.Open(this);
        }

        public void OnTapZ()
        {
            OpenSubView(slg != null ? slg.z : null);
        }

        public void OnTapLink()
        {
            OpenSubView(slg != null ? slg.link : null);
        }

        public void OnTapLove()
        {
            OpenSubView(slg != null ? slg.love : null);
        }

        /// <summary>
        /// 週末表示の「次の週へ」
        /// </summary>
        public void OnTapNextWeek()
        {
            // Ignored outside the weekend, so a stray call cannot advance the week.
            if (slg == null || !IsWeekend)
            {
                return;
            }

            if (weekendDialog != null)
            {
                weekendDialog.SetActive(false);
            }

            // The panel is hidden and this view is closed, including its SubUiSetActive(false)
            // call, before NextCheck runs. weekendDialogRequested is not cleared here.
            Close();
            slg.NextCheck();
        }

        private void OpenSubView(UguiView view)
        {
            if (view == null)
            {
                return;
            }

            Close();
            // Passing this as the previous view lets the sub-view come back here, as SlgLink.Back
            // does through OpenPrevOrMain.
            view.Open(this);
        }
    }
}
