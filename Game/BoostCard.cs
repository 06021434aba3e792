/// <summary>
/// A Card of type Boost that stores a localisation key, an icon and eight integer tier values, all
/// set once in the constructor and exposed only through read-only getters.
/// </summary>
public class BoostCard : Card
{
	private int m_overtakeTier;

	private int m_blockTier;

	private int m_gripTier;

	private int m_speedTier;

	private int m_cornersTier;

	private int m_wetnessTier;

	private int m_tyreUseTier;

	private int m_fuelUseTier;

	private string m_localisedNameKey = string.Empty;

	private string m_icon = string.Empty;

	/// <summary>
	/// Game.Localise is called only when a key is present; a null or empty key gives an empty name
	/// without a lookup.
	/// </summary>
	public string LocalisedName => (!string.IsNullOrEmpty(m_localisedNameKey)) ? Game.Localise(m_localisedNameKey) : string.Empty;

	public string Icon => m_icon;

	public int OvertakeTier => m_overtakeTier;

	public int BlockTier => m_blockTier;

	public int GripTier => m_gripTier;

	public int SpeedTier => m_speedTier;

	public int CornersTier => m_cornersTier;

	public int WetnessTier => m_wetnessTier;

	public int TyreUseTier => m_tyreUseTier;

	public int FuelUseTier => m_fuelUseTier;

	/// <summary>
	/// Only guid and name reach the base from the caller; the other base arguments are fixed,
	/// including Type.Boost and Rarity.COMMON.
	/// </summary>
	public BoostCard(string guid, string name, string localisedNameKey, string icon, int overtakeTier, int blockTier, int gripTier, int speedTier, int cornersTier, int wetnessTier, int tyreUseTier, int fuelUseTier)
		: base(guid, name, string.Empty, Type.Boost, 1, 0, Rarity.COMMON, 0, 0)
	{
		m_localisedNameKey = localisedNameKey;
		m_icon = icon;
		// Tiers are stored with no range check, so any int passes unchanged to its getter.
		m_overtakeTier = overtakeTier;
		m_blockTier = blockTier;
		m_gripTier = gripTier;
		m_speedTier = speedTier;
		m_cornersTier = cornersTier;
		m_wetnessTier = wetnessTier;
		m_tyreUseTier = tyreUseTier;
		m_fuelUseTier = fuelUseTier;
	}
}
