/*
 * Drives the club mode end to end through a GameHost, from the tutorial opening or from a jump to
 * the ClubVisit label, then checks scenario parameters and which views are open. StartTutorialClub
 * and StartVisit hand back a host already at the entry, drink or main view. Tap and TapTalkChoice
 * send pointer clicks straight through the EventSystem, and the one-line helpers read or set
 * parameters by key. Setup expressions run before the jump so the visit's rows see them. A wait
 * follows each click so scenario rows and view changes settle before anything is asserted.
 */
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UserScripts;
using Xunit;

namespace Tests
{
    // Club jobs, run from the title through the host's scene and the shipped DynamicScenario/ (Club.tsv).
    public class ClubTests
    {
        // New game, through M1's text to the tutorial club's heroine buttons.
        static GameHost StartTutorialClub()
        {
            // The host comes back at the title screen, so the start button is the first thing
            // clicked.
            var host = Game.Start();
            host.Type("click buttonStart", "wait 1");
            // Advances the message window at most six times and stops as soon as ClubEntry is
            // open. The bound keeps a stalled scenario from looping forever. Callers assert that
            // the entry is open, so a miss fails there rather than here.
            for (int i = 0; i < 6 && !host.IsOpen<ClubEntry>(); i++)
            {
                host.Type("click MessageWindow", "wait 1");
            }
            return host;
        }

        // A normal visit: a scenario row `SendMessage ClubShowUi ClubEntry` (label ClubVisit), a heroine, a drink.
        static GameHost StartVisit(string heroine = "A", string drink = "カクテル", string setup = null)
        {
            var host = Game.Start();
            if (setup != null)
            {
                // Applied before the jump so values such as AfterCount or club_result_money are
                // already set when the visit's rows and the entry read them.
                Set(host, setup);
            }
            // Jumping straight to ClubVisit skips the opening and the tutorial, so this is a
            // normal paid visit rather than the free tutorial one.
            host.Find<Slg>().JumpScenario("ClubVisit");
            // The heroine letter picks the button by path, so the default "A" clicks
            // ClubEntry/buttonA and leaves the drink list open.
            host.Type("wait 1", "click ClubEntry/button" + heroine, "wait 2");
            // A null drink stops at the drink list, so the caller can check the purchase itself.
            if (drink != null)
            {
                Tap(host, drink);
                host.Type("wait 2");
            }
            return host;
        }

        // A tap on the active button whose label holds that text (list rows are clones of one name); true if it could act.
        static bool Tap(GameHost host, string label)
        {
            // Searches only active buttons whose active texts contain the label, so an inactive or
            // hidden row never matches. Contains matches substrings, so a label that is part of
            // another row's text can match that row too. The sort mode is None, so "last" means
            // last in an unsorted list.
            var button = Object.FindObjectsByType<Button>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .LastOrDefault(b => b.GetComponentsInChildren<TMPro.TMP_Text>(false).Any(t => t.text != null && t.text.Contains(label)));
            // Fails the test with the label in the message, instead of a null reference on the
            // next line.
            Assert.True(button != null, "no button: " + label);
            // Clicks the button object directly rather than through the host's "click" command by
            // name. Unity's Button ignores a pointer click while it is not interactable, so a
            // disabled row is tapped without effect.
            ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            host.Type("wait 1");
            // Read after the wait. A false result is how callers detect a row that can't be
            // chosen, such as an unaffordable drink.
            return button.IsInteractable();
        }

        // A tap on the first choice the talk shows.
        static void TapTalkChoice(GameHost host)
        {
            // Takes the first button under ClubTalk, in hierarchy order, whose active text is
            // non-empty, so blank template buttons are skipped. First throws when the talk shows
            // no choice, which fails the test.
            var button = host.Find<ClubTalk>().GetComponentsInChildren<Button>(false)
                .First(b => b.GetComponentsInChildren<TMPro.TMP_Text>(false).Any(t => !string.IsNullOrEmpty(t.text)));
            ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            host.Type("wait 1");
        }

