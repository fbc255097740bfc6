/*
 * Checks the CG and scene views of the gallery. OpenGalleryAfterM2 closes the title, plays M2
 * straight through AdvEngine and advances it to its end. It then opens the gallery with the title
 * as the screen to return to, so cgM2 counts as seen and the M2 scene as played. Item and
 * Categories read buttons and category labels from the active hierarchy. Tests go on to check the
 * viewer, category switching, scene replay, locked items, the blink sprites and the Escape key.
 */
using System.Linq;
using CommonLib.Profile;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Utage;
using UtageCustom;
using Xunit;

namespace Tests
{
    // The gallery's CG and scene views. The title keeps the gallery disabled in the trial (SystemTests), so each test
    // begins behind that check by its own code: the scenario plays M2 (it shows cgM2), then the gallery opens from the title.
    public class GalleryTests
    {
        static GameHost OpenGalleryAfterM2()
        {
            var host = Game.Start();
            var title = host.Find<UtageUguiTitleCustom>();
            title.Close();
            host.Find<AdvEngine>().JumpScenario("M2");
            host.Type("wait 0.3", "key Enter", "wait 0.3", "key Enter", "wait 0.3");
            // Asserts that M2 actually ended, so the gallery state checked later rests on a
            // finished scenario.
            Assert.True(host.Find<AdvEngine>().IsEndScenario);
            // The title is passed to Open, and that is where the second Escape in the locked-items
            // test lands.
            host.Find<UtageUguiGalleryCustom>().Open(title);
            host.Type("wait 0.5");
            return host;
        }

        /// <summary>
        /// FindActive finds only active objects, so an item that isn't shown fails with a null
        /// reference.
        /// </summary>
        static Button Item(GameHost host, string name) => host.FindActive(name).GetComponent<Button>();

        /// <summary>
        /// Reads the labels of the active category texts under RootCategory, in hierarchy order.
        /// </summary>
        static string[] Categories(GameHost host) => host.Find<UtageUguiGalleryCustom>().RootCategory.GetComponentsInChildren<TMPro.TextMeshProUGUI>(false).Select(x => x.text).ToArray();

        [Fact]
        public void GalleryShowsTheCgTheScenarioShowedAndReplaysThePlayedSceneThenReturns()
        {
            var host = OpenGalleryAfterM2();
            Assert.True(host.IsOpen<UtageUguiCgGalleryCustom>());
            Assert.Equal(new[] { "本編", "ヒロイン" }, Categories(host));
            Assert.True(Item(host, "cgM2").interactable);

            host.Type("click cgM2");
            var viewer = host.FindActive("viewer").GetComponent<RawImage>();
            // Clicking an unlocked item opens the viewer with that CG's texture. Clicking the
            // viewer closes it again.
            Assert.Equal("Texture/Event/cgM2", viewer.texture.name);
            host.Type("click viewer");
            Assert.Null(host.FindActive("viewer"));
            Assert.True(host.IsOpen<UtageUguiCgGalleryCustom>());
            // Category1 is the second category. It shows cgE1 and hides the main-story items such
            // as cgM2.
            host.Type("click Category1", "wait 0.3");
            Assert.NotNull(host.FindActive("cgE1"));
            Assert.Null(host.FindActive("cgM2"));

            host.Type("click buttonScene", "wait 0.3");
            Assert.True(host.IsOpen<UtageUguiSceneGalleryCustom>());
            Assert.False(host.IsOpen<UtageUguiCgGalleryCustom>());
            Assert.Equal(new[] { "本編", "イベント" }, Categories(host));
            Assert.Contains("クラブの夜", host.Show());

            // Clicking a played scene closes the gallery and replays it in scene-gallery mode. Two
            // Enters finish it, and control returns to the gallery rather than to the main game
            // view.
            host.Type("click M2", "wait 0.5");
            Assert.False(host.IsOpen<UtageUguiGalleryCustom>());
            Assert.True(host.Find<AdvEngine>().IsSceneGallery);
            Assert.Contains("クラブは思ったより楽しかった。", host.Show());
            host.Type("key Enter", "wait 0.3", "key Enter", "wait 0.5");
            Assert.True(host.IsOpen<UtageUguiGalleryCustom>());
            Assert.False(host.IsOpen<UtageUguiMainGameCustom>());
        }

        [Fact]
        public void AnItemBlinkingOnItsBackgroundTakesTheDisabledSpriteAndColourWhenDisabled()
        {
            var host = OpenGalleryAfterM2();
            var item = host.FindActive("cgM2");
            var manager = item.GetComponent<CommonLib.Manager.GalleryManager>();
            // Private fields are read and written by reflection. If a field is renamed, GetField
            // returns null and the test fails.
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            var profile = (GalleryProfile)typeof(CommonLib.Manager.GalleryManager).GetField("profile", flags).GetValue(manager);
            // New sprites give unique instances, so the Assert.Same below proves which one was
            // applied.
            profile.HighlightBgSprite = new Sprite();
            profile.DisableBgSprite = new Sprite();
            profile.BlinkSprite = new Sprite();
            // No blink image of its own: the background blinks.
            typeof(CommonLib.Manager.GalleryManager).GetField("blinkImage", flags).SetValue(manager, item.GetComponent<Image>());
            var button = item.GetComponent<Button>();
            // Disabling, enabling and disabling again, with waits between, checks that the final
            // disabled state wins over any blink still running on the background.
            button.interactable = false;
            host.Type("wait 0.2");
            button.interactable = true;
            host.Type("wait 0.2");
            button.interactable = false;
            host.Type("wait 0.2");
            Assert.Same(profile.DisableBgSprite, item.GetComponent<Image>().sprite);
            Assert.Equal(profile.DisableBg, item.GetComponent<Image>().color);
        }

        [Fact]
        public void LockedItemsShowDisabledAndDoNothingAndTheCloseKeyLeavesTheViewerBeforeTheGallery()
        {
            var host = OpenGalleryAfterM2();
            var locked = Item(host, "cgM39");
            Assert.False(locked.interactable);
            Assert.False(locked.GetComponent<UtageUguiCgGalleryItem>().texture.gameObject.activeSelf);
            // Compares against the default DisableBg colour of a fresh profile, so this holds only
            // while the item's profile keeps that default.
            Assert.Equal(ScriptableObject.CreateInstance<GalleryProfile>().DisableBg, locked.GetComponent<Image>().color);
            host.Type("click cgM39");
            Assert.Null(host.FindActive("viewer"));

            // Clicking a scene that hasn't been played starts nothing: the engine stays ended and
            // the scene view stays open.
            host.Type("click buttonScene", "wait 0.3", "click M39", "wait 0.5");
            Assert.True(host.IsOpen<UtageUguiSceneGalleryCustom>());
            Assert.True(host.Find<AdvEngine>().IsEndScenario);

            // The first Escape closes only the viewer. The second closes the gallery and returns
            // to the title.
            host.Type("click buttonCg", "wait 0.3", "click cgM2", "key Escape", "wait 0.3");
            Assert.Null(host.FindActive("viewer"));
            Assert.True(host.IsOpen<UtageUguiCgGalleryCustom>());
            host.Type("key Escape", "wait 0.5");
            Assert.False(host.IsOpen<UtageUguiGalleryCustom>());
            Assert.True(host.IsOpen<UtageUguiTitleCustom>());
        }
    }
}
