/*
 * Holds one crate definition as read-only values fixed at construction. These cover its identity
 * and series, the prize count, the chances and amount expressions for soft currency, hard currency
 * and boosts, card counts with guaranteed and bonus rarities, guaranteed prizes, and opening
 * duration. Nothing changes after the constructor runs, and the getters return the stored values,
 * with arrays returned by reference. Static helpers map a crate type to its localisation key and
 * localised name, and LocalisedName applies them to this crate's own type.
 */
using System;
using UnityEngine;

public class Crate
{
    /// <summary>
    /// None is -1, so the rest count up from 0: Free 0, Standard 1, Gold 2, Epic 3, Legendary 4,
    /// Race 5, FTUE 6.
    /// </summary>
    public enum Type
    {
        None = -1,
        Free,
        Standard,
        Gold,
        Epic,
        Legendary,
        Race,
        FTUE
    };

    private string m_guid = string.Empty;
    private int m_series = 0;
    private string m_name = string.Empty;
    private Crate.Type m_type = Crate.Type.None;
    private int m_numberOfPrizes = 0;
    private float m_softCurrencyChance = 0f;
    /// <summary>
    /// Amount expressions are kept as raw strings; nothing in this class evaluates them.
    /// </summary>
    private string m_softCurrencyAmountExpression = string.Empty;
    private float m_hardCurrencyChance = 0f;
    private string m_hardCurrencyAmountExpression = string.Empty;
    private float m_boostChance = 0f;
    private string m_boostAmountExpression = string.Empty;
    /// <summary>
    /// The default null is overwritten by whatever the constructor receives, which may itself be
    /// null.
    /// </summary>
    private string[] m_possibleBoosts = null;
    private int m_totalCards = 0;
    private int m_guaranteedRares = 0;
    private int m_guaranteedEpics = 0;
    private float m_bonusRareChance = 0f;
    private float m_bonusEpicChance = 0f;
    private RewardData[] m_guaranteedPrizes = null;
    /// <summary>
    /// CrateRecord treats this as hours: it builds TimeSpan.FromHours from it, and RushCost
    /// multiplies it by 60 to get minutes.
    /// </summary>
    private int m_openingDuration = 0;
    private bool m_usePlayerSeriesToGenerate = true;

    /// <summary>
    /// Arguments are stored as given, with no validation or copying, so any array passed in stays
    /// shared with the caller.
    /// </summary>
    public Crate(string guid, string name, Crate.Type type, int series, int numberOfPrizes, float softCurrencyChance, string softCurrencyAmountExpression,
                float hardCurrencyChance, string hardCurrencyAmountExpression, float boostChance, string boostAmountExpression, string[] possibleBoosts, int totalCards,
                int guaranteedRares, int guaranteedEpics, float bonusRareChance, float bonusEpicChance, RewardData[] guaranteedPrizes, int openingDuration, bool usePlayerSeriesToGenerate)
    {
        m_guid = guid;
        m_name = name;
        m_type = type;
        m_series = series;
        m_numberOfPrizes = numberOfPrizes;
        m_softCurrencyChance = softCurrencyChance;
        m_softCurrencyAmountExpression = softCurrencyAmountExpression;
        m_hardCurrencyChance = hardCurrencyChance;
        m_hardCurrencyAmountExpression = hardCurrencyAmountExpression;
        m_boostChance = boostChance;
        m_boostAmountExpression = boostAmountExpression;
        m_possibleBoosts = possibleBoosts;
        m_totalCards = totalCards;
        m_guaranteedRares = guaranteedRares;
        m_guaranteedEpics = guaranteedEpics;
        m_bonusRareChance = bonusRareChance;
        m_bonusEpicChance = bonusEpicChance;
        m_guaranteedPrizes = guaranteedPrizes;
        m_openingDuration = openingDuration;
        m_usePlayerSeriesToGenerate = usePlayerSeriesToGenerate;
    }

    public string GUID
    {
        get { return m_guid; }
    }

    public string Name
    {
        get { return m_name; }
    }

    public Crate.Type CrateType
    {
        get { return m_type; }
    }

    public int Series
    {
        get { return m_series; }
    }

    public int NumberOfPrizes
    {
        get { return m_numberOfPrizes; }
    }

    public float SoftCurrencyChance
    {
        get { return m_softCurrencyChance; }
    }

    public string SoftCurrencyAmountExpression
    {
        get { return m_softCurrencyAmountExpression; }
    }

    public float HardCurrencyChance
    {
        get { return m_hardCurrencyChance; }
    }

    public string HardCurrencyAmountExpression
    {
        get { return m_hardCurrencyAmountExpression; }
    }

    public float BoostChance
    {
        get { return m_boostChance; }
    }

    public string BoostAmountExpression
    {
        get { return m_boostAmountExpression; }
    }

    public string[] PossibleBoosts
    {
        get { return m_possibleBoosts; }
    }

    public int TotalCards
    {
        get { return m_totalCards; }
    }

    public int GuaranteedRares
    {
        get { return m_guaranteedRares; }
    }

    public int GuaranteedEpics
    {
        get { return m_guaranteedEpics; }
    }

    public float BonusRareChance
    {
        get { return m_bonusRareChance; }
    }

    public float BonusEpicChance
    {
        get { return m_bonusEpicChance; }
    }

    public RewardData[] GuaranteedPrizes
    {
        get { return m_guaranteedPrizes; }
    }

    public int OpeningDuration
    {
        get { return m_openingDuration; }
    }

    public bool UsePlayerSeriesToGenerate
    {
        get { return m_usePlayerSeriesToGenerate; }
    }

    #region Localisation
    /// <summary>
    /// Gold maps to CRATE_RARE, and Race maps to the general RACE key rather than a crate-specific
    /// one. None, or any value outside the enum, falls to LocalisationKeys.None.
    /// </summary>
    public static LocalisationKeys GetTypeLocalisationKey(Crate.Type type)
    {
        switch (type)
        {
            case Crate.Type.Free:
                return LocalisationKeys.CRATE_FREE;

            case Crate.Type.Standard:
                return LocalisationKeys.CRATE_STANDARD;

            case Crate.Type.Gold:
                return LocalisationKeys.CRATE_RARE;

            case Crate.Type.Epic:
                return LocalisationKeys.CRATE_EPIC;

            case Crate.Type.Legendary:
                return LocalisationKeys.CRATE_LEGENDARY;

            case Crate.Type.Race:
                return LocalisationKeys.RACE;

            case Crate.Type.FTUE:
                return LocalisationKeys.CRATE_FTUE;

            default:
                return LocalisationKeys.None;
        }
    }

    /// <summary>
    /// Resolves the key through Game.Localise on every call, so Type.Gold yields the CRATE_RARE
    /// text.
    /// </summary>
    public static string GetTypeLocalisedName(Crate.Type type)
    {
        return Game.Localise(Crate.GetTypeLocalisationKey(type));
    }

    public string LocalisedName
    {
        get { return Game.Localise(Crate.GetTypeLocalisationKey(CrateType)); }
    }
    #endregion
}
