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
}
