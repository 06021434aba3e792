/*
 * Builds and serves the catalogue of cards. Raw per-slot data lists for car parts, drivers and
 * boosts are filled either from the inspector libraries by Initialise_Data or from a server reply
 * in the server partial. SetupCards then turns each row into a Card kept in m_cards, in a per-type
 * list and, for some level-1 rows, in a rarity pool used for prize draws. Cards for different
 * levels of one part share a guid, so lookups match on guid and level together. GetType,
 * GetComponentType and GetDefaults read the raw data lists rather than the built cards. The data
 * must be loaded before SetupCards, because SetupCards only clears and rebuilds the card lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Card manager.
/// 
/// Handles Cards and card records.
/// 
/// </summary>
public partial class CardManager : MonoBehaviour {
    /// <summary>
    /// Level given to a newly created card record, and the default server level for parts and
    /// drivers before the +1 shift. UnlockItem raises any record still at this level to
    /// k_defaultBoostLevel.
    /// </summary>
    private const int k_defaultCardLevel = 0;
    /// <summary>
    /// Level that UnlockItem gives to unlocked records, and the fixed level for every boost record.
    /// GetBoostCard always looks boosts up at level 1.
    /// </summary>
    private const int k_defaultBoostLevel = 1;

    /// <summary>
    /// Each library's dataArray rows are copied into the matching m_*Data list by Initialise_Data.
    /// The properties near the end return the libraries unchanged.
    /// </summary>
    [Header("Components")]
    [SerializeField]
    private CarComponentList m_frontWingLibrary;
    [SerializeField]
    private CarComponentList m_rearWingLibrary;
    [SerializeField]
    private CarComponentList m_suspensionLibrary;
    [SerializeField]
    private CarComponentList m_brakeLibrary;
    [SerializeField]
    private CarComponentList m_engineLibrary;
    [SerializeField]
    private CarComponentList m_gearboxLibrary;

    [Header("Drivers")]
    [SerializeField]
    private Drivers m_driverLibrary;

    /// <summary>
    /// m_boostlibrary feeds m_boostData in Initialise_Data. Each BoostTierEffects maps a tier
    /// number to a fractional modifier for one stat, and the matching properties at the end expose
    /// it read-only.
    /// </summary>
    [Header("Boosts")]
    [SerializeField]
    private Boosts m_boostlibrary;
    [SerializeField]
    private BoostTierEffects m_overtake;
    [SerializeField]
    private BoostTierEffects m_block;
    [SerializeField]
    private BoostTierEffects m_grip;
    [SerializeField]
    private BoostTierEffects m_speed;
    [SerializeField]
    private BoostTierEffects m_corners;
    [SerializeField]
    private BoostTierEffects m_wetness;
    [SerializeField]
    private BoostTierEffects m_tyreUse;
    [SerializeField]
    private BoostTierEffects m_fuelUse;

    //all cards we have available
    private List<Card> m_cards = new List<Card>();

    /// <summary>
    /// Holds every component card, one entry per guid and level. The three pools below take only
    /// level-1 rows with a positive cardsToUpgrade, split by rarity, and GetRandomPrizeCard draws
    /// from them.
    /// </summary>
    private List<ComponentCard> m_components = new List<ComponentCard>(); // Cards whose Type is Component
    private List<ComponentCard> m_commonComponents = new List<ComponentCard>();
    private List<ComponentCard> m_rareComponents = new List<ComponentCard>();
    private List<ComponentCard> m_epicComponents = new List<ComponentCard>();

    /// <summary>
    /// Holds every driver card per guid and level. The rarity pools below take every level-1
    /// driver, with no cardsToUpgrade condition, unlike the component pools.
    /// </summary>
    private List<DriverCard> m_drivers = new List<DriverCard>(); // Cards whose Type is Driver
    private List<DriverCard> m_commonDrivers = new List<DriverCard>();
    private List<DriverCard> m_rareDrivers = new List<DriverCard>();
    private List<DriverCard> m_epicDrivers = new List<DriverCard>();

    /// <summary>
    /// Boosts get no rarity pools. GetRandomPrizeCard draws from this whole list whatever rarity it
    /// is asked for.
    /// </summary>
    private List<BoostCard> m_boosts = new List<BoostCard>(); // Cards whose Type is Boost


    // Component Data
    private List<CarComponent> m_frontwingData = new List<CarComponent>();
    /// <summary>
    /// Like m_frontwingData above, each per-slot list holds one raw row per guid and level. GetType
    /// and GetComponentType identify a guid by the first list that contains it.
    /// </summary>
    private List<CarComponent> m_rearWingData = new List<CarComponent>();
    private List<CarComponent> m_suspensionData = new List<CarComponent>();
    private List<CarComponent> m_brakeData = new List<CarComponent>();
    private List<CarComponent> m_engineData = new List<CarComponent>();
    private List<CarComponent> m_gearboxData = new List<CarComponent>();

    // Driver Data
    private List<DriversData> m_driverData = new List<DriversData>();

    // Boost Data
    private List<BoostsData> m_boostData = new List<BoostsData>();


    /// <summary>
    /// Stays true until SetDeckFromServer finishes. While it is true, AddNewCardRecord creates
    /// records without raising UI notifications, so the first deck load does not flag every owned
    /// card as new.
    /// </summary>
    private bool m_isInitialRecordLoad = true;
    /// <summary>
    /// Player-owned records, at most one per guid. ClearCards and ClearData leave it alone; only
    /// ResetCardRecords removes entries.
    /// </summary>
    private Dictionary<string, CardRecord> m_cardRecords = new Dictionary<string, CardRecord>();

    // ============================================================================================

    private void Awake() {
        // Creates the network interface in the server partial, which the upgrade and debug-add
        // coroutines use.
        Awake_Server();
    }


    public void Initialise() {
        // Only copies the inspector libraries into the data lists. SetupCards must still run to
        // build Card objects, and a second call without ClearData appends every row again.
        Initialise_Data();
    }

    /// <summary>
    /// Builds a plain Card from raw values. The guid is checked before the constructor runs, and
    /// the Card overload below checks it again before storing.
    /// </summary>
    private void SetupCard(string guid, string name, string tagName, Card.Type type, int level, int cardsToUpgrade,
        Rarity rarity, int coinsToUpgrade, int series) {
        if (string.IsNullOrEmpty(guid)) {
            Debug.LogError("[CardManager] - card guid is null or empty!");
            return;
        }

        SetupCard(new Card(guid, name, tagName, type, level, cardsToUpgrade, rarity, coinsToUpgrade, series));
    }

    /// <summary>
    /// Last step of every typed setup method: it registers the card in m_cards, which backs
    /// DoesCardExist and GetCard. Duplicate guid and level pairs are not rejected, so GetCard
    /// returns whichever was added first.
    /// </summary>
    private void SetupCard(Card card) {
        if (card == null) {
            Debug.LogError("[CardManager] - Card is null!");
            return;
        }

        var guid = card.GUID;

        if (string.IsNullOrEmpty(guid)) {
            Debug.LogError("[CardManager] - card guid is null or empty!");
            return;
        }

        //cache all available cards
        m_cards.Add(card);
    }

    /// <summary>
    /// Rebuilds every Card from the current data lists. It clears the card lists, then builds the
    /// six part slots, then drivers, then boosts. m_cardRecords is not touched, so owned records
    /// survive a rebuild.
    /// </summary>
    public void SetupCards() {
        //client is either being updated with new cards, or the first time the user has opened the app, so clear any data
        //cached from before
        ClearCards();

        // Every part slot goes through the same helper. The helper works out each row's slot type
        // from its guid rather than from which list is passed in.
        SetupComponentCards(m_frontwingData);
        SetupComponentCards(m_rearWingData);
        SetupComponentCards(m_suspensionData);
        SetupComponentCards(m_brakeData);
        SetupComponentCards(m_engineData);
        SetupComponentCards(m_gearboxData);

        // Each DriversData row is one level of one driver. The tag name was already built by the
        // server parser and is passed through unchanged.
        for (var i = 0; i < m_driverData.Count; i++) {
            var data = m_driverData[i];
            var guid = data.Guid;
            var name = data.Name;
            var tagName = data.Tagname;
            var level = data.Level;
            var cardsToUpgrade = data.Cardstoupgrade;
            var rarity = (Rarity) data.RARITY;
            var coinsToUpgrade = data.Coinstoupgrade;
            var icon = data.Icon;
            var overtaking = data.Overtaking;
            var blocking = data.Blocking;
            var smoothness = data.Smoothness;
            var fuelUse = data.Fueluse;
            var tyreUse = data.Tyreuse;
            var wetnessAbility = data.Wetweatherability;
            var series = data.Series;

            //set up driver cards
            SetupDriverCard(guid, name, tagName, level, cardsToUpgrade, rarity, coinsToUpgrade, icon, overtaking,
                blocking,
                smoothness, fuelUse, tyreUse, wetnessAbility, series);
        }

        // Boost rows carry no level, upgrade cost or rarity. They hold only an internal name, a
        // localisation key, an icon and eight tier numbers.
        for (var i = 0; i < m_boostData.Count; i++) {
            var data = m_boostData[i];
            var guid = data.Guid;
            var boostsName = data.Internalname;
            var nameLocalisationKey = data.Namelocalisationkey;
            var icon = data.Icon;
            var overtakeTier = data.Overtaketier;
            var blockTier = data.Blocktier;
            var gripTier = data.Griptier;
            var speedTier = data.Speedtier;
            var cornerTier = data.Cornerstier;
            var wetnessTier = data.Wetnesstier;
            var tyreTier = data.Tyreusetier;
            var fuelTier = data.Fuelusetier;

            SetupBoostCard(guid, boostsName, nameLocalisationKey, icon, overtakeTier, blockTier, gripTier, speedTier,
                cornerTier, wetnessTier, tyreTier, fuelTier);
        }
    }

    /// <summary>
    /// Components always get an empty tag. The slot comes from GetComponentType, so a guid present
    /// in two slot lists takes the type of the first list that method checks: front wing, rear
    /// wing, brakes, engine, suspension, then gearbox.
    /// </summary>
    private void SetupComponentCards(List<CarComponent> components) {
        for (var i = 0; i < components.Count; i++) {
            var component = components[i];
            var guid = component.Guid;
            var name = component.Name;
            var tagName = string.Empty;
            var level = component.Level;
            var cardsToUpgrade = component.CardsToUpgrade;
            var rarity = (Rarity) component.RARITY;
            var coinsToUpgrade = component.CoinsToUpgrade;
            var componentType = GetComponentType(guid);
            var reliability = component.Reliability;
            var power = component.Power;
            var aero = component.Aero;
            var grip = component.Grip;
            var pitTime = component.PitStopTime;
            var series = component.Series;

            //set up component cards
            SetupComponentCard(guid, name, tagName, level, cardsToUpgrade, rarity, coinsToUpgrade,
                componentType,
                reliability, power, aero, grip, pitTime, series);
        }
    }

    /// <summary>
    /// To setup the new Component card
    /// </summary>
    /// <param name="guid">Guid of the ID of the component card from the server</param>
    /// <param name="name">Name of the card id containing component card</param>
    /// <param name="tagName">Tag name on this component card</param>
    /// <param name="level">Current level of the component card</param>
    /// <param name="cardsToUpgrade">cards we need to upgrade the component card</param>
    /// <param name="rarity">Rarity tag on component improvement</param>
    /// <param name="coinsToUpgrade">coins we need to for upgrade component card</param>
    /// <param name="componentType">Component type i.e. wing, brakes related</param>
    /// <param name="reliability">stating reliablity for this component card</param>
    /// <param name="power">stating power for this component card</param>
    /// <param name="aero">stating aero for this component card</param>
    /// <param name="grip">stating grip for this component card</param>
    /// <param name="pitTime">stating piit timing for this component card</param>
    public void SetupComponentCard(string guid, string name, string tagName, int level, int cardsToUpgrade,
        Rarity rarity, int coinsToUpgrade, ComponentCard.CarpartType componentType, int reliability, int power,
        int aero, int grip, float pitTime, int series) {
        // Rejects the row before any list is touched, so an empty guid leaves no partial entries.
        if (string.IsNullOrEmpty(guid)) {
            Debug.LogError("[CardManager] - component card guid is null or empty!");
            return;
        }

        ComponentCard componentCard = null;

        componentCard = new ComponentCard(guid, name, tagName, level, cardsToUpgrade, rarity, coinsToUpgrade,
            componentType,
            reliability, power, aero, grip,
            pitTime, series);

        // Every level goes into m_components. For example, a common part with levels 1 to 3, whose
        // level-1 row has cardsToUpgrade 10, adds three entries here and one to
        // m_commonComponents.
        m_components.Add(componentCard);

        // A level-1 part whose cardsToUpgrade is 0 is never offered as a prize. Rarities other
        // than commmon, rare and epic match no case and stay out of every pool.
        if (level == 1 && cardsToUpgrade > 0) {
            //also store cards by rarity
            switch (rarity) {
                case Rarity.commmon:
                    m_commonComponents.Add(componentCard);
                    break;
                case Rarity.rare:
                    m_rareComponents.Add(componentCard);
                    break;
                case Rarity.epic:
                    m_epicComponents.Add(componentCard);
                    break;
            }
        }


        SetupCard(componentCard);
    }

    /// <summary>
    /// To setup the new Driver card
    /// </summary>
    /// <param name="guid">Guid of the ID of the Driver card from the server</param>
    /// <param name="name">Name of the card id containing driver card</param>
    /// <param name="tagName">Tag name on this driver card</param>
    /// <param name="level">Current level of the driver card</param>
    /// <param name="cardsToUpgrade">cards we need to upgrade the driver card</param>
    /// <param name="rarity">Rarity tag on driver improvement</param>
    /// <param name="coinsToUpgrade">coins we need to for upgrade driver card</param>
    /// <param name="icon">Rider icon for the driver</param>
    /// <param name="overtaking">stating overtaking % for this driver card</param>
    /// <param name="blocking">stating blocking % for this driver card</param>
    /// <param name="smoothness">stating smoothness % for this driver card</param>
    /// <param name="fuelUse">stating fuel % for this driver card</param>
    /// <param name="tyreUse">stating tyreUse % for this driver card</param>
    /// <param name="wetnessAbility">stating wetness % for this driver card</param>
    public void SetupDriverCard(string guid, string name, string tagName, int level, int cardsToUpgrade, Rarity rarity,
        int coinsToUpgrade, string icon,
        int overtaking, int blocking, int smoothness, int fuelUse, int tyreUse, int wetnessAbility, int series) {
        if (string.IsNullOrEmpty(guid)) {
            Debug.LogError("[CardManager] - driver card guid is null or empty!");
            return;
        }

        DriverCard driverCard = null;

        driverCard = new DriverCard(guid, name, tagName, level, cardsToUpgrade, rarity, coinsToUpgrade,
            icon, overtaking, blocking, smoothness, fuelUse, tyreUse, wetnessAbility, series);
        // Every level goes into m_drivers; only level-1 rows are considered for the pools below.
        m_drivers.Add(driverCard);

        // Any level-1 driver with one of the three rarities enters a pool, whatever its upgrade
        // cost.
        if (level == 1) {
            //also store cards by rarity
            switch (rarity) {
                case Rarity.commmon:
                    m_commonDrivers.Add(driverCard);
                    break;
                case Rarity.rare:
                    m_rareDrivers.Add(driverCard);
                    break;
                case Rarity.epic:
                    m_epicDrivers.Add(driverCard);
                    break;
            }
        }

        SetupCard(driverCard);
    }

    /// <summary>
    /// To setup the new Boost card
    /// </summary>
    /// <param name="guid">Guid of the ID of the Boost card from the server</param>
    /// <param name="boostName">Name of boost containing boost card</param>
    /// <param name="nameLocalisationKey">Name to show for localisation of the boost card</param>
    /// <param name="icon">Icons for the boost card</param>
    /// <param name="overtakeTier">bonus overtake tier percentage</param>
    /// <param name="blockTier">bonus block % tier percentage</param>
    /// <param name="gripTier">bonus grip % tier percentage</param>
    /// <param name="speedTier">bonus speed % tier percentage</param>
    /// <param name="cornersTier">bonus corner % tier percentage</param>
    /// <param name="wetnessTier">bonus wetness % tier percentage</param>
    /// <param name="tyreUseTier">bonus tyre use % tier percentage</param>
    /// <param name="fuelUseTier">bonus fuel use % tier percentage</param>
    public void SetupBoostCard(string guid, string boostName, string nameLocalisationKey, string icon, int overtakeTier,
        int blockTier, int gripTier, int speedTier, int cornersTier,
        int wetnessTier, int tyreUseTier, int fuelUseTier) {
        if (string.IsNullOrEmpty(guid)) {
            Debug.LogError("[CardManager] - boost card guid is null or empty!");
            return;
        }

        BoostCard boostCard = null;

        boostCard = new BoostCard(guid, boostName, nameLocalisationKey, icon, overtakeTier, blockTier, gripTier,
            speedTier, cornersTier, wetnessTier, tyreUseTier,
            fuelUseTier);

        // The boost is added to m_boosts before SetupCard, just as the other types are added to
        // their lists first.
        m_boosts.Add(boostCard);

        SetupCard(boostCard);
    }

    /// <summary>
    /// Scans the cards of every level and matches the guid at any level. Equals is called on the
    /// stored guid, which SetupCard ensures is non-empty, so a null argument returns false.
    /// </summary>
    public bool DoesCardExist(string guid) {
        for (var i = 0; i < m_cards.Count; i++) {
            var card = m_cards[i];
            if (card.GUID.Equals(guid)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adjusts the local owned count. With no record, one is created with amount 0 first, so the
    /// result equals amount; for example, no record and amount 3 gives Amount 3.
    /// </summary>
    public void UpdateBoost(string boostId, int amount) {
        //get the desired boost card record
        var boostRecord = GetCardRecord(boostId);
        Debug.Log($"Locally update boost amount: {boostId} +{amount}");
        //make sure one exists, otherwise create a new one to hold the boost count
        if (boostRecord == null)
            boostRecord = AddNewCardRecord(boostId, 0);

        boostRecord.Amount += amount;

        //let everybody know we've got new cards!
        EventRouter.Global.RouteEvent(F1EventCode.InventoryChanged);
        // Both events are sent even when amount is 0.
        EventRouter.Global.RouteEvent(F1EventCode.BoostsChanged);
    }


    //clear any card data we have already gotten from the server
    public void ClearCards() {
        // Empties every card list, including the rarity pools. The raw data lists and
        // m_cardRecords are kept, which SetupCards relies on to rebuild.
        m_cards.Clear();
        m_components.Clear();
        m_commonComponents.Clear();
        m_rareComponents.Clear();
        m_epicComponents.Clear();
        m_drivers.Clear();
        m_commonDrivers.Clear();
        m_rareDrivers.Clear();
        m_epicDrivers.Clear();
        m_boosts.Clear();
    }


    /// <summary>
    /// Levels below 1 are raised to 1, so level 0 (a fresh record's level) and negative levels
    /// return the level-1 card. It returns the first card matching both guid and level, or null,
    /// and string == compares by value.
    /// </summary>
    public Card GetCard(string guid, int level = 1) {
        if (level < 1) level = 1;

        foreach (var card in m_cards) {
            if (card.GUID == guid && card.Level == level) {
                return card;
            }
        }

        return null;
    }

    /// <summary>
    /// When the requested level is missing, it logs and falls back to level 1. For example, a guid
    /// with levels 1 to 5 asked for level 7 returns its level-1 card. The cast throws
    /// InvalidCastException if the card found is not a T.
    /// </summary>
    public T GetCard<T>(string guid, int level = 1) where T : Card {
        var card = GetCard(guid, level);

        if (card == null) {
            Debug.LogError($"[CardManager] - Trying to retrieve a null card: {guid} ({level})");
            card = GetCard(guid, 1);
        }

        return card == null ? null : (T) card;
    }

    public T GetCard<T>(QuaroLia.CardIdentifier cardIdentifier) where T : Card {
        return GetCard<T>(cardIdentifier.Guid, cardIdentifier.Level);
    }

    /// <summary>
    /// Record levels are card levels (the server parser already added 1), so they are passed
    /// straight through.
    /// </summary>
    public T GetCard<T>(CardRecord cardRecord) where T : Card {
        if (cardRecord == null) {
            Debug.LogError("[CardManager] - Trying to retrieve a card with a null card record");
            return null;
        }

        return GetCard<T>(cardRecord.GUID, cardRecord.Level);
    }

    /// <summary>
    /// For components and drivers the pool is chosen by rarity. Random.Range with int bounds
    /// excludes the upper one, so three rare drivers give Random.Range(0, 3), which returns 0, 1 or
    /// 2. An empty pool, or a T other than ComponentCard, DriverCard or BoostCard, returns null.
    /// </summary>
    public T GetRandomPrizeCard<T>(Rarity rarity) where T : Card {
        Card card = null;
        // Boost requests return before the rarity switch, so rarity is ignored and an unknown
        // rarity does not throw for them.
        if (typeof(T) == typeof(BoostCard)) {
            card = m_boosts.Count <= 0 ? null : m_boosts[Random.Range(0, m_boosts.Count)];
            return (T) card;
        }

        // commons
        switch (rarity) {
            case Rarity.commmon:
                if (typeof(T) == typeof(ComponentCard))
                    card = m_commonComponents.Count <= 0
                        ? null
                        : m_commonComponents[Random.Range(0, m_commonComponents.Count)];
                else if (typeof(T) == typeof(DriverCard))
                    card = m_commonDrivers.Count <= 0 ? null : m_commonDrivers[Random.Range(0, m_commonDrivers.Count)];

                break;
            // rares
            case Rarity.rare:
                if (typeof(T) == typeof(ComponentCard))
                    card = m_rareComponents.Count <= 0
                        ? null
                        : m_rareComponents[Random.Range(0, m_rareComponents.Count)];
                else if (typeof(T) == typeof(DriverCard))
                    card = m_rareDrivers.Count <= 0 ? null : m_rareDrivers[Random.Range(0, m_rareDrivers.Count)];

                break;
            // epics
            case Rarity.epic:
                if (typeof(T) == typeof(ComponentCard))
                    card = m_epicComponents.Count <= 0
                        ? null
                        : m_epicComponents[Random.Range(0, m_epicComponents.Count)];
                else if (typeof(T) == typeof(DriverCard))
                    card = m_epicDrivers.Count <= 0 ? null : m_epicDrivers[Random.Range(0, m_epicDrivers.Count)];

                break;
            // Reached for any rarity outside the three cases, whatever T is.
            default: throw new ArgumentOutOfRangeException(nameof(rarity), rarity, null);
        }

        return (T) card;
    }

    /// <summary>
    /// Check if the guid belongs to a driver
    /// </summary>
    /// <param name="guid"></param>
    /// <returns></returns>
    public bool IsDriver(string guid) {
        //see if it exists as a driver
        foreach (var driver in m_drivers) {
            // A match at any level counts.
            if (driver.GUID == guid) {
                return true;
            }
        }

        return false;
    }


    public DriverCard GetDriverCard(string guid, int level = 1) {
        return GetCard<DriverCard>(guid, level);
    }

    /// <summary>
    /// Taking level-1 rows gives one entry per driver. Sorting is by the Rarity enum value, and
    /// OrderBy is stable, so drivers of equal rarity keep their setup order. Drivers of any rarity
    /// are included, pooled or not.
    /// </summary>
    public DriverCard[] GetUniqueDrivers() {
        //filter the list to get cards with unique guids (level 1!)
        return m_drivers
            .Where(x => x.Level == 1)
            .OrderBy(x => x.Rarity)
            .ToArray();
    }

    /// <summary>
    /// Returns all levels of one driver in ascending level order, or an empty array for an unknown
    /// guid.
    /// </summary>
    public DriverCard[] GetLevelsForDriver(string guid) {
        //find the cards whose guids match the guids we're looking for!
        return m_drivers
            .Where(x => x.GUID == guid)
            .OrderBy(x => x.Level)
            .ToArray();
    }

    public bool IsComponent(string guid) {
        foreach (var component in m_components) {
            if (component.GUID == guid) {
                return true;
            }
        }

        return false;
    }

    public ComponentCard GetComponentCard(string guid, int level = 1) {
        return GetCard<ComponentCard>(guid, level);
    }

    /// <summary>
    /// CarpartType.Max means any slot, so the default returns level-1 parts from every slot. Parts
    /// with zero upgrade cost are included here, unlike in the prize pools.
    /// </summary>
    public ComponentCard[] GetUniqueComponents(ComponentCard.CarpartType componentType = ComponentCard.CarpartType.Max) {
        //filter the list to get cards with unique guids (level 1! AND component type)
        return m_components
            .Where(x => (componentType == ComponentCard.CarpartType.Max || x.ComponentType == componentType) &&
                        x.Level == 1)
            .OrderBy(x => x.Rarity)
            .ToArray();
    }

    /// <summary>
    /// Both guid and slot must match, so passing the wrong slot yields an empty array.
    /// </summary>
    public ComponentCard[] GetLevelsForComponent(string guid, ComponentCard.CarpartType componentType) {
        //find the cards whose guids match the guids we're looking for!
        return m_components
            .Where(x => x.GUID == guid && x.ComponentType == componentType)
            .OrderBy(x => x.Level)
            .ToArray();
    }


    public bool IsBoost(string guid) {
        //see if it exists as a boost
        foreach (var boost in m_boosts) {
            if (boost.GUID == guid) {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Boosts are always looked up at level 1. A missing boost logs through GetCard&lt;T&gt; and
    /// returns null.
    /// </summary>
    public BoostCard GetBoostCard(string guid) {
        return GetCard<BoostCard>(guid, 1);
    }

    /// <summary>
    /// Copies the eight modifiers of one boost into a new BoostRaceData, looking the boost up
    /// through Game.CardManager. Only an empty or null guid returns null here; otherwise the guid
    /// is expected to name a loaded boost.
    /// </summary>
    public QuaroLia.BoostRaceData GetBoostModifiersData(string guid) {
        if (string.IsNullOrEmpty(guid)) {
            ZalnoviaCore.LogError("[CardManager] - Can't get boost modifier data with a null or empty guid");
            return null;
        }

        var cardManager = Game.CardManager;
        var boost = cardManager.GetBoostCard(guid);

        var data = new QuaroLia.BoostRaceData();
        data.Guid = guid;
        data.OvertakeModifier = boost.OvertakeModifier();
        data.BlockModifier = boost.BlockModifier();
        data.GripModifier = boost.GripModifier();
        data.SpeedModifier = boost.SpeedModifier();
        data.CornersModifier = boost.CornersModifier();
        data.WetnessModifier = boost.WetnessModifier();
        data.TyreUseModifier = boost.TyreUseModifier();
        data.FuelUseModifier = boost.FuelUseModifier();

        return data;
    }

    /// <summary>
    /// Applies the same mapping as GetBoostModifiersData to every boost, in m_boosts order. The
    /// array is empty when no boosts are set up.
    /// </summary>
    public QuaroLia.BoostRaceData[] GetAllBoostModifierData() {
        var data = new QuaroLia.BoostRaceData[m_boosts.Count];

        for (int i = 0; i < m_boosts.Count; i++) {
            var boost = m_boosts[i];
            var boostData = new QuaroLia.BoostRaceData();
            boostData.Guid = boost.GUID;
            boostData.OvertakeModifier = boost.OvertakeModifier();
            boostData.BlockModifier = boost.BlockModifier();
            boostData.GripModifier = boost.GripModifier();
            boostData.SpeedModifier = boost.SpeedModifier();
            boostData.CornersModifier = boost.CornersModifier();
            boostData.WetnessModifier = boost.WetnessModifier();
            boostData.TyreUseModifier = boost.TyreUseModifier();
            boostData.FuelUseModifier = boost.FuelUseModifier();

            data[i] = boostData;
        }

        return data;
    }

    /// <summary>
    /// Returns one CarStats per loadout, in the same order as the input.
    /// </summary>
    public QuaroLia.CarStats[] GetCarStats(QuaroLia.TeamLoadoutData[] loadouts) {
        return loadouts.Select(l => GetCarStats(l)).ToArray();
    }

    /// <summary>
    /// Each of the eight slots is resolved by the guid and level of its identifier through
    /// GetCard&lt;T&gt;, so a missing level falls back to that card's level-1 stats.
    /// </summary>
    public QuaroLia.CarStats GetCarStats(QuaroLia.TeamLoadoutData loadoutData) {
        QuaroLia.CarStats statsData = new QuaroLia.CarStats {
            m_driver1 = GetCard<DriverCard>(loadoutData.m_driver1Component).ToStats(),
            m_driver2 = GetCard<DriverCard>(loadoutData.m_driver2Component).ToStats(),
            m_frontWing = GetCard<ComponentCard>(loadoutData.m_frontWingComponent).ToStats(),
            m_rearWing = GetCard<ComponentCard>(loadoutData.m_rearWingComponent).ToStats(),
            m_suspension = GetCard<ComponentCard>(loadoutData.m_suspensionComponent).ToStats(),
            m_brakes = GetCard<ComponentCard>(loadoutData.m_brakesComponent).ToStats(),
            m_engine = GetCard<ComponentCard>(loadoutData.m_engineComponent).ToStats(),
            m_gearbox = GetCard<ComponentCard>(loadoutData.m_gearboxComponent).ToStats()
        };

        return statsData;
    }

    /// <summary>
    /// Each access copies the list into a new array. Callers cannot change the internal lists, but
    /// every call allocates.
    /// </summary>
    public ComponentCard[] Components => m_components.ToArray();
    public DriverCard[] Drivers => m_drivers.ToArray();
    public BoostCard[] Boosts => m_boosts.ToArray();

    /// <summary>
    /// Without a StoreManager, boosts keep their setup order. With one, they are sorted by the
    /// DisplayIcon of the first store item listed for each boost; a null item gives a null key,
    /// which sorts first.
    /// </summary>
    public List<BoostCard> OrderedBoosts {
        get {
            var boosts = new List<BoostCard>(Boosts);

            if (ZalnoviaSingleton<StoreManager>.Exists) {
                boosts = Boosts.OrderBy(boost => {
                        var items = ZalnoviaSingleton<StoreManager>.Get.GetBoostStoreItems(boost.GUID);
                        var item = items[0];

                        return item?.DisplayIcon;
                    })
                    .ToList();
            }

            return boosts;
        }
    }


    /// <summary>
    /// one time initialisation when retrieving data for all cards from config files
    /// </summary>
    public void Initialise_Data() {
        // Appends each library's rows in array order without clearing first. The lists must
        // therefore be empty before a repeat call (see ClearData), and SetupCards must follow to
        // build cards.
        for (var i = 0; i < m_frontWingLibrary.dataArray.Length; i++) {
            m_frontwingData.Add(m_frontWingLibrary.dataArray[i]);
        }

        for (var i = 0; i < m_rearWingLibrary.dataArray.Length; i++) {
            m_rearWingData.Add(m_rearWingLibrary.dataArray[i]);
        }

        for (var i = 0; i < m_suspensionLibrary.dataArray.Length; i++) {
            m_suspensionData.Add(m_suspensionLibrary.dataArray[i]);
        }

        for (var i = 0; i < m_brakeLibrary.dataArray.Length; i++) {
            m_brakeData.Add(m_brakeLibrary.dataArray[i]);
        }

        for (var i = 0; i < m_engineLibrary.dataArray.Length; i++) {
            m_engineData.Add(m_engineLibrary.dataArray[i]);
        }

        for (var i = 0; i < m_gearboxLibrary.dataArray.Length; i++) {
            m_gearboxData.Add(m_gearboxLibrary.dataArray[i]);
        }

        for (var i = 0; i < m_driverLibrary.dataArray.Length; i++) {
            m_driverData.Add(m_driverLibrary.dataArray[i]);
        }

        for (var i = 0; i < m_boostlibrary.dataArray.Length; i++) {
            m_boostData.Add(m_boostlibrary.dataArray[i]);
        }
    }

    /// <summary>
    /// Returns eight guids in a fixed order: front wing, rear wing, suspension, brakes, engine,
    /// gearbox, then the first two starter driver rows. Starter status is read by converting each
    /// raw row with ToCard. Each slot needs a starter row and at least two starter driver rows must
    /// exist for every entry to resolve.
    /// </summary>
    public string[] GetDefaults() {
        var drivers = m_driverData.FindAll(driver => driver.ToCard().IsStarterCard);

        return new[] {
            m_frontwingData.Find(component => component.ToCard().IsStarterCard).Guid,
            m_rearWingData.Find(component => component.ToCard().IsStarterCard).Guid,
            m_suspensionData.Find(component => component.ToCard().IsStarterCard).Guid,
            m_brakeData.Find(component => component.ToCard().IsStarterCard).Guid,
            m_engineData.Find(component => component.ToCard().IsStarterCard).Guid,
            m_gearboxData.Find(component => component.ToCard().IsStarterCard).Guid,
            drivers[0].Guid,
            drivers[1].Guid
        };
    }

    /// <summary>
    /// Returns the internal list itself, so a caller's changes show up in later SetupCards calls.
    /// </summary>
    public List<DriversData> GetAllDrivers() {
        return m_driverData;
    }

    public List<BoostsData> GetAllBoosts() {
        return m_boostData;
    }

    /// <summary>
    /// Searches the raw data rather than the built cards, so it works before SetupCards. All six
    /// part slots map to CarPart and are checked before drivers, then boosts. An unknown guid
    /// throws UnityException, which also escapes ParseServerCardRecord.
    /// </summary>
    public Card.Type GetType(string guid) {
        for (var i = 0; i < m_frontwingData.Count; i++) {
            if (m_frontwingData[i].Guid == guid) {
                return Card.Type.CarPart;
            }
        }

        for (var i = 0; i < m_rearWingData.Count; i++) {
            if (m_rearWingData[i].Guid == guid) {
                return Card.Type.CarPart;
            }
        }

        for (var i = 0; i < m_brakeData.Count; i++) {
            if (m_brakeData[i].Guid == guid) {
                return Card.Type.CarPart;
            }
        }

        for (var i = 0; i < m_engineData.Count; i++) {
            if (m_engineData[i].Guid == guid) {
                return Card.Type.CarPart;
            }
        }

        for (var i = 0; i < m_suspensionData.Count; i++) {
            if (m_suspensionData[i].Guid == guid) {
                return Card.Type.CarPart;
            }
        }

        for (var i = 0; i < m_gearboxData.Count; i++) {
            if (m_gearboxData[i].Guid == guid) {
                return Card.Type.CarPart;
            }
        }

        for (var i = 0; i < m_driverData.Count; i++) {
            if (m_driverData[i].Guid == guid) {
                return Card.Type.Driver;
            }
        }

        for (var i = 0; i < m_boostData.Count; ++i) {
            if (m_boostData[i].Guid == guid) {
                return Card.Type.Boost;
            }
        }


        throw new UnityException("Card.Type not found for guid: '" + guid + "'.");
    }

    /// <summary>
    /// Checks slots in the order front wing, rear wing, brakes, engine, suspension, gearbox. It
    /// throws for drivers, boosts and unknown guids, which is why AddNewCardRecord calls
    /// IsComponent first.
    /// </summary>
    public ComponentCard.CarpartType GetComponentType(string guid) {
        for (var i = 0; i < m_frontwingData.Count; i++) {
            if (m_frontwingData[i].Guid == guid) {
                return ComponentCard.CarpartType.FrontWing;
            }
        }

        for (var i = 0; i < m_rearWingData.Count; i++) {
            if (m_rearWingData[i].Guid == guid) {
                return ComponentCard.CarpartType.RearWing;
            }
        }

        for (var i = 0; i < m_brakeData.Count; i++) {
            if (m_brakeData[i].Guid == guid) {
                return ComponentCard.CarpartType.Brakes;
            }
        }

        for (var i = 0; i < m_engineData.Count; i++) {
            if (m_engineData[i].Guid == guid) {
                return ComponentCard.CarpartType.Engine;
            }
        }

        for (var i = 0; i < m_suspensionData.Count; i++) {
            if (m_suspensionData[i].Guid == guid) {
                return ComponentCard.CarpartType.Suspension;
            }
        }

        for (var i = 0; i < m_gearboxData.Count; i++) {
            if (m_gearboxData[i].Guid == guid) {
                return ComponentCard.CarpartType.Gearbox;
            }
        }


        throw new UnityException("Component not found, perhaps it's a driver: " + guid);
    }


    /// <summary>
    /// Ensures each default guid has a record. A missing one is created at level 1 with amount 1,
    /// and a level-0 record is raised to 1. Per-item events are suppressed, and one
    /// InventoryChanged is sent at the end.
    /// </summary>
    public void UnlockDefaultItems() {
        var defaultGuids = GetDefaults();
        for (var i = 0; i < defaultGuids.Length; i++) {
            UnlockItem(defaultGuids[i], false);
        }

        EventRouter.Global.RouteEvent(F1EventCode.InventoryChanged);
    }


    /// <summary>
    /// Empties only the raw data lists; the built cards stay until SetupCards clears them.
    /// </summary>
    public void ClearData() {
        m_frontwingData.Clear();
        m_rearWingData.Clear();
        m_suspensionData.Clear();
        m_brakeData.Clear();
        m_engineData.Clear();
        m_gearboxData.Clear();
        m_driverData.Clear();
        m_boostData.Clear();
    }

    public CarComponentList FrontWingLibrary => m_frontWingLibrary;

    public CarComponentList RearWingLibrary => m_rearWingLibrary;

    public CarComponentList SuspensionLibrary => m_suspensionLibrary;

    public CarComponentList BrakeLibrary => m_brakeLibrary;

    public CarComponentList EngineLibrary => m_engineLibrary;

    public CarComponentList GearboxLibrary => m_gearboxLibrary;

    public Drivers Driverlibrary => m_driverLibrary;

    public Boosts BoostLibrary => m_boostlibrary;

    public BoostTierEffects Overtake => m_overtake;

    public BoostTierEffects Block => m_block;

    public BoostTierEffects Grip => m_grip;

    public BoostTierEffects Speed => m_speed;

    public BoostTierEffects Corners => m_corners;

    public BoostTierEffects Wetness => m_wetness;

    public BoostTierEffects TyreUse => m_tyreUse;

    public BoostTierEffects FuelUse => m_fuelUse;

    /// <summary>
    /// Serialized per-stat table of five tier percentages, each limited to 0 to 100 in the
    /// inspector.
    /// </summary>
    [System.Serializable]
    public class BoostTierEffects {
        [SerializeField, Range(0, 100)]
        private int m_tier1;

        [SerializeField, Range(0, 100)]
        private int m_tier2;

        [SerializeField, Range(0, 100)]
        private int m_tier3;

        [SerializeField, Range(0, 100)]
        private int m_tier4;

        [SerializeField, Range(0, 100)]
        private int m_tier5;

        /// <summary>
        /// Built lazily on the first lookup with a leading 0, so the array index equals the tier
        /// number.
        /// </summary>
        private int[] tiers;


        /// <summary>
        /// Tier 0 gives 0, and tiers 1 to 5 give the stored percent as a fraction; for example,
        /// m_tier3 = 25 gives 0.25.
        /// </summary>
        public float GetModifierForTier(int tier) {
            if (tiers == null)
                tiers = new[] {0, m_tier1, m_tier2, m_tier3, m_tier4, m_tier5};

            // Tiers 6 and above log and return 0 instead of reading past the array.
            if (tier >= tiers.Length) {
                ZalnoviaCore.LogError("[CardManager] - tier '" + tier + "' doesn't exists in the modifers list.");
                return 0f;
            }

            return tiers[tier] * 0.01f;
        }
    }
}
