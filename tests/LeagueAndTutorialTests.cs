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
    private readonly BootedGame m_game;

    public LeagueAndTutorialTests(BootedGame game)
    {
        m_game = game;
    }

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
    /// No exception logged since the given count from the given part of the game.
    /// </summary>
    private void NoExceptionsSince(int count, string part)
    {
        List<string> thrown = m_game.Exceptions.Skip(count).Where(exception => exception.Contains(part)).ToList();
        Assert.True(thrown.Count == 0, string.Join("\n", thrown));
    }

    private long ServerCurrency(string currency)
    {
        return (long)((IDictionary<string, object>)m_game.Request("api/game/sync")["user"])[currency];
    }

    [Fact]
    public void TheRaceWeekendIsJoinedThroughItsRulesAndDifficultiesAndItsPopupsShowTheWeekend()
    {
        m_game.Home();
        long coins = ServerCurrency("softCurrency");
        int exceptions = m_game.Exceptions.Count;
        m_game.Tap(m_game.Open<UIHomeScreen>(), "ClickRaceButton");
        m_game.RunFramesUntil(() => m_game.Open<UIGameModeSelectScreen>() != null);
        m_game.Tap(m_game.Open<UIGameModeSelectScreen>(), "SelectGameMode_RaceWeekend");
        m_game.Tap(m_game.Open<UIRaceWeekendRulesPopup>(), "NextPage");
        m_game.Tap(m_game.Open<UIRaceWeekendRulesPopup>(), "NextPage");
        m_game.RunFramesUntil(() => m_game.Open<UIRaceWeekendDifficultyScreen>() != null);

        // The hard difficulty costs more than the player has; the first, free to enter, is joined.
        m_game.Tap(m_game.Open<UIRaceWeekendDifficultyScreen>(), "SelectDifficulty", 1);
        m_game.Tap(m_game.Open<UIRaceWeekendJoinPopup>(), "Confirm");
        m_game.Tap(m_game.Open<UINotEnoughCurrencyPopup>(), "Cancel", (GameObject)null);
        Assert.False(Game.SessionState.DidEnterRaceWeekend);
        m_game.Tap(m_game.Open<UIRaceWeekendDifficultyScreen>(), "SelectDifficulty", 0);
        m_game.Tap(m_game.Open<UIRaceWeekendJoinPopup>(), "Confirm");
        Assert.True(Game.SessionState.DidEnterRaceWeekend);
        Assert.Equal(0, Game.SessionState.RaceWeekendDifficulty);
        m_game.Tap(m_game.Open<UIRaceWeekendJoinConfirmPopup>(), "Continue");
        m_game.RunFramesUntil(() => m_game.Open<UIRaceWeekendScreen>() != null);

        var weekend = m_game.Open<UIRaceWeekendScreen>();
        m_game.Tap(weekend, "PlayRace");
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
        NoExceptionsSince(exceptions, "RaceWeekend");
        Game.SessionState.DidEnterRaceWeekend = false;
        m_game.Home();
    }
}
