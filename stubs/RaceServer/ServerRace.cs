// Stand-in for the game's race simulation (the race server's library is not here): a plain race,
// computed from what it is set up with. Cars drive round the track layout at speeds from their
// stats, tyres, wear, driving style, weather and boost; sectors and laps are counted; a pit stop
// changes tyres; qualifying gives lap times; the race ends after its laps and ranks the cars. It
// sends the race messages to the players' clients and obeys their commands.
using System;
using System.Collections.Generic;
using System.Linq;
using QuaroLia;
using QuaroLia.Messages;
using UnityEngineNetStandard;
using Zalnovia.Core.UDP;

public class ServerRace
{
    public const int CountdownSeconds = 5;

    private const float c_PitLaneLength = 150f;
    private const float c_PitRepairSeconds = 3f;
    private const float c_SlowTickSeconds = 0.5f;
    private const float c_WetnessChangePerSecond = 0.01f;
    private const float c_QualifyingAnimTimeout = 60f;
    private const float c_TimeLimitAfterWinner = 90f;
    private const float c_CoolDownSpeedFactor = 0.6f;

    public MatchRunner m_matchRunner;

    /// <summary>
    /// Seconds the race has run since Start, at its speed.
    /// </summary>
    public float m_elapsedRealTime;

    protected readonly F1ServerRaceInitializationObject m_init;
    protected readonly GameRules m_rules;

    private readonly Random m_random = new Random(1);
    private IRaceServerNetworking m_networking;
    private TrackLayout m_layout;
    private Weather m_weather;
    private SimulationInstanceState m_state = SimulationInstanceState.Created;
    private float m_speed = 1f;

    private int m_numPlayerTeams;
    private int m_numRivalTeams;
    private bool[] m_loaded;
    private bool[] m_finishedAnim;
    private bool[] m_readyUp;
    private float[] m_botReadyTime;

    private bool m_qualified;
    private bool m_gridOverridden;
    private float m_raceTime;
    private float m_modeTime;
    private int m_lastCountSent = -1;
    private float m_slowTickTimer;
    private int m_weatherPeriod = -1;
    private float m_wetness;
    private float m_winnerFinishTime = -1f;
    private int m_winner = -1;
    private float m_pitDistance;
    private float m_startingStraight;

    public ServerRace(F1ServerRaceInitializationObject init)
    {
        m_init = init;
        m_rules = init.gameRules ?? new GameRules();
        m_layout = init.layout;
        m_weather = init.weather ?? (init.TrackData != null ? init.TrackData.weather : null) ?? new Weather();
        LapCount = (byte)(init.TrackData != null ? init.TrackData.lapcount : 1);
        m_matchRunner = new MatchRunner(this);
        Mode = RaceMode.None;
    }

    public event Action OnRaceFinished;

    public CarManager<ServerCar> Cars { get; private set; }
    public RaceMode Mode { get; private set; }
    public byte LapCount { get; set; }
    public bool IsEasyRace { get; set; }

    public virtual bool IsFtue
    {
        get { return false; }
    }

    public TrackLayout TrackLayout
    {
        get { return m_layout; }
    }

    /// <summary>
    /// The winning team once the race is over, else -1.
    /// </summary>
    public int Winner
    {
        get { return m_winner; }
    }

    public float RaceTime
    {
        get { return m_raceTime; }
        protected set { m_raceTime = value; }
    }

    /// <summary>
    /// The teams driven by their clients come first.
    /// </summary>
    public bool IsPlayerTeam(int teamIndex)
    {
        return teamIndex >= 0 && teamIndex < m_numPlayerTeams;
    }

    #region Set up

    /// <summary>
    /// Builds the cars: the safety car is car 0, then two per team in team order.
    /// </summary>
    public void Init()
    {
        CarStats[] players = m_init.players ?? new CarStats[0];
        CarStats[] rivals = m_init.botRivals ?? new CarStats[0];
        CarStats[] ai = m_init.aiTeams ?? new CarStats[0];
        m_numPlayerTeams = players.Length;
        m_numRivalTeams = rivals.Length;
        CarStats[] teams = players.Concat(rivals).Concat(ai).ToArray();

        Cars = new CarManager<ServerCar>();
        var safetyCar = new ServerCar(0, -1, 0, ECarType.SafetyCar, teams.Length > 0 ? teams[0] : new CarStats(), m_rules);
        safetyCar.PitState = EPitState.WaitingForServiceCompleted;
        Cars.RegisterCar(safetyCar);
        for (int team = 0; team < teams.Length; team++)
        {
            ECarType type = team < m_numPlayerTeams + m_numRivalTeams ? ECarType.Player : ECarType.Opponent;
            for (int driver = 0; driver < 2; driver++)
            {
                Cars.RegisterCar(new ServerCar(Cars.NumCars, team, driver, type, teams[team], m_rules));
            }
        }
        Cars.SetUpTeams();

        m_loaded = new bool[teams.Length];
        m_finishedAnim = new bool[teams.Length];
        m_readyUp = new bool[teams.Length];
        m_botReadyTime = new float[teams.Length];
        for (int team = 0; team < teams.Length; team++)
        {
            m_botReadyTime[team] = 2f + (float)m_random.NextDouble() * 6f;
        }

        if (m_layout != null)
        {
            OverwriteTrackLayout(m_layout);
        }
    }

