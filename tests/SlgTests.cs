/*
 * Exercises the SLG systems from a fresh host each time: map spots, the shop, jobs, the weekly
 * rollover, trial and year end, the item bag, love points and ExecResult, missions, link chat, the
 * Z timeline, the schedule, the club entry, HUD placement and item sounds. Most tests set
 * parameters through Param to reach a state quickly. They then drive input with Type, or call Slg
 * and AdvEngine members directly such as NextCheck, JumpScenario and Page.InputSendMessage.
 * Finally they assert parameter values and which views are open. Start values the tests rely on
 * are 50,000 money, 3 actions and date month 4, week 1.
 */
using System.Linq;
using Host;
using UnityEngine;
using UserScripts;
using Utage;
using Xunit;

namespace Tests
{
    // SLG jobs from the host's start: a new game through the prologue-skip path opens the SLG main.
    public class SlgTests
    {
        // A click on a job row, found by the title its button shows.
        static void TapJob(GameHost host, string title)
        {
            // Assertions read the outcome right after this 1.5-second wait. A row that refuses the
            // tap leaves job_select empty, and the model-job check relies on that.
            host.Type("click " + title, "wait 1.5");
        }

        [Fact]
        public void SlgMainOpensWithItsHudAndMenuAndTheMenuOpensTheItemBag()
        {
            var host = Game.StartAtSlgMain();
            Assert.True(host.IsOpen<SlgMain>());
            Assert.True(host.IsOpen<SlgMenu>());
            // "4 1" is the starting month and week, and "3/3" is the full action count that the
            // weekly rollover refills to.
            Assert.Contains("[SlgDate] 4 1", host.Show());
            Assert.Contains("[SlgStatus] 3/3", host.Show());
            Assert.False(host.Param().GetParameterBoolean("system_tutorial"));

            host.Type("click buttonMenu", "wait 0.5");
            Assert.True(host.IsOpen<MenuGroup>());
            host.Type("click buttonBackLog", "wait 0.5");
            Assert.Equal(AdvUiManager.UiStatus.Backlog, host.Find<AdvEngine>().UiManager.Status);

            // A second host gives the item button a clean SLG main, with no menu or backlog left
            // open by the first half.
            host = Game.StartAtSlgMain();
            host.Type("click buttonItem", "wait 0.5");
            Assert.True(host.IsOpen<SlgItem>());
            // The item bag replaces the main rather than opening over it.
            Assert.False(host.IsOpen<SlgMain>());
        }

        [Fact]
        public void VisitingASpotCostsAnActionRunsItsResultsPlaysTheEventAndComesBackWithTheLovePointDialog()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            host.Type("click buttonMap", "wait 0.5");
            Assert.True(host.IsOpen<SlgMap>());
            // Opening the map assigns event ids to its slots: e1 and e2 to the two spots and e3 to
            // the shop.
            Assert.Equal("e1", p.GetParameterString("map_spot1_id"));
            Assert.Equal("e2", p.GetParameterString("map_spot2_id"));
            Assert.Equal("e3", p.GetParameterString("map_shop_id"));

            host.Type("click buttonSpot1", "wait 0.5");
            Assert.Contains("一緒に歩かない", host.Show());
            // The spot's results apply at the click, before its event text is read: actions go
            // from 3 to 2 and the visit counters go to 1.
            Assert.Equal(2, p.GetParameterInt("status_action"));
            Assert.Equal(1, p.GetParameterInt("map_spot1_count"));
            Assert.Equal(1, p.GetParameterInt("Map[e1].Count"));
            Assert.Equal(15, p.GetParameterInt("status_talk"));
            Assert.Equal(1, p.GetParameterInt("Item[Item2].Num"));

            // InputSendMessage advances the page directly, with the same effect as the "key Enter"
            // used in the scene tests.
            host.Find<AdvEngine>().Page.InputSendMessage();
            host.Wait(0.5f);
            Assert.Contains("のの　好感度＋２", host.Show());
            host.Type("click ok", "wait 1.5");
            // The asserted pairs 10→2 here, and 23→4 and 500→100 in the love-point test, all fit
            // one level per 5 points, rounded down.
            Assert.Equal(10, p.GetParameterInt("Heroine[A].LovePoint"));
            Assert.Equal(2, p.GetParameterInt("Heroine[A].Love"));
            Assert.True(host.IsOpen<SlgMap>());
            // Once visited, the spot's id is cleared, so the same event is not offered again.
            Assert.Equal("", p.GetParameterString("map_spot1_id"));

