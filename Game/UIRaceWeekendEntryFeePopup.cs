#if RACE_WEEKEND
using TMPro;
using UnityEngine;

public class UIRaceWeekendEntryFeePopup : ZalnoviaPopupBase<UIRaceWeekendEntryFeePopup.Data>
{
    [SerializeField]
    [Header("Race Weekend Entry Fee Popup")]
    private ZalnoviaText m_title = null;

    [SerializeField]
    [Header("Track")]
    private ZalnoviaImage m_trackFlag = null;

    [SerializeField]
    private ZalnoviaText m_trackCountryName = null;

    [SerializeField]
    [Header("Wager")]
    private ZalnoviaText m_entryFee = null;
    
    [SerializeField]
    private ZalnoviaText m_winnings = null;

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        RaceWeekendData.Round currentRoundData = Game.RaceWeekend.CurrentRoundData;
        RaceWeekendData.Difficulty difficulty = Game.RaceWeekend.PlayerSelectedDifficulty;

        int totalRaces = currentRoundData.NumberOfRaces;
        int currentRace = Game.SessionState.RaceWeekendRacesInRound;
        F1TrackData track = currentRoundData.Races[currentRace].Track;

        m_title.text = Game.Localise(LocalisationKeys.RACE_WEEKEND_PLAY_RACE, currentRace + 1, totalRaces);
        m_entryFee.text = difficulty.PricePerRace.ToString("N0");
        m_winnings.text = difficulty.WinningPerRace.ToString("N0");
        m_trackFlag.sprite = track.CountryFlag;
        m_trackCountryName.text = track.GrandPrixName;
    }

    public void Confirm()
    {
        int eventWager = Game.RaceWeekend.PlayerSelectedDifficulty.PricePerRace;

        if (Game.SessionState.SoftCurrency >= eventWager)
        {
            Close();

            Game.SeriesList.SetAsRaceWeekend();

            ZalnoviaScreenManager.GoToScreen(ScreenNames.MatchmakingScreen);
        }
        else
        {
            ZalnoviaScreenManager.OpenPopup(PopupNames.NotEnoughCurrencyPopup, new UINotEnoughCurrencyPopup.Data(false));
        }
    }

    public class Data : ZalnoviaPopupData
    {
        public Data()
            : base(LocalisationKeys.None, LocalisationKeys.None)
        {
        }
    }
}
#endif