    public void ReplaceNetworking(IRaceServerNetworking networking)
    {
        m_networking = networking;
    }

    /// <summary>
    /// The race waits for the track's layout (the client's loaded track, or the race server's).
    /// </summary>
    public void OverwriteTrackLayout(TrackLayout layout)
    {
        m_layout = layout;
        if (m_layout.TrackDistance <= 0f)
        {
            m_layout.Bake();
        }

        int pitPoint = m_layout.TrackPoints.FindIndex(p => p.Type == AITrackPoint.EType.PitStop);
        m_pitDistance = pitPoint < 0 ? 0f : m_layout.GetPointDistance(pitPoint);
        m_startingStraight = 0f;
        while (m_startingStraight < m_layout.TrackDistance && ServerCarController.IsStraight(m_layout, m_startingStraight))
        {
            m_startingStraight += 10f;
        }
        if (Cars != null)
        {
            foreach (ServerCar car in Cars)
            {
                car.Layout = m_layout;
            }
            placeOnGrid();
        }
    }

    /// <summary>
    /// The grid slot (1 is pole) of each car but the safety car, in car order.
    /// </summary>
    public void OverrideGridPositions(int[] gridSlots)
    {
        for (int i = 0; i < gridSlots.Length && i + 1 < Cars.NumCars; i++)
        {
            Cars.GetCar(i + 1).GridSlot = gridSlots[i];
        }
        m_gridOverridden = true;
        placeOnGrid();
    }

    public void SetSpeed(float speed)
    {
        m_speed = Math.Max(0f, speed);
    }

    public SimulationInstanceState GetState()
    {
        return m_state;
    }

    public void SetState(SimulationInstanceState state)
    {
        m_state = state;
    }

    /// <summary>
    /// Starts the race and tells each player's client which race it is in.
    /// </summary>
    public void Start()
    {
        m_state = SimulationInstanceState.Running;
        for (int team = 0; team < m_numPlayerTeams; team++)
        {
            send(team, CreateRaceReady(team));
        }
    }

    /// <summary>
    /// Ends a finished race: the result goes out once more (it may be lost on the way).
    /// </summary>
    public void Stop()
    {
        if (m_winner >= 0)
        {
            sendToPlayers(new RaceFinished((byte)m_winner));
        }
        m_state = SimulationInstanceState.Stopped;
    }

    /// <summary>
    /// Drops the race without a result.
    /// </summary>
    public void Abort()
    {
        Mode = RaceMode.Finish;
        m_state = SimulationInstanceState.Stopped;
    }

    public bool IsRaceOver()
    {
        return Mode == RaceMode.Finish || m_state == SimulationInstanceState.Stopped;
    }

    /// <summary>
    /// RaceReady for a player's team: the rival is the other of the player and rival teams.
    /// </summary>
    public RaceReady CreateRaceReady(int teamIndex)
    {
        int racers = m_numPlayerTeams + m_numRivalTeams;
        string track = m_init.TrackData.trackGuid;
        if (racers < 2)
        {
            return new RaceReady(track, LapCount, teamIndex);
        }

        int rival = teamIndex == 0 ? 1 : 0;
        PlayerMatchmakingData[] data = m_init.PlayerMatchmakingData ?? new PlayerMatchmakingData[0];
        PlayerMatchmakingData rivalData = rival < data.Length ? data[rival] : new PlayerMatchmakingData("", 0, 0, null);
        return new RaceReady(track, LapCount, teamIndex, rival, rivalData);
    }

    #endregion

    #region Modes

