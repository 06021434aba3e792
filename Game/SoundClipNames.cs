/// <summary>
/// Identifies the sound effect clips that can be played
/// </summary>
public enum SoundClipNames
{
    /// <summary>
    /// None is 0, so default(SoundClipNames) is None; every clip has a value from 1 to 50 with no
    /// gaps.
    /// </summary>
    None                            = 0,
    DefaultButtonPress              = 1,
    HomescreenTabPress              = 2,
    SplashSound                     = 3,
    BootSound                       = 4,
    RaceCountdownBeep               = 5,
    RaceCountdownFinalBeep          = 6,
    /// <summary>
    /// Crate sounds fill one block from 7 to 16.
    /// </summary>
    Crate_StartUnlock               = 7,
    Crate_RushOpen                  = 8,
    Crate_Appear                    = 9,
    Crate_NextPrize                 = 10,
    Crate_CardCountingUp            = 11,
    Crate_CardUpgradeReady          = 12,
    Crate_NewAssetCommon            = 13,
    Crate_NewAssetRare              = 14,
    Crate_NewAssetEpic              = 15,
    Crate_Added                     = 16,
    /// <summary>
    /// Card_Equip (17) and Card_LevelUp (18) sit apart from Card_Upgrade (33), so card sounds are
    /// not one range.
    /// </summary>
    Card_Equip                      = 17,
    Card_LevelUp                    = 18,
    /// <summary>
    /// Currency sounds fill 19 to 25: soft at 19 to 21, Currency_CountUp_End at 22 with neither
    /// soft nor hard in its name, and hard at 23 to 25.
    /// </summary>
    Currency_Soft_Added             = 19,
    Currency_Soft_Purchased         = 20,
    Currency_Soft_CountUp           = 21,
    Currency_CountUp_End            = 22,
    Currency_Hard_Added             = 23,
    Currency_Hard_Purchased         = 24,
    Currency_Hard_CountUp           = 25,
    Popup_Open                      = 26,
    Qualifying_Start                = 27,
    Qualifying_Lap                  = 28,
    Qualifying_Result               = 29,
    Matchmaking_SearchLoop          = 30,
    Matchmaking_Found               = 31,
    WorldMap_Zoom                   = 32,
    Card_Upgrade                    = 33,
    /// <summary>
    /// ButtonPressBack (34) and Tab_Press (36) are distinct from DefaultButtonPress (1) and
    /// HomescreenTabPress (2).
    /// </summary>
    ButtonPressBack                 = 34,
    Take_Photo                      = 35,
    Tab_Press                       = 36,
    Boost_Consumed                  = 37,
    League_Rank                     = 38,
    Race_Message_Appear             = 39,
    Race_Message_Close              = 40,
    Winner                          = 41,
    Generic_Purchase                = 42,
    /// <summary>
    /// Pit stop sounds fill 43 to 46.
    /// </summary>
    Car_PitStop_Entering            = 43,
    Car_PitStop_Exiting             = 44,
    Car_PitStop_Wheels              = 45,
    Car_PitStop_Misc                = 46,
    LeaderSwapped                   = 47,
    MultiplayerCountdown            = 48,
    VersusStart                     = 49,
    /// <summary>
    /// Race_Car_StartLine, at 50, is the highest value.
    /// </summary>
    Race_Car_StartLine              = 50,
}