        /// <summary>
        /// The "show" command returns the host's text dump of the screen, which the tests search
        /// with Contains.
        /// </summary>
        static string Screen(GameHost host) => host.Type("show");
        static int Int(GameHost host, string key) => host.Param().GetParameterInt(key);
        static bool Bool(GameHost host, string key) => host.Param().GetParameterBoolean(key);
        static string Str(GameHost host, string key) => host.Param().GetParameterString(key);
        /// <summary>
        /// Parses the string and then evaluates it, so "club_time=1" assigns a value. An expression
        /// can also read and write the same key, as in
        /// "Heroine[A].LovePoint=Heroine[A].LovePoint+3".
        /// </summary>
        static void Set(GameHost host, string exp) => host.Param().CalcExpression(host.Param().CreateExpression(exp));

        [Fact]
        public void TutorialClubRunsFoodTalkSkinshipTheReorderPromptAndResultThenRestoresTheSnapshotAndPlaysM2()
        {
            var host = StartTutorialClub();
            var entry = host.Find<ClubEntry>();
            Assert.True(host.IsOpen<ClubEntry>());
            // The club timer starts from the CLUB_TIME_INIT parameter rather than a literal.
            Assert.Equal(Int(host, "CLUB_TIME_INIT"), Int(host, "club_time"));
            // In the tutorial only heroine A can be picked.
            Assert.True(entry.buttonA.interactable);
            Assert.False(entry.buttonB.interactable);
            Assert.False(entry.buttonC.interactable);
            // Saved here so that, at the end, the test can show the tutorial visit leaves the
            // money as it found it.
            int money = Int(host, "manage_money");

            host.Type("click ClubEntry/buttonA", "wait 2");
            Assert.Equal("A", Str(host, "club_select_heroine"));
            Assert.Equal(1, Int(host, "Heroine[A].SelectCount"));
            // In the tutorial カクテル is shown but can't be tapped, while ビール can. The chosen drink
            // is stored by its id, D1.
            Assert.False(Tap(host, "カクテル"));
            Assert.True(Tap(host, "ビール"));
            host.Type("wait 2");
            Assert.Equal("D1", Str(host, "club_select_drink"));
            Assert.True(host.IsOpen<ClubMain>());

            host.Type("click commandFood", "wait 1");
            // The food list has a disabled row. Ordering おつまみ gives 5 tokimeki.
            Assert.False(Tap(host, "フルーツ盛り"));
            Tap(host, "おつまみ");
            host.Type("wait 2");
            Assert.Equal(5, Int(host, "club_tokimeki"));

            host.Type("click commandTalk", "wait 2");
            // Opening the talk spends one unit of the club timer.
            Assert.Equal(4, Int(host, "club_time"));
            Tap(host, "かわいいね");
            Tap(host, "もっと聞かせて");
            Tap(host, "また来るよ");
            host.Type("wait 2");
            // The three choices add 6, 8 and 10 on top of the food's 5, for a total of 29.
            Assert.Equal(5 + 6 + 8 + 10, Int(host, "club_tokimeki"));
            Assert.Equal(6, Int(host, "Heroine[A].LovePoint"));
            // The tutorial talk marks this story talk as read. The random-talk test sets the same
            // flag itself to get past the story.
            Assert.True(Bool(host, "TalkA[N0A3-5].ReadFlg"));

            host.Type("click commandSkinship", "wait 1");
            Tap(host, "なでる");
            host.Type("wait 2");
            Assert.True(Bool(host, "club_skinship_last_success"));
            // A successful skinship spends another unit of time, bringing the timer from 4 to 3.
            Assert.Equal(3, Int(host, "club_time"));

            // The sip after the skinship empties the glass: the reorder prompt, where only leaving is open, then the exit page.
            Assert.True(host.IsOpen<ClubExtendDrink>());
            // Ordering another drink is disabled in the tutorial, so the only way on is the exit.
            Assert.False(host.Find<ClubExtendDrink>().buttonExtendDrink.interactable);
            host.Type("click ClubExtendDrink/buttonExit", "wait 3");
            // Leaving opens the Manual page first. The rightButton key moves past it to the
            // result.
            Assert.True(host.IsOpen<Manual>());
            host.Type("key rightButton", "wait 3");
            Assert.True(host.IsOpen<ClubResult>());
            // The result lists the heroine's spend as 0円 because the tutorial drink costs nothing.
            Assert.Contains("白石のの 0円", Screen(host));

            host.Type("click ClubResult/ok", "wait 1");
            // After OK the scenario continues to the next text, and the checks that follow show
            // that money, drink count and the club flags are back as they were before the club.
            Assert.Contains("クラブは思ったより楽しかった", Screen(host));
            Assert.Equal(money, Int(host, "manage_money"));
            Assert.Equal(0, Int(host, "club_drink_count"));
            Assert.False(Bool(host, "system_tutorial"));
            Assert.False(Bool(host, "club_in"));
            // No error was logged at any point during the whole run.
            Assert.DoesNotContain(StubRuntime.Logs, l => l.Key == LogType.Error);
        }

