using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Starts the game as `dotnet run --project host` does, in a folder of its own with the shipped DynamicScenario/.
    public static class Game
    {
        public static GameHost Start()
        {
            string root = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            string data = Path.Combine(RepoRoot(), "DynamicScenario");
            Directory.CreateSymbolicLink(Path.Combine(root, "DynamicScenario"), data);
            return GameHost.Start(root);
        }

        public static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Game.csproj")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        public static T Find<T>(this GameHost host) where T : Component
        {
            return UnityEngine.Object.FindFirstObjectByType<T>(FindObjectsInactive.Include);
        }

        public static Utage.AdvParamManager Param(this GameHost host)
        {
            return host.Find<Utage.AdvEngine>().Param;
        }

        // Runs the commands, each as typed at the host's prompt.
        public static string Type(this GameHost host, params string[] lines)
        {
            return string.Join("\n", lines.Select(host.Run));
        }

        public static bool IsOpen<T>(this GameHost host) where T : Component
        {
            var c = host.Find<T>();
            return c != null && c.gameObject.activeInHierarchy;
        }
    }
}
