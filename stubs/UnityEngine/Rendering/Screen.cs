// Stand-in for Unity (UnityEngine): screen size, full-screen mode and quality settings kept as values; there is no window.
namespace UnityEngine
{
    /// <summary>
    /// Window modes, numbered as in Unity.
    /// </summary>
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        Windowed = 3
    }

    /// <summary>
    /// The screen: 1920x1080 full-screen window (the refresh rate is not kept) until SetResolution changes it or the engine is reset.
    /// </summary>
    public static class Screen
    {
        private static int w = 1920, h = 1080;
        private static FullScreenMode mode = FullScreenMode.FullScreenWindow;

        public static int width => w;

        public static int height => h;

        public static bool fullScreen
        {
            get => mode != FullScreenMode.Windowed;
            set
            {
                mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
            }
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            SetResolution(width, height, fullscreenMode, 0);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            w = width;
            h = height;
            mode = fullscreenMode;
        }

        internal static void Reset()
        {
            w = 1920;
            h = 1080;
            mode = FullScreenMode.FullScreenWindow;
        }
    }

    /// <summary>
    /// Quality level, anti-aliasing and vsync, kept until the engine is reset.
    /// </summary>
    public static class QualitySettings
    {
        private static int level = 5, aa = 2, vsync = 1;

        public static int antiAliasing
        {
            get => aa;
            set => aa = value;
        }

        public static int vSyncCount
        {
            get => vsync;
            set => vsync = value;
        }

        public static void SetQualityLevel(int index)
        {
            level = index;
        }

        internal static void Reset()
        {
            level = 5;
            aa = 2;
            vsync = 1;
        }
    }
}