    public void ChangeMode(RaceMode mode)
    {
        m_modeTime = 0f;
        m_lastCountSent = -1;
        switch (mode)
        {
            case RaceMode.Qualifying:
                runQualifying();
                sendWeather(0);
                sendTicks(0f);
                for (int team = 0; team < m_numPlayerTeams; team++)
                {
                    send(team, createQualifyingResults(team));
                }
                break;

            case RaceMode.RaceCountDown:
                if (!m_qualified)
                {
                    runQualifying();
                }
                placeOnGrid();
                break;

            case RaceMode.Race:
                if (!m_qualified)
                {
                    runQualifying();
                    placeOnGrid();
                }
                m_raceTime = 0f;
                sendToPlayers(new RaceStarted());
                break;

            case RaceMode.Finish:
                if (Mode != RaceMode.Finish)
                {
                    Mode = mode;
                    finish(leadingTeam());
                }
                return;
        }
        Mode = mode;
    }

    /// <summary>
    /// Gives every car a qualifying lap time without telling the clients.
    /// </summary>
    public void fakeQualifyingResults()
    {
        runQualifying();
        placeOnGrid();
    }

    public void UpdateTick()
    {
        Step(MatchRunner.TickSeconds * m_speed);
    }

    /// <summary>
    /// Runs the race on by dt seconds.
    /// </summary>
    protected void Step(float dt)
    {
        if (m_state != SimulationInstanceState.Running || m_layout == null)
        {
            return;
        }

        if (dt <= 0f)
        {
            return;
        }
        m_elapsedRealTime += dt;
        m_modeTime += dt;

        switch (Mode)
        {
            case RaceMode.None:
            case RaceMode.Ignore:
                // The tutorial's race has no qualifying: the client sets its grid and starts it.
                if (allPlayers(m_loaded) && !IsFtue)
                {
                    ChangeMode(RaceMode.Qualifying);
                }
                break;

            case RaceMode.Qualifying:
                if (allPlayers(m_finishedAnim) || m_modeTime > c_QualifyingAnimTimeout)
                {
                    ChangeMode(RaceMode.QualifyingAnimEnd);
                }
                break;

            case RaceMode.QualifyingAnimEnd:
                updateQualifyingCountdown();
                break;

            case RaceMode.RaceCountDown:
                updateRaceCountdown();
                break;

            case RaceMode.Race:
                updateRace(dt);
                break;
        }
    }

    private void updateQualifyingCountdown()
    {
        float left = m_rules.QualificationEndCountdown - m_modeTime;
        int count = Math.Max(0, (int)Math.Ceiling(left));
        if (count != m_lastCountSent)
        {
            m_lastCountSent = count;
            for (int team = 0; team < m_numPlayerTeams; team++)
            {
                send(team, new QualifyingFinishCountdown((ushort)count, isReady(rivalOf(team))));
            }
        }

        bool allReady = true;
        for (int team = 0; team < m_numPlayerTeams + m_numRivalTeams; team++)
        {
            allReady &= isReady(team);
        }
        if (left <= 0f || allReady)
        {
            ChangeMode(RaceMode.RaceCountDown);
        }
    }

    private void updateRaceCountdown()
    {
        int count = Math.Max(0, CountdownSeconds - (int)Math.Floor(m_modeTime));
        if (count != m_lastCountSent)
        {
            m_lastCountSent = count;
            sendToPlayers(new RaceCountDown((byte)count));
        }
        sendTicks(0f);
        if (count == 0)
        {
            ChangeMode(RaceMode.Race);
        }
    }

    private bool isReady(int team)
    {
        if (team < 0)
        {
            return false;
        }
        return IsPlayerTeam(team) ? m_readyUp[team] : m_modeTime >= m_botReadyTime[team];
    }

    private int rivalOf(int team)
    {
        return m_numPlayerTeams + m_numRivalTeams < 2 ? -1 : (team == 0 ? 1 : 0);
    }

    private bool allPlayers(bool[] flags)
    {
        for (int team = 0; team < m_numPlayerTeams; team++)
        {
            if (!flags[team])
            {
                return false;
            }
        }
        return true;
    }

    #endregion

    #region Commands

