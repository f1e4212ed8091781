// Stand-in for Unity's Screen, Cursor, QualitySettings, SystemInfo and Resources: settings held as data
// (a 1920x1080 screen by default, its size and mode kept in the player prefs); the system's real OS name; Resources finds no assets.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public enum CursorLockMode { None, Locked, Confined }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Screen
    {
        // Kept in the player prefs, as a standalone player keeps them for the next start.
        public static int width
        {
            get => PlayerPrefs.GetInt("Screenmanager Resolution Width", 1920);
            private set => PlayerPrefs.SetInt("Screenmanager Resolution Width", value);
        }

        public static int height
        {
            get => PlayerPrefs.GetInt("Screenmanager Resolution Height", 1080);
            private set => PlayerPrefs.SetInt("Screenmanager Resolution Height", value);
        }

        public static FullScreenMode fullScreenMode
        {
            get => (FullScreenMode)PlayerPrefs.GetInt("Screenmanager Fullscreen mode", (int)FullScreenMode.FullScreenWindow);
            set => PlayerPrefs.SetInt("Screenmanager Fullscreen mode", (int)value);
        }

        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        /// <summary>
        /// The new size and mode take effect at once here and are written to the prefs file, while
        /// Unity switches only when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static Texture2D texture { get; private set; }

        /// <summary>
        /// Only the texture is kept; the hotspot and mode are ignored and no system cursor changes,
        /// unlike Unity, which shows the new cursor.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Cursor.texture = texture;
    }

    public static class QualitySettings
    {
        static int level;

        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = index;
        public static int GetQualityLevel() => level;
    }

    public static class SystemInfo
    {
        public static string operatingSystem =>
            (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Windows " : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "Mac OS X " : "Linux ")
            + Environment.OSVersion.Version + (Environment.Is64BitOperatingSystem ? " 64bit" : "");
    }

    public static class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];
    }
}
