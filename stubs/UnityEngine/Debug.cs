// Stand-in for UnityEngine.Debug and Application: logging to the console and Application.logMessageReceived,
// the data folders (from the environment), quitting, and the player's settings.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public static class Debug
    {
        public static bool isDebugBuild => true;
        public static void Log(object message) => write(message, LogType.Log);
        public static void Log(object message, Object context) => write(message, LogType.Log);
        public static void LogFormat(string format, params object[] args) => write(string.Format(format, args), LogType.Log);
        public static void LogWarning(object message) => write(message, LogType.Warning);
        public static void LogWarning(object message, Object context) => write(message, LogType.Warning);
        public static void LogWarningFormat(string format, params object[] args) => write(string.Format(format, args), LogType.Warning);
        public static void LogError(object message) => write(message, LogType.Error);
        public static void LogError(object message, Object context) => write(message, LogType.Error);
        public static void LogErrorFormat(string format, params object[] args) => write(string.Format(format, args), LogType.Error);
        public static void LogException(Exception exception) => write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }

        static void write(object message, LogType type, string stack = null)
        {
            string text = message == null ? "Null" : message.ToString();
            if (stack == null) stack = Environment.StackTrace;
            TextWriter w = type == LogType.Log ? Console.Out : Console.Error;
            lock (w) w.WriteLine((type == LogType.Log ? "" : type + ": ") + text + (type == LogType.Exception ? "\n" + stack : ""));
            Application.raiselog(text, stack, type);
        }
    }
}
