// Stand-in for UnityEngine.Debug: logging to the console and to Application.logMessageReceived (Application.cs).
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
        public static void Log(object message) => write(message, LogType.Log);
        public static void Log(object message, Object context) => write(message, LogType.Log);
        public static void LogWarning(object message) => write(message, LogType.Warning);
        public static void LogError(object message) => write(message, LogType.Error);
        public static void LogException(Exception exception) => write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace);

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