    /// <summary>
    /// A command from the client playing a team.
    /// </summary>
    public virtual void HandleClientMessage(int teamIndex, UDPMessageBase message)
    {
        if (!IsPlayerTeam(teamIndex))
        {
            return;
        }

        if (message is QualifyingPlayerLoaded)
        {
            m_loaded[teamIndex] = true;
        }
        else if (message is QualifyingPlayerFinishedAnim)
        {
            m_finishedAnim[teamIndex] = true;
        }
        else if (message is QualifyingPlayerReadyUp)
        {
            m_readyUp[teamIndex] = ((QualifyingPlayerReadyUp)message).Ready;
        }
        else if (message is SetStartingTyres)
        {
            var tyres = (SetStartingTyres)message;
            ServerCar car = Cars.GetCar(teamIndex, tyres.DriverIndex);
            if (car != null && Mode != RaceMode.Race && isRaceTyre(tyres.Tyres))
            {
                car.CurrentTyres = tyres.Tyres;
            }
        }
        else if (message is SetDrivingStyle)
        {
            var style = (SetDrivingStyle)message;
            ServerCar car = Cars.GetCar(teamIndex, style.DriverIndex);
            if (car != null && style.Style != EDrivingStyle.Incident)
            {
                car.DrivingStyle = style.Style;
            }
        }
        else if (message is SetPitState)
        {
            var pit = (SetPitState)message;
            ServerCar car = Cars.GetCar(teamIndex, pit.DriverIndex);
            if (car != null && (pit.Tyres == ETyreType.None || isRaceTyre(pit.Tyres)))
            {
                car.NextPitTyres = pit.Tyres;
                car.PittingThisLap = pit.Tyres != ETyreType.None;
            }
        }
        else if (message is SetBoost)
        {
            var boost = (SetBoost)message;
            ServerCar car = Cars.GetCar(teamIndex, boost.DriverIndex);
            if (car != null && Mode != RaceMode.Race)
            {
                car.Boost = findBoost(teamIndex, boost.BoostId);
            }
        }
        else if (message is ForfeitRace)
        {
            foreach (ServerCar car in Cars.Where(c => c.TeamIndex == teamIndex && !c.FinishedRace))
            {
                car.RetiredState = ERetiredState.RanOutOfTime;
            }
            if (Mode != RaceMode.Finish)
            {
                Mode = RaceMode.Finish;
                updateRanks();
                finish(leadingTeam());
            }
        }
        else if (m_init.AllowDebugCommands && message is DebugMakeThisFinalLap)
        {
            ServerCar leader = Cars.GetCarAtRaceRank(1);
            if (leader != null)
            {
                LapCount = (byte)Math.Max(1, Math.Floor(leader.Distance / m_layout.TrackDistance) + 1);
            }
        }
        else if (m_init.AllowDebugCommands && message is DebugEndMatch)
        {
            if (Mode != RaceMode.Finish)
            {
                Mode = RaceMode.Finish;
                finish(((DebugEndMatch)message).WinnerTeamIndex);
            }
        }
        else if (m_init.AllowDebugCommands && message is DebugCarBreakdown)
        {
            int index = ((DebugCarBreakdown)message).CarIndex;
            if (index > 0 && index < Cars.NumCars)
            {
                Cars.GetCar(index).Breakdown = true;
            }
        }
    }

    private static bool isRaceTyre(ETyreType tyres)
    {
        return tyres == ETyreType.Soft || tyres == ETyreType.Hard || tyres == ETyreType.Inter;
    }

    protected virtual ServerCar.ServerBoost findBoost(int teamIndex, Guid boostId)
    {
        if (boostId == Guid.Empty || m_init.boosts == null || teamIndex >= m_init.boosts.Length || m_init.boosts[teamIndex] == null)
        {
            return null;
        }
        foreach (object boost in m_init.boosts[teamIndex])
        {
            if (boost == null)
            {
                continue;
            }
            var data = new ServerCar.ServerBoost(boost);
            Guid id;
            if (Guid.TryParse(data.Guid, out id) && id == boostId)
            {
                return data;
            }
        }
        return null;
    }

    #endregion

    #region Qualifying and grid

    private void runQualifying()
    {
        WeatherType weather = m_weather.GetWeather(0);
        float wetness = Weather.GetWetness(weather);
        m_wetness = wetness;
        foreach (ServerCar car in Cars.Where(c => !c.IsSafetyCar))
        {
            car.BestQualifyingLapTime = GetQualifyingLapTime(car, car.CurrentTyres, wetness);
        }
        Cars.UpdateQualifyRanks();
        m_qualified = true;
    }

    /// <summary>
    /// A flying lap pushing on fresh tyres.
    /// </summary>
    public float GetQualifyingLapTime(ServerCar car, ETyreType tyres, float wetness)
    {
        float speed = ServerCarController.GetTargetSpeed(car, tyres, EDrivingStyle.Push, 1f, wetness) * aiFactor(car);
        return m_layout.TrackDistance / speed;
    }

