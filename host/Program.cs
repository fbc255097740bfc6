// Starts the game: builds the scene at the repository's root and reads the typed commands from standard input.
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string root = args.Length > 0 ? args[0] : FindRoot();
            var host = GameHost.Start(root);
            Console.Write(host.Show());
            string line;
            while (!host.Quit && (line = Console.ReadLine()) != null)
            {
                string output = host.Run(line);
                if (output.Length > 0)
                {
                    Console.WriteLine(output.TrimEnd());
                }
            }
            return 0;
        }

        // The folder that holds DynamicScenario/, looked up from the working folder.
        static string FindRoot()
        {
            for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "DynamicScenario")))
                {
                    return dir.FullName;
                }
            }
            return Directory.GetCurrentDirectory();
        }
    }
}
