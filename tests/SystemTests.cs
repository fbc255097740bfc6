/*
 * Covers the system screens through the same GameHost commands, starting either at the title with
 * Game.Start or at the SLG main with Game.StartAtSlgMain. Save and config tests check files under
 * the SaveData folder of host.Root as well as live params, so writing a slot or quitting is
 * checked both on disk and in memory. Dialog tests check that InputUtil.EnableInput is off while
 * an alert is up and back on after it closes. The Toggle and Slider helpers at the end reach
 * private UI fields through reflection.
 */
using System.IO;
using Host;
using UserScripts;
using Utage;
using UtageCustom;
using Xunit;

namespace Tests
{
    // System screens from the host's start: save/load, config, gallery, backlog, menu, manual, dialogs, game end.
    public class SystemTests
    {
        static CommonLib.View.Dialog Dialog(GameHost host) => host.Find<UtageUguiMainGameCustom>().dialog;

        [Fact]
        public void SaveAsksBeforeOverwritingAndLoadRestoresTheParamsAndReopensSlgMain()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // 111 is saved into slot 1 first. The later values 222 and 999 are set so that each
            // file read and each load can tell which save it saw.
            p.SetParameter("manage_money", 111);
            host.Type("click buttonMenu", "click buttonSave", "wait 0.3", "click Slot1");
            string file = Path.Combine(host.Root, "SaveData", "save_01.json");
            Assert.True(File.Exists(file));

            p.SetParameter("manage_money", 222);
            // Clicking a filled slot must ask before overwriting: no leaves the file with 111, and
            // only yes rewrites it with 222.
            host.Type("click Slot1", "wait 0.5");
            Assert.Contains("上書きしますか？", host.Show());
            host.Type("click no", "wait 0.5");
            Assert.Contains("111", File.ReadAllText(file));
            host.Type("click Slot1", "wait 0.5", "click yes", "wait 0.5");
            Assert.Contains("222", File.ReadAllText(file));
            host.Type("key Escape", "wait 0.5");
            // Escape on the save screen returns to the SLG main, not to the system menu.
            Assert.False(host.IsOpen<UtageUguiSaveLoadCustom>());
            Assert.True(host.IsOpen<SlgMain>());

            // Money is set to 999 before loading, so reading 222 after the two-second wait shows
            // the load restored the slot's params. The SLG background must also be active again.
            p.SetParameter("manage_money", 999);
            host.Type("click buttonMenu", "click buttonLoad", "wait 0.3", "click Slot1", "wait 0.5");
            Assert.Contains("ロードしますか？", host.Show());
            host.Type("click yes", "wait 2");
            Assert.Equal(222, p.GetParameterInt("manage_money"));
            Assert.False(host.IsOpen<UtageUguiSaveLoadCustom>());
            Assert.True(host.IsOpen<SlgMain>());
            Assert.True(host.Find<Slg>().bg.gameObject.activeInHierarchy);
        }

        // Keys on the save screen opened over the prologue's text: the focused slot saves, and the text behind stays.
        [Fact]
        public void EnterOnTheFocusedSaveSlotSavesItAndTheTextBehindTheMenuStays()
        {
            var host = Game.Start();
            // Enter on the title and one click on the message window bring the prologue to the
            // text checked next, before the menu is opened over it.
            host.Type("key Enter", "wait 1", "click MessageWindow", "wait 1");
            Assert.Contains("まずは町の様子を見てみよう。", host.Show());
            // No slot is clicked here: Enter acts on the focused slot, which must be slot 1, since
            // save_01.json is the file expected.
            host.Type("click buttonMenu", "click buttonSave", "wait 0.5", "key Enter", "wait 0.5");
            Assert.True(File.Exists(Path.Combine(host.Root, "SaveData", "save_01.json")));
            Assert.Contains("[MessageWindow] 主人公 まずは町の様子を見てみよう。", host.Show());
        }

