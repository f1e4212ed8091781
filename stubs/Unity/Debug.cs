// Stand-in for Unity's UnityEngine.Debug: each line goes to Application.logMessageReceived and EngineHost.LogWriter.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        public static void Log(object message, Object context = null)
        {
            Write(message, LogType.Log, "");
        }

        public static void LogWarning(object message, Object context = null)
        {
            Write(message, LogType.Warning, "");
        }

        public static void LogError(object message, Object context = null)
        {
            Write(message, LogType.Error, "");
        }

        public static void LogException(Exception exception, Object context = null)
        {
            Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? "");
        }

        /// <summary>
        /// Log, LogWarning and LogError pass an empty stack trace on to
        /// Application.logMessageReceived, where Unity by default passes the calling stack.
        /// </summary>
        static void Write(object message, LogType type, string stackTrace)
        {
            string text = message?.ToString() ?? "Null";
            EngineHost.LogWriter?.WriteLine(type == LogType.Log ? text : type + ": " + text + (stackTrace.Length > 0 ? Environment.NewLine + stackTrace : ""));
            Application.Raise(text, stackTrace, type);
        }
    }
}
