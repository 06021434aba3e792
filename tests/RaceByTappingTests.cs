using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuaroLia;
using QuaroLia.Messages;
using UnityEngine;
using Xunit;
using Zalnovia.Core.UDP;

/// <summary>
/// A race as a player runs it, in the booted game: from the home screen's race button through the
/// game mode, series, matchmaking, track loading and qualifying screens, the race and its
/// controls, to the race-finished and winnings screens and back home; each step through the
/// handlers the screens' buttons call.
/// </summary>
[Collection("Booted game")]
public class RaceByTappingTests
{
    private const string k_overtake = "b0000000-0000-4000-8000-000000000001";
    private const string k_oneOvertake = "5e000000-0000-4000-8000-000000000007";
    private const string k_grip = "b0000000-0000-4000-8000-000000000002";
    private const string k_oneGrip = "5e000000-0000-4000-8000-000000000009";

    private readonly BootedGame m_game;

    private readonly int m_logged;

    public RaceByTappingTests(BootedGame game)
    {
        m_game = game;
        m_logged = game.Exceptions.Count;
    }

    /// <summary>
    /// Frames of a tenth of a second until the condition holds (for half a minute at most: the
    /// race server runs in real time).
    /// </summary>
    private static void Until(Func<bool> done)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < 30 && !done())
        {
            EngineHost.RunFrame(1f / 10f);
            System.Threading.Thread.Sleep(1);
        }
    }

    private static ScreenNames Current => Game.ScreenManager.CurrentScreen.ScreenName;

    private IDictionary<string, object> ServerUser => (IDictionary<string, object>)m_game.Request("api/game/sync")["user"];

    private long ServerBoosts(string id)
    {
        var boosts = (List<object>)((IDictionary<string, object>)m_game.Request("api/game/sync")["deck"])["boosts"];
        return boosts.Cast<IDictionary<string, object>>().Where(boost => (string)boost["cardId"] == id).Sum(boost => (long)boost["amount"]);
    }

    /// <summary>
    /// An online race with the player's currencies set on the server (as support would) for what
    /// the test buys, put back afterwards; the race server at ten times real time from the start,
    /// or only from the race on (the qualifying countdown then lasts long enough to shop in).
    /// </summary>
    private void Online(int softCurrency, bool fastQualifying, Action race)
    {
        int[] currencies = { Game.SessionState.SoftCurrency, Game.SessionState.PremiumCurrency };
        m_game.Server.SetCurrencies(softCurrency, 0);
        m_game.RaceServer.Speed = fastQualifying ? 10f : 1f;
        try
        {
            race();
        }
        finally
        {
            m_game.RaceServer.Speed = 1f;
            m_game.Server.SetCurrencies(currencies[0], currencies[1]);
            m_game.Request("api/game/storecontent");
        }
    }

    /// <summary>
    /// From the home screen's race button, the game mode, the first series, then matchmaking, the
    /// track's loading and the qualifying laps, to the qualifying screen's tyre and ready panel.
    /// </summary>
    private UIAutoQualifyingScreen ToQualifying(string gameMode)
    {
        m_game.Home();
        m_game.Tap(m_game.Open<UIHomeScreen>(), "ClickRaceButton");
        m_game.Tap(m_game.Open<UIGameModeSelectScreen>(), gameMode);
        Until(() => Game.MatchMaking.CanStartMatchmaking);
        m_game.Tap(m_game.Open<UISeriesScreen>(), "SelectSeries", 0);
        Assert.Equal(ScreenNames.MatchmakingScreen, Current);
        // From the rival found on, the loading header lies over the track's loading and qualifying.
        Until(() => Current == ScreenNames.TrackLoadingScreen);
        Assert.NotNull(m_game.Open<UITrackLoadingHeaderOverlay>());
        Until(() => Current == ScreenNames.QualifyingScreen && Game.Race.RaceMode == RaceMode.PreRace);
        var qualifying = m_game.Open<UIAutoQualifyingScreen>();
        Assert.True(BootedGame.Field<GameObject>(qualifying, "m_startRaceScreen").activeInHierarchy);
        // It shows the track's laps, each weather with its temperature, and the series.
        var header = m_game.Open<UITrackLoadingHeaderOverlay>();
        Assert.Equal(Game.Race.LapCount.ToString("N0"), BootedGame.Field<ZalnoviaTextPro>(header, "m_lapCount").text);
        Assert.All(BootedGame.Field<Array>(header, "m_weatherRace").Cast<object>(), weather => Assert.Matches(@"^\d+$", BootedGame.Field<ZalnoviaTextPro>(weather, "m_temperature").text));
        Assert.Equal(Game.SeriesList.CurrentSeries.m_seriesTitle, BootedGame.Field<ZalnoviaTextPro>(header, "m_seriesName").text);
        Assert.Equal(Game.SeriesList.CurrentSeries.m_seriesDifficulty, BootedGame.Field<ZalnoviaTextPro>(header, "m_seriesDifficulty").text);
        return qualifying;
    }

    /// <summary>
    /// Each driver's tyres, then ready: the countdown's lights, and the race.
    /// </summary>
    private void ReadyUp(UIAutoQualifyingScreen qualifying, ETyreType tyres)
    {
        m_game.Tap(BootedGame.Field<UIQualifyingDriver>(qualifying, "m_playerDriver0"), "SetTyres", tyres);
        m_game.Tap(BootedGame.Field<UIQualifyingDriver>(qualifying, "m_playerDriver1"), "SetTyres", tyres);
        m_game.Tap(qualifying, "PlayerReady");
        Until(() => Current == ScreenNames.RaceScreen && Game.Race.RaceMode == RaceMode.Race);
        Assert.Equal(RaceMode.Race, Game.Race.RaceMode);
        Assert.Null(m_game.Open<UITrackLoadingHeaderOverlay>());
        // The lights came on in pairs, four pairs by the count of one.
        Assert.All(BootedGame.Field<ZalnoviaImage[]>(UnityEngine.Object.FindObjectOfType<UICountdownScreen>(), "lights").Take(8), light => Assert.True(light.gameObject.activeSelf));
    }

    /// <summary>
    /// The race to its end, the race-finished screen, and the winnings screen.
    /// </summary>
    private UIRaceWinningsScreen ToWinnings()
    {
        Until(() => Current == ScreenNames.RaceFinishedScreen);
        Assert.Equal(ScreenNames.RaceFinishedScreen, Current);
        ClientRace.SetSpeed(1f);
        return Winnings();
    }

    /// <summary>
    /// The winnings screen, with the round-up in.
    /// </summary>
    private UIRaceWinningsScreen Winnings()
    {
        Until(() => Current == ScreenNames.RaceWinningsScreen);
        // The screen comes in, then the round-up.
        m_game.RunFrames(5);
        var winnings = m_game.Open<UIRaceWinningsScreen>();
        Until(() => BootedGame.Field<GameObject>(winnings, "m_continueButton").activeSelf);
        Assert.True(BootedGame.Field<GameObject>(winnings, "m_continueButton").activeSelf);
        return winnings;
    }

    /// <summary>
    /// Continue, through the league's standings where the player is in a league, to the home
    /// screen, the race ended.
    /// </summary>
    private void Continue(UIRaceWinningsScreen winnings)
    {
        m_game.Tap(winnings, "ClickContinue");
        Until(() => Current != ScreenNames.RaceWinningsScreen);
        if (Current == ScreenNames.LeaderboardPositionUpdatedScreen)
        {
            m_game.Tap(m_game.Open<UILeaderboardPositionUpdatedScreen>(), "ClickContinue");
        }
        Until(() => Current == ScreenNames.HomeScreen);
        Assert.Equal(ScreenNames.HomeScreen, Current);
        Assert.Null(Game.Race);
        // No screen of the race logged an exception on the way.
        Assert.Empty(m_game.Exceptions.Skip(m_logged));
    }

    [Fact]
    public void ALocalRaceRunsByTappingFromTheRaceButtonToTheWinningsAndASecondLoadsTheTrackAgain()
    {
        for (int race = 0; race < 2; race++)
        {
            int racesFinished = SaveManager.Current.m_racesFinished;
            ReadyUp(ToQualifying("SelectGameMode_LocalMatch"), ETyreType.Hard);
            Assert.NotNull(FakeServer.Race);
            Assert.Equal(1 + 2 * 12, Game.Race.Cars.NumCars);
            // The other teams' cars race in view too.
            m_game.RunFrames(2);
            Assert.Contains(Game.Race.Cars, car => !car.IsPlayerOrRival && !car.IsSafetyCar && BootedGame.Field<GameObject>(car.Effects, "m_model").activeSelf);
            Assert.All(FakeServer.Race.Cars.Where(car => car.TeamIndex == Game.Race.PlayerTeamIndex), car => Assert.Equal(ETyreType.Hard, car.CurrentTyres));
            ClientRace.SetSpeed(10f);
            UIRaceWinningsScreen winnings = ToWinnings();

            Assert.Equal(racesFinished + 1, SaveManager.Current.m_racesFinished);
            Assert.Equal(Game.Race.RaceResult == RaceResult.Win, BootedGame.Field<GameObject>(winnings, "m_wonTitle").activeSelf);
            Continue(winnings);
        }
    }

    [Fact]
    public void AnEasyRaceRunsByTappingAgainstTheEasyRacesRivalToTheWinningsWithItsQualifyingTimesAndAnOvertakeBoostsStrength()
    {
        StoreItem one = ZalnoviaSingleton<StoreManager>.Get.GetItemByGuid(k_oneOvertake);
        var missing = new List<string>();
        Application.LogCallback log = (message, stackTrace, type) =>
        {
            if (message.Contains("Possible missing qualifying result"))
            {
                missing.Add(message);
            }
        };
        Online(one.SoftCurrencyPrice, false, () =>
        {
            bool? bought = null;
            BackendAPI.PurchaseStoreItem(one, () => bought = true, () => bought = false);
            m_game.RunFramesUntil(() => bought != null);
            Application.logMessageReceived += log;
            UIAutoQualifyingScreen qualifying;
            try
            {
                qualifying = ToQualifying("SelectGameMode_EasyMatch");
                m_game.RunFrames(5);
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
            Assert.True(FakeServer.Race.IsEasyRace);
            // The rival the easy race made is the one the screens show.
            Assert.Equal(Game.Get.RivalProfile.Current.UserName, BootedGame.Field<ZalnoviaTextPro>(UnityEngine.Object.FindObjectOfType<UIMatchmakingScreen>(), "m_opponentName").text);
            // Each driver's qualifying lap on each tyre, the best on the tyres the car qualified on.
            Assert.Empty(missing);
            Assert.All(new[] { "m_playerDriver0", "m_playerDriver1" }, driver => Assert.All(new[] { "m_softTyres", "m_hardTyres", "m_wetTyres" }, tyres =>
                Assert.Matches(@"^\d\d:\d\d\.\d\d\d$", BootedGame.Field<ZalnoviaText>(BootedGame.Field<object>(BootedGame.Field<UIQualifyingDriver>(qualifying, driver), tyres), "m_lapTime").text)));

            m_game.Tap(BootedGame.Field<UIQualifyingDriver>(qualifying, "m_playerDriver0"), "ShowBoostsPopup");
            var equip = m_game.Open<UIEquipBoostPopup>();
            m_game.Tap(equip.GetComponentsInChildren<UIBoost>().Single(boost => BootedGame.Field<BoostCard>(boost, "m_boost").GUID == k_overtake), "Select");
            m_game.Tap(equip, "Close");
            ReadyUp(qualifying, ETyreType.Soft);
            ClientCar car = Game.Race.Cars.GetLocalPlayerCar(0);
            var screen = m_game.Open<UIRaceScreen>();
            m_game.Tap(screen, "TogglePitOptions", 0);
            m_game.Tap(BootedGame.Field<UIPitControls>(screen, "m_driver1PitControls"), "SelectHard");
            Until(() => car.NumPitStops > 0);
            // The pit stop used the boost: the race the game runs applies its overtake strength.
            BoostCard overtake = Game.CardManager.GetBoostCard(k_overtake);
            Assert.NotEqual(0f, overtake.OvertakeModifier());
            Assert.Equal(overtake.OvertakeModifier(), FakeServer.Race.Cars.GetCar(car.CarIndex).ActiveBoost.OvertakeModifier);
            ClientRace.SetSpeed(10f);
            UIRaceWinningsScreen winnings = ToWinnings();

            Assert.True(car.FinishedRace);
            // Against the easy race's weaker rival, the player's own choices win it.
            Assert.Equal(RaceResult.Win, Game.Race.RaceResult);
            Assert.True(BootedGame.Field<GameObject>(winnings, "m_wonTitle").activeSelf);
            Continue(winnings);
        });
    }

    [Fact]
    public void ANewPlayerPastTheTutorialRacesTwoEasyRacesThatEndOnTheServerThenDuelsOnTheRaceServer()
    {
        // The player's easy races are started but not completed, as for one who left the
        // tutorial at its first duel.
        foreach (string flag in new[] { "EasyRace1Reward", "EasyRace2Reward" })
        {
            m_game.Server.SetFtueFlags(flag, 1);
        }
        Game.FTUE.SetFlagsFromServer(m_game.Request("api/game/sync"));
        Assert.Equal(0, Game.FTUE.EasyRaceIndex);
        foreach (string flag in new[] { "EasyRace1Reward", "EasyRace2Reward" })
        {
            UIAutoQualifyingScreen qualifying = ToQualifying("SelectGameMode_Duel");
            Assert.True(FakeServer.Race.IsEasyRace);
            int flags = Game.SessionState.GetTotalFlags();
            ReadyUp(qualifying, ETyreType.Soft);
            ClientRace.SetSpeed(10f);
            UIRaceWinningsScreen winnings = ToWinnings();

            // The server completed the race's flag and paid it; the screen shows what it brought.
            IDictionary<string, object> sync = m_game.Request("api/game/sync");
            Assert.Equal(2L, ((IDictionary<string, object>)((IDictionary<string, object>)sync["ftueProgress"])["ftueFlags"])[flag]);
            int won = Game.SessionState.GetTotalFlags() - flags;
            Assert.True(won > 0);
            Assert.Equal("+" + won, BootedGame.Field<ZalnoviaTextPro>(winnings, "m_flags").text);
            Assert.Equal(Game.SessionState.GetTotalFlags(), ((List<object>)((IDictionary<string, object>)sync["user"])["seriesFlags"]).Sum(f => (long)f));
            Continue(winnings);
        }
        Assert.False(Game.FTUE.IsOnEasyRace);

        // The next duel is the race server's.
        Online(500, true, () =>
        {
            UIAutoQualifyingScreen qualifying = ToQualifying("SelectGameMode_Duel");
            Assert.Null(FakeServer.Race);
            Assert.NotNull(Game.MatchMaking.GetSessionInfo());
            ReadyUp(qualifying, ETyreType.Soft);
            Continue(ToWinnings());
        });
    }

    /// <summary>
    /// The line the commentary's banner shows, if it is up: the comment, its title and text, its
    /// tint, the highest lap and whether the leader has finished.
    /// </summary>
    private static (CommentaryComment comment, string title, string text, Color colour, int highestLap, bool leaderFinished)? Commentary()
    {
        var banner = BootedGame.Field<UICommentary>(UnityEngine.Object.FindObjectOfType<UIRaceHUDCommentaryOverlay>(), "m_uiCommentary");
        if (!BootedGame.Field<UIAnimatorToggle>(banner, "m_animatorToggle").IsVisible)
        {
            return null;
        }
        return (Game.Commentary.CurrentComment, BootedGame.Field<ZalnoviaTextPro>(banner, "m_title").text, BootedGame.Field<ZalnoviaTextPro>(banner, "m_bodyText").text,
            BootedGame.Field<ZalnoviaImage>(banner, "m_background").color, Game.Race.HighestLap, Game.Race.HighestLap > Game.Race.LapCount);
    }

    [Fact]
    public void ADuelAtADevicesFramePaceNeverTakesALapBackAndTheCarsDrivenAtMediumKeepItWithNoFuelCallBeforeTheLastLapWhileTheCommentaryCallsTheRace()
    {
        var drops = new List<string>();
        Application.LogCallback log = (message, stackTrace, type) =>
        {
            if (message.Contains("just went down"))
            {
                drops.Add(message);
            }
        };
        Online(500, true, () =>
        {
            UIAutoQualifyingScreen qualifying = ToQualifying("SelectGameMode_Duel");
            m_game.RaceServer.Speed = 1f;
            ReadyUp(qualifying, ETyreType.Soft);
            ClientCar[] cars = { Game.Race.Cars.GetLocalPlayerCar(0), Game.Race.Cars.GetLocalPlayerCar(1) };
            float halfLap = BootedGame.Field<TrackLayout>(cars[0], "m_layout").TrackDistance / 2f;
            float[] distances = cars.Select(car => car.TrackDistance).ToArray();
            var falls = new List<float>();
            var styles = new HashSet<EDrivingStyle>();
            // Each driver's calls as they come, whether the driver was on the last lap and whether
            // the leader had finished; and the commentary's lines as they come.
            var calls = new List<(int driver, EFeedbackId id, bool lastLap, bool leaderFinished)>();
            var lines = new List<(CommentaryComment comment, string title, string text, Color colour, int highestLap, bool leaderFinished)>();
            var current = new EFeedbackId?[2];
            // The weather overlay's time to the next change, as it reads.
            var weather = BootedGame.Field<ZalnoviaText>(UnityEngine.Object.FindObjectOfType<UIRaceHUDWeatherOverlay>(), "m_weatherProgressBar");
            var nextChanges = new List<string>();
            Application.logMessageReceived += log;
            try
            {
                // Frames of a sixtieth of a second at the wall clock's pace, as a phone plays it.
                var clock = System.Diagnostics.Stopwatch.StartNew();
                for (int frame = 1; clock.Elapsed.TotalSeconds < 240 && Current == ScreenNames.RaceScreen; frame++)
                {
                    EngineHost.RunFrame(1f / 60f);
                    for (int driver = 0; driver < 2; driver++)
                    {
                        if (!cars[driver].FinishedRace && distances[driver] - cars[driver].TrackDistance >= halfLap)
                        {
                            falls.Add(distances[driver] - cars[driver].TrackDistance);
                        }
                        distances[driver] = cars[driver].TrackDistance;
                        EFeedbackId? id = Game.Commentary.CurrentFeedback(driver)?.FeedbackId;
                        if (id != null && id != current[driver])
                        {
                            calls.Add((driver, id.Value, cars[driver].IsOnLastLap, Game.Race.HighestLap > Game.Race.LapCount));
                        }
                        current[driver] = id;
                    }
                    var line = Commentary();
                    if (line != null && (lines.Count == 0 || lines[lines.Count - 1].text != line.Value.text))
                    {
                        lines.Add(line.Value);
                    }
                    styles.UnionWith(cars.Where(car => !car.FinishedRace).Select(car => car.DrivingStyle));
                    if (nextChanges.LastOrDefault() != weather.text)
                    {
                        nextChanges.Add(weather.text);
                    }
                    TimeSpan wait = TimeSpan.FromSeconds(frame / 60.0) - clock.Elapsed;
                    if (wait > TimeSpan.Zero)
                    {
                        System.Threading.Thread.Sleep(wait);
                    }
                }
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
            Assert.All(cars, car => Assert.True(car.FinishedRace));
            Assert.Empty(drops);
            Assert.Empty(falls);
            Assert.Equal(new[] { EDrivingStyle.Medium }, styles);
            // The dry race's one weather holds on: its next change counts down from the period's
            // length, a time in the race.
            Assert.All(nextChanges, text => Assert.Matches(@"^\d:\d\d$", text));
            int[] seconds = nextChanges.Select(text => int.Parse(text.Split(':')[0]) * 60 + int.Parse(text.Split(':')[1])).ToArray();
            Assert.InRange(seconds[0], 170, 180);
            Assert.Equal(seconds.OrderByDescending(second => second), seconds);
            var fuel = new[] { EFeedbackId.DriverFuelCriticallyLow, EFeedbackId.DriverFuelTooLittle, EFeedbackId.DriverFuelTooMuch };
            Assert.DoesNotContain(calls, call => call.id == EFeedbackId.DriverFuelCriticallyLow);
            Assert.DoesNotContain(calls, call => fuel.Contains(call.id) && !call.lastLap);
            Assert.All(new[] { 0, 1 }, driver => Assert.True(calls.Where(call => call.driver == driver && fuel.Contains(call.id)).Select(call => call.id).Distinct().Count() <= 1));
            // The radio's calls are barred from the last lap, after the leader finishes too.
            Assert.DoesNotContain(calls, call => call.leaderFinished);

            // The commentary called the start, the second lap and the final lap, each line with
            // its title and text, tinted by its style; none where its lap bars it.
            var banner = BootedGame.Field<UICommentary>(UnityEngine.Object.FindObjectOfType<UIRaceHUDCommentaryOverlay>(), "m_uiCommentary");
            var race = new[] { ECommentId.LightsOut, ECommentId.LapCommentary, ECommentId.FinalLap };
            Assert.Equal(race, lines.Select(l => l.comment.CommentId).Where(race.Contains));
            Assert.Equal(1, lines.Single(l => l.comment.CommentId == ECommentId.LightsOut).highestLap);
            Assert.Equal(2, lines.Single(l => l.comment.CommentId == ECommentId.LapCommentary).highestLap);
            Assert.Equal(BootedGame.Field<Color>(banner, "m_finalLapColor"), lines.Single(l => l.comment.CommentId == ECommentId.FinalLap).colour);
            Assert.All(lines, l =>
            {
                Assert.Equal(Game.Localise(l.comment.Title.Value), l.title);
                Assert.Equal(Game.Localise(l.comment.Messages[0].Value), l.text);
                Assert.Equal(1f, l.colour.a);
                Assert.False(!l.comment.CanAppearOnFirstLap && l.highestLap == 1);
                Assert.False(!l.comment.CanAppearOnFinalLap && l.highestLap >= Game.Race.LapCount);
            });
            Continue(ToWinnings());
        });
    }

    [Fact]
    public void BuyingABoostPackBeforeALocalRaceChargesItOnBothSidesAndClosesTheLoadingPopup()
    {
        StoreItem one = ZalnoviaSingleton<StoreManager>.Get.GetItemByGuid(k_oneOvertake);
        Online(one.SoftCurrencyPrice, false, () =>
        {
            m_game.Request("api/game/sync");
            long serverOwned = ServerBoosts(k_overtake);
            UIAutoQualifyingScreen qualifying = ToQualifying("SelectGameMode_LocalMatch");
            int owned = Game.CardManager.GetCardRecordAmount(k_overtake);
            m_game.Tap(BootedGame.Field<UIQualifyingDriver>(qualifying, "m_playerDriver0"), "ShowBoostsPopup");
            UIBoost overtake = m_game.Open<UIEquipBoostPopup>().GetComponentsInChildren<UIBoost>().Single(boost => BootedGame.Field<BoostCard>(boost, "m_boost").GUID == k_overtake);
            m_game.Tap(overtake, "OpenBuyMore");
            UIBuyBoostItem pack = BootedGame.Field<Transform>(m_game.Open<UIBuyBoostPopup>(), "m_storeItemsParent").GetComponentsInChildren<UIBuyBoostItem>()[0];
            Assert.Equal(k_oneOvertake, BootedGame.Field<StoreItem>(pack, "m_storeItem").Id);

            m_game.Tap(pack, "OnClickPurchase");
            Until(() => !Game.ScreenManager.IsPopupOpen(PopupNames.LoadingPopup));
            Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.LoadingPopup));
            Assert.Equal(owned + 1, Game.CardManager.GetCardRecordAmount(k_overtake));
            Assert.Equal(0, Game.SessionState.SoftCurrency);
            Assert.Equal(serverOwned + 1, ServerBoosts(k_overtake));
            Assert.Equal(0L, (long)ServerUser["softCurrency"]);

            ReadyUp(qualifying, ETyreType.Soft);
            ClientRace.SetSpeed(10f);
            Continue(ToWinnings());
        });
    }

    [Fact]
    public void AnOnlineDuelTakesTheEntryFeeOnBothSidesAndItsWinningsReachTheClient()
    {
        const int coins = 500;
        int fee = Game.SeriesList.GetSeries(0).Wager;
        Online(coins, true, () =>
        {
            int cratesBefore = ZalnoviaSingleton<CrateManager>.Get.NumCrates;
            UIAutoQualifyingScreen qualifying = ToQualifying("SelectGameMode_Duel");
            Assert.Null(FakeServer.Race);
            Assert.Equal(coins - fee, Game.SessionState.SoftCurrency);
            Assert.Equal(coins - fee, (long)ServerUser["softCurrency"]);
            ReadyUp(qualifying, ETyreType.Soft);
            UIRaceWinningsScreen winnings = ToWinnings();

            // The screen shows what the round-up brought; the client's coins, flags and crates
            // are the server's.
            bool won = Game.Race.RaceResult == RaceResult.Win;
            Assert.Equal(won, BootedGame.Field<GameObject>(winnings, "m_wonTitle").activeSelf);
            Assert.Equal(won ? "+" + (2 * fee).ToString("N0") : "0", BootedGame.Field<ZalnoviaTextPro>(winnings, "m_coins").text);
            Assert.Equal(coins - fee + (won ? 2 * fee : 0), Game.SessionState.SoftCurrency);
            int flags = Game.SessionState.GetTotalFlags();
            int crates = ZalnoviaSingleton<CrateManager>.Get.NumCrates;
            Assert.Equal(crates > cratesBefore, BootedGame.Field<GameObject>(winnings, "m_crateWon").activeSelf);
            IDictionary<string, object> sync = m_game.Request("api/game/sync");
            var user = (IDictionary<string, object>)sync["user"];
            Assert.Equal(coins - fee + (won ? 2 * fee : 0), (long)user["softCurrency"]);
            Assert.Equal(flags, ((List<object>)user["seriesFlags"]).Sum(f => (long)f));
            Assert.Equal(crates, ((List<object>)sync["crateRecords"]).Count);
            Continue(winnings);
        });
    }

    [Fact]
    public void InTheRaceEachDriversStyleAndPitStopTapsChangeThatDriversCar()
    {
        ReadyUp(ToQualifying("SelectGameMode_LocalMatch"), ETyreType.Soft);
        var screen = m_game.Open<UIRaceScreen>();

        // A tap on the track switches between the whole track's camera and the aerial one.
        CameraController cameras = RaceManager.CameraController;
        foreach (bool entireTrack in new[] { !cameras.IsEntireTrackCameraActive, cameras.IsEntireTrackCameraActive })
        {
            Input.StandInTouch(1);
            m_game.RunFrames(3);
            Assert.Equal(entireTrack, cameras.IsEntireTrackCameraActive);
            Assert.Equal(!entireTrack, cameras.IsAerialCameraActive);
        }
        var ticks = new Dictionary<int, CarTickFast>();
        Game.Race.OnServerTick += tick =>
        {
            foreach (CarTickFast car in tick.TickUpdates)
            {
                ticks[car.index] = car;
            }
        };

        var choices = new[] { ("SetDrivingStyle_Attack", "SelectHard", EDrivingStyle.Push, ETyreType.Hard), ("SetDrivingStyle_Conserve", "SelectWet", EDrivingStyle.Eco, ETyreType.Wet) };
        for (int driver = 0; driver < 2; driver++)
        {
            m_game.Tap(screen, "SelectDriver", driver);
            Assert.Equal(driver, RaceManager.SelectedDriver);
            m_game.Tap(BootedGame.Field<UIDrivingStyleControls>(screen, "m_driver" + (driver + 1) + "EngineMode"), choices[driver].Item1);
            m_game.Tap(screen, "TogglePitOptions", driver);
            var pit = BootedGame.Field<UIPitControls>(screen, "m_driver" + (driver + 1) + "PitControls");
            Assert.True(pit.IsVisible);
            m_game.Tap(pit, choices[driver].Item2);
            Assert.False(pit.IsVisible);
        }
        ClientRace.SetSpeed(10f);
        ClientCar[] cars = { Game.Race.Cars.GetLocalPlayerCar(0), Game.Race.Cars.GetLocalPlayerCar(1) };
        Until(() => cars.All(car => car.NumPitStops > 0));

        for (int driver = 0; driver < 2; driver++)
        {
            CarTickFast tick = ticks[cars[driver].CarIndex];
            Assert.Equal(choices[driver].Item3, tick.DrivingStyle);
            Assert.Equal(choices[driver].Item4, tick.CurrentTyres);
            Assert.Equal(1, cars[driver].NumPitStops);
        }
        Continue(ToWinnings());
    }

    [Fact]
    public void TheDriversRadioMessagesAreAcceptedAndIgnoredOnTheDriversOwnWidgets()
    {
        ReadyUp(ToQualifying("SelectGameMode_LocalMatch"), ETyreType.Soft);
        var screen = m_game.Open<UIRaceScreen>();
        UIDriverFeedback[] radios = { BootedGame.Field<UIDriverFeedback>(screen, "m_driver1Feedback"), BootedGame.Field<UIDriverFeedback>(screen, "m_driver2Feedback") };
        ClientCar[] cars = { Game.Race.Cars.GetLocalPlayerCar(0), Game.Race.Cars.GetLocalPlayerCar(1) };
        var styles = new Dictionary<int, EDrivingStyle>();
        Game.Race.OnServerTick += tick =>
        {
            foreach (CarTickFast car in tick.TickUpdates)
            {
                styles[car.index] = car.DrivingStyle;
            }
        };
        // Both drivers saving fuel: once they have driven so for a while, they call in that they have
        // too much; the first is told to speed up, the second not.
        for (int driver = 0; driver < 2; driver++)
        {
            m_game.Tap(BootedGame.Field<UIDrivingStyleControls>(screen, "m_driver" + (driver + 1) + "EngineMode"), "SetDrivingStyle_Conserve");
        }
        ClientRace.SetSpeed(10f);
        Until(() => radios.All(radio => radio.HasLine));
        Assert.All(cars, car => Assert.Equal(EFeedbackId.DriverFuelTooMuch, Game.Commentary.CurrentFeedback(car.DriverIndex).FeedbackId));
        m_game.Tap(radios[0], "Confirm");
        m_game.Tap(radios[1], "Cancel");
        m_game.RunFrames(10);

        // The lines answered are gone (a driver may call in about something else next).
        Assert.All(cars, car => Assert.NotEqual(EFeedbackId.DriverFuelTooMuch, Game.Commentary.CurrentFeedback(car.DriverIndex)?.FeedbackId));
        Assert.Equal(EDrivingStyle.Medium, styles[cars[0].CarIndex]);
        Assert.Equal(EDrivingStyle.Eco, styles[cars[1].CarIndex]);
        Continue(ToWinnings());
    }

    [Fact]
    public void TheBackKeyInARaceOpensTheForfeitPopupAndForfeitingLosesTheRaceOnBothSides()
    {
        const int coins = 500;
        int fee = Game.SeriesList.GetSeries(0).Wager;
        Online(coins, true, () =>
        {
            ReadyUp(ToQualifying("SelectGameMode_Duel"), ETyreType.Soft);
            SessionInfo session = Game.MatchMaking.GetSessionInfo();
            GameServer.MatchTicket match = m_game.Server.FindMatch(session.sessionID, session.playerId);

            // The device's back key: the screen under the middle of the screen takes it.
            Input.StandInPressKey(KeyCode.Escape);
            m_game.RunFrames(5);
            var forfeit = m_game.Open<UIRaceForfeitPopup>();
            Assert.NotNull(forfeit);
            Assert.Equal(ScreenNames.RaceScreen, Current);
            m_game.Tap(forfeit, "ForfeitRace");

            Assert.Equal(RaceResult.Loss, Game.Race.RaceResult);
            UIRaceWinningsScreen winnings = Winnings();
            Assert.True(BootedGame.Field<GameObject>(winnings, "m_lostTitle").activeSelf);
            Assert.True(match.ResultReported);
            Assert.Equal(coins - fee, Game.SessionState.SoftCurrency);
            Assert.Equal(coins - fee, (long)ServerUser["softCurrency"]);
            Continue(winnings);
        });
    }

    [Fact]
    public void AForfeitedEasyRaceEndsOnTheServerWithNoRacePointsOnEitherSide()
    {
        // The player's first easy race is not done, the second is.
        m_game.Server.SetFtueFlags("EasyRace1Reward", 1);
        m_game.Server.SetFtueFlags("EasyRace2Reward", 2);
        Game.FTUE.SetFlagsFromServer(m_game.Request("api/game/sync"));
        UIAutoQualifyingScreen qualifying = ToQualifying("SelectGameMode_Duel");
        Assert.True(FakeServer.Race.IsEasyRace);
        int points = Game.SessionState.RacePoints;
        long serverPoints = (long)ServerUser["racePoints"];
        ReadyUp(qualifying, ETyreType.Soft);
        ClientRace.SetSpeed(10f);
        Until(() => Game.Race.PlayerTeam.Score > 0);
        Assert.True(Game.Race.PlayerTeam.Score > 0);

        Input.StandInPressKey(KeyCode.Escape);
        m_game.RunFrames(5);
        m_game.Tap(m_game.Open<UIRaceForfeitPopup>(), "ForfeitRace");
        UIRaceWinningsScreen winnings = Winnings();

        // The server completed the race's flag, and the forfeit earned no race points.
        IDictionary<string, object> sync = m_game.Request("api/game/sync");
        Assert.Equal(2L, ((IDictionary<string, object>)((IDictionary<string, object>)sync["ftueProgress"])["ftueFlags"])["EasyRace1Reward"]);
        Assert.True(BootedGame.Field<GameObject>(winnings, "m_lostTitle").activeSelf);
        Assert.Equal(serverPoints, (long)((IDictionary<string, object>)sync["user"])["racePoints"]);
        Assert.Equal(points, Game.SessionState.RacePoints);
        Continue(winnings);
    }

    [Fact]
    public void BuyingBoostsInQualifyingAddsThemOnBothSidesAndWithoutEnoughCurrencyChargesNothing()
    {
        int fee = Game.SeriesList.GetSeries(0).Wager;
        StoreItem one = ZalnoviaSingleton<StoreManager>.Get.GetItemByGuid(k_oneOvertake);
        Online(fee + one.SoftCurrencyPrice, false, () =>
        {
            UIAutoQualifyingScreen qualifying = ToQualifying("SelectGameMode_Duel");
            int owned = Game.CardManager.GetCardRecordAmount(k_overtake);
            m_game.Tap(BootedGame.Field<UIQualifyingDriver>(qualifying, "m_playerDriver0"), "ShowBoostsPopup");
            UIBoost overtake = m_game.Open<UIEquipBoostPopup>().GetComponentsInChildren<UIBoost>().Single(boost => BootedGame.Field<BoostCard>(boost, "m_boost").GUID == k_overtake);
            m_game.Tap(overtake, "OpenBuyMore");
            UIBuyBoostItem[] packs = BootedGame.Field<Transform>(m_game.Open<UIBuyBoostPopup>(), "m_storeItemsParent").GetComponentsInChildren<UIBuyBoostItem>();
            Assert.Equal(k_oneOvertake, BootedGame.Field<StoreItem>(packs[0], "m_storeItem").Id);

            m_game.Tap(packs[0], "OnClickPurchase");
            Until(() => !Game.ScreenManager.IsPopupOpen(PopupNames.LoadingPopup));
            Assert.Equal(owned + 1, Game.CardManager.GetCardRecordAmount(k_overtake));
            Assert.Equal(0, Game.SessionState.SoftCurrency);
            Assert.Equal(owned + 1, ServerBoosts(k_overtake));
            Assert.Equal(0L, (long)ServerUser["softCurrency"]);

            // The pack of three is more than is left: the race server buys nothing and does not
            // answer; the race takes the waiting player on when its countdown ends.
            m_game.Tap(packs[1], "OnClickPurchase");
            m_game.RunFrames(50);
            Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.LoadingPopup));
            Assert.Equal(owned + 1, Game.CardManager.GetCardRecordAmount(k_overtake));
            Assert.Equal(0, Game.SessionState.SoftCurrency);
            Assert.Equal(owned + 1, ServerBoosts(k_overtake));
            Assert.Equal(0L, (long)ServerUser["softCurrency"]);

            m_game.RaceServer.Speed = 10f;
            Continue(ToWinnings());
        });
    }

    [Fact]
    public void AGripBoostEquippedInQualifyingShowsItsStrengthsOnTheRacesBoostPanelAndIsUsedInTheRaceAndSpentOnBothSides()
    {
        int fee = Game.SeriesList.GetSeries(0).Wager;
        StoreItem one = ZalnoviaSingleton<StoreManager>.Get.GetItemByGuid(k_oneGrip);
        Online(fee + one.SoftCurrencyPrice, false, () =>
        {
            bool? bought = null;
            BackendAPI.PurchaseStoreItem(one, () => bought = true, () => bought = false);
            m_game.RunFramesUntil(() => bought != null);
            int owned = Game.CardManager.GetCardRecordAmount(k_grip);
            Assert.True(owned > 0);

            UIAutoQualifyingScreen qualifying = ToQualifying("SelectGameMode_Duel");
            UIEquipBoostPopup Equip(int driver)
            {
                m_game.Tap(BootedGame.Field<UIQualifyingDriver>(qualifying, "m_playerDriver" + driver), "ShowBoostsPopup");
                var equip = m_game.Open<UIEquipBoostPopup>();
                m_game.Tap(equip.GetComponentsInChildren<UIBoost>().Single(boost => BootedGame.Field<BoostCard>(boost, "m_boost").GUID == k_grip), "Select");
                return equip;
            }
            m_game.Tap(Equip(0), "Close");
            Assert.Equal(k_grip, Game.Race.Cars.GetLocalPlayerCar(0).BoostGuid);
            // Tapped in the second driver's popup, the first driver's grip comes off the first.
            m_game.Tap(Equip(1), "Close");
            Assert.Empty(Game.Race.Cars.GetLocalPlayerCar(0).BoostGuid);
            Assert.Empty(Game.Race.Cars.GetLocalPlayerCar(1).BoostGuid);
            m_game.Tap(Equip(0), "Close");
            Assert.Equal(k_grip, Game.Race.Cars.GetLocalPlayerCar(0).BoostGuid);
            m_game.RaceServer.Speed = 10f;
            ReadyUp(qualifying, ETyreType.Soft);

            // The race's boost widget of the first driver shows it, not yet used; its pit stop
            // uses one, on the widget and in the race server's simulation alike.
            ClientCar car = Game.Race.Cars.GetLocalPlayerCar(0);
            Until(() => car.DoesHaveBoost);
            var screen = m_game.Open<UIRaceScreen>();
            UIRaceBoost widget = BootedGame.Field<UIRaceBoost>(screen, "m_driver1Boost");
            m_game.RunFrames(5);
            Assert.True(widget.GetComponent<ZalnoviaAnimatedUI>().GetBool("HasBoost"));
            Assert.Equal(owned.ToString("N0"), BootedGame.Field<ZalnoviaText>(widget, "m_boostAmount").text);
            // Its effects, corners and grip, at the strengths the race server applies: a
            // hundredth a tier.
            BoostCard grip = Game.CardManager.GetBoostCard(k_grip);
            Assert.Equal(new[] { grip.CornersTier + "%", grip.GripTier + "%" },
                BootedGame.Field<UIBoostEffect[]>(widget, "m_boostEffects").Take(2).Select(effect => BootedGame.Field<ZalnoviaText>(effect, "m_effectName").text));
            // They come in for the race.
            Assert.All(BootedGame.Field<UIBoostEffect[]>(widget, "m_boostEffects").Take(2), effect => Assert.True(effect.GetComponent<ZalnoviaAnimatedUI>().GetBool("BoostEntry")));
            m_game.Tap(screen, "TogglePitOptions", 0);
            m_game.Tap(BootedGame.Field<UIPitControls>(screen, "m_driver1PitControls"), "SelectHard");
            Until(() => car.NumPitStops > 0);
            m_game.RunFrames(5);
            Assert.Equal((owned - 1).ToString("N0"), BootedGame.Field<ZalnoviaText>(widget, "m_boostAmount").text);
            Continue(ToWinnings());
            Assert.Equal(owned - 1, Game.CardManager.GetCardRecordAmount(k_grip));
            Assert.Equal(owned - 1, ServerBoosts(k_grip));
        });
    }
}