        [Fact]
        public void TheEntrysHeroinesArePickedWithTheKeys()
        {
            // StartAtSlgMain skips the opening, so the jump is taken from the main SLG view.
            var host = Game.StartAtSlgMain();
            // Sets an unrelated field on B's row before the pick, so the test can check that the
            // pick leaves it alone.
            Set(host, "Heroine[B].BirthdayMonth=true");
            host.Find<Slg>().JumpScenario("ClubVisit");
            // downArrow moves the focus from the first heroine to the second, and Enter confirms
            // B.
            host.Type("wait 1", "key downArrow", "key Enter", "wait 2");
            Assert.Equal("B", Str(host, "club_select_heroine"));
            // Saving the pick to her row keeps the rest of the row.
            Assert.True(Bool(host, "Heroine[B].BirthdayMonth"));
            Assert.True(host.IsOpen<ClubDrink>());
        }

        [Fact]
        public void VisitEntersFromAScenarioPaysForADrinkItCanAffordAndShowsTheStatusBar()
        {
            // Passes no drink so the test buys one itself. club_item_ukon is set before the jump
            // so the turmeric applies on entry.
            var host = StartVisit("B", null, "club_item_ukon=true");
            Assert.True(Bool(host, "club_in"));
            Assert.True(host.IsOpen<ClubDrink>());
            int money = Int(host, "manage_money");
            // シャンパン costs more than the player can pay, so the tap does nothing and no drink is
            // selected, leaving an empty string.
            Assert.False(Tap(host, "シャンパン"));
            Assert.Equal("", Str(host, "club_select_drink"));
            Tap(host, "カクテル");
            host.Type("wait 2");
            Assert.Equal("D2", Str(host, "club_select_drink"));
            // The カクテル price of 3000 is taken from the money and also added to the visit's result
            // total and the drink count.
            Assert.Equal(money - 3000, Int(host, "manage_money"));
            Assert.Equal(3000, Int(host, "club_result_money"));
            Assert.Equal(1, Int(host, "club_drink_count"));
            Assert.Equal(5, Int(host, "Heroine[B].LovePoint"));
            Assert.True(host.IsOpen<ClubTalk>());
            Assert.Contains("素敵だね", Screen(host));
            // The turmeric raises both lines once.
            Assert.Equal(Int(host, "status_sake") + 140, Int(host, "CLUB_YOI_LINE"));
            Assert.Equal(Int(host, "status_sake") + 170, Int(host, "CLUB_DEISUI_LINE"));
            Assert.True(host.IsOpen<ClubStatus>());
            // The status bar shows the money after the purchase with N0 formatting, so it has
            // thousands separators in the current culture.
            Assert.Equal((money - 3000).ToString("N0"), host.Find<ClubStatus>().money.money.text);
        }

        [Fact]
        public void FoodSpecialForTheHeroineSetsFoodSpAndFoodIsThenOff()
        {
            var host = StartVisit("A");
            int money = Int(host, "manage_money");
            host.Type("click commandFood", "wait 1");
            // The heroine's favourite food costs 5000, sets her FoodSp flag and club_food, and
            // club_food then locks the food command for the rest of the visit.
            Tap(host, "ののの好物");
            host.Type("wait 2");
            Assert.True(Bool(host, "Heroine[A].FoodSp"));
            Assert.True(Bool(host, "club_food"));
            Assert.Equal(money - 5000, Int(host, "manage_money"));
            Assert.True(host.IsOpen<ClubMain>());
            Assert.False(host.Find<ClubMain>().commandFood.interactable);
        }

