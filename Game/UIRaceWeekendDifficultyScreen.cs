#if RACE_WEEKEND
using UnityEngine;

/// <summary>
/// The race weekend's difficulties: picking one opens the join popup for it.
/// </summary>
public class UIRaceWeekendDifficultyScreen : ZalnoviaScreenBase
{
    public void SelectDifficulty(int difficulty)
    {
        ZalnoviaScreenManager.OpenPopup(PopupNames.RaceWeekendJoinPopup, new UIRaceWeekendJoinPopup.Data(Game.RaceWeekend.Difficulties[difficulty]));
    }
}
#endif
