/*
 * Checks the debug tools in the scene, each from a plain Game.Start. Tools are switched on in the
 * test, and private fields are written through Set before the host waits. Each tool is judged by
 * the params, screens, log file or font data it leaves behind.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UserScripts;
using Utage;
using Xunit;

namespace Tests
{
    public class ToolsTests
    {
        /// <summary>
        /// Writes a field by name on the target's runtime type, public or not. A private field
        /// declared only on a base class is not returned by GetField there, and SetValue on the
        /// null result throws.
        /// </summary>
        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        [Fact]
        public void JumpMenuRunsTheSetupChainThenTheTargetThenDebugEnd()
        {
            var host = Game.Start();
            host.Find<AdvDebugJumpMenu>().enabled = true;
            Set(host.Find<AdvDebugJumpMenu>(), "pendingJumpLabel", "ToolsJumpTarget"); // the menu's row, as its OnGUI button sets it
            host.Wait(1f);
            // After one second the chain of setup rows, target and debug end must have run, which
            // the test reads as debug_step equal to 1259.
            Assert.Equal(1259, host.Param().GetParameterInt("debug_step"));
        }

        [Fact]
        public void JumpMenuSendsAHeroineTalkToClubTalkDebugWhichShowsItsChoicesAfterTheSetup()
        {
            var host = Game.Start();
            host.Find<AdvDebugJumpMenu>().enabled = true;
            Set(host.Find<AdvDebugJumpMenu>(), "pendingJumpLabel", "N0A1-1");
            host.Wait(1f);
            var debug = host.Find<ClubTalkDebug>();
            // Jumping to a heroine talk id selects heroine A, leaves debug_step at 14 and shows
            // three choice texts. GetComponentsInChildren with true also collects inactive texts,
            // and empty ones are dropped.
            Assert.Equal("A", host.Param().GetParameterString("club_select_heroine"));
            Assert.Equal(14, host.Param().GetParameterInt("debug_step"));
            Assert.True(debug.talkPanel.activeSelf);
            var texts = debug.contentRoot.GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text).Where(t => t.Length > 0).ToArray();
            Assert.Equal(new[] { "よろしくね", "どうも", "……" }, texts);

            // An id that no TalkA row holds: a warning, and nothing plays.
            host.Param().SetParameterInt("debug_step", 0);
            Set(host.Find<AdvDebugJumpMenu>(), "pendingJumpLabel", "N9A9-9");
            host.Wait(1f);
            // debug_step was reset to 0 just before, so its staying at 0 shows that no setup ran.
            Assert.Equal(0, host.Param().GetParameterInt("debug_step"));
            Assert.False(debug.talkPanel.activeSelf);
        }

        [Fact]
        public void LoaderReloadsTheBookAndSaysSoWhenTheFolderIsMissingWhichTheLogFileRecords()
        {
            var host = Game.Start();
            var loader = host.Find<AdvDynamicScenarioLoader>();
            host.Do<AdvDynamicScenarioLoader>(x => x.Reload());
            // A reload from the default folder must load more than one sheet and give a status
            // starting with OK, while pointing directoryName at a missing folder must leave Loaded
            // false.
            Assert.True(loader.Loaded);
            Assert.StartsWith("OK: ", loader.LastStatus);
            Assert.True(loader.LoadedSheetCount > 1);

            Set(loader, "directoryName", "NoSuchFolder");
            host.Do<AdvDynamicScenarioLoader>(x => x.Reload());
            Assert.False(loader.Loaded);
            Assert.StartsWith("フォルダがありません", loader.LastStatus);

            // Single asserts that exactly one Log_*.txt file exists. FileShare.ReadWrite lets the
            // file be read even while another handle still has it open for writing.
            string log = Directory.GetFiles(Path.Combine(host.Root, "Log"), "Log_*.txt").Single();
            string text;
            using (var s = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                text = new StreamReader(s).ReadToEnd();
            }
            Assert.Contains("Type : Warning", text);
            Assert.Contains("NoSuchFolder", text);
        }

        [Fact]
        public void AutoEnterPressesTheTitleStartWhenTicked()
        {
            var host = Game.Start();
            var auto = host.Find<AdvDebugAutoEnter>();
            // autoStartGame is set before the tool is enabled; after 1.5 seconds the tool must
            // report Entered and the title must be gone.
            Set(auto, "autoStartGame", true);
            auto.enabled = true;
            host.Type("wait 1.5");
            Assert.True(auto.Entered);
            Assert.False(host.IsOpen<Utage.UtageUguiTitle>());
        }

        [Theory]
        [InlineData(typeof(AdvDebugAutoEnter))]
        [InlineData(typeof(AdvDebugSkipTitle))]
        public void TitleGuardsKeepTheTitleHidden(System.Type tool)
        {
            var host = Game.Start();
            ((Behaviour)Object.FindFirstObjectByType(tool, FindObjectsInactive.Include)).enabled = true;
            host.Type("wait 0.5");
            host.Find<Utage.UtageUguiTitle>().Open();
            host.Type("wait 0.5");
            Assert.False(host.IsOpen<Utage.UtageUguiTitle>());
        }

        [Fact]
        public void ShuffleHookShufflesOnlyTheNextChoice()
        {
            var host = Game.Start();
            var selections = host.Find<AdvEngine>().SelectionManager;
            // The seed applies only to the next choice. The first run of ToolsShuffle is shuffled,
            // and the second comes out in its listed order. Sorting the characters of both strings
            // shows the shuffle kept the same four texts.
            host.Do<AdvSelectionShuffleHook>(x => x.RequestShuffleNextSeed(3));
            host.Do<AdvEngine>(x => x.JumpScenario("ToolsShuffle"));
            host.Wait(0.5f);
            string shuffled = string.Concat(selections.Selections.Select(s => s.Text));
            host.Do<AdvEngine>(x => x.JumpScenario("ToolsShuffle"));
            host.Wait(0.5f);
            string plain = string.Concat(selections.Selections.Select(s => s.Text));
            Assert.Equal("一二三四", plain);
            Assert.NotEqual(plain, shuffled);
            Assert.Equal(plain.OrderBy(c => c), shuffled.OrderBy(c => c));
        }

        [Fact]
        public void TheLive2DFreezeProbeBootsWithTheGame()
        {
            var host = Game.Start();
            Assert.NotNull(host.Find<GirlsClub.DebugTools.Live2DFreezeProbe>());
            // The probe must exist, and its static Log must hold a line starting with "probe
            // boot".
            Assert.Contains(GirlsClub.DebugTools.Live2DFreezeProbe.Log, l => l.StartsWith("probe boot"));
        }

        [Fact]
        public void FontPrewarmAddsTheTableTextToTheDefaultFontOnceTheTablesAreReady()
        {
            var host = Game.Start();
            host.Type("wait 1");
            var font = TMPro.TMP_Settings.defaultFontAsset;
            // The private m_Characters set of TMP_FontAsset is read by reflection to check the
            // character codes the default font holds after a one-second wait.
            var chars = (System.Collections.Generic.HashSet<uint>)typeof(TMPro.TMP_FontAsset)
                .GetField("m_Characters", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(font);
            Assert.Contains((uint)'よ', chars);
            Assert.Contains((uint)'A', chars);
        }
    }
}
