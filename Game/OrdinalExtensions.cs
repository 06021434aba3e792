/// <summary>
/// English ordinal suffixes for positions.
/// </summary>
public static class OrdinalExtensions
{
    /// <summary>
    /// st, nd, rd or th: 1st, 2nd, 3rd, 4th, 11th, 12th, 13th, 21st...
    /// </summary>
    public static string OrdinalSuffix(this int number)
    {
        int lastTwo = number % 100;
        if (lastTwo >= 11 && lastTwo <= 13)
        {
            return "th";
        }
        switch (number % 10)
        {
            case 1:
                return "st";
            case 2:
                return "nd";
            case 3:
                return "rd";
            default:
                return "th";
        }
    }
}
