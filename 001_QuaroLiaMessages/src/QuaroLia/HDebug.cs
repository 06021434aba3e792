namespace QuaroLia
{
    using System;

    ///<summary>

        /// Logging for the race code that has no engine behind it
        ///
        ///</summary>
    public static class HDebug
    {
        public static void Log(string message)
        {
            Console.WriteLine(message);
        }
    }
}