    private QualifyingResults createQualifyingResults(int team)
    {
        WeatherType weather = m_weather.GetWeather(0);
        var runs = new List<QualifyingRun>();
        for (int driver = 0; driver < 2; driver++)
        {
            ServerCar car = Cars.GetCar(team, driver);
            foreach (ETyreType tyres in new[] { ETyreType.Soft, ETyreType.Hard, ETyreType.Inter }.Where(t => t != car.CurrentTyres).Take(2))
            {
                runs.Add(new QualifyingRun(tyres, GetQualifyingLapTime(car, tyres, m_wetness)));
            }
        }
        float[] times = Cars.Select(c => c.BestQualifyingLapTime).ToArray();
        return new QualifyingResults(weather, m_weather.GetTemperature(0), times, runs.ToArray());
    }

    private void placeOnGrid()
    {
        if (m_layout == null || m_layout.TrackDistance <= 0f)
        {
            return;
        }

        foreach (ServerCar car in Cars)
        {
            if (car.IsSafetyCar)
            {
                car.Distance = m_pitDistance;
                continue;
            }
            if (!m_gridOverridden)
            {
                car.GridSlot = car.QualifyingRank > 0 ? car.QualifyingRank : car.CarIndex;
            }
            car.Distance = -car.GridSlot * m_layout.GridSpacing;
            car.Line = m_layout.GetGridLine(car.GridSlot);
            car.Speed = 0f;
            car.ElapsedSectors = elapsedSectors(car.Distance);
            car.RaceRank = car.GridSlot;
        }
    }

    #endregion

    #region Race

    private void updateRace(float dt)
    {
        m_raceTime += dt;
        updateWeather(dt);

        foreach (ServerCar car in Cars.Where(c => !c.IsSafetyCar))
        {
            if (!IsPlayerTeam(car.TeamIndex))
            {
                driveAi(car);
            }
            moveCar(car, dt);
        }

        if (m_winnerFinishTime >= 0f && m_raceTime > m_winnerFinishTime + c_TimeLimitAfterWinner)
        {
            foreach (ServerCar car in Cars.Where(c => !c.IsSafetyCar && !c.FinishedRace && !c.Retired))
            {
                car.RetiredState = ERetiredState.RanOutOfTime;
            }
        }

        updateRanks();
        updateDebugState();
        sendTicks(m_raceTime);

        m_slowTickTimer += dt;
        if (m_slowTickTimer >= c_SlowTickSeconds)
        {
            m_slowTickTimer = 0f;
            sendSlowTick();
        }

        if (Cars.Where(c => !c.IsSafetyCar).All(c => c.FinishedRace || c.Retired))
        {
            Mode = RaceMode.Finish;
            finish(leadingTeam());
        }
    }

    private void updateWeather(float dt)
    {
        int period = m_weather.GetPeriod(m_raceTime);
        if (period != m_weatherPeriod)
        {
            sendWeather(period);
        }

        float target = Weather.GetWetness(m_weather.GetWeather(period));
        float step = c_WetnessChangePerSecond * dt;
        m_wetness = m_wetness < target ? Math.Min(target, m_wetness + step) : Math.Max(target, m_wetness - step);
    }

    /// <summary>
    /// The simulation drives the cars no client plays: fresh tyres when worn out or for the
    /// weather, and saving fuel when it would run short.
    /// </summary>
    private void driveAi(ServerCar car)
    {
        if (car.Retired || car.FinishedRace)
        {
            return;
        }

        float lapsLeft = LapCount - car.Distance / m_layout.TrackDistance;
        if (!car.PittingThisLap && car.PitState == EPitState.Racing && lapsLeft > 1f)
        {
            ETyreType wanted = car.CurrentTyres;
            if (m_wetness > 0.5f && car.CurrentTyres != ETyreType.Inter)
            {
                wanted = ETyreType.Inter;
            }
            else if (m_wetness < 0.2f && car.CurrentTyres == ETyreType.Inter)
            {
                wanted = ETyreType.Hard;
            }
            else if (car.TyreCondition < 0.2f)
            {
                wanted = ETyreType.Hard;
            }

            if (wanted != car.CurrentTyres || car.TyreCondition < 0.2f)
            {
                car.NextPitTyres = wanted;
                car.PittingThisLap = true;
            }
        }

        float fuelLaps = car.Fuel * getFuelLoad(car) / m_rules.GetFuelUsedPerLap(EDrivingStyle.Medium);
        car.DrivingStyle = fuelLaps < lapsLeft ? EDrivingStyle.Eco : EDrivingStyle.Medium;
    }

