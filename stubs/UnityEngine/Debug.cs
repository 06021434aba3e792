// Stand-in for Unity's engine (UnityEngine.Debug): log messages go to standard output, warnings
// and errors to standard error, whatever Console.Out has been redirected to (as Unity's log is).
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Debug
    {
        static readonly TextWriter s_out = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
        static readonly TextWriter s_error = new StreamWriter(Console.OpenStandardError()) { AutoFlush = true };

        public static void Log(object message)
        {
            s_out.WriteLine(message);
        }

        public static void Log(object message, Object context)
        {
            s_out.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            s_out.WriteLine(args.Length == 0 ? format : string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            s_error.WriteLine("Warning: " + message);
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
        }
    }
}
