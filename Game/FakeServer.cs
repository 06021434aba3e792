/*
 * Runs a race simulation locally inside the client. CreateRace or CreateFTUERace builds an
 * initialisation object through createInit, stores the new race in the static Race property and
 * returns the RaceReady message describing the race. StartRace then drives the simulation from a
 * coroutine, one tick per physics step. Static members let other code read the current race, its
 * match runner and the last tick's duration. When the race reports it has finished, the boosts
 * used by player cars are deducted from the card manager.
 */
using System;
using Zalnovia.Core.UDP;
using QuaroLia;
using QuaroLia.Messages;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class FakeServer : MonoBehaviour
{
    public static F1TrackData PlayTrack;
    public static LoadoutOverride ForceLoadout = LoadoutOverride.Normal;

    [Range(0f, 1f)]
    public float ChanceOfPacketLossGap;

    public int PacketLossGapLength = 10;

    public static bool SimSmootherDebugging;

    public static long TickLengthMilliseconds;

    public static bool DebugPause;

    /// <summary>
    /// Reads the runner from the current race, so it throws while Race is null, such as before any
    /// race is created or after DestroyRace.
    /// </summary>
    public static MatchRunner MatchRunner
    {
        get
        {
            return Race.m_matchRunner;
        }
    }

    public static ServerRace Race { get; private set; }

    public enum LoadoutOverride
    {
        Normal,
        Min,
        Max
    }

    public void DestroyRace()
    {
        Race = null;
    }

    /// <summary>
    /// Builds a first-time-user race in which carStats[0] is the human car and its matchmaking
    /// entry has zero flags. Only that one entry is passed, but hasRival still decides inside
    /// createInit whether carStats[1] becomes a bot rival. The returned RaceReady spectates car 0.
    /// </summary>
    public RaceReady CreateFTUERace(GameRules rules, F1TrackData trackData, TrackLayout layout, Weather weather,
        TeamLoadoutData loadout, CarStats[] carStats, bool hasRival)
    {
		var loadouts = new[] { carStats[0] };
		
		var spectatedCar = 0;
		var playerData = new PlayerMatchmakingData(Game.SessionState.PlayerName, 0, 0, loadout);
		var initObject = createInit(rules, trackData, layout, weather, carStats, hasRival, loadouts, new[] { playerData });
		Race = new FTUERace(initObject);
		Race.Init();
		Race.OnRaceFinished += OnRaceFinished;

		var outgoing = new RaceReady(trackData.TrackLayoutGUID, trackData.NumberOfLaps, spectatedCar);

        return outgoing;
	}
	
	/// <summary>
	/// Builds a local race in which carStats[0] is the player's car and loadouts[0] is the player's
	/// loadout. When hasRival is true, loadouts[1] goes to a generated rival whose name and flag
	/// count are derived from the player's flags.
	/// </summary>
	public RaceReady CreateRace(GameRules rules, F1TrackData trackData, TrackLayout layout, Weather weather,
        TeamLoadoutData[] loadouts, CarStats[] carStats, bool hasRival)
    {
		var loadout = new[] { carStats[0] };
		
		var playerFlag = Game.SessionState.GetTotalFlags();
		var playerData = new PlayerMatchmakingData(Game.SessionState.PlayerName, 0, playerFlag, loadouts[0]);

		F1ServerRaceInitializationObject initObject;
		if (hasRival)
		{
			var name = UserData.FakeUserName();
			var rivalFlags = UserData.FakeRivalFlags(playerFlag);

			var rivalData = new PlayerMatchmakingData(name, 0, rivalFlags, loadouts[1]);
			initObject = createInit(rules, trackData, layout, weather, carStats, hasRival, loadout,
				new[] { playerData, rivalData });
		}
		else
		{
			initObject = createInit(rules, trackData, layout, weather, carStats, hasRival, loadout, new[] { playerData });
		}

		Race = new LocalRace(initObject);
		Race.Init();
		Race.OnRaceFinished += OnRaceFinished;

		var spectatedCar = 0;
		int startingCar;
		RaceReady outgoing;

		// With a rival, the RaceReady message also carries starting car 1 and the rival's
		// matchmaking entry, read back from the init object. Without one, only the track, the lap
		// count and spectated car 0 are sent.
		if (hasRival)
		{
			startingCar = 1;
			var initMessage = initObject.PlayerMatchmakingData[1];
			outgoing = new RaceReady(trackData.TrackLayoutGUID, trackData.NumberOfLaps, spectatedCar, startingCar,
				initMessage);
		}
		else
		{
			startingCar = -1;
			outgoing = new RaceReady(trackData.TrackLayoutGUID, trackData.NumberOfLaps, spectatedCar);
		}	

        return outgoing;
    }

    /// <summary>
    /// Splits loadoutStats by position: index 0 belongs to the player and is passed in separately
    /// as players, index 1 is the rival when hasRival is set, and every remaining entry becomes an
    /// AI team. For example, five entries with a rival give one rival (index 1) and three AI teams
    /// (indices 2 to 4); without a rival they give four AI teams.
    /// </summary>
    public static F1ServerRaceInitializationObject createInit(GameRules rules, F1TrackData trackData,
        TrackLayout layout, Weather weather, CarStats[] loadoutStats, bool hasRival, CarStats[] players,
        PlayerMatchmakingData[] playerInfo)
    {
        CarStats[] rivals;
        CarStats[] botTeams;
        CarLiveryData[] liveries;
        
        if (hasRival)
        {
            rivals = new[] { loadoutStats[1] };
            botTeams = loadoutStats.Skip(2).Take(loadoutStats.Length - 2).ToArray();
            // There is one livery slot per human or rival car, but only slot 0 is filled below,
            // with the player's livery.
            liveries = new CarLiveryData[2];
        }
        else
        {
            rivals = new CarStats[0];
            liveries = new CarLiveryData[1];
            botTeams = loadoutStats.Skip(1).Take(loadoutStats.Length - 1).ToArray();
        }

        // Boost data is supplied for a single player only, taken from every boost modifier the
        // card manager holds.
        var boosts = new BoostRaceData[1][];
        
		boosts[0] = Game.CardManager.GetAllBoostModifierData();

		liveries[0] = ZalnoviaSingleton<Game>.Get.PlayerLivery.ToSimulationData();
        var init = new F1ServerRaceInitializationObject();
        init.AllowDebugCommands = true;
        init.LiveMatch = false;
        init.Series = Game.SeriesList.CurrentSeriesIndex;
        init.layout = layout;
        init.weather = weather;
        init.gameRules = rules;
        init.TrackData = trackData.ToServerTrackData();
        init.players = players;
        init.botRivals = rivals;
        init.aiTeams = botTeams;
        init.boosts = boosts;
        init.liveries = liveries;
        // Two secret entries are allocated and left null.
        init.secrets = new string[2];
		init.PlayerMatchmakingData = playerInfo;

        return init;
    }

    private void delayedInvoke(Action action)
    {
        StartCoroutine(invokeDelayEnumerator(action));
    }

    /// <summary>
    /// Waits a random 0.2 to 2 seconds of real time, unaffected by Time.timeScale, before running
    /// the action.
    /// </summary>
    private IEnumerator invokeDelayEnumerator(Action action)
    {
        yield return new WaitForSecondsRealtime(Random.Range(0.2f, 2));

        action();
    }

    public void StartRace()
    {
        StartCoroutine(runRace());
    }

    /// <summary>
    /// Advances the simulation one tick per physics step until the race reports it is over. While
    /// DebugPause is set, the loop keeps yielding without ticking, so the race stays frozen.
    /// </summary>
    private IEnumerator runRace()
    {
        Race.Start();
        var watch = new Stopwatch();
        while (!Race.IsRaceOver())
        {
			watch.Restart();
            if (!DebugPause)
            {
                MatchRunner.UpdateTick();
            }
			watch.Stop();
            // Records the tick cost in whole milliseconds; while paused, this is the near-zero
            // time of an empty measurement.
            TickLengthMilliseconds = watch.ElapsedMilliseconds;
			yield return new WaitForFixedUpdate();
        }

        // A race that ended while still Running is moved to Finished so that the shutdown loop
        // below runs.
        if (Race.GetState() == SimulationInstanceState.Running)
        {
            Race.SetState(SimulationInstanceState.Finished);
        }

        // Calls Stop once per physics step for as long as the state stays Finished; the coroutine
        // ends once the state moves on.
        while (Race.GetState() == SimulationInstanceState.Finished)
        {
            Race.Stop();
            
            yield return new WaitForFixedUpdate();
        }
    }

    private void OnRaceFinished()
    {
        Debug.Log("Race finished");
        
        MarkOffUsedBoosts();

        // Unsubscribing means a second finish event from the same race does not consume boosts a
        // second time.
        Race.OnRaceFinished -= OnRaceFinished;
    }

    /// <summary>
    /// Deducts from the player's card stock the number of boosts each player-type car used in the
    /// race. Cars of any other type, and player cars without a boost, are skipped.
    /// </summary>
    private void MarkOffUsedBoosts()
    {
        var carNum = ((CarManager<ServerCar>) Race.Cars).NumCars;
        for (int i = 0; i < carNum; i++)
        {
            var car = ((CarManager<ServerCar>) Race.Cars).GetCar(i);
            if (car.Type == ECarType.Player && car.Boost != null)
            {
                var boostGuid = car.Boost.Guid;
                var numUsed = car.Boost.Used;
                Game.CardManager.ConsumeBoosts(boostGuid, numUsed);
            }
        }
    }
}
