// Stand-in for Unity's UnityEngine.Debug: logs to the console (errors to stderr) and raises Application.logMessageReceived.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Stand-in only (also StubRuntime.LogToConsole): write log messages to the console (default true).
        /// Application.logMessageReceived is raised and StubRuntime.Logs filled either way.</summary>
        public static bool writeToConsole = true;

        private static void Write(LogType type, object message, Exception exception = null)
        {
            string text = message == null ? "Null" : message.ToString();
            string stack = exception != null ? (exception.StackTrace ?? "") : "";
            if (writeToConsole)
            {
                string line = (type == LogType.Log ? "" : "[" + type + "] ") + text;
                if (type == LogType.Log)
                {
                    Console.Out.WriteLine(line);
                }
                else
                {
                    Console.Error.WriteLine(line);
                    if (exception != null && stack.Length > 0)
                    {
                        Console.Error.WriteLine(stack);
                    }
                }
            }
            StubRuntime.RecordLog(type, text);
            Application.RaiseLog(text, stack, type);
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        /// <summary>
        /// Drops the context object, as the other context overloads do; Unity uses it to link the
        /// message to that object in the Editor.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception == null ? "Null" : exception.GetType().Name + ": " + exception.Message, exception);
        }
    }
}
