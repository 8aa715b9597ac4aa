// Stand-in for Unity (UnityEngine): the log, printed to stdout/stderr with its level.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Logging; lines are also kept in Engine.Logs.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Write("Log", message, false);
        public static void Log(object message, Object context) => Write("Log", message, false);
        public static void LogWarning(object message) => Write("Warning", message, false);
        public static void LogWarning(object message, Object context) => Write("Warning", message, false);
        public static void LogError(object message) => Write("Error", message, true);
        public static void LogError(object message, Object context) => Write("Error", message, true);
        public static void LogException(Exception exception) => Engine.LogException(exception);
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

        internal static void Write(string level, object message, bool error)
        {
            string line = level + ": " + message;
            Engine.Logs.Add(line);
            (error ? Console.Error : Console.Out).WriteLine(line);
        }
    }
}
