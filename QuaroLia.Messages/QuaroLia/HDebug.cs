namespace QuaroLia
{
    using System;

    ///<summary>

        /// Logging for the race code that has no engine behind it
        ///
        ///</summary>
    public static class HDebug
    {
        /// <summary>
        /// Where the lines go; the console unless a binder (QuaroLiaNetStandardDLLBinder) hands them
        /// to the engine's log.
        /// </summary>
        public static Action<string> Output = Console.WriteLine;

        public static void Log(string message)
        {
            Output(message);
        }
    }
}
