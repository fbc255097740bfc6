/*
 * Main game view that runs scenarios and hands off to the SLG and club screens. It includes a
 * tutorial flow of scenario M1, then a club session, then scenario M2. CoWaitOpen waits for boot
 * loading and starts according to the boot type; a scenario boot enters the tutorial, first
 * offering a skip dialog when M2 has been system-read. Update watches for a finished scenario and
 * routes each ending once, to the title, the gallery, the next tutorial step or the SLG or club
 * main view. tutorialFlowPhase and the handling flags prevent repeated transitions, and money,
 * food and drink are snapshotted around the tutorial club and restored afterwards.
 */
using CommonLib.Manager;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UserScripts;
using Utage;
using CommonLib.View;

namespace UtageCustom
{
    [AddComponentMenu("UtageCutom/TemplateUI/UtageUguiMainGameCustom")]
    public class UtageUguiMainGameCustom : UtageUguiMainGame
    {
        [SerializeField] public Dialog dialog = null;
        [SerializeField] public Adv adv;
        [SerializeField] public Slg slg;
        [SerializeField] public Club club;
        [SerializeField] public Param param;
        [SerializeField] public Sound sound;

        /// <summary>
        /// Set once an ending has been routed; cleared while a scenario is running, so that each
        /// ending is handled only once.
        /// </summary>
        private bool isHandlingEndScenario = false;
        private bool titleReturning = false;
        /// <summary>
        /// While the skip dialog is open, Update does nothing.
        /// </summary>
        private bool isAwaitingStartDecision = false;
        /// <summary>
        /// Values restored by OnTutorialClubFinished, so that the tutorial club session leaves no
        /// lasting effect on money or stock.
        /// </summary>
        private int tutorialSnapshotMoney;
        private int tutorialSnapshotFoodCount;
        private int tutorialSnapshotDrinkCount;
        private TutorialFlowPhase tutorialFlowPhase = TutorialFlowPhase.None;
        /// <summary>
        /// When true, a normal scenario ending opens nothing instead of calling SlgOpen.
        /// </summary>
        private bool suppressAutoSlgOpen = false;
        public bool IsTutorialFlowActive => tutorialFlowPhase != TutorialFlowPhase.None;

        private enum TutorialFlowPhase
        {
            None,
            M1,
            Club,
            M2,
        }

        /// <summary>
        /// Waits for boot loading and then starts by boot type. Boot data is cleared and skip and
        /// auto mode are turned off whatever the boot type.
        /// </summary>
        protected override System.Collections.IEnumerator CoWaitOpen()
        {
            while (Engine.IsWaitBootLoading)
            {
                yield return null;
            }

            switch (bootType)
            {
                case BootType.Title:
                    Engine.UiManager.Open();
                    break;
                case BootType.Scenario:
                    StartTutorialFlow();
                    break;
                case BootType.LoadGame:
                    Engine.OpenLoadGame(loadData);
                    break;
                case BootType.SceneGallery:
                    Engine.StartSceneGallery(scenarioLabel);
                    break;
                case BootType.Manual:
                    Engine.StartGame(scenarioLabel);
                    break;
            }

            ClearBootData();
            loadData = null;
            Engine.Config.IsSkip = false;
            Engine.Config.IsAutoBrPage = false;
            isInit = true;
        }

        public void SetSuppressAutoSlgOpen(bool suppress)
        {
            suppressAutoSlgOpen = suppress;
        }

        public void ResetTutorialFlowState()
        {
            tutorialFlowPhase = TutorialFlowPhase.None;
            isHandlingEndScenario = false;
            titleReturning = false;
            isAwaitingStartDecision = false;
        }
        
        protected override void Update()
        {
            if (!isInit) return;
            if (isAwaitingStartDecision) return;

            // ロード中インジケーター
            var systemUi = SystemUi.GetInstance();
            if (systemUi)
            {
                // The indicator is started or stopped every frame to match Engine.IsLoading.
                if (Engine.IsLoading)
                {
                    systemUi.StartIndicator(this);
                }
                else
                {
                    systemUi.StopIndicator(this);
                }
            }

            // シナリオが終わっていないなら何もしない
            if (!Engine.IsEndScenario)
            {
                // 新しいシナリオが始まったのでフラグを下ろす
                isHandlingEndScenario = false;
                // Resetting here lets the next ending be routed again.
                titleReturning = false;
                return;
            }

            // A game end closes this view and opens the title once, with titleReturning blocking
            // repeats.
            if (param.system.GameEnd)
            {
                if (titleReturning) return;

                titleReturning = true;
                isHandlingEndScenario = true;
                Close();
                title.Open(this);
                return;
            }


            
            // メインへ移行中なら何もしない（連続遷移防止）
            if (isHandlingEndScenario)
            {
                return;
            }
            // Marked before the view is closed, so that later frames return at the check above.
            isHandlingEndScenario = true;

            // シナリオが終わったので Main を閉じて次へ
            // SceneGallery → ギャラリーを開く
            // それ以外     → Mainを閉じてSlgを開く
            this.Close();
            // Scenes started from the scene gallery return to the gallery and never enter the
            // tutorial or SLG routing.
            if (Engine.IsSceneGallery)
            {
                gallery.Open();
            }
            else
            {
                switch (tutorialFlowPhase)
                {
                    // After M1 the tutorial moves on to the club session.
                    case TutorialFlowPhase.M1:
                        BeginTutorialClub();
                        return;
                    // After M2 the tutorial ends, and the SLG main view opens with the other SLG
                    // UI hidden.
                    case TutorialFlowPhase.M2:
                        tutorialFlowPhase = TutorialFlowPhase.None;
                        slg.HideUiAll();
                        slg.main.Open();
                        return;
                    // During the club phase nothing opens here, because OnTutorialClubFinished
                    // starts M2.
                    case TutorialFlowPhase.Club:
                        return;
                }

                if (suppressAutoSlgOpen)
                {
                    return;
                }

                // Reached only outside the tutorial phases and when auto-open is not suppressed.
                SlgOpen();
            }
        }

