/*
 * Checks the shared UI animators against the running game. Each test starts a GameHost and finds a
 * component, then drives it directly or through a scenario label. After waiting with typed
 * commands, it checks positions, scales, alphas and busy flags. DoTweenAnimator runs once per
 * value of its AnimationType enum, so a new type is covered without a change here.
 */
using System.Linq;
using CommonLib.Animator;
using CommonLib.Manager;
using CommonLib.View;
using Utage;
using UnityEngine;
using UserScripts;
using Xunit;

namespace Tests
{
    public class CommonLibAnimationTests
    {
        [Fact]
        public void DialogOpensAndClosesThroughItsViewAnimatorThenRunsItsAction()
        {
            var host = Game.Start();
            var dialog = host.Find<UtageSendMessageCustom>().dialog;
            var animator = dialog.GetComponent<CommonLib.Animator.UguiViewAnimator>();
            host.Do<AdvEngine>(x => x.JumpScenario("ToolsDialog"));
            // The ToolsDialog label opens the dialog. Half a second later its open animation has
            // ended, with content alpha 1.
            Assert.True(dialog.gameObject.activeInHierarchy);
            host.Type("wait 0.5");
            Assert.False(animator.IsPlaying);
            Assert.Equal(1f, animator.content.GetComponent<CanvasGroup>().alpha);

            host.Type("click ok");
            // Right after the click the close animation is playing, or the dialog is already
            // hidden. debug_step reaching 8 after the close is the sign that the dialog's action
            // ran.
            Assert.True(animator.IsPlaying || !dialog.gameObject.activeSelf);
            host.Type("wait 0.5");
            Assert.False(dialog.gameObject.activeSelf);
            Assert.Equal(8, host.Param().GetParameterInt("debug_step"));
        }

        [Fact]
        public void HudAnimatorOpensAndClosesWithEachAnimationType()
        {
            var host = Game.Start();
            host.Do<AdvEngine>(x => x.JumpScenario("ToolsHud"));
            host.Wait(1f);
            var anim = host.Find<SlgDate>().GetComponentInChildren<DoTweenAnimator>();
            Assert.True(anim.isActiveAndEnabled);
            var rt = (RectTransform)anim.transform;
            Vector2 home = rt.anchoredPosition;

            // For each type, the open must set both the animator's busy flag and
            // UiAnimationGuard's flag. After the open, the HUD must sit at its home position with
            // scale 1 and alpha 1. The close must run its callback and end at alpha 0.
            foreach (DoTweenAnimator.AnimationType type in System.Enum.GetValues(typeof(DoTweenAnimator.AnimationType)))
            {
                anim.SetAnimationType(type);
                anim.Replay();
                host.Type("wait 0.1");
                Assert.True(anim.IsAnimating, type.ToString());
                Assert.True(UiAnimationGuard.IsAnimating, type.ToString());
                host.Type("wait 1");
                Assert.False(anim.IsAnimating, type.ToString());
                Assert.False(UiAnimationGuard.IsAnimating, type.ToString());
                Assert.Equal(home, rt.anchoredPosition);
                Assert.Equal(Vector3.one, rt.localScale);
                Assert.Equal(1f, anim.GetComponent<CanvasGroup>().alpha);

                bool closed = false;
                anim.PlayClose(() => closed = true);
                host.Type("wait 1");
                Assert.True(closed, type.ToString());
                Assert.Equal(0f, anim.GetComponent<CanvasGroup>().alpha);
            }
        }

        [Fact]
        public void ScreenTransitionFadesToBlackRunsTheActionAndFadesBack()
        {
            var host = Game.Start();
            var slg = host.Find<Slg>();
            var fade = slg.transition;
            float alphaAtMid = -1f;
            // A second TryTransition while one is running is refused, and its action never runs.
            // The first action runs at full black (alpha 1), and afterwards the fade is idle and
            // inactive.
            Assert.True(fade.TryTransition(slg, () => alphaAtMid = fade.GetComponent<CanvasGroup>().alpha));
            Assert.False(fade.TryTransition(slg, () => alphaAtMid = -2f));
            host.Type("wait 1");
            Assert.Equal(1f, alphaAtMid);
            Assert.False(fade.IsTransitioning);
            Assert.False(fade.gameObject.activeSelf);
        }

