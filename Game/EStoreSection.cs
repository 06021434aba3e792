/// <summary>
/// Sections of the store screen, to open it at or move it to.
/// </summary>
public enum EStoreSection
{
    /// <summary>
    /// NONE opens the store at its top.
    /// </summary>
    NONE                            = 0,
    SpecialOffer                    = 1,
    Crates                          = 2,
    Cards                           = 3,
    Boosts                          = 4,
    SoftCurrency                    = 5,
    PremiumCurrency                 = 6,
}