        /// <summary>
        /// 花束 (P1) leaves one in stock and gives its 15 tokimeki directly. ぬいぐるみ (P2) runs its own
        /// scenario, gives no tokimeki and leaves none in stock. Either way the present command is
        /// locked afterwards.
        /// </summary>
        [Theory]
        [InlineData("花束", "P1", 1, 15)]
        [InlineData("ぬいぐるみ", "P2", 0, 0)]
        public void PresentSpendsOneAndRunsItsResultOrItsScenario(string name, string id, int left, int tokimeki)
        {
            var host = StartVisit("A");
            host.Type("click commandPresent", "wait 1");
            Tap(host, name);
            host.Type("wait 2");
            Assert.Equal(left, Int(host, "Item[" + id + "].Num"));
            Assert.Equal(id, Str(host, "club_select_present"));
            Assert.Equal(tokimeki, Int(host, "club_tokimeki"));
            Assert.True(host.IsOpen<ClubMain>());
            Assert.False(host.Find<ClubMain>().commandPresent.interactable);
        }

        [Fact]
        public void RandomUnreadTalkOnceTheStoryIsReadAndItsChoiceAddsTokimekiAndLovePoints()
        {
            var host = StartVisit("A");
            // With the story talk already read, the talk command picks a random unread talk, which
            // here shows the おいしいね choice.
            Set(host, "TalkA[N0A3-5].ReadFlg=true");
            host.Type("click commandTalk", "wait 2");
            Assert.Contains("おいしいね", Screen(host));
            int tokimeki = Int(host, "club_tokimeki");
            Tap(host, "おいしいね");
            host.Type("wait 2");
            // Only the direction of change is checked, because the talk that is chosen is random.
            Assert.True(Int(host, "club_tokimeki") > tokimeki);
            Assert.True(Int(host, "Heroine[A].LovePoint") > 0);
            Assert.True(host.IsOpen<ClubMain>());
            var status = host.Find<ClubStatus>();
            // The status bar mirrors the parameters. timeNum is 4 because the talk spent one unit.
            Assert.Equal(Int(host, "club_tokimeki").ToString(), status.tokimeki.tokimekiNum.text);
            Assert.Equal("4", status.tokimeki.timeNum.text);
            Assert.Equal(Int(host, "Heroine[A].Love").ToString(), status.love.loveNum.text);
        }

        [Fact]
        public void SkinshipBelowItsBorderIsAPenalty()
        {
            var host = StartVisit("A");
            host.Type("click commandSkinship", "wait 1");
            // The skinship list here doesn't show the 製品版のみ text.
            Assert.DoesNotContain("製品版のみ", Screen(host));
            Tap(host, "手をにぎる");
            host.Type("wait 2");
            // 手をにぎる fails on a visit with no tokimeki yet. The border in effect is 20 against 0
            // tokimeki, so it counts as a penalty and tokimeki stays at 0.
            Assert.False(Bool(host, "club_skinship_last_success"));
            Assert.Equal(20, Int(host, "club_skinship_last_effective_border"));
            Assert.Equal(0, Int(host, "club_tokimeki"));
            Assert.True(host.IsOpen<ClubMain>());
        }

        [Theory]
        [InlineData(0, false, false)]
        [InlineData(1, true, false)]
        [InlineData(3, true, true)]
        public void MiniGameSelectNeedsAfterCountOneForAAndThreeForB(int afterCount, bool a, bool b)
        {
            // AfterCount is set before the jump, so the main view sees it when it builds the
            // command buttons.
            var host = StartVisit("A", setup: "Heroine[A].AfterCount=" + afterCount);
            host.Type("click commandGame", "wait 2");
            var game = host.Find<ClubGame>();
            // With AfterCount 0 the game command is disabled, the click does nothing and ClubGame
            // never opens, so only the command's state is checked.
            if (afterCount == 0)
            {
                Assert.False(host.Find<ClubMain>().commandGame.interactable);
                return;
            }
            Assert.True(host.IsOpen<ClubGame>());
            // Game A unlocks at AfterCount 1. Game B's button isn't just disabled below 3: it is
            // inactive.
            Assert.Equal(a, game.buttonGameA.interactable);
            Assert.Equal(b, game.buttonGameB.gameObject.activeSelf);
        }

