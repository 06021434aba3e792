/*
 * Keeps the client's view of a two-team race in step with the server and turns server state
 * changes into local events, commentary and audio. HandleNetworkMessage only queues incoming UDP
 * messages. FixedUpdate drains the queue, sorts it by header sequence and dispatches each message
 * to an rpc handler, which updates cars, weather, lap counters and RaceMode. Player commands
 * update local car state and go out through SendNetworkedMessage. Fast ticks are either applied
 * directly (a local FakeServer.Race exists) or buffered in a tick smoother that OnTrackLoaded
 * builds around a local prediction race. The constructor, then Connect and OnTrackLoaded, must run
 * before FixedUpdate needs the networking client or the smoother.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;
using QuaroLia.Messages;
using Zalnovia.Core.UDP;
using JetBrains.Annotations;
using UnityEngine;

namespace QuaroLia
{
    /// <summary>
    /// Acts as the network receiver for one race. Dispose ends the two router subscriptions taken
    /// in the constructor and stops the networking client. RaceMode starts at Ignore and advances
    /// to Qualifying, QualifyingAnimEnd, RaceCountDown, Race and Finish as messages and commands
    /// arrive.
    /// </summary>
    public class ClientRace : IClientNetworkReceiver, IDisposable
    {
        /// <summary>
        /// Seconds added on top of the session retry timeout in ConnectionRetryTimeoutTime. A
        /// retryTimeout of 5000 ms gives 1 + 5 = 6 seconds.
        /// </summary>
        private const float k_stateChangeDelayBuffer = 1f;

        /// <summary>
        /// Stays null until Connect. FixedUpdate checks it for null, but sending commands, Dispose
        /// and rpcRaceFinished call it directly, so Connect has to come first.
        /// </summary>
        private INetworkingClient m_networking;

        /// <summary>
        /// A ConcurrentBag lets HandleNetworkMessage add messages while FixedUpdate drains them.
        /// The bag keeps no order, so ProcessMessageQueue sorts each batch by header sequence
        /// before handling it.
        /// </summary>
        private ConcurrentBag<UDPMessageBase> messagesToProcess = new ConcurrentBag<UDPMessageBase>();

        /// <summary>
        /// Every car's RaceRank, indexed by car index and taken at the start of each fast tick
        /// before the cars are updated. OvertakeCommentary compares the new ranks against this
        /// snapshot.
        /// </summary>
        private List<int> m_oldRaceRanks = new List<int>();

        /// <summary>
        /// Holds the handles for the driver-feedback subscriptions taken in the constructor, so
        /// Dispose can end them.
        /// </summary>
        private List<RouterSubscription> m_eventSubscriptions = new List<RouterSubscription>();

        /// <summary>
        /// Set in OnTrackLoaded only when there is no FakeServer.Race, and replaced by
        /// NextSmoothingMethod. FixedUpdate pulls ticks from it, and consumeMessage pushes
        /// RaceTickFast into it, whenever FakeServer.Race is null or SimSmootherDebugging is on.
        /// </summary>
        private ITickSmoother m_tickSmoother;
        /// <summary>
        /// Number of upcoming non-retry messages still to drop while a fake packet-loss gap is
        /// running.
        /// </summary>
        private int packetLossGap;
        /// <summary>
        /// RaceTime at the moment the latest WeatherUpdate was handled. It is the base for the
        /// weather timing properties.
        /// </summary>
        private float m_lastWeatherChangeTime;
        /// <summary>
        /// Null until the first WeatherUpdate arrives, and each getter below has a fallback for
        /// that case. Each new update replaces the previous one whole.
        /// </summary>
        private WeatherUpdate m_latestWeatherUpdate;
        /// <summary>
        /// The last IsSafetyCarOnTrack value seen during a Race tick, so commentary and
        /// OnSafetyCarChanged fire only when the value changes.
        /// </summary>
        private bool m_wasSafetyCarOnTrack;
        private RaceMode m_raceMode;
        /// <summary>
        /// Both flags are written only by rpcScheduleWeatherChange. m_hasRained stays true once set
        /// until the object is rebuilt, because Reset does not clear it.
        /// </summary>
        protected bool m_rainWarning;
        protected bool m_hasRained;
        /// <summary>
        /// Fastest time seen so far for sector indexes 0 to 2 across all cars. A value of 0 means
        /// no time has been recorded yet for that sector.
        /// </summary>
        private float[] bestSectorTimes = new float[3];
        /// <summary>
        /// Maps a store entry guid string to the number of purchases the server has confirmed.
        /// CmdPurchaseBoosts sends that count with the next request, and rpcBoostPurchased
        /// increments it.
        /// </summary>
        private Dictionary<string, int> m_purchaseBoostCounts = new Dictionary<string, int>();

        /// <summary>
        /// All these events are raised from the message handlers or the smoothed tick, so
        /// subscribers run inside FixedUpdate.
        /// </summary>
        public event Action<RaceTickFast> OnServerTick;
        public event Action<int> OnCarHasFinishedLap;
        public event Action<ClientCar> OnCarHasBrokenDown;
        public event Action<ClientCar> OnCarRanOutOfFuel;
        public event Action<ClientCar> OnCarRemovedFromTrack;
        /// <summary>
        /// Arguments are the car, its previous pit state and its new pit state.
        /// </summary>
        public event Action<ClientCar, EPitState, EPitState> OnPitStateChange;
        public event Action<ClientCar, ETyreType, ETyreType> OnCarStartChangingTyres;
        public event Action<ClientCar, ETyreType, ETyreType> OnCarChangedTyres;
        public event Action<ClientCar, EDrivingStyle, EDrivingStyle> OnCarChangedDrivingStyle;
        /// <summary>
        /// Arguments are the car index and the race time carried by the sector message.
        /// </summary>
        public event Action<int, float> OnCarHasFinishedSector;
        public event Action<bool> OnSafetyCarChanged;
        public event Action<WeatherType> OnWeatherChanged;
        /// <summary>
        /// Raised only for the rival team, when the server reports that the rival's ready flag has
        /// changed.
        /// </summary>
        public event Action<int, bool> OnQualifyingPlayerReadyUp;
        public event Action<QualifyingFinishCountdown> OnQualifyFinishCountdown;
        public event Action OnQualifyingFinished;
        /// <summary>
        /// Carries the countdown count. A count of 0 marks the end of the countdown in
        /// rpcRaceCountdown.
        /// </summary>
        public event Action<int> OnRaceCountDown;
        public event Action OnRaceStarted;
        public event Action OnRaceFinished;
        public event Action<string, int> OnBoostPurchased;

        #region Properties

        /// <summary>
        /// Entries 0 and 1 become the matchmaking loadouts in CloneAsServerRace, and the whole
        /// array is passed to SpawnCarsOnClient.
        /// </summary>
        [NotNull] public TeamLoadoutData[] Loadouts { get; }
        /// <summary>
        /// CloneAsServerRace treats the first two entries as the players and the rest as AI teams.
        /// </summary>
        [NotNull] public CarStats[] CarStats { get; }

        /// <summary>
        /// Both team indexes come from RaceReady. A negative RivalTeamIndex means there is no
        /// rival, which RivalTeam, HasRival and OnTrackLoaded all check for.
        /// </summary>
        public int PlayerTeamIndex { get; }
        public int RivalTeamIndex { get; }
        /// <summary>
        /// Comes from RaceReady. CmdDebugMakeThisFinalLap can lower it to HighestLap.
        /// </summary>
        public int LapCount { get; private set; }
        /// <summary>
        /// One more than the highest lap any car has finished. It starts at 1 and is raised only in
        /// sectorFinishCommentary, which runs only in Race mode. When the first car finishes lap 3
        /// while this is 3, it becomes 4.
        /// </summary>
        public int HighestLap { get; private set; }

        /// <summary>
        /// Null until OnTrackLoaded. CloneAsServerRace reads Track.Layout, so it needs the track
        /// first.
        /// </summary>
        [CanBeNull] public ClientTrack Track { get; private set; }
        [NotNull] public readonly F1TrackData TrackData;

        /// <summary>
        /// Counts weather updates received while RaceMode is Race. Updates during qualifying are
        /// not counted.
        /// </summary>
        public int NumWeatherChanges { get; private set; }
        /// <summary>
        /// Taken from each slow tick and scaled by 0.01, so a server value of 45 is stored as 0.45.
        /// </summary>
        public float TrackWetness { get; private set; }
        public int Temperature { get; private set; }

        public readonly ClientCarManager Cars;
        public readonly GameRules Rules;
        public RaceMode ServerMode { get; private set; }
        /// <summary>
        /// Set only by the DebugOpponentIsBot message and never cleared.
        /// </summary>
        public bool OpponentIsBot { get; private set; }

        /// <summary>
        /// Set through SetRaceResult on forfeit or when RaceFinished arrives.
        /// </summary>
        public RaceResult RaceResult { get; private set; }

        /// <summary>
        /// Both values are copied from the QualifyingResults message.
        /// </summary>
        public WeatherType QualifyingWeather { get; private set; }
        public byte QualifyingTemperature { get; private set; }

        public ITickSmoother TickSmoother
        {
            get { return m_tickSmoother; }
        }

        /// <summary>
        /// The setter logs every transition, which gives a trace of the mode sequence.
        /// </summary>
        public RaceMode RaceMode
        {
            get { return m_raceMode; }
            set
            {
                Debug.Log($"Client Race - Changing mode {m_raceMode} -> {value}");
                m_raceMode = value;
            }
        }

        /// <summary>
        /// Compares the leader's lap counter with the lap count. With LapCount 10, once the first
        /// car finishes lap 9, HighestLap becomes 10 and this returns true.
        /// </summary>
        public bool IsFinalLap
        {
            get { return HighestLap >= LapCount; }
        }

        /// <summary>
        /// Race seconds since the latest weather update was handled.
        /// </summary>
        public float TimeInCurrentWeather
        {
            get { return RaceTime - m_lastWeatherChangeTime; }
        }

        /// <summary>
        /// Race seconds until the forecast change, or 0 before any update. It goes negative if
        /// RaceTime passes NextChangeTime before the next update arrives.
        /// </summary>
        public float TimeToNextWeather
        {
            get
            {
                if (m_latestWeatherUpdate == null)
                {
                    return 0f;
                }

                return m_latestWeatherUpdate.NextChangeTime - RaceTime;
            }
        }

        /// <summary>
        /// Fraction of the current weather period that has elapsed. With the last change at 100,
        /// the next at 160 and RaceTime 130, this gives 30 / 60 = 0.5. Before any update it returns
        /// 0.
        /// </summary>
        public float TimeToNextWeatherNormalized
        {
            get
            {
                if (m_latestWeatherUpdate == null)
                {
                    return 0f;
                }

                float currentLength = RaceTime - m_lastWeatherChangeTime;
                float nextLength = m_latestWeatherUpdate.NextChangeTime - m_lastWeatherChangeTime;

                return currentLength / nextLength;
            }
        }

        /// <summary>
        /// Converts the 0.01-scaled TrackWetness through Weather.WetnessToEnum.
        /// </summary>
        public AITrackWetness AITrackWetness
        {
            get { return Weather.WetnessToEnum(TrackWetness); }
        }

        /// <summary>
        /// Forecast entry 0 is taken as the weather in effect now.
        /// </summary>
        public WeatherType CurrentWeather()
        {
            return GetWeather(0);
        }

        /// <summary>
        /// Returns Dry when there is no update yet or the index is beyond the forecast, so callers
        /// can ask for any index.
        /// </summary>
        public WeatherType GetWeather(int weatherIndex)
        {
            if (m_latestWeatherUpdate == null || weatherIndex >= m_latestWeatherUpdate.Forecast.Length)
            {
                return WeatherType.Dry;
            }

            return m_latestWeatherUpdate.Forecast[weatherIndex];
        }

        /// <summary>
        /// Clamps the index to the last temperature forecast entry. With three entries, index 5
        /// reads entry 2. Before any weather update it returns the Temperature from the slow tick.
        /// </summary>
        public int GetTemperature(int weatherIndex = 0)
        {
            if (m_latestWeatherUpdate == null)
            {
                return Temperature;
            }

            if (weatherIndex >= m_latestWeatherUpdate.TemperatureForecast.Length)
            {
                weatherIndex = m_latestWeatherUpdate.TemperatureForecast.Length - 1;
            }

            return m_latestWeatherUpdate.TemperatureForecast[weatherIndex];
        }

        public bool IsRaining
        {
            get { return CurrentWeather().IsRainy(); }
        }

        /// <summary>
        /// True when any forecast entry is rainy, the current one included. It is false before the
        /// first update.
        /// </summary>
        public bool IsRainForecast
        {
            get
            {
                if (m_latestWeatherUpdate == null)
                {
                    return false;
                }

                foreach (WeatherType weather in m_latestWeatherUpdate.Forecast)
                {
                    if (weather.IsRainy())
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns 0 while it is raining and float.MaxValue when forecast entry 1 is not rainy.
        /// Otherwise it returns the update's NextChangeTime as is, without subtracting RaceTime.
        /// CmdFinishedQualifyingAnim compares the result against qualifying lap times.
        /// </summary>
        public float TimeUntilRain
        {
            get
            {
                if (IsRaining)
                {
                    return 0f;
                }

                if (GetWeather(1).IsRainy())
                {
                    return m_latestWeatherUpdate.NextChangeTime;
                }

                return float.MaxValue;
            }
        }

        /// <summary>
        /// False outside Race mode and when there is no safety car. It is also false while the
        /// safety car waits for service to complete, or is in the pit bay or lane and pitting this
        /// lap. In the pit lane without pitting this lap, it still counts as on track.
        /// </summary>
        public bool IsSafetyCarOnTrack
        {
            get
            {
                if (RaceMode != RaceMode.Race)
                    return false;

                ClientCar safetyCarMaybe = Cars != null ? Cars.GetSafetyCar() : null;

                if (safetyCarMaybe == null)
                    return false;

                if (safetyCarMaybe.PitState == EPitState.WaitingForServiceCompleted)
                    return false;

                if (safetyCarMaybe.InPitBay || safetyCarMaybe.InPitLane)
                {
                    if (safetyCarMaybe.PittingThisLap)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Converts the session's retryTimeout from milliseconds to seconds and adds the one-second
        /// buffer. Without session info, only the buffer is returned.
        /// </summary>
        public float ConnectionRetryTimeoutTime
        {
            get
            {
                if (m_networking.GetSessionInfo() != null)
                {
                    return k_stateChangeDelayBuffer + m_networking.GetSessionInfo().retryTimeout / 1000f;
                }

                return k_stateChangeDelayBuffer;
            }
        }

        public TeamInfo PlayerTeam
        {
            get { return Cars.GetTeam(PlayerTeamIndex); }
        }

        /// <summary>
        /// Returns null when RivalTeamIndex is negative, and HasRival relies on that null.
        /// </summary>
        public TeamInfo RivalTeam
        {
            get
            {
                if (RivalTeamIndex < 0)
                {
                    return null;
                }

                return Cars.GetTeam(RivalTeamIndex);
            }
        }

        public bool HasRival
        {
            get { return RivalTeam != null; }
        }

        /// <summary>
        /// Race time of the last fast tick applied. rpcRaceTickFast works out its per-tick delta
        /// against it before overwriting it.
        /// </summary>
        public float RaceTime { get; private set; }

        #endregion

        /// <summary>
        /// Starts in RaceMode.Ignore with HighestLap 1 and an empty car manager, which
        /// OnTrackLoaded fills later. The two driver-feedback handlers are subscribed on the global
        /// router here, and their handles are kept for Dispose.
        /// </summary>
        public ClientRace(GameRules rules, RaceReady msg, F1TrackData trackData, TeamLoadoutData[] loadouts, CarStats[] carstats)
        {
            RaceMode = RaceMode.Ignore;
            Rules = rules;
            Loadouts = loadouts;
            CarStats = carstats;
            HighestLap = 1;
            PlayerTeamIndex = msg.PlayerTeamIndex;
            RivalTeamIndex = msg.RivalTeamIndex;
            OpponentIsBot = false;
            RaceTime = 0f;
            TrackData = trackData;
            LapCount = msg.LapCount;

            Cars = new ClientCarManager();

            m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnIgnoreDriverFeedback,
                MultiplayerEventCode.IgnoreDriverFeedback));
            m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnAcceptDriverFeedback,
                MultiplayerEventCode.AcceptDriverFeedback));
        }

        #region Build Server

        /// <summary>
        /// Builds a local prediction race from the client's own data. The first two CarStats become
        /// players and the rest become AI teams: 10 entries give 2 players and 8 AI teams. Liveries
        /// are an array of nulls, boosts are empty, and matchmaking entries use Loadouts 0 and 1.
        /// The copy is initialised and switched straight to Race mode, ready for a tick smoother.
        /// </summary>
        public LocalPredictionRace CloneAsServerRace()
        {
            CarLiveryData[] teamLiveries = new CarLiveryData[Loadouts.Length];
            ServerTrackData serverTrackData = TrackData.ToServerTrackData();

            F1ServerRaceInitializationObject setupRace = new F1ServerRaceInitializationObject
            {
                LiveMatch = false,
                Series = Game.SeriesList.CurrentSeriesIndex,
                layout = Track.Layout,
                weather = TrackData.Weather,
                gameRules = Rules,
                TrackData = serverTrackData,
                players = CarStats.Take(2).ToArray(),
                aiTeams = CarStats.Skip(2).Take(CarStats.Length - 2).ToArray(),
                boosts = new BoostRaceData[0][],
                liveries = teamLiveries,

                secrets = new string[2],
                PlayerMatchmakingData = new[]
                {
                    new PlayerMatchmakingData("NOT SET", 0, 0, Loadouts[0]),
                    new PlayerMatchmakingData("NOT SET", 0, 0, Loadouts[1])
                }
            };

            LocalPredictionRace localServer = new LocalPredictionRace(setupRace);
            localServer.Init();
            localServer.ChangeMode(RaceMode.Race);
            return localServer;
        }

        #endregion

        #region Init

        /// <summary>
        /// Returns the race clock, laps, weather counters, sector bests and every car to their
        /// starting values, and sets ServerMode to Race. RaceMode, the latest weather update, the
        /// rain flags and the event subscribers are left untouched.
        /// </summary>
        public void Reset()
        {
            HighestLap = 1;
            RaceTime = 0f;
            bestSectorTimes = new float[3];

            NumWeatherChanges = 0;
            TrackWetness = 0f;
            Temperature = 0;
            ServerMode = RaceMode.Race;

            m_lastWeatherChangeTime = 0f;
            m_wasSafetyCarOnTrack = false;

            foreach (ClientCar car in Cars)
            {
                car.Reset();
            }
        }

        /// <summary>
        /// Static, so it holds the last speed set across races.
        /// </summary>
        public static float RaceSpeed = 1f;

        /// <summary>
        /// Forwards the speed to the local fake server when one exists. During Race mode it can
        /// also lower the music pitch. Mathf.Lerp clamps its factor to 0..1, so speed 0 gives pitch
        /// 0.3, 0.5 gives 0.65, and 1 or more gives 1. RaceSpeed is stored even when there is no
        /// fake server.
        /// </summary>
        public static void SetSpeed(float raceSpeed, bool shouldControlAudio = false)
        {
            if (FakeServer.Race != null)
            {
                if (Game.Race != null)
                {
                    if (shouldControlAudio && (Game.Race.RaceMode == RaceMode.Race))
                    {
                        // This lerps between reduced pitch - slowed engine revs for lower speeds, and full speed 1.0
                        Game.AudioManager.MusicPitch = Mathf.Lerp(0.3f, 1f, raceSpeed);
                    }
                }

                FakeServer.Race.SetSpeed(raceSpeed);
            }

            RaceSpeed = raceSpeed;
        }

        #endregion

        #region Network Loop

        /// <summary>
        /// Most code for client race should live in here with the exception of pushing messages to the server
        /// </summary>
        public void FixedUpdate()
        {
            // Queued messages are handled first, so a smoothed tick pulled below already sees this
            // frame's qualifying, countdown and weather changes.
            ProcessMessageQueue();

            // Taken for networked play (no local fake server) or when the smoother is being
            // debugged. The smoother then supplies the tick to show. Otherwise the fake server's
            // ticks reach rpcRaceTickFast directly through consumeMessage.
            if (FakeServer.Race == null || FakeServer.SimSmootherDebugging)
            {
                // Hooking into the local server events is a bit more complex - so this is more ghetto
                if (RaceMode == RaceMode.RaceCountDown || RaceMode == RaceMode.Race)
                {
                    // Unscaled delta time keeps the smoother's timing independent of
                    // Time.timeScale.
                    RaceTickFast fastMessage = TickSmoother.GetTick(Time.unscaledDeltaTime);
                    if (fastMessage != null)
                    {
                        rpcRaceTickFast(fastMessage);
                    }
                    else
                    {
                        // No smoothed tick in a running mode is logged as an error, and the frame
                        // shows no update.
                        Debug.LogError($"{TickSmoother.GetType()} produced no tick to display in {RaceMode} mode");
                    }
                }
            }

            // UDP Connection
            if (m_networking != null)
            {
                // Lets the networking client do its per-frame work after the queue has been
                // handled.
                m_networking.Update();
            }
        }
        #endregion

        #region Cleanup

        /// <summary>
        /// Subscriptions are ended before the networking client is stopped. m_networking must have
        /// been set by Connect.
        /// </summary>
        public void Dispose()
        {
            // The subscriptions are ended, so a finished race no longer answers the drivers' radio.
            m_eventSubscriptions.ForEach(subscription => subscription.Dispose());
            m_eventSubscriptions.Clear();

            m_networking.Stop();
            Debug.Log("Stopped UDP client");
        }

        #endregion

        #region Networking

        #region Sending Messages To Server

        public void Connect(INetworkingClient server)
        {
            m_networking = server;
        }

        /// <summary>
        /// Logs the payload type before sending. Every Cmd method funnels its request through here.
        /// </summary>
        private void SendNetworkedMessage(UDPMessageBase request)
        {
            Debug.LogFormat("<color=#ff00ff>[Client]</color> {0}", ((F1MessageTypes)request.GetMessagePayloadType()));
            m_networking.SendMessageToServer(request);
        }

        #endregion

        #region Receiving Messages

        /// <summary>
        /// Only queues the message. All handling waits for ProcessMessageQueue in FixedUpdate, so
        /// handlers touch game objects only from there.
        /// </summary>
        public void HandleNetworkMessage(UDPMessageBase request)
        {
            messagesToProcess.Add(request);
        }

        #endregion

        #region Message Processing Queue

        /// <summary>
        /// Drains the bag until it reports empty, so messages added while draining are also taken.
        /// The batch is then ordered by header sequence. A message without a header has a null key,
        /// which OrderBy places before any value. OrderBy is stable, so equal sequences keep the
        /// order in which they were taken.
        /// </summary>
        public void ProcessMessageQueue()
        {
            List<UDPMessageBase> messagesToProcessThisLoop = new List<UDPMessageBase>();

            while (messagesToProcess.IsEmpty == false)
            {
                UDPMessageBase message;
                if (messagesToProcess.TryTake(out message))
                {
                    messagesToProcessThisLoop.Add(message);
                }
            }

            foreach (var message in messagesToProcessThisLoop.OrderBy(m => m.Header?.sequence))
            {
                consumeMessage(message);
            }
        }

        /// <summary>
        /// Fake packet loss applies only to messages that do not retry. When a roll below
        /// ChanceOfPacketLossGap succeeds, the current message is still handled, but the next
        /// PacketLossGapLength such messages are dropped. With a chance of 0.1 and a length of 5,
        /// one roll in ten drops the following five unreliable messages.
        /// </summary>
        private void consumeMessage(UDPMessageBase request)
        {
            // Fake packet loss from debug menu
            if (!request.ShouldRetry())
            {
                if (packetLossGap > 0)
                {
                    packetLossGap--;
                    return;
                }

                if ((Game.FakeServer != null) &&
                    (Game.FakeServer.ChanceOfPacketLossGap > 0f) &&
                    (UnityEngine.Random.Range(0f, 1f) < Game.FakeServer.ChanceOfPacketLossGap))
                {
                    packetLossGap = Game.FakeServer.PacketLossGapLength;
                }
            }

            F1MessageTypes messageType = (F1MessageTypes)request.GetMessagePayloadType();

            // Only retrying messages are logged, except sector messages.
            if (request.ShouldRetry() && messageType != F1MessageTypes.CarFinishedSector) 
            {
                Debug.LogFormat("<color=#ffff00>[Server]</color> {0}", ((F1MessageTypes)request.GetMessagePayloadType()));
            }

            // Each case casts the message to its concrete type. An InvalidCastException is logged
            // and only that message is skipped. Other exceptions leave this method.
            try
            {
                switch (messageType)
                {
                    case F1MessageTypes.DebugOpponentIsBot:
                        OpponentIsBot = true;
                        break;

                    case F1MessageTypes.QualifyingResults:
                        rpcQualifyingResults((QualifyingResults)request);
                        break;

                    case F1MessageTypes.QualifyingFinishCountdown:
                        rpcQualifyingCountdown((QualifyingFinishCountdown)request);
                        break;

                    case F1MessageTypes.RaceCountdown:
                        rpcRaceCountdown((RaceCountDown)request);
                        break;

                    case F1MessageTypes.RaceBegun:
                        rpcRaceStarted();
                        break;

                    case F1MessageTypes.RaceTickFast:
                        // In networked or debug smoothing mode, fast ticks are buffered for
                        // FixedUpdate to pull at a steady rate. With a local fake server, they are
                        // applied at once.
                        if (FakeServer.Race == null || FakeServer.SimSmootherDebugging)
                        {
                            TickSmoother.PutTick((RaceTickFast)request);
                        }
                        else
                        {
                            rpcRaceTickFast((RaceTickFast)request);
                        }

                        break;

                    case F1MessageTypes.RaceTickSlow:
                        rpcRaceTickSlow((RaceTickSlow)request);
                        break;

                    case F1MessageTypes.CarFinishedSector:
                        rpcRecordSectorTime((CarFinishedSector)request);
                        break;

                    case F1MessageTypes.RaceFinished:
                        rpcRaceFinished((RaceFinished)request);
                        break;

                    case F1MessageTypes.WeatherUpdate:
                        rpcScheduleWeatherChange((WeatherUpdate)request);
                        break;

                    case F1MessageTypes.PurchaseBoost:
                        rpcBoostPurchased((BoostPurchased)request);
                        break;

                    case F1MessageTypes.UpdateTeamLivery:
                        rpcUpdateTeamLivery((UpdateTeamLivery)request);
                        break;

                    case F1MessageTypes.UpdateOpponentBoosts:
                        rpcUpdateOpponentBoosts((UpdateOpponentBoosts)request);
                        break;

                    case F1MessageTypes.TyreChangeStart:
                        rpcStartPitAnimation((TyresChangeStart)request);
                        break;

                    default:
                        Debug.Log($"No handler for {messageType}, ignoring message.");
                        break;
                }
            }
            catch (System.InvalidCastException e)
            {
                Debug.LogErrorFormat("Couldn't cast message to correct type: {0} to {1}", request.GetMessagePayloadType(), request.GetType());
                Debug.LogError(e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Compares team indexes only. IsRivalTeam works the same way against RivalTeamIndex.
        /// </summary>
        public bool IsPlayerTeam(TeamInfo teamInfo)
        {
            return teamInfo.Index == PlayerTeamIndex;
        }

        public bool IsRivalTeam(TeamInfo teamInfo)
        {
            return teamInfo.Index == RivalTeamIndex;
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Runs its setup once: if any car is registered already, the call returns. Cars are
        /// spawned with or without a rival team, registered, and grouped into teams. In networked
        /// play it then builds a prediction race and the jitter-fix smoother, which needs Track to
        /// be set first, as it is just above.
        /// </summary>
        public void OnTrackLoaded(ClientTrack track)
        {
            if (Cars.Count() > 0)
            {
                return;
            }

            Track = track;

            ClientCar[] clientCars;
            if (RivalTeamIndex >= 0)
            {
                clientCars = Track.SpawnCarsOnClient(Loadouts, Rules, PlayerTeamIndex, RivalTeamIndex);
            }
            else
            {
                clientCars = Track.SpawnCarsOnClient(Loadouts, Rules, PlayerTeamIndex);
            }


            foreach (ClientCar car in clientCars)
            {
                Cars.RegisterCar(car);
            }

            Cars.SetUpTeams();

            Debug.Log(string.Format("ClientRace cars set up"));

            if (FakeServer.Race == null)
            {
                LocalPredictionRace prediction = CloneAsServerRace();
                m_tickSmoother = new TickSmootherJitterFix(prediction);
            }
        }

        /// <summary>
        /// Switches between the jitter-fix and simulated smoothers. Each switch builds a new
        /// smoother around a fresh prediction race, so ticks buffered in the old one are not
        /// carried over. m_tickSmoother must already exist.
        /// </summary>
        public void NextSmoothingMethod()
        {
            if (m_tickSmoother.GetType() == typeof(TickSmootherJitterFix))
            {
                LocalPredictionRace simulatedTickRace = CloneAsServerRace();
                m_tickSmoother = new TickSmootherSimulated(simulatedTickRace);
            }
            else
            {
                LocalPredictionRace simulatedTickRace = CloneAsServerRace();
                m_tickSmoother = new TickSmootherJitterFix(simulatedTickRace);
            }
        }

        #region FTUE

        /// <summary>
        /// Sets the grid to positions 1 to NumCars - 1: 12 cars give the 11 values 1..11. The local
        /// fake server then enters countdown at speed 0, so the race waits on the focus shot until
        /// the speed is changed. FakeServer.Race and the track must exist.
        /// </summary>
        public void FTUEStartRace()
        {
            int[] oldGridPositions = Enumerable.Range(1, Game.Race.Cars.NumCars - 1).ToArray();
            FakeServer.Race.OverrideGridPositions(oldGridPositions);
            FakeServer.Race.ChangeMode(RaceMode.RaceCountDown);
            FakeServer.Race.SetSpeed(0f);

            Game.Race.Track.CameraController.FTUEFocusShot();
        }

        #endregion

        #region Commands

        public void CmdPlayerReadyForQualifying()
        {
            SendNetworkedMessage(new QualifyingPlayerLoaded());
        }

        /// <summary>
        /// Order matters here. Ranks and visuals are refreshed and cars leave qualifying before the
        /// mode becomes QualifyingAnimEnd, the only mode in which CmdPurchaseBoosts is allowed.
        /// Local cars switch to Inter tyres when their best qualifying lap is longer than
        /// TimeUntilRain. That is every car while it rains (0), and none when no rain is next
        /// (MaxValue).
        /// </summary>
        public void CmdFinishedQualifyingAnim()
        {
            Debug.Log(string.Format("Reporting end of qualifying anim"));

            Cars.UpdateQualifyRanks();
            CarSprite.ShowAll(false, 0f, 1f, false);
            CarEffects.ShowAll(true);

            foreach (ClientCar car in Cars)
            {
                if (!car.IsSafetyCar)
                {
                    car.FinishQualifying();
                }
            }

            ZalnoviaSingleton<AnalyticsCollector>.Get.QualifyingComplete();

            RaceMode = RaceMode.QualifyingAnimEnd;

            foreach (ClientCar car in Cars.Where(c => c.IsLocalPlayer))
            {
                if (car.BestQualifyingLapTime > TimeUntilRain)
                {
                    car.CurrentTyres = ETyreType.Inter;
                }
            }

            Cars.GetTeam(PlayerTeamIndex).m_readyToStartQualifyingCountdown = true;

            SendNetworkedMessage(new QualifyingPlayerFinishedAnim());
        }

        /// <summary>
        /// The local ready flag is set before the server is told. rpcQualifyingCountdown keeps the
        /// rival's flag in step.
        /// </summary>
        public void CmdPlayerSetReadyUp(bool ready)
        {
            Cars.GetTeam(PlayerTeamIndex).m_qualifyingReadiedUp = ready;

            SendNetworkedMessage(new QualifyingPlayerReadyUp(ready));
        }

        /// <summary>
        /// None is rejected before anything changes. The car's tyres are set locally and the driver
        /// index is sent as a byte.
        /// </summary>
        public void CmdSetStartingTyres(int driverIndex, ETyreType tyreType)
        {
            if (tyreType == ETyreType.None)
            {
                Debug.LogError("Trying to set starting tyres to none");
                return;
            }

            ClientCar car = Cars.GetLocalPlayerCar(driverIndex);
            car.CurrentTyres = tyreType;

            SendNetworkedMessage(new SetStartingTyres((byte)driverIndex, tyreType));
        }

        /// <summary>
        /// The local pit choice is applied straight away. The server's confirmation comes back in
        /// fast ticks, which checkForTyreChanges handles.
        /// </summary>
        public void CmdSetPitState(int driverIndex, ETyreType tyreType)
        {
            SendNetworkedMessage(new SetPitState(driverIndex, tyreType));

            ClientCar car = Cars.GetLocalPlayerCar(driverIndex);
            car.OnPlayerSetPitState(tyreType);
        }

        /// <summary>
        /// The style is applied locally at once. OnCarChangedDrivingStyle fires only later, when a
        /// fast tick reports the change.
        /// </summary>
        public void CmdSetDrivingStyle(int driverIndex, EDrivingStyle style)
        {
            SendNetworkedMessage(new SetDrivingStyle(driverIndex, style));

            ClientCar car = Cars.GetLocalPlayerCar(driverIndex);
            car.OnPlayerSetDrivingStyle(style);
        }

        /// <summary>
        /// A null or empty guid clears the boost and sends Guid.Empty. Otherwise the boost data
        /// gets the owned card count, is stored on the car, and the guid is read back from
        /// car.BoostGuid for the message. new Guid throws FormatException on a malformed string.
        /// </summary>
        public void CmdSetBoost(int driverIndex, string boostGuid)
        {
            ClientCar car = Cars.GetLocalPlayerCar(driverIndex);

            if (string.IsNullOrEmpty(boostGuid))
            {
                // send NONE
                SendNetworkedMessage(new SetBoost(driverIndex, Guid.Empty));

                car.Boost = null;
            }
            else
            {
                CardManager cardManager = Game.CardManager;

                // save knowledge locally for audio/visuals
                BoostRaceData modifier = cardManager.GetBoostModifiersData(boostGuid);
                if (modifier != null)
                {
                    modifier.Owned = cardManager.GetCardRecordAmount(boostGuid);
                }
                car.Boost = modifier;

                ZalnoviaSingleton<AnalyticsCollector>.Get.BoostEquipped(boostGuid);
                // send boost to the server
                SendNetworkedMessage(new SetBoost(driverIndex, new Guid(car.BoostGuid)));
            }
        }

        /// <summary>
        /// Allowed only in QualifyingAnimEnd. The request carries how many purchases of this entry
        /// have been confirmed so far: the first sends 0, and the one after a confirmation sends 1.
        /// The dictionary entry is created on the first request so rpcBoostPurchased can recognise
        /// the reply. The loading popup opened here is closed in rpcBoostPurchased.
        /// </summary>
        public void CmdPurchaseBoosts(string storeEntryGuid)
        {
            Debug.Log($"[ClientRace] - Purchase boost '{storeEntryGuid}'");

            if (m_raceMode != RaceMode.QualifyingAnimEnd)
            {
                Debug.LogError($"[ClientRace] - Trying to purchase boost with storeEntryGuid '{storeEntryGuid}' when not in the qualifying end countdown race mode.");
                return;
            }

            int numRequests = 0;
            if (m_purchaseBoostCounts.ContainsKey(storeEntryGuid))
            {
                numRequests = m_purchaseBoostCounts[storeEntryGuid];
            }
            else
            {
                m_purchaseBoostCounts.Add(storeEntryGuid, numRequests);
            }

            ZalnoviaScreenManager.OpenPopup(PopupNames.LoadingPopup);

            SendNetworkedMessage(new PurchaseBoosts(new Guid(storeEntryGuid), numRequests));
        }

        void SetRaceResult(RaceResult result, string reason)
        {
            Debug.Log($"[ClientRace] - Set Race Result [{result}]: {reason}");

            RaceResult = result;
        }

        /// <summary>
        /// Result and mode are set before sending. Because the mode is Finish, a later RaceFinished
        /// returns early and further fast ticks are ignored.
        /// </summary>
        public void CmdForfeitRace()
        {
            SetRaceResult(RaceResult.Loss, "Sending Forfeit command");

            RaceMode = RaceMode.Finish;

            SendNetworkedMessage(new ForfeitRace());
        }

        /// <summary>
        /// Sets LapCount to HighestLap so IsFinalLap is true at once on the client, while the
        /// server is asked to do the same.
        /// </summary>
        public void CmdDebugMakeThisFinalLap()
        {
            LapCount = HighestLap;

            SendNetworkedMessage(new DebugMakeThisFinalLap());
        }

        /// <summary>
        /// DebugEndMatch carries the index of the team that should win. CmdDebugLoseMatch passes
        /// the rival's index instead.
        /// </summary>
        public void CmdDebugWinMatch()
        {
            SendNetworkedMessage(new DebugEndMatch(PlayerTeamIndex));
        }

        public void CmdDebugLoseMatch()
        {
            SendNetworkedMessage(new DebugEndMatch(RivalTeamIndex));
        }

        public void CmdDebugCarBreakdown(int teamIndex, int driverIndex)
        {
            ClientCar car = Game.Race.Cars.GetCar(teamIndex, driverIndex);
            SendNetworkedMessage(new DebugCarBreakdown(car.CarIndex));
        }

        #endregion

        #region Server Command Responses


        /// <summary>
        /// LapTimes are indexed by car index. For local player cars, AltTyreRuns holds two runs per
        /// driver at 2 × driverIndex and the entry after it, so driver 1 reads entries 2 and 3.
        /// Each local driver is expected to end with at least three runs, and an error is logged
        /// otherwise. Afterwards the mode becomes Qualifying, cars start qualifying, and
        /// RaceQualifyingReceived is routed.
        /// </summary>
        private void rpcQualifyingResults(QualifyingResults msg)
        {
            QualifyingWeather = msg.Weather;
            QualifyingTemperature = msg.Temperature;

            string resultsStr = $"Client received qualifying results ({QualifyingWeather}, {QualifyingTemperature}c)";

            for (int i = 0; i < msg.LapTimes.Length; i++)
            {
                resultsStr += Environment.NewLine + msg.LapTimes[i].ToLapTimeString();
                ClientCar car = Cars.GetCar(i);

                car.SetQualifyingTime(msg.LapTimes[i]);

                if (car.IsLocalPlayer)
                {
                    int driverIndex = car.DriverIndex;
                    QualifyingRun run0 = msg.AltTyreRuns[(driverIndex * 2) + 0];
                    car.AddQualifyingRun(run0.Tyres, run0.Time);
                    resultsStr += string.Format(" ({0}, {1})", run0.Tyres, run0.Time.ToLapTimeString());

                    QualifyingRun run1 = msg.AltTyreRuns[(driverIndex * 2) + 1];
                    car.AddQualifyingRun(run1.Tyres, run1.Time);
                    resultsStr += string.Format(" ({0}, {1})", run1.Tyres, run1.Time.ToLapTimeString());
                }
            }

            ClientCar driver0 = Cars.GetLocalPlayerCar(0);
            ClientCar driver1 = Cars.GetLocalPlayerCar(1);

            if (driver0.NumQualifyingRuns < 3 || driver1.NumQualifyingRuns < 3)
            {
                Debug.LogError(string.Format("Did not receive all of the player's qualifying runs! Driver0={0}, Driver1={1}", driver0.NumQualifyingRuns, driver1.NumQualifyingRuns));
            }

            Debug.Log(resultsStr);

            RaceMode = RaceMode.Qualifying;

            foreach (ClientCar car in Cars)
            {
                if (!car.IsSafetyCar)
                {
                    car.StartQualifying();
                }
            }
            Cars.UpdateQualifyRanks();
            CarSprite.ShowAll(false, 0f, 1f, false);
            CarEffects.ShowAll(true);

            Debug.Log("Invoking RaceQualifyingReceived");
            EventRouter.Global.RouteEvent(MultiplayerEventCode.RaceQualifyingReceived);
        }

        /// <summary>
        /// The rival's ready flag is updated, and the event raised, only when the server's value
        /// differs from the one held. The countdown event is skipped for counts of 0 or below.
        /// </summary>
        private void rpcQualifyingCountdown(QualifyingFinishCountdown msg)
        {

            if (HasRival)
            {
                TeamInfo rival = Cars.GetTeam(RivalTeam.Index);

                // we didn't send a ready/unready message yet, but the server will tell us about it
                if (msg.RivalReady != rival.m_qualifyingReadiedUp)
                {
                    rival.m_qualifyingReadiedUp = msg.RivalReady;
                    OnQualifyingPlayerReadyUp?.Invoke(RivalTeamIndex, msg.RivalReady);
                }
            }

            if (msg.Count > 0)
                OnQualifyFinishCountdown?.Invoke(msg);
        }

        /// <summary>
        /// The first countdown message received in either qualifying mode ends qualifying. It
        /// raises OnQualifyingFinished, moves to RaceCountDown, and copies the grid from qualifying
        /// ranks. Count 0 completes the countdown and switches ambient audio. The five identical
        /// one-shot requests spread pit-exit sounds over the start. Every count is then passed to
        /// OnRaceCountDown.
        /// </summary>
        private void rpcRaceCountdown(RaceCountDown request)
        {
            if (RaceMode == RaceMode.Qualifying ||
                RaceMode == RaceMode.QualifyingAnimEnd)
            {
                OnQualifyingFinished?.Invoke();

                RaceMode = RaceMode.RaceCountDown;
                Cars.CopyRaceRankFromQualifying();
            }

            if (request.Count == 0)
            {
                RaceManager.OnCountdownComplete();

                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.StopAmbient, new object[] { "Race_Start_Rev_Loop", 1f, 1f });
                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayAmbient, new object[] { "Race_Ambient", 1f, 1f });


                // When the race starts everyone will pit - adjust lots of pitting sounds close in time to try and avoid stutter effect
                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, new object[] { "Car_PitStop_Exiting", 0.3f, 1f });
                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, new object[] { "Car_PitStop_Exiting", 0.3f, 1f });
                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, new object[] { "Car_PitStop_Exiting", 0.3f, 1f });
                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, new object[] { "Car_PitStop_Exiting", 0.3f, 1f });
                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, new object[] { "Car_PitStop_Exiting", 0.3f, 1f });
            }
            else
            {
                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayAmbient, new object[] { "Race_Start_Rev_Loop", 1f, 1f });
            }

            OnRaceCountDown?.Invoke(request.Count);
        }

        /// <summary>
        /// Each car gets RaceStarted after subscribers have heard OnRaceStarted.
        /// </summary>
        private void rpcRaceStarted()
        {
            RaceMode = RaceMode.Race;

            Game.Commentary.StartRace();

            OnRaceStarted?.Invoke();
            foreach (ClientCar car in Cars)
            {
                car.RaceStarted();
            }
        }

        /// <summary>
        /// After Finish, ticks are dropped. A tick with positive race time that arrives outside
        /// Race mode forces the switch to Race and raises the events the missed messages would have
        /// raised. Commentary.StartRace and each car's RaceStarted from rpcRaceStarted are not run
        /// on this path.
        /// </summary>
        private void rpcRaceTickFast(RaceTickFast msg)
        {
            if (RaceMode == RaceMode.Finish)
            {
                Debug.LogWarning("Got Server Tick when race mode is Finished, ignoring");
                return;
            }

            if (msg.RaceTime > 0f && RaceMode != RaceMode.Race)
            {
                if (RaceMode == RaceMode.Qualifying || RaceMode == RaceMode.QualifyingAnimEnd)
                {
                    OnQualifyingFinished?.Invoke();
                    OnRaceStarted?.Invoke();
                }
                else if (RaceMode == RaceMode.RaceCountDown && msg.RaceTime > 0f)
                {
                    OnRaceStarted?.Invoke();
                }

                RaceMode = RaceMode.Race;
            }

            // Do not move code to RaceTickFast()
            // Client redirects data to local server during normal races, and data will be lost or messed up
            // The events below should always be on the client

            CarTickFast[] updates = msg.TickUpdates;
            // Elapsed race time since the last applied tick: from 12.0 to 12.1 gives 0.1. The
            // first tick after Reset measures from 0.
            float deltaTime = msg.RaceTime - RaceTime;

            // Commentary about driver position changes
            m_oldRaceRanks.Clear();
            // The ranks are recorded before any car is updated, so OvertakeCommentary can compare
            // before and after.
            for (int carIdx = 0; carIdx < Cars.NumCars; carIdx++)
            {
                ClientCar car = Cars.GetCar(carIdx);
                m_oldRaceRanks.Add(car.RaceRank);
            }

            if (Cars.NumCars > 0)
            {
                // Tick entry i is applied to car index i, so the server's order must match the car
                // manager's. The checks compare tick values with car values that FastUpdate has
                // just set, and the tyre check runs before the pit-state check.
                for (int i = 0; i < updates.Length; i++)
                {
                    ClientCar clientCar = Cars.GetCar(i);
                    CarTickFast tick = updates[i];

                    clientCar.FastUpdate(tick, deltaTime);

                    checkForDrivingStyleChanges(tick, clientCar);
                    checkForTyreChanges(tick, clientCar);
                    checkForPitStateChanges(tick, clientCar);
                    checkForBreakdownChanges(tick, clientCar);
                    checkForRetiredStateChanges(tick, clientCar);
                    checkForFinishedRaceChanges(tick, clientCar);

                    clientCar.AnimateWheels(deltaTime);
                }
            }

            // Each mode ranks cars differently: by qualifying time, by copied grid positions, or
            // by live race order, which is when overtakes are announced.
            if (RaceMode == RaceMode.Qualifying)
            {
                Cars.UpdateQualifyRanks();
            }
            else if (RaceMode == RaceMode.RaceCountDown)
            {
                Cars.CopyRaceRankFromQualifying();
            }
            else if (RaceMode == RaceMode.Race)
            {
                OvertakeCommentary();
            }

            Cars.UpdateTeamRankings();

            // Commentary
            if (Game.RaceMode == RaceMode.Race)
            {
                // Lights-out commentary fires once, on the tick where race time first crosses 1
                // second. Going from 0.9 to 1.05 plays it, and later ticks do not.
                if (RaceTime < 1f && msg.RaceTime >= 1f)
                {
                    ClientCar leader = Game.Race.Cars.GetCarAtRaceRank(1);

                    if (leader != null)
                        Game.Commentary.PlayCommentary(ECommentId.LightsOut, getCommentaryName(leader), TrackData.GrandPrixName);
                }

                // Only a change from the stored value triggers feedback, commentary and the event.
                // The stored value is then updated.
                if (IsSafetyCarOnTrack != m_wasSafetyCarOnTrack)
                {
                    Debug.LogFormat("Safety car out: {0}->{1}", m_wasSafetyCarOnTrack, IsSafetyCarOnTrack);
                    if (IsSafetyCarOnTrack)
                    {
                        safetyCarOutFeedback();
                    }
                    else
                    {
                        safetyCarInCommentary();
                    }

                    m_wasSafetyCarOnTrack = IsSafetyCarOnTrack;
                    OnSafetyCarChanged?.Invoke(IsSafetyCarOnTrack);

                }
            }

            // RaceTime is updated last, because the delta, lights-out and safety-car checks above
            // all need the previous value.
            RaceTime = msg.RaceTime;
            OnServerTick?.Invoke(msg);
        }

        /// <summary>
        /// Temperature and wetness are stored for every slow tick. Car updates find their car by
        /// update.Index, not by array position, so they may arrive in any order or be partial.
        /// </summary>
        private void rpcRaceTickSlow(RaceTickSlow msg)
        {
            Temperature = msg.Temperature;
            TrackWetness = msg.TrackWetness * 0.01f;

            if (Cars.NumCars > 0)
            {
                for (int i = 0; i < msg.CarUpdates.Length; i++)
                {
                    CarTickSlow update = msg.CarUpdates[i];
                    ClientCar clientCar = Cars.GetCar(update.Index);

                    clientCar.SlowUpdate(update);
                }
            }
        }


        /// <summary>
        /// Logs the moment a car first finishes, then always copies the server's flag.
        /// </summary>
        private void checkForFinishedRaceChanges(CarTickFast fastTick, ClientCar car)
        {
            if (fastTick.FinishedRace && !car.FinishedRace)
            {

                Debug.Log(string.Format("{0} finished the race in position {1}", car, (int)fastTick.RaceRank));
            }
            car.FinishedRace = fastTick.FinishedRace;
        }

        /// <summary>
        /// Once a car has finished the race, its retired state is no longer copied. On a change,
        /// the new state is stored and the matching handler runs. An unknown state throws
        /// ArgumentOutOfRangeException, which consumeMessage does not catch.
        /// </summary>
        private void checkForRetiredStateChanges(CarTickFast fastTick, ClientCar car)
        {
            ERetiredState previousState = car.RetiredState;
            ERetiredState state = fastTick.RetiredState;

            if (fastTick.FinishedRace)
            {

                return;
            }

            if (previousState != state)
            {
                Debug.Log(string.Format("{0} changed state {1}->{2}", car, previousState, state));
                car.RetiredState = state;

                switch (state)
                {
                    case ERetiredState.RanOutOfFuel:
                        onCarOutOfFuel(car);
                        break;

                    case ERetiredState.CrashedIntoWall:
                        onCarCrashed(car);
                        break;

                    case ERetiredState.RanOutOfTime:
                        onCarRemovedFromTrack(car);
                        break;

                    case ERetiredState.NotRetired:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// The car is updated before the event is raised, so subscribers see the new state on the
        /// car.
        /// </summary>
        private void checkForPitStateChanges(CarTickFast fastTick, ClientCar car)
        {
            EPitState previousState = car.PitState;
            EPitState state = fastTick.PitState;

            if (state != previousState)
            {
                car.OnPitStateChanged(state);
                OnPitStateChange?.Invoke(car, previousState, state);
            }
        }

        /// <summary>
        /// Counts each change into the broken-down state. Engine feedback is given only for local
        /// cars that are not pitting this lap and not on their last lap.
        /// </summary>
        private static void checkForBreakdownChanges(CarTickFast fastTick, ClientCar car)
        {
            if (fastTick.ComponentBreakdown != car.IsBrokenDown)
            {
                car.IsBrokenDown = fastTick.ComponentBreakdown;

                if (car.IsBrokenDown)
                {
                    car.NumberOfBreakdowns++;

                    if (car.IsLocalPlayer && !car.PittingThisLap && !car.IsOnLastLap)
                    {
                        Game.Commentary.PlayFeedback(EFeedbackId.EngineBreakdownRace, car.DriverIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Fires when the fitted tyres change or a pending pit choice is cleared. The pit choice is
        /// synced first, and the tyres change only if the car accepts the server's choice. A car on
        /// Soft with Medium pending, receiving current Medium and next None, pits to Medium during
        /// Race (the tyres are only set otherwise). It then raises OnCarChangedTyres with Soft and
        /// Medium.
        /// </summary>
        private void checkForTyreChanges(CarTickFast fastTick, ClientCar car)
        {
            ETyreType currentTyre = fastTick.CurrentTyres;
            ETyreType oldTyre = car.CurrentTyres;

            ETyreType pitTyre = fastTick.NextTyres;
            ETyreType oldPitTyre = car.NextPitTyres;

            if (currentTyre != oldTyre || (oldPitTyre != ETyreType.None && pitTyre == ETyreType.None))
            {
                car.OnServerSetPitState(pitTyre);

                if (car.NextPitTyres == pitTyre)
                {
                    if (RaceMode == RaceMode.Race)
                    {
                        car.PitStop(currentTyre);
                    }
                    else
                    {
                        car.SetTyres(currentTyre);
                    }

                    doTyreChangeCommentary(car);
                    OnCarChangedTyres?.Invoke(car, oldTyre, currentTyre);
                }
            }
            else
            {
                car.OnServerSetPitState(pitTyre);
            }
        }

        /// <summary>
        /// The event fires only when the car actually adopts the server's style after
        /// OnServerSetDrivingStyle.
        /// </summary>
        private void checkForDrivingStyleChanges(CarTickFast fastTick, ClientCar car)
        {
            EDrivingStyle drivingStyle = fastTick.DrivingStyle;
            EDrivingStyle oldDrivingStyle = car.DrivingStyle;

            if (drivingStyle != oldDrivingStyle)
            {
                car.OnServerSetDrivingStyle(drivingStyle);
                if (car.DrivingStyle == drivingStyle)
                {
                    OnCarChangedDrivingStyle?.Invoke(car, oldDrivingStyle, drivingStyle);
                }
            }
        }

        /// <summary>
        /// Ignored once the mode is Finish, so a forfeit or a repeat message is not counted twice.
        /// RaceFinished arriving before the race ran (None, Ignore or either qualifying mode) is
        /// treated as a disconnect and logged. Either way the races-finished counter rises, results
        /// are written, and the result is a Win only when the winner index equals PlayerTeamIndex.
        /// </summary>
        private void rpcRaceFinished(RaceFinished request)
        {
            if (RaceMode == RaceMode.Finish)
                return;

            if (RaceManager.HasInstance)
            {
                RaceManager.Instance.StopRaceAudio();
            }

            if (RaceMode == RaceMode.None || RaceMode == RaceMode.Qualifying || RaceMode == RaceMode.Ignore || RaceMode == RaceMode.QualifyingAnimEnd)
            {
                RaceMode = RaceMode.Finish;
                m_networking.AddLog("Received racefinished during " + RaceMode.ToString() + " state. Assume disconnected.");
                m_networking.WriteLogs();
                EventRouter.Global.RouteEvent(MultiplayerEventCode.DisconnectedFromMatch);
            }
            else
            {
                RaceMode = RaceMode.Finish;
                EventRouter.Global.RouteEvent(MultiplayerEventCode.RaceFinished);
            }

            SaveManager.Current.m_racesFinished++;

            if (request.Winner == PlayerTeamIndex)
            {
                m_networking.WriteRaceResults(SaveManager.Current.m_racesFinished, true);
                SetRaceResult(RaceResult.Win,
                    String.Format("Race finished, winner is player team. Player({0}) == Winner({1})", PlayerTeamIndex,
                        request.Winner));
            }
            else
            {
                m_networking.WriteRaceResults(SaveManager.Current.m_racesFinished, false);
                SetRaceResult(RaceResult.Loss,
                    String.Format("Race finished, winner is NOT player team. Player({0}) == Winner({1})", PlayerTeamIndex,
                        request.Winner));
            }

            ZalnoviaSingleton<AnalyticsCollector>.Get.RaceComplete(RaceResult);

            OnRaceFinished?.Invoke();
        }

        /// <summary>
        /// Sectors are numbered 0 to 2, so sector 2 of a lap above 0 completes that lap. The lap
        /// time comes from the car's own sector records. Commentary runs only in Race mode, but the
        /// sector and lap events always fire.
        /// </summary>
        private void rpcRecordSectorTime(CarFinishedSector msg)
        {
            ClientCar car = Cars.GetCar(msg.CarIndex);
            car.RecordSectorTime(msg.RaceTime, msg.Lap, msg.Sector);

            if (RaceMode == RaceMode.Race)
            {
                sectorFinishCommentary(car, msg.Lap, msg.Sector);
            }

            OnCarHasFinishedSector?.Invoke(msg.CarIndex, msg.RaceTime);

            bool finishedLap = msg.Sector == 2 && msg.Lap > 0;
            if (finishedLap)
            {
                float lapTime = car.GetLapTime(msg.Lap);
                car.RecordLapTime(lapTime);

                OnCarHasFinishedLap?.Invoke(msg.CarIndex);
            }
        }

        /// <summary>
        /// Passes the tyres still on the car and the incoming tyres, before the fast tick changes
        /// them.
        /// </summary>
        private void rpcStartPitAnimation(TyresChangeStart msg)
        {
            ClientCar car = Cars.GetCar(msg.m_carIndex);
            ETyreType oldTyre = car.CurrentTyres;
            OnCarStartChangingTyres?.Invoke(car, oldTyre, msg.TyreType);
        }
        #endregion

        /// <summary>
        /// Commentary here is only for rival cars during the race. It names the tyres when a
        /// pending choice differs from the current tyres, and is generic otherwise.
        /// </summary>
        private void doTyreChangeCommentary(ClientCar car)
        {
            if (RaceMode == RaceMode.Race && (car.IsRival))
            {
                if (car.NextPitTyres != ETyreType.None && car.NextPitTyres != car.CurrentTyres)
                {
                    Game.Commentary.PlayCommentary(ECommentId.PitStopTyresPlayer, Game.RivalName, getCommentaryName(car), car.RaceRankString, car.NextPitTyres.ToString());
                }
                else
                {
                    Game.Commentary.PlayCommentary(ECommentId.PitStopPlayer, Game.RivalName, getCommentaryName(car), car.RaceRankString);
                }
            }
        }

        /// <summary>
        /// Confirmations are counted only for entries requested through CmdPurchaseBoosts, found by
        /// comparing the formatted guid string. The event is raised and the price is taken off
        /// locally, in either premium or soft currency, before the boost amount is stored.
        /// </summary>
        private void rpcBoostPurchased(BoostPurchased msg)
        {
            ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);

            string storeEntryId = $"{msg.StoreEntryId}";
            string boostId = $"{msg.BoostId}";
            int boostAmount = msg.BoostAmount;

            ZalnoviaCore.Log($"[ClientRace] - Boost purchased: Store Entry Id: {storeEntryId}, Boost Id: {boostId}, Amount: {boostAmount}");

            if (m_purchaseBoostCounts.ContainsKey(storeEntryId))
            {
                m_purchaseBoostCounts[storeEntryId] += 1;
            }
            else
            {
                ZalnoviaCore.LogError($"[ClientRace] - Trying to purchase a boost with boostId '{storeEntryId}', that wasn't prompted from the client race");
            }

            OnBoostPurchased?.Invoke(boostId, boostAmount);

            // grant boosts/reduce currency still on client
            ZalnoviaCore.Log($"[ClientRace] - Reduce player currency");
            // The entry's price is taken off locally in its currency. GetItemByGuid is not
            // null-checked here.
            StoreItem storeItem = ZalnoviaSingleton<StoreManager>.Get.GetItemByGuid(storeEntryId);
            if (storeItem.IsPriceHardCurrency)
                Game.SessionState.UpdatePremiumCurrency(Game.SessionState.PremiumCurrency - storeItem.HardCurrencyPrice);
            else
                Game.SessionState.UpdateSoftCurrency(Game.SessionState.SoftCurrency - storeItem.SoftCurrencyPrice);

            ZalnoviaCore.Log($"[ClientRace] - Change local boosts record");
            Game.CardManager.UpdateBoost(boostId, boostAmount);
        }

        /// <summary>
        /// Entry 0 and entry 1 go to rival cars 0 and 1. Guid.Empty clears a boost, and any other
        /// boost is marked as owned once.
        /// </summary>
        private void rpcUpdateOpponentBoosts(UpdateOpponentBoosts msg)
        {
            Guid[] boostGuids = msg.BoostGuids;
            CardManager cardManager = Game.CardManager;

            for (int i = 0; i < 2; i++)
            {
                ClientCar car = Cars.GetRivalCar(i);

                if (boostGuids[i] == Guid.Empty)
                {
                    car.Boost = null;
                }
                else
                {
                    string boostGuid = boostGuids[i].ToString();
                    BoostRaceData modifier = cardManager.GetBoostModifiersData(boostGuid);
                    if (modifier != null)
                    {
                        modifier.Owned = 1;
                    }

                    car.Boost = modifier;
                }
            }
        }

        /// <summary>
        /// Only rival liveries are applied. Without a livery, the rival's livery is randomised.
        /// </summary>
        private void rpcUpdateTeamLivery(UpdateTeamLivery msg)
        {
            if (msg.TeamIndex == RivalTeamIndex)
            {
                Debug.Log(String.Format("Got rival team livery ({0}): {1}. Colours: {2}, {3}, {4}",
                    msg.HasLivery, msg.Livery, msg.ColourPrimary, msg.ColourSecondary, msg.ColourTertiary));

                if (msg.HasLivery)
                {
                    Game.Get.RivalLivery.SetFromGuids(
                        msg.Livery.ToString(),
                        msg.ColourPrimary.ToString(),
                        msg.ColourSecondary.ToString(),
                        msg.ColourTertiary.ToString());
                }
                else
                {
                    Game.Get.RivalLivery.Randomise(true, true);
                }
            }
        }

        #region Event Handlers

        /// <summary>
        /// The car object is deactivated before subscribers are told.
        /// </summary>
        private void onCarRemovedFromTrack(ClientCar car)
        {
            car.gameObject.SetActive(false);
            OnCarRemovedFromTrack?.Invoke(car);
        }

        private void onCarCrashed(ClientCar car)
        {
            // Sectors are counted from 0, so 1 is added for the commentary: sector 0 is announced
            // as "1".
            Game.Commentary.PlayCommentary(ECommentId.Crash, getCommentaryName(car), (car.CurrentSectorInLap + 1).ToString());

            OnCarHasBrokenDown?.Invoke(car);
        }

        /// <summary>
        /// Commentary is given only for player or rival cars, but the event fires for every car.
        /// </summary>
        private void onCarOutOfFuel(ClientCar car)
        {
            if (car.IsPlayerOrRival)
            {
                Game.Commentary.PlayCommentary(ECommentId.CarOutOfFuelPlayerCar, getCommentaryName(car));
            }

            OnCarRanOutOfFuel?.Invoke(car);
        }

        #endregion

        #region Weather

        /// <summary>
        /// Only weather changes during Race are counted. The new update is stored before the rain
        /// flags are worked out, so m_hasRained picks up rain that starts with this update. The
        /// rain warning follows the new forecast.
        /// </summary>
        private void rpcScheduleWeatherChange(WeatherUpdate request)
        {
            if (RaceMode == RaceMode.Race)
            {
                NumWeatherChanges++;
            }

            m_latestWeatherUpdate = request;
            m_lastWeatherChangeTime = RaceTime;
            m_hasRained = m_hasRained || IsRaining;

            m_rainWarning = IsRainForecast;

            OnWeatherChanged?.Invoke(CurrentWeather());
        }

        #endregion

        /// <summary>
        /// Only the first car to finish lap HighestLap advances it. On a 10-lap track, lap 9
        /// finishing makes HighestLap 10 and plays FinalLap, while laps 2 to 9 get lap commentary.
        /// This uses TrackData.NumberOfLaps, not LapCount. Other local finishers may get best-lap
        /// commentary when car.BestLap equals lap - 1.
        /// </summary>
        void sectorFinishCommentary(ClientCar car, int lap, int sector)
        {
            bool finishedLap = sector == 2 && lap > 0;
            if (finishedLap)
            {
                bool setBestLap = lap > 1 && car.BestLap == (lap - 1);

                if (lap == HighestLap)
                {
                    HighestLap = lap + 1;
                    if (HighestLap == TrackData.NumberOfLaps)
                    {
                        Game.Commentary.PlayCommentary(ECommentId.FinalLap);
                    }
                    else if (HighestLap > 1 && HighestLap < TrackData.NumberOfLaps)
                    {
                        Game.Commentary.PlayCommentary(ECommentId.LapCommentary, HighestLap.ToString());
                    }
                }
                else if (car.IsLocalPlayer)
                {
                    if (setBestLap)
                    {
                        Game.Commentary.PlayCommentary(ECommentId.YourBestLapTime, getCommentaryName(car), car.BestLapTime.ToLapTimeString());
                    }
                }
            }
            else
            {
                // A stored best of 0 means the sector is unset, so the first time is always taken.
                // Ties also replace the best. Fast-sector commentary is held back until lap 2.
                float thisSectorTime = bestSectorTimes[sector];
                float newSectorTime = car.GetSectorTime(lap, sector);
                if (newSectorTime <= thisSectorTime || Mathf.Approximately(thisSectorTime, 0.0f))
                {
                    bestSectorTimes[sector] = newSectorTime;
                    if (lap > 1)
                    {
                        Game.Commentary.PlayCommentary(ECommentId.FastSector, getCommentaryName(car), (sector + 1).ToString(), newSectorTime.ToSectorTimeString());
                    }
                }
            }
        }

        #region Player Feedback
        /// <summary>
        /// The parameter is an object array whose first item is the driver index.
        /// </summary>
        void OnIgnoreDriverFeedback(Enum enumvalue, object parameter)
        {
            var arr = (object[])parameter;
            var driverIndex = (int)arr[0];
            Game.Commentary.DismissCurrentFeedback(driverIndex);
        }

        /// <summary>
        /// The array holds the driver index and the action. Slowing down steps Push to Medium to
        /// Eco, and speeding up goes the other way. Asking to go beyond either end only logs an
        /// error. The commands go through Game.Race, not necessarily this object.
        /// </summary>
        void OnAcceptDriverFeedback(Enum enumvalue, object parameter)
        {
            var arr = (object[])parameter;
            var driverIndex = (int)arr[0];
            EFeedbackActionId actionType = (EFeedbackActionId)arr[1];

            RaceManager.PlayerStat_NumAdviceTaken += 1;

            Game.Commentary.AcceptCurrentFeedback(driverIndex);

            ClientCar car = Game.Race.Cars.GetLocalPlayerCar(driverIndex);

            switch (actionType)
            {
                case EFeedbackActionId.Feedback_SlowDown:
                    if (car.DrivingStyle == EDrivingStyle.Push)
                    {
                        Game.Race.CmdSetDrivingStyle(driverIndex, EDrivingStyle.Medium);
                    }
                    else if (car.DrivingStyle == EDrivingStyle.Medium)
                    {
                        Game.Race.CmdSetDrivingStyle(driverIndex, EDrivingStyle.Eco);
                    }
                    else
                    {
                        Debug.LogError("Received feedback action SlowDown, but current driving style is " + car.DrivingStyle);
                    }
                    break;
                case EFeedbackActionId.Feedback_SpeedUp:
                    if (car.DrivingStyle == EDrivingStyle.Medium)
                    {
                        Game.Race.CmdSetDrivingStyle(driverIndex, EDrivingStyle.Push);
                    }
                    else if (car.DrivingStyle == EDrivingStyle.Eco)
                    {
                        Game.Race.CmdSetDrivingStyle(driverIndex, EDrivingStyle.Medium);
                    }
                    else
                    {
                        Debug.LogError("Received feedback action SpeedUp, but current driving style is " + car.DrivingStyle);
                    }
                    break;
                case EFeedbackActionId.Feedback_OpenPitMenu:
                    EventRouter.Global.RouteEvent(F1EventCode.OpenPitOptions, driverIndex);
                    break;
                case EFeedbackActionId.Feedback_Pit_InvalidTyre:
                    Game.Race.CmdSetPitState(driverIndex, ETyreType.Inter);
                    break;
            }
        }

        private static void safetyCarInCommentary()
        {
            Game.Commentary.PlayCommentary(ECommentId.SafetyCarIn, null);
        }

        private void safetyCarOutFeedback()
        {
            // Pit advice is checked separately for local drivers 0 and 1. It is given when the
            // driver is not pitting this lap, tyre condition is below 0.75, and it is not the last
            // lap.
            if ((!Cars.GetLocalPlayerCar(0).PittingThisLap) && (Cars.GetLocalPlayerCar(0).TyreCondition < 0.75f) && !Cars.GetLocalPlayerCar(0).IsOnLastLap)
            {
                Game.Commentary.PlayFeedback(EFeedbackId.PitStopSafetyCar, 0);
            }


            if ((!Cars.GetLocalPlayerCar(1).PittingThisLap) && (Cars.GetLocalPlayerCar(1).TyreCondition < 0.75f) && !Cars.GetLocalPlayerCar(1).IsOnLastLap)
            {
                Game.Commentary.PlayFeedback(EFeedbackId.PitStopSafetyCar, 1);
            }
        }

        #endregion

        #region Exciting Stuff

        /// <summary>
        /// Runs only after 15 seconds of race time. A lower rank number is further ahead, so a car
        /// gained places when its number fell. For each player or rival car that gained, the check
        /// is whether it passed the other side's driver 0, or failing that driver 1: that driver
        /// was ahead before and is behind now. If the player moved from 5 to 4 and rival 0 from 4
        /// to 5, the commentary plays. Missing driver 0 ends the whole loop.
        /// </summary>
        public void OvertakeCommentary()
        {
            if (RaceTime > 15f)
            {
                for (int carIdx = 0; carIdx < Cars.NumCars; carIdx++)
                {
                    ClientCar car = Cars.GetCar(carIdx);

                    if (m_oldRaceRanks[carIdx] <= car.RaceRank || !car.IsPlayerOrRival)
                        continue;

                    string you = Game.Localise(LocalisationKeys.PLAYER_YOU).ToUpper();
                    string rival = Game.Localise(LocalisationKeys.HUD_RIVAL_DRIVER_INDICATOR_TITLE).ToUpper();

                    string subjectName = car.IsLocalPlayer ? you : rival;
                    string objectName = car.IsLocalPlayer ? rival : you;

                    bool playSound = false;

                    ClientCar opponent;
                    if (car.IsLocalPlayer)
                    {
                        opponent = Cars.GetRivalCar(0);
                    }
                    else
                    {
                        opponent = Cars.GetLocalPlayerCar(0);
                    }

                    if (opponent == null)
                    {
                        Debug.Log("Skipping overtake commentary, since there are no opponent cars");
                        return;
                    }

                    if (m_oldRaceRanks[opponent.CarIndex] < m_oldRaceRanks[carIdx] && opponent.RaceRank > car.RaceRank)
                    {
                        playSound = true;
                    }
                    else
                    {
                        if (car.IsLocalPlayer)
                        {
                            opponent = Cars.GetRivalCar(1);
                        }
                        else
                        {
                            opponent = Cars.GetLocalPlayerCar(1);
                        }

                        if (m_oldRaceRanks[opponent.CarIndex] < m_oldRaceRanks[carIdx] && opponent.RaceRank > car.RaceRank)
                        {
                            playSound = true;
                        }
                    }

                    if (playSound)
                    {
                        Game.Commentary.PlayCommentary(ECommentId.GreatOvertake, getCommentaryName(car), subjectName, opponent.DriverName, objectName);
                    }
                }
            }
        }

        #endregion

        #region Commentary

        /// <summary>
        /// Throws on a null car. When another car shares the same driver name, a tag is added to
        /// tell them apart: YOU for the player team, the rival title for the rival team, or the
        /// team name otherwise. Without a duplicate, only the abbreviated name is returned.
        /// </summary>
        private string getCommentaryName(ClientCar car)
        {
            if (car == null)
            {
                throw new ArgumentNullException("Tried to get commentary name of null car");
            }

            foreach (ClientCar possibleDupe in Cars)
            {
                if (possibleDupe.CarIndex != car.CarIndex && possibleDupe.DriverName == car.DriverName)
                {
                    if (car.TeamIndex == PlayerTeamIndex)
                    {
                        return $"{car.DriverNameAbbreviated} ({Game.Localise(LocalisationKeys.PLAYER_YOU).ToUpper()})";
                    }
                    else if (car.TeamIndex == RivalTeamIndex)
                    {
                        return $"{car.DriverNameAbbreviated} ({Game.Localise(LocalisationKeys.HUD_RIVAL_DRIVER_INDICATOR_TITLE).ToUpper()})";
                    }
                    else
                    {
                        return $"{car.DriverNameAbbreviated} ({TeamInfo.GetTeamName(car.Team)})";
                    }
                }
            }

            return car.DriverNameAbbreviated;
        }

        #endregion

        #endregion
    }
}
