// Stand-in for Unity's UnityEngine.Debug: writes messages to the console and raises Application.logMessageReceivedThreaded.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// This is always false here, as in a non-development Unity player; Unity gives true in the
        /// editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;

        public static void Log(object message)
        {
            Write(LogType.Log, message, "");
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message, "");
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message, "");
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        static readonly object consoleLock = new object();

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (consoleLock)
            {
                Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
                if (stackTrace.Length > 0) Console.WriteLine(stackTrace);
            }
            Application.RaiseLogMessage(text, stackTrace, type);
        }
    }
}
