// Stand-in for Unity's engine (UnityEngine.Debug): log messages go to standard output, warnings
// and errors to standard error, whatever Console.Out has been redirected to (as Unity's log is);
// each message is also raised as Application.logMessageReceived.
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Debug
    {
        static readonly TextWriter s_out = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
        static readonly TextWriter s_error = new StreamWriter(Console.OpenStandardError()) { AutoFlush = true };

        /// <summary>
        /// The app runs as a development build.
        /// </summary>
        public static bool isDebugBuild
        {
            // This is always true in this stub; in Unity it is true only in the editor or in a
            // development build.
            get { return true; }
        }

        public static void Log(object message)
        {
            s_out.WriteLine(message);
            // The stack trace given to logMessageReceived is always empty here, while Unity passes
            // the caller's stack when stack traces are enabled for that log type.
            Application.Raise(message, null, LogType.Log);
        }

        public static void Log(object message, Object context)
        {
            // The context object is ignored here; Unity uses it to point the editor console at
            // that object.
            Log(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(args.Length == 0 ? format : string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            s_error.WriteLine("Warning: " + message);
            Application.Raise(message, null, LogType.Warning);
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            LogWarning(args.Length == 0 ? format : string.Format(format, args));
        }

        public static void LogError(object message)
        {
            s_error.WriteLine("Error: " + message);
            Application.Raise(message, null, LogType.Error);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(args.Length == 0 ? format : string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            s_error.WriteLine("Exception: " + exception);
            Application.Raise(exception.Message, exception.StackTrace, LogType.Exception);
        }
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void Raise(object message, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(message?.ToString(), stackTrace ?? string.Empty, type);
        }
    }
}
