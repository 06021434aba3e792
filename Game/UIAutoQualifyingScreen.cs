/*
 * Runs the qualifying screen. It watches up to two local and two rival cars finish their
 * qualifying laps and lists their results in rank order. After a delay it swaps to a start-race
 * panel with a countdown bar. Race events are subscribed on transition in and removed on
 * transition out. Finished laps, and every frame before the swap, call refreshDriverUi. It opens
 * the results panel once any car has qualified, and starts the delayed swap once every present car
 * has. The two visibility flags make each switch happen once per transition in, and ready-up
 * changes from either team refresh the ready labels and driver interactivity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static F1GameRules;
using QuaroLia;

public class UIAutoQualifyingScreen : ZalnoviaScreenBase
{
	[SerializeField]
	[Header("UIAutoQualifyingScreen")]

	private ZalnoviaAnimatedUI		m_animator;

	[SerializeField]
	private PlayerProfile		m_playerProfile;

	[SerializeField]
	private PlayerProfile		m_rivalProfile;

	[SerializeField]
	private UIDriverIndicator	m_indicatorDriver0;

	[SerializeField]
	private UIDriverIndicator	m_indicatorDriver1;

	[SerializeField]
	private ZalnoviaTextPro		m_seriesName;

	[SerializeField]
	private QualifyingCameraManager		m_cameraManager;

	/// <summary>
	/// Realtime seconds between the last result arriving and the results panel being replaced by
	/// the start-race panel.
	/// </summary>
	[SerializeField]
	private float				m_delayBeforeHidingResults = 2.0f;

	[SerializeField]
	[Header("Start Race Screen")]
	private GameObject			m_startRaceScreen;

	[SerializeField]
	private UIQualifyingDriver	m_playerDriver0;

	[SerializeField]
	private UIQualifyingDriver	m_playerDriver1;

	[SerializeField]
	private ZalnoviaText			m_rivalIsReady;

	[SerializeField]
	private ZalnoviaText			m_rivalIsNotReady;

	[SerializeField]
	private ZalnoviaImage			m_countdownBar;

	[SerializeField]
	[Header("Lap Results Screen")]
	private GameObject			m_resultsScreen;

	[SerializeField]
	private UIQualifyingDriver	m_playerDriver0Results;

	[SerializeField]
	private UIQualifyingDriver	m_playerDriver1Results;

	[SerializeField]
	private UIQualifyingDriver	m_rivalDriver0Results;

	[SerializeField]
	private UIQualifyingDriver	m_rivalDriver1Results;

	[Header("Race Weekend")]

	[SerializeField] private GameObject m_qualifyLapStart;
	[SerializeField] private GameObject m_raceWeekendInfo;

	private ClientCar			m_playerCar0;
	private ClientCar			m_playerCar1;
	private ClientCar			m_rivalCar0;
	private ClientCar			m_rivalCar1;

	private bool				m_isResultsScreenVisible;
	private bool				m_isRaceReadyScreenVisible;

	/// <summary>
	/// Local countdown in seconds that drives the fill of m_countdownBar while the start-race panel
	/// is visible.
	/// </summary>
	private float				m_countdown;
	/// <summary>
	/// Whole-second ceiling of the countdown, which bounds how far Update may run m_countdown down.
	/// </summary>
	private int					m_lastServerCountdown;


	public UIAutoQualifyingScreen()
		: base()
	{
	}


	protected override void Awake()
	{
		base.Awake();

		// Stopping coroutines on disconnect keeps a pending delayedShowStartRaceScreen from
		// running after the match is gone.
		m_eventSubscriptions.Add(EventRouter.Global.Subscribe(onDisconnect, MultiplayerEventCode.DisconnectedFromMatch));
	}


	private void onDisconnect()
	{
		StopAllCoroutines();
	}


	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn();

		// Events
		Game.Race.OnCarHasFinishedLap        += qualifyCallback;
		Game.Race.OnQualifyingPlayerReadyUp  += teamReady;
		Game.Race.OnQualifyingFinished		 += this.EndQualification;

		// Visibility
		m_raceWeekendInfo.SetActive(Game.SeriesList.IsRaceWeekend);

		// Conditions
		Series series = Game.SeriesList.CurrentSeries;
		if (series != null)
		{
			m_seriesName.text = series.m_seriesTitle;
		}

		string rivalName = m_rivalProfile.Current.UserName;
		m_rivalIsReady.text =    Game.Localise(LocalisationKeys.QUALIFYING_RIVAL_READY,     rivalName);
		m_rivalIsNotReady.text = Game.Localise(LocalisationKeys.QUALIFYING_RIVAL_NOT_READY, rivalName);

		// Clearing both flags lets refreshDriverUi open the results panel and start the delayed
		// swap again on this visit.
		m_isResultsScreenVisible   = false;
		m_isRaceReadyScreenVisible = false;
		m_startRaceScreen.SetActive(false);
		m_resultsScreen.SetActive(false);

		m_qualifyLapStart.SetActive(false);

		m_countdown          = Rules.QualificationEndCountdown;
		// With a countdown of 10.0 this is 10, so Update lets m_countdown fall until it reaches 9
		// or below.
		m_lastServerCountdown = Mathf.CeilToInt(Rules.QualificationEndCountdown);

		// UI
		updateButtonsState();

		// Data
		m_playerCar0 = Game.Race.Cars.GetLocalPlayerCar(0);
		m_playerCar1 = Game.Race.Cars.GetLocalPlayerCar(1);
		m_rivalCar0  = Game.Race.Cars.GetRivalCar(0);
		m_rivalCar1  = Game.Race.Cars.GetRivalCar(1);

		refreshDriverUi();

		// Reset data on animator
		m_animator.SetBool("IsRivalReady", false);
		m_animator.SetBool("IsReady", false);

	}

	private void teamReady(int teamIndex, bool ready)
	{
		updateButtonsState();

		// Only the rival team drives IsRivalReady; the local IsReady flag is set in PlayerReady
		// and CancelPlayerReady.
		if (teamIndex == Game.Race.RivalTeamIndex)
		{
			m_animator.SetBool("IsRivalReady", ready);
		}
	}

	public override void OnHasTransitionedIn()
	{
		base.OnHasTransitionedIn();

		// Indicator
		if (m_indicatorDriver0.isActiveAndEnabled)
		{
			m_indicatorDriver0.SetCarToFollow(Game.Race.Cars.GetLocalPlayerCar(0));
			m_indicatorDriver0.SetCamera(m_cameraManager.Camera);
		}
		if (m_indicatorDriver1.isActiveAndEnabled)
		{
			m_indicatorDriver1.SetCarToFollow(Game.Race.Cars.GetLocalPlayerCar(1));
			m_indicatorDriver1.SetCamera(m_cameraManager.Camera);
		}

		m_cameraManager.Toggle(true);
		m_cameraManager.StartSequence();


		// Tyre Data
		refreshTyreSelectionDrivers();

		ZalnoviaScreenManager.OpenOverlay(OverlayNames.TrackOverviewOverlay);
	}


	public override void OnWillTransitionOut()
	{
		base.OnWillTransitionOut();

		// Camera
		m_cameraManager.Toggle(false);

		// Close the track loading header overlay
		ZalnoviaScreenManager.CloseOverlay(OverlayNames.TrackLoadingHeaderOverlay);

		// Events
		if (Game.Race != null)
		{
			Game.Race.OnCarHasFinishedLap        -= qualifyCallback;
			Game.Race.OnQualifyingPlayerReadyUp  -= teamReady;
			Game.Race.OnQualifyingFinished       -= this.EndQualification;
		}

		StopAllCoroutines();
	}


	private void Update()
	{
		if (m_cameraManager.CurrentState == QualifyingCameraManager.EState.FlyingLap)
		{
			m_qualifyLapStart.SetActive(true);
		}

		// Countdown
		if (m_isRaceReadyScreenVisible)
		{
			if (m_countdown > m_lastServerCountdown - 1)
			{
				// For example, 7.5 seconds left of a 10-second countdown gives a fill of 0.75.
				m_countdownBar.fillAmount  = Mathf.Clamp01(m_countdown / Rules.QualificationEndCountdown);
				m_countdown               -= Time.deltaTime;
			}
		}
		// Results
		else
		{
			refreshDriverUi();
		}
	}


	public void PlayerReady()
	{
		Game.Race.CmdPlayerSetReadyUp(true);
		m_animator.SetBool("IsReady", true);
		updateButtonsState();
	}
	public void CancelPlayerReady()
	{
		// Once both teams are ready, cancelling is refused and the ready state stays as it is.
		if (Game.Race.PlayerTeam.m_qualifyingReadiedUp && Game.Race.RivalTeam.m_qualifyingReadiedUp)
		{
			Debug.Log("Both players are readied up. Cancel ignored.");
			return;
		}
		Game.Race.CmdPlayerSetReadyUp(false);
		m_animator.SetBool("IsReady", false);
		updateButtonsState();
	}

	private void updateButtonsState()
	{
		// Rival exists
		bool rivalExists = Game.Race.Cars.GetRivalCar(0) != null || Game.Race.Cars.GetRivalCar(1) != null;

		// Player is ready
		bool playerIsReady = Game.Race.PlayerTeam.m_qualifyingReadiedUp;

		m_rivalIsReady.gameObject.SetActive(rivalExists);
		m_rivalIsNotReady.gameObject.SetActive(rivalExists);

		// Driver selection is locked while the local team is ready and unlocked again on cancel.
		m_playerDriver0.SetInteractable(!playerIsReady);
		m_playerDriver1.SetInteractable(!playerIsReady);
	}

	public void EndQualification()
	{
		GoToScreen(ScreenNames.RaceScreen, null);
	}

	private void qualifyCallback(int carIndex)
	{
		ClientCar car = Game.Race.Cars.GetCar(carIndex);

		// Laps by cars other than the players or the rival do not change this screen.
		if (car.IsPlayerOrRival)
		{
			refreshDriverUi();
		}
	}


	private void refreshDriverUi()
	{
		// Has Results
		bool hasResults = (m_playerCar0 != null && m_playerCar0.DidQualify) ||
						  (m_playerCar1 != null && m_playerCar1.DidQualify) ||
						  (m_rivalCar0  != null && m_rivalCar0.DidQualify)  ||
						  (m_rivalCar1  != null && m_rivalCar1.DidQualify);

		bool hasAllResults = (m_playerCar0 == null || m_playerCar0.DidQualify) &&
							 (m_playerCar1 == null || m_playerCar1.DidQualify) &&
							 (m_rivalCar0  == null || m_rivalCar0.DidQualify)  &&
							 (m_rivalCar1  == null || m_rivalCar1.DidQualify);

		// Cars
		refreshPlayer();
		refreshRival();
		orderResultsDrivers();

		if (hasResults && !m_isResultsScreenVisible)
		{
			showResultsScreen();
		}

		if (hasAllResults && !m_isRaceReadyScreenVisible)
		{
			// The coroutine sets m_isRaceReadyScreenVisible before its first yield, so later
			// refreshes do not start it a second time.
			StartCoroutine(delayedShowStartRaceScreen(m_delayBeforeHidingResults));
		}
	}


	private void refreshPlayer()
	{
		m_playerDriver0Results.Show(m_playerCar0.DidQualify ? m_playerCar0 : null);
		m_playerDriver1Results.Show(m_playerCar1.DidQualify ? m_playerCar1 : null);
	}


	private void refreshRival()
	{
		// Rival slots may be empty, so the rival cars are null-checked before DidQualify is read.
		m_rivalDriver0Results.Show((m_rivalCar0 != null && m_rivalCar0.DidQualify) ? m_rivalCar0 : null);
		m_rivalDriver1Results.Show((m_rivalCar1 != null && m_rivalCar1.DidQualify) ? m_rivalCar1 : null);
	}


	private void orderResultsDrivers()
	{
		List<ClientCar> list = new List<ClientCar>
		{
			this.m_playerCar0,
			this.m_playerCar1,
			this.m_rivalCar0,
			this.m_rivalCar1
		};
		// Missing cars rank as int.MaxValue and sort last. With ranks 3, 1, 2 and no second rival,
		// the rows get sibling indices 2, 0, 1 and 3.
		list.Sort((ClientCar a, ClientCar b) =>
		{
			int rankA = (a == null) ? int.MaxValue : a.QualifyingRank;
			int rankB = (b == null) ? int.MaxValue : b.QualifyingRank;
			return rankA.CompareTo(rankB);
		});
		// Each results row's sibling position is set to its car's place in the sorted list, so the
		// rows show in rank order.
		this.m_playerDriver0Results.transform.SetSiblingIndex(list.IndexOf(this.m_playerCar0));
		this.m_playerDriver1Results.transform.SetSiblingIndex(list.IndexOf(this.m_playerCar1));
		this.m_rivalDriver0Results.transform.SetSiblingIndex(list.IndexOf(this.m_rivalCar0));
		this.m_rivalDriver1Results.transform.SetSiblingIndex(list.IndexOf(this.m_rivalCar1));
	}

	private void showResultsScreen()
	{
		m_isResultsScreenVisible = true;
		m_resultsScreen.SetActive(true);
	}


	private void refreshTyreSelectionDrivers()
	{
		m_playerDriver0.Show(m_playerCar0);
		m_playerDriver1.Show(m_playerCar1);
	}


	private IEnumerator delayedShowStartRaceScreen(float delay)
	{
		// Setting this flag at once also switches Update into countdown mode during the wait.
		m_isRaceReadyScreenVisible	= true;

		// Realtime waiting keeps the delay the same even if Time.timeScale changes.
		yield return new WaitForSecondsRealtime(delay);

		EventRouter.Global.RouteEvent(F1EventCode.QualifyingTyreSelection);
		
		ZalnoviaScreenManager.CloseOverlay(OverlayNames.TrackOverviewOverlay);
		m_qualifyLapStart.SetActive(false);
		m_resultsScreen.SetActive(false);
		m_startRaceScreen.SetActive(true);
		refreshTyreSelectionDrivers();
		// Driver selection is unlocked again for the tyre-selection step announced above.
		m_playerDriver0.SetInteractable(true);
		m_playerDriver1.SetInteractable(true);
		m_indicatorDriver0.gameObject.SetActive(false);
		m_indicatorDriver1.gameObject.SetActive(false);

		// The qualifying track data is only unloaded when a race still exists; otherwise an error
		// is logged.
		if (Game.Race != null)
		{
			Game.Race.CmdFinishedQualifyingAnim();

			Game.Race.TrackData.UnloadQualifying();
		}
		else
		{
			Debug.LogError("ERROR: Race was null when finishing qualifying");
		}
	}
}
