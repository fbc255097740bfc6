using CommonLib.EventSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utage;
using UtageExtensions;

namespace UserScripts
{
    /// <summary>
    /// Menu bar shown over the SLG screens. It remembers the view it was opened over in
    /// currentView, and sub views open from that view.
    /// </summary>
    public class SlgMenu : UguiView
    {
        [Header("Ref")]
        [SerializeField]
        protected AdvEngine engine;

        [SerializeField]
        public Slg slg;

        [SerializeField]
        public Param param;

        [Header("UI")]
        [SerializeField]
        public Button buttonSchedule;

        [SerializeField]
        public Button buttonMission;

        [SerializeField]
        public Button buttonItem;

        [SerializeField]
        public Button buttonBackLog;

        [SerializeField]
        public Button buttonMenu;

        [SerializeField]
        public GameObject IconMission;

        [SerializeField]
        public GameObject IconItem;

        [SerializeField]
        public GameObject IconSchedule;

        [SerializeField]
        public MenuGroup menuGroup;

        /// <summary>
        /// AdvEngine
        /// </summary>
        public AdvEngine Engine => engine.GetAdvEngineCacheFindIfMissing(ref engine);
        
        [System.NonSerialized]
        protected UguiView currentView;

        public void Update()
        {
            // With no engine or UI manager there is no backlog state to read, so hotkeys are left
            // as they are.
            if(Engine == null || Engine.UiManager == null)
            {
                return;
            }

            if(currentView == null)
            {
                return;
            }

            // This runs every frame. While the backlog is open, the hotkeys of the screen
            // underneath are disabled and hidden through alpha, and they come back as soon as the
            // status changes.
            bool isBacklogOpen = Engine.UiManager.Status == AdvUiManager.UiStatus.Backlog;




            // メインカウンドの時だけ
            if(currentView.name == "SlgMain" && slg.main != null && slg.main.inputDeviceHotkey != null)
            {
                slg.main.inputDeviceHotkey.enabled = !isBacklogOpen;
                CanvasGroup canvasGroup = slg.main.inputDeviceHotkey.GetComponent<CanvasGroup>();
                if(canvasGroup != null)
                {
                    canvasGroup.alpha = isBacklogOpen ? 0f : 1f;
                }
            }
            // The screens are matched by GameObject name, so renaming SlgMain or SlgMap in the
            // scene stops this sync.
            if(currentView.name == "SlgMap" && slg.map != null && slg.map.inputDeviceHotkey != null)
            {
                slg.map.inputDeviceHotkey.enabled = !isBacklogOpen;
                CanvasGroup canvasGroup = slg.map.inputDeviceHotkey.GetComponent<CanvasGroup>();
                if(canvasGroup != null)
                {
                    canvasGroup.alpha = isBacklogOpen ? 0f : 1f;
                }
            }
        }


        /// <summary>
        /// Picks the visible buttons by the name of the view underneath, then opens. A null
        /// prevView leaves the buttons as they were last set.
        /// </summary>
        public void Show(UguiView prevView)
        {
            currentView = prevView;
            if(prevView != null)
            {
                switch(prevView.name)
                {
                    case "SlgMain":
                        // 表示:スケジュール、ミッション、アイテム、バックログ、メニュー
                        SetMenuButtons(schedule: true, mission: true, item: true, backlog: true, menu: true);
                        break;
                    case "SlgMap":
                        // 非表示:メニュー
                        // 表示:スケジュール、ミッション、アイテム、バックログ
                        SetMenuButtons(schedule: true, mission: true, item: true, backlog: true, menu: false);
                        break;
                    default:
                        SetMenuButtons(schedule: true, mission: true, item: true, backlog: true, menu: true);
                        break;
                }
            }
            

            // Open assigns currentView again, so calling Open directly ends in the same state.
            Open(prevView);
        }
        
        /// <summary>
        /// オープン
        /// </summary>
        /// <param name="prevView"></param>
        public override void Open(UguiView prevView)
        {
            currentView = prevView;
            base.Open(prevView);
            // The icons are recomputed on every open, so changes made in other screens show up
            // here.
            RefreshMissionIcon();
            RefreshScheduleIcon();
            RefreshItemIcon();
        }
        /// <summary>
        /// ミッションボタンのアイコンの表示切り替え
        /// </summary>
        public void RefreshMissionIcon()
        {
            if(IconMission == null)
            {
                return;
            }

            bool hasMission = false;
            if(param != null && param.tbl != null)
            {
                // Mission status is recomputed first so that CheckMission does not read stale
                // values.
                param.tbl.RefreshMissionStatus();
                hasMission = param.tbl.CheckMission();
            }

            IconMission.SetActive(hasMission);
        }

        /// <summary>
        /// スケジュールのボタン
        /// </summary>
        public void RefreshScheduleIcon()
        {
            if(IconSchedule == null)
            {
                return;
            }

            bool hasSchedule = false;
            if(param != null && param.tbl != null)
            {
                hasSchedule = param.tbl.CheckSchedule();
            }

            IconSchedule.SetActive(hasSchedule);
        }

        /// <summary>
        /// アイテムのボタン
        /// </summary>
        public void RefreshItemIcon()
        {
            if(IconItem == null)
            {
                return;
            }

            bool hasItem = false;
            if(param != null && param.tbl != null)
            {
                hasItem = param.tbl.CheckItem();
            }

            IconItem.SetActive(hasItem);
        }

        /// <summary>
        /// 表示しているボタンの切り分け
        /// </summary>
        private void SetMenuButtons(bool schedule, bool mission, bool item, bool backlog, bool menu)
        {
            if(buttonSchedule != null)
            {
                buttonSchedule.gameObject.SetActive(schedule);
            }

            if(buttonMission != null)
            {
                buttonMission.gameObject.SetActive(mission);
            }

            if(buttonItem != null)
            {
                buttonItem.gameObject.SetActive(item);
            }

            if(buttonBackLog != null)
            {
                buttonBackLog.gameObject.SetActive(backlog);
            }

            if(buttonMenu != null)
            {
                buttonMenu.gameObject.SetActive(menu);
            }
        }

        public virtual void OnTapSchedule()
        {
            OpenSubView(slg != null ? slg.schedule : null);
        }

        public virtual void OnTapMission()
        {
            OpenSubView(slg != null ? slg.mission : null);
        }

        public virtual void OnTapItem()
        {
            OpenSubView(slg != null ? slg.item : null);
        }
        /// <summary>
        /// Assumes Engine and its UiManager exist. Setting Backlog here is what Update watches to
        /// hide the hotkeys.
        /// </summary>
        public void OnTapBacklog()
        {
            Engine.UiManager.Status = AdvUiManager.UiStatus.Backlog;
        }
        public void OnTapMenu()
        {
            // A call of OnTapMenu() with no argument binds to this overload, not the one with the
            // optional parameter, so the hotkey passed on is null.
            menuGroup.Open(currentView, null);
        }
        public void OnTapMenu(InputDeviceHotkey idh = null)
        {
            menuGroup.Open(currentView, idh);
        }
        
        /// <summary>
        /// Aborts if the current view, slg or the target is missing, and the current view then
        /// stays open. The order is: close the current view, switch off the sub UI, then open the
        /// target with the current view as its previous view.
        /// </summary>
        private void OpenSubView(UguiView nextView)
        {
            if(currentView == null || slg == null || nextView == null)
            {
                return;
            }

            currentView.Close();
            slg.SubUiSetActive(false, currentView, null, true);
            nextView.Open(currentView);
        }
    }
}
