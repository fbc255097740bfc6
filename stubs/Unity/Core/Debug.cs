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

        public static bool isDebugBuild
        {
            get { return true; }
        }

        public static bool developerConsoleVisible { get; set; }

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

        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args));
        }

        public static void LogFormat(Object context, string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args));
        }

        public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args)
        {
            Write(logType, string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args));
        }

        public static void LogWarningFormat(Object context, string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args));
        }

        public static void LogErrorFormat(Object context, string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception == null ? "Null" : exception.GetType().Name + ": " + exception.Message, exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        public static void LogAssertion(object message)
        {
            Write(LogType.Assert, message);
        }

        public static void LogAssertion(object message, Object context)
        {
            Write(LogType.Assert, message);
        }

        public static void LogAssertionFormat(string format, params object[] args)
        {
            Write(LogType.Assert, string.Format(format, args));
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write(LogType.Assert, "Assertion failed");
            }
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write(LogType.Assert, message);
            }
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void Assert(bool condition, object message, Object context)
        {
            if (!condition)
            {
                Write(LogType.Assert, message);
            }
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void Assert(bool condition, Object context)
        {
            if (!condition)
            {
                Write(LogType.Assert, "Assertion failed");
            }
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void AssertFormat(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                Write(LogType.Assert, string.Format(format, args));
            }
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }

        public static void Break()
        {
        }

        public static void ClearDeveloperConsole()
        {
        }
    }
}