    private void moveCar(ServerCar car, float dt)
    {
        if (car.Retired)
        {
            car.Speed = Math.Max(0f, car.Speed - ServerCarController.Braking * dt);
            car.Distance += car.Speed * dt;
            return;
        }

        float target;
        if (car.PitState == EPitState.WaitingForServiceCompleted)
        {
            car.PitTimeLeft -= dt;
            if (car.PitTimeLeft <= 0f)
            {
                car.CurrentTyres = car.NextPitTyres != ETyreType.None ? car.NextPitTyres : car.CurrentTyres;
                car.NextPitTyres = ETyreType.None;
                car.PittingThisLap = false;
                car.TyreCondition = 1f;
                car.Breakdown = false;
                car.Boost?.TryUse();
                car.PitState = EPitState.Exiting;
            }
            car.Speed = 0f;
            return;
        }

        float lapDistance = wrap(car.Distance);
        float toPit = wrap(m_pitDistance - lapDistance);
        bool racingLaps = car.Distance >= 0f && !car.FinishedRace;
        if (car.PitState == EPitState.Racing && car.PittingThisLap && racingLaps && toPit <= c_PitLaneLength)
        {
            car.PitState = EPitState.Entering;
        }

        if (car.PitState == EPitState.Entering || car.PitState == EPitState.Exiting)
        {
            target = ServerCarController.PitLaneSpeed;
        }
        else
        {
            target = ServerCarController.GetTargetSpeed(car, car.CurrentTyres, car.DrivingStyle, car.TyreCondition, m_wetness) * aiFactor(car);
            if (car.FinishedRace)
            {
                target *= c_CoolDownSpeedFactor;
            }
        }

        float change = target > car.Speed ? ServerCarController.Acceleration : ServerCarController.Braking;
        car.Speed = target > car.Speed ? Math.Min(target, car.Speed + change * dt) : Math.Max(target, car.Speed - change * dt);
        float moved = car.Speed * dt;

        if (car.PitState == EPitState.Entering && moved >= toPit)
        {
            // Stops in the pit box for the service.
            moved = toPit;
            car.Speed = 0f;
            car.PitState = EPitState.WaitingForServiceCompleted;
            car.PitTimeLeft = car.Stats.PitStopTime() + (car.Breakdown ? c_PitRepairSeconds : 0f);
            sendToPlayers(new TyresChangeStart(car.CarIndex, car.NextPitTyres));
        }
        else if (car.PitState == EPitState.Exiting && wrap(lapDistance - m_pitDistance) + moved >= c_PitLaneLength)
        {
            car.PitState = EPitState.Racing;
        }

        car.Distance += moved;
        useFuelAndTyres(car, moved);
        countSectors(car);
    }

    private void useFuelAndTyres(ServerCar car, float moved)
    {
        if (car.Distance <= 0f || car.FinishedRace)
        {
            return;
        }

        float lapsMoved = moved / m_layout.TrackDistance;
        car.Fuel -= m_rules.GetFuelUsedPerLap(car.DrivingStyle) * lapsMoved / getFuelLoad(car);
        if (car.Fuel <= 0f)
        {
            car.Fuel = 0f;
            car.RetiredState = ERetiredState.RanOutOfFuel;
        }

        float driverScale = 1f + m_rules.DriverTyreWearScale.Get(car.Driver.TyreUse);
        float boostScale = 1f + (car.ActiveBoost != null ? car.ActiveBoost.TyreUseModifier : 0f);
        float range = m_rules.GetTyreRangeMeters(car.CurrentTyres, car.DrivingStyle, driverScale, boostScale);
        car.TyreCondition = range > 0f ? Math.Max(0f, car.TyreCondition - moved / range) : 0f;

        bool dryTyresInWet = m_wetness > 0.5f && car.CurrentTyres != ETyreType.Inter;
        car.Skidding = car.TyreCondition < 0.1f || dryTyresInWet;
    }

    /// <summary>
    /// The fuel a car starts with, in laps: the race and the spare its driver and boost allow.
    /// </summary>
    private float getFuelLoad(ServerCar car)
    {
        float driverScale = 1f + m_rules.DriverFuelUseScale.Get(car.Driver.FuelUse);
        float boostScale = 1f + (car.ActiveBoost != null ? car.ActiveBoost.FuelUseModifier : 0f);
        return LapCount + m_rules.GetExtraDriverFuel(driverScale, boostScale);
    }

