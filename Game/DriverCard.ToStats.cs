/// <summary>
/// The driver card's stats as the race takes them (QuaroLia.CarStats' DriverData).
/// </summary>
public partial class DriverCard
{
    public QuaroLia.DriverData ToStats()
    {
        return new QuaroLia.DriverData
        {
            Overtaking = Overtaking,
            Blocking = Blocking,
            Smoothness = Smoothness,
            FuelUse = FuelUse,
            TyreUse = TyreUse,
            WetnessAbility = WetnessAbility
        };
    }
}
