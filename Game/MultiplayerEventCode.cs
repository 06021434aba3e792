/// <summary>
/// Defines the actions that we need to process on Network events
/// </summary>
public enum MultiplayerEventCode
{
    /// <summary>
    /// None is -1 rather than 0, so an unset field or default(MultiplayerEventCode) holds
    /// PlayerJoined, not None; set None explicitly when no event is meant.
    /// </summary>
    None                            = -1,

    /// <summary>
    /// From here the codes run from 0 to 39 with no gaps, so any int in that range casts to a named
    /// member and any other int except -1 does not.
    /// </summary>
    PlayerJoined                    = 0,
    PlayerLeft                      = 1,
    LocalPlayerCreated              = 2,
    RemoteStartRace                 = 3,
    SafetyCar                       = 4,
    TimeOut                         = 5,
    ExceededReconnectionAttempts    = 6,
    RaceFinished                    = 7,
    SwitchDriver                    = 8,
    ResultsFinished                 = 9,
    ShowCommentary                  = 10,
    ShowDriverFeedback              = 11,
    HideCommentary                  = 12,
    EndDriverFeedback               = 13,
    IgnoreDriverFeedback            = 14,
    AcceptDriverFeedback            = 15,
    ChangeDrivingStyle              = 16,
    PlayerRotatedCamera             = 17,
    PlayerZoomedCamera              = 18,
    PlayerToggledCamera             = 19,
    OpenPitStopMenu                 = 20,
    SelectPitStopTyre               = 21,
    ConfirmPitStopTyre              = 22,
    ShowDriverComparisonView        = 23,
    AssignDriver                    = 24,
    BeginUnlockingCrate             = 25,
    SelectCrateSlot                 = 26,
    RaceStarted                     = 27,
    NetworkOnline                   = 28,
    NetworkOffline                  = 29,
    ConnectionQualityChange         = 30,
    DisconnectedFromMatch           = 31,
    CrateRewardsAnimationFinished   = 32,
    FTUEStart                       = 33,
    FTUEStartRace                   = 34,
    FTUENext                        = 35,
    RaceQualifyingReceived          = 36,
    RivalInfoUpdated                = 37,
    EquipCard                       = 38,
    /// <summary>
    /// MatchmakingFailed is the highest value, 39; a new code placed after it at 40 leaves every
    /// existing value unchanged.
    /// </summary>
    MatchmakingFailed               = 39,
}
