/*
 * Game mode selection screen. Each mode button sets the matchmaking flags and goes to the series
 * screen, while the race weekend button leads to the weekend screen or its rules popup.
 */
using UnityEngine;

public class UIGameModeSelectScreen : ZalnoviaScreenBase
{
    [SerializeField]
    private GameObject m_debugLocalMatchMode;

    protected override void Awake()
    {
        base.Awake();

        // The debug local match object is destroyed on every Awake, so it never appears.
        Destroy(m_debugLocalMatchMode);
    }

    public void SelectGameMode_LocalMatch()
    {
        Game.MatchMaking.LocalMatch = true;
        Game.MatchMaking.ForceEasy = false;
        ZalnoviaScreenManager.GoToScreen(ScreenNames.SeriesScreen);
    }

    public void SelectGameMode_EasyMatch()
    {
        // An easy match is a local match with ForceEasy set; Duel clears both flags.
        Game.MatchMaking.LocalMatch = true;
        Game.MatchMaking.ForceEasy = true;
        ZalnoviaScreenManager.GoToScreen(ScreenNames.SeriesScreen);
    }

    public void SelectGameMode_Duel()
    {
        Game.MatchMaking.LocalMatch = false;
        Game.MatchMaking.ForceEasy = false;
        ZalnoviaScreenManager.GoToScreen(ScreenNames.SeriesScreen);
    }

    public void SelectGameMode_Tournament()
    {
        //--- No tournaments yet.
        Debug.LogWarning("SelectGameMode_Tournament");
    }

    public void SelectGameMode_RaceWeekend()
    {
        // Does nothing unless a race weekend exists and has started. If the player has not entered
        // it this session, the rules popup opens instead of the weekend screen.
        if (Game.RaceWeekend != null && Game.RaceWeekend.IsStarted)
        {
            if (Game.SessionState.DidEnterRaceWeekend)
            {
                ZalnoviaScreenManager.GoToScreen(ScreenNames.RaceWeekendScreen);
            }
            else
            {
                ZalnoviaScreenManager.OpenPopup(PopupNames.RaceWeekendRulesPopup);
            }
        }
    }
}
