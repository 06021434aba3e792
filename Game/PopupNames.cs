/// <summary>
/// Identifies the UI popups
/// </summary>
public enum PopupNames
{
    /// <summary>
    /// None is 0, so default(PopupNames) and any unset field mean no popup.
    /// </summary>
    None                            = 0,
    /// <summary>
    /// Popups run from 1 to 31 with no gaps; a new one appended at 32 keeps the existing numbers.
    /// </summary>
    CardStatsPopup                  = 1,
    CrateInfoPopup                  = 2,
    YesNoPopup                      = 3,
    RankingPopup                    = 4,
    WTEPopup                        = 5,
    PlayerProfilePopup              = 6,
    Popup_NoConnection              = 7,
    ConfirmPopup                    = 8,
    EquipBoostPopup                 = 9,
    BuyBoostPopup                   = 10,
    LevelUpPopup                    = 11,
    NotEnoughCurrencyPopup          = 12,
    BoostInfoPopup                  = 13,
    /// <summary>
    /// Race weekend popups fill 14 to 19 in one block; RaceWeekendPrizeInfo at 16 belongs to it
    /// though its name lacks the Popup suffix.
    /// </summary>
    RaceWeekendScoreboardPopup      = 14,
    RaceWeekendRulesPopup           = 15,
    RaceWeekendPrizeInfo            = 16,
    RaceWeekendJoinPopup            = 17,
    RaceWeekendJoinConfirmPopup     = 18,
    RaceWeekendEntryFeePopup        = 19,
    /// <summary>
    /// RaceForfeitPopup (20) and ForfeitPopup (30) are separate members with different values.
    /// </summary>
    RaceForfeitPopup                = 20,
    RateTheGamePopup                = 21,
    LoadingPopup                    = 22,
    SettingsPopup                   = 23,
    ComponentsHelpPopup             = 24,
    DriversHelpPopup                = 25,
    OpenCratePopup                  = 26,
    SocialLoginPopup                = 27,
    NewsCarouselPopup               = 28,
    NewSpecialOfferPopup            = 29,
    ForfeitPopup                    = 30,
    OptInPopup                      = 31,
}