        [Fact]
        public void MiniGameAPlaysCardsUntilTheScenarioEndsItAndMiniGameBUntilAGaugeIsEmpty()
        {
            var host = StartVisit("A", setup: "Heroine[A].AfterCount=3");
            host.Type("click commandGame", "wait 2", "click buttonGameA", "wait 1");
            Assert.True(host.IsOpen<ClubGameA>());
            // Starting game A spends one unit of time.
            Assert.Equal(4, Int(host, "club_time"));
            host.Type("click Card2", "wait 1");
            Assert.True(host.IsOpen<ClubGameA>());
            // After the first card the round is 2 and the player's card is 2, the index of the
            // card clicked.
            Assert.Equal(2, Int(host, "club_gameA_club_round"));
            Assert.Equal(2, Int(host, "club_gameA_club_player_card"));
            // Two more cards end the game. The scenario resets the round to 0 and returns to the
            // main view.
            host.Type("click Card1", "wait 1", "click Card3", "wait 2");
            Assert.False(host.IsOpen<ClubGameA>());
            Assert.True(host.IsOpen<ClubMain>());
            Assert.Equal(0, Int(host, "club_gameA_club_round"));

            host.Type("click commandGame", "wait 2", "click buttonGameB", "wait 1");
            Assert.True(host.IsOpen<ClubGameB>());
            host.Type("click Select0", "wait 1");
            // The first Select0 takes the heroine's gauge to 40 and the player's to 90. Select1
            // takes hers to 20, and the next Select0 empties it and moves the phase to End.
            Assert.Equal(40, Int(host, "club_gameB_heroine_gauge"));
            Assert.Equal(90, Int(host, "club_gameB_player_gauge"));
            host.Type("click Select1", "wait 1");
            Assert.Equal(20, Int(host, "club_gameB_heroine_gauge"));
            Assert.True(host.IsOpen<ClubGameB>());
            host.Type("click Select0", "wait 2");
            Assert.Equal("End", Str(host, "club_gameB_phase"));
            Assert.True(host.IsOpen<ClubMain>());
        }

        [Fact]
        public void WhenTimeRunsOutTheExtendPromptPaysForTwoMoreAndTheSecondEndGoesToResultAndNextCheck()
        {
            // An earlier visit's spend does not count in this visit's result.
            var host = StartVisit("A", setup: "club_result_money=2000");
            int money = Int(host, "manage_money");
            // With one unit left, opening the talk takes the timer to 0, so the end of the talk
            // brings the extend prompt.
            Set(host, "club_time=1");
            host.Type("click commandTalk", "wait 2");
            Assert.Equal(0, Int(host, "club_time"));
            // Taps up to three choices while the talk stays open. The number of steps depends on
            // the talk that was picked.
            for (int i = 0; i < 3 && host.IsOpen<ClubTalk>(); i++)
            {
                TapTalkChoice(host);
            }
            host.Type("wait 3");
            Assert.True(host.IsOpen<ClubExtend>());
            // Extending sets club_extend, adds two units of time and charges 5000.
            host.Type("click buttonExtend", "wait 3");
            Assert.True(Bool(host, "club_extend"));
            Assert.Equal(2, Int(host, "club_time"));
            Assert.Equal(money - 5000, Int(host, "manage_money"));

            // Forcing the timer to 0 makes the next action the second end, which goes to the
            // result instead of another prompt.
            Set(host, "club_time=0");
            host.Type("click commandSkinship", "wait 1");
            Tap(host, "なでる");
            host.Type("wait 4");
            Assert.True(host.IsOpen<ClubResult>());
            // 8,000円 is the 3000 カクテル plus the 5000 extension. The seeded 2000 is not included.
            Assert.Contains("8,000円", Screen(host));
            host.Type("click ClubResult/ok", "wait 3");
            Assert.False(Bool(host, "club_in"));
            Assert.False(host.IsOpen<ClubResult>());
        }