            host.Type("key Escape", "wait 0.5");
            Assert.True(host.IsOpen<SlgMain>());
        }

        [Fact]
        public void TheShopPlaysItsEventThenBuysAndSellsThroughTheItemDialogAndRefusesWhatMoneyCannotPay()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            host.Type("click buttonMap", "wait 0.5", "click buttonShop", "wait 0.5");
            Assert.Contains("お買い物", host.Show());
            host.Find<AdvEngine>().Page.InputSendMessage();
            host.Wait(0.5f);
            Assert.True(host.IsOpen<SlgShop>());
            // The shop's opening event itself adds 5 love points to heroine C before the shop view
            // opens.
            Assert.Equal(5, p.GetParameterInt("Heroine[C].LovePoint"));

            host.Type("click buttonBuy", "wait 0.5");
            string list = host.Show();
            Assert.Contains("化粧水", list);
            Assert.Contains("高級腕時計", list);
            Assert.DoesNotContain("掛け軸", list);

            // ShiftRight raises the quantity from 1 to 2 before the purchase. Two units at 3,000
            // take 50,000 to 44,000, and shop_buy_count counts units, not purchases.
            host.Type("click itemPrefub_Item2", "wait 0.5", "click ShiftRight", "click yes", "wait 1");
            Assert.Equal(2, p.GetParameterInt("Item[Item2].Num"));
            Assert.Equal(44000, p.GetParameterInt("manage_money"));
            Assert.Equal(2, p.GetParameterInt("shop_buy_count"));
            Assert.Equal(6000, p.GetParameterInt("shop_buy_total"));

            // 60,000 with 44,000 in hand: no dialog, nothing bought.
            host.Type("click itemPrefub_Item3", "wait 0.5");
            Assert.False(host.IsOpen<DialogItem>());
            Assert.Equal(0, p.GetParameterInt("Item[Item3].Num"));
            Assert.Equal(44000, p.GetParameterInt("manage_money"));

            // Selling one unit returns 1,000, so 44,000 becomes 45,000 and the stock drops from 2
            // to 1.
            host.Type("click SlgShopBuySell/buttonSell", "wait 0.5", "click itemPrefub_Item2", "wait 0.5", "click yes", "wait 1");
            Assert.Equal(1, p.GetParameterInt("Item[Item2].Num"));
            Assert.Equal(45000, p.GetParameterInt("manage_money"));
            Assert.Equal(1, p.GetParameterInt("shop_sell_count"));
            Assert.Equal(1000, p.GetParameterInt("shop_sell_total"));

            // Looks at 100: the lotion (ResultParam status_looks) is not sold; at NumMax it leaves the list.
            p.SetParameterInt("status_looks", 100);
            host.Type("click SlgShopBuySell/buttonBuy", "wait 0.5", "click itemPrefub_Item2", "wait 0.5");
            Assert.False(host.IsOpen<DialogItem>());
            Assert.Equal(1, p.GetParameterInt("Item[Item2].Num"));
            // Raising the stock to 3 changes nothing on screen until the buy list is built again.
            p.SetParameterInt("Item[Item2].Num", 3);
            // Switching to sell and back rebuilds the buy list with the new stock.
            host.Type("click SlgShopBuySell/buttonSell", "wait 0.5", "click SlgShopBuySell/buttonBuy", "wait 0.5");
            Assert.DoesNotContain("化粧水", host.Show());

