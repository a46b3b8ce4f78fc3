// Stand-in for Unity's UnityEngine.Debug (not the engine): the log goes to the console.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(message + "", "", LogType.Log);
        public static void LogWarning(object message) => Write("Warning: " + message, "", LogType.Warning);
        public static void LogError(object message) => Write("Error: " + message, "", LogType.Error);
        public static void LogException(Exception exception) => Write("Exception: " + exception, exception.StackTrace, LogType.Exception);

        static void Write(string text, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception) Console.Error.WriteLine(text);
            else Console.WriteLine(text);
            Application.Report(text, stackTrace ?? "", type);
        }

        // Lines are drawn in the editor's scene view; there is no renderer here, so nothing is drawn.
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
    }
}
