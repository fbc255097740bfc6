// Stand-in for Unity's UnityEngine.Application: paths settable by the host, Quit recorded in StubRuntime.QuitRequested, log events.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20,
        PS4 = 25,
        XboxOne = 27,
        tvOS = 31,
        Switch = 32,
        Lumin = 33,
        Stadia = 34,
        CloudRendering = 35,
        GameCoreXboxSeries = 36,
        GameCoreXboxOne = 37,
        PS5 = 38,
        EmbeddedLinuxArm64 = 39,
        EmbeddedLinuxArm32 = 40,
        EmbeddedLinuxX64 = 41,
        EmbeddedLinuxX86 = 42,
        LinuxServer = 43,
        WindowsServer = 44,
        OSXServer = 45,
    }

    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42,
        Hungarian = 18,
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public enum ApplicationInstallMode
    {
        Unknown = 0,
        Store = 1,
        DeveloperBuild = 2,
        Adhoc = 3,
        Enterprise = 4,
        Editor = 5,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_DataPath;
        private static string s_PersistentDataPath;

        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        public static event Action quitting;

        public static event Func<bool> wantsToQuit;

        public static event Action<bool> focusChanged;

        public static event Action lowMemory;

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

        public static string streamingAssetsPath
        {
            get { return Path.Combine(dataPath, "StreamingAssets"); }
        }

        public static string temporaryCachePath
        {
            get { return Path.Combine(Path.GetTempPath(), "UnityStub", "cache"); }
        }

        public static string consoleLogPath
        {
            get { return ""; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isBatchMode
        {
            get { return true; }
        }

        public static bool isFocused { get; set; } = true;

        public static bool isMobilePlatform
        {
            get { return false; }
        }

        public static bool isConsolePlatform
        {
            get { return false; }
        }

        public static bool runInBackground { get; set; } = true;

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.Japanese;

        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.NotReachable; }
        }

        public static ApplicationInstallMode installMode
        {
            get { return ApplicationInstallMode.Unknown; }
        }

        public static string version { get; set; } = "1.0";

        public static string unityVersion
        {
            get { return "2022.3.0f1"; }
        }

        public static string productName { get; set; } = "Game";

        public static string companyName { get; set; } = "Company";

        public static string identifier { get; set; } = "com.company.game";

        public static string buildGUID
        {
            get { return "00000000000000000000000000000000"; }
        }

        public static string absoluteURL
        {
            get { return ""; }
        }

        public static bool genuine
        {
            get { return true; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static void Quit()
        {
            Quit(0);
        }

        public static void Quit(int exitCode)
        {
            StubRuntime.QuitRequested = true;
            quitting?.Invoke();
        }

        public static void OpenURL(string url)
        {
        }

        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return true;
        }

        public static bool CanStreamedLevelBeLoaded(int levelIndex)
        {
            return true;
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
            wantsToQuit = null;
            focusChanged = null;
            lowMemory = null;
            targetFrameRate = -1;
            isFocused = true;
        }
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4,
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public enum LogOption
    {
        None = 0,
        NoStacktrace = 1,
    }
}
