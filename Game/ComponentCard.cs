/// <summary>
/// One level of a car part card with its ratings.
/// </summary>
public partial class ComponentCard : Card
{
    /// <summary>
    /// The numbers are the "carPartType" the server sends in the content. Max is no part: it stands
    /// for "any part type" in CardManager's lookups.
    /// </summary>
    public enum CarpartType
    {
        /// <summary>
        /// Values 0 to 5 match those of CarComponentType, so a cast between the two enums keeps the
        /// part type.
        /// </summary>
        FrontWing                   = 0,
        RearWing                    = 1,
        Brakes                      = 2,
        Engine                      = 3,
        Suspension                  = 4,
        Gearbox                     = 5,
        /// <summary>
        /// Max sits one past Gearbox, so the range 0 to Max minus 1 covers all six real part types.
        /// </summary>
        Max                         = 6,
    }

    /// <summary>
    /// The part sheet row does not hold its type; CardExtensions.ToCard looks it up by GUID through
    /// Game.CardManager.GetComponentType and passes it in here.
    /// </summary>
    private CarpartType m_componentType;
    private int m_reliability;
    private int m_power;
    private int m_aero;
    private int m_grip;
    /// <summary>
    /// The only rating held as a float; ToStats passes it unchanged to ComponentData.PitStopTime.
    /// </summary>
    private float m_pitStopTime;

    /// <summary>
    /// The base always gets Type.CarPart, so CardType is CarPart whatever the part type.
    /// </summary>
    public ComponentCard(string guid, string name, string tagName, int level, int cardsToUpgrade, Rarity rarity,
        int coinsToUpgrade, CarpartType componentType, int reliability, int power, int aero, int grip,
        float pitStopTime, int series)
        : base(guid, name, tagName, Type.CarPart, level, cardsToUpgrade, rarity, coinsToUpgrade, series)
    {
        m_componentType = componentType;
        m_reliability = reliability;
        m_power = power;
        m_aero = aero;
        m_grip = grip;
        m_pitStopTime = pitStopTime;
    }

    public CarpartType ComponentType => m_componentType;

    public int Reliability => m_reliability;

    public int Power => m_power;

    public int Aero => m_aero;

    public int Grip => m_grip;

    /// <summary>
    /// Seconds this part adds to a pit stop.
    /// </summary>
    public float PitStopTime => m_pitStopTime;

    /// <summary>
    /// For example, a Brakes card gives the localised CAR_UPGRADE_BRAKES text. Max, or any value
    /// outside 0 to 5, falls through to Card.GetTypeName, which gives CAR_UPGRADE_TAB_VEHICLE for a
    /// CarPart.
    /// </summary>
    public override string GetTypeName()
    {
        switch (m_componentType)
        {
            case CarpartType.FrontWing:
                return ZalnoviaCore.Localise(LocalisationKeys.CAR_UPGRADE_FRONTWING.ToString());
            case CarpartType.RearWing:
                return ZalnoviaCore.Localise(LocalisationKeys.CAR_UPGRADE_REARWING.ToString());
            case CarpartType.Brakes:
                return ZalnoviaCore.Localise(LocalisationKeys.CAR_UPGRADE_BRAKES.ToString());
            case CarpartType.Engine:
                return ZalnoviaCore.Localise(LocalisationKeys.CAR_UPGRADE_ENGINE.ToString());
            case CarpartType.Suspension:
                return ZalnoviaCore.Localise(LocalisationKeys.CAR_UPGRADE_SUSPENSION.ToString());
            case CarpartType.Gearbox:
                return ZalnoviaCore.Localise(LocalisationKeys.CAR_UPGRADE_GEARBOX.ToString());
            default:
                return base.GetTypeName();
        }
    }
}
