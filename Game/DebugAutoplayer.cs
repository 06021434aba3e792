using QuaroLia;
using UnityEngine;

/// <summary>
/// Debug: plays on its own, for long network test runs. From the home screen it presses the race
/// button, on the game mode screen it picks an online duel, then the first series; once the
/// qualifying laps are done it readies up; the race itself runs on the drivers' automatic
/// decisions. Once the winnings are in it continues, through the league's standings, back home,
/// and plays again.
/// </summary>
public class DebugAutoplayer : MonoBehaviour
{
    private void Update()
    {
        ZalnoviaScreenBase current = Game.ScreenManager.CurrentScreen;
        if (current is UIHomeScreen home)
        {
            home.ClickRaceButton();
        }
        else if (current is UIGameModeSelectScreen gameModes)
        {
            gameModes.SelectGameMode_Duel();
        }
        else if (current is UISeriesScreen series)
        {
            // Held back by the series screen itself until matchmaking can start again.
            series.SelectSeries(0);
        }
        else if (current is UIAutoQualifyingScreen qualifying && Game.Race.RaceMode == RaceMode.PreRace
            && !Game.Race.PlayerTeam.m_qualifyingReadiedUp)
        {
            qualifying.PlayerReady();
        }
        else if (current is UIRaceWinningsScreen winnings && winnings.IsContinueShown)
        {
            winnings.ClickContinue();
        }
        else if (current is UILeaderboardPositionUpdatedScreen standings)
        {
            standings.ClickContinue();
        }
    }
}
