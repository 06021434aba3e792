#if RACE_WEEKEND
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIRaceWeekendScoreboardPopup : ZalnoviaPopupBase<UIRaceWeekendScoreboardPopup.Data>
{
    [SerializeField]
    [Header("Race Weekend Scoreboard")]
    private ZalnoviaText m_scoreLabel = null;

    [SerializeField]
    private RectTransform m_currentRaceIndicator = null;

    [SerializeField]
    [Header("Tabs")]
    private GameObject m_tabQualifyingActive = null;

    [SerializeField]
    private GameObject m_tabOpeningActive = null;

    [SerializeField]
    private GameObject m_tabAllOutActive = null;

    [Header("Player Profile")]
    [SerializeField]
    private PlayerProfile m_playerProfile = null;
    
    [SerializeField]
    private ZalnoviaText m_playerName = null;
    
    [SerializeField]
    private ZalnoviaImage m_playerImage = null;
    
    [SerializeField]
    private ZalnoviaText m_playerFlags = null;

    [SerializeField]
    private Color m_hasPoints;

    [SerializeField]
    private Color m_doesntHavePoints;

    [Header("Race Points")]
    [SerializeField]
    private ZalnoviaText[] m_racePoints = new ZalnoviaText[10];

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);

        int totalScore = data.RacePoints.Sum();
        int racesFinished = data.RacePoints.Length;

        m_playerName.text = m_playerProfile.Current.UserName;
        m_playerImage.sprite = m_playerProfile.ProfilePic;
        m_playerFlags.text = Game.SessionState.GetTotalFlags().ToString();

        m_scoreLabel.text = Game.Localise(LocalisationKeys.RACE_WEEKEND_SCOREBOARD_SCORE, totalScore);

        ShowPoints(data.RacePoints);

        SetCurrentRacePosition(racesFinished);
    }
    
    private void SetCurrentRacePosition(int currentRace)
    {
        RectTransform racePointTransform = m_racePoints[Mathf.Clamp(currentRace, 0, m_racePoints.Length - 1)].GetComponent<RectTransform>();
        m_currentRaceIndicator.SetParent(racePointTransform.parent);
        m_currentRaceIndicator.anchoredPosition = Vector2.zero;
    }

    private void ShowPoints(int[] points)
    {
        for (int i = 0; i < m_racePoints.Length; ++i)
        {
            bool hasPoint = i < points.Length;

            m_racePoints[i].text = hasPoint ? points[i].ToString("N0") : "-";
            m_racePoints[i].color = hasPoint ? m_hasPoints : m_doesntHavePoints;
        }
    }

    public void ShowTabQualifying()
    {
        m_tabQualifyingActive.SetActive(true);
        m_tabOpeningActive.SetActive(false);
        m_tabAllOutActive.SetActive(false);
    }
    
    public void ShowTabOpening()
    {
        m_tabQualifyingActive.SetActive(false);
        m_tabOpeningActive.SetActive(true);
        m_tabAllOutActive.SetActive(false);
    }
    
    public void ShowTabAllOut()
    {
        m_tabQualifyingActive.SetActive(false);
        m_tabOpeningActive.SetActive(false);
        m_tabAllOutActive.SetActive(true);
    }

    public class Data : ZalnoviaPopupData
    {
        public int[] RacePoints = new int[] { 145, 24, 133 };

        public Data()
            : base(LocalisationKeys.None, LocalisationKeys.None)
        {
        }

        public Data(LocalisationKeys title, LocalisationKeys body)
            : base(title, body)
        {
        }
    }
}
#endif
