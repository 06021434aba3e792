/*
 * Drives the booted game against the REST server by tapping, through each of these areas: the
 * tutorial's flags, the race weekend's join flow, the weekly league and its prize, the linked
 * friends tab, livery purchase and equipping, the AR viewer, and a new player's whole tutorial.
 * Helpers sign up rival players over raw HTTP, read the server's sync state, and step the tutorial
 * by waiting for a step, tapping its dialog or feeding touches. Each test records the exception
 * count at its start and asserts that no new ones were logged. Most tests end on the home screen,
 * so the next test in the shared game starts there. The tutorial test turns on the server's
 * new-player tutorial and clears the save. Its finally block restores the server setting, skips
 * the tutorial and goes home.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Leagues, the race weekend, liveries, the tutorial and the AR viewer, by tapping in the booted
/// game against the REST server stand-in.
/// </summary>
[Collection("Booted game")]
public class LeagueAndTutorialTests
{
    /// <summary>
    /// Shared by every test in the collection, so what one test changes on it is what the next one
    /// starts from, such as the server clock, currencies or liveries.
    /// </summary>
    private readonly BootedGame m_game;

    public LeagueAndTutorialTests(BootedGame game)
    {
        m_game = game;
    }

    /// <summary>
    /// This test holds only while the shared player is past the tutorial. The tutorial test puts
    /// that back in its finally block before any later test runs.
    /// </summary>
    [Fact]
    public void APlayerPastTheTutorialHasTheFlagsItsStepsRaise()
    {
        FTUEManager ftue = Game.FTUE;
        Assert.False(ftue.IsFTUEInProgress);
        Assert.True(ftue.CanUseBackAction && ftue.CanOpenFreeCrate && ftue.ShowFreeCrateTimer);
        Assert.True(ftue.CanPit && ftue.CanCancelPit && ftue.CanSwitchDrivers && ftue.CanChangeSpeed);
        Assert.False(ftue.ShouldFreezeMatchmaking || ftue.ShouldFreezeWorldMap || ftue.IsFTUEInPracticeRace);
    }

    /// <summary>
    /// No exception logged since the given count.
    /// </summary>
    private void NoExceptionsSince(int count)
    {
        // The failure message lists only the exceptions logged after count, so those from earlier
        // tests stay out of it.
        Assert.True(m_game.Exceptions.Count == count, string.Join("\n", m_game.Exceptions.Skip(count)));
    }

    /// <summary>
    /// A rival: a player signed up through the REST stand-in's own API, registered in the
    /// current league event and linked to a Facebook account; answers the rival's own calls.
    /// </summary>
    private Func<string, object, Newtonsoft.Json.Linq.JObject> Rival()
    {
        // The client points at the server's own base address, so the rival talks to the same
        // server the game uses.
        var http = new System.Net.Http.HttpClient { BaseAddress = new Uri(m_game.Server.BaseUrl) };
        // Post captures token and the chain below overwrites it after each login step, so every
        // call after the first carries the newest token as a bearer header.
        string token = null;
        Newtonsoft.Json.Linq.JObject Post(string path, object body)
        {
            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, path)
            {
                Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body ?? new object()))
            };
            if (token != null)
            {
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }
            // The request is sent synchronously; a non-success status fails the test with the path
            // as its message, and the body is parsed as a JSON object.
            var response = http.Send(request);
            Assert.True(response.IsSuccessStatusCode, path);
            return Newtonsoft.Json.Linq.JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }
        // The sign-up chain: the factory's registration token authorises register, whose login
        // token authorises login_v2, whose access token authorises the calls that follow.
        token = (string)Post("reg/factory", new { deviceId = Guid.NewGuid().ToString() })["registrationToken"];
        token = (string)Post("api/game/register", null)["loginToken"];
        token = (string)Post("api/game/login_v2", null)["accessToken"];
        // The current weekly event's id is needed to register the rival in the same league week
        // the player will be in.
        string eventId = (string)Post("api/league/weeklyleague/current", null)["weeklyEvent"]["id"];
        Post("api/league/register", new { eventId });
        // The social link uses a fresh random token, so each rival is a separate linked account.
        // Logging in again afterwards gives an access token issued after the link.
        Post("api/game/associate", new { socialType = "facebook", socialAccessToken = Guid.NewGuid().ToString() });
        token = (string)Post("api/game/login_v2", null)["accessToken"];
        // Answers the local function itself, so a test can keep making authenticated calls as this
        // rival.
        return Post;
    }

    private long ServerCurrency(string currency)
    {
        // Reads one field of the user record from a full sync; numbers come back from the parse as
        // long, hence the cast.
        return (long)((IDictionary<string, object>)m_game.Request("api/game/sync")["user"])[currency];
    }

    [Fact]
    public void TheRaceWeekendIsJoinedThroughItsRulesAndDifficultiesAndItsPopupsShowTheWeekend()
    {
        m_game.Home();
        long coins = ServerCurrency("softCurrency");
        // Taken after Home, so only exceptions from the steps below count against this test.
        int exceptions = m_game.Exceptions.Count;
        m_game.Tap(m_game.Open<UIHomeScreen>(), "ClickRaceButton");
        m_game.RunFramesUntil(() => m_game.Open<UIGameModeSelectScreen>() != null);
        // The round under way ends at its set date, however the time goes on.
        DateTime roundEnd = Game.RaceWeekend.CurrentRoundData.EndDate;
        m_game.RunFrames(10);
        Assert.Equal(roundEnd, Game.RaceWeekend.CurrentRoundData.EndDate);
        m_game.Tap(m_game.Open<UIGameModeSelectScreen>(), "SelectGameMode_RaceWeekend");
        // Two NextPage taps take the rules popup through to the difficulty screen, which is then
        // awaited.
        m_game.Tap(m_game.Open<UIRaceWeekendRulesPopup>(), "NextPage");
        m_game.Tap(m_game.Open<UIRaceWeekendRulesPopup>(), "NextPage");
        m_game.RunFramesUntil(() => m_game.Open<UIRaceWeekendDifficultyScreen>() != null);

        // The hard difficulty costs more than the player has; the first, free to enter, is joined.
        m_game.Tap(m_game.Open<UIRaceWeekendDifficultyScreen>(), "SelectDifficulty", 1);
        m_game.Tap(m_game.Open<UIRaceWeekendJoinPopup>(), "Confirm");
        // The Cancel handler is called with a null GameObject argument; the cast picks that type
        // for the null.
        m_game.Tap(m_game.Open<UINotEnoughCurrencyPopup>(), "Cancel", (GameObject)null);
        // Declining the top-up must leave the weekend unjoined.
        Assert.False(Game.SessionState.DidEnterRaceWeekend);
        m_game.Tap(m_game.Open<UIRaceWeekendDifficultyScreen>(), "SelectDifficulty", 0);
        m_game.Tap(m_game.Open<UIRaceWeekendJoinPopup>(), "Confirm");
        Assert.True(Game.SessionState.DidEnterRaceWeekend);
        // The joined difficulty is index 0, the free one.
        Assert.Equal(0, Game.SessionState.RaceWeekendDifficulty);
        m_game.Tap(m_game.Open<UIRaceWeekendJoinConfirmPopup>(), "Continue");
        m_game.RunFramesUntil(() => m_game.Open<UIRaceWeekendScreen>() != null);

        var weekend = m_game.Open<UIRaceWeekendScreen>();
        m_game.Tap(weekend, "PlayRace");
        // PlayRace only opens the entry fee popup here. Cancelling it leaves the fee unpaid, which
        // the currency checks below rely on.
        Assert.NotNull(m_game.Open<UIRaceWeekendEntryFeePopup>());
        m_game.Tap(m_game.Open<UIRaceWeekendEntryFeePopup>(), "Cancel", (GameObject)null);
        m_game.Tap(weekend, "ShowScoreboard");
        m_game.Tap(m_game.Open<UIRaceWeekendScoreboardPopup>(), "Cancel", (GameObject)null);
        m_game.Tap(weekend, "ShowPrizeInfo", 0);
        Assert.NotNull(m_game.Open<UIRaceWeekendPrizeInfoPopup>());
        m_game.Tap(m_game.Open<UIRaceWeekendPrizeInfoPopup>(), "Cancel", (GameObject)null);

        // Joining costs nothing on either side; the fee is paid race by race.
        Assert.Equal(coins, ServerCurrency("softCurrency"));
        Assert.Equal(coins, Game.SessionState.SoftCurrency);
        NoExceptionsSince(exceptions);
        // The session flag is cleared by hand so later tests don't start as weekend entrants.
        Game.SessionState.DidEnterRaceWeekend = false;
        m_game.Home();
    }

    [Fact]
    public void TheLeaderboardRegistersThePlayerListsItsTabsAndAfterTheWeekClaimsThePrize()
    {
        m_game.Home();
        int exceptions = m_game.Exceptions.Count;
        // Two rivals are signed up first, so the wait below can ask for at least three league
        // rows: the player and both rivals.
        Rival();
        Rival();
        ZalnoviaButton button = m_game.Open<UIHomeScreen>().transform.Find("LeagueButton").GetComponent<ZalnoviaButton>();
        m_game.Click(button);
        var screen = m_game.Open<UILeaderboardScreen>();
        // Reads one of the screen's private scrollers by field name, so the names passed must
        // match its fields.
        F1ScrollRect Tab(string name) => BootedGame.Field<F1ScrollRect>(screen, name);

        // The screen registers the player in the league, whose bucket holds the rivals.
        m_game.RunFramesUntil(() => Game.LeaderboardManager.IsPlayerRegistered() && Tab("m_myLeagueScrollRect").NumItemsInScroller >= 3);
        // The server's view of the player's league data must name the same bucket the game holds.
        var league = (IDictionary<string, object>)m_game.Request("api/league/weeklyleague/current")["playerData"];
        Assert.Equal(Game.LeaderboardManager.BucketID, (string)league["bucketId"]);
        Assert.True(Tab("m_myLeagueScrollRect").NumItemsInScroller >= 3);
        m_game.Tap(screen, "ShowFriendsLeaderboard");
        Assert.True(Tab("m_friendLeaderboardScrollRect").NumItemsInScroller >= 1);
        // The content's three divisions.
        m_game.Tap(screen, "ShowDivisions");
        Assert.Equal(3, Tab("m_divisionScrollRect").NumItemsInScroller);
        m_game.Tap(screen, "ShowLeagueLeaderboard");

        // A visit after the week's end claims the prize and shows the league's end, then the
        // divisions, then the prize's crate.
        m_game.Home();
        // The total card count before the prize, summed over car parts and drivers, so the prize
        // crate's cards can be shown to have arrived.
        int cards = Game.CardManager.GetUniqueComponents().Concat<Card>(Game.CardManager.GetUniqueDrivers()).Sum(card => Game.CardManager.GetCardRecordAmount(card.GUID));
        // Eight days moves the server past the week's end, so the next visit to the league finds
        // the week over and its prize pending.
        m_game.Server.AdvanceClock(TimeSpan.FromDays(8));
        m_game.Click(button);
        m_game.RunFramesUntil(() => m_game.Open<UILeagueEndedScreen>() != null);
        m_game.Tap(m_game.Open<UILeagueEndedScreen>(), "ClickContinue");
        m_game.RunFramesUntil(() => m_game.Open<UILeagueDivisionResultsScreen>() != null);
        m_game.Tap(m_game.Open<UILeagueDivisionResultsScreen>(), "ClickContinue");
        var crate = m_game.Open<UIOpenCratePopup>();
        Assert.NotNull(crate);
        // Counted while the reveal is still open: the crate's cards are already credited by the
        // time its popup appears.
        Assert.True(Game.CardManager.GetUniqueComponents().Concat<Card>(Game.CardManager.GetUniqueDrivers()).Sum(card => Game.CardManager.GetCardRecordAmount(card.GUID)) > cards);
        // Claiming the prize leaves the server with no pending prizes.
        Assert.Empty((List<object>)m_game.Request("api/league/pendingprizes")["pendingEventPrizes"]);
        // Each tap shows the next reward, and the popup closes after the last one, which ends the
        // loop.
        while (crate != null)
        {
            m_game.Tap(crate, "ShowNextReward");
            crate = m_game.Open<UIOpenCratePopup>();
        }
        m_game.RunFramesUntil(() => Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.HomeScreen);
        Assert.Equal(ScreenNames.HomeScreen, Game.ScreenManager.CurrentScreen.ScreenName);
        NoExceptionsSince(exceptions);
        m_game.Home();
    }

    [Fact]
    public void TheFriendsTabConnectsThePlayerToFacebookAndListsTheLinkedRivals()
    {
        m_game.Home();
        int exceptions = m_game.Exceptions.Count;
        // Only the first rival's call function is kept; it later reads that rival's flag
        // leaderboard to find the player there.
        var rival = Rival();
        Rival();
        m_game.Click(m_game.Open<UIHomeScreen>().transform.Find("LeagueButton").GetComponent<ZalnoviaButton>());
        var screen = m_game.Open<UILeaderboardScreen>();
        m_game.Tap(screen, "ShowFriendsLeaderboard");

        // The player signs in to Facebook through the tab's Connect; the server links the account,
        // the link's crate opens and a rival's friends are the player.
        Facebook.Unity.FB.StandInSignIn("fb-player", Guid.NewGuid().ToString());
        // The tab's Connect opens the social login popup, and that popup's own Connect starts the
        // sign-in; the wait then covers the loading popup until the server has answered.
        m_game.Tap(screen, "ConnectToFacebook");
        m_game.Tap(m_game.Open<UISocialLoginPopup>(), "ConnectToFacebook");
        m_game.RunFramesUntil(() => !Game.ScreenManager.IsPopupOpen(PopupNames.LoadingPopup));
        // Collecting the link's crate opens its reveal, which the loop then steps through to the
        // end.
        m_game.Tap(m_game.Open<UISocialLoginPopup>(), "CollectLoginCrate");
        var crate = m_game.Open<UIOpenCratePopup>();
        Assert.NotNull(crate);
        for (; crate != null; crate = m_game.Open<UIOpenCratePopup>())
        {
            m_game.Tap(crate, "ShowNextReward");
        }
        Assert.True(ZalnoviaBackend.Get.CheckAssociation(ZalnoviaSocial.ESocialProvider.k_eFacebook));
        Assert.Contains(rival("api/social/flagleaderboard", null)["leaderboard"], entry => (string)entry["zalnoviaId"] == Game.LoginManager.UserId);

        // The friends tab lists the player and the server's linked players, rivals among them.
        var linked = ((List<object>)m_game.Request("api/social/flagleaderboard")["leaderboard"]).Select(entry => (string)((IDictionary<string, object>)entry)["zalnoviaId"]).ToList();
        // The server must list at least the two rivals among the linked players.
        Assert.True(linked.Count >= 2);
        var tab = BootedGame.Field<F1ScrollRect>(screen, "m_friendLeaderboardScrollRect");
        m_game.Tap(screen, "ShowFriendsLeaderboard");
        // The wait asks for more than one friends row, because the player's own row alone means
        // the list has not loaded.
        m_game.RunFramesUntil(() => Game.LeaderboardManager.GetLeaderboardNumEntries(ELeaderboardType.Friends) > 1);
        // The tab holds one row for each linked player on the server, plus one for the player.
        Assert.Equal(linked.Count + 1, tab.NumItemsInScroller);
        var rows = Enumerable.Range(0, linked.Count + 1).Select(i => Game.LeaderboardManager.GetLeaderboardEntry(ELeaderboardType.Friends, i)).ToList();
        // Both sides are compared as sorted id lists, so the leaderboard's row order and the
        // player's own row don't matter.
        Assert.Equal(linked.OrderBy(id => id), rows.Where(row => !row.IsPlayer).Select(row => row.ZalnoviaID).OrderBy(id => id));

        // Connecting again, the account already linked, ends with the loading popup closed.
        m_game.Tap(screen, "ConnectToFacebook");
        m_game.Tap(m_game.Open<UISocialLoginPopup>(), "ConnectToFacebook");
        m_game.RunFramesUntil(() => !Game.ScreenManager.IsPopupOpen(PopupNames.LoadingPopup));
        Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.LoadingPopup));
        NoExceptionsSince(exceptions);
        m_game.Home();
    }

    /// <summary>
    /// Despite its name, this answers the whole sync, including the liveries and liveryId the
    /// checks below read.
    /// </summary>
    private IDictionary<string, object> ServerUser()
    {
        return m_game.Request("api/game/sync");
    }

    private IEnumerable<string> ServerLiveries()
    {
        // The ids of the liveries the server says the player owns.
        return ((List<object>)ServerUser()["liveries"]).Select(livery => (string)((IDictionary<string, object>)livery)["id"]);
    }

    [Fact]
    public void TheCustomisationScreenListsTheServersLiveriesAndEquipsAndBuysThem()
    {
        // The three livery ids must be exactly the ones the screen shows as items.
        const string free = "11000000-0000-4000-8000-000000000001", bought = "11000000-0000-4000-8000-000000000002", dear = "11000000-0000-4000-8000-000000000003";
        m_game.Home();
        int exceptions = m_game.Exceptions.Count;
        m_game.Tap(m_game.Open<UIPlayerBar>(), "ClickPLayerProfileButton");
        m_game.Tap(m_game.Open<UIPlayerProfilePopup>(), "GoToLiveryScreen");
        m_game.RunFramesUntil(() => m_game.Open<UICarCustomisationScreen>() != null && !GestureController.WaitingForScreens);
        var screen = m_game.Open<UICarCustomisationScreen>();
        // Keyed by each item's private settings id, so taps below can pick a livery by id.
        Dictionary<string, UILiveryItem> liveries = screen.GetComponentsInChildren<UILiveryItem>()
            .ToDictionary(item => (BootedGame.Field<LiverySettings>(item, "m_settings")).Id);
        Assert.Equal(new[] { free, bought, dear }, liveries.Keys.OrderBy(id => id));
        Assert.Equal(6, screen.GetComponentsInChildren<UILiveryColourItem>().Length);

        // Too dear: the not-enough-currency popup, and nothing sent.
        long cash = (long)((IDictionary<string, object>)ServerUser()["user"])["hardCurrency"];
        // This livery costs more than the player's hard currency, so buying it opens the top-up
        // popup and the server never gets it.
        m_game.Tap(liveries[dear], "Select");
        m_game.Tap(screen, "BuySelected");
        m_game.Tap(m_game.Open<UINotEnoughCurrencyPopup>(), "Cancel", (GameObject)null);
        Assert.DoesNotContain(ServerLiveries(), id => id == dear);

        // One the player can afford: bought on both sides, and equipped.
        m_game.Tap(liveries[bought], "Select");
        m_game.Tap(screen, "BuySelected");
        // The purchase is awaited through the local hard currency falling, then ten more frames
        // let the equip reach the server.
        m_game.RunFramesUntil(() => Game.SessionState.PremiumCurrency < cash);
        m_game.RunFrames(10);
        IDictionary<string, object> user = ServerUser();
        // The bought livery costs 15 on both sides; with 40 before, the game and the server both
        // hold 25.
        Assert.Equal(cash - 15, Game.SessionState.PremiumCurrency);
        Assert.Equal(cash - 15, (long)((IDictionary<string, object>)user["user"])["hardCurrency"]);
        Assert.Contains(bought, ServerLiveries());
        Assert.Equal(bought, (string)user["liveryId"]);

        // Equipping an owned livery in another colour changes the server's livery.
        m_game.Tap(liveries[free], "Select");
        m_game.Tap(screen, "ShowTabColours");
        // The colour selector is opened at index 0, and its last colour item is then picked.
        m_game.Tap(screen, "ShowColourSelector", 0);
        UILiveryColourItem colour = screen.GetComponentsInChildren<UILiveryColourItem>().Last();
        m_game.Tap(colour, "Select");
        m_game.RunFrames(10);
        user = ServerUser();
        Assert.Equal(free, (string)user["liveryId"]);
        // The game's primary colour id must equal the server's, and the next line pins it to one
        // fixed id.
        Assert.Equal(Game.Get.PlayerLivery.ColourPrimary.Id, (string)user["liveryColourId"]);
        Assert.Equal("12000000-0000-4000-8000-000000000006", Game.Get.PlayerLivery.ColourPrimary.Id);
        NoExceptionsSince(exceptions);
        m_game.Home();
    }

    [Fact]
    public void TheArViewerScansCyclesLiveriesAndItsScreenshotIsRefused()
    {
        m_game.Home();
        int exceptions = m_game.Exceptions.Count;
        m_game.Tap(m_game.Open<UIPlayerBar>(), "ClickPLayerProfileButton");
        m_game.Tap(m_game.Open<UIPlayerProfilePopup>(), "GoToLiveryScreen");
        // Besides the screen being open, the wait needs the gesture controller to stop waiting for
        // screens before the AR button is clicked.
        m_game.RunFramesUntil(() => m_game.Open<UICarCustomisationScreen>() != null && !GestureController.WaitingForScreens);
        m_game.Click(m_game.Open<UICarCustomisationScreen>().transform.Find("ArButton").GetComponent<ZalnoviaButton>());
        var viewer = m_game.Open<UIARVehicleViewer>();
        // Part and body read the viewer's private fields by name.
        GameObject Part(string name) => BootedGame.Field<GameObject>(viewer, name);
        var body = BootedGame.Field<MeshRenderer>(viewer, "m_bodyMesh");

        // No AR here: no plane is found, so the viewer stays scanning.
        m_game.RunFrames(30);
        // Scanning stays on and placing the car stays off, because no plane is ever found.
        Assert.True(Part("m_scanRoom").activeSelf);
        Assert.False(Part("m_placeCar").activeSelf);

        // The player's livery, then the teams' round to the player's again.
        Assert.Same(Game.Get.PlayerLivery.FinalMaterial, body.material);
        // Right then left steps back to the player's livery, and the second left moves on past it;
        // so stepping either way from the player's reaches a team material.
        m_game.Tap(viewer, "OnToggleLiveryRight");
        Assert.Same(Game.Palette.TeamMaterial(QuaroLia.Team.Rookie), body.material);
        m_game.Tap(viewer, "OnToggleLiveryLeft");
        m_game.Tap(viewer, "OnToggleLiveryLeft");
        Assert.Same(Game.Palette.TeamMaterial(QuaroLia.Team.Ferrari), body.material);

        // Storage is refused: the failed screenshot's popup.
        m_game.Tap(viewer, "OnScreenshot");
        Assert.NotNull(m_game.Open<UIConfirmPopup>());
        m_game.Tap(m_game.Open<UIConfirmPopup>(), "Cancel", (GameObject)null);
        // The way out of the viewer is back.
        Assert.True(Part("m_exitARMode").activeSelf);
        NoExceptionsSince(exceptions);
        m_game.Home();
    }

    /// <summary>
    /// A tap on the tutorial's dialog once its message has come in (the end of the message's
    /// animation, which the engine would signal).
    /// </summary>
    private void TapDialog()
    {
        FTUEUI ui = Game.FTUE.FTUEUIInstance;
        // MessageFinished is called by hand in place of the animation's end, before the Next tap.
        ui.MessageFinished();
        m_game.Tap(ui.FTUEDialog, "Next");
    }

    /// <summary>
    /// Frames until the tutorial shows the given step.
    /// </summary>
    private void Step(string id)
    {
        // Runs up to ten rounds of RunFramesUntil, stopping once the step is both current and
        // visible. On failure, the assertion names the step that is showing instead.
        for (int i = 0; i < 10 && !(Game.FTUE.CurrentStepId == id && Game.FTUE.IsStepVisible); i++)
        {
            m_game.RunFramesUntil(() => Game.FTUE.CurrentStepId == id && Game.FTUE.IsStepVisible);
        }
        Assert.True(Game.FTUE.CurrentStepId == id && Game.FTUE.IsStepVisible, id + " is not shown: " + Game.FTUE.CurrentStepId);
    }

    /// <summary>
    /// Once the tutorial's message has come in, fingers on the screen for ten frames, at the
    /// points given for each frame.
    /// </summary>
    private void Touch(Func<int, Vector2[]> fingers)
    {
        // The message is marked finished first, then two frames pass before any touch.
        Game.FTUE.FTUEUIInstance.MessageFinished();
        m_game.RunFrames(2);
        for (int frame = 0; frame < 10; frame++)
        {
            // fingers is asked for each frame's points. An empty array means no finger down, so a
            // single-frame array makes a tap.
            Input.StandInTouch(fingers(frame));
            m_game.RunFrames(1);
        }
        // Three trailing frames let the tutorial react to the gesture before the next Step check.
        m_game.RunFrames(3);
    }

    private static T RaceScreenPart<T>(UIRaceScreen race, string name)
    {
        return BootedGame.Field<T>(race, name);
    }

    [Fact]
    public void ANewPlayerIsTaughtFromTheTermsThroughTheTrainingRaceTheCrateAndTheCardsToTheFirstDuel()
    {
        m_game.Home();
        int exceptions = m_game.Exceptions.Count;
        // Only for this test do new players start in the tutorial; the finally block sets this
        // back.
        m_game.Server.NewPlayersHaveFinishedTutorial = false;
        try
        {
            bool booted = false;
            // The boot-complete log line marks the end of the reboot that ClearSave starts; the
            // handler is removed as soon as it is seen or the tries run out.
            Application.LogCallback boot = (message, stackTrace, type) => booted |= message == "[Boot] Complete...";
            Application.logMessageReceived += boot;
            m_game.ClearSave();
            for (int i = 0; i < 10 && !booted; i++)
            {
                m_game.RunFramesUntil(() => booted);
            }
            Application.logMessageReceived -= boot;
            Assert.NotNull(m_game.Open<UIFTUEIntroScreen>());
            // A sign-in to a Facebook account the server has no player for (not one an earlier test
            // signed in to) says so.
            ZalnoviaSocial.Get.LogOut(ZalnoviaSocial.ESocialProvider.k_eFacebook);
            Facebook.Unity.FB.StandInSignIn("fb-newcomer", Guid.NewGuid().ToString());
            m_game.Tap(m_game.Open<UIFTUEIntroOverlay>(), "SignInToFacebook");
            m_game.RunFramesUntil(() => m_game.Open<UIYesNoPopup>() != null);
            UIYesNoPopup noAccount = m_game.Open<UIYesNoPopup>();
            // The header and body labels must carry these two keys' names as their text.
            Assert.Equal(new[] { nameof(LocalisationKeys.FACEBOOK_LOGIN_TITLE), nameof(LocalisationKeys.FACEBOOK_LOGIN_FTUE_ERROR) },
                new[] { "m_headerLabel", "m_textLabel" }.Select(label => BootedGame.Field<ZalnoviaTextPro>(noAccount, label).text));
            m_game.Tap(noAccount, "PressYes");
            // Clearing the sign-in and logging out leaves the new player with no social link
            // before the terms are accepted.
            Facebook.Unity.FB.StandInSignIn(null, null);
            ZalnoviaSocial.Get.LogOut(ZalnoviaSocial.ESocialProvider.k_eFacebook);
            m_game.Tap(m_game.Open<UIFTUEIntroScreen>(), "AcceptTerms");
            Step("Intro");
            TapDialog();
            TapDialog();
            Step("FTUE Liveries");
            m_game.RunFramesUntil(() => m_game.Open<UICarCustomisationScreen>() != null && !GestureController.WaitingForScreens);
            m_game.Tap(m_game.Open<UICarCustomisationScreen>(), "FTUEAdvance");
            Step("Race Setup");

            // The training race: the player starts it, then is shown the camera, the drivers,
            // their speed, the tyres and the pit stop.
            m_game.RunFrames(80);
            m_game.Tap(m_game.Open<UIFTUEStartOfRaceOverlay>(), "StartRace");
            // A tap on the track toggles the camera, a drag turns it, a pinch zooms it out.
            Step("Race Camera Toggle");
            // One finger at the centre on frame 0 only, then none: a tap.
            Touch(frame => frame == 0 ? new[] { new Vector2(Screen.width / 2f, Screen.height / 2f) } : new Vector2[0]);
            Step("Race Camera Rotate");
            var middle = new Vector2(Screen.width / 2f, Screen.height / 2f);
            // One finger starting at the centre and moving 10 pixels right each frame: a 90-pixel
            // drag over frames 0 to 9.
            Touch(frame => new[] { middle + Vector2.right * 10f * frame });
            Step("Race Camera Zoom");
            // Two fingers 400 pixels apart on frame 0, each moving 10 pixels toward the centre per
            // frame, end 220 apart on frame 9: a pinch.
            Touch(frame => new[] { middle - Vector2.right * (200f - 10f * frame), middle + Vector2.right * (200f - 10f * frame) });
            Step("Race Drivers");
            var race = m_game.Open<UIRaceScreen>();
            m_game.Tap(race, "SelectDriver", 1);
            Step("Race Drivers Info");
            TapDialog();
            Step("Race Speed");
            // The pit and speed controls are private fields of the race screen, read for the first
            // driver.
            m_game.Tap(RaceScreenPart<UIDrivingStyleControls>(race, "m_driver1EngineMode"), "SetDrivingStyle_Attack");
            Step("Race Speed Info");
            TapDialog();
            TapDialog();
            Step("Race Tyre Wear");
            TapDialog();
            TapDialog();
            Step("Race Pit Stop");
            m_game.Tap(race, "OpenStrategyMenu", 0);
            m_game.Tap(RaceScreenPart<UIPitControls>(race, "m_driver1PitControls"), "SelectHard");
            Step("Race Pit Stop Info");
            TapDialog();

            // The race runs to its end; its winnings lead home, where the tutorial crate waits in
            // the first slot: the player picks it, unlocks it, waits for it and opens it.
            for (int i = 0; i < 10 && Game.ScreenManager.CurrentScreen.ScreenName != ScreenNames.RaceWinningsScreen; i++)
            {
                // The race takes many frames, so the wait for the winnings screen is repeated up
                // to ten times.
                m_game.RunFramesUntil(() => Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.RaceWinningsScreen);
            }
            m_game.RunFrames(30);
            m_game.Tap(Game.ScreenManager.CurrentScreen, "ClickContinue");
            Step("FTUE_BACK_FROM_TRAINING_RACE");
            TapDialog();
            Step("FrontEnd Select Crate");
            UICrateSlot slot = m_game.Open<UIHomeScreen>().GetComponentsInChildren<UICrateSlot>().Single(crate => crate.m_slotIndex == 0);
            // The crate in slot 0 must be the tutorial's own.
            Assert.True(CrateManager.Get.GetCrateRecordInSlot(0).IsFTUECrate);
            m_game.Tap(slot, "OnClick");
            Step("FrontEnd Unlock Crate");
            m_game.Tap(m_game.Open<UICrateInfoPopup>(), "ClickStartUnlockButton");
            for (int i = 0; i < 10 && !CrateManager.Get.GetCrateRecordInSlot(0).Unlocked; i++)
            {
                // Unlocking takes time, so the wait for slot 0 to unlock is repeated up to ten
                // times.
                m_game.RunFramesUntil(() => CrateManager.Get.GetCrateRecordInSlot(0).Unlocked);
            }
            m_game.Tap(slot, "OnClick");
            Step("FrontEnd Open Crate");
            for (var crate = m_game.Open<UIOpenCratePopup>(); crate != null; crate = m_game.Open<UIOpenCratePopup>())
            {
                m_game.Tap(crate, "ShowNextReward");
            }

            // Back home with the starter cards, on both sides, and the tutorial's flags.
            Step("FTUE_POST_OPEN_CRATE");
            m_game.RunFrames(10);
            var sync = m_game.Request("api/game/sync");
            var deck = (IDictionary<string, object>)sync["deck"];
            // Each starter card must be owned in the game and present in the server's deck, among
            // either its drivers or its car parts.
            foreach (string card in new[] { "d0000000-0000-4000-8000-000000000001", "d0000000-0000-4000-8000-000000000002", "c0000000-0000-4000-8000-000000000031" })
            {
                Assert.True(Game.CardManager.DoesOwnCard(card), card);
                Assert.Contains(((List<object>)deck["drivers"]).Concat((List<object>)deck["carparts"]), entry => (string)((IDictionary<string, object>)entry)["cardId"] == card);
            }
            var flags = (IDictionary<string, object>)((IDictionary<string, object>)sync["ftueProgress"])["ftueFlags"];
            // Both reward flags must read 2 on the server.
            Assert.Equal(2L, flags[FTUEManager.kTrainingRaceRewardedFlag]);
            Assert.Equal(2L, flags[FTUEManager.kStarterCardsRewardedFlag]);
            TapDialog();
            Step("FrontEnd Open Cards Screen");
            NoExceptionsSince(exceptions);

            // A second boot resumes where the player left: the crate opened, the starter cards had.
            Restart();
            Step("FTUE_POST_OPEN_CRATE");

            // The cards screen: the player assigns two drivers, then the outro leads to a duel,
            // whose qualifying ends the tutorial.
            TapDialog();
            Step("FrontEnd Open Cards Screen");
            // The cards button is a private field of the bottom bar.
            m_game.Click(BootedGame.Field<ZalnoviaButton>(m_game.Open<UIBottomBar>(), "m_buttonCards"));
            Step("FrontEnd Assign Driver");
            UILootCard[] drivers = m_game.Open<UICardsScreenDriversOverlay>().GetComponentsInChildren<UILootCard>();
            // The third and fourth drivers in the overlay go to slots 0 and 1, and the loadout
            // check at the end expects their ids in that order.
            m_game.Tap(drivers[2], "TapInventoryItem");
            m_game.Tap(m_game.Open<UICardStatsPopup>(), "AssignToSlot", 0);
            Step("FrontEnd Driver Assigned");
            m_game.Tap(drivers[3], "TapInventoryItem");
            m_game.Tap(m_game.Open<UICardStatsPopup>(), "AssignToSlot", 1);
            Step("FTUE Outro");
            m_game.RunFramesUntil(() => !GestureController.WaitingForScreens);
            TapDialog();
            Step("FTUE_SERIES");
            m_game.RunFramesUntil(() => m_game.Open<UIHomeScreen>() != null);
            m_game.Tap(m_game.Open<UIHomeScreen>(), "ClickRaceButton");
            Step("FrontEnd Duels");
            m_game.Tap(m_game.Open<UIGameModeSelectScreen>(), "SelectGameMode_Duel");
            m_game.Tap(m_game.Open<UISeriesScreen>(), "SelectSeries", 0);
            Step("FrontEnd Qualifying");
            TapDialog();
            Assert.False(Game.FTUE.IsFTUEInProgress);
            // After qualifying's dialog the save's step reads FTUE_END, the value a later boot
            // resumes from.
            Assert.Equal("FTUE_END", ZalnoviaSaveManager<Save>.Current.m_currentFTUEStep);
            TeamLoadout loadout = Game.SeriesList.GetPlayerLoadout();
            Assert.Equal(new[] { "d0000000-0000-4000-8000-000000000003", "d0000000-0000-4000-8000-000000000004" }, new[] { loadout.Driver1.GUID, loadout.Driver2.GUID });
            NoExceptionsSince(exceptions);
        }
        finally
        {
            // Back to a player past the tutorial, on the home screen.
            m_game.Server.NewPlayersHaveFinishedTutorial = true;
            // Skip leaves the game past the tutorial, whichever step a failed assertion stopped
            // at, and Home puts it back on the home screen for later tests.
            Game.FTUE.Skip();
            m_game.Home();
        }
    }

    /// <summary>
    /// The debug panel's Restart Game, to the end of the boot.
    /// </summary>
    private void Restart()
    {
        // The touch is held for one frame before Restart Game is pressed on the debug panel, and
        // another frame passes after the press.
        Input.StandInTouch(3);
        m_game.RunFrames(1);
        GUILayout.StandInPress("Restart Game");
        m_game.RunFrames(1);
        // RunUntilBooted is given a limit of 36000 and must answer null; any other answer is shown
        // as the failure.
        Assert.Null(m_game.Scene.RunUntilBooted(36000));
    }
}
