using System.Linq;
using QuaroLia;
using UnityEngine;

/// <summary>
/// After a race or a forfeit: asks the server for the race's winnings (the round-up), after ending
/// a tutorial's easy race there, and shows what they brought, the coins and flags won or lost and the crate won; Continue goes on to the
/// league's standings where the player is in a league, else home.
/// </summary>
public class UIRaceWinningsScreen : ZalnoviaScreenBase
{
    [SerializeField]
    [Header("Race Winnings Screen")]
    private GameObject m_wonTitle = null;

    [SerializeField]
    private GameObject m_lostTitle = null;

    [SerializeField]
    private ZalnoviaTextPro m_coins = null;

    [SerializeField]
    private ZalnoviaTextPro m_flags = null;

    [SerializeField]
    private GameObject m_crateWon = null;

    [SerializeField]
    private UICrateIcon m_crateIcon = null;

    [SerializeField]
    private GameObject m_continueButton = null;

    private int m_softCurrency;
    private int m_totalFlags;
    private bool m_roundUpIn;

    /// <summary>
    /// The round-up is in, and Continue shows.
    /// </summary>
    public bool IsContinueShown
    {
        get { return m_roundUpIn; }
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        // A forfeited race is lost.
        bool won = Game.Race != null && Game.Race.RaceResult == RaceResult.Win;
        m_wonTitle.SetActive(won);
        m_lostTitle.SetActive(!won);

        m_coins.text = string.Empty;
        m_flags.text = string.Empty;
        m_crateWon.SetActive(false);
        m_continueButton.SetActive(false);

        // What the round-up changes is what the race brought.
        m_softCurrency = Game.SessionState.SoftCurrency;
        m_totalFlags = Game.SessionState.GetTotalFlags();

        // An easy race of the tutorial's, which the server started (StartEasyRace), is ended there
        // first: the server completes its flag and pays it, with the boosts the race used and the
        // points the simulation settled, as the race server reports a duel's (a forfeit's retired
        // cars score none).
        if (FakeServer.Race != null && FakeServer.Race.IsEasyRace && !Game.MatchMaking.ForceEasy)
        {
            ServerCar[] cars = FakeServer.Race.Cars.Where(car => car.TeamIndex == Game.Race.PlayerTeamIndex).OrderBy(car => car.DriverIndex).ToArray();
            BackendAPI.EndEasyRace(won, cars.Sum(car => car.Score),
                cars.Select(car => car.Boost != null ? car.Boost.Guid : string.Empty).ToArray(),
                cars.Select(car => car.Boost != null ? car.Boost.Used : 0).ToArray(),
                response => Game.MatchMaking.GetWinnings(ShowWinnings),
                () => Game.MatchMaking.GetWinnings(ShowWinnings));
        }
        else
        {
            Game.MatchMaking.GetWinnings(ShowWinnings);
        }
    }

    private void ShowWinnings(CrateRecord[] crates)
    {
        ShowChange(m_coins, Game.SessionState.SoftCurrency - m_softCurrency);
        ShowChange(m_flags, Game.SessionState.GetTotalFlags() - m_totalFlags);

        m_crateWon.SetActive(crates.Length > 0);
        if (crates.Length > 0)
        {
            m_crateIcon.CrateType = crates[0].Type;
        }

        m_continueButton.SetActive(true);
        m_roundUpIn = true;
    }

    private void ShowChange(ZalnoviaTextPro label, int change)
    {
        label.text = (change > 0 ? "+" : string.Empty) + change.ToString("N0");
        label.color = change < 0 ? Game.Palette.LoseResourceColor : Game.Palette.GainResourceColor;
    }

    public void ClickContinue()
    {
        m_roundUpIn = false;
        Game.MatchMaking.EndMatch();

        if (Game.LeaderboardManager.IsPlayerRegistered())
        {
            GoToScreen(ScreenNames.LeaderboardPositionUpdatedScreen);
        }
        else
        {
            GoToScreen(ScreenNames.HomeScreen);
        }
    }
}
