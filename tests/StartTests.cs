/*
 * Covers the title screen, starting a game, the exit confirm and the SendMessage commands called
 * from scenario rows. Play starts a host with the SendMessageTest argument, clicks start, jumps to
 * a label and waits half a second. The theory then checks the effect that each label's row is
 * expected to leave. The last test jumps with a receiver and a tag and checks that the return row
 * calls them back.
 */
using System.Linq;
using CommonLib.View;
using Host;
using UnityEngine;
using UserScripts;
using Utage;
using UtageCustom;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void TitleOpensOnceTheBookIsLoadedWithTheTrialForcedOnAndTheGalleryDisabled()
        {
            var host = Game.Start();
            var title = host.Find<UtageUguiTitleCustom>();
            Assert.True(host.IsOpen<UtageUguiTitleCustom>());
            // The trial flag is already on at the title, and the gallery button is disabled there.
            Assert.True(host.Param().GetParameterBoolean("system_trial"));
            Assert.False(title.buttonGallery.interactable);
            Assert.True(title.buttonStart.interactable);
        }

        [Fact]
        public void StartResetsTheParamsAndTheOpeningShowsTheSlgMainWithItsDateStatusAndMenu()
        {
            var host = Game.Start();
            // The money is set to 1 before start, so reading 50000 afterwards proves that start
            // resets the parameters.
            host.Param().SetParameterInt("manage_money", 1);
            host.Type("click buttonStart", "wait 0.5");
            Assert.Equal(50000, host.Param().GetParameterInt("manage_money"));
            Assert.Contains("一人暮らし", host.Show());

            host.Type("click MessageWindow", "wait 0.5");
            Assert.True(host.IsOpen<SlgMain>());
            Assert.True(host.IsOpen<SlgDate>());
            Assert.True(host.IsOpen<SlgStatus>());
            Assert.True(host.IsOpen<SlgMenu>());
            // The date widget's show text gives "4 1", the starting date.
            Assert.Contains("[SlgDate] 4 1", host.Show());
        }

        [Fact]
        public void ExitAsksToConfirmAndQuitsOnYes()
        {
            var host = Game.Start();
            host.Type("click buttonExit", "wait 0.5");
            Assert.False(host.Quit);
            Assert.Contains("ゲームを終了しますか？", host.Show());
            // Choosing no leaves the game running, and the exit has to be confirmed again before
            // yes quits.
            host.Type("click confirm/no", "wait 0.5");
            Assert.False(host.Quit);
            host.Type("click buttonExit", "wait 0.5", "click confirm/yes", "wait 0.5");
            Assert.True(host.Quit);
        }

        static GameHost Play(string label)
        {
            var host = Game.Start("SendMessageTest");
            host.Type("click buttonStart", "wait 0.5");
            host.Find<AdvEngine>().JumpScenario(label);
            // Half a second lets the jumped row run its command before the checks.
            host.Wait(0.5f);
            return host;
        }

        [Theory]
        [InlineData("TestShowUi")]
        [InlineData("TestHideUi")]
        [InlineData("TestClubShowUi")]
        [InlineData("TestMainGameOpen")]
        [InlineData("TestNextWeek")]
        [InlineData("TestDialogShow")]
        [InlineData("TestDialogItemShow")]
        [InlineData("TestDialogLovePoint")]
        [InlineData("TestLinkTalk")]
        [InlineData("TestFinishCount")]
        [InlineData("TestMacro")]
        [InlineData("TestLive2D")]
        [InlineData("TestClubGameStart")]
        [InlineData("TestShuffle")]
        [InlineData("TestOpeningClubEntry")]
        [InlineData("TestShowItemSelect")]
        [InlineData("TestDebugLog")]
        [InlineData("TestUnknown")]
        public void EachSendMessageCommandReachesItsHandlerFromAScenarioRow(string label)
        {
            var host = Play(label);
            var p = host.Param();
            switch (label)
            {
                case "TestShowUi":
                    Assert.True(host.IsOpen<SlgMain>());
                    break;
                case "TestHideUi":
                    Assert.False(host.IsOpen<SlgMain>());
                    Assert.False(host.IsOpen<SlgDate>());
                    break;
                case "TestClubShowUi":
                    Assert.True(host.IsOpen<ClubDrink>());
                    Assert.True(host.IsOpen<ClubStatus>());
                    break;
                case "TestMainGameOpen":
                    Assert.True(host.IsOpen<UtageUguiMainGameCustom>());
                    Assert.Contains("開いた。", host.Show());
                    break;
                case "TestNextWeek":
                    // The week change takes longer to run, so this row waits an extra 1.5 seconds
                    // before checking manage_weekend.
                    host.Wait(1.5f);
                    Assert.True(p.GetParameterBoolean("manage_weekend"));
                    break;
                case "TestDialogShow":
                case "TestDialogItemShow":
                case "TestDialogLovePoint":
                    // The three dialog rows set the money to 12345 only after the alert's OK, so
                    // it must differ before the click and match after it.
                    Assert.NotEqual(12345, p.GetParameterInt("manage_money"));
                    string shown = host.Show();
                    host.Type("click alert/ok", "wait 1");
                    Assert.Equal(12345, p.GetParameterInt("manage_money"));
                    if (label == "TestDialogShow") Assert.Contains("テストのお知らせ", shown);
                    if (label == "TestDialogLovePoint") Assert.Equal(10, p.GetParameterInt("Heroine[B].LovePoint"));
                    break;
                case "TestLinkTalk":
                    Assert.True(host.IsOpen<SlgLinkTalk>());
                    break;
                case "TestFinishCount":
                    Assert.True(host.Find<FinishCount>().gameObject.activeInHierarchy);
                    break;
                case "TestMacro":
                    Assert.Equal(0, p.GetParameterInt("macro_character_fas_club"));
                    Assert.Equal("smile", p.GetParameterString("macro_character_face"));
                    Assert.Equal(1, p.GetParameterInt("macro_character_cheek"));
                    break;
                case "TestLive2D":
                    var model = host.Find<Live2D.Cubism.Core.CubismModel>();
                    Assert.Equal(10f, model.transform.Find("ParamAngleX").GetComponent<Live2D.Cubism.Core.CubismParameter>().Value);
                    // Pairs that the row spreads over Arg3 and Arg4 all apply.
                    Assert.Equal(0.5f, model.transform.Find("ParamEyeLOpen").GetComponent<Live2D.Cubism.Core.CubismParameter>().Value);
                    break;
                case "TestClubGameStart":
                    Assert.True(host.IsOpen<ClubGameA>());
                    break;
                case "TestShuffle":
                    var texts = host.Find<AdvEngine>().SelectionManager.Selections.Select(x => x.Text).ToArray();
                    Assert.Equal(5, texts.Length);
                    // The five choices come back in a different order from the one the row lists
                    // them in.
                    Assert.NotEqual(new[] { "一", "二", "三", "四", "五" }, texts);
                    break;
                case "TestOpeningClubEntry":
                    Assert.True(p.GetParameterBoolean("club_in"));
                    // The opening club entry sets club_in and jumps the page to the
                    // ClubEntryPrologue label.
                    Assert.Equal("ClubEntryPrologue", host.Find<AdvEngine>().Page.ScenarioLabel);
                    break;
                case "TestShowItemSelect":
                    Assert.True(host.IsOpen<SlgItemSelect>());
                    break;
                case "TestDebugLog":
                    Assert.Contains(StubRuntime.Logs, l => l.Value.Contains("テストログ"));
                    break;
                case "TestUnknown":
                    // An unknown command is logged as an error that names it, rather than thrown.
                    Assert.Contains(StubRuntime.Logs, l => l.Key == LogType.Error && l.Value.Contains("Unknown Message: NoSuchCommand"));
                    break;
            }
        }

        [Fact]
        public void ReturnScriptCallsBackTheReceiverOfTheJumpWithItsTag()
        {
            var host = Play("TestMarked");
            var slg = host.Find<Slg>();
            // The main view is closed first, so it reopening after the jump shows that the return
            // row called back the receiver slg with the tag Next. The player stays paused
            // afterwards.
            slg.main.Close();
            host.Wait(0.5f);
            slg.JumpScenario("TestReturnScript", slg, "Next");
            host.Wait(0.5f);
            Assert.True(host.IsOpen<SlgMain>());
            Assert.True(host.Find<AdvEngine>().ScenarioPlayer.IsPausing);
        }
    }
}
