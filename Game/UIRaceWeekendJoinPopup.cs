#if RACE_WEEKEND
using TMPro;
using UnityEngine;

public class UIRaceWeekendJoinPopup : ZalnoviaPopupBase<UIRaceWeekendJoinPopup.Data>
{
    [SerializeField]
    [Header("Race Weekend Join Popup")]
    private ZalnoviaText m_title = null;

    [SerializeField]
    private ZalnoviaText m_entryFee = null;

    [SerializeField]
    private CountdownTimer m_roundEndTimer = null;

    [SerializeField]
    private UIRaceWeekendQualifyingRounds m_qualifyingRounds = null;

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);

        RaceWeekendData.Difficulty difficulty = data.Difficulty;
        m_title.text = Game.Localise(difficulty.Name.Value);
        m_entryFee.text = difficulty.EntryFee.ToString("N0");

        m_qualifyingRounds.Show(Game.RaceWeekend);
        m_roundEndTimer.TargetDate = Game.RaceWeekend.CurrentRoundData.EndDate;
    }

    public void Confirm()
    {
        if (Game.SessionState.SoftCurrency >= m_data.Difficulty.EntryFee)
        {
            int newDifficulty = -1;

            for (int i = 0; i < Game.RaceWeekend.Difficulties.Length; ++i)
            {
                if (Game.RaceWeekend.Difficulties[i] == m_data.Difficulty)
                {
                    newDifficulty = i;
                    break;
                }
            }

            Game.SessionState.DidEnterRaceWeekend = true;
            Game.SessionState.RaceWeekendDifficulty = newDifficulty;

            Close();

            ZalnoviaScreenManager.OpenPopup(PopupNames.RaceWeekendJoinConfirmPopup);
        }
        else
        {
            ZalnoviaScreenManager.OpenPopup(PopupNames.NotEnoughCurrencyPopup, new UINotEnoughCurrencyPopup.Data(false));
        }
    }

    public class Data : ZalnoviaPopupData
    {
        public Data(RaceWeekendData.Difficulty difficulty)
            : base(LocalisationKeys.None, LocalisationKeys.None)
        {
            Difficulty = difficulty;
        }

        public RaceWeekendData.Difficulty Difficulty { get; protected set; }
    }
}
#endif
