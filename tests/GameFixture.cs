using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Starts the game as `dotnet run --project host` does, in a folder of its own with the shipped DynamicScenario/.
    public static class Game
    {
        // extraSheets: sheets of tests/Data/ added to the book, for scenario rows that only a test plays.
        public static GameHost Start(params string[] extraSheets)
        {
            // A fresh folder per start keeps each game's scenario copy apart. Nothing here deletes
            // it.
            string root = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
            string book = Path.Combine(root, "DynamicScenario");
            Directory.CreateDirectory(book);
            foreach (string file in Directory.GetFiles(Path.Combine(RepoRoot(), "DynamicScenario")))
            {
                File.Copy(file, Path.Combine(book, Path.GetFileName(file)));
            }
            foreach (string sheet in extraSheets)
            {
                // The sheet must exist as tests/Data/NAME.tsv. File.Copy throws if that name is
                // already used by a shipped file.
                File.Copy(Path.Combine(RepoRoot(), "tests", "Data", sheet + ".tsv"), Path.Combine(book, sheet + ".tsv"));
            }
            return GameHost.Start(root);
        }

        // A new game after the prologue was read: the skip question, Yes -> SLG main.
        public static GameHost StartAtSlgMain()
        {
            var host = Start();
            // The M2 read flag is set before the start click, and with it the start asks the skip
            // question.
            host.Param().SetParameterBoolean("ReadScenario[M2].SystemReadFlg", true);
            host.Type("click buttonStart", "wait 0.5", "click yes", "wait 1");
            return host;
        }

        public static string RepoRoot([CallerFilePath] string file = "")
        {
            // CallerFilePath is this file's path at build time. Two levels up from
            // tests/GameFixture.cs is the repo root, so this file has to stay directly under
            // tests/.
            return Path.GetDirectoryName(Path.GetDirectoryName(file));
        }

        public static T Find<T>(this GameHost host) where T : Component
        {
            // This searches the whole process, which is why the assembly turns test
            // parallelization off. With several objects of the type, which one comes back is not
            // fixed, so use Do when the active one matters.
            return UnityEngine.Object.FindFirstObjectByType<T>(FindObjectsInactive.Include);
        }

        public static Utage.AdvParamManager Param(this GameHost host)
        {
            return host.Find<Utage.AdvEngine>().Param;
        }

        // Runs the commands, each as typed at the host's prompt.
        public static string Type(this GameHost host, params string[] lines)
        {
            // The commands run in order, and their outputs are joined with newlines.
            return string.Join("\n", lines.Select(host.Run));
        }

        // A test's own call into the game (a scenario jump, a debug tool, a sound), on the active component of that type,
        // followed by a tenth of a second of play as a typed command is.
        public static void Do<T>(this GameHost host, Action<T> act) where T : Component
        {
            var all = UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            // The last active match wins, otherwise the first of all is used. First throws when no
            // object of T exists.
            act(all.LastOrDefault(c => c.gameObject.activeInHierarchy) ?? all.First());
            host.Wait(0.1f);
        }

        public static bool IsOpen<T>(this GameHost host) where T : Component
        {
            var c = host.Find<T>();
            // This uses active in hierarchy, so an object under a hidden parent counts as closed.
            return c != null && c.gameObject.activeInHierarchy;
        }
    }
}
