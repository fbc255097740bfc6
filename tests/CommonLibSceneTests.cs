/*
 * Checks CommonLib behaviour at scene level: which panel's InputActionManager stays enabled when
 * panels overlap, the open and close transitions of three views, button skin colours, the focus
 * frame, the toggle manager, and the config hotkey bar under its dialog. Each test starts its own
 * game; after each action a short wait gives the components frames to react before the asserts
 * read their state.
 */
using CommonLib.EventSystem;
using UnityEngine;
using UserScripts;
using Xunit;

namespace Tests
{
    public class CommonLibSceneTests
    {
        [Fact]
        public void OnlyTheTopPanelsInputManagerIsEnabled()
        {
            var host = Game.Start();
            var talk = host.Find<ClubTalkDebug>();
            var present = host.Find<ClubPresent>();
            // A sorting order of 10 puts the present panel above the talk panel, making it the top
            // one once both are open.
            present.GetComponent<Canvas>().sortingOrder = 10;
            host.Do<ClubTalkDebug>(x => x.Open());
            host.Do<ClubPresent>(x => x.Open());
            host.Wait(0.2f);
            // Only the top panel's manager is enabled; the one below is disabled and its
            // CanvasGroup stops taking input.
            Assert.True(present.inputActionManager.enabled);
            Assert.False(talk.inputActionManager.enabled);
            Assert.False(talk.inputActionManager.GetComponent<CanvasGroup>().interactable);

            // Closing the top panel and waiting hands the input back to the panel below.
            host.Do<ClubPresent>(x => x.Close());
            host.Wait(0.5f);
            Assert.True(talk.inputActionManager.enabled);

            // Everything off (a dialog is up), then back.
            InputActionManagerController.SetAllDisabled(true);
            // With everything disabled, even the remaining top panel's manager turns off, and
            // clearing the switch turns it back on.
            host.Type("wait 0.1");
            Assert.False(talk.inputActionManager.enabled);
            InputActionManagerController.SetAllDisabled(false);
            host.Type("wait 0.1");
            Assert.True(talk.inputActionManager.enabled);
        }

        // Each view opens and closes through its transition: still shown while closing, hidden once it ends.
        [Theory]
        [InlineData("SlgZ", typeof(UserScripts.AnimatorController))]
        [InlineData("SlgLove", typeof(CommonLib.Animator.AnimatorController))]
        [InlineData("SlgSchedule", typeof(UserScripts.UguiViewAnimator))]
        public void ViewsOpenAndCloseThroughTheirTransitions(string view, System.Type transitionType)
        {
            var host = Game.Start();
            // The transition component is found by the type the theory passes, including inactive
            // objects, and the name check confirms it sits on the expected view.
            var transition = (Utage.ITransition)Object.FindFirstObjectByType(transitionType, FindObjectsInactive.Include);
            var go = ((Component)transition).gameObject;
            Assert.Equal(view, go.name);
            // After Open and 0.1 s the view is active and its transition is still running; 0.5 s
            // later it has ended.
            go.GetComponent<Utage.UguiView>().Open();
            host.Wait(0.1f);
            Assert.True(go.activeSelf);
            Assert.True(transition.IsPlaying);
            host.Type("wait 0.5");
            Assert.False(transition.IsPlaying);

            // Close keeps the object active while the closing transition runs and deactivates it
            // once it ends.
            go.GetComponent<Utage.UguiView>().Close();
            host.Wait(0.1f);
            Assert.True(go.activeSelf);
            host.Type("wait 0.5");
            Assert.False(go.activeSelf);
        }
    

        [Fact]
        public void ButtonSkinFocusFrameAndToggleManagerFollowTheirWidgets()
        {
            var host = Game.Start();
            var start = host.Find<UtageCustom.UtageUguiTitleCustom>().buttonStart;
            // A freshly created ButtonProfile supplies the default colours the start button is
            // expected to use.
            var skin = ScriptableObject.CreateInstance<CommonLib.Profile.ButtonProfile>();
            host.Type("wait 0.1");
            Assert.Equal(skin.NormalBg, start.GetComponent<UnityEngine.UI.Image>().color);
            // A disabled button takes the profile's disabled background after a short wait.
            start.interactable = false;
            host.Type("wait 0.1");
            Assert.Equal(skin.DisableBg, start.GetComponent<UnityEngine.UI.Image>().color);
            start.interactable = true;

            // The focus frame shows while the button has the focus.
            var frame = start.transform.Find("targetImage").gameObject;
            Assert.False(frame.activeSelf);
            // The frame follows the selection at once, with no wait between selecting and
            // checking.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(start.gameObject);
            Assert.True(frame.activeSelf);
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            Assert.False(frame.activeSelf);

            // Submit on a config toggle flips it; a locked toggle stays as it is.
            var config = host.Find<Utage.AdvEngine>().Config;
            host.Type("click buttonConfig");
            var toggle = host.FindActive("checkSkipUnread").GetComponent<CommonLib.Manager.ToggleManager>();
            bool before = config.IsSkipUnread;
            // Toggle flips the engine's skip-unread flag from its current value.
            toggle.Toggle();
            Assert.Equal(!before, config.IsSkipUnread);
            // Once the Toggle is not interactable, a further Toggle call must leave the flag as it
            // was.
            toggle.GetComponent<UnityEngine.UI.Toggle>().interactable = false;
            toggle.Toggle();
            Assert.Equal(!before, config.IsSkipUnread);
        }
    

        [Fact]
        public void ConfigHotkeyBarIsHiddenWhileItsConfirmDialogIsUp()
        {
            var host = Game.Start();
            host.Type("click buttonConfig", "wait 0.1");
            // The bar is the InputDeviceHotkey child of the config view, looked up by its object
            // name.
            var bar = host.Find<UtageCustom.UtageUguiConfigCustom>().transform.Find("InputDeviceHotkey").GetComponent<InputDeviceHotkey>();
            var group = bar.GetComponent<CanvasGroup>();
            Assert.True(bar.enabled);
            Assert.Equal(1f, group.alpha);

            // Resetting all to the defaults asks first: while that Dialog is up, the bar is
            // disabled, fully transparent and not interactable.
            host.Type("click buttonInitDefaultAll", "wait 0.5");
            Assert.True(host.IsOpen<CommonLib.View.Dialog>());
            Assert.False(bar.enabled);
            Assert.Equal(0f, group.alpha);
            Assert.False(group.interactable);

            // Answering no closes the dialog and restores the bar and its alpha.
            host.Type("click no", "wait 0.5");
            Assert.True(bar.enabled);
            Assert.Equal(1f, group.alpha);
        }
    }
}
