/// <summary>
/// Identifies the UI overlays
/// </summary>
public enum OverlayNames
{
    /// <summary>
    /// None is 0, so default(OverlayNames) and an unset field mean no overlay.
    /// </summary>
    None                            = 0,
    TopBar                          = 1,
    BottomBar                       = 2,
    PlayerBar                       = 3,
    TrackInfoOverlay                = 4,
    CardsScreenComponentsOverlay    = 5,
    CardsScreenDriversOverlay       = 6,
    CardsScreenBoostsOverlay        = 7,
    /// <summary>
    /// FTUE overlays sit at 8, 9, 19 and 20 rather than in one block, so no single range test
    /// selects them.
    /// </summary>
    FTUEIntroOverlay                = 8,
    FTUELoginWithFacebook           = 9,
    RaceDebugOverlay                = 10,
    TrackLoadingHeaderOverlay       = 11,
    TrackOverviewOverlay            = 12,
    CountdownOverlay                = 13,
    /// <summary>
    /// RaceHUD overlays form one block, 14 to 18.
    /// </summary>
    RaceHUDPlayerBarOverlay         = 14,
    RaceHUDWeatherOverlay           = 15,
    RaceHUDDriverIndicatorsOverlay  = 16,
    RaceHUDSafetyCarOverlay         = 17,
    RaceHUDCommentaryOverlay        = 18,
    FTUEStartOfRaceOverlay          = 19,
    FTUENotificationsOverlay        = 20,
}
