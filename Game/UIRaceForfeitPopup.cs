#if RACE_WEEKEND
using TMPro;
using UnityEngine;

public class UIRaceForfeitPopup : ZalnoviaScreenBase
{
    [SerializeField]
    private ZalnoviaTextPro m_losesFlags = null;

    [SerializeField]
    private ZalnoviaTextPro m_losesCoins = null;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        Series activeSeries = Game.SeriesList.CurrentSeries;

        int flagsLost = 0;
        int coinsLost = 0;

        if (activeSeries != null)
        {
            flagsLost = activeSeries.TrophiesLostOnLoss;
            coinsLost = activeSeries.Wager;
        }

        m_losesFlags.text = (-flagsLost).ToString("N0");
        m_losesCoins.text = coinsLost.ToString("N0");
    }

    public void ForfeitRace()
    {
        Game.Race.CmdForfeitRace();

        Close();

        ZalnoviaScreenManager.GoToScreen(ScreenNames.RaceWinningsScreen);
    }
}
#endif
