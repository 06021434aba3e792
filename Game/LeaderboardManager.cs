/*
 * Keeps the client's copy of the weekly league, its divisions, pending prizes and the league and
 * friends leaderboards, and refreshes it from the game server. Public request methods send through
 * Game.NetworkRequest, pass the parsed reply to the matching Set...FromServer method and then
 * report true or false to the caller's callback. Four of them share one in-flight flag, so only
 * one of those requests runs at a time. Leaderboard keeps its rows sorted by score and remembers
 * where the player stood before the last refresh, and LeaderboardEntry is one row, parsed from the
 * server or built locally. Division data has to be loaded before event data for division prizes to
 * attach.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using System.Linq;
using System;

public class LeaderboardManager : MonoBehaviour
{
    private const string kRefreshLeaguePositionEndPoint = "api/game/leaguestatus";
    private const string kClaimLeagueRewardEndPoint = "api/game/claimeventprize";
    /// <summary>
    /// Filled with the event ID and then the bucket ID, for example "api/league/E/B" for event E
    /// and bucket B.
    /// </summary>
    private const string kRefreshLeaguePosition = "api/league/{0}/{1}";
    private const string kRefreshSocialLeaderboard = "/api/social/flagleaderboard";
    private const string kRegisterForEvent = "api/league/register";
    private const string kRefreshWeeklyLeague = "api/league/weeklyleague/current";
    private const string kPollUnclaimedRewards = "api/league/pendingprizes";
    private const string kDebugWinLeague = "debug/api/league/creatependingprize";
    private const string kDebugAddScore = "debug/api/league/updatescore";

    /// <summary>
    /// Pending prizes in server order; claiming always takes and removes the first one.
    /// </summary>
    private List<WeeklyEventPendingPrize> m_unclaimedWeeklyResults = new List<WeeklyEventPendingPrize>(2);
    private WeeklyEventPrizeDetails m_claimedPrize;
    /// <summary>
    /// At most one board per type; the Friends board is created by GetSocialLeaderboardData and the
    /// League board by the first reply that carries leaderboard entries.
    /// </summary>
    private Dictionary<ELeaderboardType, Leaderboard> m_leaderboards = new Dictionary<ELeaderboardType, Leaderboard>();
    /// <summary>
    /// Kept sorted by ascending DivisionID, so the last item is the highest division.
    /// </summary>
    private List<DivisionData> m_divisions = new List<DivisionData>();
    private WeeklyEventPlayerData m_weeklyEventPlayerData = null;
    /// <summary>
    /// Guards GetWeeklyEventLeaderboardData, RegisterForEvent, CheckUnclaimedRewards and
    /// RefreshWeeklyEvent; a second call while one is running gets false at once and sends nothing.
    /// ClaimFirstEventPrize and GetSocialLeaderboardData do not look at it.
    /// </summary>
    private bool m_bMakingRequest = false;

    public WeeklyEvent WeeklyEvent { get; private set; }

    public bool IsRequestingServerData()
    {
        return m_bMakingRequest;
    }

    public bool IsDivisonDataReady()
    {
        return m_divisions != null && m_divisions.Count > 0;
    }
    
    public int NumUnclaimedWeeklyEventRewards
    {
        get
        {
            return (m_unclaimedWeeklyResults != null) ? m_unclaimedWeeklyResults.Count : 0;
        }
    }

    public WeeklyEventPendingPrize GetLeague()
    {
        if (m_unclaimedWeeklyResults != null &&
            m_unclaimedWeeklyResults.Count > 0)
            return m_unclaimedWeeklyResults[0];
        return null;
    }

    public WeeklyEventPrizeDetails GetClaimedPrizeDetails()
    {
        return m_claimedPrize;
    }

    public bool HasLeagueEnded()
    {
        return Game.ServerTime >= WeeklyEvent.EndDate;
    }

    /// <summary>
    /// Drops the registration when it belongs to an event other than the current one, and drops it
    /// when there is no current event, so IsPlayerRegistered only stays true for the live event.
    /// </summary>
    public void ValidateRegistration()
    {
        if (WeeklyEvent != null && m_weeklyEventPlayerData != null)
        {
            if (m_weeklyEventPlayerData.EventID != WeeklyEvent.EventID)
            {
                WeeklyEvent = null;
                m_weeklyEventPlayerData = null;
            }
        }
        else if (WeeklyEvent == null && m_weeklyEventPlayerData != null)
        {
            m_weeklyEventPlayerData = null;
        }
    }

    public bool IsPlayerRegistered()
    {
        return m_weeklyEventPlayerData != null;
    }

    public string BucketID
    {
        get
        {
            if (m_weeklyEventPlayerData != null)
                return m_weeklyEventPlayerData.BucketID;

            return string.Empty;
        }
    }

    /// <summary>
    /// The session's division is used as a list index and clamped: no data or a negative index
    /// gives Beginner, and with five divisions an index of 7 gives the fifth division's ID.
    /// </summary>
    public Division CurrentDivision
    {
        get
        {
            var currentDivisionIndex = Game.SessionState.CurrentDivision;
            if (m_divisions == null || m_divisions.Count == 0 || currentDivisionIndex < 0)
                return Division.Beginner;

            if (currentDivisionIndex >= m_divisions.Count)
                return m_divisions[m_divisions.Count - 1].DivisionID;

            return m_divisions[currentDivisionIndex].DivisionID;
        }
    }

    /// <summary>
    /// Same clamping as CurrentDivision, but returns the division's numeric ID rather than its list
    /// position, and 0 when there is no data.
    /// </summary>
    public int CurrentDivisionIndex
    {
        get
        {
            var currentDivisionIndex = Game.SessionState.CurrentDivision;
            if (m_divisions == null || m_divisions.Count == 0 || currentDivisionIndex < 0)
                return 0;

            if (currentDivisionIndex >= m_divisions.Count)
                return ((int)m_divisions[m_divisions.Count - 1].DivisionID);

            return ((int)m_divisions[currentDivisionIndex].DivisionID);
        }
    }

    /// <summary>
    /// Looks the session value up as a DivisionID, not a list index; when nothing matches it falls
    /// back to ID 0, and it returns null if that is missing too.
    /// </summary>
    public DivisionData GetCurrentDivisionData()
    {
        var divisionIndex = Game.SessionState.CurrentDivision;
        var data = GetDivisionData(divisionIndex);
        if (data == null)
            data = GetDivisionData(0);
        return data;
    }

    public int NumberOfDivisions 
    {
        get
        {
            if (m_divisions == null)
            {
                Debug.LogErrorFormat("NumberOfDivisions :: Divisions not set!");
                return 0;
            }

            return (m_divisions.Count);
        }
    }

    /// <summary>
    /// Claims only the head of the pending list, sending its event and bucket IDs; with nothing
    /// pending the callback gets false and no request is made.
    /// </summary>
    public void ClaimFirstEventPrize(Action<bool> OnComplete)
    {
        Dictionary<string, object> d = new Dictionary<string, object>();

        if (m_unclaimedWeeklyResults.Count > 0)
        {
            // Captured here so the success handler can compare it with the current event after the
            // reply arrives.
            var eventID = m_unclaimedWeeklyResults[0].EventID;
            d.Add("eventId", eventID);
            d.Add("bucketId", m_unclaimedWeeklyResults[0].BucketID);

            Game.NetworkRequest(kClaimLeagueRewardEndPoint,
                                d,
                                (IDictionary<string, object> response) => { this.onClaimEventPrize(response, eventID, OnComplete); },
                                (int errorcode, string message) => 
                                {
                                    Debug.LogErrorFormat("ClaimEventPrize Error {0}: {1}", errorcode, message);
                                    OnComplete(false);
                                },
                                false, 3);
        }
        else
        { 
            OnComplete(false);
        }
    }

    /// <summary>
    /// Ends the league locally: if the claimed prize is for the current event, the event and
    /// registration are both cleared so a later refresh starts clean.
    /// </summary>
    private void onClaimEventPrize(IDictionary<string, object> payload, string eventID, Action<bool> onComplete)
    {
        ResponseHelper response = new ResponseHelper(payload);

        if (WeeklyEvent != null && WeeklyEvent.EventID == eventID)
        {
            WeeklyEvent = null;
            m_weeklyEventPlayerData = null;
        }

        m_claimedPrize = new WeeklyEventPrizeDetails(response);

        ZalnoviaSingleton<AnalyticsCollector>.Get.LeagueEnded();

        // Relies on the head of the list still being the prize that was claimed when the request
        // went out.
        m_unclaimedWeeklyResults.RemoveAt(0);
        onComplete(true);
    }
    /// <summary>
    /// The local player is always the first row, so on a score tie with a friend the stable sort
    /// keeps the player above them. Without a Facebook link the board holds only the player and the
    /// callback still gets true.
    /// </summary>
    public void GetSocialLeaderboardData(Action<bool> OnComplete)
    {
        if(m_leaderboards.ContainsKey(ELeaderboardType.Friends))
        {
            // Reset keeps the player's current position as the last-seen one before the rows are
            // cleared.
            m_leaderboards[ELeaderboardType.Friends].Reset();
        }
        else
        {
            m_leaderboards.Add(ELeaderboardType.Friends, new Leaderboard());
        }

        AddPlayerToSocialLeaderboard();

        if (ZalnoviaSingleton<ZalnoviaBackend>.Get.CheckAssociation(ZalnoviaSocial.ESocialProvider.k_eFacebook))
        {
            Game.NetworkRequest(kRefreshSocialLeaderboard,
                                 null,
                                 (IDictionary<string, object> response) => 
                                 {
                                     ResponseHelper helper = new ResponseHelper(response);
                                     SetSocialLeaderboardFromServer(helper);
                                     OnComplete(true);
                                 },
                                 (int errorcode, string message) =>
                                 {
                                     Debug.LogErrorFormat("GetSocialLeaderboardData Error {0}: {1}", errorcode, message);
                                     OnComplete(false);
                                 },
                                 false);
        }
        else
        {
            OnComplete(true);
        }
    }

    /// <summary>
    /// Checks the registration first, so a stale one gives false without a request; the error path
    /// clears the busy flag but logs nothing.
    /// </summary>
    public void GetWeeklyEventLeaderboardData(Action<bool> OnComplete)
    {
        ValidateRegistration();
        if (WeeklyEvent == null || m_weeklyEventPlayerData == null)
        {
            OnComplete(false);
            return;
        }

        if (m_bMakingRequest)
        {
            OnComplete(false);
            return;
        }

        m_bMakingRequest = true;
        string uri = string.Format(kRefreshLeaguePosition, WeeklyEvent.EventID, m_weeklyEventPlayerData.BucketID);
        Game.NetworkRequest(uri,
                             null,
                             (IDictionary<string, object> response) =>
                             {
                                 ResponseHelper helper = new ResponseHelper(response);
                                 SetWeeklyEventLeaderboardFromServer(helper);
                                 m_bMakingRequest = false;
                                 OnComplete(true);
                             },
                             (int errorcode, string message) =>
                             {
                                 m_bMakingRequest = false;
                                 OnComplete(false);
                             },
                             false);
    }

    /// <summary>
    /// Refuses when there is no event or ID, when it has not started yet, or when it ends within 30
    /// seconds of server time.
    /// </summary>
    public void RegisterForEvent(Action<bool> OnComplete)
    {
        if (WeeklyEvent == null ||
            WeeklyEvent.EventID == null ||
            (WeeklyEvent.StartDate > Game.ServerTime) ||
            (WeeklyEvent.EndDate < Game.ServerTime.AddSeconds(30)))
        {
            OnComplete(false);
            return;
        }

        if (m_bMakingRequest)
        {
            OnComplete(false);
            return;
        }

        m_bMakingRequest = true;

        Dictionary<string, object> d = new Dictionary<string, object>();
        d.Add("eventId", WeeklyEvent.EventID);

        Game.NetworkRequest(kRegisterForEvent,
                             d,
                             (IDictionary<string, object> response) =>
                             {
                                 // Cleared before onRegistered runs so its callback can start
                                 // another guarded request straight away.
                                 m_bMakingRequest = false;
                                 this.onRegistered(response, OnComplete);
                             },
                             (int errorcode, string message) =>
                             {
                                 // A failed registration throws the event away, so
                                 // RefreshWeeklyEvent must run before registering can be tried
                                 // again.
                                 WeeklyEvent = null;
                                 Debug.LogErrorFormat("RegisterForEvent Error {0}: {1}", errorcode, message);
                                 m_bMakingRequest = false;
                                 OnComplete(false);
                             },
                             false);
    }

    /// <summary>
    /// Success is decided by whether the reply produced player data, not by the request itself.
    /// </summary>
    private void onRegistered(IDictionary<string, object> payload, Action<bool> onComplete)
    {
        ResponseHelper response = new ResponseHelper(payload);

        SetWeeklyEventPlayerDataFromServer(response);
        SetWeeklyEventLeaderboardFromServer(response);
        onComplete(m_weeklyEventPlayerData != null);
    }

    public void CheckUnclaimedRewards(Action<bool> OnComplete)
    {
        if (m_bMakingRequest)
        {
            OnComplete(false);
            return;
        }

        m_bMakingRequest = true;

        Game.NetworkRequest(kPollUnclaimedRewards,
                             null,
                             (IDictionary<string, object> response) =>
                             {
                                 ResponseHelper helper = new ResponseHelper(response);
                                 SetPendingEventPrizesFromServer(helper);
                                 m_bMakingRequest = false;
                                 OnComplete(true);
                             },
                             (int errorcode, string message) =>
                             {
                                 Debug.LogErrorFormat("CheckUnclaimedRewards Error {0}: {1}", errorcode, message);
                                 m_bMakingRequest = false;
                                 OnComplete(false);
                             },
                             false);
    }

    /// <summary>
    /// Player data is applied before event data so that fresh player data for a new event matches
    /// the new event's ID and is not cleared by SetWeeklyEventDataFromServer.
    /// </summary>
    public void RefreshWeeklyEvent(Action<bool> OnComplete)
    {
        if (m_bMakingRequest)
        {
            OnComplete(false);
            return;
        }
        m_bMakingRequest = true;

        Game.NetworkRequest(kRefreshWeeklyLeague,
                             null,
                             (IDictionary<string, object> response) =>
                             {
                                 ResponseHelper helper = new ResponseHelper(response);
                                 SetWeeklyEventPlayerDataFromServer(helper);
                                 SetWeeklyEventDataFromServer(helper);
                                 m_bMakingRequest = false;
                                 OnComplete(true);
                             },
                             (int errorcode, string message) =>
                             {
                                 Debug.LogErrorFormat("RefreshWeeklyEvent Error {0}: {1}", errorcode, message);
                                 m_bMakingRequest = false;
                                 OnComplete(false);
                             },
                             false);
    }

    /// <summary>
    /// The list is emptied even when the reply has neither key, so a reply without prizes leaves
    /// nothing to claim.
    /// </summary>
    public void SetPendingEventPrizesFromServer(ResponseHelper response)
    {
        m_unclaimedWeeklyResults.Clear();

        IList<IDictionary<string, object>> pendingPrizes = null;

        // "pendingEventPrizes" wins when both keys are present.
        if (response.ContainsKey("pendingEventPrizes"))
            pendingPrizes = response.GetList<IDictionary<string, object>>("pendingEventPrizes");
        else if (response.ContainsKey("prizes"))
            pendingPrizes = response.GetList<IDictionary<string, object>>("prizes");

        if (pendingPrizes != null)
        {
            for (int i = 0; i < pendingPrizes.Count; ++i)
            {
                var prizeResponse = new ResponseHelper(pendingPrizes[i]);
                // Entries without a bucket ID are skipped, since a claim has to send one.
                if(prizeResponse.ContainsKey("bucketId"))
                {
                    m_unclaimedWeeklyResults.Add(new WeeklyEventPendingPrize(prizeResponse));
                }
            }
        }
    }

    /// <summary>
    /// When a reply has both "weeklyEvent" and "f1Event", the second check runs regardless and
    /// "f1Event" is used. A dictionary without "bucketSize" is ignored and the current event is
    /// kept.
    /// </summary>
    public void SetWeeklyEventDataFromServer(ResponseHelper response)
    {
        IDictionary<string, object> eventDictionary = null;

        if (response.ContainsKey("weeklyEvent"))
        {
            eventDictionary = response.GetDictionary("weeklyEvent");
        }
        if(response.ContainsKey("f1Event"))
        {
            eventDictionary = response.GetDictionary("f1Event");
        }
        if (eventDictionary != null && eventDictionary.ContainsKey("bucketSize"))
        {
            var eventHelper = new ResponseHelper(eventDictionary);
            var weeklyEvent = new WeeklyEvent(eventHelper);
            // Player data is dropped only when both the old event and the player data belong to an
            // event other than the new one.
            if (WeeklyEvent != null && WeeklyEvent.EventID != weeklyEvent.EventID &&
                m_weeklyEventPlayerData != null && m_weeklyEventPlayerData.EventID != weeklyEvent.EventID)
            {
                m_weeklyEventPlayerData = null;
            }

            WeeklyEvent = weeklyEvent;

            // Each prize entry goes to the first division with the same Index; if divisions are
            // not loaded yet, no prize data is applied.
            if (WeeklyEvent != null && WeeklyEvent.DivisionPrizes != null)
            {
                foreach (var prizeData in WeeklyEvent.DivisionPrizes)
                {
                    for (int i = 0; i < m_divisions.Count; ++i)
                    {
                        if (m_divisions[i].Index == prizeData.Index)
                        {
                            m_divisions[i].ApplyDivisionPrizeData(prizeData);
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Neither key clears the registration. A "playerData" dictionary without "bucketId" leaves the
    /// old registration in place.
    /// </summary>
    public void SetWeeklyEventPlayerDataFromServer(ResponseHelper response)
    {
        IDictionary<string, object> playerDataDictionary = null;

        if (response.ContainsKey("weeklyEventPlayerData"))
        {
            playerDataDictionary = response.GetDictionary("weeklyEventPlayerData");
            // Only the "weeklyEventPlayerData" form counts a league race, and it does so even if
            // the dictionary turns out to have no bucket ID.
            UpdateRaceCount();
        }
        else if (response.ContainsKey("playerData"))
        {
            playerDataDictionary = response.GetDictionary("playerData");
        }
        else
        {
            m_weeklyEventPlayerData = null;
            return;
        }

        if (playerDataDictionary != null && playerDataDictionary.ContainsKey("bucketId"))
        {
            var helper = new ResponseHelper(playerDataDictionary);
            m_weeklyEventPlayerData = new WeeklyEventPlayerData(helper);

            ZalnoviaSingleton<AnalyticsCollector>.Get.LeagueDataUpdated();
        }
    }

    /// <summary>
    /// Counts league races in the current week, with weeks starting on Monday at midnight UTC, and
    /// saves straight away.
    /// </summary>
    private void UpdateRaceCount()
    {
        DateTime saveSeven = System.DateTime.UtcNow.Date;
        var dayOfWeek = (int)saveSeven.DayOfWeek;
        // Days back to Monday, with DayOfWeek counting from Sunday as 0: a Wednesday gives (7 + 2)
        // % 7 = 2, a Monday gives 0 and a Sunday gives (7 - 1) % 7 = 6.
        var saveOne = (7 + (dayOfWeek - 1)) % 7;
        saveSeven = saveSeven.AddDays(-1 * saveOne).Date;

        // The first update in a new week starts again from 0 before this race is added, so the
        // week's first race leaves the count at 1.
        if (ZalnoviaSaveManager<Save>.Current.m_lastLeagueRaceCountUpdate.CompareTo(saveSeven) < 0)
            ZalnoviaSaveManager<Save>.Current.m_leagueRaceCount = 0;
        ZalnoviaSaveManager<Save>.Current.m_leagueRaceCount++;
        ZalnoviaSaveManager<Save>.Current.m_lastLeagueRaceCountUpdate = DateTime.UtcNow;

        SaveManager.Save();
    }

    /// <summary>
    /// A reply without "leaderboardEntries" leaves the current League board as it is; otherwise the
    /// board is rebuilt from scratch.
    /// </summary>
    public void SetWeeklyEventLeaderboardFromServer(ResponseHelper response)
    {
        IList<IDictionary<string, object>> outerLeaderboardList = response.GetList<IDictionary<string, object>>("leaderboardEntries");

        if (outerLeaderboardList != null)
        {
            if (m_leaderboards.ContainsKey(ELeaderboardType.League))
                m_leaderboards[ELeaderboardType.League].Reset();
            else
                m_leaderboards.Add(ELeaderboardType.League, new Leaderboard());

            foreach (var player in outerLeaderboardList)
            {
                var helper = new ResponseHelper(player);
                LeaderboardEntry entry = new LeaderboardEntry(helper);

                m_leaderboards[ELeaderboardType.League].AddEntry(entry);
            }
            m_leaderboards[ELeaderboardType.League].Sort();
        }
    }

    /// <summary>
    /// Requires the Friends board to exist already, as set up by GetSocialLeaderboardData; rows are
    /// appended after the local player's row, not replacing it.
    /// </summary>
    public void SetSocialLeaderboardFromServer(ResponseHelper response)
    {
        IList<IDictionary<string, object>> outerLeaderboardList = response.GetList<IDictionary<string, object>>("leaderboard");

        if (outerLeaderboardList != null)
        {
            foreach (var player in outerLeaderboardList)
            {
                var helper = new ResponseHelper(player);
                LeaderboardEntry entry = new LeaderboardEntry(helper);

                m_leaderboards[ELeaderboardType.Friends].AddEntry(entry);
            }
            m_leaderboards[ELeaderboardType.Friends].Sort();
        }
    }

    public void AddPlayerToSocialLeaderboard()
    {
        // Score is the player's total flags, and the row is marked as the player so position
        // lookups find it.
        LeaderboardEntry entry = new LeaderboardEntry(string.Empty, Game.SessionState.PlayerName, Game.SessionState.GetTotalFlags(), true, 1);
        m_leaderboards[ELeaderboardType.Friends].AddEntry(entry);
    }

    /// <summary>
    /// Appends to the current list and then re-sorts by DivisionID, so input order from the server
    /// does not matter.
    /// </summary>
    public void SetDivisionDataFromServer(ResponseHelper response)
    {
        IList<IDictionary<string, object>> divisions = response.GetList<IDictionary<string, object>>("divisions");
        if (divisions != null)
        {
            for (int i = 0; i < divisions.Count; ++i)
            {
                ResponseHelper divisionHelper = new ResponseHelper(divisions[i]);
                m_divisions.Add(new DivisionData(divisionHelper));
            }
            // sort in ascending order by divisionID
            m_divisions.Sort((DivisionData a, DivisionData b) => { return a.DivisionID.CompareTo(b.DivisionID); });
        }
    }

    public string GetDivisionName(int division)
    {
        return GetDivisionName((Division)division);
    }

    public string GetDivisionName(Division division)
    {
        // Division 3 looks up the localisation key "DIVISION_3_NAME".
        return Game.Localise(string.Format("DIVISION_{0}_NAME", (int)division));
    }

    /// <summary>
    /// Matches by DivisionID, not by position in the list; returns null when nothing matches.
    /// </summary>
    public DivisionData GetDivisionData(int divisionID)
    {
        if (m_divisions == null)
        {
            Debug.LogErrorFormat("CurrentDivision :: Divisions not set!");
            return null;
        }

        for (int i = 0; i < m_divisions.Count; ++i)
        {
            if ((int)m_divisions[i].DivisionID == divisionID)
                return m_divisions[i];
        }

        return null;
    }

    /// <summary>
    /// Without a board of that type these getters return 1 for position, last-seen position and
    /// entry count, 0 for score and null for an entry.
    /// </summary>
    public int GetPlayerPosition(ELeaderboardType leaderboardType)
    {
        if (m_leaderboards != null && m_leaderboards.ContainsKey(leaderboardType))
        {
            return m_leaderboards[leaderboardType].GetPlayerPosition();
        }
        return 1;
    }

    public int GetPlayerScore(ELeaderboardType leaderboardType)
    {
        if (m_leaderboards != null && m_leaderboards.ContainsKey(leaderboardType))
        {
            return m_leaderboards[leaderboardType].GetPlayerScore();
        }
        return 0;
    }

    public int GetLastSeenPlayerPosition(ELeaderboardType leaderboardType)
    {
        if (m_leaderboards != null && m_leaderboards.ContainsKey(leaderboardType))
        {
            // This call also advances the stored position to the current one, so asking twice in a
            // row returns the current position the second time.
            return m_leaderboards[leaderboardType].GetLastSeenPlayerPosition();
        }
        return 1;
    }

    public LeaderboardEntry GetLeaderboardEntry(ELeaderboardType leaderboardType, int index)
    {
        if (m_leaderboards != null && m_leaderboards.ContainsKey(leaderboardType))
        {
            return m_leaderboards[leaderboardType].GetEntry(index);
        }
        return null;
    }

    public int GetLeaderboardNumEntries(ELeaderboardType leaderboardType)
    {
        if (m_leaderboards != null && m_leaderboards.ContainsKey(leaderboardType))
        {
            return m_leaderboards[leaderboardType].GetNumEntries();
        }
        return 1;
    }

    /// <summary>
    /// Response and error are both ignored; nothing local changes until the next leaderboard fetch.
    /// </summary>
    public void DebugAddScore(int scoreToAdd)
    {
        Dictionary<string, object> d = new Dictionary<string, object>();
        d.Add("scoreIncrease", scoreToAdd);

        Game.NetworkRequest(kDebugAddScore,
                    d,
                    (IDictionary<string, object> response) => {},
                    (int errorcode, string message) => {},
                    false);
    }

    public void DebugApplyPlayerWinnings()
    {
        Dictionary<string, object> d = new Dictionary<string, object>();

        Game.NetworkRequest(kDebugWinLeague,
                d,
                (IDictionary<string, object> response) => {},
                (int errorcode, string message) => {},
                false);
    }
}

public class LeagueResults
{
    public Leaderboard Leaderboard { get; private set; }
}

public class Leaderboard
{
    /// <summary>
    /// Once Sort has run this holds rows in descending score order, and positions are 1-based
    /// indexes into it.
    /// </summary>
    List<LeaderboardEntry> m_leaderboard = new List<LeaderboardEntry>(100);
    /// <summary>
    /// Zero means not yet recorded; Sort fills it only in that case, so it keeps the first position
    /// seen.
    /// </summary>
    private int m_lastSeenPlayerPosition = 0;

    /// <summary>
    /// Returns the stored position and replaces it with the current one. For example, if the player
    /// was 5th before a refresh and is 3rd after it, the first call returns 5 and later calls
    /// return 3.
    /// </summary>
    public int GetLastSeenPlayerPosition()
    {
        var temp = m_lastSeenPlayerPosition;
        m_lastSeenPlayerPosition = GetPlayerPosition();
        return temp;
    }

    public void Reset()
    {
        // If the player is not on the board this stores -1 with a warning, and Sort's zero check
        // then leaves that value as it is.
        m_lastSeenPlayerPosition = GetPlayerPosition();
        m_leaderboard.Clear();
    }

    public void AddEntry(LeaderboardEntry entry)
    {
        m_leaderboard.Add(entry);
    }

    public void Sort()
    {
        // OrderByDescending is stable, so entries with equal scores keep the order they were added
        // in.
        m_leaderboard = m_leaderboard.OrderByDescending(x => x.Score).ToList<LeaderboardEntry>();
        if (m_lastSeenPlayerPosition == 0)
        {
            m_lastSeenPlayerPosition = GetPlayerPosition();
        }

    }

    public int GetNumEntries()
    {
        return m_leaderboard.Count;
    }

    public List<LeaderboardEntry> GetEntries()
    {
        return m_leaderboard;
    }

    public LeaderboardEntry GetEntry(int index)
    {
        var entries = GetEntries();
        if (entries == null)
            return null;

        if (index < 0 || index >= entries.Count)
            return null;

        return entries[index];
    }

    /// <summary>
    /// Returns the 1-based rank of the first row flagged as the player, or -1 with a warning if
    /// there is none.
    /// </summary>
    public int GetPlayerPosition()
    {
        var entries = GetEntries();
        for (int i = 0; i < entries.Count; ++i)
        {
            if (entries[i].IsPlayer)
                return i + 1;
        }

        Debug.LogWarning("Couldn't find player in leaderboard");

        return -1;
    }

    /// <summary>
    /// Score of the first row flagged as the player, or -1 when there is no such row.
    /// </summary>
    public int GetPlayerScore()
    {
        var entries = GetEntries();
        for (int i = 0; i < entries.Count; ++i)
        {
            if (entries[i].IsPlayer)
                return entries[i].Score;
        }

        Debug.LogWarning("Couldn't find player in leaderboard");

        return -1;
    }

    /// <summary>
    /// Adds the amount to the player's score and re-sorts; an amount of zero or less only re-sorts.
    /// </summary>
    public void ApplyPlayerWinnings(int amount)
    {
        var playerPosition = GetPlayerPosition() - 1;
        if (amount > 0)
        {
            m_leaderboard[playerPosition].DebugSetScore(m_leaderboard[playerPosition].Score + amount);
        }

        Sort();
    }
}

public class LeaderboardEntry
{
    /// <summary>
    /// Missing strings become empty and a missing score becomes 0; the rank is left at -1 because
    /// the order comes from sorting.
    /// </summary>
    public LeaderboardEntry(ResponseHelper leaderboardEntryHelper)
    {
        ZalnoviaID = leaderboardEntryHelper.GetString("zalnoviaId", string.Empty);
        SocialName = leaderboardEntryHelper.GetString("socialName", string.Empty);
        SocialID = leaderboardEntryHelper.GetString("socialId", string.Empty);

        if (string.IsNullOrEmpty(SocialName))
        {
            // With no social name, a display name is made from the Zalnovia ID so the row is never
            // blank.
            SocialName = UserData.FakeUserNameFromID(ZalnoviaID);
        }

        Score = leaderboardEntryHelper.GetInt("eventScore", 0);
        LeaderboardPosition = -1;
        // Only entries from the server are matched to the logged-in user by Zalnovia ID.
        IsPlayer = ZalnoviaID == Game.LoginManager.UserId;
    }

    /// <summary>
    /// Used for rows built on the device, such as the local player's row on the friends board,
    /// where IsPlayer is passed in rather than worked out from an ID.
    /// </summary>
    public LeaderboardEntry(string socialID, string socialName, int score, bool isPlayer = false, int leaderboardPosition = -1)
    {
        SocialID = socialID;
        SocialName = socialName;
        Score = score;
        LeaderboardPosition = leaderboardPosition;
        IsPlayer = isPlayer;
    }

    public string ZalnoviaID { get; private set; }
    public string SocialID { get; private set; }
    public string SocialName { get; private set; }
    public int Score { get; private set; }
    public int LeaderboardPosition { get; private set; }
    public bool IsPlayer { get; private set; }

    /// <summary>
    /// Lets ApplyPlayerWinnings change a score in place; the caller has to call Sort again to keep
    /// the order.
    /// </summary>
    public void DebugSetScore(int score)
    {
        Score = score;
    }
}
