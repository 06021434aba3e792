/*
 * Coordinates a race scene and exposes it through static accessors backed by one m_instance.
 * OnEnable claims the instance if none exists and subscribes to Game.Race events and the
 * driver-switch event; OnDisable removes both. Setup must run after enabling: it bakes the AI
 * track, applies custom splines, hands the client track to the race and fetches the camera
 * controller and ambient audio source. Server ticks fade the ambient volume toward a target, which
 * race start, race finish and multiplayer pausing change. Race start also resets the static player
 * statistics.
 */
using System;
using System.Collections.Generic;
using QuaroLia;
using QuaroLia.Messages;
using UnityEngine;
using Object = UnityEngine.Object;

public class RaceManager : MonoBehaviour
{
	protected F1TrackData m_trackData;
	/// <summary>
	/// Router subscriptions made in OnEnable and disposed in OnDisable.
	/// </summary>
	private List<RouterSubscription> m_eventSubscriptions = new List<RouterSubscription>();

	private CameraController m_cameraController;

	private AudioSource m_raceAmbientSound;

	/// <summary>
	/// Volume the ambient sound fades toward on each server tick.
	/// </summary>
	private float m_raceAudioTargetVolume;

	private static RaceManager m_instance;
	private ClientTrack m_clientTrack;
	private AITrack m_track;

	/// <summary>
	/// Static, so the pause flag outlives any single instance.
	/// </summary>
	private static bool m_isPaused;
	public static RaceManager Instance => m_instance;

	public static bool HasTrackData => m_instance != null && m_instance.m_trackData != null;

	public static F1TrackData TrackData
	{
		get
		{
			return (m_instance != null) ? m_instance.m_trackData : null;
		}
		// Needs an existing instance; without one this dereferences null, unlike the getter.
		set
		{
			m_instance.m_trackData = value;
		}
	}

	/// <summary>
	/// Track and ClientTrack need both an instance and a prior Setup call.
	/// </summary>
	public static AITrack Track => m_instance.m_track;

	public static ClientTrack ClientTrack => m_instance.m_clientTrack;

	public static CameraController CameraController
	{
		get
		{
			if (!(m_instance == null))
			{
				return m_instance.m_cameraController;
			}
			return null;
		}
	}

	public static bool IsPaused
	{
		get
		{
			return m_isPaused;
		}
		// The flag is always stored, but audio is paused or resumed only in multiplayer. Resuming
		// restarts the fade from 0.001.
		set
		{
			m_isPaused = value;
			if (m_instance != null && Game.RaceMode == RaceMode.Multiplayer)
			{
				if (m_isPaused)
				{
					m_instance.StopRaceAudio();
				}
				else
				{
					m_instance.StartRaceAudio();
				}
			}
		}
	}

	public static int SelectedDriverCurrentLap
	{
		get
		{
			ClientCar localPlayerCar = Game.Race.Cars.GetLocalPlayerCar(SelectedDriver);
			if (localPlayerCar != null && TrackData != null)
			{
				// Caps the lap at the race length, so a CurrentLap of 51 on a 50-lap track reports
				// 50.
				return Math.Min(localPlayerCar.CurrentLap, TrackData.NumberOfLaps);
			}
			return 0;
		}
	}

	public static ClientCar SelectedPlayerCar => Game.Race.Cars.GetLocalPlayerCar(SelectedDriver);

	public static int SelectedDriver { get; private set; }

