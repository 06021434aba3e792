using System;
using System.Globalization;

public static class TimeUtils
{
    /// <summary>
    /// Parses the ISO 8601 form JavaScript's Date.toISOString writes (e.g.
    /// "2018-05-01T12:30:00.000Z") into a UTC DateTime.
    /// </summary>
    public static DateTime ParseJavaScriptISODateTimeString(string value)
    {
        return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
    }
}
