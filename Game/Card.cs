/// <summary>
/// One level of one card as the content describes it: a car part, a driver or a boost. Every level
/// of a card is its own Card with the same GUID; what the player owns is kept in CardRecords.
/// </summary>
public class Card
{
    /// <summary>
    /// CarPart 0 and Driver 1 are the card types of the exported card data.
    /// </summary>
    public enum Type
    {
        CarPart                     = 0,
        Driver                      = 1,
        Boost                       = 2,
    }

    private string m_guid = string.Empty;
    private string m_name = string.Empty;
    private string m_tagName = string.Empty;
    private Type m_type;
    private int m_level;
    private int m_cardsToUpgrade;
    private Rarity m_rarity;
    private int m_coinsToUpgrade;
    private int m_series;

    public Card(string guid, string name, string tagName, Type type, int level, int cardsToUpgrade, Rarity rarity,
        int coinsToUpgrade, int series)
    {
        m_guid = guid;
        m_name = name;
        m_tagName = tagName;
        m_type = type;
        m_level = level;
        m_cardsToUpgrade = cardsToUpgrade;
        m_rarity = rarity;
        m_coinsToUpgrade = coinsToUpgrade;
        m_series = series;
    }

    public string GUID => m_guid;

    public string Name => m_name;

    public Type CardType => m_type;

    public int Level => m_level;

    /// <summary>
    /// Cards needed to go from this level to the next; 0 on the top level.
    /// </summary>
    public int CardsToUpgrade => m_cardsToUpgrade;

    public int CoinsToUpgrade => m_coinsToUpgrade;

    public Rarity Rarity => m_rarity;

    public int Series => m_series;

    public bool IsStarterCard => m_rarity == Rarity.Starter;

    /// <summary>
    /// Starter parts and drivers are the stock ones.
    /// </summary>
    public bool IsStock => IsStarterCard;

    /// <summary>
    /// The localised name of the kind of card, e.g. the part type of a component.
    /// </summary>
    public virtual string GetTypeName()
    {
        switch (m_type)
        {
            case Type.Driver:
                return ZalnoviaCore.Localise(LocalisationKeys.CAR_UPGRADE_TAB_DRIVER.ToString());
            case Type.Boost:
                return ZalnoviaCore.Localise(LocalisationKeys.CAR_UPGRADE_BOOST.ToString());
            default:
                return ZalnoviaCore.Localise(LocalisationKeys.CAR_UPGRADE_TAB_VEHICLE.ToString());
        }
    }
}
