/*
 * Starts a track test session straight from a scene. Once the game reports loaded, Update builds
 * parallel car-stat and driver lists from the serialized loadouts, picks a weather model, creates
 * a track-testing match and loads the track or its qualifying variant. When loading finishes,
 * qualifying mode just switches to the qualifying screen. A race instead has its grid reordered,
 * optional boosts applied and qualifying times faked. It is then started on the fake server,
 * ticked forward to the fast-forward time and given a pit scenario before the race screen opens.
 * isLoadingTrack makes the setup run once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class TrackTester : MonoBehaviour
{
	/// <summary>
	/// Applied after fast-forwarding; both scenarios order pit stops onto wet tyres. The field's
	/// default is the first value, so the player and rival pit unless this is changed.
	/// </summary>
	private enum DebugScenario
	{
		SendPlayerAndRivalToPit,
		SendAllCarsToPit
	}

	/// <summary>
	/// TrackDefault uses the track data's own weather; the others replace it with fixed weather or
	/// a dry-then-wet model.
	/// </summary>
	private enum WeatherOverride
	{
		TrackDefault,
		Sunny,
		PartlyCloudy,
		Cloudy,
		LightRain,
		HeavyRain,
		DryThenWet,
	}


	public F1TrackData TrackData;

	[SerializeField]
	private TeamLoadout	m_playerLoadout;

	[SerializeField]
	private TeamLoadout	m_rivalLoadout;

	[SerializeField]
	private bool		m_testQualifying;

	/// <summary>
	/// Keeps values that were serialized under the field name "m_loadouts" loading into this field.
	/// </summary>
	[FormerlySerializedAs("m_loadouts")]
	[SerializeField]
	private TeamLoadout[]	m_aiLoadouts;

	/// <summary>
	/// When true, the rival loadout is added second, right after the player, and the flag is also
	/// passed to match creation.
	/// </summary>
	[SerializeField]
	private bool		m_includeRival;

	/// <summary>
	/// Max or Min replaces every car's stats and is also stored in FakeServer.ForceLoadout; Normal
	/// keeps each loadout's own stats.
	/// </summary>
	[SerializeField]
	private FakeServer.LoadoutOverride	m_overrideLoadouts = FakeServer.LoadoutOverride.Normal;
	[SerializeField]
	private bool						m_driver1Boost;
	[SerializeField]
	private bool						m_driver2Boost;

	[SerializeField]
	private WeatherOverride				m_weatherOverride = WeatherOverride.TrackDefault;

	/// <summary>
	/// Server ticks run synchronously until the race's elapsed real time reaches this value or the
	/// race leaves Race mode.
	/// </summary>
	[SerializeField]
	private float						m_fastForwardSeconds;
	[SerializeField]
	private DebugScenario				m_debugScenario;

	QuaroLia.TrackLayout layout;

	/// <summary>
	/// Set once the match is created and never cleared, so Update performs the setup only once for
	/// this component.
	/// </summary>
	private bool isLoadingTrack = false;


	private void Update()
	{
		// Waits for the game to finish loading before building the match.
		if (!isLoadingTrack && Game.IsLoaded)
		{
			// Skips the first-time tutorial so it does not take over the test session.
			if (Game.FTUE.IsFTUEInProgress)
			{
				Game.FTUE.Skip();
			}

			List<QuaroLia.TeamLoadoutData>	allDrivers = new List<QuaroLia.TeamLoadoutData>();
			List<QuaroLia.CarStats>			allCarStats = new List<QuaroLia.CarStats>();

			if (m_playerLoadout == null)
			{
				throw new NullReferenceException("No player loadout defined on TrackTester object");
			}

			// Player must be the first ID sent to server
			allCarStats.Add(Game.CardManager.GetCarStats(m_playerLoadout.Data));
			allDrivers.Add(m_playerLoadout.Data);

			// If we're running the rival driver as a player car, then insert them too
			if (m_includeRival)
			{
				allCarStats.Add(Game.CardManager.GetCarStats(m_rivalLoadout.Data));
				allDrivers.Add(m_rivalLoadout.Data);
			}

			// Car stats and drivers are appended in the same order (player, optional rival, then
			// AI), so index i in both lists describes the same car.
			foreach (var ai in m_aiLoadouts)
			{
				allCarStats.Add(Game.CardManager.GetCarStats(ai.Data));
			}
			allDrivers.AddRange(m_aiLoadouts.Select((TeamLoadout l) => l.Data));

			// Car stat overrides
			Debug.Log("Using loadouts: " + m_overrideLoadouts);
			// With three cars and Max selected, all three entries become MaxLoadout(); Normal
			// leaves the list untouched.
			for (int i = 0; i < allCarStats.Count; i++)
			{
				if (m_overrideLoadouts == FakeServer.LoadoutOverride.Max)
				{
					allCarStats[i] = QuaroLia.CarStats.MaxLoadout();
				}
				else if (m_overrideLoadouts == FakeServer.LoadoutOverride.Min)
				{
					allCarStats[i] = QuaroLia.CarStats.MinLoadout();
				}
			}
			FakeServer.ForceLoadout = m_overrideLoadouts;

			// Any value not matched below, including TrackDefault, falls back to the track data's
			// weather.
			QuaroLia.Weather weather = null;
			switch (m_weatherOverride)
			{
				case WeatherOverride.Sunny:
					weather = new QuaroLia.FixedWeather(WeatherType.Sunny);
					break;
				case WeatherOverride.PartlyCloudy:
					weather = new QuaroLia.FixedWeather(WeatherType.PartlyCloudy);
					break;
				case WeatherOverride.Cloudy:
					weather = new QuaroLia.FixedWeather(WeatherType.Cloudy);
					break;
				case WeatherOverride.LightRain:
					weather = new QuaroLia.FixedWeather(WeatherType.Rain_Light);
					break;
				case WeatherOverride.HeavyRain:
					weather = new QuaroLia.FixedWeather(WeatherType.Rain_Heavy);
					break;
				case WeatherOverride.DryThenWet:
					weather = new QuaroLia.DryThenWetWeather();
					break;
				case WeatherOverride.TrackDefault:
				default:
					weather = TrackData.Weather;
					break;
			}

			// Arrays are passed in player-first order, which the server relies on for the player
			// ID.
			Game.MatchMaking.CreateTrackTestingMatch(null,
												F1GameRules.Rules,
												weather,
												allCarStats.ToArray(),
												allDrivers.ToArray(),
												TrackData,
												m_includeRival);
			isLoadingTrack = true;

			// Both load paths report back through OnTrackLoaded, which checks the same flag to
			// pick the mode.
			if (m_testQualifying)
			{
				TrackData.LoadQualifying(OnTrackLoaded);
			}
			else
			{
				TrackData.Load(OnTrackLoaded);
			}
		}
	}

	/// <summary>
	/// Runs after the track has loaded; the match created in Update must already exist on the fake
	/// server.
	/// </summary>
	void OnTrackLoaded()
	{
		if (m_testQualifying)
		{
			FakeServer.Race.ChangeMode(QuaroLia.RaceMode.Qualifying);
			ZalnoviaScreenManager.GoToScreen(ScreenNames.QualifyingScreen);
		}
		else
		{
			// Override all players partway through the grid, so we can see them fight
			// player is 0 (leave as pole pos), rival is 1 ... ends at last grid pos
			int[] overridden = new int[FakeServer.Race.Cars.NumCars - 1];
			// With six cars, overridden becomes [1, 2, 3, 4, 5].
			for (int i = 0; i < overridden.Length; i++)
			{
				overridden[i] = i + 1;
			}
			FakeServer.Race.OverrideGridPositions(overridden);

			// Both driver slots get the first boost returned by GetAllBoosts, for local driver
			// index 0 or 1.
			if (m_driver1Boost)
				Game.Race.CmdSetBoost(0, Game.CardManager.GetAllBoosts()[0].Guid);
			if (m_driver2Boost)
				Game.Race.CmdSetBoost(1, Game.CardManager.GetAllBoosts()[0].Guid);

			// After the countdown is marked complete and qualifying results are faked, each server
			// car's best qualifying lap is copied to the client car with the same index.
			RaceManager.OnCountdownComplete();
			FakeServer.Race.fakeQualifyingResults();

			// Relies on client and server car lists having matching counts and order.
			for (int i = 0; i < Game.Race.Cars.NumCars; i++)
			{
				QuaroLia.ServerCar sCar = FakeServer.Race.Cars.GetCar(i);
				ClientCar cCar = Game.Race.Cars.GetCar(i);
				cCar.SetQualifyingTime(sCar.BestQualifyingLapTime);
			}
			FakeServer.Race.ChangeMode(QuaroLia.RaceMode.Race); // Starts race

			// This loop runs within a single frame, so a long fast-forward stalls the frame until
			// it finishes.
			while (FakeServer.Race.m_elapsedRealTime < m_fastForwardSeconds && FakeServer.Race.Mode == QuaroLia.RaceMode.Race)
			{
				FakeServer.Race.UpdateTick();
			}

			switch (m_debugScenario)
			{
				case DebugScenario.SendPlayerAndRivalToPit:
					sendPlayerAndRivalToPit();
					break;
				case DebugScenario.SendAllCarsToPit:
					sendAllCarsToPit();
					break;
			}

			// Camera start must follow the forced simulation start, as the existing note requires.
			RaceManager.CameraController.FakeStartRace(); // needs to be after simulation start forced!
			StartCoroutine(ShowRaceScreen());
		}
	}

	/// <summary>
	/// Every non-safety car is flagged to pit this lap onto wet tyres.
	/// </summary>
	private void sendAllCarsToPit()
	{
		foreach (var car in FakeServer.Race.Cars.Where((QuaroLia.ServerCar c) => !c.IsSafetyCar))
		{
			car.NextPitTyres = QuaroLia.ETyreType.Wet;
			car.PittingThisLap = true;
		}
	}

	/// <summary>
	/// Only cars marked as player or rival are flagged to pit onto wet tyres.
	/// </summary>
	private void sendPlayerAndRivalToPit()
	{
		foreach (var car in FakeServer.Race.Cars.Where((QuaroLia.ServerCar c) => c.IsPlayerOrRival))
		{
			car.NextPitTyres = QuaroLia.ETyreType.Wet;
			car.PittingThisLap = true;
		}
	}

	/// <summary>
	/// Waits one frame before opening the race screen, then closes the countdown overlay 1.5
	/// seconds later.
	/// </summary>
	IEnumerator ShowRaceScreen()
	{
		yield return null;
		ZalnoviaScreenManager.GoToScreen(ScreenNames.RaceScreen);
		yield return new WaitForSeconds(1.5f);
		ZalnoviaScreenManager.CloseOverlay(OverlayNames.CountdownOverlay);
	}
}
