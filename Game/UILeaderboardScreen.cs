/*
 * Drives the leaderboard screen, which has league, friends, global and divisions panels, only one
 * active at a time, plus tab animator flags. On transition in it caches the weekly event, fetches
 * league data and starts a once-per-second coroutine. While the league panel is active, that
 * coroutine calls RefreshStatus, which picks a state and a retry interval from the cached event
 * and sends a server request. Callbacks from those requests refresh the cached event and redraw
 * through RefreshLeagueData. Update shows a loading spinner while the visible panel has nothing to
 * show, and coroutines stop on transition out.
 */
#define USEHUTCHANALYTICS
using System.Collections;
using TMPro;
using UnityEngine;

public class UILeaderboardScreen : ZalnoviaScreenBase
{
	/// <summary>
	/// RefreshStatus picks one of these states on each tick. CheckingRewards, RefreshingEvent and
	/// RegisteringForEvent each map to one server call. NoUpdateRequired gets a zero interval, so
	/// no call is made.
	/// </summary>
	public enum LeaderboardLeagueState
	{
		NoUpdateRequired,
		RefreshingEvent,
		RegisteringForEvent,
		CheckingRewards
	}

	[SerializeField]
	[Header("Leaderboard Screen")]
	[Header("Leaderboard")]
	private GameObject m_leagueLeaderboardParent = null;
	[SerializeField]
	private F1ScrollRect m_myLeagueScrollRect = null;
	[SerializeField]
	private UIButtonSpawner m_viewDivisionsBtn = null;

	[Header("Divisions")]
	[SerializeField]
	private GameObject m_leagueLeaderboardTop = null;
	[SerializeField]
	private GameObject m_divisionsParent = null;
	[SerializeField]
	private F1ScrollRect m_divisionScrollRect = null;
	[SerializeField]
	private ZalnoviaTextPro m_divisionLabel = null;
	[SerializeField]
	private ZalnoviaImage m_divisionIcon = null;
	[SerializeField]
	private ZalnoviaTextPro m_leagueStatusText = null;
	[SerializeField]
	private ZalnoviaText m_leagueCountdownLabel = null;
	[SerializeField]
	private CountdownTimer m_leagueCountdownText = null;

	[Header("Friends")]
	[SerializeField]
	private GameObject m_friendLeaderboardParent = null;
	[SerializeField]
	private F1ScrollRect m_friendLeaderboardScrollRect = null;
	[SerializeField]
	private GameObject m_fbLoginDisplay = null;
	
	[Header("Global")]
	[SerializeField]
	private GameObject m_globalLeaderboardParent = null;
	[SerializeField]
	private F1ScrollRect m_globalLeaderboardScrollRect = null;

	[Header("Tabs")]
	[SerializeField]
	private ZalnoviaAnimatedUI m_leagueTab = null;
	[SerializeField]
	private ZalnoviaAnimatedUI m_friendsTab = null;
	[SerializeField]
	private ZalnoviaAnimatedUI m_globalTab = null;

	[SerializeField]
	private GameObject m_loadingSpinner = null;

	/// <summary>
	/// Cached copy of the manager's weekly event that RefreshStatus and Update read. It is set to
	/// null while a new event is fetched after rewards are checked, which shows the spinner and
	/// makes later ticks choose RefreshingEvent.
	/// </summary>
	private WeeklyEvent m_weeklyEvent = null;

	/// <summary>
	/// Server time of the last request made by RefreshStatus, compared against the chosen interval
	/// to throttle calls.
	/// </summary>
	private System.DateTime m_lastRefresh;

	protected override void Awake()
	{
		m_myLeagueScrollRect.gameObject.SetActive(true);

		// Redraws the friends board on profile changes, but RefreshFriendsLeaderboard does so only
		// while that panel is active.
		SubscribeToEvent( ()=>RefreshFriendsLeaderboard(), F1EventCode.ProfileDataChanged);
		base.Awake();
	}

	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn();

		//Set up.
		m_weeklyEvent = Game.LeaderboardManager.WeeklyEvent;
		// Backdated by 60 seconds, which is longer than any refresh interval used (30, 15 or 1),
		// so the first RefreshStatus tick can send a request at once.
		m_lastRefresh = Game.ServerTime.AddSeconds(-60);

