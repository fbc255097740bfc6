/*
 * Each test starts its own GameHost with Game.Start or Game.StartAtSlgMain and drives it through
 * Type with script steps ("click <name>", "key <key>", "wait <seconds>"). It then checks the
 * result through IsOpen and Find for views, Show for the text dump, and Param for game parameters.
 * Parameters are set directly through Param where a test needs a state that input alone would take
 * long to reach. SpendTheLastAction is shared by the two tests that need the weekend on the SLG
 * main before clicking buttonNextWeek.
 */
using CommonLib.Manager;
using Host;
using UserScripts;
using Utage;
using UtageCustom;
using Xunit;

namespace Tests
{
    // The scene as the inspector wires it: each job reached by `click` on the buttons the host builds.
    public class SceneTests
    {
        // The week's last action on the map's first spot: its event, its alert, then the weekend on SLG main.
        static void SpendTheLastAction(GameHost host)
        {
            // Setting one action left must happen before the visit. Its cost of one action (3 to 2
            // in SlgTests) then brings the count to zero, and that is what turns the map's return
            // into the weekend.
            host.Param().SetParameter("status_action", 1);
            // "key Enter" moves past the spot's event text, "click ok" dismisses the alert, and
            // the closing two seconds give the weekend main time to open before callers assert on
            // it.
            host.Type("click buttonMap", "wait 0.5", "click buttonSpot1", "wait 1", "key Enter", "wait 1", "click ok", "wait 2");
        }

        [Fact]
        public void SlgMainsButtonsOpenTheMenuLoveZLinkAndTheBacklog()
        {
            var host = Game.StartAtSlgMain();
            // On a fresh start the link chat's talk view is closed, so the Escape below cannot be
            // closing it.
            Assert.False(host.IsOpen<SlgLinkListTalk>());
            // An Escape on the SLG main itself closes nothing: the main stays open and no link
            // list appears.
            host.Type("key Escape", "wait 0.5");
            Assert.False(host.IsOpen<SlgLinkList>());
            Assert.True(host.IsOpen<SlgMain>());

            host.Type("click buttonLove", "wait 0.5");
            Assert.True(host.IsOpen<SlgLove>());
            // Each view is closed with Escape and given a full second before the next main button
            // is clicked, so every click lands on the SLG main again.
            host.Type("key Escape", "wait 1", "click buttonZ", "wait 0.5");
            Assert.True(host.IsOpen<SlgZ>());
            host.Type("key Escape", "wait 1", "click buttonLink", "wait 0.5");
            Assert.True(host.IsOpen<SlgLink>());
            host.Type("key Escape", "wait 1", "click buttonBackLog", "wait 0.5");
            // The backlog has no view type of its own here, so it is checked through the engine's
            // UI status.
            Assert.Equal(AdvUiManager.UiStatus.Backlog, host.Find<AdvEngine>().UiManager.Status);
        }

        // A view enabled in the frame of the Escape that reopened it reads that Escape only from the next frame.
        [Fact]
        public void OneEscapeClosesOnlyTheViewOpenedOverTheMap()
        {
            var host = Game.StartAtSlgMain();
            // The item view is opened from the map, so the single Escape must close only it and
            // leave the map underneath.
            host.Type("click buttonMap", "wait 0.5", "click buttonItem", "wait 0.5", "key Escape", "wait 0.5");
            Assert.True(host.IsOpen<SlgMap>());
            // The same check repeats with the mission view, so both paths opened from the map are
            // covered.
            host.Type("click buttonMission", "wait 0.5", "key Escape", "wait 0.5");
            Assert.True(host.IsOpen<SlgMap>());
        }

        [Fact]
        public void SystemMenuButtonsOpenSaveWithItsSlotTemplateAndConfigAndClose()
        {
            var host = Game.StartAtSlgMain();
            host.Type("click buttonMenu", "wait 0.5", "click buttonSave", "wait 0.5");
            var save = host.Find<UtageUguiSaveLoadCustom>();
            Assert.True(save.gameObject.activeInHierarchy);
            // At least one slot row must exist under the save view, which shows the slot template
            // was instantiated when the view opened.
            Assert.NotEmpty(save.GetComponentsInChildren<UtageUguiSaveLoadItemTMPCustom>());
            // Escape closes only the save view; the menu's buttonConfig is clicked next, and
            // buttonClose at the end still finds the menu open.
            host.Type("key Escape", "wait 0.5", "click buttonConfig", "wait 0.5");
            Assert.True(host.IsOpen<UtageUguiConfigCustom>());
            host.Type("click buttonBack", "wait 0.5");
            Assert.False(host.IsOpen<UtageUguiConfigCustom>());
            host.Type("click buttonClose", "wait 0.5");
            Assert.False(host.IsOpen<MenuGroup>());
        }

