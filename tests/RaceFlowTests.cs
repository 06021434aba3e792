using System;
using System.Linq;
using Host;
using QuaroLia;
using UnityEngine;
using Xunit;

/// <summary>
/// The race as the game runs it, in the booted game: MatchMakingManager sets it up (against the
/// game's own simulation, FakeServer, or the race server over UDP), the track loads as the track
/// loading screen loads it, and ClientRace takes the race's messages through the frame loop.
/// </summary>
[Collection("Booted game")]
public class RaceFlowTests
{
    private readonly BootedGame m_game;

    public RaceFlowTests(BootedGame game)
    {
        m_game = game;
    }

    /// <summary>
    /// Loads the track and plays the screens' part up to the race's start: ready for qualifying,
    /// the qualifying animation seen, ready for the race.
    /// </summary>
    private ClientRace LoadAndQualify()
    {
        ClientRace race = Game.Race;
        bool loaded = false;
        race.TrackData.LoadQualifying(() => loaded = true);
        m_game.RunFramesUntil(() => loaded);
        Assert.Equal(1 + 2 * 12, race.Cars.NumCars);
        race.CmdPlayerReadyForQualifying();
        m_game.RunFramesUntil(() => race.RaceMode == RaceMode.Qualifying);
        Assert.Equal(RaceMode.Qualifying, race.RaceMode);
        Assert.All(race.Cars.Where(car => !car.IsSafetyCar), car => Assert.True(car.BestQualifyingLapTime > 0f));
        race.CmdFinishedQualifyingAnim();
        race.CmdPlayerSetReadyUp(true);
        return race;
    }

    private void EndMatch()
    {
        ClientRace.SetSpeed(1f);
        Game.MatchMaking.EndMatch();
        EngineHost.RunFrame();
        Assert.Null(Game.Race);
        Assert.Equal(ScreenNames.HomeScreen, m_game.Scene.ScreenManager.CurrentScreen.ScreenName);
    }

    [Fact]
    public void ALocalMatchRunsFromRaceReadyToRaceFinishedAndRecordsThePlayersResult()
    {
        int racesFinished = SaveManager.Current.m_racesFinished;
        bool? found = null;
        Game.MatchMaking.LocalMatch = true;
        Game.MatchMaking.FindMatch(ok => found = ok);
        m_game.RunFramesUntil(() => found != null);
        Assert.True(found);
        Assert.Equal(new Guid(FirstScene.TrackLayoutGuid), Game.MatchMaking.RaceReadyMessage.TrackGUID);
        ClientRace race = LoadAndQualify();
        Assert.True(race.HasRival);
        ClientRace.SetSpeed(5f);
        m_game.RunFramesUntil(() => race.RaceMode == RaceMode.Finish);

        Assert.Equal(RaceMode.Finish, race.RaceMode);
        Assert.All(race.Cars.Where(car => !car.IsSafetyCar), car => Assert.True(car.FinishedRace));
        Assert.Equal(racesFinished + 1, SaveManager.Current.m_racesFinished);
        Assert.Equal(FakeServer.Race.Winner == race.PlayerTeamIndex ? RaceResult.Win : RaceResult.Loss, race.RaceResult);
        EndMatch();
    }

    [Fact]
    public void DrivingStyleAndPitCommandsFromClientRaceChangeWhatTheSimulationDoesForThatCar()
    {
        // The easy match the matchmaking screen makes when ForceEasy is set.
        Game.FTUE.CreateEasyMatch(0);
        ClientRace race = LoadAndQualify();
        race.OnRaceStarted += () =>
        {
            race.CmdSetDrivingStyle(0, EDrivingStyle.Push);
            race.CmdSetDrivingStyle(1, EDrivingStyle.Eco);
            race.CmdSetPitState(1, ETyreType.Hard);
        };
        ClientRace.SetSpeed(5f);
        ClientCar pusher = race.Cars.GetLocalPlayerCar(0);
        ClientCar saver = race.Cars.GetLocalPlayerCar(1);
        m_game.RunFramesUntil(() => saver.NumPitStops > 0 && saver.CurrentLap >= 2);

        // The team's cars have the same parts: the one pushing burns more fuel a metre; the other
        // pitted for hards.
        Assert.True((1f - pusher.Fuel) / pusher.TrackDistance > (1f - saver.Fuel) / saver.TrackDistance);
        Assert.Equal(ETyreType.Hard, saver.CurrentTyres);
        Assert.Equal(1, saver.NumPitStops);
        Assert.Equal(0, pusher.NumPitStops);
        EndMatch();
    }

    [Fact]
    public void AnOnlineMatchOverUdpReachesTheRaceAndItsTicks()
    {
        bool? found = null;
        m_game.RaceServer.Speed = 10f;
        Game.MatchMaking.LocalMatch = false;
        Game.MatchMaking.FindMatch(ok => found = ok);
        m_game.RunFramesUntil(() => found != null);
        Assert.True(found);
        Assert.Equal(new Guid(FirstScene.TrackLayoutGuid), Game.MatchMaking.RaceReadyMessage.TrackGUID);

        ClientRace race = LoadAndQualify();
        int ticks = 0;
        race.OnServerTick += tick => ticks++;
        m_game.RunFramesUntil(() => race.RaceTime > 10f);

        Assert.Equal(RaceMode.Race, race.RaceMode);
        Assert.True(ticks > 10);
        Assert.Equal(1, race.Cars.GetLocalPlayerCar(0).CurrentLap);
        Assert.True(race.Cars.GetLocalPlayerCar(0).TrackDistance > 0f);
        EndMatch();
        Game.MatchMaking.LocalMatch = true;
    }
}
