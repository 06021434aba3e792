/// <summary>
/// One level of a driver card with the driver's ratings.
/// </summary>
public partial class DriverCard : Card
{
    private string m_icon = string.Empty;
    private int m_overtaking;
    private int m_blocking;
    private int m_smoothness;
    private int m_fuelUse;
    private int m_tyreUse;
    private int m_wetnessAbility;

    public DriverCard(string guid, string name, string tagName, int level, int cardsToUpgrade, Rarity rarity,
        int coinsToUpgrade, string icon, int overtaking, int blocking, int smoothness, int fuelUse, int tyreUse,
        int wetnessAbility, int series)
        : base(guid, name, tagName, Type.Driver, level, cardsToUpgrade, rarity, coinsToUpgrade, series)
    {
        m_icon = icon;
        m_overtaking = overtaking;
        m_blocking = blocking;
        m_smoothness = smoothness;
        m_fuelUse = fuelUse;
        m_tyreUse = tyreUse;
        m_wetnessAbility = wetnessAbility;
    }

    /// <summary>
    /// Resource path of the driver's portrait.
    /// </summary>
    public string Icon => m_icon;

    public int Overtaking => m_overtaking;

    public int Blocking => m_blocking;

    public int Smoothness => m_smoothness;

    public int FuelUse => m_fuelUse;

    public int TyreUse => m_tyreUse;

    public int WetnessAbility => m_wetnessAbility;

    /// <summary>
    /// The raw sum of the six ratings, as CarLoadout.PowerLevel sums the parts' ratings.
    /// </summary>
    public int PowerLevel => m_overtaking + m_blocking + m_smoothness + m_fuelUse + m_tyreUse + m_wetnessAbility;

    /// <summary>
    /// The debug Max/Min drivers (ClientTrack) are the only Legendary ones; they are not shown in
    /// the driver lists and their stats are not compared.
    /// </summary>
    public bool IsTestDriver => Rarity == Rarity.Legendary;

    /// <summary>
    /// The first name's initial and the rest of the name, e.g. "Alex Marlow" gives "A. Marlow"; a
    /// name without a space is kept whole.
    /// </summary>
    public string ShortFirstLongLastName
    {
        get
        {
            var names = this.FirstLastNames();

            if (names[0].Length == 0 || names[1].Length == 0)
            {
                return Name;
            }

            return names[0][0] + ". " + names[1];
        }
    }
}
