/// <summary>
/// The car part card's stats as the race takes them (QuaroLia.CarStats' ComponentData).
/// </summary>
public partial class ComponentCard
{
    public QuaroLia.ComponentData ToStats()
    {
        return new QuaroLia.ComponentData
        {
            Power = Power,
            Aero = Aero,
            Grip = Grip,
            Reliability = Reliability,
            PitStopTime = PitStopTime
        };
    }
}
