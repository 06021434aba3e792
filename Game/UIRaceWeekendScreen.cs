#if RACE_WEEKEND
using UnityEngine;

/// <summary>
/// The race weekend the player has joined: the next race's entry fee, the scoreboard, and the
/// prizes of the difficulty the player picked.
/// </summary>
public class UIRaceWeekendScreen : ZalnoviaScreenBase
{
    public void PlayRace()
    {
        ZalnoviaScreenManager.OpenPopup(PopupNames.RaceWeekendEntryFeePopup, new UIRaceWeekendEntryFeePopup.Data());
    }

    public void ShowScoreboard()
    {
        ZalnoviaScreenManager.OpenPopup(PopupNames.RaceWeekendScoreboardPopup, new UIRaceWeekendScoreboardPopup.Data());
    }

    public void ShowPrizeInfo(int prize)
    {
        RaceWeekendData.Difficulty difficulty = Game.RaceWeekend.PlayerSelectedDifficulty;
        ZalnoviaScreenManager.OpenPopup(PopupNames.RaceWeekendPrizeInfo, new UIRaceWeekendPrizeInfoPopup.Data(difficulty.Prizes[prize]));
    }
}
#endif
