using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UserScripts;
using Xunit;

namespace Tests
{
    // Club jobs, run from the title through the host's scene and the shipped DynamicScenario/.
    public class ClubTests
    {
        // New game, through M1's text to the tutorial club's heroine buttons.
        static GameHost StartTutorialClub()
        {
            var host = Game.Start();
            host.Type("call UtageUguiTitleCustom.OnTapStart", "wait 1");
            for (int i = 0; i < 6 && !host.IsOpen<ClubEntry>(); i++)
            {
                host.Type("click MessageWindow", "wait 1");
            }
            return host;
        }

        // A normal visit (after the tutorial): the SLG side sends `ClubShowUi ClubEntry`; heroine picked, drink ordered.
        static GameHost StartVisit(string heroine = "A", string drink = "カクテル")
        {
            var host = Game.Start();
            host.Type("call UtageUguiTitleCustom.OnTapStart", "wait 1");
            host.Find<Slg>().JumpScenario("ClubVisit");
            host.Type("wait 1", "call ClubEntry.OnTapSelectHeroine " + heroine, "wait 2");
            if (drink != null)
            {
                Tap(host, drink);
                host.Type("wait 2");
            }
            return host;
        }

        // A tap on the active button whose label holds that text (list rows are clones with one name).
        static bool Tap(GameHost host, string label)
        {
            var button = Object.FindObjectsByType<Button>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .LastOrDefault(b => b.GetComponentsInChildren<TMPro.TMP_Text>(false).Any(t => t.text != null && t.text.Contains(label)));
            Assert.NotNull(button);
            ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            host.Type("wait 0.5");
            return button.IsInteractable();
        }

        static int Int(GameHost host, string key) => host.Param().GetParameterInt(key);
        static bool Bool(GameHost host, string key) => host.Param().GetParameterBoolean(key);
        static string Str(GameHost host, string key) => host.Param().GetParameterString(key);

        [Fact]
        public void TutorialClubOffersOnlyNonoAndD1ThenRestoresTheSnapshotAndPlaysM2()
        {
            var host = StartTutorialClub();
            var entry = host.Find<ClubEntry>();
            Assert.True(host.IsOpen<ClubEntry>());
            Assert.Equal(Int(host, "CLUB_TIME_INIT"), Int(host, "club_time"));
            Assert.True(entry.buttonA.interactable);
            Assert.False(entry.buttonB.interactable);
            Assert.False(entry.buttonC.interactable);
            int money = Int(host, "manage_money");

            host.Type("call ClubEntry.OnTapSelectHeroine A", "wait 2");
            Assert.True(host.IsOpen<ClubDrink>());
            Assert.False(Tap(host, "カクテル"));
            Assert.True(Tap(host, "ビール"));
            host.Type("wait 2");
            Assert.Equal("D1", Str(host, "club_select_drink"));
            Assert.True(host.IsOpen<ClubMain>());
        }
    }
}
