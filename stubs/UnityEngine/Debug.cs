// Stand-in for Unity's UnityEngine.Debug (plain: logs to the console; see README).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        // Unity: true in development builds. The stand-in is a release build unless the host sets it.
        public static bool isDebugBuild { get; set; }

        public static void Log(object message) => Console.Out.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.Out.WriteLine("[Warning] " + Text(message));
        public static void LogError(object message) => Console.Out.WriteLine("[Error] " + Text(message));
        public static void LogException(Exception exception) => Console.Out.WriteLine("[Exception] " + exception);

        // Drawing is not shown by the stand-in.
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        static string Text(object message) => message == null ? "Null" : message.ToString();
    }
}