        [Fact]
        public void AnEmptyGlassAsksForAnotherDrinkAndLeavingPlaysTheByeBeforeTheResult()
        {
            var host = StartVisit("A", "ビール");
            // Two drink commands empty the ビール glass, and that brings up the reorder prompt.
            host.Type("click commandDrink", "wait 3", "click commandDrink", "wait 4");
            Assert.True(host.IsOpen<ClubExtendDrink>());
            host.Type("click buttonExtendDrink", "wait 2");
            Assert.True(host.IsOpen<ClubDrink>());
            Tap(host, "ビール");
            host.Type("wait 2");
            // The reorder goes through the normal drink list, so the count rises to 2.
            Assert.Equal(2, Int(host, "club_drink_count"));
            host.Type("click commandDrink", "wait 3", "click commandDrink", "wait 4");
            // Leaving from the second reorder prompt clears club_extend_drink and plays the
            // goodbye before the result opens.
            host.Type("click ClubExtendDrink/buttonExit", "wait 4");
            Assert.False(Bool(host, "club_extend_drink"));
            Assert.True(host.IsOpen<ClubResult>());
        }

        [Theory]
        [InlineData(60, false, 0, "ClubHeroineYoi")]
        [InlineData(0, false, 500, "ClubDeisui")]
        [InlineData(60, true, 500, "ClubDeisui")]
        public void DrinkingPastALineJumpsToTheYoiOrDeisuiScenario(int heroineYoi, bool heroineYoiFlg, int yoi, string label)
        {
            // The rows are: heroine at 60 and not yet flagged, which is heroine yoi and stays in
            // the main view; player at 500, which is deisui and goes to the result; and both at
            // once with the heroine already flagged, which is also deisui.
            var host = StartVisit("A");
            Set(host, "club_heroine_yoi=" + heroineYoi);
            Set(host, "club_heroine_yoi_flg=" + heroineYoiFlg.ToString().ToLower());
            Set(host, "club_yoi=" + yoi);
            host.Type("click commandDrink", "wait 4");
            // The expected label decides which flag and which view to check.
            if (label == "ClubHeroineYoi")
            {
                Assert.True(Bool(host, "club_heroine_yoi_flg"));
                Assert.True(host.IsOpen<ClubMain>());
            }
            else
            {
                Assert.True(Bool(host, "club_deisui_flg"));
                Assert.True(host.IsOpen<ClubResult>());
            }
        }

        [Theory]
        [InlineData(0, true, true)]
        [InlineData(1, true, false)]
        [InlineData(1, false, true)]
        public void ResultDecidesTheAfterWithTheTrialGate(int afterCount, bool trial, bool after)
        {
            // Sets a high LovePoint, both flags and time 0 so that the one skinship ends the
            // visit. buttonExtendCancel turns down the extension, which leads to the result.
            var host = StartVisit("A");
            Set(host, "Heroine[A].AfterCount=" + afterCount);
            Set(host, "Heroine[A].LovePoint=200");
            Set(host, "system_trial=" + (trial ? "true" : "false"));
            Set(host, "club_heroine_yoi_flg=true");
            Set(host, "club_tokimeki_flg=true");
            Set(host, "club_time=0");
            host.Type("click commandSkinship", "wait 1");
            Tap(host, "なでる");
            host.Type("wait 3", "click buttonExtendCancel", "wait 4");
            Assert.True(host.IsOpen<ClubResult>());
            // The rows show the trial gate: AfterCount 0 gets the after even in the trial,
            // AfterCount 1 is held back in the trial, and AfterCount 1 outside the trial gets it.
            Assert.Equal(after, Bool(host, "club_result_after"));
            host.Type("wait 3", "click ClubResult/ok", "wait 4");
            // AfterCount goes up by one only when the result granted the after.
            Assert.Equal(afterCount + (after ? 1 : 0), Int(host, "Heroine[A].AfterCount"));
            Assert.False(Bool(host, "club_in"));
        }

