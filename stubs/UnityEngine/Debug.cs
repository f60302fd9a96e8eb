// Stand-in for UnityEngine.Debug: each log is one line on the host's output and goes to
// Application.logMessageReceived handlers.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Where the host prints logs; standard output unless set.</summary>
        public static Action<LogType, string> output = (type, line) => Console.WriteLine(line);

        /// <summary>
        /// Always true here, while Unity gives true only in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { Write(LogType.Log, message); }

        /// <summary>
        /// The context object is ignored, as in every overload here that takes one.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }

        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }

        public static void LogWarning(object message) { Write(LogType.Warning, message); }

        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }

        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }

        public static void LogError(object message) { Write(LogType.Error, message); }

        public static void LogError(object message, Object context) { Write(LogType.Error, message); }

        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }

        public static void LogException(Exception exception)
        {
            string at = exception.StackTrace?.Split('\n')[0].Trim();
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + (at != null ? " (" + at + ")" : ""), exception.StackTrace);
        }

        public static void LogException(Exception exception, Object context) { LogException(exception); }

        static void Write(LogType type, object message, string stackTrace = "")
        {
            string text = message == null ? "Null" : message.ToString();
            output?.Invoke(type, "[" + type + "] " + text.Replace("\r", "").Replace("\n", " / "));
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }
}