		Game.LeaderboardManager.ValidateRegistration();

		// League data is fetched only for a running event the player is registered in; the
		// callback redraws whether or not the fetch succeeded.
		if (Game.LeaderboardManager.WeeklyEvent != null && Game.LeaderboardManager.WeeklyEvent.State == WeeklyEventState.Running && Game.LeaderboardManager.IsPlayerRegistered())
		{
			Game.LeaderboardManager.GetWeeklyEventLeaderboardData((bool success) =>
			{
				ShowLeagueLeaderboard();
			});
		}

		// Draws the league panel now from the data already held; the fetch callback above redraws
		// it again once data arrives.
		ShowLeagueLeaderboard();

		StartCoroutine(EverySecond());
	}

	protected void Update()
	{
		// The spinner follows the first matching case: an empty friends list with its panel
		// active, an empty global list with its panel active, no cached event on any panel, or an
		// empty league list with its panel active while the event is neither Empty nor Finished.
		// The last two states show status text instead of a list.
		bool showLoadingSpinner = false;

		if (m_friendLeaderboardScrollRect.NumItemsInScroller == 0
		    && m_friendLeaderboardParent.activeSelf)
		{
			showLoadingSpinner = true;
		}
		else if (m_globalLeaderboardScrollRect.NumItemsInScroller == 0
			&& m_globalLeaderboardParent.activeSelf)
		{
			showLoadingSpinner = true;
		}
		else if (m_weeklyEvent == null)
		{
			showLoadingSpinner = true;
		}
		else if (m_myLeagueScrollRect.NumItemsInScroller == 0 
		         && m_leagueLeaderboardParent.activeSelf 
		         && m_weeklyEvent.State != WeeklyEventState.Empty 
		         && m_weeklyEvent.State != WeeklyEventState.Finished)
		{
			showLoadingSpinner = true;
		}
		
		m_loadingSpinner.SetActive(showLoadingSpinner);
	}

	public override void OnWillTransitionOut()
	{
		base.OnWillTransitionOut();

		// Stops the EverySecond loop, so status polling runs only while the screen is shown.
		StopAllCoroutines();
	}

	public void ShowDivisions()
	{
		m_leagueLeaderboardParent.SetActive(false);
		m_friendLeaderboardParent.SetActive(false);
		m_globalLeaderboardParent.SetActive(false);
		m_divisionsParent.SetActive(true);
		
		// Divisions are listed in the reverse order of their index. With 5 divisions and a current
		// index of 1 this gives 4, and the scroller centres on item 3.
		int _userDivisionIndex = Game.LeaderboardManager.NumberOfDivisions - Game.LeaderboardManager.GetCurrentDivisionData().Index;

		m_divisionScrollRect.SpawnItems(Game.LeaderboardManager.NumberOfDivisions);
		m_divisionScrollRect.SnapToIndex(_userDivisionIndex - 1, ScrollSnapAlignment.SnapToCenter);
	}

	/// <summary>
	/// Row count for a scroller. League boards get one extra row when the current division has
	/// promotion slots and one more when it has relegation slots, so 20 entries with both kinds of
	/// slot give 22 rows.
	/// </summary>
	public int GetNumLeaderboardItems(ELeaderboardType type)
	{
		int leaderboardItems = Game.LeaderboardManager.GetLeaderboardNumEntries(type);
		
		if (type == ELeaderboardType.League)
		{
			DivisionData data = Game.LeaderboardManager.GetDivisionData((int)Game.LeaderboardManager.CurrentDivision);

			if (data != null && data.PromotionSlots > 0)
			{
				leaderboardItems++;
			}

			if (data != null && data.RelegationSlots > 0)
			{
				leaderboardItems++;
			}
		}
		
		return leaderboardItems;
	}

	/// <summary>
	/// Chooses the league panel layout from the event state. No event or Finished shows a
	/// start-soon message, Awarding shows a processing message, and Empty counts down to StartDate.
	/// Any other state shows the list, counting down to EndDate or labelled finished once EndDate
	/// has passed.
	/// </summary>
	public void ShowLeagueLeaderboard()
	{
		m_leagueLeaderboardParent.SetActive(true);
		m_divisionsParent.SetActive(false);
		m_friendLeaderboardParent.SetActive(false);
		m_globalLeaderboardParent.SetActive(false);
		
		m_leagueTab.SetBool("On", true);
		m_friendsTab.SetBool("On", false);
		m_globalTab.SetBool("On", false);

		m_myLeagueScrollRect.gameObject.SetActive(true);
		
		Division _myDivision = Game.LeaderboardManager.CurrentDivision;
		m_divisionLabel.text = Game.LeaderboardManager.GetDivisionName(_myDivision);
		m_divisionIcon.sprite = Game.Palette.GetDivisionIcon(_myDivision);

		if (Game.LeaderboardManager.WeeklyEvent == null || Game.LeaderboardManager.WeeklyEvent.State == WeeklyEventState.Finished)
		{
			m_leagueStatusText.text = Game.Localise(LocalisationKeys.LEAGUE_START_SOON);
			
			m_leagueCountdownLabel.text = Game.Localise(LocalisationKeys.LEAGUE_FINISHED);

			m_leagueLeaderboardTop.SetActive(false);
			m_myLeagueScrollRect.gameObject.SetActive(false);
			m_leagueCountdownText.gameObject.SetActive(false);
		}
		else if (Game.LeaderboardManager.WeeklyEvent.State == WeeklyEventState.Awarding)
		{
			m_leagueStatusText.text = Game.Localise(LocalisationKeys.LEAGUE_PROCESSING);
			m_leagueCountdownLabel.text = Game.Localise(LocalisationKeys.LEAGUE_FINISHED);
			m_leagueLeaderboardTop.SetActive(false);
			m_leagueCountdownText.gameObject.SetActive(false);
			m_myLeagueScrollRect.gameObject.SetActive(false);
		}
		else if (Game.LeaderboardManager.WeeklyEvent.State == WeeklyEventState.Empty)
		{
			m_leagueStatusText.text = Game.Localise(LocalisationKeys.LEAGUE_START_SOON);
			m_leagueCountdownLabel.text = Game.Localise(LocalisationKeys.LEAGUE_STARTING);

			m_leagueLeaderboardTop.SetActive(false);
			m_myLeagueScrollRect.gameObject.SetActive(false);

			m_leagueCountdownText.gameObject.SetActive(true);
			m_leagueCountdownText.TargetDate = Game.LeaderboardManager.WeeklyEvent.StartDate;
		}
		else
		{
			m_leagueLeaderboardTop.SetActive(true);
			m_leagueStatusText.text = string.Empty;

			// An event can still be Running after its end date; RefreshStatus then moves it to the
			// reward check.
			if (Game.LeaderboardManager.WeeklyEvent.EndDate < Game.ServerTime)
			{
				m_leagueCountdownLabel.text = Game.Localise(LocalisationKeys.LEAGUE_FINISHED);
				m_leagueCountdownText.gameObject.SetActive(true);
				m_leagueCountdownText.gameObject.SetActive(false);
			}
			else
			{
				m_leagueCountdownLabel.text = Game.Localise(LocalisationKeys.LEAGUE_FINISH_WARNING);
				m_leagueCountdownText.gameObject.SetActive(true);
				m_leagueCountdownText.TargetDate = Game.LeaderboardManager.WeeklyEvent.EndDate;
			}
			
			m_leagueCountdownText.gameObject.SetActive(true);

			// The spawn count includes the promotion and relegation rows from
			// GetNumLeaderboardItems, and the scroller is centred on the player's position.
			int numItems = GetNumLeaderboardItems(ELeaderboardType.League);
			int _playerPosition = Game.LeaderboardManager.GetPlayerPosition(ELeaderboardType.League);
			m_myLeagueScrollRect.SpawnItems(numItems);
			m_myLeagueScrollRect.SnapToIndex(_playerPosition, ScrollSnapAlignment.SnapToCenter);
		}
	}
	
	public void ShowFriendsLeaderboard()
	{
		m_leagueLeaderboardParent.SetActive(false);
		m_divisionsParent.SetActive(false);
		m_friendLeaderboardParent.SetActive(true);
		m_globalLeaderboardParent.SetActive(false);

		// The Facebook login prompt shows only when the account has no Facebook association.
		m_fbLoginDisplay.SetActive(!ZalnoviaSingleton<ZalnoviaBackend>.Get.CheckAssociation(ZalnoviaSocial.ESocialProvider.k_eFacebook));

		// The friends list is built only inside this callback, which ignores the success flag.
		// Until it runs, the panel is empty and Update shows the spinner.
		Game.LeaderboardManager.GetSocialLeaderboardData( (bool success) =>
		{
			int numFriendsItems = GetNumLeaderboardItems(ELeaderboardType.Friends);
			int _playerPosition1 = Game.LeaderboardManager.GetPlayerPosition(ELeaderboardType.Friends);

			// The leaderboard type is set on the scroller's content item before SpawnItems is
			// called.
			LeagueScrollerItem item = m_friendLeaderboardScrollRect.ContentItem.GetComponent<LeagueScrollerItem>();
			item.LeaderboardType = ELeaderboardType.Friends;

			m_friendLeaderboardScrollRect.SpawnItems(numFriendsItems);
			m_friendLeaderboardScrollRect.SnapToIndex(_playerPosition1, ScrollSnapAlignment.SnapToCenter);
		});

		m_leagueTab.SetBool("On", false);
		m_friendsTab.SetBool("On", true);
		m_globalTab.SetBool("On", false);
	}

	public void ShowGlobalLeaderboard()
	{
		m_leagueLeaderboardParent.SetActive(false);
		m_divisionsParent.SetActive(false);
		m_friendLeaderboardParent.SetActive(false);
		m_globalLeaderboardParent.SetActive(true);
		
		int numGlobalLeaderboardItems = Game.LeaderboardManager.GetLeaderboardNumEntries(ELeaderboardType.Global);
		int _playerPosition = Game.LeaderboardManager.GetPlayerPosition(ELeaderboardType.Global);
		// A position above 26 adds one row beyond the entry count, so 50 entries with the player
		// at 40 spawn 51 rows.
		if( _playerPosition > 26 )
		{
			numGlobalLeaderboardItems = numGlobalLeaderboardItems + 1;
		}
		
		LeagueScrollerItem item = m_globalLeaderboardScrollRect.ContentItem.GetComponent<LeagueScrollerItem>();
		item.LeaderboardType = ELeaderboardType.Global;

		m_globalLeaderboardScrollRect.SpawnItems(numGlobalLeaderboardItems);
		m_globalLeaderboardScrollRect.SnapToIndex(_playerPosition, ScrollSnapAlignment.SnapToCenter);

		m_leagueTab.SetBool("On", false);
		m_friendsTab.SetBool("On", false);
		m_globalTab.SetBool("On", true);
	}

	/// <summary>
	/// Uses real-time waits, so the once-per-second cadence does not depend on Time.timeScale.
	/// Status is refreshed only while the league panel is active.
	/// </summary>
	private IEnumerator EverySecond()
	{
		while (true)
		{
			if (m_leagueLeaderboardParent.activeSelf)
			{
				RefreshStatus();
			}

			yield return new WaitForSecondsRealtime(1f);
		}
	}

	private void RefreshStatus()
	{
		//We revalidate here because if you log in to a different account then
		//it could change who is and isn't registered in the league.
		Game.LeaderboardManager.ValidateRegistration();

		// Branch order matters. A Running event past its end date goes to the reward check even if
		// the player is not registered. An Empty event whose start date has not yet passed, or a
		// registered Running event before its end, leaves the state at NoUpdateRequired.
		LeaderboardLeagueState state = LeaderboardLeagueState.NoUpdateRequired;
		int refreshIntervalInSeconds = 0;

		if (m_weeklyEvent == null)
		{
			state = LeaderboardLeagueState.RefreshingEvent;
			refreshIntervalInSeconds = 30;
		}
		else if (m_weeklyEvent.State == WeeklyEventState.Running && m_weeklyEvent.EndDate < Game.ServerTime)
		{
			state = LeaderboardLeagueState.CheckingRewards;
			refreshIntervalInSeconds = 15;
		}
		else if(m_weeklyEvent.State == WeeklyEventState.Running && !Game.LeaderboardManager.IsPlayerRegistered())
		{
			state = LeaderboardLeagueState.RegisteringForEvent;
			refreshIntervalInSeconds = 1;
		}
		else if (m_weeklyEvent.State == WeeklyEventState.Awarding || m_weeklyEvent.State == WeeklyEventState.RetryAwarding)
		{
			state = LeaderboardLeagueState.CheckingRewards;
			refreshIntervalInSeconds = 15;
		}
		else if (m_weeklyEvent.State == WeeklyEventState.Empty && m_weeklyEvent.StartDate < Game.ServerTime)
		{
			state = LeaderboardLeagueState.RefreshingEvent;
			refreshIntervalInSeconds = 30;
		}
		else if (m_weeklyEvent.State == WeeklyEventState.Finished)
		{
			state = LeaderboardLeagueState.RefreshingEvent;
			refreshIntervalInSeconds = 30;
		}
		
		// Fires once server time is strictly later than the last request plus the interval; for
		// example, with a 15 s interval, a request at t allows the next one after t + 15 s.
		if (Game.ServerTime > m_lastRefresh.AddSeconds(refreshIntervalInSeconds) && refreshIntervalInSeconds > 0)
		{
			// Updated before the request is sent, so later ticks wait a full interval even while
			// this request is still pending.
			m_lastRefresh = Game.ServerTime;

			if (state == LeaderboardLeagueState.CheckingRewards)
			{
				// checking rewards
				Game.LeaderboardManager.CheckUnclaimedRewards((bool unclaimedSuccess) =>
				{
					if (unclaimedSuccess)
					{
						if (Game.LeaderboardManager.NumUnclaimedWeeklyEventRewards > 0)
						{
							ClaimReward();
						}
						else
						{
							//There are no unclaimed events so clear out the weekly event and get new data.
							m_weeklyEvent = null;
							// If this refresh fails, m_weeklyEvent stays null, so later ticks take
							// the RefreshingEvent branch every 30 seconds.
							Game.LeaderboardManager.RefreshWeeklyEvent((bool refreshSuccess) =>
							{
								if (refreshSuccess)
								{
									m_weeklyEvent = Game.LeaderboardManager.WeeklyEvent;
									RefreshLeagueData();
								}
							});
						}
					}
				});
			}
			else if (state == LeaderboardLeagueState.RefreshingEvent)
			{
				Game.LeaderboardManager.RefreshWeeklyEvent((bool success) =>
				{
					if (success)
					{
						m_weeklyEvent = Game.LeaderboardManager.WeeklyEvent;
						RefreshLeagueData();
					}
				});
			}
			else if (state == LeaderboardLeagueState.RegisteringForEvent)
			{
				Game.LeaderboardManager.RegisterForEvent((bool success) =>
				{
					if (success)
					{
						m_weeklyEvent = Game.LeaderboardManager.WeeklyEvent;
						RefreshLeagueData();
					}
				});
			}
		}
	}

	// refresh leaderboard
	private void RefreshLeagueData()
	{
		// Redraws only when the league panel still exists and is active. Unity's null check also
		// covers a destroyed object by the time the callback runs.
		Game.LeaderboardManager.GetWeeklyEventLeaderboardData( (bool success) =>
		{
			if (m_leagueLeaderboardParent != null && m_leagueLeaderboardParent.activeSelf)
			{
				ShowLeagueLeaderboard();
			}
		});
	}

	private void RefreshFriendsLeaderboard()
	{
		if (m_friendLeaderboardParent != null && m_friendLeaderboardParent.activeSelf)
		{
			ShowFriendsLeaderboard();
		}
	}

	/// <summary>
	/// Shows a loading popup during the claim. On success it goes to the league-ended screen; on
	/// failure it fetches and redraws the leaderboard instead.
	/// </summary>
	private void ClaimReward()
	{
		ZalnoviaScreenManager.OpenPopup( PopupNames.LoadingPopup);

		Game.LeaderboardManager.ClaimFirstEventPrize((bool claimSuccess) =>
		{
			ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);

			if (claimSuccess)
			{
				ZalnoviaScreenManager.GoToScreen(ScreenNames.LeagueEndedScreen);
			}
			else
			{
				RefreshLeagueData();
			}
			
		});
	}
	
	public void ConnectToFacebook()
	{
		// Opens the social login popup in its Idle state, with the other two data arguments null.
		UISocialLoginPopup.Data connectData = new UISocialLoginPopup.Data(UISocialLoginPopup.ELoginState.Idle, null, null);
		ZalnoviaScreenManager.OpenPopup(PopupNames.SocialLoginPopup, connectData);
	}
}
