// Stand-in for Unity's immediate-mode GUI: GUI, GUILayout, GUILayoutOption, Gizmos (plain: nothing drawn, texts recorded; see README).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        // Host API: texts of labels, buttons and fields drawn by the last frame's OnGUI.
        public static readonly List<string> Drawn = new List<string>();
        // Host API: button texts to "click": the next Button drawn with that text returns true once.
        public static readonly List<string> PendingClicks = new List<string>();

        static GUI() { Engine.OnReset += () => { Drawn.Clear(); PendingClicks.Clear(); color = Color.white; }; }

        public static Color color { get; set; } = Color.white;

        internal static bool Click(string text)
        {
            Drawn.Add(text);
            return PendingClicks.Remove(text);
        }
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Drawn.Add(text);
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Click(text);
        public static string TextField(string text, params GUILayoutOption[] options) { GUI.Drawn.Add(text); return text; }
        public static void Space(float pixels) { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
