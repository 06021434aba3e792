/*
 * Exercises the debug panel in the booted game. Press opens the panel with a three-finger touch,
 * presses a button by its label and shuts the panel again, so each press starts and ends with the
 * panel closed. The tests check the panel's sections and toggles, the ad progress reset against
 * the server, autoplay through two duels, and a series export read back by the game's own reader.
 * The last test checks that, after two restarts, one forbidden answer opens exactly one popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The debug panel's sections and buttons, the series export, and Game's subscriptions over
/// restarts, in the booted game.
/// </summary>
[Collection("Booted game")]
public class DebugPanelButtonTests
{
    private readonly BootedGame m_game;

    public DebugPanelButtonTests(BootedGame game)
    {
        m_game = game;
        m_game.Home();
    }

    /// <summary>
    /// The screen that Game's own ScreenManager holds as current, used where the test steps frames
    /// itself.
    /// </summary>
    private static ScreenNames Current => Game.ScreenManager.CurrentScreen.ScreenName;

    /// <summary>
    /// A tap with three fingers unless the panel is open, a press of its button of this label, and
    /// the panel closed.
    /// </summary>
    private void Press(string label)
    {
        // The panel may still be open; another touch would shut it, so the panel is touched only
        // when closed.
        if (!DebugPanel.IsOpen)
        {
            Input.StandInTouch(3);
            m_game.RunFrames(1);
        }
        Assert.True(DebugPanel.IsOpen);
        GUILayout.StandInPress(label);
        m_game.RunFrames(1);
        // Some buttons close the panel themselves, so it is touched shut only if it is still open.
        if (DebugPanel.IsOpen)
        {
            Input.StandInTouch(3);
            m_game.RunFrames(1);
        }
    }

    [Fact]
    public void ThePanelDrawsItsDiagnosticsWhoseTogglesShowTheFpsCounterAndTurnTheUiCameraOffAndOn()
    {
        var sections = ((IEnumerable)BootedGame.Field<object>(DebugPanel.Get, "m_sections")).Cast<object>().Select(section => BootedGame.Field<string>(section, "Name"));
        Assert.Equal(new[] { "Game", "Diagnostics", "Network Manager", "Social Manager" }, sections);
        FPSCounter counter = Diagnostics.Get.GetComponentInChildren<FPSCounter>();
        Assert.False(counter.IsShowing);
        Press("Toggle FPS");
        Assert.True(counter.IsShowing);
        Press("Toggle FPS");
        Assert.False(counter.IsShowing);

        Assert.True(UICameraController.Camera.enabled);
        Press("Toggle UI Rendering");
        Assert.False(UICameraController.Camera.enabled);
        Press("Toggle UI Rendering");
        Assert.True(UICameraController.Camera.enabled);
    }

    [Fact]
    public void ResetWtePromotionSetsTheServersAndTheGamesAdProgressBackToTheFirstAd()
    {
        RewardedAdsManager ads = RewardedAdsManager.Get;
        // The ad index before watching; one watched ad must raise it by exactly one.
        int watched = ads.CurrentAdIndex;
        m_game.Tap(m_game.Open<UIHomeScreen>(), "OpenWTEPopup");
        // An ad is made available so that WatchNextVideo can play one.
        Ads.AdNetwork.StandInSetAdAvailable(true);
        m_game.Tap(m_game.Open<UIWTEPopup>(), "WatchNextVideo");
        m_game.RunFramesUntil(() => ads.CurrentAdIndex > watched);
        m_game.Home();
        Assert.Equal(watched + 1, ads.CurrentAdIndex);

        Press("Reset WTE Promotion");
        // The reset lands once the server answers; the game's index and the server's count both go
        // back to 0.
        m_game.RunFramesUntil(() => ads.CurrentAdIndex == 0);
        Assert.Equal(0, ads.CurrentAdIndex);
        Assert.Equal(0L, ((IDictionary<string, object>)m_game.Request("api/user/adprogress")["adRewardProgress"])["numAdsWatched"]);
    }

    [Fact]
    public void AutoplayPlaysTwoDuelsEachToItsWinningsScreenBackHomeAndStartsTheNext()
    {
        int racesFinished = SaveManager.Current.m_racesFinished;
        // Races run ten times faster; the finally block restores the speed, the autoplay and the
        // logs.
        m_game.RaceServer.Speed = 10f;
        try
        {
            Press("Toggle Logs & Autoplay");
            var clock = System.Diagnostics.Stopwatch.StartNew();
            var seen = new List<ScreenNames> { Current };
            // What each visit of the winnings screen showed when it was left, and what the coins changed by.
            var shown = new List<(string coins, string flags, int change)>();
            int coinsBefore = 0;
            UIRaceWinningsScreen winnings = null;
            // Steps frames at a fixed 0.1 s for at most 180 s of wall-clock time, stopping once
            // two more races have finished and the game mode screen is current.
            while (clock.Elapsed.TotalSeconds < 180 && !(SaveManager.Current.m_racesFinished > racesFinished + 1 && Current == ScreenNames.GameModeScreen))
            {
                EngineHost.RunFrame(1f / 10f);
                // Only screen changes are recorded; the winnings screen's texts and the coin
                // change are read as that screen is left.
                if (seen.Last() != Current)
                {
                    if (Current == ScreenNames.RaceWinningsScreen)
                    {
                        coinsBefore = Game.SessionState.SoftCurrency;
                        winnings = (UIRaceWinningsScreen)Game.ScreenManager.CurrentScreen;
                    }
                    else if (seen.Last() == ScreenNames.RaceWinningsScreen)
                    {
                        shown.Add((BootedGame.Field<ZalnoviaTextPro>(winnings, "m_coins").text, BootedGame.Field<ZalnoviaTextPro>(winnings, "m_flags").text, Game.SessionState.SoftCurrency - coinsBefore));
                    }
                    seen.Add(Current);
                }
            }
            // Two duels played through qualifying and their ends, each round-up shown, back home, and the next begun.
            Assert.Equal(racesFinished + 2, SaveManager.Current.m_racesFinished);
            Assert.Equal(ScreenNames.GameModeScreen, Current);
            Assert.Null(Game.Race);
            Assert.Equal(2, shown.Count);
            Assert.All(shown, visit =>
            {
                // The coins label shows the change with a + when positive and with thousands
                // separators; a change of 1250 reads "+1,250" and 0 reads "0".
                Assert.Equal((visit.change > 0 ? "+" : string.Empty) + visit.change.ToString("N0"), visit.coins);
                Assert.NotEmpty(visit.flags);
            });
            var steps = new[] { ScreenNames.HomeScreen, ScreenNames.QualifyingScreen, ScreenNames.RaceScreen, ScreenNames.RaceFinishedScreen, ScreenNames.RaceWinningsScreen };
            // Filtered to these screens, the history must run home, qualifying, race, finished and
            // winnings twice, and then end at home.
            Assert.Equal(steps.Concat(steps).Append(ScreenNames.HomeScreen), seen.Where(steps.Contains));
        }
        finally
        {
            // Removing the autoplayer and turning logging off stops autoplay for the tests that
            // follow.
            UnityEngine.Object.DestroyImmediate(Game.Get.GetComponent<DebugAutoplayer>());
            ClientToServerNetworkLogger.LogResults = false;
            m_game.RaceServer.Speed = 1f;
            m_game.Home();
        }
    }

    [Fact]
    public void TheExportedSeriesReadBackKeepTheContentsEntryFeeAndFlags()
    {
        // Export writes relative to the current directory, so it runs inside a fresh temp folder
        // that is deleted afterwards.
        string folder = Path.Combine(Path.GetTempPath(), "series-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string previous = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(folder);
        try
        {
            Game.SeriesList.Export();
            // Read back as the server's series are, by the game's own reader.
            string exported = "{\"series\":" + File.ReadAllText("JSON/Series/Series.json") + "}";
            Game.SeriesList.SetDataFromServer(new ResponseHelper((IDictionary<string, object>)MiniJSON.Decode(exported)));
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(folder, true);
        }
        // The first series of the server content is compared field by field with the series read
        // back.
        var content = (Newtonsoft.Json.Linq.JObject)m_game.Server.Content["series"][0];
        Series series = Game.SeriesList.GetSeries(0);
        Assert.Equal((int)content["entryFee"], series.Wager);
        Assert.Equal((int)content["winFlags"], series.TrophiesGainedOnWin);
        Assert.Equal((int)content["lossFlags"], series.TrophiesLostOnLoss);
        Assert.Equal((int)content["maxFlags"], series.MaxFlags);
    }

    [Fact]
    public void AfterTwoRestartsOneForbiddenAnswerShowsOneBannedPopup()
    {
        // Each restart must boot without failure before the next one begins.
        for (int restart = 0; restart < 2; restart++)
        {
            Press("Restart Game");
            Assert.Null(m_game.Scene.RunUntilBooted(36000));
        }
        int popups = 0;
        // Counts the OpenPopup events whose first argument is the yes/no popup; more than one
        // would mean that a handler from an earlier boot still answers.
        using (EventRouter.Global.Subscribe((code, popup) => popups += popup is object[] open && Equals(open[0], PopupNames.YesNoPopup) ? 1 : 0, ZalnoviaUIEventCode.OpenPopup))
        {
            m_game.Server.FailPath("api/user/timesync", 403, 1);
            Game.NetworkRequest("api/user/timesync", null);
            m_game.RunFramesUntil(() => m_game.Open<UIYesNoPopup>() != null);
            // A few extra frames give any second popup time to open while the events are still
            // being counted.
            m_game.RunFrames(5);
        }
        Assert.Equal(1, popups);
        m_game.Home();
    }
}
