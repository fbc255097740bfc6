/*
 * Each test starts its own game, drives it with typed host commands, and then reads indices,
 * scroll positions or colours off the components; the schedule and manual tests begin at the SLG
 * main screen through StartAtSlgMain. The waits after key presses give the stepping and scrolling
 * time to settle before values are read.
 */
using CommonLib.Manager;
using CommonLib.View;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UserScripts;
using Xunit;

namespace Tests
{
    // CommonLib row and scroll parts joined to the scene: the option row's SelectableManager, the backlog rows'
    // BackLogItemManager, the schedule's scroll paging and focus follow, and the manual's page buttons.
    public class CommonLibRowTests
    {
        [Fact]
        public void AClickOnTheOptionRowFocusesItAndItsArrowKeysStepTheOption()
        {
            var host = Game.Start();
            host.Type("click buttonConfig");
            var screen = host.Find<ScreenManager>();
            // The config's option row is found by its object name, focusTarget.
            var row = host.FindActive("focusTarget");
            Assert.NotNull(row.GetComponent<SelectableManager>());
            // A click must both set the EventSystem selection and mark the row's SelectableManager
            // as selected.
            host.Type("click focusTarget");
            Assert.Equal(row, EventSystem.current.currentSelectedGameObject);
            Assert.True(row.GetComponent<SelectableManager>().IsSelected);
            // With the row focused, the right arrow steps the screen size option by exactly one
            // index.
            int before = screen.CurrentScreenSizeIndex;
            host.Type("key rightArrow", "wait 0.3");
            Assert.Equal(before + 1, screen.CurrentScreenSizeIndex);
        }

        [Fact]
        public void TheScheduleListPagesWithTheArrowKeysAndFollowsAFarRow()
        {
            var host = Game.StartAtSlgMain();
            host.Type("click buttonSchedule", "wait 0.5");
            var scroll = host.Find<SlgSchedule>().scrollRect;
            // The list opens at the top, where the normalized position is 1.
            Assert.Equal(1f, scroll.verticalNormalizedPosition);
            host.Type("key downArrow", "wait 0.5");
            // One down-arrow turns a page of 0.4: 1 becomes 0.6, and two more give 0.2 and then 0,
            // clamped at the bottom.
            Assert.Equal(0.6f, scroll.verticalNormalizedPosition, 2);
            // Two pages more: the second stops at the bottom.
            host.Type("key downArrow", "wait 0.5", "key downArrow", "wait 0.5");
            Assert.Equal(0f, scroll.verticalNormalizedPosition, 2);
            host.Type("key upArrow", "wait 0.5");
            // From the bottom, one page up gives 0 + 0.4 = 0.4.
            Assert.Equal(0.4f, scroll.verticalNormalizedPosition, 2);

            // A row laid out near the content's bottom edge: scrolling to it brings it into the viewport.
            var row = (RectTransform)scroll.content.GetChild(0);
            // The first row is moved to -450 inside the content, and the content is reset to the
            // top, which puts the row below the viewport.
            row.anchoredPosition = new Vector2(0f, -450f);
            scroll.content.anchoredPosition = Vector2.zero;
            scroll.GetComponent<ScrollRectFocusManager>().ScrollToTarget(row);
            // Scrolling to the row must raise the content by at least 300; the message prints the
            // actual position if it does not.
            Assert.True(scroll.content.anchoredPosition.y >= 300f, scroll.content.anchoredPosition.ToString());
        }

        [Fact]
        public void BacklogRowsCarryTheirSkinColoursAndDimWhenDisabled()
        {
            var host = Game.Start();
            // Start, pass the first text with Enter, and open the backlog so its first row holds
            // the opening line.
            host.Type("click buttonStart", "wait 1", "key Enter", "wait 1", "click buttonBackLog", "wait 0.3");
            var row = host.FindActive("BacklogItem1");
            Assert.NotNull(row.GetComponent<BackLogItemManager>());
            Assert.Contains("春。この町で", row.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            // The expected colours come from the row's private profile field, read by reflection.
            var profile = (CommonLib.Profile.ButtonProfile)typeof(BackLogItemManager).GetField("profile", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(row.GetComponent<BackLogItemManager>());
            Assert.Equal(profile.NormalBg, row.GetComponent<Image>().color);
            // Disabling the button switches the row's background to the profile's disabled colour
            // after a short wait.
            row.GetComponent<Button>().interactable = false;
            host.Type("wait 0.2");
            Assert.Equal(profile.DisableBg, row.GetComponent<Image>().color);
        }

        [Fact]
        public void TheManualPageButtonsTurnThePages()
        {
            var host = Game.StartAtSlgMain();
            // The parameter is set before Open so the screen that opens reads the new value.
            host.Param().SetParameter("Item[SYS1].Num", 9);
            host.Do<SlgMain>(x => x.Open());
            host.Wait(0.5f);
            // Two right presses from the first page reach page 3 of 3, shown as "[Manual] 3 3";
            // one left press returns to page 2.
            host.Type("click shitRightButton", "click shitRightButton");
            Assert.Contains("[Manual] 3 3", host.Show());
            host.Type("click shitLeftButton");
            Assert.Contains("[Manual] 2 3", host.Show());
        }
    }
}