        private void StartTutorialFlow()
        {
            // A tutorial already in progress is not restarted.
            if (tutorialFlowPhase != TutorialFlowPhase.None)
            {
                return;
            }

            if (IsScenarioSystemRead("M2"))
            {
                var resolvedDialog = ResolveDialog();
                if (resolvedDialog != null)
                {
                    // Update is paused until one of the dialog callbacks clears this flag.
                    isAwaitingStartDecision = true;
                    resolvedDialog.Confirm(
                        LanguageManagerBase.Instance.LocalizeText("UtageDialogMessagePrologueSkip"),
                        () =>
                        {
                            isAwaitingStartDecision = false;
                            SkipTutorialAndStartSlgMain();
                        },
                        () =>
                        {
                            isAwaitingStartDecision = false;
                            StartTutorial();
                        });
                    return;
                }
            }

            // Without a read M2 or without a dialog, the tutorial starts directly.
            StartTutorial();
        }

        /// <summary>
        /// Sets the prologue and tutorial flags, enters phase M1, opens this view and jumps to
        /// scenario M1.
        /// </summary>
        public void StartTutorial()
        {
            param.system.Trial = true;
            param.system.PrologueRead = true;
            param.system.PrologueReadSystem = true;
            param.system.Tutorial = true;
            tutorialFlowPhase = TutorialFlowPhase.M1;
            Open();
            Engine.JumpScenario("M1");
        }

        /// <summary>
        /// Records money, food and drink before the club session and enters the club through its
        /// entry view.
        /// </summary>
        public void BeginTutorialClub()
        {
            param.system.Tutorial = true;
            tutorialSnapshotMoney = param.manage.Money;
            tutorialSnapshotFoodCount = param.club.FoodCount;
            tutorialSnapshotDrinkCount = param.club.DrinkCount;
            // A missing drink selection defaults to "D1".
            if (string.IsNullOrEmpty(param.club.SelectDrink))
            {
                param.club.SelectDrink = "D1";
            }
            tutorialFlowPhase = TutorialFlowPhase.Club; 
            param.club.In = true;
            club.entry.Open();
        }

        /// <summary>
        /// Restores the snapshot, clears the result money, leaves tutorial mode and plays M2 as the
        /// last phase.
        /// </summary>
        public void OnTutorialClubFinished()
        {
            tutorialFlowPhase = TutorialFlowPhase.M2;
            param.system.Tutorial = false;
            param.manage.Money = tutorialSnapshotMoney;
            param.club.FoodCount = tutorialSnapshotFoodCount;
            param.club.DrinkCount = tutorialSnapshotDrinkCount;
            param.club.ResultMoney = 0;
            Open();
            Engine.JumpScenario("M2");
        }

        //Slgメニューを開く
        public async void SlgOpen()
        {
            //ネクスト表示されてしまうので0.6sec待機。
            await Task.Delay(600);

                // The club main view opens when the player is in the club; otherwise the SLG main
                // view opens.
                if (param.club.In)
                {
                    club.main.Open();
                }
                else
                {
                    slg.main.Open();
                }
        }

        /// <summary>スキップボタン押したら</summary>
        public virtual void OnTapSkip()
        {
            // Each tap flips skip mode.
            Engine.Config.IsSkip = !Engine.Config.IsSkip;
        }

        /// <summary>オートボタン押したら</summary>
        public virtual void OnTapAuto()
        {
            // Each tap flips auto page mode.
            Engine.Config.IsAutoBrPage = !Engine.Config.IsAutoBrPage;
        }

        /// <summary>
        /// Returns the SystemReadFlg of the first read-scenario entry with this id, and false when
        /// the table or id is missing or nothing matches.
        /// </summary>
        private bool IsScenarioSystemRead(string id)
        {
            if (param == null || param.tbl == null || string.IsNullOrEmpty(id))
            {
                return false;
            }

            var readScenario = param.tbl.GetReadScenarioData();
            for (int i = 0; i < readScenario.Count; i++)
            {
                if (readScenario[i].Id == id)
                {
                    return readScenario[i].SystemReadFlg;
                }
            }

            return false;
        }

        /// <summary>
        /// A dialog found in the scene, including inactive objects, is cached in the field; the
        /// result can be null.
        /// </summary>
        private Dialog ResolveDialog()
        {
            if (dialog != null)
            {
                return dialog;
            }

            dialog = FindFirstObjectByType<Dialog>(FindObjectsInactive.Include);
            return dialog;
        }

        /// <summary>
        /// Sets the same prologue flags as StartTutorial but with tutorial mode off, then goes
        /// straight to the SLG main view. isHandlingEndScenario is set so that an ended scenario is
        /// not routed again by Update.
        /// </summary>
        private void SkipTutorialAndStartSlgMain()
        {
            param.system.Trial = true;
            param.system.PrologueRead = true;
            param.system.PrologueReadSystem = true;
            param.system.Tutorial = false;
            tutorialFlowPhase = TutorialFlowPhase.None;
            isHandlingEndScenario = true;
            Close();
            slg.HideUiAll();
            slg.main.Open();
        }
    }
}
