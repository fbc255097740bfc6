// Stand-in for Unity's UnityEngine.Screen: a fixed 1920x1080 screen whose resolution settings are stored.
using System;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        /// <summary>
        /// Unity also has MaximizedWindow = 2, which this stub leaves out.
        /// </summary>
        Windowed = 3,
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

        public static bool fullScreen { get; set; } = true;

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The new size applies at once here, while Unity switches resolution only when the
            // current frame ends.
            s_Width = width;
            s_Height = height;
            fullScreenMode = fullscreenMode;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }

        internal static void ResetDefaults()
        {
            s_Width = 1920;
            s_Height = 1080;
            fullScreen = true;
            fullScreenMode = FullScreenMode.FullScreenWindow;
        }
    }

    public class Display
    {
        private static readonly Display s_Main = new Display();

        public static Display main
        {
            get { return s_Main; }
        }

        public int systemWidth
        {
            get { return 1920; }
        }

        public int systemHeight
        {
            get { return 1080; }
        }
    }
}
