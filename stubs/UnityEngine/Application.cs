// Stand-in for Unity's UnityEngine.Application and RuntimePlatform (plain: paths from the environment; see README).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        OSXDashboardPlayer = 4,
        LinuxPlayer = 13,
    }

    public static class Application
    {
        public static bool isEditor => false;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        // Env var GAME_DATA_PATH, default <cwd>/SaveData; the folder is created.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "SaveData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL: " + url);

        public static void Quit() { Engine.QuitRequested = true; }
    }
}
