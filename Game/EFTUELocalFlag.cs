/// <summary>
/// Local FTUE flags: each step may carry one, and reaching the step raises it for the rest of the
/// FTUE (allowing actions, or marking what the step waits for).
/// </summary>
public enum EFTUELocalFlag
{
    /// <summary>
    /// A step without a flag: FTUEManager records every step's flag, so this must not allow
    /// anything.
    /// </summary>
    None                            = 0,
    AllowBackAction                 = 1,
    AllowCameraRotate               = 2,
    AllowCameraToggle               = 3,
    AllowCameraZoom                 = 4,
    AllowPitStops                   = 5,
    AllowCancelingPitStops          = 6,
    AllowChangingDrivers            = 7,
    AllowChangingDriverSpeed        = 8,
    BackFromTrainingRace            = 9,
    CrateOpened                     = 10,
    FocusOnNewDrivers               = 11,
    FocusOnSeries2                  = 12,
    FreeCrateNotifications          = 13,
    Matchmaking                     = 14,
    RaceSetup                       = 15,
    RaceStarted                     = 16,
    WaitForCrateToUnlock            = 17,
    WaitForTyreWear                 = 18,
    WorldMapAnimationComplete       = 19,
}
