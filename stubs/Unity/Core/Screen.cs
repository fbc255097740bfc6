// Stand-in for Unity's UnityEngine.Screen: a fixed 1920x1080 screen whose resolution settings are stored.
using System;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3,
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;

        public double value
        {
            get { return denominator == 0 ? 0 : (double)numerator / denominator; }
        }
    }

    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }

        public RefreshRate refreshRateRatio { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static class Screen
    {
        private static int s_Width = 1920;
        private static int s_Height = 1080;

        public static int width
        {
            get { return s_Width; }
        }

        public static int height
        {
            get { return s_Height; }
        }

        public static float dpi
        {
            get { return 96f; }
        }

        public static bool fullScreen { get; set; } = true;

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static int sleepTimeout { get; set; }

        public static bool autorotateToPortrait { get; set; }

        public static bool autorotateToPortraitUpsideDown { get; set; }

        public static bool autorotateToLandscapeLeft { get; set; } = true;

        public static bool autorotateToLandscapeRight { get; set; } = true;

        public static Rect safeArea
        {
            get { return new Rect(0, 0, s_Width, s_Height); }
        }

        public static Resolution currentResolution
        {
            get { return MakeResolution(s_Width, s_Height); }
        }

        public static Resolution[] resolutions
        {
            get
            {
                return new[]
                {
                    MakeResolution(1280, 720),
                    MakeResolution(1600, 900),
                    MakeResolution(1920, 1080),
                };
            }
        }

        private static Resolution MakeResolution(int w, int h)
        {
            Resolution r = new Resolution();
            r.width = w;
            r.height = h;
            r.refreshRate = 60;
            r.refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 };
            return r;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            SetResolution(width, height, fullscreen);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            s_Width = width;
            s_Height = height;
            fullScreenMode = fullscreenMode;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            SetResolution(width, height, fullscreenMode);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate)
        {
            SetResolution(width, height, fullscreenMode);
        }

        internal static void ResetDefaults()
        {
            s_Width = 1920;
            s_Height = 1080;
            fullScreen = true;
            fullScreenMode = FullScreenMode.FullScreenWindow;
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return "stub-device"; }
        }

        public static string deviceName
        {
            get { return "stub"; }
        }

        public static string deviceModel
        {
            get { return "stub"; }
        }

        public static string operatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }

        public static int systemMemorySize
        {
            get { return 8192; }
        }

        public static int graphicsMemorySize
        {
            get { return 2048; }
        }

        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        public static bool supportsComputeShaders
        {
            get { return false; }
        }
    }

    public class Display
    {
        private static readonly Display s_Main = new Display();

        public static Display main
        {
            get { return s_Main; }
        }

        public static Display[] displays
        {
            get { return new[] { s_Main }; }
        }

        public int systemWidth
        {
            get { return 1920; }
        }

        public int systemHeight
        {
            get { return 1080; }
        }

        public int renderingWidth
        {
            get { return Screen.width; }
        }

        public int renderingHeight
        {
            get { return Screen.height; }
        }

        public bool active
        {
            get { return true; }
        }

        public void Activate()
        {
        }

        public void SetRenderingResolution(int w, int h)
        {
        }
    }
}
