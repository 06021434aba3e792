/// <summary>
/// Helpers on the car part sheet rows, which need the card manager for the part type.
/// </summary>
public static partial class CardExtensions
{
    /// <summary>
    /// The car part card of this sheet row (one level of one part); the row does not hold its part
    /// type, the card manager knows it by GUID.
    /// </summary>
    public static ComponentCard ToCard(this CarComponent component)
    {
        return new ComponentCard(component.Guid, component.Name, string.Empty, component.Level,
            component.CardsToUpgrade, component.RARITY, component.CoinsToUpgrade,
            Game.CardManager.GetComponentType(component.Guid), component.Reliability, component.Power,
            component.Aero, component.Grip, component.PitStopTime, component.Series);
    }
}
