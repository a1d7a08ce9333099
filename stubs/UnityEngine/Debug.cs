// Stand-in for Unity's engine API: UnityEngine.Debug. Messages go to standard error so that the
// host's screen output on standard output stays clean.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// This stub always gives false. Unity gives true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message)
        {
            Write("Log", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning", message);
        }

        public static void LogError(object message)
        {
            Write("Error", message);
        }

        public static void LogException(Exception exception)
        {
            Write("Exception", exception);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write("Log", string.Format(format, args));
        }

        public static void Assert(bool condition)
        {
            if (!condition) Write("Assert", "Assertion failed");
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition) Write("Assert", message);
        }

        private static void Write(string kind, object message)
        {
            Console.Error.WriteLine("[" + kind + "] " + (message == null ? "Null" : message.ToString()));
        }
    }
}