        [Fact]
        public void LoadPlaysTheSavedScenarioLabelAgain()
        {
            var host = Game.StartAtSlgMain();
            host.Do<AdvEngine>(x => x.JumpScenario("SysDialogDone"));
            host.Wait(0.5f);
            // After saving in slot 2 and leaving with Escape, Enter runs the scenario to its end.
            // The load that follows therefore has to play the saved label again rather than find
            // it still running.
            host.Type("click buttonMenu", "click buttonSave", "wait 0.3", "click Slot2", "key Escape",
                "wait 0.3", "key Enter", "wait 0.5");
            Assert.True(host.Find<AdvEngine>().IsEndScenario);
            host.Type("click buttonMenu", "click buttonLoad", "wait 0.3", "click Slot2", "wait 0.5", "click yes", "wait 2");
            Assert.False(host.Find<AdvEngine>().IsEndScenario);
            Assert.Contains("お知らせを閉じた。", host.Show());
            Assert.True(host.IsOpen<SlgMain>());
        }

        [Fact]
        public void LoadFromTheSystemMenuClosesTheMenuAndLeavesNoAdvScreenOverTheSlg()
        {
            var host = Game.StartAtSlgMain();
            // Slot 1 is saved, and Escape leaves the save screen with the system menu still
            // offering buttonLoad. The load must then close the menu and the ADV main game screen,
            // so only the SLG main is listed.
            host.Type("click buttonMenu", "click buttonSave", "wait 0.3", "click Slot1", "key Escape", "wait 0.3",
                "click buttonLoad", "wait 0.3", "click Slot1", "wait 0.5", "click yes", "wait 2");
            string screens = host.Show();
            Assert.DoesNotContain("[Menu]", screens);
            Assert.DoesNotContain("[UtageUguiMainGameCustom]", screens);
            Assert.DoesNotContain("[MenuGroup]", screens);
            Assert.Contains("[SlgMain]", screens);
        }

        [Fact]
        public void LoadingAnEmptySlotDoesNothing()
        {
            var host = Game.StartAtSlgMain();
            // Slot 2 is never saved in this test, so clicking it must raise no dialog and leave
            // the save/load screen open; one Escape then closes it.
            host.Type("click buttonMenu", "click buttonLoad", "wait 0.3", "click Slot2", "wait 0.5");
            Assert.False(host.IsOpen<CommonLib.View.Dialog>());
            Assert.True(host.IsOpen<UtageUguiSaveLoadCustom>());
            host.Type("key Escape");
            Assert.False(host.IsOpen<UtageUguiSaveLoadCustom>());
        }

        [Fact]
        public void ConfigKeepsItsSettingsAndResetsThemAfterConfirming()
        {
            var host = Game.Start();
            var engine = host.Find<AdvEngine>();
            var config = host.Find<UtageUguiConfigCustom>();
            host.Type("click buttonConfig", "wait 0.3");
            Assert.True(host.IsOpen<UtageUguiConfigCustom>());
            // The sliders are set through reflection rather than by clicking, and the engine
            // config must follow their values at once.
            Slider(config, "sliderBgmVolume").value = 0.25f;
            Slider(config, "sliderSeVolume").value = 0.5f;
            host.Type("click checkFinishCount");
            Assert.Equal(0.25f, engine.Config.BgmVolume);
            Assert.Equal(0.5f, engine.Config.SeVolume);
            // The finish-count check starts ticked, so one click turns system_finish_count off,
            // and the reset turns it back on.
            Assert.False(host.Param().GetParameterBoolean("system_finish_count"));

            host.Type("click buttonInitDefaultAll", "wait 0.5");
            Assert.Contains("設定を初期化しますか？", host.Show());
            // Yes on the reset confirmation sets the BGM volume back to 1 in both the engine
            // config and the slider.
            host.Type("click yes", "wait 0.5");
            Assert.Equal(1f, engine.Config.BgmVolume);
            Assert.True(host.Param().GetParameterBoolean("system_finish_count"));
            Assert.Equal(1f, Slider(config, "sliderBgmVolume").value);

            Slider(config, "sliderBgmVolume").value = 0.75f;
            // After Escape closes the config and quit is typed, 0.75 must appear in
            // SaveData/system.json, so the last slider value is written on quit.
            host.Type("key Escape", "quit");
            Assert.False(host.IsOpen<UtageUguiConfigCustom>());
            Assert.True(host.IsOpen<UtageUguiTitleCustom>());
            Assert.Contains("0.75", File.ReadAllText(Path.Combine(host.Root, "SaveData", "system.json")));
        }