    private void countSectors(ServerCar car)
    {
        byte elapsed = elapsedSectors(seenDistance(car));
        while (car.ElapsedSectors < elapsed)
        {
            int sector = car.ElapsedSectors % m_layout.NumSectors;
            int lap = car.ElapsedSectors / m_layout.NumSectors;
            car.ElapsedSectors++;
            sendToPlayers(new CarFinishedSector(car.CarIndex, lap, sector, m_raceTime));
        }

        if (!car.FinishedRace && car.Distance >= LapCount * m_layout.TrackDistance)
        {
            car.FinishedRace = true;
            car.FinishTime = m_raceTime;
            if (m_winnerFinishTime < 0f)
            {
                m_winnerFinishTime = m_raceTime;
            }
        }
    }

    /// <summary>
    /// The distance a client reads from the car's tick: where its position lies between the spans,
    /// on the lap the simulation has it on. Right by the line the two can fall either side of it,
    /// and the sectors are counted as the client sees the car.
    /// </summary>
    private float seenDistance(ServerCar car)
    {
        if (car.IsSafetyCar)
        {
            return car.Distance;
        }
        CarTickFast tick = CreateCarTick(car);
        float lapDistance = wrap(car.Distance);
        float seen = m_layout.GetTrackDistanceFromPosition(m_layout.GetPrevSpan(tick.NextSpan, false), tick.NextSpan, new HVector2(tick.WorldPosX, tick.WorldPosY));
        if (seen - lapDistance > m_layout.TrackDistance / 2f)
        {
            seen -= m_layout.TrackDistance;
        }
        else if (lapDistance - seen > m_layout.TrackDistance / 2f)
        {
            seen += m_layout.TrackDistance;
        }
        return car.Distance - lapDistance + seen;
    }

    /// <summary>
    /// Sectors driven, counted so that the grid is the last sector of lap 0 and crossing the line
    /// at lights out starts lap 1; it stops at the end of the race.
    /// </summary>
    private byte elapsedSectors(float distance)
    {
        int lapIndex = (int)Math.Floor(distance / m_layout.TrackDistance);
        int sectors = m_layout.NumSectors * (lapIndex + 1) + m_layout.GetSectorAtDistance(distance);
        return (byte)Math.Max(0, Math.Min(m_layout.NumSectors * (LapCount + 1), sectors));
    }

    /// <summary>
    /// Finished cars in the order they finished, then the running cars by distance, then the
    /// retired ones.
    /// </summary>
    private void updateRanks()
    {
        int rank = 1;
        ServerCar ahead = null;
        foreach (ServerCar car in Cars.Where(c => !c.IsSafetyCar)
                     .OrderBy(c => c.FinishedRace ? 0 : (c.Retired ? 2 : 1))
                     .ThenBy(c => c.FinishedRace ? c.FinishTime : 0f)
                     .ThenByDescending(c => c.Distance))
        {
            car.RaceRank = rank++;
            car.GapTime = ahead == null ? 0f : Math.Max(0f, (ahead.Distance - car.Distance) / Math.Max(car.Speed, 1f));
            ahead = car;
        }
        Cars.UpdateTeamRankings();
    }

    private void updateDebugState()
    {
        List<ServerCar> cars = Cars.Where(c => !c.IsSafetyCar).OrderBy(c => c.Distance).ToList();
        for (int i = 0; i < cars.Count; i++)
        {
            ServerCar car = cars[i];
            ServerCar ahead = i + 1 < cars.Count ? cars[i + 1] : null;
            ServerCar behind = i > 0 ? cars[i - 1] : null;
            car.OnStartingStraight = car.Distance < m_startingStraight;
            car.OnStraight = ServerCarController.IsStraight(m_layout, car.Distance);
            car.Congestion = cars.Count(c => Math.Abs(c.Distance - car.Distance) <= 30f);
            car.Health = car.Breakdown ? 0.5f : 1f;
            car.LineDeviationAIDebug = car.Line - 0.5f;
            car.m_carToOvertake = ahead != null && ahead.Distance - car.Distance <= 15f ? ahead : null;
            car.m_carToBlock = behind != null && car.Distance - behind.Distance <= 15f ? behind : null;
            car.m_slowDownForCar = car.m_carToOvertake != null && car.m_carToOvertake.Distance - car.Distance <= 5f && car.m_carToOvertake.Speed < car.Speed ? car.m_carToOvertake : null;
        }
    }