        [Fact]
        public void ConfigArrowsStepTheScreenSizeAndTheFinishCountToggleSetsItsParam()
        {
            // This test starts without the jump to the SLG main, so buttonConfig is the one the
            // starting screen offers.
            var host = Game.Start();
            host.Type("click buttonConfig", "wait 0.5");
            var screen = host.Find<ScreenManager>();
            int size = screen.CurrentScreenSizeIndex;
            host.Type("click clickNext", "wait 0.5");
            // The size index wraps modulo 3: from 2, Next gives (2 + 1) % 3 = 0, and Previous must
            // bring back the value read before.
            Assert.Equal((size + 1) % 3, screen.CurrentScreenSizeIndex);
            host.Type("click clickPrevious", "wait 0.5");
            Assert.Equal(size, screen.CurrentScreenSizeIndex);

            bool on = host.Param().GetParameterBoolean("system_finish_count");
            // There is no wait after this click, so the parameter has to flip within the click
            // itself.
            host.Type("click checkFinishCount");
            Assert.Equal(!on, host.Param().GetParameterBoolean("system_finish_count"));

            var panels = host.Find<UtageUguiConfigTabPanelsCustom>().transform;
            // The path prefix picks the tab under the config's tab panels; activeSelf reads each
            // panel's own flag, so the check holds whatever its parents' state is.
            host.Type("click UtageUguiConfigTabPanelsCustom/Tab1");
            Assert.False(panels.Find("tabPanels0").gameObject.activeSelf);
            Assert.True(panels.Find("tabPanels1").gameObject.activeSelf);
        }

        [Fact]
        public void ASpotEventClosesTheMessageWindowAndItsAlertShowsOnlyOk()
        {
            var host = Game.StartAtSlgMain();
            host.Type("click buttonMap", "wait 0.5", "click buttonSpot1", "wait 1", "key Enter", "wait 1");
            // The message window's marker must be gone from the dump once the spot's event has
            // ended.
            Assert.DoesNotContain("<MessageWindow>", host.Show());
            // Carriage returns are removed so the "\n" at the end matches whatever line endings
            // Show uses. The alert's line must end with the ok button and nothing after it.
            Assert.Contains("[Dialog] のの　好感度＋２ >(ok)\n", host.Show().Replace("\r", ""));
            host.Type("click ok", "wait 1.5");
            // 1.5 seconds gives the alert time to close and the map time to come back.
            Assert.True(host.IsOpen<SlgMap>());
        }

        [Fact]
        public void TheShopsSecondTabSellsTheGuidebookForItsPriceOnce()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            host.Type("click buttonMap", "wait 0.5", "click buttonShop", "wait 1", "key Enter", "wait 1");
            // Money starts at 50,000 here, and the HUD shows it with a thousands separator.
            Assert.Contains("[SlgMoney] 50,000", host.Show());
            host.Type("click buttonBuy", "wait 0.5", "click Tab1", "wait 0.5");
            // Tab1 lists the guidebook and not the first tab's item, so the tab switch rebuilt the
            // list.
            Assert.Contains("町のガイドブック", host.Show());
            Assert.DoesNotContain("化粧水", host.Show());
            host.Type("click itemPrefub_Item4", "wait 0.5");
            Assert.True(host.IsOpen<DialogItem>());
            host.Type("click yes", "wait 1");
            // 50,000 less 48,000 is a price of 2,000 for one guidebook, and the count goes from 0
            // to 1.
            Assert.Equal(48000, p.GetParameterInt("manage_money"));
            Assert.Equal(1, p.GetParameterInt("Item[Item4].Num"));
            Assert.Contains("[SlgMoney] 48,000", host.Show());
        }

        [Fact]
        public void TheWeekendsNextWeekShowsTheCardAndAdvancesTheWeek()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            SpendTheLastAction(host);
            Assert.True(host.IsOpen<SlgMain>());
            host.Type("click buttonNextWeek", "wait 0.5");
            Assert.True(host.IsOpen<SlgNext>());
            // The next-week card closes by itself within three seconds. The week moves from 1 to 2
            // and the SLG main is back.
            host.Type("wait 3");
            Assert.False(host.IsOpen<SlgNext>());
            Assert.Equal(2, p.GetParameterInt("manage_week"));
            Assert.True(host.IsOpen<SlgMain>());
        }

        [Fact]
        public void TheTrialsLastWeekEndsOnTheTrialScreenWhoseOkReturnsToTheTitle()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // A week count of 20 is what makes this test's next week end the trial.
            p.SetParameter("manage_week_count", 20);
            SpendTheLastAction(host);
            host.Type("click buttonNextWeek", "wait 2");
            // Instead of the next-week card, buttonNextWeek opens the trial-week screen held by
            // Adv.
            Assert.True(host.Find<Adv>().trialWeek.gameObject.activeInHierarchy);
            host.Type("click buttonNext", "wait 1");
            Assert.True(p.GetParameterBoolean("system_gameend"));
            Assert.True(host.IsOpen<UtageUguiTitleCustom>());
            // Back on the title after the game-end flag is set, the gallery button is not
            // interactable.
            Assert.False(host.Find<UtageUguiTitleCustom>().buttonGallery.interactable);
        }

        [Fact]
        public void AVisitsHeroineButtonPicksHerAndTheClubShowsItsOwnMoney()
        {
            var host = Game.Start();
            // JumpScenario goes straight to the ClubVisit scenario, with no SLG main in between.
            host.Find<Slg>().JumpScenario("ClubVisit");
            host.Type("wait 1", "click buttonB", "wait 2");
            Assert.Equal("B", host.Param().GetParameterString("club_select_heroine"));
            var money = host.Find<ClubStatus>().money;
            // The club's money display must be a component other than SlgMoney, yet it has to be
            // shown.
            Assert.IsNotType<SlgMoney>(money);
            Assert.True(money.gameObject.activeInHierarchy);
        }
    }
}
