/*
 * Shows the end-of-race team list and moves to the winnings screen after a short countdown.
 * Transition in stops the race ambience, rebuilds one item per team and starts the timer. Once
 * fully in, it plays the race-ended music and, on a win, the win music as well. Update counts the
 * timer down and leaves the screen when it reaches zero, and transition out destroys the items.
 */
using UnityEngine;

using TMPro;

public class UIRaceFinishedScreen : ZalnoviaScreenBase
{
    [Header("Race Finished Screen")]
    [SerializeField]
    private ZalnoviaTextPro m_countdownText;

    [SerializeField]
    private Transform m_teamsParent;

    [SerializeField]
    private UITeamScrollerItem m_teamItemPrefab;

    private float m_timer;

    [SerializeField]
    private float m_timeBeforeMovingOnToNextScreen = 3f;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.StopAmbient, new object[] { "Race_Ambient", 1f, 1f });

        CreateTeamItems();

        m_timer = m_timeBeforeMovingOnToNextScreen;
    }

    public override void OnHasTransitionedIn()
    {
        base.OnHasTransitionedIn();

        var result = Game.Race.RaceResult;
        bool isWin = result == RaceResult.Win;

        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayMusic, new object[] { "Race_Ended", 1f, 1f, false, false });

        if (isWin)
        {
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayMusic, new object[] { "Race_Won", 1f, 1f, true, false });
        }
    }

    public override void OnHasTransitionedOut()
    {
        base.OnHasTransitionedOut();

        DestroyTeamItems();
    }

    void Update()
    {
        // The timer is clamped to 0 when it expires, so this block and ContinueToNextScreen run
        // only once per transition in. The label shows the time rounded up: 2.4 seconds left
        // displays 3.
        if (m_timer > 0f)
        {
            m_timer -= Time.deltaTime;
            if (m_timer <= 0f)
            {
                m_timer = 0f;
                ContinueToNextScreen();
            }

            m_countdownText.text = Mathf.CeilToInt(m_timer).ToString("N0");
        }
    }

    private void CreateTeamItems()
    {
        int numTeams = Game.Race.Cars.NumTeams;

        // hide prefab
        m_teamItemPrefab.gameObject.SetActive(false);

        DestroyTeamItems();

        // create items
        for (int i = 0; i < numTeams; i++)
        {
            UITeamScrollerItem item = Instantiate(m_teamItemPrefab, m_teamsParent);
            // Each clone gets its zero-based team index, from 0 to NumTeams - 1.
            item.Position = i;
            item.gameObject.SetActive(true);
        }
    }

    private void DestroyTeamItems()
    {
        while (m_teamsParent.childCount > 0)
        {
            // DestroyImmediate is needed because childCount drops only once the child is actually
            // gone. With a deferred destroy this loop would never end.
            DestroyImmediate(m_teamsParent.GetChild(0).gameObject);
        }
    }

    private void ContinueToNextScreen()
    {
        ZalnoviaScreenManager.GoToScreen(ScreenNames.RaceWinningsScreen);
    }
}
