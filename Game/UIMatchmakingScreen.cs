/*
 * Runs the matchmaking screen. RefreshContent picks the wager from the race weekend difficulty or
 * the current series, and transition in fills the player side and a placeholder opponent. After
 * transition in, one of three paths starts: a forced easy match, a server-started easy race, or
 * normal FindMatch, and each reports to OnMatchFound. On success a coroutine fills in the
 * opponent, opens the loading overlay and, after four seconds in total, loads the race or waits
 * for tutorial steps. The static FoundMatch flag is false from the start of the search until that
 * wait ends.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class UIMatchmakingScreen : ZalnoviaScreenBase
{
	public static bool FoundMatch;
	
	[SerializeField]
	[Header("Matchmaking Screen")]
	private PlayerProfile m_player = null;
	[SerializeField]
	private PlayerProfile m_rival = null;
	[SerializeField]
	private AnimatedNumber m_totalWager;
	
	[Header("Race Weekend")]
	[SerializeField]
	private GameObject m_raceWeekendRaceInfo = null;
	
	[Header("Series Info")]
	[SerializeField]
	private ZalnoviaTextPro m_seriesTitle = null;
	[SerializeField]
	private ZalnoviaImage m_seriesImage = null;

	[Header("Player")]
	[SerializeField]
	private ZalnoviaTextPro m_playerName = null;
	[SerializeField]
	private ZalnoviaText m_playerFlags = null;
	[SerializeField]
	private ZalnoviaImage m_playerImage = null;
	[SerializeField]
	private AnimatedNumber m_playerWager = null;

	[Header("Rival")]
	[SerializeField]
	private ZalnoviaTextPro m_opponentName = null;
	[SerializeField]
	private ZalnoviaText m_opponentFlags = null;
	[SerializeField]
	private AnimatedNumber m_opponentWager = null;
	[SerializeField]
	private ZalnoviaImage m_opponentImage = null;

	[SerializeField]
	private GameObject[] m_showOnFoundOpponent = null;
	[SerializeField]
	private GameObject[] m_hideOnFoundOpponent = null;

	[Header("Debug")]
	[SerializeField]
	private ZalnoviaButton m_skipButton = null;

	/// <summary>
	/// Set in RefreshContent and used by setupText and analytics. If the series is null outside a
	/// race weekend, it keeps its previous value.
	/// </summary>
	int wager;
	
	private ZalnoviaAnimatedUI m_animatedUI;
	private bool m_hasOpponentProfilePic;
	
	protected override void Awake()
	{
		base.Awake();
		m_animatedUI = GetComponent<ZalnoviaAnimatedUI>();
	}

	protected override void Start()
	{
		base.Start();
		m_animatedUI.PreventSleeping = true;
	}

	protected void Update()
	{
		// Keeps copying the rival's picture each frame until the rival is no longer fetching one,
		// so a picture that arrives late still appears.
		if (!m_hasOpponentProfilePic)
		{
			m_opponentImage.sprite = m_rival.ProfilePic;
			m_hasOpponentProfilePic = !m_rival.IsGettingProfilePic;
		}
	}
	
	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);
		
		var isRaceWeekend = Game.SeriesList.IsRaceWeekend;
		m_skipButton.gameObject.SetActive(false);
		m_seriesTitle.gameObject.SetActive(!isRaceWeekend);
		m_seriesImage.gameObject.SetActive(!isRaceWeekend);
		m_raceWeekendRaceInfo.SetActive(isRaceWeekend);

		if (isRaceWeekend)
		{
			wager = Game.RaceWeekend.PlayerSelectedDifficulty.PricePerRace;
		}
		else
		{
			Series _series = Game.SeriesList.CurrentSeries;
			if (_series != null)
			{
				wager = _series.Wager;
				m_seriesTitle.text = _series.m_seriesTitle.ToUpper();
				m_seriesImage.sprite = _series.m_seriesImage;
			}
		}
	}
	
	
	
	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn();
		setupText();
		// Reset after setupText so Update starts polling the rival picture again for this match.
		m_hasOpponentProfilePic = false;
		
		m_animatedUI.ResetTrigger("Waiting");
		m_animatedUI.SetBool("MatchFound", false);
	}
	
	public override void OnHasTransitionedIn()
	{
		base.OnHasTransitionedIn();

		FoundMatch = false;

		// Is it an easy race? Start from server:
		bool _easyRace = Game.FTUE.IsOnEasyRace;
		
		m_animatedUI.SetTrigger("Waiting");

		ZalnoviaSingleton<AnalyticsCollector>.Get.MatchMakingStartTracking();
		
		if (Game.MatchMaking.ForceEasy)
		{
			// A forced easy match skips both the server and matchmaking and reports success at
			// once.
			Game.FTUE.CreateEasyMatch(0);
			OnMatchFound(true);
		}
		else if (_easyRace)
		{
			int raceIndex = Game.FTUE.EasyRaceIndex;
			Debug.Log("Easy mode, race "+raceIndex);
			BackendAPI.StartEasyRace(raceIndex,
			() =>
			{
				Game.FTUE.CreateEasyMatch(0);
				OnMatchFound(true);
			}, () =>
			{
				// On a server error this only logs, and OnMatchFound is not called.
				Debug.LogError("error starting easy race on the server?");
			});

		}
		else
		{
			Debug.Log("Finding match");
			Game.MatchMaking.FindMatch(OnMatchFound);
		}
	}

	public override void OnWillTransitionOut()
	{
		base.OnWillTransitionOut();
		
		// Stops the opponent-found coroutine so it cannot reach LoadRace after the screen starts
		// leaving.
		StopAllCoroutines();
	}
	public override void OnHasTransitionedOut()
	{
		base.OnHasTransitionedOut();
		StopAllCoroutines();
	}

	private void setupText()
	{
		m_playerName.text = m_player.Current.UserName;
		m_playerImage.sprite = m_player.ProfilePic;

		if (Game.SeriesList.IsRaceWeekend)
		{
			m_playerFlags.text = Game.RaceWeekend.GetPlayerScore(m_player.Current).ToString("N0");
		}
		else
		{
			m_playerFlags.text = m_player.Current.FlagCount.ToString();
		}

		m_opponentName.text = Game.Localise(LocalisationKeys.MATCHMAKING_FINDING_OPPONENT);
		m_opponentFlags.text = "-";

		// Each side's wager animates from the wager down to 0 and the total from 0 to twice the
		// wager, so a wager of 500 gives a total of 1000.
		m_playerWager.SetStartEnd(wager, 0);
		m_opponentWager.SetStartEnd(wager, 0);
		m_totalWager.SetStartEnd(0, wager*2);
	}

	private void OnMatchFound(bool success)
	{
		if (success)
		{		
			ZalnoviaSingleton<AnalyticsCollector>.Get.MatchmakingFoundOpponent();
			ZalnoviaSingleton<AnalyticsCollector>.Get.CurrencySpent("Coins", wager, "RaceEntry");	
			StartCoroutine(PlayOpponentFoundAnimation());
		}
		else
		{
			Debug.LogError("Couldn't find opponent");
			// A failed match search returns to the home screen.
			GoToScreen(ScreenNames.HomeScreen, null);
		}
	}
	
	private IEnumerator PlayOpponentFoundAnimation()
	{
		OnFoundOpponent();

		// The opponent shows for 1 s before the overlay and the MatchFound animation, then there
		// is a 3 s wait before finishing.
		yield return new WaitForSeconds(1f);

		// Start showing the overlay
		ZalnoviaScreenManager.OpenOverlay(OverlayNames.TrackLoadingHeaderOverlay);
		m_animatedUI.SetBool("MatchFound", true);

		yield return new WaitForSeconds(3f);
		
		OnMatchmakingAnimationFinished();
	}
	
	private void OnFoundOpponent()
	{
		if (Game.SeriesList.IsRaceWeekend)
		{
			// Counts one more race in the current race weekend round for each opponent found.
			Game.SessionState.RaceWeekendRacesInRound += 1;
		}
		
		m_opponentName.text = m_rival.Current.UserName;

		if (Game.SeriesList.IsRaceWeekend)
		{
			m_opponentFlags.text = Game.RaceWeekend.GetPlayerScore(m_rival.Current).ToString("N0");
			m_opponentImage.sprite = m_rival.ProfilePic;
			m_hasOpponentProfilePic = !m_rival.IsGettingProfilePic;
		}
		else
		{
			m_opponentFlags.text = m_rival.Current.FlagCount.ToString();
			m_opponentImage.sprite = m_rival.ProfilePic;
			m_hasOpponentProfilePic = !m_rival.IsGettingProfilePic;
		}
	}
	
	/// <summary>
	/// While the tutorial freezes matchmaking, OnAdvancedStep unsubscribes itself and calls this
	/// method again on each step, so the race loads on the first step after the freeze lifts.
	/// </summary>
	public void OnMatchmakingAnimationFinished()
	{
		FoundMatch = true;
		
		if (Game.FTUE.ShouldFreezeMatchmaking)
		{
			Game.FTUE.OnAdvancedStep += OnAdvancedStep;
		}
		else
		{
			LoadRace();
		}
	}

	private void OnAdvancedStep()
	{
		Game.FTUE.OnAdvancedStep -= OnAdvancedStep;
		OnMatchmakingAnimationFinished();
	}
	
	public void LoadRace()
	{
		GoToScreen(ScreenNames.TrackLoadingScreen, null);
	}
	
	/// <summary>
	/// Closes the loading overlay that the found animation may have opened, restores the top and
	/// player bars, and cancels the matchmaking request.
	/// </summary>
	public override void OnBackButton()
	{
		base.OnBackButton();
		
		// Close the track loading overlay and re-show headers
		ZalnoviaScreenManager.CloseOverlay(OverlayNames.TrackLoadingHeaderOverlay);
		ZalnoviaScreenManager.OpenOverlay(OverlayNames.TopBar);
		ZalnoviaScreenManager.OpenOverlay(OverlayNames.PlayerBar);

		Game.MatchMaking.CancelMatchmake();
	}
}