        [Fact]
        public void ConfigTabsShowOnePanelAndTheScreenSizeStepsThroughItsThreeSizes()
        {
            var host = Game.Start();
            host.Type("click buttonConfig", "wait 0.3");
            var tabs = host.Find<UtageUguiConfigTabPanelsCustom>();
            host.Type("click Tab1");
            // Tab1 shows only tabPanels1, and an out-of-range index such as 5 leaves the shown
            // panel as it was.
            Assert.False(tabs.transform.Find("tabPanels0").gameObject.activeSelf);
            Assert.True(tabs.transform.Find("tabPanels1").gameObject.activeSelf);
            host.Do<UtageUguiConfigTabPanelsCustom>(x => x.OnChangedTabIndex(5));
            Assert.True(tabs.transform.Find("tabPanels1").gameObject.activeSelf);

            var screen = host.Find<CommonLib.Manager.ScreenManager>();
            // Worked through: clickNext and then one right arrow land on HD_1280x720 with a screen
            // width of 1280. The next right arrow goes to FullScreen, clickNext from FullScreen
            // goes to HD_1920x1080, and left from there returns to FullScreen.
            host.Type("click clickNext", "wait 0.5", "key rightArrow", "wait 0.5");
            Assert.Equal(CommonLib.Manager.ScreenManager.ScreenSizeType.HD_1280x720, screen.CurrentScreenSize);
            Assert.Equal(1280, UnityEngine.Screen.width);
            host.Type("key rightArrow", "wait 0.5");
            Assert.Equal(CommonLib.Manager.ScreenManager.ScreenSizeType.FullScreen, screen.CurrentScreenSize);
            // The selector's arrows step from the value the keys left.
            host.Type("click clickNext", "wait 0.5");
            Assert.Equal(CommonLib.Manager.ScreenManager.ScreenSizeType.HD_1920x1080, screen.CurrentScreenSize);
            host.Type("key leftArrow", "wait 0.5");
            Assert.Equal(CommonLib.Manager.ScreenManager.ScreenSizeType.FullScreen, screen.CurrentScreenSize);
        }

        [Fact]
        public void GalleryStaysDisabledInTrialEvenAfterTheFlagWasCleared()
        {
            var host = Game.Start();
            // The trial flag is cleared and the title reopened, yet the gallery button must stay
            // non-interactive and the click must not open the gallery.
            host.Param().SetParameter("system_trial", false);
            host.Do<UtageUguiTitleCustom>(x => x.Open());
            host.Wait(0.5f);
            host.Type("click buttonGallery");
            host.Wait(0.3f);
            Assert.False(host.Find<UtageUguiTitleCustom>().buttonGallery.interactable);
            Assert.False(host.IsOpen<UtageUguiGalleryCustom>());
            Assert.IsType<UguiToggleGroupIndexedCustom>(host.Find<UtageUguiGalleryCustom>().CategoryToggleGroup);
        }

        [Fact]
        public void MenuSkipAndAutoStayInStepWithTheTogglesAndTheSystemMenuBlocksHidingTheWindow()
        {
            var host = Game.Start();
            var engine = host.Find<AdvEngine>();
            var buttons = host.Find<MenuButtons>();
            host.Type("click buttonStart", "wait 0.5", "click toggleSkip", "wait 0.1");
            // Clicking the skip toggle right after start must leave skip off. The auto toggle
            // switches IsAutoBrPage both ways, and the toggle's isOn follows it.
            Assert.False(engine.Config.IsSkip);
            host.Type("click toggleAuto", "wait 0.1");
            Assert.True(engine.Config.IsAutoBrPage);
            Assert.True(Toggle(buttons, "toggleAuto").isOn);
            host.Type("click toggleAuto", "wait 0.1");
            Assert.False(engine.Config.IsAutoBrPage);

            host.Find<MenuGroup>().Open(null); // as the menu bar's menu button (Menu.OnTapMenu) opens it
            host.Type("wait 0.3", "click MenuGroup/buttonLoad", "wait 0.3");
            Assert.True(host.IsOpen<UtageUguiSaveLoadCustom>());
            // While the load screen is open over the menu, hiding the message window is refused
            // and the status stays Default. After Escape the same click hides it, and the backlog
            // button then sets Backlog.
            host.Type("click buttonHideMessageWindow");
            Assert.Equal(AdvUiManager.UiStatus.Default, engine.UiManager.Status);
            host.Type("key Escape", "wait 0.5", "click buttonHideMessageWindow");
            Assert.Equal(AdvUiManager.UiStatus.HideMessageWindow, engine.UiManager.Status);
            host.Type("click buttonBacklog");
            Assert.Equal(AdvUiManager.UiStatus.Backlog, engine.UiManager.Status);
        }

