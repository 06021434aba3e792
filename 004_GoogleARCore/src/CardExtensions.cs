/// <summary>
/// Helpers on cards and on the sheet rows cards are made from.
/// </summary>
public static partial class CardExtensions
{
    /// <summary>
    /// The card's name split at its first space: "Alex Marlow" gives {"Alex", "Marlow"} and "Stock
    /// Front Wing" gives {"Stock", "Front Wing"}. A name without a space gives {name, ""}.
    /// </summary>
    public static string[] FirstLastNames(this Card card)
    {
        var name = card.Name ?? string.Empty;
        var space = name.IndexOf(' ');

        if (space < 0)
        {
            return new[] {name, string.Empty};
        }

        return new[] {name.Substring(0, space), name.Substring(space + 1)};
    }
}
