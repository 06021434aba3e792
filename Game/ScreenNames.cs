/// <summary>
/// Identifies the UI screens
/// </summary>
public enum ScreenNames
{
    /// <summary>
    /// None is 0, so default(ScreenNames) means no screen.
    /// </summary>
    None                                = 0,
    /// <summary>
    /// Screens run from 1 to 26 without gaps; names sharing a prefix, such as the Race and
    /// Leaderboard screens, are spread across the range, so no range test selects one family.
    /// </summary>
    HomeScreen                          = 1,
    RaceScreen                          = 2,
    SeriesScreen                        = 3,
    FootageCaptureScreen                = 4,
    RankingScreen                       = 5,
    CountdownScreen                     = 6,
    GameModeScreen                      = 7,
    QualifyingScreen                    = 8,
    MatchmakingScreen                   = 9,
    RaceFinishedScreen                  = 10,
    TrackLoadingScreen                  = 11,
    CardsScreen                         = 12,
    LeaderboardScreen                   = 13,
    RaceWinningsScreen                  = 14,
    LeaderboardPositionUpdatedScreen    = 15,
    BootScreen                          = 16,
    LeagueEndedScreen                   = 17,
    FTUEOutroScreen                     = 18,
    SplashScreen                        = 19,
    StoreScreen                         = 20,
    RaceWeekendDifficultyScreen         = 21,
    RaceWeekendScreen                   = 22,
    LeagueDivisionResultsScreen         = 23,
    CarCustomisationScreen              = 24,
    FTUEIntroScreenFacebook             = 25,
    /// <summary>
    /// ArVehicleViewer, at 26, is the highest value and the only member apart from None whose name
    /// does not contain Screen.
    /// </summary>
    ArVehicleViewer                     = 26,
}