        [Fact]
        public void SlgMenuOpensTheSystemMenuAndTheBacklog()
        {
            var host = Game.StartAtSlgMain();
            host.Type("click buttonMenu");
            Assert.True(host.IsOpen<MenuGroup>());
            host.Type("click MenuGroup/buttonConfig", "wait 0.3");
            Assert.True(host.IsOpen<UtageUguiConfigCustom>());
            // The config opens as a sub view of the system menu. buttonBack, buttonClose and
            // buttonBackLog must then leave the menu closed and the engine in the backlog.
            Assert.True(host.Find<MenuGroup>().IsSubViewOpen());
            host.Type("click buttonBack", "click buttonClose", "click buttonBackLog");
            Assert.False(host.IsOpen<MenuGroup>());
            Assert.Equal(AdvUiManager.UiStatus.Backlog, host.Find<AdvEngine>().UiManager.Status);
        }

        [Fact]
        public void ManualShowsUnreadPagesOnItsOwnOnceAndAlwaysFromTheMenu()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // Item[SYS1].Num is set to 9 before SlgMain opens. The manual then opens by itself,
            // blocks input and marks pages M1 and M3 as read.
            p.SetParameter("Item[SYS1].Num", 9);
            host.Do<SlgMain>(x => x.Open());
            host.Wait(0.5f);
            Assert.True(host.IsOpen<Manual>());
            Assert.False(InputUtil.EnableInput);
            Assert.True(p.GetParameterBoolean("Manual[SYS-M1].ReadFlg"));
            Assert.True(p.GetParameterBoolean("Manual[SYS-M3].ReadFlg"));
            // Three right clicks must end on page 3 of 3, so paging does not run past the last
            // page; one left click then gives 2 of 3.
            host.Type("click shitRightButton", "click shitRightButton", "click shitRightButton");
            Assert.Contains("[Manual] 3 3", host.Show());
            host.Type("click shitLeftButton");
            Assert.Contains("[Manual] 2 3", host.Show());
            host.Type("key rightButton", "wait 0.3");
            Assert.False(host.IsOpen<Manual>());
            Assert.True(InputUtil.EnableInput);

