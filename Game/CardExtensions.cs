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

    /// <summary>
    /// The driver card of this sheet row (one level of one driver).
    /// </summary>
    public static DriverCard ToCard(this DriversData driver)
    {
        return new DriverCard(driver.Guid, driver.Name, driver.Tagname, driver.Level, driver.Cardstoupgrade,
            driver.RARITY, driver.Coinstoupgrade, driver.Icon, driver.Overtaking, driver.Blocking, driver.Smoothness,
            driver.Fueluse, driver.Tyreuse, driver.Wetweatherability, driver.Series);
    }
}
