/*
 * Turns game events into text entries through Record, which stores each one in memory and logs it.
 * Race, win and session counters are kept in PlayerPrefs, so they outlast the session. Each
 * Start/Finish pair shares a stored start time, so a Finish call reports the seconds since the
 * latest Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects the game's analytics events: each is recorded (Events) and logged; no analytics
/// service is here to send them to. It also keeps the player's race counts, which the game reads
/// back.
/// </summary>
public class AnalyticsCollector : ZalnoviaSingleton<AnalyticsCollector>
{
    private const string k_racesWonKey = "Analytics_RacesWon";
    private const string k_racesStartedKey = "Analytics_RacesStarted";
    private const string k_racesStartedDayKey = "Analytics_RacesStartedDay";
    private const string k_sessionsKey = "Analytics_Sessions";

    private readonly List<string> m_events = new List<string>();
    /// <summary>
    /// Start times in seconds of realtimeSinceStartup. Each stays 0 until its Start method runs, so
    /// a Finish before any Start reports the time since the app started.
    /// </summary>
    private float m_bootStartTime;
    private float m_matchmakingStartTime;
    private float m_trackLoadStartTime;

    public IList<string> Events
    {
        // AsReadOnly wraps the live list rather than copying it, so entries recorded later also
        // show up in a view that was already handed out.
        get { return m_events.AsReadOnly(); }
    }

    /// <summary>
    /// Forgets the player's race counts (the account on this device was replaced).
    /// </summary>
    public static void ClearStats()
    {
        // Deletes only the stored counters and leaves the in-memory event list as it is.
        PlayerPrefs.DeleteKey(k_racesWonKey);
        PlayerPrefs.DeleteKey(k_racesStartedKey);
        PlayerPrefs.DeleteKey(k_racesStartedDayKey);
        PlayerPrefs.DeleteKey(k_sessionsKey);
    }

    private void Record(string name, params object[] values)
    {
        // Example: Record("CurrencyGiven", "gems", 50, "shop") stores CurrencyGiven(gems, 50,
        // shop). With no values, only the name is stored, without parentheses.
        string entry = values.Length == 0 ? name : name + "(" + string.Join(", ", values) + ")";
        m_events.Add(entry);
        ZalnoviaCore.Log("[Analytics] " + entry);
    }

    private static string Today
    {
        // The day stamp is in UTC, so the daily race count rolls over at UTC midnight rather than
        // local midnight.
        get { return DateTime.UtcNow.ToString("yyyy-MM-dd"); }
    }

    public int GetRacesStartedToday()
    {
        // The stored count belongs to the stored day. If that day isn't today, or was never set,
        // the count is treated as 0 without being erased.
        return PlayerPrefs.GetString(k_racesStartedDayKey, string.Empty) == Today ? PlayerPrefs.GetInt(k_racesStartedKey, 0) : 0;
    }

    /// <summary>
    /// How many times the game has been started, this one included.
    /// </summary>
    public int NumSessions
    {
        get { return PlayerPrefs.GetInt(k_sessionsKey, 0); }
    }

    public int GetRacesWon()
    {
        return PlayerPrefs.GetInt(k_racesWonKey, 0);
    }

    public void StartBootTracking()
    {
        m_bootStartTime = Time.realtimeSinceStartup;
        // Each call adds one to the persisted session count, so NumSessions counts calls of this
        // method across launches.
        PlayerPrefs.SetInt(k_sessionsKey, NumSessions + 1);
        Record("BootStart");
    }

    public void FinishBootTracking()
    {
        // Reports real elapsed seconds since StartBootTracking; realtimeSinceStartup is not
        // affected by Time.timeScale.
        Record("BootFinish", Time.realtimeSinceStartup - m_bootStartTime);
    }

    public void UserUpdateEvent()
    {
        Record("UserUpdate");
    }

    public void AccountRecovered(string previousId, string recoveredId)
    {
        Record("AccountRecovered", previousId, recoveredId);
    }

    public void SkipFTUE()
    {
        Record("SkipFTUE");
    }

    public void FTUEStep(int index, string step)
    {
        Record("FTUEStep", index, step);
    }

    public void CurrencyGiven(string currency, int amount, string source)
    {
        Record("CurrencyGiven", currency, amount, source);
    }

    public void CurrencySpent(string currency, int amount, string source)
    {
        Record("CurrencySpent", currency, amount, source);
    }

    public void CrateGet(Crate.Type type)
    {
        Record("CrateGet", type);
    }

    public void CheckFreeCrateGet(bool available)
    {
        Record("CheckFreeCrateGet", available);
    }

    public void CheckRaceCrateGet(bool available)
    {
        Record("CheckRaceCrateGet", available);
    }

    public void StorePurchaseStart(StoreItem item)
    {
        Record("StorePurchaseStart", item.Id);
    }

    public void StorePurchaseComplete()
    {
        Record("StorePurchaseComplete");
    }

    public void OfferShown(StoreOfferItem offer)
    {
        Record("OfferShown", offer.Id);
    }

    public void UpgradePurchased(string name, string rarity, string type, string guid)
    {
        Record("UpgradePurchased", name, rarity, type, guid);
    }

    public void BoostEquipped(string boostGuid)
    {
        Record("BoostEquipped", boostGuid);
    }

    public void VideoWatched(string rewardType, int amount)
    {
        Record("VideoWatched", rewardType, amount);
    }

    public void LiveryPurchaseStart(LiverySettings livery)
    {
        // A null livery is recorded with an empty name rather than being dereferenced.
        Record("LiveryPurchaseStart", livery != null ? livery.name : string.Empty);
    }

    public void LiveryPurchaseComplete()
    {
        Record("LiveryPurchaseComplete");
    }

    public void LiveryCustomised(CarLivery livery, int lockedLiveriesSeen)
    {
        Record("LiveryCustomised", livery != null ? livery.name : string.Empty, lockedLiveriesSeen);
    }

    public void MatchMakingStartTracking()
    {
        m_matchmakingStartTime = Time.realtimeSinceStartup;
        Record("MatchmakingStart");
    }

    public void MatchmakingFoundOpponent()
    {
        // Timed from the latest MatchMakingStartTracking call, whereas MatchmakingFailed takes its
        // duration from the caller.
        Record("MatchmakingFoundOpponent", Time.realtimeSinceStartup - m_matchmakingStartTime);
    }

    public void MatchmakingFailed(string reason, float seconds)
    {
        Record("MatchmakingFailed", reason, seconds);
    }

    public void TrackLoadStart()
    {
        m_trackLoadStartTime = Time.realtimeSinceStartup;
        Record("TrackLoadStart");
    }

    public void TrackLoadFinish()
    {
        Record("TrackLoadFinish", Time.realtimeSinceStartup - m_trackLoadStartTime);
    }

    public void QualifyingComplete()
    {
        Record("QualifyingComplete");
    }

    public void RaceStarted()
    {
        // Today's count is read before the day is stamped, because stamping first would make a
        // stale count from an earlier day look current. Example: a stored day of yesterday with 5
        // races gives 0 + 1 = 1, and then the day becomes today.
        PlayerPrefs.SetInt(k_racesStartedKey, GetRacesStartedToday() + 1);
        PlayerPrefs.SetString(k_racesStartedDayKey, Today);
        Record("RaceStarted");
    }

    public void RaceComplete(RaceResult result)
    {
        if (result == RaceResult.Win)
        {
            // Only a Win is counted; other results are recorded but leave the win total unchanged.
            PlayerPrefs.SetInt(k_racesWonKey, GetRacesWon() + 1);
        }
        Record("RaceComplete", result);
    }

    public void LeagueDataUpdated()
    {
        Record("LeagueDataUpdated");
    }

    public void LeagueEnded()
    {
        Record("LeagueEnded");
    }
}
