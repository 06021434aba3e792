using System;

namespace ExtensionMethods
{
    public static class RaceTimeExtensionMethods
    {
        /// <summary>
        /// A lap time as minutes, seconds and thousandths, e.g. 01:23.456.
        /// </summary>
        public static string ToLapTimeString(this float seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(Math.Max(0f, seconds));
            return string.Format("{0:00}:{1:00}.{2:000}", (int)time.TotalMinutes, time.Seconds, time.Milliseconds);
        }

        /// <summary>
        /// A sector time as seconds and thousandths, e.g. 23.456.
        /// </summary>
        public static string ToSectorTimeString(this float seconds)
        {
            return Math.Max(0f, seconds).ToString("0.000");
        }

        /// <summary>
        /// A position with its ordinal suffix, e.g. 1st, 22nd.
        /// </summary>
        public static string ToOrdinal(this int number)
        {
            return number + number.OrdinalSuffix();
        }
    }
}
