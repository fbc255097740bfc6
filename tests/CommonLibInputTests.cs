/*
 * Exercises CommonLib input widgets inside the running game: config switches and volume sliders,
 * the pad bindings of each input culture, the shop panel's focus keeping and edge events, the
 * config selector, and the page icons and hotkey bar. Each test starts its own game with
 * Game.Start, drives it with typed host commands, and then reads the result from the components or
 * from private fields fetched by reflection. InputConventionManager.Culture is static and outlives
 * a host, so the test that changes it puts Overseas back in a finally block, leaving the default
 * for the tests that run after it.
 */
using System.Linq;
using System.Reflection;
using CommonLib.EventSystem;
using CommonLib.Manager;
using UnityEngine;
using Utage;
using Xunit;

namespace Tests
{
    public class CommonLibInputTests
    {
        /// <summary>
        /// Subscribes to SeManager's private onPlayed event and, on each firing, reads the private
        /// _lastPlayedClip field and appends that clip's name, so the returned list fills only with
        /// sounds played after this call; if either field is renamed, GetField returns null and the
        /// call throws.
        /// </summary>
        static System.Collections.Generic.List<string> RecordSe(Sound sound)
        {
            var keys = new System.Collections.Generic.List<string>();
            // Both private fields are instance fields, so one flag set serves both lookups.
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            ((UnityEngine.Events.UnityEvent)typeof(SeManager).GetField("onPlayed", flags).GetValue(sound.se)).AddListener(
                () => keys.Add(((AudioClip)typeof(SeManager).GetField("_lastPlayedClip", flags).GetValue(sound.se)).name));
            return keys;
        }

        [Fact]
        public void ConfigSwitchesAndSlidersFollowTheirWidgetsWithTheClickSe()
        {
            var host = Game.Start();
            var config = host.Find<AdvEngine>().Config;
            var se = RecordSe(host.Find<Sound>());
            // One click opens the config and the next ticks skip-unread; the engine flag, the
            // SwitchManager state and a "Click" sound should all follow.
            host.Type("click buttonConfig", "click checkSkipUnread");
            Assert.True(config.IsSkipUnread);
            Assert.True(host.FindActive("checkSkipUnread").GetComponent<SwitchManager>().IsOn);
            Assert.Contains("Click", se);

            host.Type("click sliderVoiceVolume/shiftLeft");
            // One left step lowers the voice volume to 0.95, so a step is 0.05; the precision
            // argument 3 compares after rounding to three decimals, so float error from the step
            // cannot fail the check.
            Assert.Equal(0.95f, config.VoiceVolume, 3);
            // Already at the top: a step up stays there.
            host.Type("click sliderVoiceVolume/shiftRight", "click sliderVoiceVolume/shiftRight");
            // 0.95 plus one step is 1, and the second step is clamped, so the volume stays at 1
            // rather than 1.05.
            Assert.Equal(1f, config.VoiceVolume, 3);
        }