        [Fact]
        public void AnItemUsedInTheTalkIsSpentRunsItsResultAndReturnsToTheTalk()
        {
            var host = StartVisit("A");
            host.Type("click commandTalk", "wait 2");
            var talk = host.Find<ClubTalk>();
            Assert.True(talk.buttonItem.interactable);
            host.Type("click ClubTalk/buttonItem", "wait 0.5");
            Assert.True(host.IsOpen<ClubTalkItemSelect>());
            // The talk panel is hidden while the item list is open.
            Assert.False(talk.talkPanel.activeSelf);
            // Using 読心メガネ spends T1 down to 0, leaves T2 at 1 and sets club_item_wakaru. The talk
            // panel then comes back with its item button disabled.
            Tap(host, "読心メガネ");
            Assert.Equal(0, Int(host, "Item[T1].Num"));
            Assert.Equal(1, Int(host, "Item[T2].Num"));
            Assert.True(Bool(host, "club_item_wakaru"));
            Assert.False(host.IsOpen<ClubTalkItemSelect>());
            Assert.True(talk.talkPanel.activeSelf);
            Assert.False(talk.buttonItem.interactable);
        }

        [Fact]
        public void HelpIsHiddenInTheTutorialAndShownOnAVisit()
        {
            // Unity's Transform.Find returns null when there is no child named Help, so a view
            // without one throws here.
            static bool Help(Component view) => view.transform.Find("Help").gameObject.activeSelf;
            var host = StartTutorialClub();
            Assert.False(Help(host.Find<ClubEntry>()));
            host.Type("click ClubEntry/buttonA", "wait 2");
            Assert.False(Help(host.Find<ClubDrink>()));
            Tap(host, "ビール");
            host.Type("wait 2");
            Assert.True(host.IsOpen<ClubMain>());
            Assert.False(host.Find<ClubMain>().help.activeSelf);

            // A new host for a normal visit replaces the tutorial one. The entry and drink views
            // stay reachable after the drink is bought.
            host = StartVisit("A");
            Assert.True(Help(host.Find<ClubEntry>()));
            Assert.True(Help(host.Find<ClubDrink>()));
            Assert.True(host.IsOpen<ClubMain>());
            Assert.True(host.Find<ClubMain>().help.activeSelf);
        }

        [Fact]
        public void TheHelpKeyOpensTheEntrysManualOnAVisitAndIsSuppressedInTheTutorial()
        {
            var host = StartTutorialClub();
            // Searched including inactive objects, because the hotkey bar is inactive in the
            // tutorial.
            var bar = host.Find<ClubEntry>().GetComponentInChildren<CommonLib.EventSystem.InputDeviceHotkey>(true);
            Assert.False(bar.HasAnyWiredHotkey());
            Assert.False(bar.gameObject.activeSelf);

            host = Game.Start();
            host.Find<Slg>().JumpScenario("ClubVisit");
            // rightTrigger opens the Manual page from the entry, and the show text gives its page
            // numbers.
            host.Type("wait 1", "key rightTrigger", "wait 0.3");
            Assert.True(host.IsOpen<Manual>());
            Assert.Contains("[Manual] 1 2", host.Show());
            bar = host.Find<ClubEntry>().GetComponentInChildren<CommonLib.EventSystem.InputDeviceHotkey>(true);
            // The entry's hotkey bar is hidden while the Manual is open, and rightButton brings it
            // back when the Manual closes.
            Assert.False(bar.gameObject.activeSelf);
            host.Type("key rightButton", "wait 0.3");
            Assert.False(host.IsOpen<Manual>());
            Assert.True(bar.gameObject.activeSelf);
        }

        [Fact]
        public void MoreLovePointsPlayTheSparkleEffectOnTheLoveWidgetUntilItHidesItself()
        {
            var host = StartVisit("A");
            // Collected including inactive objects before the raise, because the effects are
            // inactive until one plays.
            var effects = host.Find<ClubStatus>().love.GetComponentsInChildren<ClubLovePointEffect>(true);
            Set(host, "Heroine[A].LovePoint=Heroine[A].LovePoint+3");
            host.Find<ClubStatus>().love.UpdateLove();
            // Single requires exactly one effect to be playing after a raise of 3. That effect has
            // 10 children, and it stops and deactivates itself within a second.
            var played = effects.Single(e => e.IsPlaying);
            Assert.Equal(10, played.transform.childCount);
            host.Type("wait 1");
            Assert.False(played.IsPlaying);
            Assert.False(played.gameObject.activeSelf);
        }
    }
}
