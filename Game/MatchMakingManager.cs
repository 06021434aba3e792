/*
 * Takes a race from the match request to teardown. FindMatch destroys any FakeServer race and then
 * follows one of two paths. The first builds a simulated race on the in-process FakeServer. The
 * second posts the player's series index and loadout to the matchmaking endpoint.
 * handleMatchResponse connects a MatchmakingAwaiter to a local or remote networking client and
 * starts the waitForMatchMake coroutine. That coroutine polls the awaiter until it leaves
 * InProgress, builds Game.Race from the RaceReady message and reports success. The single
 * m_matchRequest is the shared state: Update reads its session for disconnection and connection
 * quality, and EndMatch stops its client and clears it. The three Create*Match methods skip
 * matchmaking and start a local race directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using QuaroLia;
using QuaroLia.Messages;
using Zalnovia.Core.UDP;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class MatchMakingManager : MonoBehaviour
{
    /// <summary>
    /// FindMatch reads this to choose the FakeServer path (true) or the remote matchmaking request
    /// (false). CreateEasyMatch sets it back to true.
    /// </summary>
    [NonSerialized]
    public bool LocalMatch = true;

    // Specify if the player wants a easier match.
    [NonSerialized]
    public bool ForceEasy = true;

    /// <summary>
    /// These are relative paths passed to Game.NetworkRequest. The first requests a match; the
    /// second collects crates and other rewards once a match has ended or been abandoned.
    /// </summary>
    private const string kMatchmakingEndPoint = "api/game/matchmake";
    private const string kMatchWinningsEndPoint = "api/game/raceroundup";

    /// <summary>
    /// Holds the subscription returned by EventRouter.Global.Subscribe in Awake.
    /// </summary>
    private List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();

    #region Helpers
    // Our matchmaking servers, held in config

    [SerializeField] private string m_devHost;
    [SerializeField] private string m_testHost;
    /// <summary>
    /// Of these hosts only m_prodHost is read. When it is empty, OnPlatformInitialized falls back
    /// to an environment variable.
    /// </summary>
    [SerializeField] private string m_prodHost;

    
    #endregion Helpers
    #region Private Variables
    /// <summary>
    /// This is the host that handleMatchResponse resolves with Dns.GetHostAddresses. It stays null
    /// until the platform-initialized event fires, and a null host makes that lookup throw, which
    /// ends in onMatchmakingFailed.
    /// </summary>
    private string m_remoteAddress;
    private string m_remoteIP;

    /// <summary>
    /// Holds the Time.time of the last remote match request. Update uses it to gate
    /// CanStartMatchmaking, and the cancel and failure analytics report the seconds elapsed since
    /// it. Fake matches never set it.
    /// </summary>
    private float m_lastMatchmakingTime;

    // How long we wait between queuing for a match 
    private const float kDelayBetweenEnteringMatchmakingQueues = 5;

    /// <summary>
    /// Allow a little packet loss (in %) before considering connection 'bad'
    /// </summary>
    private const float kPoorConnectionMinPacketLoss = 0.5f;

    /// <summary>
    /// Allow a little latency (in ms) before considering connection 'bad' 
    /// </summary>
    private const float kPoorConnectionMinLatency = 1.0f;

    /// <summary>
    /// Only monitorConnectionQuality changes this value. It starts false, so the first monitored
    /// frame that judges the connection good raises a ConnectionQualityChange event.
    /// </summary>
    public bool IsGoodConnection { get; private set; }

    /// <summary>
    /// Update recomputes this every frame. It is true once at least 5 seconds have passed since the
    /// last remote request; for example, a request at Time.time 12 makes it true again from 17.
    /// FindMatch does not check it itself.
    /// </summary>
    public bool CanStartMatchmaking { get; private set; }

    /// <summary>
    /// 10500, or the port GAME_RACE_SERVER_PORT gives.
    /// </summary>
    private static int RaceServerPort
    {
        get
        {
            int port;
            // The environment is read on every access. A missing or non-numeric value makes
            // TryParse fail, so the port falls back to 10500.
            return int.TryParse(Environment.GetEnvironmentVariable("GAME_RACE_SERVER_PORT"), out port) ? port : 10500;
        }
    }
    #endregion Private Variables
    #region Start/Reset
    /// <summary>
    /// onReceivedRaceReady sets this from the awaiter. EndMatch does not clear it, so the last
    /// race's setup stays readable afterwards.
    /// </summary>
    public RaceReady RaceReadyMessage { get; private set; }


    /// <summary>
    /// The subscription has to exist before the platform boot event fires; otherwise
    /// m_remoteAddress would never be filled in.
    /// </summary>
    private void Awake()
    {
        UnitySystemConsoleRedirector.Redirect("[SIMULATION] ");
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnPlatformInitialized, BootCodes.BOOT_PlatformInitialized));
    }

    private void OnPlatformInitialized()
    {
        // With no host set, GAME_RACE_SERVER_HOST names the race server (e.g. one on this machine).
        m_remoteAddress = string.IsNullOrEmpty(m_prodHost) ? Environment.GetEnvironmentVariable("GAME_RACE_SERVER_HOST") : m_prodHost;
    }
    #endregion Start/Reset
    #region Matchmaking


    /// <summary>
    /// Builds a local practice race from the first loadout only, bypassing matchmaking. The lap
    /// count is overridden on the RaceReady before ClientRace is built. setupFakeNetworking must
    /// follow the Game.Race assignment because it connects Game.Race, and StartRace comes last.
    /// </summary>
    public void CreateFTUEMatch(LocalRaceConfig raceConfig)
    {
        var stats = raceConfig.GetCarStats();
        var loadouts = raceConfig.Loadouts();
        var rules = raceConfig.CustomRules.Data;

        var trackData = raceConfig.GetRandomTrack();

        var raceReady = Game.FakeServer.CreateFTUERace(rules, trackData, null, trackData.Weather, loadouts[0], 
            stats, raceConfig.HasRival);

        raceReady.LapCount = (byte) Game.FTUE.FTUEPracticeRaceLaps;

        Game.Race = new ClientRace(rules, raceReady, trackData, raceConfig.Loadouts(), stats);

        setupFakeNetworking();

        // Copies the overridden lap count to the server-side race so the client and the server use
        // the same race length.
        FakeServer.Race.LapCount = raceReady.LapCount;

        Game.FakeServer.StartRace();
    }

    /// <summary>
    /// The server race gets one loadout, or two when there is a rival (HasRival true takes
    /// loadouts[0] and [1]), while the client race still receives the full list. The rival profile
    /// comes from the RaceReady. The race is flagged easy only after StartRace has run.
    /// </summary>
    public void CreateEasyMatch(LocalRaceConfig raceConfig)
    {
        var stats = raceConfig.GetCarStats();
        LocalMatch = true;
        var take = raceConfig.HasRival ? 2 : 1;

        var loadouts = raceConfig.Loadouts().Take(take).ToArray();
        var rules = raceConfig.CustomRules.Data;
        var trackData = raceConfig.GetRandomTrack();
        var raceReady = Game.FakeServer.CreateRace(rules, trackData, null, trackData.Weather, loadouts, stats, raceConfig.HasRival);

        Game.Race = new ClientRace(rules, raceReady, trackData, raceConfig.Loadouts(), stats);

        ZalnoviaSingleton<Game>.Get.RivalProfile.SetUser(raceReady.Rival);
        ZalnoviaSingleton<Game>.Get.RivalLivery.Randomise();

        setupFakeNetworking();

        FakeServer.Race.LapCount = raceReady.LapCount;

        Game.FakeServer.StartRace();

        FakeServer.Race.IsEasyRace = true;
    }

    /// <summary>
    /// Runs the same local setup with a layout, weather, stats and loadouts supplied by the caller.
    /// The rival profile and livery change only when hasRival is true. Unlike the other two create
    /// methods, it leaves the server lap count as CreateRace set it.
    /// </summary>
    public void CreateTrackTestingMatch(TrackLayout layout, GameRules rules,
        Weather weather, CarStats[] stats, TeamLoadoutData[] loadouts, F1TrackData trackData, bool hasRival)
    {
        var raceReady = Game.FakeServer.CreateRace(rules, trackData, layout, weather, loadouts, stats, hasRival);
        Game.Race = new ClientRace(rules, raceReady, trackData, loadouts, stats);

        if (hasRival)
        {
            ZalnoviaSingleton<Game>.Get.RivalProfile.SetUser(raceReady.Rival);
            ZalnoviaSingleton<Game>.Get.RivalLivery.Randomise();
        }

        setupFakeNetworking();
        Game.FakeServer.StartRace();
    }

    /// <summary>
    /// Holds the state for one matchmaking attempt. FindMatch replaces it and EndMatch clears it.
    /// handleMatchResponse ignores any response that arrives while it is null, so a reply arriving
    /// after a cancel does nothing.
    /// </summary>
    class MatchRequest
    {
        public Action<bool> OnComplete;
        /// <summary>
        /// This is a copy of LocalMatch taken when the request is made, so later changes to
        /// LocalMatch don't switch the path of a request already in progress.
        /// </summary>
        public bool debugMatch;
        public F1TrackData TrackData;
        /// <summary>
        /// First serves the awaiter while matchmaking runs. After RaceReady arrives,
        /// onReceivedRaceReady points it at Game.Race instead.
        /// </summary>
        public INetworkingClient m_networkingClient;
        public MatchmakingAwaiter m_matchmakingAwaiter;

    }

    private MatchRequest m_matchRequest;
    
    // Simulated matchmaking for local testing
    private void makeFakeMatchRequest(Action<bool> OnComplete)
    {
        // Picks a track, builds one CarStats per series loadout according to ForceLoadout, and
        // creates a race on FakeServer with a rival. It then hands a dictionary to
        // handleMatchResponse as if it were a server reply.
        var responseDict = new Dictionary<string, object>();
        var currentSeries = Game.SeriesList.CurrentSeries;
        if (currentSeries == null)
        {
            Debug.LogWarning("Trying to create a fake server without a series - using first series instead");
            currentSeries =  Game.SeriesList.m_series[1];
        }

        // The PlayTrack override applies only to debug requests. Otherwise Random.Range with int
        // bounds excludes the maximum, so four tracks give an index from 0 to 3.
        if (FakeServer.PlayTrack != null && m_matchRequest.debugMatch)
        {
            m_matchRequest.TrackData = FakeServer.PlayTrack;
        }
        else
        {
            m_matchRequest.TrackData =
                currentSeries.m_trackDatas[UnityEngine.Random.Range(0, currentSeries.m_trackDatas.Length)];
        }

        TrackLayout layout = null;
        var weather = m_matchRequest.TrackData.Weather;
        var seriesLoadout = currentSeries.GetLoadoutData();
        var carStats = new List<CarStats>();
        Debug.Log("Using Loadouts: " + FakeServer.ForceLoadout);
        foreach (var loadout in seriesLoadout)
        {
            // Appending in loop order keeps carStats index-aligned with seriesLoadout. An unknown
            // enum value throws, and FindMatch catches that and reports failure.
            switch (FakeServer.ForceLoadout)
            {
                case FakeServer.LoadoutOverride.Normal:
                    carStats.Add(Game.CardManager.GetCarStats(loadout));
                    break;
                case FakeServer.LoadoutOverride.Min:
                    carStats.Add(CarStats.MinLoadout());
                    break;
                case FakeServer.LoadoutOverride.Max:
                    carStats.Add(CarStats.MaxLoadout());
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // The return value is not kept here; handleMatchResponse reaches the server race through
        // FakeServer.Race.
        Game.FakeServer.CreateRace(F1GameRules.Rules, m_matchRequest.TrackData, layout, weather, seriesLoadout, carStats.ToArray(), true);
        // The debug branch of handleMatchResponse reads nothing from this dictionary.
        responseDict["instanceId"] = "0";
        handleMatchResponse(responseDict, OnComplete);
    }

    /// <summary>
    /// Routes Game.Race through an in-process client bound to FakeServer.Race. Both races must
    /// already exist, so callers run this after creating the server race and assigning Game.Race.
    /// </summary>
    private void setupFakeNetworking()
    {
        var networkingClient = new ClientToLocalServerNetworking(FakeServer.Race);
        networkingClient.AddClient(Game.Race);
        FakeServer.Race.ReplaceNetworking(networkingClient);
        Game.Race.Connect(networkingClient);
    }

    /// <summary>
    /// Exceptions thrown synchronously while the request is built call OnComplete(false). Later
    /// failures arrive through the network error callback, or through onMatchmakingFailed, which
    /// raises an event instead of calling OnComplete.
    /// </summary>
    public void FindMatch(Action<bool> OnComplete)
    {
        m_matchRequest = new MatchRequest();
        m_matchRequest.debugMatch = LocalMatch;

        Debug.Log(LocalMatch ? "Local Match" : "Server Match");
        Game.FakeServer.DestroyRace(); 
        
        try
        {
            if (m_matchRequest.debugMatch)
            {
                makeFakeMatchRequest(OnComplete);
            }
            else
            {
                makeMatchRequest(OnComplete);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            OnComplete(false);
        }
    }

    private void makeMatchRequest(Action<bool> OnComplete)
    {
        var payload = new Dictionary<string, object>();

        var playerLoadout = Game.SeriesList.GetPlayerLoadout();

        var loadoutIds = playerLoadout.ToGUIDDictionary();

        payload.Add("seriesIndex", Game.SeriesList.CurrentSeriesIndex);
        payload.Add("loadout", loadoutIds);

        // The time is recorded before the request goes out, so the cooldown and the analytics
        // durations count from the moment of sending.
        m_lastMatchmakingTime = Time.time;

        Game.NetworkRequest(kMatchmakingEndPoint, payload, response =>
        {
            handleMatchResponse(response, OnComplete); // Response includes IP, Port, Code, Key
        }, (errorcode, message) =>
        {
            Debug.LogErrorFormat("Matchmaking Error {0}: {1}", errorcode, message);
            OnComplete(false);
        }, maxRetries:10);
    }
    
    /// <summary>
    /// Returns null both before any request and in the gap between FindMatch and
    /// handleMatchResponse, when no client exists yet. Update calls this every frame.
    /// </summary>
    public SessionInfo GetSessionInfo()
    {
        if (m_matchRequest == null)
        {
            return null;
        }

        return m_matchRequest.m_networkingClient?.GetSessionInfo();
    }

    private IEnumerator waitForMatchMake()
    {
        // Starts the client before polling. The awaiter is then ticked once per frame for as long
        // as it reports InProgress.
        m_matchRequest.m_networkingClient.Start();

        while (m_matchRequest.m_matchmakingAwaiter.m_state == MatchmakingAwaiter.MatchmakingState.InProgress)
        {
            m_matchRequest.m_matchmakingAwaiter.Update();

            yield return null;
        }

        // An exception here, such as an unknown track GUID, runs onMatchmakingFailed, which tears
        // the match down; the exception is then rethrown.
        try
        {
            onReceivedRaceReady(m_matchRequest.m_matchmakingAwaiter);
        }
        catch (Exception)
        {
            onMatchmakingFailed();

            throw;
        }
    }

    /// <summary>
    /// Stops polling, requests winnings with a callback that does nothing, tears the match down,
    /// and reports the seconds elapsed since the last remote request.
    /// </summary>
    public void CancelMatchmake()
    {
        Debug.Log("Cancelled matchmaking");
        StopCoroutine("waitForMatchMake");
        GetWinnings(_ => { });
        EndMatch();

        ZalnoviaSingleton<AnalyticsCollector>.Get.MatchmakingFailed("User cancelled", Time.time - m_lastMatchmakingTime);
    }

    /// <summary>
    /// Broadcasts MatchmakingFailed before teardown. It then mirrors CancelMatchmake with a
    /// different analytics reason.
    /// </summary>
    private void onMatchmakingFailed()
    {
        EventRouter.Global.RouteEvent(MultiplayerEventCode.MatchmakingFailed);
        StopCoroutine("waitForMatchMake");
        GetWinnings(_ =>
        {
        });
        EndMatch();

        ZalnoviaSingleton<AnalyticsCollector>.Get.MatchmakingFailed("Matchmaking failed", Time.time - m_lastMatchmakingTime);
    }

    /// <summary>
    /// Update calls this when a session that has received data reports Disconnected. The race
    /// counts as unfinished only while RaceMode lies in the range from pre_race up to, but not
    /// including, over.
    /// </summary>
    public void HandleDisconnection()
    {
        if (Game.RaceMode >= RaceMode.pre_race && Game.RaceMode < RaceMode.over)
        {
            ZalnoviaSingleton<AnalyticsCollector>.Get.RaceComplete(RaceResult.server_no_response);
        }

        // The logs must be written before EndMatch, because EndMatch nulls m_matchRequest and
        // stops its client.
        m_matchRequest.m_networkingClient.AddLog("Disconnected from Match, race mode: " + Game.RaceMode);
        m_matchRequest.m_networkingClient.WriteLogs();

        Debug.LogError("Disconnected from Match, race mode: " + Game.RaceMode);
        StopCoroutine("waitForMatchMake");
        EventRouter.Global.RouteEvent(MultiplayerEventCode.DisconnectedFromMatch);
        EndMatch();

        GetWinnings(crates =>
        {
            Debug.Log("Updated stats based on loss");
        });
    }

    /// <summary>
    /// Attaches a new awaiter and the completion callback to the current request. The debug branch
    /// wires the awaiter to the local server. The remote branch builds a SessionInfo and a server
    /// client. Either way, any exception ends in onMatchmakingFailed.
    /// </summary>
    private void handleMatchResponse(IDictionary<string, object> payload, Action<bool> onComplete)
    {
        if (m_matchRequest == null)
        {
            Debug.Log("Ignoring matchmaking response, the matchmaking request has already been destroyed.");
            return;
        }

        try
        {
            m_matchRequest.m_matchmakingAwaiter = new MatchmakingAwaiter();
            m_matchRequest.OnComplete = onComplete;

            if (m_matchRequest.debugMatch)
            {
                ZalnoviaSingleton<AnalyticsCollector>.Get.MatchmakingFoundOpponent();

                var networkingClient = new ClientToLocalServerNetworking(FakeServer.Race);
                networkingClient.AddClient(m_matchRequest.m_matchmakingAwaiter);
                FakeServer.Race.ReplaceNetworking(networkingClient);
                Game.FakeServer.StartRace();
                m_matchRequest.m_networkingClient = networkingClient;
                m_matchRequest.m_matchmakingAwaiter.SetNetworkingClient(m_matchRequest.m_networkingClient);
            }
            else
            {
                // Parse JSON response and attempt matchmake
                var key = (string) payload["key"];
                // JSON integers arrive boxed as long, so they must be unboxed as long before
                // narrowing. In the default unchecked context, narrowing truncates: 70000 becomes
                // 4464.
                var playerId = (ushort) (long) payload["playerId"];
                var sessionId = (byte) (long) payload["sessionId"];
                var secret = key;
                var instanceId = (string) payload["serviceId"];

                if (string.IsNullOrEmpty(key))
                {
                    Debug.LogError("No key received in matchmaking response");
                }
                else
                {
                    Debug.Log("Got multiplayer key");
                }

                var info = new SessionInfo(ProtocolIds.DefaultClientApplication, 2, sessionId, playerId, true);
                info.updateRequestPerSecond = 5;
                info.SetSecret(secret);

                var addresses = Dns.GetHostAddresses(m_remoteAddress);
                // The first IPv4 address wins and ends the loop. An IPv4-mapped IPv6 address is
                // converted, but the loop keeps going, so a later address can replace it. Plain
                // IPv6 addresses are skipped, and every endpoint uses RaceServerPort.
                foreach (var address in addresses)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        info.remoteAddress = new IPEndPoint(address, RaceServerPort);
                        break;
                    }
                    else if (address.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        if (address.IsIPv4MappedToIPv6)
                        {
                            IPAddress ipAddress = address.MapToIPv4();
                            info.remoteAddress = new IPEndPoint(ipAddress, RaceServerPort);
                        }
                    }
                }

                // When no usable address was found, this throws. The catch below turns that into
                // onMatchmakingFailed, and the message lists what the lookup returned.
                if (info.remoteAddress == null)
                {
                    var addressString = string.Join(", ", addresses.Select((ip) => ip.ToString()));
                    throw new Exception(string.Format("Could not resolve {0} as ipv4. Available addresses were {1}",
                        m_remoteAddress, addressString));
                }

                // The value is assigned on the type, not on this info instance.
                SessionInfo.serverId = instanceId.ToCharArray();

                m_matchRequest.m_networkingClient = new ClientToServerNetworking(m_matchRequest.m_matchmakingAwaiter, info);
                m_matchRequest.m_matchmakingAwaiter.SetNetworkingClient(m_matchRequest.m_networkingClient);
            }

            // The coroutine is started by its string name so the StopCoroutine(string) calls
            // elsewhere can stop it.
            StartCoroutine("waitForMatchMake");
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            onMatchmakingFailed();
        }
    }

    /// <summary>
    /// Resolves the track by GUID and throws if it is missing; waitForMatchMake catches that. Both
    /// branches build Game.Race, point the client at it, detach the awaiter and report success.
    /// </summary>
    private void onReceivedRaceReady(MatchmakingAwaiter awaiter)
    {
        RaceReadyMessage = awaiter.GetRaceReady();

        m_matchRequest.TrackData = Game.FullTrackList.GetTrackByGUID(RaceReadyMessage.TrackGUID);

        if (m_matchRequest.TrackData == null)
        {
            throw new Exception(string.Format("Couldn't find track prefab with the GUID or name: {0}",
                RaceReadyMessage.TrackGUID));
        }

        if (m_matchRequest.debugMatch)
        {
            ZalnoviaSingleton<Game>.Get.RivalProfile.SetUser(RaceReadyMessage.Rival);
            ZalnoviaSingleton<Game>.Get.RivalLivery.Randomise();
            
            var loadouts = Game.SeriesList.CurrentSeries.GetLoadoutData();
            var stats = Game.CardManager.GetCarStats(loadouts);
            Game.Race = new ClientRace(F1GameRules.Rules, RaceReadyMessage, m_matchRequest.TrackData,
                loadouts, stats);

            m_matchRequest.m_networkingClient.SetClient(Game.Race);
            Game.Race.Connect(m_matchRequest.m_networkingClient);
            m_matchRequest.m_matchmakingAwaiter.SetNetworkingClient(null);
            m_matchRequest.OnComplete(true);
        }
        else
        {
            ZalnoviaSingleton<Game>.Get.RivalProfile.SetUser(RaceReadyMessage.Rival);
            var loadouts = Game.SeriesList.CurrentSeries.GetLoadoutData(); 
            // Overwrites the player's and the rival's slots at the team indexes the server sent.
            // Those indexes must fall within the series loadout array.
            loadouts[RaceReadyMessage.PlayerTeamIndex] = Game.SeriesList.CurrentSeries.PlayerLoadout.Data; 
            loadouts[RaceReadyMessage.RivalTeamIndex] = RaceReadyMessage.Rival.Loadout;

            var stats = Game.CardManager.GetCarStats(loadouts);
            Game.Race = new ClientRace(F1GameRules.Rules, RaceReadyMessage, m_matchRequest.TrackData,
                loadouts, stats);
            Game.Race.Connect(m_matchRequest.m_networkingClient);
            m_matchRequest.m_networkingClient.SetClient(Game.Race);
            m_matchRequest.m_matchmakingAwaiter.SetNetworkingClient(null);
            m_matchRequest.OnComplete(true);
        }
    }

    #endregion Matchmaking

    public void Update()
    {
        // The gate is recomputed from time alone, so it keeps changing even while no request
        // exists.
        CanStartMatchmaking = Time.time - m_lastMatchmakingTime >= kDelayBetweenEnteringMatchmakingQueues;

        var sessionInfo = GetSessionInfo();

        if (sessionInfo != null)
        {
            if (sessionInfo.GetState() == SessionInfo.SessionConnectionState.Disconnected)
            {
                // Requiring timeLastReceived > 0 ignores sessions that never received anything.
                // HandleDisconnection ends the match, so GetSessionInfo returns null on the next
                // frame and this path doesn't repeat.
                if (sessionInfo.timeLastReceived > 0 && Game.RaceMode != RaceMode.over)
                {
                    HandleDisconnection();
                }
            }
            else
            {
                monitorConnectionQuality(sessionInfo);
            }
        }
    }

    /// <summary>
    /// Ticks the client race on Unity's fixed timestep. Once EndMatch nulls Game.Race, the ticking
    /// stops.
    /// </summary>
    private void FixedUpdate()
    {
        if (Game.Race != null)
        {
            Game.Race.FixedUpdate();
        }
    }

    private void monitorConnectionQuality(SessionInfo sessionInfo)
    {
        var isGood = true;

        if (sessionInfo.debugStats != null)
        {
            var latency = 0f;
            var packetLoss = 0f;

            // Start reporting packet loss after some packetloss:
            if (packetLoss > kPoorConnectionMinPacketLoss || latency > kPoorConnectionMinLatency)
            {
                isGood = false;
            }
         }

        // The state is logged and broadcast only when it changes, so listeners get one event per
        // change rather than one per frame.
        if (isGood != IsGoodConnection)
        {
            IsGoodConnection = isGood;

            if (m_matchRequest?.m_networkingClient != null)
            {
                m_matchRequest.m_networkingClient.AddLog("Connection Quality is " + (!IsGoodConnection ? "Bad" : "Good"));
            }
            EventRouter.Global.RouteEvent(MultiplayerEventCode.ConnectionQualityChange, IsGoodConnection);
        }
    }

    // Win Session & Redeem stats/credits/crates
    #region Session Win
    public void GetWinnings(Action<CrateRecord[]> callback)
    {
        // Posts with no payload. On success it reports each new crate to analytics, stores the
        // crate records, and refreshes boosts, leaderboards and offers from the same response
        // before passing the crates to callback. On error it only logs, so callback never runs.
        Game.NetworkRequest(kMatchWinningsEndPoint, null, response =>
        {
            var crates = ZalnoviaSingleton<CrateManager>.Get.GetDiffCratesFromResponse(response);
            foreach (var crate in crates)
            {
                ZalnoviaSingleton<AnalyticsCollector>.Get.CrateGet(crate.Type);
            }

            ZalnoviaSingleton<CrateManager>.Get.SetRecordsFromServer(response);
            
            if(FakeServer.Race != null)
            {
                // The profile check before opening crates runs only when a server race exists and
                // is flagged IsFtue.
                if (FakeServer.Race.IsFtue)
                {
                    Game.FTUE.VerifyPlayerProfileBeforeOpeningCrate();
                }
            }

            var responseHelper = new ResponseHelper(response);

            Game.CardManager.UpdateOwnedBoosts(responseHelper, "boosts");
            Game.LeaderboardManager.SetWeeklyEventLeaderboardFromServer(responseHelper);
            Game.LeaderboardManager.SetWeeklyEventPlayerDataFromServer(responseHelper);
            ZalnoviaSingleton<StoreManager>.Get.UpdateOffersFromServer(responseHelper);

            callback(crates);
        }, (errorcode, message)=>
        {
            Debug.LogError("Error (" + errorcode + ") getting match winnings: " + message);
        });
    }

    #endregion Session Win

    /// <summary>
    /// Tears down in dependency order: it aborts the server race, removes cars and pit animations
    /// while the Track still exists, disposes the race and unloads its track data, then stops the
    /// client. The null-conditional calls let it run with no race or request, for example a second
    /// time.
    /// </summary>
    public void EndMatch() {
        FakeServer.Race?.Abort();
        if (Game.Race?.Track != null)
        {
            Game.Race.Track.DestroyCars();
            Game.Race.Track.DestroyPitStopAnimations();
        }

        Game.Race?.Dispose();
        Game.Race?.TrackData.UnloadRace();
        Game.Race?.TrackData.UnloadQualifying();
		Game.Race = null;
        m_matchRequest?.m_networkingClient?.Stop();
		m_matchRequest = null;
    }

    /// <summary>
    /// Needs a live request with a client. After EndMatch, m_matchRequest is null.
    /// </summary>
    public void WriteLogs()
    {
        m_matchRequest.m_networkingClient.WriteLogs();
    }
}
