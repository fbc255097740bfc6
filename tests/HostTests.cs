/*
 * Drives the host's commands as a player would: key and pad presses move the focus and press the
 * focused button, click presses by label, Show prints the open screens with the focused entry
 * marked by ">", and call presses a button only when it is active and wired to the named method.
 * Several tests start a second game on the same variable to check a separate case from a fresh
 * start. The last test checks the error and usage strings that bad commands return and that the
 * host still answers the commands after them.
 */
using System.Collections.Generic;
using CommonLib.Manager;
using UnityEngine.EventSystems;
using UserScripts;
using Utage;
using UtageCustom;
using Xunit;

namespace Tests
{
    // The host's commands as a player types them: keys and pad through the EventSystem's input module, click by a
    // button's label, show, and call, which presses only a wired button.
    public class HostTests
    {
        [Fact]
        public void KeysMoveTheFocusInTheOpenScreenAndEnterPressesTheFocusedButton()
        {
            var host = Game.Start();
            // On a fresh start the title's focus is on buttonStart, marked by ">".
            Assert.Contains(">(buttonStart)", host.Show());
            // One step down moves to the next title button, and Enter on it opens the save/load
            // screen in place of the title.
            host.Type("key downArrow", "key Enter", "wait 0.5");
            Assert.True(host.IsOpen<UtageUguiSaveLoadCustom>());
            Assert.False(host.IsOpen<UtageUguiTitleCustom>());

            // The Enter that starts the game does not also pass the opening's first text.
            host = Game.Start();
            // A single Enter starts the game and stops at the opening text without advancing past
            // it.
            host.Type("key Enter", "wait 0.5");
            Assert.Contains("春。この町で一人暮らし", host.Show());
        }

        [Fact]
        public void AnOpenDialogKeepsTheKeysAmongItsButtons()
        {
            var host = Game.Start();
            // Three steps down and the pad's south button open the quit dialog; the three up
            // presses then stay inside it and leave the focus on yes.
            host.Type("key downArrow", "key downArrow", "key downArrow", "key buttonSouth", "wait 0.5", "key upArrow", "key upArrow", "key upArrow");
            Assert.Contains("[Dialog] ゲームを終了しますか？ >(yes) (no)", host.Show());
            // Down moves to no and Enter closes the dialog, leaving the title focused on
            // buttonStart.
            host.Type("key downArrow", "key Enter", "wait 0.5");
            Assert.False(host.IsOpen<UtageUguiConfigCustom>());
            Assert.Contains("[UtageUguiTitleCustom] >(buttonStart)", host.Show());

            // The item dialog over the item list.
            host = Game.StartAtSlgMain();
            // Choosing the drink opens the item dialog, where down moves the focus from yes to no.
            host.Type("click buttonItem", "wait 0.5", "click 栄養ドリンク", "wait 0.5", "key downArrow");
            Assert.Contains("(yes) >(no)", host.Show());
        }

        [Fact]
        public void ConfigRowsStepWithLeftAndRightReachedByThePad()
        {
            var host = Game.Start();
            // The pad's dpad reaches the third title button and the south button opens the config.
            host.Type("key dpad/down", "key dpad/down", "key buttonSouth", "wait 0.5");
            Assert.True(host.IsOpen<UtageUguiConfigCustom>());
            var screen = host.Find<ScreenManager>();
            // The config opens with the fullscreen row focused, and the right arrow steps the
            // screen size by one.
            Assert.Contains(">(フルスクリーン)", host.Show());
            int before = screen.CurrentScreenSizeIndex;
            host.Type("key rightArrow", "wait 0.5");
            Assert.Equal(before + 1, screen.CurrentScreenSizeIndex);
        }

        [Fact]
        public void ClickPressesTheRowWhoseLabelReadsTheText()
        {
            var host = Game.Start();
            host.Type("click buttonStart", "wait 0.5", "key Enter", "wait 0.5", "click buttonItem", "wait 0.5");
            Assert.Contains("(栄養ドリンク)", host.Show());
            // A click that finds its label returns an empty string.
            Assert.Equal("", host.Run("click 栄養ドリンク"));
            Assert.True(host.IsOpen<DialogItem>());
            Assert.Contains("「栄養ドリンク」", host.Show());
        }

        [Fact]
        public void ShowPrintsTheClubStatusThatIsNoViewWithItsLoveTokimekiAndTime()
        {
            // The extra sheet copies tests/Data/SendMessageTest.tsv into the book so the
            // TestClubShowUi scenario can be jumped to.
            var host = Game.Start("SendMessageTest");
            host.Type("click buttonStart", "wait 0.5");
            host.Find<AdvEngine>().JumpScenario("TestClubShowUi");
            host.Wait(0.5f);
            var status = host.Find<ClubStatus>();
            // Show's [ClubStatus] line must carry the love and time numbers that the status
            // panel's texts display.
            string line = System.Array.Find(host.Show().Split('\n'), x => x.StartsWith("[ClubStatus]"));
            Assert.NotNull(line);
            Assert.Contains(status.love.loveNum.text, line);
            Assert.Contains(status.tokimeki.timeNum.text, line);
        }

        [Fact]
        public void CallPressesOnlyAWiredActiveButtonAndNoCommandEndsTheHost()
        {
            var host = Game.Start();
            // Neither call finds a wired active button, so each returns the error and leaves the
            // screens unchanged.
            Assert.StartsWith("no active button wired", host.Run("call UtageUguiTitleCustom.OnTapGallery"));
            Assert.False(host.IsOpen<UtageUguiGalleryCustom>());
            Assert.True(host.IsOpen<UtageUguiTitleCustom>());
            Assert.StartsWith("no active button wired", host.Run("call ClubDrink.OnTapItem D1"));
            // A non-numeric wait and a call without Type.Method return their usage lines.
            Assert.Equal("usage: wait SECONDS", host.Run("wait x"));
            Assert.Equal("usage: call Type.Method [arg]", host.Run("call Nothing"));

            // A wired active button is pressed by call, returning an empty string and opening the
            // config.
            Assert.Equal("", host.Run("call UtageUguiTitleCustom.OnTapConfig"));
            Assert.True(host.IsOpen<UtageUguiConfigCustom>());
        }
    }
}