            host.Type("key Escape", "wait 0.5");
            // Escape from the buy/sell view returns to the shop, not to the map.
            Assert.True(host.IsOpen<SlgShop>());
        }

        // The sale week (the third, when the sale icon shows) sells at 70%: the ShopBuySell label sets shop_sale.
        [Theory]
        [InlineData(1, 47000)]
        [InlineData(3, 47900)]
        public void TheShopSellsAtItsSalePriceInTheThirdWeek(int week, int money)
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // The week is set before the shop opens, because the sale flag and icon are set when
            // the buy list opens.
            p.SetParameterInt("manage_week", week);
            host.Type("click buttonMap", "wait 0.5", "click buttonShop", "wait 0.5");
            host.Find<AdvEngine>().Page.InputSendMessage();
            host.Wait(0.5f);
            host.Type("click buttonBuy", "wait 0.5");
            Assert.Equal(week == 3, p.GetParameterBoolean("shop_sale"));
            Assert.Equal(week == 3, host.Find<SlgShopBuySell>().IconSale.activeSelf);
            host.Type("click itemPrefub_Item2", "wait 0.5", "click yes", "wait 1");
            // At full price one unit takes 50,000 to 47,000. At 70% the price is 3,000 × 0.7 =
            // 2,100, which leaves 47,900.
            Assert.Equal(money, p.GetParameterInt("manage_money"));
        }

        [Fact]
        public void WorkingAJobPaysBaseAndBonusCostsItsActionsGivesItsStatusAndItemAndOkGoesBackToTheMap()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            host.Type("click buttonMap", "wait 0.5", "click buttonJob", "wait 0.5");
            string list = host.Show();
            Assert.Contains("コンビニ", list);
            Assert.Contains("漁", list);

            // Looks 10 < 50: the model job takes no tap.
            TapJob(host, "モデル");
            // The refused job writes nothing: job_select stays empty and no action is spent.
            Assert.Equal("", p.GetParameterString("job_select"));

            TapJob(host, "コンビニ");
            Assert.Equal("w1", p.GetParameterString("job_select"));
            Assert.Equal(1, p.GetParameterInt("job_count"));
            int money = p.GetParameterInt("manage_money");
            // The pay is a 5,500 base with a 5,000 bonus that may or may not apply: 50,000 + 5,500
            // = 55,500 or 50,000 + 10,500 = 60,500.
            Assert.True(money == 55500 || money == 60500, money.ToString());
            Assert.Equal(2, p.GetParameterInt("status_action"));
            Assert.Equal(12, p.GetParameterInt("status_talk"));
            Assert.Equal(1, p.GetParameterInt("Item[Item2].Num"));
            // The same-day flag marks the job as done; the weekly rollover clears it, as the
            // weekend test checks.
            Assert.True(p.GetParameterBoolean("Job[w1].SameDayDone"));
            // The job's whole run must leave no error entry in the stub runtime's log.
            Assert.DoesNotContain(StubRuntime.Logs, l => l.Key == LogType.Error);

            host.Type("click buttonOk", "wait 1.5");
            Assert.True(host.IsOpen<SlgMap>());
            // Opened again, the list shows no old result.
            host.Type("click buttonJob", "wait 0.5");
            // The job list is reset on reopening, so the previous result's ok button is gone.
            Assert.DoesNotContain("(buttonOk)", host.Show());
        }

        // The first job of a week plays the job's ResultScenario; from the second on, the SlgJob sub-event e20 plays once.
        [Theory]
        [InlineData(0, "ホールは大忙し")]
        [InlineData(1, "今日もよろしく頼むよ")]
        public void AJobPlaysItsScenarioOrTheJobSubEventThenShowsThePay(int jobsDone, string line)
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // job_count decides which scenario plays: 0 means the week's first job, 1 or more
            // means a later one.
            p.SetParameterInt("job_count", jobsDone);
            host.Type("click buttonMap", "wait 0.5", "click buttonJob", "wait 0.5");
            TapJob(host, "居酒屋");
            // The Replace maps one wording of the ResultScenario line onto the other, so either
            // text passes the check.
            Assert.Contains(line, host.Show().Replace("居酒屋は大忙しだった", "ホールは大忙し"));
            host.Find<AdvEngine>().Page.InputSendMessage();
            host.Wait(1f);
            Assert.True(host.IsOpen<SlgJob>());
            int money = p.GetParameterInt("manage_money");
            // The pay is 8,000 with a possible 8,000 bonus: 58,000 or 66,000 from 50,000.
            Assert.True(money == 58000 || money == 66000, money.ToString());
            // This job costs two actions (3 to 1) and adds to status_sake.
            Assert.Equal(1, p.GetParameterInt("status_action"));
            Assert.Equal(13, p.GetParameterInt("status_sake"));
            // The sub-event's count equals jobsDone: 0 when the ResultScenario played, 1 when e20
            // played once.
            Assert.Equal(jobsDone, p.GetParameterInt("Map[e20].Count"));
        }

        // Fished as a later job, it is not taken over by the job sub-event e20 (the izakaya's).
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void FishingEndsInOneOfItsFourOutcomes(int outcome)
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // A job_count of 1 makes fishing a later job, the case in which a job could give way
            // to the sub-event.
            p.SetParameterInt("job_count", 1);
            host.Type("click buttonMap", "wait 0.5", "click buttonJob", "wait 0.5");
            // The outcome is forced after the list opens and before the tap, so the job reads this
            // value rather than one of its own.
            p.SetParameterInt("job_w21_result", outcome);
            TapJob(host, "漁");
            // Fishing spends all three actions, whatever the outcome.
            Assert.Equal(0, p.GetParameterInt("status_action"));
            Assert.Equal(0, p.GetParameterInt("Map[e20].Count"));
            switch (outcome)
            {
                case 0:
                case 1:
                    // Outcomes 0 and 1 add 20,000 and 70,000 to the starting 50,000.
                    Assert.Equal(outcome == 0 ? 70000 : 120000, p.GetParameterInt("manage_money"));
                    break;
                case 2:
                    // Outcome 2 takes all the money.
                    Assert.Equal(0, p.GetParameterInt("manage_money"));
                    Assert.Contains("財布ごと", host.Show());
                    break;
                case 3:
                    // Outcome 3 moves the week from 1 to 3 and the week count to 3, skipping two
                    // weeks. After its text the actions are refilled to 3 and the main is back.
                    Assert.Equal(3, p.GetParameterInt("manage_week"));
                    Assert.Equal(3, p.GetParameterInt("manage_week_count"));
                    Assert.Contains("二週間", host.Show());
                    host.Find<AdvEngine>().Page.InputSendMessage();
                    host.Wait(3f);
                    Assert.Equal(3, p.GetParameterInt("status_action"));
                    Assert.True(host.IsOpen<SlgMain>());
                    break;
            }
        }

        [Fact]
        public void AtZeroActionsTheWeekendComesAndNextWeekRollsTheDateRefillsActionsAndResetsJobs()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            p.SetParameterInt("status_action", 0);
            p.SetParameterBoolean("Job[w1].SameDayDone", true);
            p.SetParameterInt("manage_week", 4);
            // NextCheck is called directly with zero actions, standing in for the return from a
            // visit that spent the last action.
            host.Find<Slg>().NextCheck();
            host.Wait(1f);
            Assert.True(p.GetParameterBoolean("manage_weekend"));
            Assert.True(p.GetParameterBoolean("Link[L1].WeekendReadFlg"));
            Assert.True(host.IsOpen<SlgMain>());
            Assert.True(host.Find<SlgMain>().weekendDialog.activeSelf);
            // On the weekend the SLG main shows the weekend dialog and disables the map button.
            Assert.False(host.Find<SlgMain>().buttonMap.interactable);

            host.Type("click buttonNextWeek", "wait 3");
            Assert.False(p.GetParameterBoolean("manage_weekend"));
            // Week 4 rolls over to week 1 of month 5, and the week count moves from 1 to 2.
            Assert.Equal(1, p.GetParameterInt("manage_week"));
            Assert.Equal(5, p.GetParameterInt("manage_month"));
            Assert.Equal(2, p.GetParameterInt("manage_week_count"));
            Assert.Equal(3, p.GetParameterInt("status_action"));
            Assert.False(p.GetParameterBoolean("Job[w1].SameDayDone"));
            Assert.True(host.IsOpen<SlgMain>());
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void PastTheLastWeekTheTrialEndsOrTheGameEnds(bool trial, bool afterSeen)
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            p.SetParameterBoolean("system_trial", trial);
            // The trial runs at week count 20, or at 5 once heroine B's after count is set; the
            // full game runs at 48. The branch below then checks the trial screen or the year-end
            // text.
            p.SetParameterInt("manage_week_count", trial ? (afterSeen ? 5 : 20) : 48);
            if (afterSeen) p.SetParameterInt("Heroine[B].AfterCount", 1);
            p.SetParameterBoolean("manage_weekend", true);
            host.Find<Slg>().NextCheck();
            host.Wait(2f);
            var adv = host.Find<Adv>();
            if (trial)
            {
                // The after count picks trialAfter over trialWeek.
                Assert.True((afterSeen ? adv.trialAfter : adv.trialWeek).gameObject.activeInHierarchy);
            }
            else
            {
                Assert.Contains("一年が過ぎた", host.Show());
                // The year-end scenario marks M39 as read.
                Assert.True(p.GetParameterBoolean("ReadScenario[M39].ReadFlg"));
            }
        }

        [Fact]
        public void AfterHeavyDrinkingTheNextWeekPlaysF27ThenTheMain()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // With the drinking flag set on a weekend, NextCheck first plays the scenario whose
            // text is checked below, and the main opens only after its message is sent.
            p.SetParameterBoolean("club_deisui_flg", true);
            p.SetParameterBoolean("manage_weekend", true);
            host.Find<Slg>().NextCheck();
            host.Wait(3f);
            Assert.Contains("出入り禁止", host.Show());
            host.Find<AdvEngine>().Page.InputSendMessage();
            host.Wait(1f);
            Assert.True(host.IsOpen<SlgMain>());
        }

        [Fact]
        public void TheBagUsesAnItemThroughTheItemDialog()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // The stock is set before the bag opens, because the rows are built from item counts
            // when the bag opens.
            p.SetParameterInt("Item[Item2].Num", 2);
            p.SetParameterInt("Item[Item4].Num", 1);
            host.Type("click buttonItem", "wait 0.5");
            // Rows with Num > 0 and SlgItem: Item2, Item4 and the system sheet's SYS1.
            Assert.Equal(3, host.Find<SlgItem>().GetComponentsInChildren<Item>().Length);
            // Rows are clicked by the item's name. Using one unit takes the count from 2 to 1 and
            // raises status_looks from 10 to 20.
            host.Type("click 化粧水", "wait 0.5", "click yes", "wait 1");
            Assert.Equal(1, p.GetParameterInt("Item[Item2].Num"));
            Assert.Equal(20, p.GetParameterInt("status_looks"));
            // ok dismisses the use result so the next row can be tapped.
            host.Type("click ok", "wait 0.5");

            host.Type("click 町のガイドブック", "wait 0.5", "click yes", "wait 1");
            Assert.Equal(0, p.GetParameterInt("Item[Item4].Num"));
            // The guidebook starts a scenario, unlike the lotion, whose effect applies at once.
            Assert.Contains("ガイドブックで町に詳しくなった", host.Show());
            // After the item's scenario the player is back on the SLG main with its effect.
            host.Type("key Enter", "wait 1");
            Assert.True(host.IsOpen<SlgMain>());
            // After the scenario, status_talk is 13.
            Assert.Equal(13, p.GetParameterInt("status_talk"));
            Assert.DoesNotContain(StubRuntime.Logs, l => l.Key == LogType.Error);
        }

        [Fact]
        public void TheScenarioItemPickAddsTheChosenItemAndPlaysItsOkResult()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // Show builds the picker's rows and SetActive makes it visible, so the picker opens
            // without a scenario calling for it.
            host.Find<SlgItemSelect>().Show();
            host.Find<SlgItemSelect>().gameObject.SetActive(true);
            // Picking P13 adds one, closes the picker and plays that item's ok text.
            host.Type("click P13", "wait 0.5");
            Assert.Equal(1, p.GetParameterInt("Item[P13].Num"));
            Assert.False(host.IsOpen<SlgItemSelect>());
            Assert.Contains("これにしよう", host.Show());
            host.Type("click Item8", "wait 0.5");
            // Once the picker has closed, a click on another item name adds nothing.
            Assert.Equal(0, p.GetParameterInt("Item[Item8].Num"));
        }

        [Fact]
        public void LovePointsAreClampedAndGiveTheLoveLevel()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            var slg = host.Find<Slg>();
            slg.AddHeroineLovePoint("A", 23);
            Assert.Equal(23, p.GetParameterInt("Heroine[A].LovePoint"));
            Assert.Equal(4, p.GetParameterInt("Heroine[A].Love"));
            host.Type("click buttonLove", "wait 0.5");
            // The love view's line ends with the level 4 before the gauge marker, and the gauge
            // value equals the level.
            Assert.Contains(" 4 (loveGauge)", host.Show().Split('\n').Single(l => l.StartsWith("[SlgLove]")));
            Assert.Equal(4f, host.Find<SlgLove>().loveGauge.value);
            // The shift buttons page to the next heroine and back.
            slg.AddHeroineLovePoint("B", 10);
            host.Type("click buttonShiftRight", "wait 0.5");
            Assert.Contains("みく", host.Show().Split('\n').Single(l => l.StartsWith("[SlgLove]")));
            // Heroine B at 10 points is level 2, so the gauge reads 2 after paging right and back
            // to 4 after paging left.
            Assert.Equal(2f, host.Find<SlgLove>().loveGauge.value);
            host.Type("click buttonShiftLeft", "wait 0.5");
            Assert.Equal(4f, host.Find<SlgLove>().loveGauge.value);
            slg.AddHeroineLovePoint("A", 1000);
            // 23 + 1,000 is clamped to 500 points, which is level 100 and sets the max flag.
            Assert.Equal(500, p.GetParameterInt("Heroine[A].LovePoint"));
            Assert.Equal(100, p.GetParameterInt("Heroine[A].Love"));
            Assert.True(p.GetParameterBoolean("Heroine[A].LoveMaxFlg"));
            // Lines are separated by newlines: a quoted value is assigned as a string, and an
            // expression reads the current value, here 10 + 5 = 15.
            slg.ExecResult("Item[Item3].ItemName='銀の腕時計'\nstatus_sake=status_sake+5", "Item3", "");
            Assert.Equal("銀の腕時計", p.GetParameterString("Item[Item3].ItemName"));
            Assert.Equal(15, p.GetParameterInt("status_sake"));
            // A false condition skips every assignment of its then-part.
            int money = p.GetParameterInt("manage_money");
            // Semicolons separate the assignments of the then-part, so both are skipped together
            // when the condition is false.
            slg.ExecResult("if status_sake>99 then status_sake=0; manage_money=0", "Item3", "");
            Assert.Equal(15, p.GetParameterInt("status_sake"));
            Assert.Equal(money, p.GetParameterInt("manage_money"));
        }

        [Fact]
        public void TheMenuBadgesShowAReadyMissionAndTheMissionsClaimItsReward()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // The money is raised before the badges are read again.
            p.SetParameterInt("manage_money", 60000);
            // Opening the map and escaping back to the main refreshes the menu badges.
            host.Type("click buttonMap", "wait 0.5", "key Escape", "wait 0.5");
            var menu = host.Find<SlgMenu>();
            Assert.True(menu.IconMission.activeSelf);
            Assert.True(menu.IconSchedule.activeSelf);

            host.Type("click buttonMission", "wait 0.5");
            Assert.True(host.IsOpen<SlgMission>());
            Assert.Equal(0, p.GetParameterInt("Mission[SM1].Status"));
            // These are the statuses as the mission view reads them; the claim below moves SM1
            // from 0 to 2.
            Assert.Equal(1, p.GetParameterInt("Mission[SM2].Status"));
            // Tab 0 holds the one ready to claim; SM3 is not for the trial.
            Assert.Single(host.Find<SlgMission>().GetComponentsInChildren<MissionItem>());
            host.Type("click SlgMission/itemPrefub(Clone)", "wait 0.5");
            Assert.Contains("報酬の5000円を受け取った", host.Show());
            host.Type("click ok", "wait 1");
            Assert.Equal(2, p.GetParameterInt("Mission[SM1].Status"));
            // The 5,000 reward takes 60,000 to 65,000.
            Assert.Equal(65000, p.GetParameterInt("manage_money"));

            // A claimed mission takes no second claim.
            host.Type("click SlgMission/shiftRightButton", "wait 0.5", "click SlgMission/shiftRightButton", "wait 0.5");
            host.Type("click SlgMission/itemPrefub(Clone)", "wait 0.5", "click ok", "wait 1");
            Assert.Equal(65000, p.GetParameterInt("manage_money"));
        }

        [Fact]
        public void ALinkChatChoiceAddsLovePointsSetsTheReadFlagsAndTheHistoryShowsTheThread()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // An unread thread badges the main's link button.
            Assert.True(host.Find<SlgMain>().IconLink.activeSelf);
            host.Type("click buttonLink", "wait 1");
            Assert.Contains("週末のお誘い", host.Show());
            // The list shows only threads that have arrived.
            Assert.DoesNotContain("カフェの話", host.Show());

            host.Type("click itemPrefab_A", "wait 3");
            Assert.Contains("週末ひま？", host.Show());
            host.Type("click S1", "wait 3");
            Assert.Contains("やった！じゃあ遊ぼ", host.Show());
            // Choice S1 adds 10 love points to heroine A (level 2) and records the choice and the
            // thread's completion.
            Assert.Equal(10, p.GetParameterInt("Heroine[A].LovePoint"));
            Assert.Equal(2, p.GetParameterInt("Heroine[A].Love"));
            Assert.Equal("S1", p.GetParameterString("Link[L1].ResSelect"));
            Assert.True(p.GetParameterBoolean("Link[L1].ResCompFlg"));

            host.Type("click buttonBack", "wait 1");
            // The read flag is set only on leaving the thread with Back.
            Assert.True(p.GetParameterBoolean("Link[L1].ReadFlg"));
            Assert.True(host.IsOpen<SlgLinkList>());

            host.Type("click itemPrefab_A", "wait 2");
            Assert.True(host.IsOpen<SlgLinkListTalk>());
            // Reopening the thread shows the history view with the earlier reply.
            Assert.Contains(host.Find<SlgLinkListTalk>().GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text == "やった！じゃあ遊ぼ");
            host.Type("click buttonBack", "wait 1");
            // Viewing the history does not run the choice again, so the love points stay at 10.
            Assert.Equal(10, p.GetParameterInt("Heroine[A].LovePoint"));
        }

        [Fact]
        public void TheZTimelineShowsTheArrivedPostsAndMarksThemShownAndTheScheduleListsTheMonth()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // Two posts have arrived and have not yet been shown.
            Assert.Equal(2, host.Find<SlgZ>().GetNewCount());
            host.Type("click buttonZ", "wait 1");
            string z = host.Show();
            Assert.Contains("今日はいい天気", z);
            Assert.Contains("新しいカフェ発見", z);
            Assert.DoesNotContain("テスト勉強中", z);
            // Each post shown is flagged as it appears in the timeline.
            Assert.True(p.GetParameterBoolean("Z[Z1].ShowFlg"));
            host.Type("click SlgZ/buttonClose", "wait 1");
            Assert.Equal(0, host.Find<SlgZ>().GetNewCount());
            // After close the new count is 0 and the main's Z badge is hidden.
            Assert.False(host.Find<SlgMain>().IconZ.activeSelf);

            host.Type("click buttonSchedule", "wait 0.5");
            string schedule = host.Show();
            Assert.Contains("お花見", schedule);
            // Only the current month's entries are listed.
            Assert.DoesNotContain("ゴールデンウィーク", schedule);
            // New until the schedule has been seen: the row's and the menu's badges go once it closes.
            Assert.True(host.Find<SlgSchedule>().GetComponentInChildren<ScheduleItem>().iconNew.activeSelf);
            host.Type("key Escape", "wait 0.5");
            Assert.False(host.IsOpen<SlgSchedule>());
            Assert.False(host.Find<SlgMenu>().IconSchedule.activeSelf);
            host.Type("click buttonSchedule", "wait 0.5");
            // The row's new badge stays off when the schedule is opened a second time.
            Assert.False(host.Find<SlgSchedule>().GetComponentInChildren<ScheduleItem>().iconNew.activeSelf);
        }

        [Fact]
        public void AClubSpotOnTheMapCostsAnActionAndEntersTheClub()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // One earlier visit to e2 makes the map give spot 2 the club event e4 instead.
            p.SetParameterInt("Map[e2].Count", 1);
            host.Type("click buttonMap", "wait 0.5");
            Assert.Equal("e4", p.GetParameterString("map_spot2_id"));
            host.Type("click buttonSpot2", "wait 0.5");
            Assert.Contains("クラブに寄ってみよう", host.Show());
            host.Find<AdvEngine>().Page.InputSendMessage();
            host.Wait(2f);
            Assert.True(host.IsOpen<ClubEntry>());
            Assert.Equal(2, p.GetParameterInt("status_action"));
            // Entering the club spends an action (3 to 2) and resets club_time to the
            // CLUB_TIME_INIT parameter.
            Assert.Equal(p.GetParameterInt("CLUB_TIME_INIT"), p.GetParameterInt("club_time"));
            host.Type("click buttonB", "wait 2");
            // Choosing heroine B sets club_in and moves on to the drink view.
            Assert.True(p.GetParameterBoolean("club_in"));
            Assert.True(host.IsOpen<ClubDrink>());
        }

        [Fact]
        public void TheDateAndStatusHudMoveForTheMapAndBackForTheMain()
        {
            var host = Game.StartAtSlgMain();
            var date = (UnityEngine.RectTransform)host.Find<SlgDate>().transform;
            var status = (UnityEngine.RectTransform)host.Find<SlgStatus>().transform;
            // Vector2 is a struct, so the tuple keeps the main's positions as values, not
            // references to the transforms.
            var atMain = (date.anchoredPosition, status.anchoredPosition);
            host.Type("click buttonMap", "wait 0.5");
            // On the map both HUD blocks move to x = -760, with the date 120 units above the
            // status.
            Assert.Equal(new UnityEngine.Vector2(-760, 420), date.anchoredPosition);
            Assert.Equal(new UnityEngine.Vector2(-760, 300), status.anchoredPosition);
            host.Type("key Escape", "wait 0.5");
            Assert.Equal(atMain, (date.anchoredPosition, status.anchoredPosition));
        }

        [Fact]
        public void Item31PlaysItsVoiceInThePlayModeThenResumesTheWeekdayBgm()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // Its row in the bag, tapped as a player does.
            p.SetParameterInt("Item[Item31].Num", 1);
            // The click uses the item's name from its parameter, which is the text the bag row
            // shows.
            host.Type("click buttonItem", "wait 0.5", "click " + p.GetParameterString("Item[Item31].ItemName"));
            var item = host.Find<SlgItem>();
            Assert.True(item.playMode.gameObject.activeInHierarchy);
            var voice = item.sound.voice.GetComponent<UnityEngine.AudioSource>();
            // The voice source plays a clip named after the item.
            Assert.Equal("Item31", voice.clip.name);
            Assert.True(voice.isPlaying);
            // The scene's clip is 0.1 s: the overlay closes when it ends.
            host.Type("wait 1");
            Assert.False(item.playMode.gameObject.activeInHierarchy);
            // When the overlay closes, the BGM label is Bgm04 again.
            Assert.Equal("Bgm04", item.sound.bgm.CurrentLabel);
        }

        [Fact]
        public void SellingAKakejikuSetsTheNgFlagAndSellingTheLuckyCatTheOkFlag()
        {
            var host = Game.StartAtSlgMain();
            var p = host.Param();
            // Stock is set before the shop opens, so both items appear in the sell list.
            p.SetParameterInt("Item[Item9-1].Num", 1);
            p.SetParameterInt("Item[P13].Num", 1);
            host.Type("click buttonMap", "wait 0.5", "click buttonShop", "wait 0.5");
            host.Find<AdvEngine>().Page.InputSendMessage();
            host.Type("wait 0.5", "click buttonBuy", "wait 0.5", "click SlgShopBuySell/buttonSell", "wait 0.5");
            host.Type("click itemPrefub_Item9-1", "wait 0.5", "click yes", "wait 1");
            Assert.Equal(0, p.GetParameterInt("Item[Item9-1].Num"));
            // Selling Item9-1 sets only the ng flag; the ok flag stays false until P13 is sold.
            Assert.True(p.GetParameterBoolean("shop_kakejiku_ng"));
            Assert.False(p.GetParameterBoolean("shop_kakejiku_ok"));
            host.Type("click itemPrefub_P13", "wait 0.5", "click yes", "wait 1");
            Assert.True(p.GetParameterBoolean("shop_kakejiku_ok"));
        }
    }
}
