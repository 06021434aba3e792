/*
 * Holds the player's saved settings, progress flags and equipped part guids as fields of a
 * serializable save root, plus helpers that read or change them. UpdateProfileFromServer reads the
 * id and current series from a server response. It stores the id in player prefs and in the field,
 * updates the series, raises ProfileDataChanged, and only then clears the boot flag.
 * SetSeenNewSeries, ResetSeenNewSeries and GetRatePopupReward persist each change at once through
 * SaveManager.Save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Save : ZalnoviaSaveRoot
{

	// NOTE: Always append new entries so they dont need to be re-initialised in future!
	public string m_currentFTUEStep = string.Empty;
	public bool m_firstTimeSetup = true;
	public string m_zalnoviaId = string.Empty;
	public bool m_enableHapticFeedback = true;
	public bool m_showLocalNotifications = true;
	public bool m_useCelcius = true;
	public int m_racesFinished = 0;

	public DateTime m_installDate = new DateTime();

	//store state. needed to report back analytics on store state
	public List<string> m_lastViewedStoreCards = new List<string>();

	public int m_lastUnlockedSeries = 0;

	public string m_driver1Guid;
	public string m_driver2Guid;

	public string m_frontWing1Guid;
	public string m_rearWing1Guid;

	public string m_suspension1Guid;
	public string m_brake1Guid;
	public string m_engine1Guid;
	public string m_gearbox1Guid;

	public bool m_didReportFreeCrateGet;
	public bool m_didReportRaceCrateGet;

	public bool m_didGetRatePopupReward;

	public bool m_optInPopupSeen;

	public int m_leagueRaceCount;

	public UINotificationCollection m_uiNotificationCollection;

	public DateTime m_offerPopupHiddenUntil = DateTime.MinValue;

	public DateTime m_lastLeagueRaceCountUpdate = DateTime.MinValue;

    /// <summary>
    /// Private, so default JSON serialization skips it and it keeps its zero start until
    /// UpdateProfileFromServer fills it from the server profile.
    /// </summary>
    private int m_highestSeriesReached = 0;

    public bool m_googlePlayLoginAttempted = false;
    public bool m_googlePlayLoginEnabled = false;

	public ContentManager.SaveData m_contentSave = new ContentManager.SaveData();

	/// <summary>
	/// Starts true and is cleared at the end of the first UpdateProfileFromServer, so the series
	/// set during that first update raises no NewSeriesReached event.
	/// </summary>
	private bool m_isBootUpdate = true;

	private const string k_profileZalnoviaId   = "zalnoviaId";
    private const string k_profileAppId     = "appId";
    private const string k_profileDeviceId  = "deviceId";
    private const string k_profileRegion    = "region";
    private const string k_profileSignupDate      = "registrationDate";
    private const string k_profileLoginDate    = "lastLoginDate";
    private const string k_profileCohorts    = "cohorts";
	private const string k_profileCurrentSeries = "currentSeries";

	//--------------------------------------------------------------------------

	public string GetZalnoviaId()
	{
		return m_zalnoviaId;
	}
	//--------------------------------------------------------------------------

	public string GetZalnoviaIDFromServerResponse(object serverProfileEntry)
	{
		Dictionary<string, object> profile = serverProfileEntry as Dictionary<string, object>;
		ResponseHelper rh = new ResponseHelper(profile);
		return rh.GetString(k_profileZalnoviaId);
	}

	//--------------------------------------------------------------------------
	public void UpdateProfileFromServer(ResponseHelper responseHelper)
	{
		string zalnoviaID	= responseHelper.GetString(k_profileZalnoviaId);
		// The series is read here but applied only after the id is stored, so the id is in place
		// before the change events are routed.
		int currentSeries = responseHelper.GetInt(k_profileCurrentSeries);
		
		// NOTE: this updates RankUI
		ZalnoviaPlayerPrefs.SetString("lastknownZalnoviaID", zalnoviaID);
		m_zalnoviaId = zalnoviaID;

		UpdateCurrentSeries(currentSeries);

		EventRouter.Global.RouteEvent(F1EventCode.ProfileDataChanged);

		m_isBootUpdate = false;
	}
	//--------------------------------------------------------------------------
	
	public int GetTotalNewCards()
	{
		return ZalnoviaSingleton<UINotificationManager>.Get.GetBadgeCountByGroup(UINotificationGroup.GEARBOX) + 
			   ZalnoviaSingleton<UINotificationManager>.Get.GetBadgeCountByGroup(UINotificationGroup.BRAKES) + 
			   ZalnoviaSingleton<UINotificationManager>.Get.GetBadgeCountByGroup(UINotificationGroup.ENGINE) + 
			   ZalnoviaSingleton<UINotificationManager>.Get.GetBadgeCountByGroup(UINotificationGroup.SUSPENSION) + 
			   ZalnoviaSingleton<UINotificationManager>.Get.GetBadgeCountByGroup(UINotificationGroup.FRONTWING) + 
			   ZalnoviaSingleton<UINotificationManager>.Get.GetBadgeCountByGroup(UINotificationGroup.REARWING) + 
			   ZalnoviaSingleton<UINotificationManager>.Get.GetBadgeCountByGroup(UINotificationGroup.DRIVERS);
	}

	/// <summary>
	/// Stores any new index, even a lower one, and routes the event only on a real change after
	/// boot. Example: with 2 stored and the boot flag cleared, 3 routes the event, while 2 again or
	/// the first boot update routes nothing.
	/// </summary>
	private void UpdateCurrentSeries(int newSeriesIndex)
	{
		bool changed = (m_highestSeriesReached != newSeriesIndex);
		m_highestSeriesReached = newSeriesIndex;
		if (changed && !m_isBootUpdate)
		{
			EventRouter.Global.RouteEvent(F1EventCode.NewSeriesReached);
		}
	}
	//--------------------------------------------------------------------------

	public int GetCurrentSeries()
	{
		return m_highestSeriesReached;
	}
	//--------------------------------------------------------------------------
	public int GetLastSeenHighestSeries()
	{
		return m_lastUnlockedSeries;
	}
	//--------------------------------------------------------------------------
	public void SetSeenNewSeries()
	{
		// Copies the current highest series into the last-seen value, so GetLastSeenHighestSeries
		// then matches GetCurrentSeries.
		m_lastUnlockedSeries = m_highestSeriesReached;
		SaveManager.Save();
	}
	//--------------------------------------------------------------------------
	public void ResetSeenNewSeries()
	{
		// Puts the last-seen value back to its initial default of 0.
		m_lastUnlockedSeries = 0;
		SaveManager.Save();
	}

	//--------------------------------------------------------------------------

	public bool ShouldShowRateThisApp()
	{
		const int minRacesToShowPopup = 3;

		if(m_didGetRatePopupReward)
		{
			return false;
		}

		//make sure we've won races in the premier series
		return ZalnoviaSingleton<AnalyticsCollector>.Get.GetRacesWon() >= minRacesToShowPopup + 1;
	}

	//--------------------------------------------------------------------------

	public void GetRatePopupReward()
	{
		// Guards the claim so BackendAPI.ClaimRatingReward runs once. The flag is set and saved
		// right after the call, which also makes ShouldShowRateThisApp return false from then on.
		if (m_didGetRatePopupReward == false)
		{
			BackendAPI.ClaimRatingReward();
			m_didGetRatePopupReward = true;
			SaveManager.Save();
		}
	}
}
