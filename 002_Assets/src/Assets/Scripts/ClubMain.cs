/*
 * Runs the club screen's main command menu. It sets up per-visit club parameters, shows or hides
 * the six command buttons, and hands control to sub-screens (food, present, talk, skinship, game)
 * or to scenarios through slg.JumpScenario; control comes back through OnScenarioReturn, keyed by
 * a return tag. Each Open refreshes the selected drink and checks whether the visit must end
 * because time is used up or the drink is empty. It then branches to the extend, refill or result
 * flows, or shows the menu. Drinking lowers the drink amount by one with an animated slider and
 * raises the Yoi values, which may jump to the ClubHeroineYoi, ClubDeisui or ClubYoi scenarios
 * before the end check. A tutorial mode walks a fixed step order and limits which command is
 * usable and focused, and several one-shot flags carry intent across Close and Open cycles, so
 * their set and clear points matter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonLib;
using CommonLib.EventSystem;
using CommonLib.Manager;
using TMPro;
using Utage;
using UtageExtensions;
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    /// <summary>
    /// クラブメイン
    /// </summary>
    public class ClubMain : UguiView, IScenarioReturnReceiver
    {
        /// <summary>
        /// Read through the Engine property, which passes this field by ref to
        /// GetAdvEngineCacheFindIfMissing.
        /// </summary>
        [SerializeField]
        protected AdvEngine engine;

        [Header("Ref")]
        [SerializeField]
        public Slg slg;

        [SerializeField]
        public Club club;

        [SerializeField]
        public Param param;

        [SerializeField]
        public CommonLib.Manager.Sound sound;

        [Header("UI - Command")]
        [SerializeField]
        public Button commandPresent; // プレゼント選択画面を開く

        [SerializeField]
        public Button commandFood; // 食事選択画面を開く

        [SerializeField]
        public Button commandTalk; // 話しかける

        [SerializeField]
        public Button commandGame; // 遊ぶ

        [SerializeField]
        public Button commandSkinship; // スキンシップ

        [SerializeField]
        public Button commandDrink; // お酒を飲む

        [Header("UI")]
        [SerializeField]
        public Slider drinkSlider; // お酒

        [SerializeField]
        public GameObject drinkRoot;

        [SerializeField]
        public UnityEngine.UI.Image yoiFrame;

        [SerializeField]
        public List<Sprite> yoiSprite = new List<Sprite>();

        [SerializeField]
        public GameObject hotkey;

        [SerializeField]
        public GameObject help;

        [SerializeField]
        public GameObject money;

        /// <summary>
        /// Handle of the running CoRestoreClubStatusUi. It is kept so that a new restore,
        /// OnDisable, Result or the drink animation can stop it before it shows the status bar
        /// again.
        /// </summary>
        Coroutine restoreStatusRoutine;

        /// <summary>
        /// Data of the selected drink. It is reloaded only when the selection changes or
        /// RefreshDrinkDataIfNeeded is forced, and its Amount becomes DRINK_AMOUNT_MAX, which is
        /// also the slider's maxValue.
        /// </summary>
        private DrinkData drinkData;
        private int DRINK_AMOUNT_MAX; // 飲める量の最大値

        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);
        private string tutorial_phase = "";
        /// <summary>
        /// Remaining amount of the current drink, -1 until a drink is loaded. Each drink lowers it
        /// by one, down to 0; a value of 0 or less with a drink selected sends ResultCheck into the
        /// refill or result flow.
        /// </summary>
        private int currentDrinkAmount = -1;
        /// <summary>
        /// Id last loaded into drinkData. Comparing it with param.club.SelectDrink detects a new
        /// selection, which refills currentDrinkAmount to the maximum.
        /// </summary>
        private string currentDrinkId = "";
        private Coroutine drinkAnimCoroutine;
        /// <summary>
        /// Set by the talk and skinship taps and consumed by the next Open. That Open then queues
        /// one automatic drink if a drink with amount left is selected.
        /// </summary>
        public bool playDrinkOnNextEnable = false; // クラブメイン表示時のみ1回だけお酒演出
        /// <summary>
        /// Manual keys already shown during the tutorial, so each one is shown once per visit; Init
        /// clears it.
        /// </summary>
        private readonly HashSet<string> tutorialShownManualViews = new HashSet<string>();

        /// <summary>食事→会話→スキンシップ→お代わり追加→お酒 の固定順（チュートリアル）</summary>
        public enum TutorialStep
        {
            Food,
            Talk,
            Skinship,
            Reorder,
            Drink
        }

        /// <summary>
        /// Only moved forward, by the tap handlers and AdvanceTutorialToDrinkAfterReorder; Init
        /// sets it back to Food.
        /// </summary>
        TutorialStep tutorialStep = TutorialStep.Food;

        /// <summary>
        /// チュートリアルのフォーカス時に一時的に navigation を差し替えたボタン
        /// </summary>
        Button tutorialFocusNavButton;

        /// <summary>
        /// Navigation value saved before FocusTutorialButton switched the button to automatic
        /// navigation. RestoreTutorialFocusNav writes it back while tutorialFocusNavModified is
        /// true.
        /// </summary>
        UnityEngine.UI.Navigation tutorialFocusNavOriginal;
        bool tutorialFocusNavModified;

        /// <summary>
        /// Seconds passed to UiHoverBlocker.SuppressForSeconds each time FocusTutorialButton runs.
        /// </summary>
        [SerializeField]
        float tutorialFocusHoverSuppressSeconds = 0.2f;

        /// <summary>次の Open で終了判定を1回だけスキップする</summary>
        bool skipResultCheckOnce;

        /// <summary>
        /// Set by Result so the result screen opens at most once per Open; Open clears it.
        /// </summary>
        bool resultOpened;

        /// <summary>シナリオ終了コールバック直後の Open で飲むのみ再生しないワンショット</summary>
        bool suppressAutoDrinkOnce;

        /// <summary>ベイビードール・酔い・撤収分岐シナリオ中の食事／会話／スキンシップ二度押し防止</summary>
        bool resultOrOrderTransitioning;

        /// <summary>
        /// Heroine Love level captured by Init at the start of the visit and exposed through
        /// BeforeLove.
        /// </summary>
        int beforeLove;

        /// <summary>
        /// Blocks a second talk tap; only OnEnable clears it again.
        /// </summary>
        bool talkTapped;

        public string TutorialPhase
        {
            get { return tutorial_phase; }
            set { tutorial_phase = value; }
        }

        public int BeforeLove
        {
            get { return beforeLove; }
        }

        /// <summary>
        /// クラブメイン表示時のみ飲む演出（食事/会話/スキンシップ復帰では発火しない）
        /// </summary>
        void OnEnable()
        {
            // OnEnable is the only place that clears the talk guard set in OnTapTalk.
            talkTapped = false;
            // Any leftover club drink effect is hidden each time the view becomes active.
            if (club != null && club.drink != null)
                club.drink.HideClubDrinkEffect();

            // ShowUi applies the tutorial step itself only when all six command references are
            // set, so the calls before and after it keep the step restriction in place either way.
            bool tutorialOverlay = param != null && param.system != null && param.system.Tutorial;
            if (tutorialOverlay)
                ApplyTutorialStepButtons();
            ShowUi();
            if (tutorialOverlay)
                ApplyTutorialStepButtons();
            SetHelpActive(true);
            // Hotkey help is shown only when ClubHelpButton.IsTutorial reports no tutorial.
            ClubHelpButton.SetHotkeyHelpActive(transform, !ClubHelpButton.IsTutorial(param, slg));

            // チュートリアルではマニュアルを各画面で1回だけ表示（お酒ステップは ClubDrinkCommand）
            string manualKey = tutorialOverlay && tutorialStep == TutorialStep.Drink ? "ClubDrinkCommand" : name;
            if (tutorialOverlay)
            {
                if (tutorialShownManualViews.Contains(manualKey))
                    return;
                tutorialShownManualViews.Add(manualKey);
            }

            slg.manual.Show(manualKey, this, hotkey);

            // The extra game manual is shown only outside the tutorial and only when the game
            // command is usable.
            if (!tutorialOverlay && commandGame != null && commandGame.interactable)
                slg.manual.Show("ClubMainGame", this, hotkey);
        }

        void OnDisable()
        {
            // Stopping the status restore routine and undoing any temporary navigation change keep
            // these side effects from running on after the view is disabled.
            if (restoreStatusRoutine != null)
            {
                StopCoroutine(restoreStatusRoutine);
                restoreStatusRoutine = null;
            }

            RestoreTutorialFocusNav();
        }

        public override void Open()
        {
            // Skip and auto page are turned off on every Open, and again in
            // RefreshDrinkDataIfNeeded.
            Engine.Config.IsSkip = false;
            Engine.Config.IsAutoBrPage = false;

            // Both guards are cleared, so during this Open only ResultCheck, ExtendCheck, Result
            // or the bye-drink flows can set them again.
            resultOpened = false;
            resultOrOrderTransitioning = false;
            // Init runs only while param.club.Init is false, and Init sets it to true at once.
            if (!param.club.Init)
                Init();

            // The menu stays hidden until the end-of-visit check has passed, so an early return
            // from ResultCheck leaves it hidden.
            HideUi();

            if (club != null && club.status != null)
                club.status.Hide();


            // The drink data is refreshed before the checks below, because ResultCheck reads
            // currentDrinkAmount.
            RefreshDrinkDataIfNeeded();
            ParamCheck();

            // A drink is queued only when playDrinkOnNextEnable was set, no suppress one-shot is
            // set, a drink is selected and its amount is above 0. For example, amount 2 after a
            // talk queues a drink, while amount 0 does not.
            bool startPendingDrink = false;
            if (playDrinkOnNextEnable)
            {
                playDrinkOnNextEnable = false;
                if (suppressAutoDrinkOnce)
                {
                    suppressAutoDrinkOnce = false;
                    pendingAutoDrinkAfterOpen = false;
                    // 飲むボタン押下フローには入らない
                }
                else if (HasSelectedDrink() && currentDrinkAmount > 0)
                {
                    pendingAutoDrinkAfterOpen = true;
                    startPendingDrink = true;
                }
                else
                {
                    pendingAutoDrinkAfterOpen = false;
                }
            }

            // The end check is skipped once when skipResultCheckOnce is set by
            // OpenFromFoodOrPresent or OnTapGame. A queued automatic drink also skips it, because
            // OnTapDrinkRoutine runs ResultCheck itself after drinking.
            if (skipResultCheckOnce)
            {
                skipResultCheckOnce = false;
            }
            else if (!startPendingDrink && ResultCheck())
            {
                return;
            }

            // Heroine data is refreshed before the menu and the button conditions below are
            // evaluated.
            slg.RefreshHeroineData();
            ShowUi();

            // ヒロインの好感度の段階に応じて、コマンドボタンの表示状態を設定
            if (param.system.Tutorial)
            {
                // The step buttons are applied before base.Open and again through ShowUi after it.
                // Focus then goes to the step's command, any queued drink starts, and the ClubMain
                // scenario starts with no return receiver.
                ApplyTutorialStepButtons();
                base.Open();
                ShowUi();
                ForceRestoreClubStatusUi();
                FocusTutorialButton();
                TryStartPendingAutoDrink();
                slg.JumpScenario("ClubMain", null);
            }
            else
            {
                // Outside the tutorial all six commands start usable, and the lines below narrow
                // present, food and game.
                SetTutorialButtons(true, true, true, true, true, true);

                // プレゼント
                var canGive = club.present != null && club.present.HasAvailablePresents();
                // Present is usable only if no present was given this visit and club.present
                // reports one available.
                SetButtonInteractableImmediate(commandPresent, !param.club.Present && canGive);
                // 食事
                commandFood.interactable = !param.club.Food && !(param.manage.Money < param.tbl.GetFoodMinPrice());
                // 遊ぶ
                var heroineData = param.tbl.GetHeroineData(param.club.SelectHeroine);
                // Game needs AfterCount of at least 1, and the navigation is then rewired around a
                // disabled game button.
                SetButtonInteractableImmediate(commandGame, heroineData.AfterCount >= 1);
                UpdateCommandNavigationForGame();

                // サブ会話チェック
                var subEventList = param.tbl.GetSubEventList("ClubMain");

                // With a sub event, its count is raised and its result expressions run. Its
                // scenario then plays with return tag Open while this view is closed, and that tag
                // reopens the view without repeating these checks.
                if (subEventList.Count > 0)
                {
                    var subEventData = subEventList[0];

                    // サブ会話実行回数更新
                    param.tbl.SetSubEventCount(subEventData.Id, subEventData.Count + 1);

                    // 結果反映
                    slg.ExecuteResultExpression(subEventData.ResultParam);
                    slg.ExecuteResultExpression(subEventData.ResultItem);

                    slg.JumpScenario(subEventData.Id, this, "Open");
                    Close();
                }
                else
                {
                    // Without a sub event, the view opens normally and the ClubMain scenario
                    // starts.
                    base.Open();
                    ShowUi();
                    ForceRestoreClubStatusUi();
                    TryStartPendingAutoDrink();
                    slg.JumpScenario("ClubMain", null);
                }
            }
        }

        /// <summary>
        /// Pins the status bar at top offset 0 and shows it; nothing happens if club or its status
        /// is missing.
        /// </summary>
        void RestoreClubStatusUi()
        {
            if (club == null)
                return;
            if (club.status == null)
                return;
            // ステータスを常に表示しておく
            club.status.SetTop(0f);
            club.status.Show();
        }

        /// <summary>
        /// ClubFood / ClubPresent から戻った直後に呼ぶ。
        /// skipResultCheckOnce と RestoreClubStatusUi を必ずセットで行う。
        /// </summary>
        public void OpenFromFoodOrPresent()
        {
            // The skip flag must be set before Open so its end check is bypassed once. The restore
            // afterwards runs only if the object is still active after Open.
            skipResultCheckOnce = true;
            Open();
            if (gameObject.activeInHierarchy)
                RestoreClubStatusUi();
        }

        /// <summary>
        /// 倉庫等から戻った直後にまとめて更新を要求するための強制復元
        /// </summary>
        public void ForceRestoreClubStatusUi()
        {
            // Does nothing on an inactive object, since Unity cannot start a coroutine on one.
            if (!gameObject.activeInHierarchy)
                return;

            // まず即時反映（フレーム待たず）
            RestoreClubStatusUi();

            // 早めの 2 段構え
            if (restoreStatusRoutine != null)
            {
                StopCoroutine(restoreStatusRoutine);
                restoreStatusRoutine = null;
            }
            restoreStatusRoutine = StartCoroutine(CoRestoreClubStatusUi());
        }

        /// <summary>
        /// Shows the status bar again after one frame and again at the end of that frame, so it
        /// stays shown even if something hides it at those points; the handle is cleared when done.
        /// </summary>
        IEnumerator CoRestoreClubStatusUi()
        {
            // 1フレーム目
            yield return null;
            RestoreClubStatusUi();

            // フレーム終了時に再掲
            yield return new WaitForEndOfFrame();
            RestoreClubStatusUi();

            restoreStatusRoutine = null;
        }

        /// <summary>
        /// チュートリアル: 指定ステップに応じたコマンドのみ表示・操作可能にする
        /// </summary>
        private void SetTutorialButtons(bool present, bool food, bool talk, bool game, bool skinship, bool drink)
        {
            // Sync with the parent input action manager is on outside the tutorial and off during
            // it, and is set before the per-button interactable values.
            SetCommandButtonsSyncWithParent(!param.system.Tutorial);
            SetButtonInteractableImmediate(commandPresent, present);
            SetButtonInteractableImmediate(commandFood, food);
            SetButtonInteractableImmediate(commandTalk, talk);
            SetButtonInteractableImmediate(commandGame, game);
            SetButtonInteractableImmediate(commandSkinship, skinship);
            SetButtonInteractableImmediate(commandDrink, drink);
            // Layouts are rebuilt at once so the new states show in this frame.
            Canvas.ForceUpdateCanvases();
        }

        void SetCommandButtonsSyncWithParent(bool sync)
        {
            SetButtonSyncWithParent(commandPresent, sync);
            SetButtonSyncWithParent(commandFood, sync);
            SetButtonSyncWithParent(commandTalk, sync);
            SetButtonSyncWithParent(commandGame, sync);
            SetButtonSyncWithParent(commandSkinship, sync);
            SetButtonSyncWithParent(commandDrink, sync);
        }

        /// <summary>
        /// Buttons without a ButtonManager are left unchanged, as are null buttons.
        /// </summary>
        void SetButtonSyncWithParent(Button button, bool sync)
        {
            if (button == null)
                return;

            var buttonManager = button.GetComponent<ButtonManager>();
            if (buttonManager != null)
                buttonManager.SetSyncInteractableWithParentInputActionManager(sync);
        }

        /// <summary>
        /// チュートリアル: 現在のステップ用コマンドボタン表示を適用
        /// ボタン: ①食事 ②会話 ③スキンシップ ④お代わり追加 ⑤お酒
        /// </summary>
        private void ApplyTutorialStepButtons()
        {
            // Present and game stay off in every step, and Reorder and Drink both enable the drink
            // command. For example, step Skinship enables only skinship.
            bool food = tutorialStep == TutorialStep.Food;
            bool talk = tutorialStep == TutorialStep.Talk;
            bool skinship = tutorialStep == TutorialStep.Skinship;
            bool drink = tutorialStep == TutorialStep.Reorder || tutorialStep == TutorialStep.Drink;
            SetTutorialButtons(false, food, talk, false, skinship, drink);
        }

        /// <summary>
        /// チュートリアル: 現在ステップのコマンドボタンにフォーカス
        /// </summary>
        private void FocusTutorialButton()
        {
            UiHoverBlocker.SuppressForSeconds(tutorialFocusHoverSuppressSeconds);

            // Any navigation change from an earlier focus is undone first, so at most one button
            // holds a modified navigation.
            RestoreTutorialFocusNav();

            Button target = GetTutorialStepButton();
            // No focus is set when the step's button is missing or not interactable.
            if (target == null || !target.interactable)
                return;

            // ナビゲーションが無効なボタンは一時的に自動ナビゲーションにする
            if (target.navigation.mode == UnityEngine.UI.Navigation.Mode.None)
            {
                tutorialFocusNavButton = target;
                tutorialFocusNavOriginal = target.navigation;
                tutorialFocusNavModified = true;

                var nav = target.navigation;
                nav.mode = UnityEngine.UI.Navigation.Mode.Automatic;
                target.navigation = nav;
            }

            // Focus is set now and once more on the next frame by CoReapplyTutorialFocus. The
            // second pass starts only while the object is active, because coroutines need an
            // active object.
            ApplyTutorialFocus(target);

            if (gameObject.activeInHierarchy)
                StartCoroutine(CoReapplyTutorialFocus(target));
        }

        void RestoreTutorialFocusNav()
        {
            // Writes the saved navigation back only if one was changed and the button still
            // exists, then forgets the button in both cases.
            if (tutorialFocusNavModified && tutorialFocusNavButton != null)
                tutorialFocusNavButton.navigation = tutorialFocusNavOriginal;

            tutorialFocusNavButton = null;
            tutorialFocusNavModified = false;
        }

        void ApplyTutorialFocus(Button target)
        {
            if (target == null)
                return;

            // Prefers the InputActionManager on this object; without one, the current EventSystem
            // selects the button, and with neither nothing happens.
            var inputActionManager = GetComponent<InputActionManager>();
            if (inputActionManager != null)
                inputActionManager.FocusGameObject(target.gameObject);
            else if (UnityEngine.EventSystems.EventSystem.current != null)
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(target.gameObject);
        }

        IEnumerator CoReapplyTutorialFocus(Button target)
        {
            // After one frame, the focus is applied again only if the button is still usable, the
            // view is active and the tutorial is still on.
            yield return null;
            if (target == null || !target.interactable || !gameObject.activeInHierarchy || !param.system.Tutorial)
                yield break;
            ApplyTutorialFocus(target);
        }

        /// <summary>
        /// 現在のチュートリアルステップに対応するボタンを取得
        /// </summary>
        private Button GetTutorialStepButton()
        {
            // Reorder and Drink share the drink command, and any other value falls back to food.
            switch (tutorialStep)
            {
                case TutorialStep.Food:
                    return commandFood;
                case TutorialStep.Talk:
                    return commandTalk;
                case TutorialStep.Skinship:
                    return commandSkinship;
                case TutorialStep.Reorder:
                case TutorialStep.Drink:
                    return commandDrink;
                default:
                    return commandFood;
            }
        }

        /// <summary>
        /// ダンス未解放でボタン非活性のとき、会話の下をスキンシップへ手動で回して詰まらせない
        /// </summary>
        UnityEngine.UI.Navigation talkNavOriginal;
        /// <summary>
        /// Both values are captured once, guarded by commandNavCached, so each update starts from
        /// the original navigation and changes do not pile up.
        /// </summary>
        UnityEngine.UI.Navigation skinshipNavOriginal;
        bool commandNavCached;

        void UpdateCommandNavigationForGame()
        {
            if (!commandNavCached)
            {
                if (commandTalk != null)
                    talkNavOriginal = commandTalk.navigation;
                if (commandSkinship != null)
                    skinshipNavOriginal = commandSkinship.navigation;
                commandNavCached = true;
            }

            // With the game usable, the saved navigation is restored unchanged. Otherwise talk's
            // down target becomes skinship and skinship's left target is cleared, so neither
            // points at the disabled game button.
            bool gameOn = commandGame != null && commandGame.interactable;

            if (commandTalk != null)
            {
                var nav = talkNavOriginal;
                if (!gameOn && commandSkinship != null)
                    nav.selectOnDown = commandSkinship;
                commandTalk.navigation = nav;
            }

            if (commandSkinship != null)
            {
                var nav = skinshipNavOriginal;
                if (!gameOn)
                    nav.selectOnLeft = null;
                commandSkinship.navigation = nav;
            }
        }

        /// <summary>
        /// Button.interactable を即時反映する。
        /// </summary>
        void SetButtonInteractableImmediate(Button button, bool interactable)
        {
            if (button == null)
                return;

            button.interactable = interactable;

            // A button that is turned off while selected is deselected, so the EventSystem does
            // not keep focus on an unusable button.
            if (!interactable && UnityEngine.EventSystems.EventSystem.current != null &&
                UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == button.gameObject)
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

            // Turning an enabled ButtonManager off and on makes Unity call its OnDisable and
            // OnEnable again this frame.
            var buttonManager = button.GetComponent<ButtonManager>();
            if (buttonManager != null && buttonManager.enabled)
            {
                buttonManager.enabled = false;
                buttonManager.enabled = true;
            }

            // SetAllDirty marks the target graphic for rebuild, so the new state is drawn without
            // waiting for another change.
            if (button.targetGraphic != null)
                button.targetGraphic.SetAllDirty();
        }

        public bool ResultCheck()
        {
            // Returns true when control has left the menu, or a transition is already under way,
            // so that Open stops; false means the menu may stay open.
            if (resultOrOrderTransitioning)
                return true;

            // クラブ終了かどうか確認
            if (param.club.Time <= 0)
            {
                return ExtendCheck();
            }

            // お代わり選択済みでドリンク0
            if (HasSelectedDrink() && currentDrinkAmount <= 0)
            {
                if (param.system.Tutorial && tutorialStep != TutorialStep.Reorder && tutorialStep != TutorialStep.Drink)
                    return false;

                // The guard is set before any branch, so a second check during the following
                // scenario returns true at once.
                resultOrOrderTransitioning = true;
                if (sound != null)
                    sound.se.PlayByKey("DrinkZero");

                // 残金がお酒の最低金額未満なら ClubResult へ（お代わりを促さない）
                if (param != null && param.manage != null && param.tbl != null &&
                    param.manage.Money < param.tbl.GetDrinkMinPrice())
                {
                    CloseClubUiForResult();
                    Result();
                    return true;
                }

                // チュートリアルではお代わり追加ステップのみ ClubExtendDrink を出す
                if (!param.system.Tutorial || tutorialStep == TutorialStep.Reorder)
                {
                    HideUi();
                    SetDrinkRootActive(false);
                    SetHelpActive(false);
                    if (hotkey != null)
                        hotkey.SetActive(false);
                    slg.JumpScenario("ClubExtendDrink", this, "ExtendDrinkAsk");
                }
                else
                {
                    CloseClubUiForResult();
                    Result();
                }
                return true;
            }

            return false;
        }

        public bool ExtendCheck()
        {
            // Shares the transition guard with ResultCheck and sets it before any branch.
            if (resultOrOrderTransitioning)
                return true;

            resultOrOrderTransitioning = true;

            // お酒が一杯も買えないなら延長確認をスキップ
            if (param.manage.Money < param.tbl.GetDrinkMinPrice())
            {
                CloseClubUiForResult();
                Result();
                return true;
            }

            // Extending is offered only if it was not done this visit and Money covers
            // ExtendPrice; for example, Money 4000 against ExtendPrice 5000 goes to the result.
            // The status bar stays visible during the scenario, which returns with tag ExtendAsk.
            if (!param.club.Extend && param.manage.Money >= param.club.ExtendPrice)
            {
                Close();
                if (club != null && club.status != null)
                    club.status.EnsureVisibleDuringScenario();
                slg.JumpScenario("ClubExtend", this, "ExtendAsk");
                return true;
            }
            // Already extended, or not enough money to extend: the visit ends.
            CloseClubUiForResult();
            Result();
            return true;
        }

        /// <summary>
        /// Closes the view and hides the status bar before the result screen opens.
        /// </summary>
        void CloseClubUiForResult()
        {
            Close();
            if (club != null && club.status != null)
                club.status.Hide();
        }

        /// <summary>
        /// Set by Open when a drink should play automatically, and consumed by
        /// TryStartPendingAutoDrink once the view is open and active.
        /// </summary>
        bool pendingAutoDrinkAfterOpen;
        Coroutine pendingAutoDrinkCoroutine;

        void TryStartPendingAutoDrink()
        {
            if (!pendingAutoDrinkAfterOpen)
                return;
            // An inactive object returns without clearing the flag, so a later call can still
            // start the drink.
            if (!gameObject.activeInHierarchy)
                return;

            pendingAutoDrinkAfterOpen = false;
            // A previous automatic drink routine is stopped so only one runs.
            if (pendingAutoDrinkCoroutine != null)
            {
                StopCoroutine(pendingAutoDrinkCoroutine);
                pendingAutoDrinkCoroutine = null;
            }

            pendingAutoDrinkCoroutine = StartCoroutine(AutoDrinkAfterOpenRoutine());
        }

        IEnumerator AutoDrinkAfterOpenRoutine()
        {
            // Waits one frame after opening and drops the drink if the object became inactive
            // meanwhile; otherwise it runs the same routine as a drink tap.
            yield return null;
            if (!gameObject.activeInHierarchy)
            {
                pendingAutoDrinkCoroutine = null;
                yield break;
            }

            yield return OnTapDrinkRoutine();
            pendingAutoDrinkCoroutine = null;
        }

        bool HasSelectedDrink()
        {
            // A null or empty SelectDrink means no drink is chosen.
            return !string.IsNullOrEmpty(param.club.SelectDrink);
        }

        void RefreshDrinkDataIfNeeded(bool forceReset = false)
        {
            // クラブ画面では飲酒演出・スライダー表示を優先するため、常にスキップ状態を解除
            Engine.Config.IsSkip = false;
            Engine.Config.IsAutoBrPage = false;

            // Without slg, param or its table, drink data and slider are left as they are.
            if (slg == null || param == null || param.tbl == null)
                return;

            // お酒未選択の場合は何もしない
            if (!HasSelectedDrink())
                return;

            // A changed selection or forceReset reloads the data and fills the amount to the
            // drink's Amount. For example, switching to a drink with Amount 3 sets both the max
            // and the current amount to 3; the same drink without force keeps its remaining
            // amount.
            bool selectChanged = currentDrinkId != param.club.SelectDrink;
            if (forceReset || selectChanged)
            {
                currentDrinkId = param.club.SelectDrink;
                drinkData = param.tbl.GetDrinkItemData(param.club.SelectDrink);
                DRINK_AMOUNT_MAX = drinkData.Amount;
                currentDrinkAmount = DRINK_AMOUNT_MAX;
            }

            // The slider's max and value follow the current data, with the value clamped into 0 to
            // DRINK_AMOUNT_MAX.
            if (drinkSlider != null)
            {
                drinkSlider.maxValue = DRINK_AMOUNT_MAX;
                drinkSlider.value = Mathf.Clamp(currentDrinkAmount, 0, DRINK_AMOUNT_MAX);
            }

        }

        GameObject GetDrinkRoot()
        {
            // A child named Drink takes precedence over the serialized reference and replaces it.
            // If there is no such child, the serialized reference is returned, which may be null.
            var drinkTransform = transform.Find("Drink");
            if (drinkTransform != null)
            {
                drinkRoot = drinkTransform.gameObject;
                return drinkRoot;
            }
            return drinkRoot;
        }

        public void SetDrinkRootActive(bool active)
        {
            var root = GetDrinkRoot();
            if (root != null)
                root.SetActive(active);
        }

        /// <summary>
        /// UI非表示
        /// </summary>
        public void HideUi()
        {
            UiChange(false);
        }

        /// <summary>
        /// UI表示
        /// </summary>
        public void ShowUi()
        {
            // コマンド参照が切れている場合は早期リターン
            if (commandPresent == null || commandFood == null || commandTalk == null ||
                commandGame == null || commandSkinship == null || commandDrink == null)
            {
                ForceRestoreClubStatusUi();
                return;
            }

            UiChange(true);

            // The drink area stays hidden once a selected drink has run out, for example after the
            // last drink of its amount.
            bool afterDrinkZero = HasSelectedDrink() && currentDrinkAmount <= 0;
            SetDrinkRootActive(!afterDrinkZero);
            if (hotkey != null)
                hotkey.SetActive(true);
            SetHelpActive(true);

            ForceRestoreClubStatusUi();

            // In the tutorial the step restriction is applied last, after UiChange has activated
            // every button.
            if (param != null && param.system != null && param.system.Tutorial)
                ApplyTutorialStepButtons();
        }

        /// <summary>
        /// 各パーツ表示切替
        /// </summary>
        public void UiChange(bool showFlg)
        {
            // Only activates or deactivates the six command objects; interactable states are left
            // to the callers.
            commandPresent.gameObject.SetActive(showFlg);
            commandFood.gameObject.SetActive(showFlg);
            commandTalk.gameObject.SetActive(showFlg);
            commandGame.gameObject.SetActive(showFlg);
            commandSkinship.gameObject.SetActive(showFlg);
            commandDrink.gameObject.SetActive(showFlg);

            // クラブ画面ではコマンド群の中に所持金パネルを置かない（大枠 ClubStatus の右上に StatusMoney）
            if (money != null)
                money.SetActive(false);

            // ステータスバー側の StatusMoney を表示（チュートリアル中は触れない）
            if (showFlg && club != null && club.status != null && club.status.money != null)
            {
                var tutorialOverlay = param != null && param.system != null && param.system.Tutorial;
                if (!tutorialOverlay)
                {
                    club.status.money.gameObject.SetActive(true);
                    club.status.money.Refresh();
                }
            }

            // ClubMain の表示変更時のみレイアウトを強制更新
            Canvas.ForceUpdateCanvases();
        }

        public void Init()
        {
            // Marks the visit as initialised first, then resets the per-visit counters and flags.
            param.club.Init = true;
            tutorialShownManualViews.Clear();

            tutorialStep = TutorialStep.Food;
            param.club.Food = false;
            param.club.Present = false;
            param.club.SelectFood = "";
            param.club.SelectPresent = "";
            param.club.TalkComb = 0;
            param.club.Yoi = 0;
            param.club.YoiFlg = false;
            param.club.DeisuiFlg = false;
            param.club.HeroineYoi = 0;
            param.club.HeroineYoiFlg = false;

            // Both the remaining time and its maximum start at TIME_INIT.
            param.club.TIME_MAX = param.club.TIME_INIT;
            param.club.Time = param.club.TIME_INIT;

            param.club.Tokimeki = 0;
            param.club.TokimekiFlg = false;

            param.club.FoodTalk1LovePoint = 0;
            param.club.FoodTalk3LovePoint = 0;

            param.club.FoodTalk1Tokimeki = 0;
            param.club.FoodTalk3Tokimeki = 0;

            param.club.FoodHeroineYoi = 0;

            param.club.Extend = false;
            param.club.ExtendCount = 0;
            param.club.ExtendDrink = false;

            // A VIP visit pays VIP_PRICE here, once per Init, through UpdateMoney, so the charge
            // also counts in ResultMoney.
            if (param.club.Vip)
            {
                UpdateMoney(param.club.VIP_PRICE);
            }

            var heroineData = param.tbl.GetHeroineData(param.club.SelectHeroine);
            // Love level before this visit, read later through BeforeLove.
            beforeLove = heroineData.Love;

            // The tokimeki threshold depends on AfterCount 0 to 5, and any other count, negative
            // or above 5, uses TOKIMEKI_LINE0.
            switch (heroineData.AfterCount)
            {
                case 0:
                    param.club.TOKIMEKI_LINE = param.club.TOKIMEKI_LINE0;
                    break;

                case 1:
                    param.club.TOKIMEKI_LINE = param.club.TOKIMEKI_LINE1;
                    break;

                case 2:
                    param.club.TOKIMEKI_LINE = param.club.TOKIMEKI_LINE2;
                    break;

                case 3:
                    param.club.TOKIMEKI_LINE = param.club.TOKIMEKI_LINE3;
                    break;

                case 4:
                    param.club.TOKIMEKI_LINE = param.club.TOKIMEKI_LINE4;
                    break;

                case 5:
                    param.club.TOKIMEKI_LINE = param.club.TOKIMEKI_LINE5;
                    break;

                default:
                    param.club.TOKIMEKI_LINE = param.club.TOKIMEKI_LINE0;
                    break;
            }

            // The heroine's Yoi threshold is YoiLine times a factor from 1.0 to 1.5 by AfterCount,
            // then times 0.75, rounded. For example, YoiLine 100 with AfterCount 2 gives 100 × 1.2
            // × 0.75 = 90; counts outside 0 to 5 use the 1.0 factor.
            switch (heroineData.AfterCount)
            {
                case 0:
                    param.club.HEROINE_YOI_LINE = Mathf.RoundToInt((heroineData.YoiLine * 1f) * 0.75f);
                    break;

                case 1:
                    param.club.HEROINE_YOI_LINE = Mathf.RoundToInt((heroineData.YoiLine * 1.1f) * 0.75f);
                    break;

                case 2:
                    param.club.HEROINE_YOI_LINE = Mathf.RoundToInt((heroineData.YoiLine * 1.2f) * 0.75f);
                    break;

                case 3:
                    param.club.HEROINE_YOI_LINE = Mathf.RoundToInt((heroineData.YoiLine * 1.3f) * 0.75f);
                    break;

                case 4:
                    param.club.HEROINE_YOI_LINE = Mathf.RoundToInt((heroineData.YoiLine * 1.4f) * 0.75f);
                    break;

                case 5:
                    param.club.HEROINE_YOI_LINE = Mathf.RoundToInt((heroineData.YoiLine * 1.5f) * 0.75f);
                    break;

                default:
                    param.club.HEROINE_YOI_LINE = Mathf.RoundToInt((heroineData.YoiLine * 1f) * 0.75f);
                    break;
            }

            // The player's thresholds follow status.Sake: Sake 20 gives YOI_LINE 120 and
            // DEISUI_LINE 150. ItemUkon adds 40 to both, giving 160 and 190.
            param.club.YOI_LINE = param.status.Sake + 100;
            param.club.DEISUI_LINE = param.club.YOI_LINE + 30;
            if (param.club.ItemUkon)
            {
                param.club.YOI_LINE += 40;
                param.club.DEISUI_LINE += 40;
            }
            param.club.ResultLovePoint = 0;

            // The frame goes back to its first sprite when one is configured.
            if (yoiFrame != null && yoiSprite.Count > 0)
            {
                yoiFrame.sprite = yoiSprite[0];
            }

            // Both scenario parameters return to 0, undoing the values UpdateYoi sets when the
            // heroine reaches her line.
            slg.Engine.Param.SetParameterInt("macro_character_cheek", 0);
            slg.Engine.Param.SetParameterInt("club_heroine_yoi", 0);

            // Forced so the drink amount refills even when the same drink is still selected.
            RefreshDrinkDataIfNeeded(true);
        }

        /// <summary>
        /// ヒロインの好感度ポイント増加
        /// </summary>
        /// <param name="addValue"></param>
        public void AddHeroineLovePoint(int addValue)
        {
            // Love is LovePoint divided by 5 with integer division. For example, LovePoint 23 plus
            // 4 gives 27 and Love 5; each value is clamped to its maximum, and negative additions
            // stop LovePoint at 0.
            var heroineData = param.tbl.GetHeroineData(param.club.SelectHeroine);

            // ポイント加算
            heroineData.LovePoint = Mathf.Clamp(heroineData.LovePoint + addValue, 0, param.heroine.LOVEPOINT_MAX);
            // 好感度レベル更新
            heroineData.Love = Mathf.Clamp(heroineData.LovePoint / 5, 0, param.heroine.LOVE_MAX);
            // 好感度レベル最大フラグ
            heroineData.LoveMaxFlg = heroineData.Love >= param.heroine.LOVE_MAX;

            // The data is written back before the love and tokimeki gauges are refreshed; each
            // gauge is refreshed only when present.
            param.tbl.SetHeroineData(heroineData);

            if (club.status.love != null)
                club.status.love.UpdateLove();

            if (club.status.tokimeki != null)
                club.status.tokimeki.UpdateTokimeki();
        }

        /// <summary>
        /// お金の更新
        /// </summary>
        /// <param name="price"></param>
        public void UpdateMoney(int price)
        {
            // The price comes off Money and is added to ResultMoney: Money 10000 with price 3000
            // leaves 7000 and raises ResultMoney by 3000.
            param.manage.Money -= price;
            param.club.ResultMoney += price;
        }

        /// <summary>
        /// パラメータチェック
        /// </summary>
        public void ParamCheck()
        {
            // ときめき状態設定
            if (!param.club.TokimekiFlg &&
                param.club.Tokimeki >= param.club.TOKIMEKI_LINE)
            {
                // Once set, the flag stays on; in this class only Init clears it.
                param.club.TokimekiFlg = true;
            }
        }

        /// <summary>
        /// ドリンクのリフレッシュ
        /// </summary>
        public void DrinkRefresh()
        {
            // Forces a reload, which refills the amount even for the same drink.
            RefreshDrinkDataIfNeeded(true);
        }

        /// <summary>
        /// 食事
        /// </summary>
        public void OnTapFood()
        {
            // Taps that arrive while the button is not interactable are ignored.
            if (!commandFood.interactable)
                return;

            // In the tutorial, a food tap moves the step on to Talk before the food screen opens.
            if (param.system.Tutorial && tutorialStep == TutorialStep.Food)
                tutorialStep = TutorialStep.Talk;

            HideUi();

            // StatusManager 側 UI を隠す
            if (club != null && club.status != null)
                club.status.Hide();

            // The food screen receives this view as its caller.
            Close();
            club.food.Open(this);
        }

        /// <summary>
        /// プレゼント
        /// </summary>
        public void OnTapPresent()
        {
            if (!commandPresent.interactable)
                return;

            // Same path as food, without any tutorial step change.
            HideUi();

            if (club != null && club.status != null)
                club.status.Hide();

            Close();
            club.present.Open(this);
        }

        /// <summary>
        /// 話しかける
        /// </summary>
        public void OnTapTalk()
        {
            if (!commandTalk.interactable)
                return;

            // Only the first tap counts until OnEnable clears the guard.
            if (talkTapped)
                return;
            talkTapped = true;

            // In the tutorial a talk tap moves the step on to Skinship.
            if (param.system.Tutorial && tutorialStep == TutorialStep.Talk)
                tutorialStep = TutorialStep.Skinship;

            // Calls tokimeki.UpdateTime(1), rechecks the tokimeki flag, and queues an automatic
            // drink for the next Open.
            club.status.tokimeki.UpdateTime(1);
            ParamCheck();
            playDrinkOnNextEnable = true;

            // The club-wide UI is hidden and this view closed before the talk screen opens with
            // this view as its caller.
            club.HideUi();
            Close();
            club.talk.Open(this);
        }

        /// <summary>
        /// スキンシップ
        /// </summary>
        public void OnTapSkinship()
        {
            if (!commandSkinship.interactable)
                return;

            // In the tutorial a skinship tap moves the step to Reorder; like talk, it queues an
            // automatic drink for the next Open.
            if (param.system.Tutorial && tutorialStep == TutorialStep.Skinship)
                tutorialStep = TutorialStep.Reorder;

            ParamCheck();
            playDrinkOnNextEnable = true;
            club.HideUi();

            if (club != null && club.status != null)
                club.status.Hide();

            Close();
            club.skinship.Open(this);
        }

        /// <summary>
        /// ゲーム
        /// </summary>
        public void OnTapGame()
        {
            // The tap is refused only when the game button exists and is not interactable.
            if (commandGame != null && !commandGame.interactable)
                return;

            ParamCheck();
            // The next Open skips its end check once.
            skipResultCheckOnce = true;
            club.HideUi();

            if (club != null && club.status != null)
                club.status.Hide();

            // The Game return tag is handled in OnScenarioReturn by opening club.game.
            Close();
            // ClubGame シナリオ後に Game タグで戻る
            slg.JumpScenario("ClubGame", this, "Game");
        }

        /// <summary>
        /// お酒を飲む
        /// </summary>
        public void OnTapDrink()
        {
            // In the tutorial, a drink tap at the Reorder step moves the step to Drink; the drink
            // itself runs as a coroutine.
            if (param.system.Tutorial && tutorialStep == TutorialStep.Reorder)
                tutorialStep = TutorialStep.Drink;

            StartCoroutine(OnTapDrinkRoutine());
        }

        /// <summary>
        /// お酒を飲む演出（ボタン/ゲージを非表示→1杯減算→ゲージ減少→終了判定）
        /// </summary>
        IEnumerator OnTapDrinkRoutine()
        {
            // Commands, hotkeys and help stay hidden for the whole drink.
            HideUi();
            hotkey.SetActive(false);
            SetHelpActive(false);

            // ステータスバーはお酒演出中は表示しない
            HideClubStatusForDrinkAnim();
            // Refreshed before the amount is read, so a new selection starts from its full Amount.
            RefreshDrinkDataIfNeeded();

            // With no drink selected, the menu comes back and nothing is drunk.
            if (!HasSelectedDrink())
            {
                ShowUi();
                yield break;
            }

            if (sound != null)
                sound.se.PlayByKey("Drink");

            // One drink lowers the amount by 1 and never below 0. For example, 3 becomes 2 and the
            // slider moves from its shown value to 2 over 2.5 seconds; at 0 nothing changes and
            // the slider value is simply set.
            int nextAmount = Mathf.Max(0, currentDrinkAmount - 1);
            if (nextAmount != currentDrinkAmount)
            {
                currentDrinkAmount = nextAmount;

                // A previous slider animation is stopped so two animations never write the value
                // at once.
                if (drinkAnimCoroutine != null)
                {
                    StopCoroutine(drinkAnimCoroutine);
                    drinkAnimCoroutine = null;
                }

                var from = drinkSlider != null ? drinkSlider.value : nextAmount;
                drinkAnimCoroutine = StartCoroutine(AnimateDrinkSlider(drinkSlider, from, nextAmount, 2.5f));
                yield return drinkAnimCoroutine;
                drinkAnimCoroutine = null;
            }
            else if (drinkSlider != null)
            {
                drinkSlider.value = nextAmount;
            }

            // An empty drink hides the drink area.
            if (currentDrinkAmount <= 0)
                SetDrinkRootActive(false);

            // 酔い度はお酒1杯ごとに判定し、終了判定より先に行う
            if (UpdateYoi())
                yield break;

            // Without a scenario jump, the menu returns and ResultCheck may start the refill or
            // end flow, for example after the last drink.
            ShowUi();
            hotkey.SetActive(true);
            SetHelpActive(true);

            ResultCheck();
        }

        void SetHelpActive(bool active)
        {
            // Help stays hidden whenever ClubHelpButton.IsTutorial is true, whatever active says.
            if (help != null)
                help.SetActive(active && !ClubHelpButton.IsTutorial(param, slg));
        }

        void HideClubStatusForDrinkAnim()
        {
            // The restore routine is stopped first; otherwise it would show the status bar again
            // during the animation.
            if (restoreStatusRoutine != null)
            {
                StopCoroutine(restoreStatusRoutine);
                restoreStatusRoutine = null;
            }
            if (club != null && club.status != null)
                club.status.Hide();
        }

        IEnumerator AnimateDrinkSlider(Slider slider, float from, float to, float duration)
        {
            // A null slider does nothing, and a zero or negative duration jumps straight to the
            // target.
            if (slider == null)
                yield break;

            if (duration <= 0f)
            {
                slider.value = to;
                yield break;
            }

            // Linear interpolation by elapsed time: with duration 2.5, after 1.25 seconds t is
            // 0.5, so a move from 3 to 2 shows 2.5. The assignment after the loop lands exactly on
            // the target.
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                slider.value = Mathf.Lerp(from, to, t);
                yield return null;
            }

            slider.value = to;
        }

        /// <summary>
        /// パラメータ更新
        /// </summary>
        public void UpdateParam()
        {
        }

        /// <summary>
        /// 酔い度の更新
        /// </summary>
        public bool UpdateYoi()
        {
            // Returns true when a scenario jump took over, which makes OnTapDrinkRoutine stop
            // before its own end check.
            if (!HasSelectedDrink())
                return false;

            // Drink data is read from the table on each call.
            var baseData = param.tbl.GetDrinkItemData(param.club.SelectDrink);
            var drinkData = baseData;

            // チュートリアル中は酔いを加算しない
            bool tutorialOverlay = param.system.Tutorial;
            // Outside the tutorial, both Yoi and HeroineYoi rise by Alcohol times 10 times a
            // random factor from 1 to 1.5, each rounded separately. For example, Alcohol 4 adds
            // between 40 and 60 to each value.
            if (!tutorialOverlay)
                param.club.Yoi += Mathf.RoundToInt(drinkData.Alcohol * 10 * UnityEngine.Random.Range(1f, 1.5f));

            if (!tutorialOverlay)
                param.club.HeroineYoi += Mathf.RoundToInt(drinkData.Alcohol * 10 * UnityEngine.Random.Range(1f, 1.5f));

            // HeroineYoiFlg is set before the jump, so the heroine scenario plays once per visit;
            // it sets both scenario parameters and returns with tag Yoi.
            if (param.club.HeroineYoi >= param.club.HEROINE_YOI_LINE)
            {
                if (!param.club.HeroineYoiFlg)
                {
                    param.club.HeroineYoiFlg = true;

                    slg.Engine.Param.SetParameterInt("club_heroine_yoi", 2);

                    slg.Engine.Param.SetParameterInt("macro_character_cheek", 1);
                    Close();

                    // ヒロイン酔い
                    if (sound != null)
                        sound.se.PlayByKey("HeroineYoi");

                    slg.JumpScenario("ClubHeroineYoi", this, "Yoi");
                    return true;
                }
            }
            // ヒロインが酔った後も主人公の酔い・泥酔を判定する
            {
                // ClubDeisui plays once per visit when Yoi reaches DEISUI_LINE, and its Deisui
                // return ends the visit. DEISUI_LINE is checked before YOI_LINE, so a jump past
                // both goes straight to this branch.
                if (param.club.Yoi >= param.club.DEISUI_LINE)
                {
                    if (!param.club.DeisuiFlg)
                    {
                        param.club.DeisuiFlg = true;
                        Close();

                        slg.JumpScenario("ClubDeisui", this, "Deisui");
                        return true;
                    }
                }

                // よいフレーム
                if (param.club.Yoi >= param.club.YOI_LINE && !param.club.YoiFlg)
                {
                    if (yoiFrame != null && yoiSprite.Count > 1)
                    {
                        yoiFrame.sprite = yoiSprite[1];
                    }
                    if (yoiFrame != null)
                        yoiFrame.gameObject.SetActive(true);

                    // 延長可能か（延長未払いで、お酒代と延長金を持っている）
                    bool checkExtend =
                        param.manage != null
                        && param.tbl != null
                        && param.club.Extend == false
                        && param.manage.Money >= param.tbl.GetDrinkMinPrice()
                        && param.manage.Money >= param.club.ExtendPrice;

                    if (param.club.Time <= 0 && !checkExtend)
                    {
                        // よいフレームは表示したまま、ここでは終了しない
                        return false;
                    }

                    // Otherwise the flag is set and ClubYoi plays once, returning with tag Yoi.
                    param.club.YoiFlg = true;
                    Close();

                    if (sound != null)
                        sound.se.PlayByKey("Yoi");

                    slg.JumpScenario("ClubYoi", this, "Yoi");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 結果
        /// </summary>
        public void Result()
        {
            // Runs at most once per Open because of resultOpened, and only while param.club.In is
            // set.
            if (resultOpened)
                return;
            if (!param.club.In)//クラブに来ていない場合そのまま終了
                return;

            // Both flags are set, so ResultCheck and ExtendCheck return true until the next Open.
            resultOpened = true;
            resultOrOrderTransitioning = true;
            HideYoiFrame();
            Close();
            // The status restore routine is stopped so it cannot show the bar over the result
            // screen.
            if (restoreStatusRoutine != null)
            {
                StopCoroutine(restoreStatusRoutine);
                restoreStatusRoutine = null;
            }
            if (club != null && club.status != null)
                club.status.Hide();
            club.result.Open();
        }

        public void HideYoiFrame()
        {
            // Sets the frame back to its first sprite when there is one and hides it; nothing
            // happens without a frame.
            if (yoiFrame == null)
                return;
            if (yoiSprite.Count > 0)
                yoiFrame.sprite = yoiSprite[0];
            yoiFrame.gameObject.SetActive(false);
        }

        /// <summary>
        /// ヒロイン酔（macro_character_cheek）の立ち絵効果を解除
        /// </summary>
        public void ClearHeroineYoiVisual()
        {
            // Resets the same two scenario parameters as Init, and is skipped when slg, its engine
            // or its parameters are missing.
            if (slg == null || slg.Engine == null || slg.Engine.Param == null)
                return;
            slg.Engine.Param.SetParameterInt("macro_character_cheek", 0);
            slg.Engine.Param.SetParameterInt("club_heroine_yoi", 0);
        }

        /// <summary>
        /// 次に ClubMain が開いても飲む演出を再生しない
        /// </summary>
        public void SuppressAutoDrinkOnce()
        {
            // Clears all three automatic drink flags and stops a routine that is already waiting,
            // so the next Open does not drink.
            playDrinkOnNextEnable = false;
            pendingAutoDrinkAfterOpen = false;
            suppressAutoDrinkOnce = false;
            if (pendingAutoDrinkCoroutine != null)
            {
                StopCoroutine(pendingAutoDrinkCoroutine);
                pendingAutoDrinkCoroutine = null;
            }
        }

        /// <summary>
        /// クラブ開始直後にお酒が無い場合、会話を優先して開く。
        /// </summary>
        /// <returns>会話を開いた場合は true。</returns>
        public bool TryBeginForcedFirstDrinkTalk()
        {
            // Returns false without opening anything unless club.talk exists and
            // ShouldAutoOpenFirstDrinkTalk agrees.
            if (club == null || club.talk == null)
                return false;
            if (!club.talk.ShouldAutoOpenFirstDrinkTalk())
                return false;

            // Init runs first if needed, so the visit's parameters are set before the talk opens
            // through OpenForcedFree.
            if (!param.club.Init)
                Init();

            club.HideUi();
            Close();
            club.talk.OpenForcedFree(this);
            return true;
        }

        /// <summary>
        /// シナリオから戻ってきたときのコールバック
        /// </summary>
        /// <param name="returnTag">シナリオ側で指定したタグ</param>
        public void OnScenarioReturn(string returnTag)
        {
            // Dispatches on the return tag, and tags not listed here do nothing.
            if (slg == null)
                return;

            switch (returnTag)
            {
                // Open reopens the view without the checks in Open, as used after a sub event.
                case "Open":
                    base.Open();
                    ShowUi();
                    ForceRestoreClubStatusUi();
                    TryStartPendingAutoDrink();
                    break;
                case "Extend":
                    // If the extend was chosen, ExtendPrice is paid, Time is set and automatic
                    // drinking is cancelled. An empty drink then opens club.drink, and otherwise
                    // the full Open runs; declining goes to the result.
                    if (param.club.Extend)
                    {
                        // 延長金を支払う
                        UpdateMoney(param.club.ExtendPrice);

                        // 残り時間を2で更新
                        param.club.Time = 2;

                        // 延長確定後は飲む演出を再生しない
                        suppressAutoDrinkOnce = false;
                        playDrinkOnNextEnable = false;
                        pendingAutoDrinkAfterOpen = false;

                        ShowUi();

                        if (club.status != null && club.status.tokimeki != null)
                            club.status.tokimeki.UpdateTime(0);

                        if (currentDrinkAmount <= 0)
                        {
                            club.drink.Open();
                        }
                        else
                        {
                            Open();
                        }
                    }
                    else
                    {
                        Result();
                    }
                    break;
                // After the extend ask scenario, menu, help and hotkeys are hidden and the extend
                // choice opens.
                case "ExtendAsk":
                    HideUi();
                    SetHelpActive(false);
                    if (hotkey != null)
                        hotkey.SetActive(false);
                    OpenExtendChoice();
                    break;
                // The refill choice opens when the ClubExtendDrink manual calls back, or at once
                // when slg.manual is missing.
                case "ExtendDrinkAsk":
                    HideUi();
                    SetHelpActive(false);
                    if (hotkey != null)
                        hotkey.SetActive(false);
                    if (slg.manual != null)
                        slg.manual.Show("ClubExtendDrink", this, hotkey, () =>
                        {
                            OpenExtendDrinkChoice();
                        });
                    else
                        OpenExtendDrinkChoice();
                    break;
                // ByeDrink ends the visit directly.
                case "ByeDrink":
                    CloseClubUiForResult();
                    Result();
                    break;
                // ByeDrinkTutorial shows the ClubTutorialExit manual first when slg.manual exists,
                // then ends the visit.
                case "ByeDrinkTutorial":
                    // チュートリアル終了説明 → リザルトへ
                    if (slg.manual != null)
                    {
                        slg.manual.Show("ClubTutorialExit", this, hotkey, () =>
                        {
                            CloseClubUiForResult();
                            Result();
                        });
                    }
                    else
                    {
                        CloseClubUiForResult();
                        Result();
                    }
                    break;
                // Yoi shows the menu and then opens club.main.
                case "Yoi":
                    ShowUi();

                    club.main.Open();
                    break;

                // Deisui always ends the visit.
                case "Deisui":
                    Result();
                    break;
                // Game opens the game screen.
                case "Game":
                    club.game.Open();
                    break;
            }
        }

        string GetByeDrinkScenarioLabel()
        {
            // Heroines B and C have their own label pairs, and any other value, or missing param
            // data, uses the default pair. HeroineYoiFlg selects the first label of each pair.
            string heroine = param != null && param.club != null ? param.club.SelectHeroine : "A";
            bool heroineYoi = param != null && param.club != null && param.club.HeroineYoiFlg;
            switch (heroine)
            {
                case "B":
                    return heroineYoi ? "f46" : "f45";
                case "C":
                    return heroineYoi ? "f48" : "f47";
                default:
                    return heroineYoi ? "f44" : "f43";
            }
        }

        /// <summary>
        /// 通常クラブのベイビードールお礼 → リザルト
        /// </summary>
        public void PlayByeDrinkThenResult()
        {
            // The guard is set first, so ResultCheck starts no other flow while the scenario
            // plays; its ByeDrink return runs Result.
            resultOrOrderTransitioning = true;
            Close();
            slg.JumpScenario(GetByeDrinkScenarioLabel(), this, "ByeDrink");
        }

        /// <summary>
        /// チュートリアル3杯目後のベイビードールお礼 → 説明演出 → リザルト
        /// </summary>
        public void PlayTutorialExitThenResult()
        {
            // Without slg, Result runs directly after the UI is closed.
            resultOrOrderTransitioning = true;
            CloseClubUiForResult();
            if (slg != null)
                slg.JumpScenario(GetByeDrinkScenarioLabel(), this, "ByeDrinkTutorial");
            else
                Result();
        }

        /// <summary>
        /// チュートリアル: お代わり追加OKのシナリオ終了後（ドリンク選択へ）
        /// </summary>
        public void AdvanceTutorialToDrinkAfterReorder()
        {
            // Only Reorder moves to Drink; other steps are left as they are.
            if (param.system.Tutorial && tutorialStep == TutorialStep.Reorder)
                tutorialStep = TutorialStep.Drink;
        }

        void OpenExtendDrinkChoice()
        {
            // When no ClubExtendDrink is found, only a warning is logged.
            var extendDrink = ResolveExtendDrink();
            if (extendDrink != null)
            {
                Close();
                extendDrink.Open();
                return;
            }
            Debug.LogWarning("[ClubMain] ClubExtendDrink が見つかりません。Club.extendDrink の参照を確認してください。");
        }

        /// <summary>
        /// ClubExtendDrink の参照を取得（未設定ならシーンから検索してキャッシュ）
        /// </summary>
        ClubExtendDrink ResolveExtendDrink()
        {
            if (club != null && club.extendDrink != null)
                return club.extendDrink;

            // The fallback search includes inactive objects. With several matches the first
            // returned is taken, in no set order, and cached into club.extendDrink.
            var instances = FindObjectsByType<ClubExtendDrink>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            var found = instances != null && instances.Length > 0 ? instances[0] : null;
            if (found != null && club != null)
                club.extendDrink = found;
            return found;
        }

        void OpenExtendChoice()
        {
            // Same pattern as the refill choice, using ClubExtend.
            var extend = ResolveExtend();
            if (extend != null)
            {
                Close();
                extend.Open();
                return;
            }
            Debug.LogWarning("[ClubMain] ClubExtend が見つかりません。Club.extend の参照を確認してください。");
        }

        ClubExtend ResolveExtend()
        {
            if (club != null && club.extend != null)
                return club.extend;

            // Same fallback search as ResolveExtendDrink, with the result cached into club.extend.
            var instances = FindObjectsByType<ClubExtend>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            var found = instances != null && instances.Length > 0 ? instances[0] : null;
            if (found != null && club != null)
                club.extend = found;
            return found;
        }

        /// <summary>
        /// 延長選択結果のリアクションを再生
        /// </summary>
        public void PlayExtendReaction(bool extend)
        {
            // The heroine's reaction plays with the status bar visible and returns with tag
            // Extend, where param.club.Extend decides between paying and ending the visit.
            if (club != null && club.status != null)
                club.status.EnsureVisibleDuringScenario();
            slg.JumpScenario(GetExtendReactionLabel(extend), this, "Extend");
        }

        string GetExtendReactionLabel(bool extend)
        {
            var heroine = param != null && param.club != null
                ? param.club.SelectHeroine
                : "A";

            // Each answer has one label per heroine, and heroines other than B and C, or missing
            // param data, use the default label.
            if (extend)
            {
                switch (heroine)
                {
                    case "B":
                        return "f32";
                    case "C":
                        return "f33";
                    default:
                        return "f31";
                }
            }

            switch (heroine)
            {
                case "B":
                    return "f35";
                case "C":
                    return "f36";
                default:
                    return "f34";
            }
        }
    }
}
