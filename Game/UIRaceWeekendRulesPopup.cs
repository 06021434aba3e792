#if RACE_WEEKEND
using TMPro;
using UnityEngine;

public class UIRaceWeekendRulesPopup : ZalnoviaPopupBase<ZalnoviaPopupData>
{
    [SerializeField]
    private GameObject[]   m_pages = null;

    [SerializeField]
    private ZalnoviaText      m_pageNumber = null;

    [SerializeField]
    private ZalnoviaText      m_qualifyingRaces = null;

    [SerializeField]
    private ZalnoviaText      m_openingRaces = null;

    [SerializeField]
    private ZalnoviaText      m_alloutRaces = null;

    private int m_currentPage = 0;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        string racesFormat = Game.Localise(LocalisationKeys.X_RACES);
        m_qualifyingRaces.text = string.Format(racesFormat, Game.RaceWeekend.Qualifying1Round.NumberOfRaces);
        m_openingRaces.text = string.Format(racesFormat, Game.RaceWeekend.OpeningRound.NumberOfRaces);
        m_alloutRaces.text = string.Format(racesFormat, Game.RaceWeekend.AllOutRound.NumberOfRaces);

        ShowPage(0);
    }

    public void NextPage()
    {
        if (m_currentPage < (m_pages.Length - 1))
        {
            ShowPage(m_currentPage + 1);
        }
        else
        {
            Close();
            ZalnoviaScreenManager.GoToScreen(ScreenNames.RaceWeekendDifficultyScreen);
        }
    }

    private void ShowPage(int page)
    {
        m_currentPage = Mathf.Clamp(page, 0, m_pages.Length - 1);
        ShowCurrentPage();
    }

    private void ShowCurrentPage()
    {
        for (int i = 0; i < m_pages.Length; ++i)
        {
            m_pages[i].SetActive(i == m_currentPage);
        }

        m_pageNumber.text = string.Format("{0}/{1}", m_currentPage + 1, m_pages.Length);
    }
}
#endif