        [Fact]
        public void GlyphBlinkScaleAndBubbleAnimatorsMoveThenSettleWhenStopped()
        {
            var host = Game.Start();
            var glyph = host.Find<GlyphAnimator>();
            var blink = host.Find<CommonLib.Animator.ImageBlinkAnimator>();
            var hudBlink = host.Find<UserScripts.ImageBlinkAnimator>();
            var bubbles = host.Find<BubbleFloatAnimator>();
            var glyphRt = (RectTransform)glyph.transform;
            Vector2 glyphHome = glyphRt.anchoredPosition;
            var bubbleA = bubbles.transform.GetChild(0) as RectTransform;
            Vector2 bubbleStart = bubbleA.anchoredPosition;
            host.Type("wait 0.3");
            Assert.NotEqual(glyphHome, glyphRt.anchoredPosition);
            Assert.NotEqual(bubbleStart, bubbleA.anchoredPosition);
            float a = blink.GetComponent<UnityEngine.UI.Image>().color.a;
            // At 0.3 seconds both blink images have an alpha between 0.05 and 0.15. The plain
            // blink's alpha has changed again 0.2 seconds later.
            Assert.InRange(a, 0.05f, 0.15f);
            Assert.InRange(hudBlink.GetComponent<UnityEngine.UI.Image>().color.a, 0.05f, 0.15f);
            host.Type("wait 0.2");
            Assert.NotEqual(a, blink.GetComponent<UnityEngine.UI.Image>().color.a);

            glyph.Stop();
            blink.StopBlink();
            hudBlink.StopBlink();
            // Stop puts the glyph at zero at once, and it is still there after more time.
            Assert.Equal(Vector2.zero, glyphRt.anchoredPosition);
            host.Type("wait 0.2");
            Assert.Equal(Vector2.zero, glyphRt.anchoredPosition);

            // The title button pulses while it has the focus, and settles when the focus moves on.
            var start = host.Find<UtageCustom.UtageUguiTitleCustom>().buttonStart;
            Assert.Equal(start.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
            host.Type("wait 0.5");
            Assert.True(start.transform.localScale.x > 1f);
            host.Type("key downArrow", "wait 0.5");
            Assert.NotEqual(start.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
            // The scale is compared with 1 to 3 decimal places, so a tween that settles near 1
            // passes.
            Assert.Equal(1f, start.transform.localScale.x, 3);
        }

        [Fact]
        public void ChatViewPlaysItsBubblesOverTheBlurredBackdropThenCloses()
        {
            var host = Game.Start();
            var errors = new System.Collections.Generic.List<string>();
            // Errors and exceptions are collected from Unity's log so that the chat run can be
            // required to log none.
            Application.logMessageReceived += (text, stack, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception) errors.Add(text);
            };
            var chat = host.Find<ChatMessageView>();
            host.Do<ChatMessageView>(x => x.Open());
            host.Do<ChatMessageView>(x => x.Begin());
            chat.AddLeft("こんばんは");
            chat.AddRight("やあ");
            // The blur components are looked up with inactive ones included.
            var blur = chat.GetComponentInChildren<BackgroundBlur>(true);
            var imageBlur = chat.GetComponentInChildren<ImageBlur>(true);
            Assert.True(chat.gameObject.activeInHierarchy, "chat open");
            Assert.NotNull(blur);
            Assert.True(blur.isActiveAndEnabled, "blur on");
            // Both blurs are refreshed by hand and one is tinted, and none of this may log an
            // error.
            blur.RefreshBehindTargets();
            imageBlur.RefreshBehindTargets();
            imageBlur.SetTintColor(Color.gray);
            host.Do<ChatMessageView>(x => x.Play());
            host.Wait(0.3f);
            // The first bubble's text shows within 0.3 seconds of Play. By 3 seconds the second is
            // shown too and the view has closed itself.
            var texts = chat.GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text).ToList();
            Assert.Contains("こんばんは", texts);
            host.Type("wait 3");
            Assert.Contains("やあ", chat.GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text));
            Assert.False(chat.gameObject.activeSelf);
            Assert.Empty(errors);

            // Nothing added: a warning, and the view closes.
            host.Do<ChatMessageView>(x => x.Open());
            host.Do<ChatMessageView>(x => x.Begin());
            host.Do<ChatMessageView>(x => x.Play());
            Assert.False(chat.gameObject.activeSelf);
        }
    }
}
