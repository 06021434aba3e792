#if !LEGACY
using UnityEngine;

public class UIRankingsPopup : ZalnoviaScreenBase
{
    [SerializeField]
    [Header("Drivers")]
    [Header("Ranking Screen")]
    private ZalnoviaAnimatedUI m_tabDrivers = null;

    [SerializeField]
    private GameObject m_panelDrivers = null;

    [SerializeField]
    private F1ScrollRect m_driversRect = null;

    [SerializeField]
    [Header("Teams")]
    private ZalnoviaAnimatedUI m_tabTeams = null;

    [SerializeField]
    private GameObject m_panelTeams = null;

    [SerializeField]
    private Transform m_teamsParent = null;

    [SerializeField]
    private UITeamScrollerItem m_teamItemPrefab = null;

    private UITeamScrollerItem[] m_teamItems = null;

    private bool isFirstShow = true;

    protected override void Awake()
    {
        base.Awake();

        m_teamItemPrefab.gameObject.SetActive(false);
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        m_driversRect.SpawnItems(Game.Race.Cars.NumCars - 1);

        if (isFirstShow)
        {
            isFirstShow = false;
            ShowDrivers();
        }

        CreateTeamItems();

        focusOnTopPlayerDriver();
    }

    public void ShowDrivers()
    {
        m_tabDrivers.SetBool("On", true);
        m_tabTeams.SetBool("On", false);

        m_panelDrivers.SetActive(true);
        m_panelTeams.SetActive(false);

        focusOnTopPlayerDriver();
    }

    private void focusOnTopPlayerDriver()
    {
        var playerCar = Game.Race.Cars.GetLocalPlayerCar(0);
        var localPlayerDriverCar = Game.Race.Cars.GetLocalPlayerCar(1);
        int rankingToFocusOn = System.Math.Min(playerCar.RaceRank, localPlayerDriverCar.RaceRank) - 1;
        m_driversRect.SnapToIndex(rankingToFocusOn, ScrollSnapAlignment.SnapToTop);
    }

    public void ShowTeams()
    {
        CreateTeamItems();

        m_tabDrivers.SetBool("On", false);
        m_tabTeams.SetBool("On", true);

        m_panelDrivers.SetActive(false);
        m_panelTeams.SetActive(true);
    }

    private void CreateTeamItems()
    {
        int numTeams = Game.Race.Cars.NumTeams;

        if (m_teamItems != null && m_teamItems.Length == numTeams)
        {
            return; // no initialisation necessary -- we've already got all of our teams
        }

        while (m_teamsParent.childCount > 0)
        {
            Object.DestroyImmediate(m_teamsParent.GetChild(0).gameObject);
        }

        m_teamItems = new UITeamScrollerItem[numTeams];

        for (int i = 0; i < numTeams; ++i)
        {
            UITeamScrollerItem newTeamItem = Instantiate(m_teamItemPrefab, m_teamsParent);
            newTeamItem.gameObject.name = "Team " + i;
            newTeamItem.Position = i;
            newTeamItem.gameObject.SetActive(true);

            m_teamItems[i] = newTeamItem;
        }
    }
}
#endif
