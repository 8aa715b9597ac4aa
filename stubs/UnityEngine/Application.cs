// Stand-in for Unity (UnityEngine): application paths and quitting.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Where the game keeps its files ($GAME_DATA_DIR, else a folder under the user's home), and Quit.
    /// </summary>
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "dorradex");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string dataPath => AppContext.BaseDirectory;
        public static bool isPlaying => true;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            PlayerPrefs.Save();
            Engine.QuitRequested = true;
        }
    }
}
