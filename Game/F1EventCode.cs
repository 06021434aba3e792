/// <summary>
/// Events of the game's meta-game and race
/// </summary>
public enum F1EventCode
{
    /// <summary>
    /// Names are alphabetical and numbered 0 to 18 in that order. Because every value is explicit,
    /// a new member needs an unused number such as 19; renumbering to keep alphabetical order would
    /// change existing codes.
    /// </summary>
    BoostsChanged                       = 0,
    CardsChanged                        = 1,
    CardsNotificationsChange            = 2,
    CurrencyChanged                     = 3,
    DriverFinished                      = 4,
    ImportantDriverFinished             = 5,
    InventoryChanged                    = 6,
    LoadoutChanged                      = 7,
    NewSeriesReached                    = 8,
    OffersChanged                       = 9,
    OpenPitOptions                      = 10,
    ProfileDataChanged                  = 11,
    QualifyingTyreSelection             = 12,
    SeriesUnlocked                      = 13,
    ShowStoreSection                    = 14,
    StoreItemsChanged                   = 15,
    TakePlayerCarScreenshot             = 16,
    TemperatureUnitsChanged             = 17,
    TrackSet                            = 18,
}
