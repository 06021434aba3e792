/*
 * Runs the home screen, which shows four crate slots, the free and race crates, a rotating store
 * offer panel and the rewarded-ad promotion button. Awake builds the crate slots and records
 * whether each holds a crate; later transition callbacks compare against those records so only
 * newly arrived crates animate in. Once the screen has transitioned in, a once-per-second
 * coroutine refreshes the special crates and ad promotion and rotates offers every ten seconds
 * until the screen transitions out. On entry it also opens at most one popup, picked by a fixed
 * priority order.
 */
#define USEHUTCHANALYTICS
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class UIHomeScreen:ZalnoviaScreenBase
{
	[Header("Homescreen")]
	[SerializeField] Transform m_cratesParent;
	[SerializeField] GameObject m_cratePrefab;

	[Header("Race Crate")]
	[SerializeField] ZalnoviaSlider m_raceCrateProgress;
	[SerializeField] ZalnoviaTextPro m_raceCrateProgressLabel;
	[SerializeField] ZalnoviaAnimatedUI m_raceCrateAnimator;

	[Header("Free Crate")]
	[SerializeField] CountdownTimer m_freeCrateTimer;
	[SerializeField] ZalnoviaAnimatedUI m_freeCrateAnimator;

	[Header("Offer Panel")]
	[SerializeField] GameObject m_offerPanel;
	[SerializeField] ZalnoviaTextPro m_offerTitle;
	[SerializeField] ZalnoviaAnimatedUI m_offerPanelAnimator;
	[SerializeField] CountdownTimer m_offerPanelTimer;


	[SerializeField] ZalnoviaImage m_crateIcon;
	[SerializeField] ZalnoviaImage m_offerbackground;	

	[Header("WTE")]
	[SerializeField] GameObject m_wtePopupButton;
	[SerializeField] ZalnoviaAnimatedUI m_wteButtonAnimator;
	[SerializeField] CountdownTimer m_wteCountdownTimer;

	[Header("Popups")]
	[SerializeField] UIPopupSettings m_noRaceCratePopup;
	[SerializeField] UIPopupSettings m_noFreeCratePopup;


	[Header("Temporary Info")]
	[SerializeField] ZalnoviaText m_versionText;

	bool m_didSeeFacebookLoginThisSession = false;
	/// <summary>
	/// Index-aligned with m_crateSlotFlags, which holds each slot's validity as last recorded by
	/// RefreshStandardCrateFlags with onWillTransition false.
	/// </summary>
	UICrateSlot[] m_crateSlots;
	bool[] m_crateSlotFlags;

	/// <summary>
	/// Kept true from Awake until Start ends; while true, IsCrateValid counts only FTUE crates.
	/// </summary>
	bool m_bootTransition = true;
	bool m_hasJustLaunchedApp = true;

	int m_currentOffer = 0;
	bool m_isOfferShowing = false;

	/// <summary>
	/// Counts down in EverySecond; swapToNextOffer runs once it reaches zero or below.
	/// </summary>
	int m_secondsUntilRefreshOffer = 0;
	const int k_secondsBetweenOfferRefresh = 10;

	/// <summary>
	/// Last seen value of races started today, so post-race popups are tried once per increase
	/// rather than on every visit.
	/// </summary>
	int m_racesCompleted = 0;

	const int k_crateSlotCount = 4;
	const int k_raceCrateMaxPoints = 100;
	const int k_rewardedAdZoneId = -2;

	protected override void Awake()
	{
		base.Awake();

		m_crateSlots = new UICrateSlot[k_crateSlotCount];
		m_crateSlotFlags = new bool[k_crateSlotCount];

		// Slot 0 reuses the prefab object itself, and the other three are clones parented under
		// m_cratesParent and named CrateSlot2 to CrateSlot4.
		for (int crateIndex = 0; crateIndex <= m_crateSlots.Length - 1; crateIndex++)
		{
			UICrateSlot crateSlot;
			if ( crateIndex == 0 )
			{
				crateSlot = m_cratePrefab.GetComponent<UICrateSlot>();
			}
			else
			{
				GameObject newInstance = Instantiate( m_cratePrefab, m_cratesParent );
				newInstance.name = "CrateSlot" + ( crateIndex + 1 );
				crateSlot = newInstance.GetComponent<UICrateSlot>();
			}
			crateSlot.m_slotIndex = crateIndex;
			crateSlot.Refresh();
			m_crateSlotFlags[ crateIndex ] = IsCrateValid(crateSlot);
			m_crateSlots[ crateIndex ] = crateSlot;
		}
		// Called with animation off, so it only records the current flags.
		RefreshStandardCrateFlags(false, false);

		SubscribeToEvent(RefreshOfferDisplay, F1EventCode.OffersChanged);
		m_bootTransition = true;
	}

	protected override void Start ()
	{
		base.Start();
		if ( !m_bootTransition )
		{
			RefreshStandardCrateFlags(false, false);
		}
		m_bootTransition = false;
	}

	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);
		
		bool showVersionText = false;
		m_versionText.gameObject.SetActive(showVersionText);
		if (showVersionText)
		{
			m_versionText.text = string.Format("v{0} - {1}" ,ZalnoviaCore.GetBundleVersion(), Game.LoginManager.HostType);
		}

	}

	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn();
		// Runs before the crate flags are checked, so counters and animator states are current
		// when the screen starts animating in.
		refreshSpecialCrates();
		refreshWTEPromotion();

		RefreshStandardCrateFlags(true, true);
	}

	
	public void RefreshOfferDisplay()
	{
		// Rotation restarts from the first offer when the index falls outside the current list,
		// which keeps the index within the list's bounds.
		m_offerPanelAnimator.ResetTrigger("StartRefresh");

		List<StoreOfferItem> currentOffers = ZalnoviaSingleton<StoreManager>.Get.GetCurrentOffers();
		// Clamps the index when the offer list has shrunk, for example index 2 with only two
		// offers left resets to 0.
		if ( m_currentOffer >= currentOffers.Count )
		{
			m_currentOffer = 0;
		}
		if ( currentOffers.Count > 0)
		{
			m_offerPanelTimer.TargetDate = currentOffers[m_currentOffer].OfferEnd;
			m_offerTitle.SetText(currentOffers[m_currentOffer].DisplayName);
			if ( !m_isOfferShowing )
			{
				ShowOfferPanel();
			}
		}
		else
		{
			if ( m_isOfferShowing )
			{
				HideOfferPanel();
			}
		}
	}

	void ShowOfferPanel()
	{
		m_offerPanelAnimator.ResetTrigger("StartRefresh");
		m_offerPanelAnimator.ResetTrigger("SwitchOff");
		m_offerPanelAnimator.SetTrigger("SwitchOn");
		m_isOfferShowing = true;
	}

	void HideOfferPanel()
	{
		m_offerPanelAnimator.ResetTrigger("StartRefresh");
		m_offerPanelAnimator.ResetTrigger("SwitchOn");
		m_offerPanelAnimator.SetTrigger("SwitchOff");
		m_isOfferShowing = false;
	}

	void swapToNextOffer()
	{
		bool shouldChange = false;
		List<StoreOfferItem> currentOffers = ZalnoviaSingleton<StoreManager>.Get.GetCurrentOffers();
		if ( currentOffers.Count == 0 )
		{
			return;
		}

		// A swap is possible only when there is a later offer or the index is past the first. With
		// a single offer at index 0 nothing changes and the countdown is not reset, so this check
		// runs again every second.
		if ( currentOffers.Count > m_currentOffer + 1 || m_currentOffer > 0 )
		{
			shouldChange = true;
		}

		if ( currentOffers.Count == 0 && m_isOfferShowing )
		{
			HideOfferPanel();
		}
		else
		{
			if ( !m_isOfferShowing )
			{
				ShowOfferPanel();
				return;
			}
			if (!shouldChange)
			{
				return;
			}
			m_offerPanelAnimator.SetTrigger("StartRefresh");
			// Advances and wraps, for example with three offers index 2 goes back to 0.
			if ( currentOffers.Count > m_currentOffer + 1 )
			{
				m_currentOffer++;
			}
			else
			{
				m_currentOffer = 0;
			}
			m_secondsUntilRefreshOffer = k_secondsBetweenOfferRefresh;
		}
		
	}

	void refreshSpecialCrates()
	{
		// Returns early when there is no CrateManager, leaving the crate widgets unchanged.
		CrateManager cm = ZalnoviaSingleton<CrateManager>.Exists ? ZalnoviaSingleton<CrateManager>.Get : null;

		if ( cm == null )
		{
			return;
		}

		m_freeCrateTimer.TargetDate = cm.NextFreeCrateDate;
		m_freeCrateTimer.enabled = Game.FTUE.ShowFreeCrateTimer;


		m_freeCrateAnimator.SetBool("On", cm.IsFreeCrateAvailable);
		m_freeCrateAnimator.SetBool("SecondCrate", cm.AreTwoFreeCratesAvailable);

		m_raceCrateProgress.maxValue = k_raceCrateMaxPoints;
		m_raceCrateProgress.value = cm.RaceCrateProgress;

		// For example progress 40 renders as "40 / 100Pts" against a bar whose maximum is also
		// 100.
		m_raceCrateProgressLabel.text = string.Format("{0} / {1}Pts", cm.RaceCrateProgress, k_raceCrateMaxPoints);

		m_raceCrateAnimator.SetBool("On", cm.IsRaceCrateAvailable);


		if(ZalnoviaSingleton<AnalyticsCollector>.Exists)
		{
			ZalnoviaSingleton<AnalyticsCollector>.Get.CheckFreeCrateGet(cm.IsFreeCrateAvailable);
			ZalnoviaSingleton<AnalyticsCollector>.Get.CheckRaceCrateGet(cm.IsRaceCrateAvailable);
		}


	}

	void refreshWTEPromotion()
	{
		var wtePromotion = ZalnoviaSingleton<RewardedAdsManager>.Get.Promotion;
		if( wtePromotion == null )
		{
			m_wtePopupButton.SetActive(false);
		}
		else
		{
			m_wtePopupButton.SetActive(true);

			// When ads are available the button animates on and an ad for the rewarded zone is
			// cached ahead of a tap. Otherwise the countdown targets server time plus the
			// promotion's remaining seconds.
			if (ZalnoviaSingleton<RewardedAdsManager>.Get.HasAdsAvailable)
			{
				m_wteButtonAnimator.SetBool("On", true);

				if( ! ZalnoviaSingleton<ZalnoviaAds>.Get.IsAdCached(k_rewardedAdZoneId) )
				{
					ZalnoviaSingleton<ZalnoviaAds>.Get.CacheAd(k_rewardedAdZoneId);
				}
			}
			else
			{
				m_wteButtonAnimator.SetBool("On", false);

				m_wteCountdownTimer.TargetDate = Game.ServerTime.AddSeconds(wtePromotion.TimeRemaining);
			}
		}
	}


	/// <summary>
	/// Animates only slots that have turned valid since their last recorded flag. With
	/// onWillTransition true it calls SetWillTransition and leaves the flags unchanged, so the
	/// later OnHasTransitionedIn call sees the same change and plays PlayTransitionIn. For example
	/// a slot recorded false that now holds a crate is prepared on will-transition, then played and
	/// recorded true on has-transitioned.
	/// </summary>
	void RefreshStandardCrateFlags(bool animateNewCrates, bool onWillTransition = false)
	{
		for( int crateIndex = 0; crateIndex < m_crateSlots.Length; crateIndex++ )
		{
			bool isCrateValid = IsCrateValid(m_crateSlots[crateIndex]);
			if ( animateNewCrates )
			{
				if ( isCrateValid )
				{
					if ( m_crateSlotFlags[crateIndex] != isCrateValid )
					{
						if ( onWillTransition )
						{
							m_crateSlots[crateIndex].SetWillTransition();
						}
						else
						{
							m_crateSlots[crateIndex].PlayTransitionIn();
						}
					}
				}
				
			}
			if ( !onWillTransition )
			{
				m_crateSlotFlags[crateIndex] = isCrateValid;
			}
		}
	}

	bool IsCrateValid(UICrateSlot crateSlot)
	{
		// During boot only FTUE crates count as valid, and afterwards any crate type except None
		// does.
		return (crateSlot.CrateType != Crate.Type.None && !m_bootTransition) || (crateSlot.CrateType == Crate.Type.FTUE && m_bootTransition);
	}

	#region Callbacks

	public void OpenWTEPopup()
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, new object[] {	PopupNames.WTEPopup, true });
	}
	#endregion


	public override void OnHasTransitionedIn()
	{
		base.OnHasTransitionedIn();

		// Entering home disposes of any leftover race and ends matchmaking before the crate and
		// offer refresh.
		if ( Game.Race != null )
		{
			Game.Race.Dispose();
		}

		Game.MatchMaking.EndMatch();

		RefreshStandardCrateFlags(true, false);
		RefreshOfferDisplay();
		m_secondsUntilRefreshOffer = k_secondsBetweenOfferRefresh;
		OpenRelevantPopups();

		// Stopped by StopAllCoroutines in OnWillTransitionOut, so only one loop runs per visit.
		StartCoroutine(EverySecond());
	}

	public override void OnWillTransitionOut()
	{
		base.OnWillTransitionOut();
		RefreshStandardCrateFlags(false, false);
		StopAllCoroutines();
	}

	public void OpenRelevantPopups()
	{
		if (Game.FTUE.IsFtueRunning)
		{
			return;
		}
		else if (Game.ScreenManager.IsAnyPopupOpen())
		{
			return;
		}

		// The first eligible call after launch only considers the news carousel, needing at least
		// one offer or campaign and a save-stored hide time already in the past. The launch flag
		// is cleared even when no popup opens.
		if (m_hasJustLaunchedApp)
		{
			int offersAndCampaignsCount = ZalnoviaSingleton<StoreManager>.Get.GetCurrentOffers().Count;

			m_hasJustLaunchedApp = false;

			if (Game.NewsCampaignManager != null)
			{
				Game.NewsCampaignManager.Refresh();

				offersAndCampaignsCount += Game.NewsCampaignManager.CurrentCampaigns.Count;
			}

			if (offersAndCampaignsCount > 0)
			{
				if (ZalnoviaSaveManager<Save>.Current.m_offerPopupHiddenUntil < System.DateTime.Now)
				{
					ZalnoviaScreenManager.OpenPopup(PopupNames.NewsCarouselPopup);
				}
			}
			return;
		}

		// After a new race, at most one popup opens, in priority order: newest special offer, rate
		// prompt, opt-in from the second session on (persisted as seen), then social login.
		if ( ZalnoviaSingleton<AnalyticsCollector>.Get.GetRacesStartedToday() > m_racesCompleted )
		{
			m_racesCompleted = ZalnoviaSingleton<AnalyticsCollector>.Get.GetRacesStartedToday();

			
			string specialOfferID = ZalnoviaSingleton<StoreManager>.Get.GetNewestOfferID();

			if ( specialOfferID != null )
			{
				ZalnoviaScreenManager.OpenPopup(PopupNames.NewSpecialOfferPopup, new UINewSpecialOfferPopup.Data(specialOfferID));
			}
			else if ( ZalnoviaSaveManager<Save>.Current.ShouldShowRateThisApp() )
			{
				ZalnoviaScreenManager.OpenPopup(PopupNames.RateTheGamePopup);
			}
			else if ( !ZalnoviaSaveManager<Save>.Current.m_optInPopupSeen && ZalnoviaSingleton<AnalyticsCollector>.Get.NumSessions > 1)
			{
				ZalnoviaScreenManager.OpenPopup(PopupNames.OptInPopup);
				ZalnoviaSaveManager<Save>.Current.m_optInPopupSeen = true;
				SaveManager.Save();
			}
			else if ( ShouldShowFacebookLoginPopup() )
			{
				m_didSeeFacebookLoginThisSession = true;
				UISocialLoginPopup.Data popupData = new UISocialLoginPopup.Data(UISocialLoginPopup.ELoginState.Idle, null, null);
				ZalnoviaScreenManager.OpenPopup(PopupNames.SocialLoginPopup, popupData);
			}
		}
	}

	public bool ShouldShowFacebookLoginPopup()
	{		
		if ( m_didSeeFacebookLoginThisSession )
		{
			return false;
		}
		if ( ZalnoviaSingleton<ZalnoviaBackend>.Get.CheckAssociation(ZalnoviaSocial.ESocialProvider.k_eFacebook) )
		{
			return false;
		}
		if ( Game.FTUE.IsServerFTUEFlagCompleted("SocialLoginRewardClaimed") )
		{
			return false;
		}
		// Passes only on session counts that are multiples of ten, for example 10 or 20, and at
		// most once per session because of the flag set by the caller.
		return (ZalnoviaSingleton<AnalyticsCollector>.Get.NumSessions % 10 ) == 0;
	}


	IEnumerator EverySecond()
	{
		while(true)
		{
			refreshSpecialCrates();
			refreshWTEPromotion();
			m_secondsUntilRefreshOffer--;
			if ( m_secondsUntilRefreshOffer <= 0)
			{
				swapToNextOffer();
			}
			// Uses realtime seconds, so the loop keeps ticking when the time scale is changed.
			yield return new WaitForSecondsRealtime(1.0f);
		}
	}

	public void OpenFreeCrate()
	{
		if ( Game.FTUE.CanOpenFreeCrate )
		{
			if ( ZalnoviaSingleton<CrateManager>.Get.IsFreeCrateAvailable )
			{
				ZalnoviaSingleton<CrateManager>.Get.OpenFreeCrate(null);
			}
			else
			{
				// The popup shows the Hours part of a fixed 14400-second span rather than a value
				// taken from the free crate timer.
				System.TimeSpan countDown = System.TimeSpan.FromSeconds(14400);

				UIYesNoPopup.Show(m_noFreeCratePopup.FormatContent(new []{ countDown.Hours.ToString()}), null, null);
			}
		}
	}

	public void OpenRaceCrate()
	{
		if ( ZalnoviaSingleton<CrateManager>.Get.IsRaceCrateAvailable )
		{
			ZalnoviaSingleton<CrateManager>.Get.OpenRaceCrate(null);
		}
		else
		{
			UIYesNoPopup.Show(m_noRaceCratePopup, null, null);
		}
	}

	public void ClickRaceButton()
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.GameModeScreen);
	}

	public override void OnBackButton()
	{
		base.OnBackButton();
		// Back on the home screen quits the application.
		Application.Quit();
	}
}
