// Stand-in of the engine's log: messages to standard output, warnings too, errors and exceptions to standard error.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        static void Write(LogType type, object message)
        {
            string text = message is Exception e ? e.ToString() : message?.ToString() ?? "Null";
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            {
                Console.Error.WriteLine(text);
            }
            else
            {
                Console.WriteLine(type == LogType.Warning ? "Warning: " + text : text);
            }
            Application.RaiseLog(text, type == LogType.Exception ? message.ToString() : "", type);
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() => Environment.StackTrace;
    }
}