        [Fact]
        public void ConventionSwapsThePadConfirmAndCancelButtons()
        {
            var host = Game.Start();
            // With the default Overseas culture, Confirm on the pad is the south face button.
            Assert.Equal(InputConventionManager.InputCulture.Overseas, InputConventionManager.Culture);
            Assert.Equal(new[] { "<Gamepad>/buttonSouth" }, InputConventionManager.GetBindings(InputConventionManager.LogicalHotkey.Confirm).gamepadPaths);
            // The culture is static and would leak into later tests, hence the finally block that
            // restores it.
            InputConventionManager.Culture = InputConventionManager.InputCulture.Japan;
            try
            {
                // Japan swaps the pair: Confirm moves to the east button and Cancel to the south.
                Assert.Equal(new[] { "<Gamepad>/buttonEast" }, InputConventionManager.GetBindings(InputConventionManager.LogicalHotkey.Confirm).gamepadPaths);
                Assert.Equal(new[] { "<Gamepad>/buttonSouth" }, InputConventionManager.GetBindings(InputConventionManager.LogicalHotkey.Cancel).gamepadPaths);
                // The Custom hotkey has no keyboard path in this culture, so its array is empty.
                Assert.Empty(InputConventionManager.GetBindings(InputConventionManager.LogicalHotkey.Custom).keyboardPaths);
                // The scene's switcher keeps its own private culture field, which must track the
                // static setting.
                var switcher = host.Find<InputConventionSwitcher>();
                Assert.Equal(InputConventionManager.InputCulture.Japan,
                    typeof(InputConventionSwitcher).GetField("culture", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(switcher));
            }
            finally
            {
                InputConventionManager.Culture = InputConventionManager.InputCulture.Overseas;
            }
        }

        [Fact]
        public void PanelManagerKeepsTheFocusInItsPanelAndRaisesEdgeEvents()
        {
            var host = Game.Start();
            var panel = host.Find<UserScripts.SlgShopBuySell>();
            var manager = panel.GetComponent<InputActionManager>();
            var edges = new System.Collections.Generic.List<int>();
            ((UnityEngine.Events.UnityEvent<int>)typeof(InputActionManager).GetField("onNavigateHorizontalEdge", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(manager)).AddListener(edges.Add);

            // Title start, pass the first text with Enter, then map, shop, Enter and Buy open the
            // buy list; the waits let each screen finish opening.
            host.Type("click buttonStart", "wait 1", "key Enter", "wait 1", "click buttonMap", "wait 1", "click buttonShop", "wait 2",
                "key Enter", "wait 1", "click buttonBuy", "wait 1");
            // After Buy opens, the focus must land on an item row inside the panel this manager
            // owns.
            var selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            Assert.Equal("itemPrefub_Item2", selected.name);
            Assert.True(selected.transform.IsChildOf(manager.transform));
            // Moving the selection to a button outside the panel and waiting 0.1 s checks that the
            // manager puts the focus back on the row it held.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(host.Find<UtageCustom.UtageUguiTitleCustom>().buttonStart.gameObject);
            host.Type("wait 0.1");
            Assert.Equal(selected, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);

            // Only 1 and -1 are edge directions: the listener records those two, while 2 is
            // ignored and adds nothing.
            manager.NotifyHorizontalEdge(1);
            manager.NotifyHorizontalEdge(-1);
            manager.NotifyHorizontalEdge(2);
            Assert.Equal(new[] { 1, -1 }, edges);
        }
            [Fact]
        public void ConfigSelectorStepsThroughItsOptionsByItsArrowsAndStopsAtTheEnds()
        {
            var host = Game.Start();
            host.Type("click buttonConfig");
            var selector = host.Find<UtageCustom.UtageUguiConfigCustom>().GetComponentInChildren<SelectorManager>();
            var changes = new System.Collections.Generic.List<int>();
            // The index is reset before the listener is attached, so the reset is not recorded as
            // a change.
            selector.SetIndexWithoutNotify(0);
            selector.OnValueChanged.AddListener(changes.Add);
            // Three Next clicks from 0: the first two give 1 and 2, and the third, at the last
            // option, neither moves nor raises the event, so changes holds only 1 and 2.
            host.Type("click clickNext", "wait 0.5", "click clickNext", "wait 0.5", "click clickNext", "wait 0.5");
            Assert.Equal(2, selector.CurrentIndex);
            Assert.Equal(new[] { 1, 2 }, changes);
            // Previous from 2 gives 1 and is the third recorded change.
            host.Type("click clickPrevious", "wait 0.5");
            Assert.Equal(1, selector.CurrentIndex);
            // SetIndexWithoutNotify moves the index without raising OnValueChanged, so the count
            // stays at 3.
            selector.SetIndexWithoutNotify(0);
            Assert.Equal(0, selector.CurrentIndex);
            Assert.Equal(3, changes.Count);
        }

        [Fact]
        public void PageIconsHideDuringSkipAndAutoAndTheHotkeyBarFollowsTheMessageWindow()
        {
            var host = Game.Start();
            var glyphs = host.Find<GlyphManager>();
            var config = host.Find<AdvEngine>().Config;
            // The wait gives the icons a chance to update before each check; with neither skip nor
            // auto on, the next-page icon shows.
            host.Type("wait 0.1");
            Assert.True(glyphs.IconNext.activeSelf);
            // Skip hides both the next and the page-break icons.
            config.IsSkip = true;
            host.Type("wait 0.1");
            Assert.False(glyphs.IconNext.activeSelf);
            Assert.False(glyphs.IconBrPage.activeSelf);
            config.IsSkip = false;
            // Auto page alone also hides the next icon, and turning it off brings the page-break
            // icon back.
            config.IsAutoBrPage = true;
            host.Type("wait 0.1");
            Assert.False(glyphs.IconNext.activeSelf);
            config.IsAutoBrPage = false;
            host.Type("wait 0.1");
            Assert.True(glyphs.IconBrPage.activeSelf);

            // The hotkey bar follows the active state of the message window's rootChildren after a
            // short wait.
            var bar = host.Find<MessageWindowHotkeyManager>();
            bar.rootChildren.SetActive(false);
            host.Type("wait 0.1");
            Assert.False(bar.hotkey.activeSelf);
            bar.rootChildren.SetActive(true);
            host.Type("wait 0.1");
            Assert.True(bar.hotkey.activeSelf);
        }
    }
}