	private void OnEnable()
	{
		// Only the first enabled instance is kept, but every enabled instance still subscribes to
		// the race events below.
		if (m_instance == null)
		{
			m_instance = this;
		}
		if (Game.Race == null)
		{
			// Throws after the instance may already have been claimed.
			throw new UnityException("Track has been loaded but Game.Race is null");
		}
		Game.Race.OnRaceFinished += RaceFinished;
		Game.Race.OnCarHasFinishedLap += CarHasFinishedLap;
		Game.Race.OnCarRemovedFromTrack += CarRemovedFromTrack;
		Game.Race.OnRaceStarted += StartRace;
		Game.Race.OnServerTick += OnServerTick;
		Game.Race.OnCarChangedTyres += OnCarChangedTyres;
		Game.Race.OnCarChangedDrivingStyle += OnCarChangedDrivingStyle;
		m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnSelectDriver, MultiplayerEventCode.SwitchDriver));
	}

	private void OnDisable()
	{
		foreach (RouterSubscription subscription in m_eventSubscriptions)
		{
			subscription.Dispose();
		}
		m_eventSubscriptions.Clear();
		if (Game.Race != null)
		{
			Game.Race.OnRaceFinished -= RaceFinished;
			Game.Race.OnCarHasFinishedLap -= CarHasFinishedLap;
			Game.Race.OnCarRemovedFromTrack -= CarRemovedFromTrack;
			Game.Race.OnRaceStarted -= StartRace;
			Game.Race.OnServerTick -= OnServerTick;
			Game.Race.OnCarChangedTyres -= OnCarChangedTyres;
			Game.Race.OnCarChangedDrivingStyle -= OnCarChangedDrivingStyle;
		}
	}

	public static void OnCountdownComplete()
	{
	}

	private void StartRaceAudio()
	{
		if ((bool)m_raceAmbientSound)
		{
			// Starts almost silent; UpdateRaceAudio raises it to the 0.2 target as ticks arrive.
			m_raceAmbientSound.volume = 0.001f;
			m_raceAudioTargetVolume = 0.2f;
			m_raceAmbientSound.Play();
		}
	}

	private void RestartRaceAudio()
	{
		if ((bool)m_raceAmbientSound)
		{
			m_raceAmbientSound.time = 0f;
			StartRaceAudio();
		}
	}

	private void UpdateRaceAudio(float dt)
	{
		if (!m_raceAmbientSound || !m_raceAmbientSound.isPlaying)
		{
			return;
		}
		if (m_raceAmbientSound.volume < m_raceAudioTargetVolume)
		{
			// Steps one volume unit per second of race time, clamped at the target. Rising from
			// 0.001 to 0.2 takes about 0.2 s of race time.
			m_raceAmbientSound.volume = Mathf.Min(m_raceAmbientSound.volume + dt, m_raceAudioTargetVolume);
		}
		else if (m_raceAmbientSound.volume > m_raceAudioTargetVolume)
		{
			m_raceAmbientSound.volume = Mathf.Max(m_raceAmbientSound.volume - dt, m_raceAudioTargetVolume);
		}
	}

	public void StopRaceAudio()
	{
		if ((bool)m_raceAmbientSound)
		{
			m_raceAmbientSound.Pause();
		}
	}

	public static bool HasInstance => m_instance != null;

	public static void DestroyInstance()
	{
		if (m_instance != null)
		{
			// Immediate destruction triggers OnDestroy, which clears m_instance only when it
			// matches this object.
			UnityEngine.Object.DestroyImmediate(m_instance.gameObject);
		}
	}

	private void OnDestroy()
	{
		if (m_instance == this)
		{
			m_instance = null;
		}
	}

	private float lastRaceTime;

	public void OnServerTick(RaceTickFast msg)
	{
		// lastRaceTime starts at 0, so the first tick's dt is the whole race time; the clamps in
		// UpdateRaceAudio then simply snap the volume to the target.
		float dt = msg.RaceTime - lastRaceTime;
		UpdateRaceAudio(dt);
		lastRaceTime = msg.RaceTime;
	}

	public static void Setup()
	{
		m_instance.SetupInternal();
	}

	private void SetupInternal()
	{
		// Uses the first AITrack and ClientTrack in the children. The layout is baked before the
		// race is told the track has loaded.
		m_track = GetComponentInChildren<AITrack>();
		m_clientTrack = GetComponentInChildren<ClientTrack>();
		m_track.layout.Bake();
		m_track.ApplyCustomSplines();
		Game.Race.OnTrackLoaded(m_clientTrack);
		m_cameraController = GetComponentInChildren<CameraController>();
		m_raceAmbientSound = GetComponentInChildren<AudioSource>();
	}

	private void OnSelectDriver(Enum enumvalue, object parameter)
	{
		// The event parameter must be a boxed int or this cast throws. Reselecting the current
		// driver does nothing.
		int driverIndex = (int)parameter;
		if (driverIndex != SelectedDriver)
		{
			SelectedDriver = driverIndex;
			if (Game.RaceMode == RaceMode.Multiplayer || Game.RaceMode == RaceMode.Race)
			{
				ClientCar localPlayerCar = Game.Race.Cars.GetLocalPlayerCar(SelectedDriver);
				CameraController.OnSwitchDrivers(localPlayerCar);
			}
		}
	}

	private void OnCarChangedTyres(ClientCar car, ETyreType previousTyres, ETyreType newTyres)
	{
		if (car.IsLocalPlayer)
		{
			PlayerStat_NumPitStops++;
		}
	}

	private void OnCarChangedDrivingStyle(ClientCar car, EDrivingStyle previousStyle, EDrivingStyle newStyle)
	{
		if (car.IsLocalPlayer)
		{
			PlayerStat_NumStrategyChanges++;
		}
	}

	private void CarRemovedFromTrack(ClientCar car)
	{
		if (car == SelectedPlayerCar)
		{
			// With local drivers indexed 0 and 1, 1 - index picks the other one: 0 gives 1 and 1
			// gives 0. The switch goes through the SwitchDriver event, which OnSelectDriver
			// handles, and only if that car hasn't retired.
			ClientCar localPlayerCar = Game.Race.Cars.GetLocalPlayerCar(1 - car.DriverIndex);
			if (!localPlayerCar.Retired)
			{
				EventRouter.Global.RouteEvent(MultiplayerEventCode.SwitchDriver, localPlayerCar.DriverIndex);
			}
		}
	}

	private void StartRace()
	{
		RestartRaceAudio();
		// Per-race statistics restart at zero each time the race starts.
		PlayerStat_NumAdviceTaken = 0;
		PlayerStat_NumPitStops = 0;
		PlayerStat_NumStrategyChanges = 0;
		ZalnoviaSingleton<AnalyticsCollector>.Get.RaceStarted();
		EventRouter.Global.RouteEvent(MultiplayerEventCode.RaceStarted);
	}

	public static ClientCar GetSelectedCar()
	{
		return (Game.Race != null) ? Game.Race.Cars.GetLocalPlayerCar(SelectedDriver) : null;
	}

	private static void CarHasFinishedLap(int carIndex)
	{
		ClientCar car = Game.Race.Cars.GetCar(carIndex);
		// Only in multiplayer and only once the car has finished the race. Each event carries the
		// driver index, race rank and car index; player and rival cars also raise the
		// important-driver event.
		if (Game.RaceMode == RaceMode.Multiplayer && car.FinishedRace)
		{
			EventRouter.Global.RouteEvent(MultiplayerEventCode.EndDriverFeedback, car.DriverIndex);
			EventRouter.Global.RouteEvent(F1EventCode.DriverFinished, new object[] { car.DriverIndex, car.RaceRank, carIndex });
			if (car.IsPlayerOrRival)
			{
				EventRouter.Global.RouteEvent(F1EventCode.ImportantDriverFinished, new object[] { car.DriverIndex, car.RaceRank, carIndex });
			}
		}
	}

	private static void RaceFinished()
	{
		if ((bool)m_instance.m_raceAmbientSound)
		{
			// Lowers the target only; the fade toward 0.05 happens on later server ticks.
			m_instance.m_raceAudioTargetVolume = 0.05f;
		}
	}

	public static int PlayerStat_NumAdviceTaken { get; set; }

	public static int PlayerStat_NumStrategyChanges { get; set; }

	public static int PlayerStat_NumPitStops { get; set; }
}
