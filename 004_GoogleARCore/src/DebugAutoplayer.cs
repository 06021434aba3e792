using UnityEngine;

/// <summary>
/// Debug: plays on its own, for long network test runs. From the home screen it presses the race
/// button, and on the game mode screen it picks an online duel; the race itself runs on the
/// drivers' automatic decisions.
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
    }
}
