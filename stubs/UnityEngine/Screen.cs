// Stand-in for Unity's UnityEngine.Screen, Resolution, Display, QualitySettings and Cursor (plain: a simulated 1920x1080 screen; see README).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        static int s_width = 1920;
        static int s_height = 1080;
        static bool s_fullScreen = true;
        static readonly Resolution[] s_resolutions =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
        };

        static Screen() { Engine.OnReset += () => { s_width = 1920; s_height = 1080; s_fullScreen = true; }; }

        public static int width => s_width;
        public static int height => s_height;
        public static bool fullScreen { get => s_fullScreen; set => s_fullScreen = value; }
        public static Resolution[] resolutions => (Resolution[])s_resolutions.Clone();

        /// <summary>
        /// The new size takes effect at once here, while Unity applies a resolution change only
        /// after the current frame finishes.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            if (width <= 0 || height <= 0) return;
            s_width = width;
            s_height = height;
            s_fullScreen = fullscreen;
        }
    }

    public class Display
    {
        public static Display[] displays = { new Display() };

        public bool active { get; private set; } = true;
        /// <summary>
        /// These are fixed values, unlike Unity, which reports the monitor's native resolution.
        /// </summary>
        public int systemWidth => 1920;
        public int systemHeight => 1080;

        public void Activate() { active = true; }
    }

    public static class QualitySettings
    {
        static int s_level = 5;
        static QualitySettings() { Engine.OnReset += () => s_level = 5; }
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int GetQualityLevel() => s_level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_level = Mathf.Clamp(index, 0, names.Length - 1); }
    }

    public static class Cursor
    {
        static Cursor() { Engine.OnReset += () => visible = true; }
        public static bool visible { get; set; } = true;
    }
}
