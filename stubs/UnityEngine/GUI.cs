// Stand-in for Unity's immediate-mode GUI: GUI, GUILayout, GUILayoutOption, Gizmos (plain: nothing drawn, texts recorded; see README).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        // Host API: texts of labels, buttons and fields drawn since the host last cleared the list.
        public static readonly List<string> Drawn = new List<string>();
        // Host API: button texts to "click": the next Button drawn with that text returns true once.
        public static readonly List<string> PendingClicks = new List<string>();

        static GUI() { Engine.OnReset += () => { Drawn.Clear(); PendingClicks.Clear(); color = backgroundColor = contentColor = Color.white; enabled = true; }; }

        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;

        public static void Label(Rect position, string text) => Drawn.Add(text);
        public static void Box(Rect position, string text) => Drawn.Add(text);
        public static bool Button(Rect position, string text) => Click(text);
        public static string TextField(Rect position, string text) { Drawn.Add(text); return text; }

        internal static bool Click(string text)
        {
            Drawn.Add(text);
            return PendingClicks.Remove(text);
        }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string m_kind;
        internal readonly float m_value;
        internal GUILayoutOption(string kind, float value) { m_kind = kind; m_value = value; }
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Drawn.Add(text);
        public static void Box(string text, params GUILayoutOption[] options) => GUI.Drawn.Add(text);
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Click(text);
        public static string TextField(string text, params GUILayoutOption[] options) { GUI.Drawn.Add(text); return text; }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { GUI.Drawn.Add(text); return value; }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption("Width", width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption("Height", height);
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