            // Opening SlgMain again shows no manual, since its pages are now read, but from the
            // menu it still opens, at page 1 of 3.
            host.Do<SlgMain>(x => x.Open());
            host.Wait(0.5f);
            Assert.False(host.IsOpen<Manual>());
            host.Type("click buttonMenu", "click buttonManual", "wait 0.3");
            Assert.Contains("[Manual] 1 3", host.Show());
        }

        [Fact]
        public void AlertsBlockInputUntilClosedThenRunTheirCallback()
        {
            var host = Game.StartAtSlgMain();
            host.Do<AdvEngine>(x => x.JumpScenario("SysDialog"));
            host.Wait(0.5f);
            Assert.Contains("お知らせです", host.Show());
            // Input stays blocked while the alert is up; ok re-enables it and lets the scenario go
            // on to the closing text.
            Assert.False(InputUtil.EnableInput);
            host.Type("click ok", "wait 0.5");
            Assert.True(InputUtil.EnableInput);
            Assert.Contains("お知らせを閉じた。", host.Show());

            host.Do<AdvEngine>(x => x.JumpScenario("SysItemGet"));
            host.Wait(0.5f);
            Assert.True(host.IsOpen<DialogItemScenario>());
            Assert.Contains("『栄養ドリンク』を手に入れた！", host.Show());
            // The item alert must close on its own ok, give input back and let the scenario carry
            // on in the same way.
            host.Type("click DialogItemScenario/ok", "wait 0.5");
            Assert.False(host.IsOpen<DialogItemScenario>());
            Assert.True(InputUtil.EnableInput);
            Assert.Contains("お知らせを閉じた。", host.Show());
        }

        [Fact]
        public void TheItemAlertClosesByEnter()
        {
            var host = Game.StartAtSlgMain();
            host.Do<AdvEngine>(x => x.JumpScenario("SysItemGet"));
            host.Type("wait 0.5", "key Enter", "wait 0.5");
            Assert.False(host.IsOpen<DialogItemScenario>());
            Assert.Contains("お知らせを閉じた。", host.Show());
        }

        // The shop's buy list, as a player reaches it from the SLG main.
        static void OpenShopBuyList(GameHost host)
        {
            host.Type("click buttonMap", "wait 0.5", "click buttonShop", "wait 0.5");
            // The page's InputSendMessage is called directly after the shop button, and the buy
            // button is clicked only after a further half-second wait.
            host.Find<AdvEngine>().Page.InputSendMessage();
            host.Type("wait 0.5", "click buttonBuy", "wait 0.5");
        }

        [Fact]
        public void ItemDialogUsesBuysAndSellsTheChosenQuantity()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            int talk = p.GetParameterInt("status_talk");
            host.Type("click buttonItem", "wait 0.5", "click 栄養ドリンク", "wait 0.3");
            Assert.Contains("使用しますか？", host.Show());
            // The item dialog's question must be fully formatted, with no {0} placeholder left in
            // it.
            Assert.DoesNotContain("{0}", host.Show());
            host.Type("click DialogItem/yes", "wait 1");
            // Using one drink lowers Item[SYS1].Num to 2 and raises status_talk by 5 from the
            // value read before.
            Assert.Equal(2, p.GetParameterInt("Item[SYS1].Num"));
            Assert.Equal(talk + 5, p.GetParameterInt("status_talk"));
            host.Type("click ok", "wait 0.5", "key Escape", "wait 0.5");

            OpenShopBuyList(host);
            // ShiftRight raises the quantity before yes, so two Item2 are bought. The count goes
            // to 2 and money falls by 6000 from the 50000 start, which is 3000 each.
            host.Type("click itemPrefub_Item2", "wait 0.5", "click ShiftRight", "click DialogItem/yes", "wait 1");
            Assert.Equal(2, p.GetParameterInt("Item[Item2].Num"));
            Assert.Equal(50000 - 6000, p.GetParameterInt("manage_money"));
            Assert.True(InputUtil.EnableInput);

            // Selling one Item2 from the sell list takes the count back to 1 and adds 1000 to the
            // 44000 left after buying.
            host.Type("click SlgShopBuySell/buttonSell", "wait 0.5", "click itemPrefub_Item2", "wait 0.5", "click DialogItem/yes", "wait 1");
            Assert.Equal(1, p.GetParameterInt("Item[Item2].Num"));
            Assert.Equal(44000 + 1000, p.GetParameterInt("manage_money"));
        }

        [Fact]
        public void BuyingWithTooLittleMoneyChangesNothing()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // With 500 in money, less than the 3000 that one Item2 cost above, the buy must leave
            // the count at 0 and the money at 500.
            p.SetParameter("manage_money", 500);
            OpenShopBuyList(host);
            host.Type("click itemPrefub_Item2", "wait 0.5", "click DialogItem/yes", "wait 1");
            Assert.Equal(0, p.GetParameterInt("Item[Item2].Num"));
            Assert.Equal(500, p.GetParameterInt("manage_money"));
        }

        [Fact]
        public void FinishCountShowsItsGaugeOnlyWhenTheOptionIsOn()
        {
            var host = Game.StartAtSlgMain();
            var finish = host.Find<Adv>().finishCount;
            host.Do<AdvEngine>(x => x.JumpScenario("SysFinishCount"));
            host.Wait(1f);
            Assert.True(finish.gameObject.activeInHierarchy);
            // The gauge's scrollbar size is compared with 0.8 to two decimal places, and Enter
            // then deactivates the gauge.
            Assert.Equal(0.8f, finish.scrollbar.size, 2);
            host.Type("key Enter", "wait 0.5");
            Assert.False(finish.gameObject.activeSelf);

            // With system_finish_count off, the same label must leave the gauge inactive.
            host.Param().SetParameter("system_finish_count", false);
            host.Do<AdvEngine>(x => x.JumpScenario("SysFinishCount"));
            host.Wait(1f);
            Assert.False(finish.gameObject.activeSelf);
        }

        [Fact]
        public void PrologueSkipIsAskedOnceM2WasReadAndNoPlaysTheTutorial()
        {
            var host = Game.Start();
            var p = host.Param();
            host.Type("click buttonStart", "wait 0.5");
            // The first start asks nothing, and after M2 has played, its system-wide read flag is
            // set.
            Assert.False(host.IsOpen<CommonLib.View.Dialog>());
            host.Do<AdvEngine>(x => x.JumpScenario("M2"));
            host.Wait(0.5f);
            Assert.True(p.GetParameterBoolean("ReadScenario[M2].SystemReadFlg"));

            host.Do<UtageUguiTitleCustom>(x => x.Open());
            host.Wait(0.5f);
            // On the second start, ReadFlg for M2 is off while SystemReadFlg is still on, and the
            // skip question appears. Answering no turns system_tutorial on and shows the prologue
            // text.
            host.Type("click buttonStart", "wait 0.5");
            Assert.False(p.GetParameterBoolean("ReadScenario[M2].ReadFlg"));
            Assert.Contains("プロローグをスキップしますか？", host.Show());
            host.Type("click no", "wait 0.5");
            Assert.True(p.GetParameterBoolean("system_tutorial"));
            Assert.Contains("春。この町で一人暮らしを始めることになった。", host.Show());
            host.Type("quit");
            Assert.Contains("SystemReadFlg", File.ReadAllText(Path.Combine(host.Root, "SaveData", "system.json")));
        }

        [Fact]
        public void TrialEndScreenOkEndsTheGameAndReturnsToTheTitle()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // A weekend at week 20 makes NextCheck show the trial-week screen within two seconds.
            // Its next button sets system_gameend and leaves the title open and SlgMain closed.
            p.SetParameter("manage_weekend", true);
            p.SetParameter("manage_week_count", 20);
            host.Do<Slg>(x => x.NextCheck());
            host.Wait(2f);
            Assert.True(host.Find<Adv>().trialWeek.gameObject.activeInHierarchy);
            host.Type("click buttonNext", "wait 1");
            Assert.True(p.GetParameterBoolean("system_gameend"));
            Assert.True(host.IsOpen<UtageUguiTitleCustom>());
            Assert.False(host.IsOpen<SlgMain>());
        }

        [Fact]
        public void MissionRewardDialogRunsTheRewardAfterOk()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            p.SetParameter("Item[SYS1].Num", 9);
            // The mission list's cloned item row is clicked, and the reward text appears. Money
            // stays at 50000 until the mission dialog's ok, which adds 1000 and sets the mission's
            // status to 2.
            host.Type("click buttonMission", "wait 0.5", "click itemPrefub(Clone)", "wait 0.3");
            Assert.Contains("報酬1000円を受け取った", host.Show());
            Assert.Equal(50000, p.GetParameterInt("manage_money"));
            host.Type("click DialogMission/ok", "wait 1");
            Assert.Equal(51000, p.GetParameterInt("manage_money"));
            Assert.Equal(2, p.GetParameterInt("Mission[SYS-MS1].Status"));
            Assert.True(InputUtil.EnableInput);
        }

        static UnityEngine.UI.Toggle Toggle(MenuButtons buttons, string field)
        {
            // Reads a non-public instance field of MenuButtons by name. GetField returns null for
            // a wrong name, so GetValue would then throw.
            return (UnityEngine.UI.Toggle)typeof(MenuButtons).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(buttons);
        }

        static UnityEngine.UI.Slider Slider(UtageUguiConfig config, string field)
        {
            // Looks the field up on UtageUguiConfig itself rather than on the runtime type, so a
            // private field declared there is found even when config is a UtageUguiConfigCustom.
            return (UnityEngine.UI.Slider)typeof(UtageUguiConfig).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(config);
        }
    }
}
