#if RACE_WEEKEND
using UnityEngine;

public class UIRaceWeekendJoinConfirmPopup : ZalnoviaPopupBase<UIRaceWeekendJoinConfirmPopup.Data>
{
    [SerializeField]
    [Header("Race Weekend Join Confirm Popup")]
    private ParticleSystem m_particles = null;

    [SerializeField]
    private ZalnoviaText m_raceName = null;

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);

        m_raceName.text = Game.RaceWeekend.Name;
    }

    public void Continue()
    {
        m_particles.Stop();
        m_particles.Clear();

        Close();

        ZalnoviaScreenManager.GoToScreen(ScreenNames.RaceWeekendScreen);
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