    private int leadingTeam()
    {
        updateRanks();
        TeamInfo leader = Cars.GetTeamAtRank(1);
        return leader == null ? 0 : leader.Index;
    }

    private void finish(int winner)
    {
        m_winner = winner;
        sendToPlayers(new RaceFinished((byte)winner));
        OnRaceFinished?.Invoke();
    }

    /// <summary>
    /// The easy race and the tutorial slow the simulation's own cars down, the rival too.
    /// </summary>
    private float aiFactor(ServerCar car)
    {
        bool easy = IsEasyRace || IsFtue;
        return easy && !IsPlayerTeam(car.TeamIndex) ? 0.95f : 1f;
    }

    #endregion

    #region Messages

    private void sendTicks(float raceTime)
    {
        var ticks = new CarTickFast[Cars.NumCars];
        foreach (ServerCar car in Cars)
        {
            ticks[car.CarIndex] = CreateCarTick(car);
        }
        sendToPlayers(new RaceTickFast(ticks, raceTime));
    }

    /// <summary>
    /// Where a car is and what it is doing, as a client shows it.
    /// </summary>
    public CarTickFast CreateCarTick(ServerCar car)
    {
        HVector3 position;
        HVector3 direction;
        if (car.IsSafetyCar || car.PitState == EPitState.WaitingForServiceCompleted)
        {
            int pitPoint = m_layout.GetSpanAtDistance(m_pitDistance);
            position = m_layout.GetPitStopPosition(m_layout.TrackPoints[pitPoint]);
            direction = m_layout.GetDirectionAtDistance(m_pitDistance);
        }
        else
        {
            float line = car.PitState == EPitState.Racing ? car.Line : (m_layout.PitGarageOnLeft ? 0.05f : 0.95f);
            position = m_layout.GetPositionAtDistance(car.Distance, line);
            direction = m_layout.GetDirectionAtDistance(car.Distance);
        }

        return new CarTickFast
        {
            index = (byte)car.CarIndex,
            Yaw = (float)Math.Atan2(direction.x, direction.z),
            TyreCondition = (byte)Math.Round(car.TyreCondition * 100f),
            Skidding = car.Skidding,
            NextSpan = (short)m_layout.GetNextSpanAtDistance(car.IsSafetyCar ? m_pitDistance : car.Distance),
            WorldPosX = position.x,
            WorldPosY = position.z,
            VelocityX = direction.x * car.Speed,
            VelocityY = direction.z * car.Speed,
            ElapsedSectors = car.ElapsedSectors,
            CurrentTyres = car.CurrentTyres,
            NextTyres = car.PittingThisLap ? car.NextPitTyres : ETyreType.None,
            DrivingStyle = car.DrivingStyle,
            PitState = car.PitState,
            RetiredState = car.RetiredState,
            ComponentBreakdown = car.Breakdown,
            FinishedRace = car.FinishedRace,
            RaceRank = (byte)car.RaceRank
        };
    }

    private void sendSlowTick()
    {
        var updates = new CarTickSlow[Cars.NumCars];
        foreach (ServerCar car in Cars)
        {
            updates[car.CarIndex] = new CarTickSlow
            {
                Index = (byte)car.CarIndex,
                Fuel = (ushort)Math.Round(car.Fuel * ushort.MaxValue),
                GapTime = car.GapTime
            };
        }
        int period = m_weather.GetPeriod(m_raceTime);
        sendToPlayers(new RaceTickSlow((byte)Math.Round(m_wetness * 100f), m_weather.GetTemperature(period), updates));
    }

    private void sendWeather(int period)
    {
        m_weatherPeriod = period;
        var forecast = new WeatherType[3];
        var temperatures = new byte[3];
        for (int i = 0; i < forecast.Length; i++)
        {
            forecast[i] = m_weather.GetWeather(period + i);
            temperatures[i] = m_weather.GetTemperature(period + i);
        }
        sendToPlayers(new WeatherUpdate(forecast, temperatures, m_weather.GetPeriodEnd(period)));
    }

    private void sendToPlayers(UDPMessageBase message)
    {
        for (int team = 0; team < m_numPlayerTeams; team++)
        {
            send(team, message);
        }
    }

    protected void send(int team, UDPMessageBase message)
    {
        if (m_networking != null)
        {
            m_networking.SendToTeam(team, message);
        }
    }

    #endregion

    private float wrap(float distance)
    {
        float wrapped = distance % m_layout.TrackDistance;
        return wrapped < 0f ? wrapped + m_layout.TrackDistance : wrapped;
    }
}
