// Stand-in for Unity's UnityEngine.Application: paths settable by the host, Quit recorded in StubRuntime.QuitRequested, log events.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        WebGLPlayer = 17,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_DataPath;
        private static string s_PersistentDataPath;

        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        public static event Action quitting;

        /// <summary>Settable (stand-in only): the host points it at the game's Assets folder.</summary>
        public static string dataPath
        {
            get { return s_DataPath ?? Path.Combine(Directory.GetCurrentDirectory(), "Assets"); }
            set { s_DataPath = value; }
        }

        /// <summary>Settable (stand-in only): where saves and logs go.</summary>
        public static string persistentDataPath
        {
            get { return s_PersistentDataPath ?? Path.Combine(Path.GetTempPath(), "UnityStub", "persistent"); }
            set { s_PersistentDataPath = value; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isFocused { get; set; } = true;

        /// <summary>
        /// Settable here, whereas in Unity platform is read-only and reports the platform the
        /// player is running on.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;

        public static string version { get; set; } = "1.0";

        public static string unityVersion
        {
            get { return "2022.3.0f1"; }
        }

        public static string productName { get; set; } = "Game";

        public static void Quit()
        {
            Quit(0);
        }

        /// <summary>
        /// Ignores exitCode and does not end the process: it only sets StubRuntime.QuitRequested
        /// and raises quitting, whereas Unity's Quit shuts the player down.
        /// </summary>
        public static void Quit(int exitCode)
        {
            StubRuntime.QuitRequested = true;
            quitting?.Invoke();
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        internal static void ResetState()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
            quitting = null;
            isFocused = true;
        }
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }
}
