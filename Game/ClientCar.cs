/*
 * Mirrors one server-simulated race car on the client: it keeps the car's lap, sector, span, tyre,
 * fuel and pit state from tick messages and places the car model on the 3D track. FastUpdate
 * derives lap and sector from the tick's ElapsedSectors, moves the span window forward and keeps
 * the last two server poses. In individual races Update interpolates between those poses; snaps
 * and qualifying animation write the pose directly. All placement goes through
 * UpdatePositionAndAlignToTrack, which sets a flat pose and then lifts each wheel to track
 * altitude. SetDriver must run before Init, and Init before any tick, because naming, materials
 * and span lookups read the driver card and layout.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

using UnityEngineNetStandard;
using QuaroLia;
using QuaroLia.Helpers;
using QuaroLia.Messages;

public class ClientCar : MonoBehaviour, QuaroLia.ICar
{
    // ICar implementation
    public short PrevSpan { get; private set; } = -1;
    public short NextSpan { get; private set; } = -1;

    [SerializeField] private MeshRenderer m_bodyMesh;
    [SerializeField] private MeshRenderer m_helmetMesh;

    [SerializeField, Header("Liveries")] private CarLivery m_rivalLivery;
    [SerializeField] private CarLivery m_playerLivery;

    [SerializeField] private Transform m_decalsGroup;

    [SerializeField, Header("Wheels")] private MeshRenderer m_wheelsMesh;
    [SerializeField] private MeshRenderer m_noWheelsMesh;
    [SerializeField] private Transform  m_wheelFrontRight;
    [SerializeField] private Transform  m_wheelFrontLeft;
    [SerializeField] private Transform  m_wheelRearRight;
    [SerializeField] private Transform  m_wheelRearLeft;

    private QuaroLia.GameRules m_rules;
    private QuaroLia.TrackLayout m_layout;
    private Transform[] m_wheels;
    private WheelSurface[] m_wheelSurfaces;
    private float m_wheelRoll;
    /// <summary>
    /// Used only by AnimateWheels: a 0.35 radius gives a circumference of about 2.2 track units per
    /// wheel turn.
    /// </summary>
    private float m_wheelRadius = 0.35f;
    private Material m_wheelsMaterial;
    /// <summary>
    /// Shader property IDs are looked up once in Awake so that AnimateWheels does not hash the
    /// property names every frame.
    /// </summary>
    private int m_wheelRotationPropertyID;
    private int m_wheelSteerPropertyID;
    private CarSprite m_carSprites;

    //For calculating gap time
    private float[] m_bestSectorTimes;
    /// <summary>
    /// A flat list of sector times in arrival order, appended by RecordSectorTime alongside the
    /// per-lap table.
    /// </summary>
    protected List<float> m_sectorTimes = new List<float>();
    /// <summary>
    /// One array of NumSectors entries per lap, indexed [lap][sector]; Init creates it empty and
    /// RecordSectorTime grows it on demand. The query methods read each entry as time since the
    /// race start, not as a sector duration.
    /// </summary>
    private List<float[]> m_perLapSectorTimes;

    // Feedback state
    private bool m_hasSeenCriticalFuelWarning = false;

    /// <summary>
    /// If the gap between fast ticks exceeds this value, FastUpdate snaps the car to the server
    /// pose even in individual and qualifying modes, instead of leaving placement to interpolation
    /// or animation.
    /// </summary>
    public float m_maxTimeDeltaToLerp;
    /// <summary>
    /// Both timeouts are set by the OnPlayerSet methods and counted down by FastUpdate; while a
    /// timeout is above zero, the matching OnServerSet call is ignored.
    /// </summary>
    private float m_pitStateRequestTimeout;
    private float m_drivingStyleRequestTimeout;
    /// <summary>
    /// Seconds since DrivingStyle was last assigned, reset by the DrivingStyle setter; the fuel
    /// checks stay silent until it reaches 5.
    /// </summary>
    private float m_drivingStyleTime;
    private int m_raceRank;
    private int m_qualifyingRank;
    private DriverCard m_driver;
    /// <summary>
    /// The Time.time of the last fast tick; Update measures how far to interpolate from this value.
    /// </summary>
    private float m_timeLastFastUpdate;
    private Vector2 m_prevServerPosition;
    private Vector2 m_serverPosition;
    private float m_prevServerYaw;
    private float m_serverYaw;
    private float m_trackVelocity;
    /// <summary>
    /// The span after NextSpan, picked with the pitting flag so that pit-lane routing is followed;
    /// updateTrackOrientation searches it together with PrevSpan and NextSpan.
    /// </summary>
    private short m_nextNextSpan;
    private EDrivingStyle m_drivingStyle;

    public static bool FixSpans = true;

    public Matrix4x4 CarWorldMatrix { get { return gameObject.transform.localToWorldMatrix; } }
    public CarEffects Effects { get; protected set; }

    public int RaceRank {
        get => m_raceRank;
        set => m_raceRank = value;
    }
    public int QualifyingRank {
        get => m_qualifyingRank;
        set {
            // The safety car gets only an error log for a positive rank; the value is still
            // stored.
            if (IsSafetyCar && value > 0) {
                UnityEngine.Debug.LogError($"Setting safety car qualifying rank to {value}");
            }
            m_qualifyingRank = value;
        }
    }

    public int CurrentLap { get; private set; } = 0;

    public int NumQualifyingRuns { get { return m_qualifyingRuns.Count; } }

    public int NumPitStops { get; private set; }

    public bool IsSafetyCar { get; set; }

    public bool IsLocalPlayer { get; set; }
    public bool IsRival { get; set; }
    public bool IsPlayerOrRival { get => IsLocalPlayer || IsRival; }

    public HVector2 Velocity { get; private set; }
    public QuaroLia.BoostRaceData Boost { get; set; }
    /// <summary>
    /// An empty string when no boost is assigned.
    /// </summary>
    public string BoostGuid { get => Boost == null ? string.Empty : Boost.Guid; }
    public bool DoesHaveBoost { get => Boost != null; }

    public int CarIndex { get; private set; }
    public int DriverIndex { get; private set; }
    public int TeamIndex { get; private set; }
    public Team Team { get; private set; }

    public ETyreType CurrentTyres { get; set; }
    public ETyreType NextPitTyres { get; private set; }
    public EDrivingStyle DrivingStyle {
        get {
            return m_drivingStyle;
        }
        // Every assignment, including one from the server, restarts m_drivingStyleTime at zero.
        private set {
            m_drivingStyle = value;
            m_drivingStyleTime = 0f;
        }
    }

    /// <summary>
    /// True only while entering or exiting the pit bay; any other pit state counts as outside.
    /// </summary>
    public bool InPitBay { get => PitState == EPitState.Exiting || PitState == EPitState.Entering; }
    public EPitState PitState { get; private set; }
    public float ElapsedPitTime { get; private set; }
    public float GapTime { get; private set; }
    private List<int> m_tyres  = new List<int>();
    public List<int> RaceTyres { get { return m_tyres; } }
    /// <summary>
    /// Reads the first entry of the tyre history that RaceStarted seeds and PitStop extends; it
    /// returns None before RaceStarted.
    /// </summary>
    public ETyreType StartingTyres {
        get {
            if (m_tyres.Count > 0) { return (ETyreType)m_tyres[0]; }
            return ETyreType.None;
        }
    }

    public int   CurrentSectorInLap    { get; private set; }
    public float TrackDistance         { get; private set; }
    public float LastLapTime           { get; private set; }
    public float BestLapTime           { get; private set; }
    public int   BestLap               { get; private set; }
    public float BestQualifyingLapTime { get; private set; }
    /// <summary>
    /// NextPitTyres is set through the OnPlayer and OnServer pit calls and cleared by SetTyres and
    /// PitStop.
    /// </summary>
    public bool PittingThisLap {
        get {
            return NextPitTyres != ETyreType.None;
        }
    }

    /// <summary>
    /// True when any end point of either the previous or the next span is a pit-lane track point,
    /// so the flag turns on as soon as the car's span touches the pit lane.
    /// </summary>
    public bool InPitLane {
        get {
            if (PrevSpan < 0 || NextSpan < 0)
            {
                return false;
            }

            // Should only be in the pit lane if prevSpan or nextSpan are a pit lane span
            AITrackPoint prevStart = m_layout.TrackPoints[m_layout.GetSpanStartTrackPoint(PrevSpan)];
            AITrackPoint prevEnd = m_layout.TrackPoints[m_layout.GetSpanEndTrackPoint(PrevSpan)];

            AITrackPoint nextStart = m_layout.TrackPoints[m_layout.GetSpanStartTrackPoint(NextSpan)];
            AITrackPoint nextEnd = m_layout.TrackPoints[m_layout.GetSpanEndTrackPoint(NextSpan)];

            return prevStart.IsPitLane || prevEnd.IsPitLane
                || nextStart.IsPitLane || nextEnd.IsPitLane;
        }
    }

    /// <summary>
    /// A finished car is always scored by RaceRank; an unfinished car scores 0 if it is retired and
    /// by RaceRank otherwise.
    /// </summary>
    public int Score {
        get {
            if (FinishedRace)
            {
                return m_rules.GetScoreForRank(RaceRank);
            }
            else
            {
                return (Retired ? 0 : m_rules.GetScoreForRank(RaceRank));
            }
        }
    }

    public bool  DidQualify { get; private set; }

    string m_driverTag3Letter = string.Empty;
    /// <summary>
    /// Takes the three characters after the first space and upper-cases them, caching the result on
    /// first use. A name with no space gives IndexOf -1, so the first three characters are used.
    /// </summary>
    public string DriverName3Letter {
        get {
            if (IsSafetyCar) { return Game.Localise(LocalisationKeys.SAFETY_CAR_NAME); }
            if (m_driverTag3Letter.Length == 0)
            {
                m_driverTag3Letter = m_driver.Name.Substring(m_driver.Name.IndexOf(" ") + 1, 3).ToUpper();
            }
            return m_driverTag3Letter;
        }
    }

    public string DriverNameAbbreviated {
        get {
            if (IsSafetyCar) { return Game.Localise(LocalisationKeys.SAFETY_CAR_NAME); }

            return m_driver.ShortFirstLongLastName;
        }
    }

    public string DriverName {
        get {
            if (IsSafetyCar) { return Game.Localise(LocalisationKeys.SAFETY_CAR_NAME); }
            return m_driver.Name;
        }
    }
    public string DriverGUID { get { return m_driver.GUID; } }
    public string DriverIcon { get { return m_driver.Icon; } }

    public DriverCard Driver { get { return m_driver; } }

    public ECarType Type { get; private set; }

    // Condition of the tyres
    public float TyreCondition { get; set; }

    // Remaining fuel, 0-1
    public float Fuel { get; set; }

    /// <summary>
    /// The magnitude of the last server velocity.
    /// </summary>
    public float Speed   { get { return Velocity.Length(); } }
    public float Steering { get; private set; }

    // True if the car's out of the race
    public bool Retired  { get { return !(RetiredState == ERetiredState.NotRetired); } }

    // True if the car has been removed from the track and is out of the initial incident
    public bool RemovedFromTrack  { get { return RetiredState == ERetiredState.Removed; } }
    // True if the car is stationary on the track
    public bool Crashed { get { return RetiredState == ERetiredState.Crashed; } }

    public ERetiredState RetiredState { get; set; }

    public bool IsBrokenDown {get; set;}

    // True if the car is applying breaks
    public bool IsBraking { get; private set; }
    // True if the car has slid off the track
    public bool Skidding { get; private set; }

    public int NumberOfBreakdowns {get; set;}
    public bool FinishedRace {get; set;}

    public float LapProgress {
        get {
            // Returns 0 until Init has supplied a layout.
            if (m_layout == null) { return 0f; }
            return MathHelpers.Wrap(TrackDistance, m_layout.TrackDistance) / m_layout.TrackDistance;
        }
    }

    /// <summary>
    /// Holds each qualifying run in the order added; GetQualifyingRun indexes it directly.
    /// </summary>
    private List<QualifyingRun> m_qualifyingRuns = new List<QualifyingRun>(5);

    /// <summary>
    /// Reading m_wheelsMesh.material gives this renderer its own material instance, so setting the
    /// wheel angles on it does not turn the wheels of other cars.
    /// </summary>
    private void Awake()
    {
        Effects = GetComponent<CarEffects>();
        SetWheelsVisible(true);

        if (m_wheelsMesh != null) {
            m_wheelsMaterial = m_wheelsMesh.material;
        }
        m_wheelRotationPropertyID = Shader.PropertyToID("_WheelRotationAngle");
        m_wheelSteerPropertyID = Shader.PropertyToID("_WheelSteerAngle");

        // Each car picks its own point on the qualifying lap (50–90% of the way round) and its own
        // sideways swing (±20); animateQualifyingLap uses these so that cars do not move in
        // lockstep.
        m_randomQualifyingPointProgress = UnityEngine.Random.Range(0.5f, 0.9f);
        m_randomQualifyingPointOffset = UnityEngine.Random.Range(-20.0f, 20.0f);
    }

    /// <summary>
    /// Follows List indexing, so an index outside 0..NumQualifyingRuns-1 throws.
    /// </summary>
    public QualifyingRun GetQualifyingRun(int i)
    {
        return m_qualifyingRuns[i];
    }

    /// <summary>
    /// Rejects times for the safety car and during qualifying. The loop adds zero-filled rows until
    /// the lap index exists; for example, lap 3 with two rows adds rows 2 and 3. A sector outside
    /// the row is rethrown as IndexOutOfRangeException naming both indices.
    /// </summary>
    public void RecordSectorTime(float sectorTime, int lap, int sector)
    {
        if (IsSafetyCar)
        {
            UnityEngine.Debug.LogError("Safety car shouldn't be receiving sector times");
            return;
        }
        if (m_isQualifying)
        {
            UnityEngine.Debug.LogError("Shouldn't be receiving sector times during qualifying");
            return;
        }
        // Make sure there are enough sector times for the lap
        while (m_perLapSectorTimes.Count <= lap)
        {
            m_perLapSectorTimes.Add(new float[m_layout.NumSectors]);
        }

        try
        {
            m_perLapSectorTimes[lap][sector] = sectorTime;
        }
        catch (Exception)
        {
            throw new IndexOutOfRangeException($"[{lap}][{sector}] is not a valid index in m_perLapSectorTimes");
        }
        m_sectorTimes.Add(sectorTime);
    }

    /// <summary>
    /// Returns the difference between the sector-0 entries of this lap and the previous lap,
    /// clamped at 0. For example, 183.0 - 95.2 gives 87.8; a row that is not filled yet gives 0
    /// instead of a negative value.
    /// </summary>
    public float GetLapTime(int lap)
    {
        if (lap >= m_perLapSectorTimes.Count || lap < 0)
        {
            return 0;
        }

        float previous = m_perLapSectorTimes[lap-1][0];
        float lapTime = m_perLapSectorTimes[lap][0];
        return HMathf.Max(0, lapTime - previous);
    }

    /// <summary>
    /// Chooses the last sector boundary this car has passed. At sector 0 that is the final sector
    /// of the previous lap; for example, with 3 sectors, lap 4 and sector 0 it uses lap 3, sector
    /// 2. Both cars are read at that same boundary.
    /// </summary>
    public float GetGap(ClientCar otherCar)
    {
        if (otherCar == null) { return 0; }
        int sector;
        int lap;
        if (CurrentSectorInLap == 0)
        {
            sector = m_layout.NumSectors - 1;
            lap = CurrentLap - 1;
        }
        else
        {
            sector = CurrentSectorInLap - 1;
            lap = CurrentLap;
        }

        float thisTime = GetSectorTimeSinceStart(lap, sector);
        float otherTime = otherCar.GetSectorTimeSinceStart(lap, sector);
        // Clamped so that a car ahead of otherCar reports 0 instead of a negative gap.
        float gap = Mathf.Max(0.0f, thisTime - otherTime);
        return gap;
    }

    /// <summary>
    /// Returns the time at which the given sector of the lap began, which is the stored end of the
    /// sector before it. With 3 sectors, (2,0) reads row 1 entry 2 and (2,2) reads row 2 entry 1.
    /// Laps above CurrentLap, negative laps and rows or entries not recorded yet give 0.
    /// </summary>
    public float GetSectorTimeSinceStart(int lap, int sector)
    {
        if (lap <= 0 && sector == 0) { return 0; }
        if (lap > CurrentLap || lap < 0) { return 0; }

        try {
            if (sector == 0)
            {
                return m_perLapSectorTimes[lap - 1][m_layout.NumSectors - 1];
            }
            if (lap >= m_perLapSectorTimes.Count || sector - 1 >= m_perLapSectorTimes[lap].Length)
            {
                return 0;
            }
            return m_perLapSectorTimes[lap][sector - 1];
        }
        catch (ArgumentOutOfRangeException)
        {
            if (Application.isEditor)
            {
                UnityEngine.Debug.LogErrorFormat("Trying to get invalid sector time {0} {1} for car {2}", lap, sector, CarIndex);
            }
            return 0f;
        }
    }

    /// <summary>
    /// A best of 0 counts as unset, so the first row's value replaces it; the loop then keeps the
    /// smaller value. It returns 0 when no rows exist.
    /// </summary>
    public float GetBestSectorTime(int sector)
    {
        float best = 0f;
        foreach (float[] lapTimes in m_perLapSectorTimes)
        {
            if (lapTimes[sector] < best || Mathf.Approximately(best, 0.0f))
            {
                best = lapTimes[sector];
            }
        }

        return best;
    }

    /// <summary>
    /// The sector's duration is its stored time since start minus the previous boundary's; for
    /// sector 0 that boundary is the previous lap's last entry. For example, a row {250, 290, 330}
    /// gives 290 - 250 = 40 for sector 1. The result is clamped to 0 while the entry is unfilled.
    /// </summary>
    public float GetSectorTime(int lap, int sector)
    {
        if (lap == 0 && sector == 0) { return 0; }
        if (lap > CurrentLap || lap < 0) { return 0; }

        try
        {
            float prevSectorTimeSinceStart;
            if (sector == 0)
            {
                prevSectorTimeSinceStart = m_perLapSectorTimes[lap - 1][m_layout.NumSectors - 1];
            }
            else
            {
                prevSectorTimeSinceStart = m_perLapSectorTimes[lap][sector - 1];
            }

            float currentSectorTimeSinceStart = m_perLapSectorTimes[lap][sector];
            return HMathf.Max(0, currentSectorTimeSinceStart - prevSectorTimeSinceStart);
        }
        catch (ArgumentOutOfRangeException)
        {
            if (Application.isEditor)
            {
                UnityEngine.Debug.LogErrorFormat("Trying to get invalid sector time {0} {1} for car {2}", lap, sector, CarIndex);
            }
            return 0f;
        }
    }

    /// <summary>
    /// A BestLapTime of 0 means no lap recorded yet, so the first lap always becomes the best;
    /// BestLap takes CurrentLap at the time of the call.
    /// </summary>
    public void RecordLapTime(float lapTime)
    {
        LastLapTime = lapTime;
        if (LastLapTime < BestLapTime || Mathf.Approximately(BestLapTime, 0.0f))
        {
            BestLapTime = LastLapTime;
            BestLap = CurrentLap;
        }
    }

    /// <summary>
    /// True between StartQualifying and FinishQualifying; RecordSectorTime refuses input while it
    /// is set.
    /// </summary>
    private bool m_isQualifying;

    public void StartQualifying()
    {
        m_isQualifying = true;
        CurrentLap = 0;
        // Starting at the last sector matches Init, so that the first crossing of a sector
        // boundary moves the car into sector 0.
        CurrentSectorInLap = m_layout.NumSectors - 1;
    }

    public void FinishQualifying()
    {
        m_isQualifying = false;
        CurrentLap = 0;
        // Clearing the spans makes the next FastUpdate rebuild PrevSpan from the layout instead of
        // reusing a span from the qualifying lap.
        PrevSpan = -1;
        NextSpan = -1;
    }

    public void SetQualifyingTime(float lapTime)
    {
        // Stores the given time even if an earlier run was faster, and logs a run with the tyres
        // currently fitted.
        BestQualifyingLapTime = lapTime;
        AddQualifyingRun(CurrentTyres, lapTime);
    }

    public void AddQualifyingRun(ETyreType tyres, float lapTime)
    {
        m_qualifyingRuns.Add(new QualifyingRun(tyres, lapTime));
    }

    private void setupWheels()
    {
        // The order front-right, front-left, rear-right, rear-left matters: updateTrackOrientation
        // pairs indices 0/1 as the front axle, 2/3 as the rear axle, 0/2 as the right side and 1/3
        // as the left side.
        m_wheels = new Transform[4] { m_wheelFrontRight, m_wheelFrontLeft, m_wheelRearRight, m_wheelRearLeft };
        m_wheelSurfaces = new WheelSurface[4].Populate(WheelSurface.Tarmac);
    }

    /// <summary>
    /// Replays Init with the stored arguments, so Init must have run once before. Values that Init
    /// does not touch, such as NumPitStops, BestLapTime, the tyre history and the qualifying runs,
    /// carry over.
    /// </summary>
    public void Reset()
    {
        Init(m_rules, m_layout, CarIndex, DriverIndex, TeamIndex, Team, Type);
    }

    /// <summary>
    /// Needs a CarSprite on this object and the CarEffects cached in Awake, and for any car except
    /// the safety car it needs SetDriver to have run first, because the name and livery code read
    /// the driver card.
    /// </summary>
    public void Init(GameRules rules, TrackLayout layout, int carIndex, int driverIndex, int teamIndex, QuaroLia.Team teamEnum, ECarType type)
    {
        m_carSprites = GetComponent<CarSprite>();
        m_rules = rules;
        m_layout = layout;
        CarIndex = carIndex;
        DriverIndex = driverIndex;
        TeamIndex = teamIndex;
        Team = teamEnum;
        Type = type;

        // The car's role flags come only from the car type and the team, so they are recomputed on
        // every Init and Reset.
        IsSafetyCar = type == QuaroLia.ECarType.SafetyCar;
        IsLocalPlayer = teamEnum == QuaroLia.Team.Player;
        IsRival = teamEnum == QuaroLia.Team.Rival;

        setupWheels();

        // Init race state.
        m_perLapSectorTimes = new List<float[]>();
        CurrentLap = 0;
        CurrentSectorInLap = layout.NumSectors - 1;
        CurrentTyres = ETyreType.Medium;
        DrivingStyle = EDrivingStyle.Normal;
        RetiredState = ERetiredState.NotRetired;

        m_hasSeenCriticalFuelWarning = false;
        Fuel = 1.0f;
        TyreCondition = 1.0f;
        IsBrokenDown = false;

        if (IsSafetyCar)
        {
            name = "Safety Car";
        }
        else
        {
            // Builds a GameObject name from car index, team, driver index, driver tag, driver
            // level and car type, which makes cars easy to tell apart in the scene hierarchy.
            name = string.Format("{0}.{1} ({2}) {3} (lv{4}): {5}", CarIndex, Team, DriverIndex, DriverName3Letter, m_driver.Level, Type);
            if (IsLocalPlayer)
            {
                // The body material is taken from the player livery, the rival livery or the
                // palette's team material, in that order of checks.
                m_bodyMesh.sharedMaterial = m_playerLivery.FinalMaterial;
            }
            else if (IsRival)
            {
                m_bodyMesh.sharedMaterial = m_rivalLivery.FinalMaterial;
            }
            else
            {
                m_bodyMesh.sharedMaterial = Game.Palette.TeamMaterial(this);
            }
            if (IsPlayerOrRival)
            {
                // The player and rival use a driver-specific helmet when the palette has one and
                // otherwise fall back to the team helmet that other cars always use.
                Material driverHelmetMaterial = Game.Palette.GetDriverHelmetMaterial(DriverName3Letter);
                if (driverHelmetMaterial != null)
                {
                    m_helmetMesh.sharedMaterial = driverHelmetMaterial;
                }
                else
                {
                    m_helmetMesh.sharedMaterial = Game.Palette.GetTeamHelmetMaterial(Team, DriverIndex);
                }
            }
            else
            {   // Team helmets
                m_helmetMesh.sharedMaterial = Game.Palette.GetTeamHelmetMaterial(Team, DriverIndex);
                if (m_decalsGroup != null)
                {
                    // Enables only the decal children whose name ends with this driver's
                    // three-letter tag, ignoring case, and disables all the others.
                    for (int i = 0; i < m_decalsGroup.childCount; i++)
                    {
                        Transform decalXForm = m_decalsGroup.GetChild(i);
                        decalXForm.gameObject.SetActive(decalXForm.name.EndsWith(DriverName3Letter, StringComparison.OrdinalIgnoreCase));
                    }
                }
            }
        }
        m_carSprites.SetCar(this);

        // Sound Manager
        Effects.Init(this, layout);
    }

    /// <summary>
    /// Adds repair time only for a broken-down car. It is 1 divided by the reliability percentage
    /// scaled to a fraction; for example, a reliability of 80 gives 1 / 0.8 = 1.25. The reliability
    /// comes from the current series' player loadout.
    /// </summary>
    public float GetPitStopRepairTime()
    {
        float repairTime = 0f;
        if (IsBrokenDown)
        {
            TeamLoadout loadout = Game.SeriesList.CurrentSeries.PlayerLoadout;
            float reliability = (float)loadout.Car.TotalReliability() * 0.01f;
            repairTime = (1f / reliability);
        }
        return repairTime;
    }

    /// <summary>
    /// The loadout's base pit time plus any repair time from GetPitStopRepairTime.
    /// </summary>
    public float GetPitStopTime()
    {
        TeamLoadout loadout = Game.SeriesList.CurrentSeries.PlayerLoadout;
        float pitTime = loadout.PitStopTime;
        pitTime += GetPitStopRepairTime();
        return pitTime;
    }

    /// <summary>
    /// Resets the tyre history so that its first entry is the set the car starts the race on.
    /// </summary>
    public void RaceStarted() {
        m_tyres.Clear();
        m_tyres.Add((int)CurrentTyres);
    }

    public void FastUpdate(CarTickFast fastTick, float dt)
    {
        // Stamped first so that Update interpolates from the moment this tick arrived.
        m_timeLastFastUpdate = Time.time;

        m_drivingStyleTime += dt;
        if (InPitBay) {
            ElapsedPitTime += dt;
        }

        if (m_drivingStyleRequestTimeout > 0f) {
            m_drivingStyleRequestTimeout -= dt;
        }
        if (m_pitStateRequestTimeout > 0f) {
            m_pitStateRequestTimeout -= dt;
        }

        // The round down is important here, because several track points are included in the start->finish lap span.
        int numLaps = fastTick.ElapsedSectors / m_layout.NumSectors;

        // A drop in lap count is logged but still applied, so the server's value always wins.
        if (CurrentLap > numLaps)
        {
            UnityEngine.Debug.LogErrorFormat("{0} just went down from lap {1} to {2}", this, CurrentLap, numLaps);
        }

        CurrentLap = numLaps;

        CurrentSectorInLap = fastTick.ElapsedSectors % m_layout.NumSectors;

        RaceRank = fastTick.RaceRank;

        // The span window moves only when the server reports a new next span. With no earlier
        // span, the layout supplies the one before it; otherwise the old next span becomes the
        // previous one, and the span after is chosen with the pitting flag.
        if (fastTick.NextSpan != NextSpan)
        {
            if (NextSpan == -1)
            {
                PrevSpan = (short)m_layout.GetPrevSpan(fastTick.NextSpan, IsSafetyCar);
            }
            else
            {
                PrevSpan = NextSpan;
            }
            NextSpan = fastTick.NextSpan;
            m_nextNextSpan = (short)m_layout.getNextSpan(NextSpan, PittingThisLap);
        }

        m_prevServerYaw = m_serverYaw;
        // The server sends yaw in radians; the pose code works in degrees.
        m_serverYaw = fastTick.Yaw * Mathf.Rad2Deg;

        Skidding = fastTick.Skidding;

        // Tyre condition arrives as a percentage and is kept as a 0–1 fraction.
        TyreCondition = Mathf.Clamp01(fastTick.TyreCondition / 100f);

        // The previous sample is kept so that Update has two poses to interpolate between.
        m_prevServerPosition = m_serverPosition;
        m_serverPosition = new Vector2(fastTick.WorldPosX, fastTick.WorldPosY);
        Velocity = new HVector2(fastTick.VelocityX, fastTick.VelocityY);

        // TrackDistance is frozen once the car retires. Otherwise it is the distance within the
        // lap plus (CurrentLap - 1) full laps; for example, lap 2 on a 5000 track at 1200 into the
        // lap gives 6200.
        if (!Retired)
        {
            float trackDistanceFromPosition = m_layout.GetTrackDistanceFromPosition((int)PrevSpan, (int)NextSpan, m_serverPosition.Convert());
            float distanceAccountingForLaps = (CurrentLap - 1) * m_layout.TrackDistance;
            TrackDistance = distanceAccountingForLaps + trackDistanceFromPosition;
        }

        bool isIndividuallyControlled = Game.RaceMode == RaceMode.Individual || Game.RaceMode == RaceMode.Qualifying;
        bool isMaxTimeDeltaExceeded = dt > m_maxTimeDeltaToLerp;

        // In team modes the car snaps to each tick. In individual and qualifying modes it snaps
        // only after a long gap, leaving Update or animateQualifyingLap to place it the rest of
        // the time.
        if (!isIndividuallyControlled || isMaxTimeDeltaExceeded)
        {
            UpdatePositionAndAlignToTrack(m_serverPosition, m_serverYaw);
        }

        if (Game.RaceMode == RaceMode.Individual && !IsSafetyCar)
        {
            UpdateDriverFeedback();
        }
    }

    public void SlowUpdate(CarTickSlow tickUpdate)
    {
        // Fuel arrives as a ushort fraction of a full tank; for example, 32768 gives about 0.5.
        Fuel = Mathf.Clamp01(tickUpdate.Fuel / ((float)ushort.MaxValue));

        GapTime = tickUpdate.GapTime;
    }

    private Vector2 Vector3dTo2d(Vector3 vec)
    {
        return new Vector2(vec.x, vec.z);
    }

    private Vector3 Vector2dTo3d(Vector2 vec)
    {
        return new Vector3(vec.x, 0.0f, vec.y);
    }

    public float GetFuelUsedPerLap(EDrivingStyle drivingStyle) => Game.Race.Rules.GetFuelUsedPerLap(drivingStyle);
    public float FuelUsedPerLap { get => GetFuelUsedPerLap(DrivingStyle); }
    /// <summary>
    /// Each scale is 1 plus a modifier, so a zero modifier leaves the rule's value unchanged; the
    /// boost modifiers apply only while the boost is active.
    /// </summary>
    private float getDriverFuelScale() => 1f + m_rules.DriverFuelUseScale.Get(m_driver.FuelUse);
    private float getDriverTyreWearScale() => 1f + m_rules.DriverTyreWearScale.Get(m_driver.TyreUse);
    private float getBoostFuelScale() => 1f + ((Boost == null || !Boost.IsActive) ? 0f : Boost.FuelUseModifier);
    private float getBoostTyreWearScale() => 1f + ((Boost == null || !Boost.IsActive) ? 0f : Boost.TyreUseModifier);
    /// <summary>
    /// The starting load is the race's lap count plus extra fuel that the rules derive from the
    /// driver and boost scales, in the same units as GetFuelUsedPerLap.
    /// </summary>
    public float GetFuelAtStartOfRace() => Game.Race.LapCount + Game.Race.Rules.GetExtraDriverFuel(getDriverFuelScale(), getBoostFuelScale());
    /// <summary>
    /// Converts the fuel left into distance. For example, Fuel 0.5 with a starting load of 22 and
    /// 1.1 per lap gives 10 laps, or 50000 on a 5000 track.
    /// </summary>
    public float GetRemainingFuelAsDistance(EDrivingStyle drivingStyle) => Fuel * GetFuelAtStartOfRace() / GetFuelUsedPerLap(drivingStyle) * m_layout.TrackDistance;
    public float GetRemainingFuelAsLaps(EDrivingStyle drivingStyle) => Fuel * GetFuelAtStartOfRace() / GetFuelUsedPerLap(drivingStyle);

    public int GetRemainingTyreDistance(EDrivingStyle drivingStyle, ETyreType tyreType)
    {
        // The full range for these tyres and this style, scaled by the condition left and rounded;
        // for example, a 20000 range at 0.3 condition gives 6000.
        return Mathf.RoundToInt(GetTyreRangeMeters(tyreType, drivingStyle) * TyreCondition);
    }

    public int RemainingTyreDistance { get => GetRemainingTyreDistance(DrivingStyle, CurrentTyres); }
    public float FullRaceDistance { get => m_layout.TrackDistance * Game.Race.LapCount; }
    public float LapsRemaining { get => (FullRaceDistance - TrackDistance) / m_layout.TrackDistance; }
    public int RemainingRaceDistance { get => Mathf.RoundToInt(FullRaceDistance - TrackDistance); }
    /// <summary>
    /// True once less than one lap length of race distance remains.
    /// </summary>
    public bool IsOnLastLap { get => RemainingRaceDistance < m_layout.TrackDistance; }

    /// <summary>
    /// Runs on every fast tick in individual mode but acts only for the local player while the car
    /// is racing on track with no safety car out and outside the pit lane.
    /// </summary>
    public void UpdateDriverFeedback()
    {
        if (!IsLocalPlayer || Retired || FinishedRace || Game.Race.IsSafetyCarOnTrack || InPitLane)
        {
            return;
        }

        // The critical warning plays once and also sends a command switching the driver to
        // Conservative.
        if (!m_hasSeenCriticalFuelWarning && IsFuelCriticallyLow())
        {
            Game.Commentary.PlayFeedback(EFeedbackId.DriverFuelCriticallyLow, DriverIndex);
            Game.Race.CmdSetDrivingStyle(DriverIndex, EDrivingStyle.Conservative);
            m_hasSeenCriticalFuelWarning = true;
        }
        if (!m_hasSeenCriticalFuelWarning && HasTooLittleFuel())
        {
            Game.Commentary.PlayFeedback(EFeedbackId.DriverFuelTooLittle, DriverIndex);
        }
        if (HasTooMuchFuel())
        {
            Game.Commentary.PlayFeedback(EFeedbackId.DriverFuelTooMuch, DriverIndex);
        }
        // The tyre messages are skipped on the last lap, when a stop would no longer pay off.
        if (NeedsToChangeToWetTyres() && !IsOnLastLap)
        {
            Game.Commentary.PlayFeedback(EFeedbackId.DriverNeedsWetTyres, DriverIndex);
        }
        if (TyresAreTooLow() && !IsOnLastLap)
        {
            Game.Commentary.PlayFeedback(EFeedbackId.DriverTyresTooMuchWear, DriverIndex);
        }
    }

    /// <summary>
    /// False if wets are already fitted or requested. Otherwise it is true while it rains, or when
    /// the next weather is not dry and the change arrives within one best qualifying lap time.
    /// </summary>
    public bool NeedsToChangeToWetTyres()
    {
        if (CurrentTyres == ETyreType.Wet || NextPitTyres == ETyreType.Wet)
        {
            return false;
        }

        if (Game.Race.IsRaining)
        {
            return true; 
        }

        WeatherType weather = Game.Race.GetWeather(1); // predicted weather
        if (weather.IsDry())
        {
            return false;
        }
        
        return Game.Race.TimeToNextWeather < BestQualifyingLapTime;
    }

    public bool TyresAreTooLow()
    {
        // Also requires the Game singleton to exist and no stop to be planned this lap; the
        // threshold comes from the commentary settings.
        return ZalnoviaSingleton<Game>.Exists && !PittingThisLap && TyreCondition <= Game.Commentary.TyreFeedbackThreshold;
    }

    /// <summary>
    /// Too much fuel means that even Aggressive consumption would leave more than a fifth of a lap
    /// spare, or that a Conservative driver could switch to Normal and still keep that spare. For
    /// example, a 5000 track gives a cushion of 1000.
    /// </summary>
    public bool HasTooMuchFuel()
    {
        if (Retired || FinishedRace || Game.Race.IsSafetyCarOnTrack)
        {
            return false;
        }
        if (DrivingStyle == EDrivingStyle.Aggressive)
        {
            return false;
        }

        // Note: If the driver has just had their style changed due to player feedback or a press conference,
        // then dont emit fuel feedback for a - FB that wasnt just prompted by the player changing their driving style.
        // E.g. Commenting that you now have too much fuel, when you just changed your driving style to conserve fuel.
        if (m_drivingStyleTime < 5f)
        {
            return false;
        }

        // No fuel judgement is made on lap 0, before a full lap has been completed.
        if (CurrentLap == 0)
        {
            return false;
        }
        float toConserve = GetRemainingFuelAsDistance(EDrivingStyle.Aggressive);
        float toNormal = GetRemainingFuelAsDistance(EDrivingStyle.Normal);

        float cushion = m_layout.TrackDistance * 0.2f;
        if (toConserve >= RemainingRaceDistance + cushion)
        {
            return true;
        }
        if (DrivingStyle == EDrivingStyle.Conservative && toNormal >= RemainingRaceDistance + cushion)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Critical means that even Conservative consumption reaches no further than half a lap past
    /// the finish.
    /// </summary>
    public bool IsFuelCriticallyLow()
    {
        if (Retired || FinishedRace)
        {
            return false;
        }

        // Note: If the driver has just had their style changed due to player feedback or a press conference,
        // then dont emit fuel feedback for a - FB that wasnt just prompted by the player changing their driving style.
        // E.g. Commenting that you now have too much fuel, when you just changed your driving style to conserve fuel.
        if (m_drivingStyleTime < 5f)
        {
            return false;
        }

        if (CurrentLap == 0)
        {
            return false;
        }
        float toConserve = GetRemainingFuelAsDistance(EDrivingStyle.Conservative);

        float buffer = m_layout.TrackDistance * 0.5f;
        return toConserve <= RemainingRaceDistance + buffer;
    }

    /// <summary>
    /// Uses a margin of a whole lap, so it fires before IsFuelCriticallyLow. For example, with
    /// 20000 left on a 5000 track, "too little" starts at 25000 of range and "critical" at 22500.
    /// </summary>
    public bool HasTooLittleFuel()
    {
        if (Retired || FinishedRace || Game.Race.IsSafetyCarOnTrack)
        {
            return false;
        }
        if (DrivingStyle == EDrivingStyle.Conservative)
        {
            return false;
        }

        // Note: If the driver has just had their style changed due to player feedback or a press conference,
        // then dont emit fuel feedback for a - FB that wasnt just prompted by the player changing their driving style.
        // E.g. Commenting that you now have too little fuel, when you just changed your driving style to push.
        if (m_drivingStyleTime < 5f)
        {
            return false;
        }

        if (CurrentLap == 0)
        {
            return false;
        }

        float toConserve = GetRemainingFuelAsDistance(EDrivingStyle.Conservative);

        float buffer = m_layout.TrackDistance * 1.0f;
        return toConserve <= RemainingRaceDistance + buffer;
    }

    /// <summary>
    /// Sets the distance as a fraction of one lap; for example, 0.25 on a 5000 track gives 1250.
    /// </summary>
    public void SetTrackDistanceNormalised(float normalised)
    {
        TrackDistance =  normalised * m_layout.TrackDistance;
    }

    /// <summary>
    /// The qualifying lap is animated in LateUpdate, and only for the player and rival once they
    /// have at least one qualifying run.
    /// </summary>
    private void LateUpdate()
    {
        bool inQualifying = Game.RaceMode == RaceMode.Qualifying;
        bool hasQualifyingRuns = NumQualifyingRuns > 0;
        
        if (IsPlayerOrRival)
        {
            bool shouldAnimateQualifyingLap = inQualifying && hasQualifyingRuns;
            if (shouldAnimateQualifyingLap)
            {
                animateQualifyingLap();
            }
        }
    }

    private void Update()
    {
        // Interpolation runs only in individual races; other modes rely on the snapping in
        // FastUpdate.
        if (Game.RaceMode != RaceMode.Individual) return;

        float dt = Time.time - m_timeLastFastUpdate;
        // t reaches 1 once 0.033 seconds have passed since the tick, so 0.0165 seconds gives t =
        // 0.5. LerpUnclamped carries on past the last pose if the next tick is late.
        float t = dt / 0.033f;

        var position = Vector2.LerpUnclamped(m_prevServerPosition, m_serverPosition, t);
        var eulerYaw = Mathf.LerpAngle(m_prevServerYaw, m_serverYaw, t);

        UpdatePositionAndAlignToTrack(position, eulerYaw);
    }

    /// <summary>
    /// These defaults are replaced by random values in Awake.
    /// </summary>
    float m_randomQualifyingPointProgress = 0.8f;
    float m_randomQualifyingPointOffset = 10f;

    private void animateQualifyingLap()
    {
        // The sideways line offset grows with CarIndex: index 1 gives 0.15 and index 2 gives 0.40.
        float spawnDistanceBetweenPlayers = 0.15f + ((CarIndex - 1) * 0.25f);
        HVector3 position;
        HQuaternion rotation;

        // Holds cars back by 2 × QualifyingRank, growing over the lap; for example, rank 3 halfway
        // round is 3 behind.
        float positionStartOffset = 2.0f * QualifyingRank * Mathf.Clamp01(TrackDistance / m_layout.TrackDistance);

        float lapProgress = (TrackDistance - positionStartOffset) / m_layout.TrackDistance;
        float clampedLapProgress = Mathf.Clamp01(lapProgress);
        float lerpTime;
        // lerpTime rises from 0 to 1 up to the random point and falls back to 0 at the lap's end.
        // SmoothStep eases it, and it is scaled by the random offset and added to progress as a
        // fraction of the lap. For example, with the point at 0.8 and progress 0.4: 0.5, eased
        // 0.5, ×10 gives 5.
        if (clampedLapProgress < m_randomQualifyingPointProgress)
        {
            lerpTime = clampedLapProgress / m_randomQualifyingPointProgress;
        }
        else
        {
            lerpTime = (1f - clampedLapProgress) / (1f - m_randomQualifyingPointProgress);
        }
        lerpTime = Mathf.SmoothStep(0.0f, 1.0f, lerpTime) * m_randomQualifyingPointOffset;
        lapProgress += lerpTime / m_layout.TrackDistance;

        m_layout.GetWorldCoordinatesFromLapProgressAndLine(lapProgress, spawnDistanceBetweenPlayers, out position, out rotation);

        // Keeps the stored server pose equal to the animated pose so that a later switch to
        // interpolation starts from where the car is shown.
        m_serverPosition = Vector3dTo2d(position.Convert());
        m_serverYaw = rotation.y;
        transform.SetPositionAndRotation(position.Convert(), rotation.Convert());

        // Once set, DidQualify is not cleared by this class.
        if (lapProgress >= 1f)
        {
            DidQualify = true;
        }
    }

    /// <summary>
    /// For example, 50 speed over 0.02 seconds covers 1 unit, which is 1 / 2.2 ≈ 0.45 turns, or
    /// about 164°. The roll angle accumulates negatively and is sent to the shader in radians, with
    /// the steering negated.
    /// </summary>
    public void AnimateWheels(float dt)
    {
        if (m_wheelsMaterial == null) { return; }

        // Roughly - total rotation per second is RotationScale * 360.
        float wheelCircumference = 2f * Mathf.PI * m_wheelRadius;
        float distanceTravelled = Speed * dt / wheelCircumference;
        float angleTravelled = distanceTravelled * 360f;

        m_wheelRoll -= angleTravelled;

        m_wheelsMaterial.SetFloat(m_wheelRotationPropertyID, m_wheelRoll * Mathf.Deg2Rad);
        m_wheelsMaterial.SetFloat(m_wheelSteerPropertyID, -Steering);
    }

    /// <summary>
    /// Placement takes two steps: set a flat pose to find where the wheels are, then lift and tilt
    /// the body to the track under them.
    /// </summary>
    public void UpdatePositionAndAlignToTrack(Vector2 pos, float yaw)
    {
        if (transform == null) { return; }

        Vector3[] wheelPositions = bodgePositionIn2DToGetWheelPositions(pos, yaw);
        updateTrackOrientation(wheelPositions);
    }

    /// <summary>
    /// A flat pose at height 0 is set first so that the child wheel transforms report the world
    /// positions of the car's corners.
    /// </summary>
    private Vector3[] bodgePositionIn2DToGetWheelPositions(Vector2 pos, float yaw)
    {
        // We know the height, track and position of course as determined by the server, but we need to determine the alt of each corner of the car, and extrapolate.
        // The wheel positions on the track come out pretty good, but it's hard to determine the center of mass, and therefore the ride altitude.
        transform.SetPositionAndRotation(Vector2dTo3d(pos), Quaternion.Euler(0f, yaw, 0f));

        Vector3[] wheelPositions = new Vector3[m_wheels.Length];
        for (int i = 0; i < m_wheels.Length; i++)
        {
            wheelPositions[i] = m_wheels[i].position;
        }
        return wheelPositions;
    }

    /// <summary>
    /// For each wheel it interpolates between the altitudes of the two nearest span centres among
    /// the previous, next and following spans, and raises the wheel by that altitude. The average
    /// of the four altitudes becomes the body height.
    /// </summary>
    private void updateTrackOrientation(Vector3[] wheelPositions)
    {
        Vector3 normal, forward;

        float altSum = 0f;
        for (int i = 0; i < 4; ++i)
        {
            HVector2 corner = MathHelpers.Vector3dTo2d(wheelPositions[i].Convert());

            int prevSpan, nextSpan;
            float prevFactor;
            m_layout.PickClosestSpansFromWorldPos(corner, PrevSpan, NextSpan, m_nextNextSpan, out prevSpan, out nextSpan, out prevFactor);

            float prevSlope = m_layout.GetAltitudeAtCenterOfSpan(prevSpan);
            float nextSlope = m_layout.GetAltitudeAtCenterOfSpan(nextSpan);
            float carCenterTrackAlt = Mathf.Lerp(prevSlope, nextSlope, prevFactor);

            wheelPositions[i] += new Vector3(0f, carCenterTrackAlt, 0f);
            altSum += carCenterTrackAlt;
        }
        altSum *= 0.25f; // Average
        // The vector named right runs from the rear-axle midpoint to the front-axle midpoint and
        // is used as forward; heading runs from the left side to the right side. Their cross
        // product is the surface normal, which points straight up for a level car.
        Vector3 right = Vector3.Lerp(wheelPositions[0], wheelPositions[1], 0.5f) - Vector3.Lerp(wheelPositions[2], wheelPositions[3], 0.5f);

        Vector3 heading = Vector3.Lerp(wheelPositions[0], wheelPositions[2], 0.5f) - Vector3.Lerp(wheelPositions[1], wheelPositions[3], 0.5f);
        normal = Vector3.Cross(right, heading);
        normal.Normalize();
        forward = right.normalized;

        Vector3 updatedPosition;

        // Just sticks 'em on the track, it's just a nice obvious way of placing em in 3d space to visualise 2d coords.
        updatedPosition = new Vector3(transform.position.x, altSum, transform.position.z);

        Quaternion quaternion = Quaternion.LookRotation(forward, normal);
        transform.SetPositionAndRotation(updatedPosition, quaternion);
    }

    private void updateWheelSurfaces(int span, AITrackWetness wetness)
    {
        QuaroLia.Span trackSpan = m_layout.GetSpan(span);
        Plane2d innerKerbLeft;
        Plane2d innerKerbLeftOutlap;
        Plane2d outerKerbLeft;
        Plane2d outerKerbLeftOutlap;

        trackSpan.GetKerbLeft(out innerKerbLeft, out innerKerbLeftOutlap,
                              out outerKerbLeft, out outerKerbLeftOutlap,
                              m_layout);

        Plane2d innerKerbRight;
        Plane2d innerKerbRightOutlap;
        Plane2d outerKerbRight;
        Plane2d outerKerbRightOutlap;

        trackSpan.GetKerbRight(out innerKerbRight, out innerKerbRightOutlap,
                               out outerKerbRight, out outerKerbRightOutlap,
                               m_layout);

        Vector3[] wheelPositions = new Vector3[4];
        for (int i = 0; i < 4; ++i)
        {
            wheelPositions[i] = m_wheels[i].position;
            HVector2 wheelSurface2d = MathHelpers.Vector3dTo2d(wheelPositions[i].Convert());
            WheelSurface wheelSurface = WheelSurface.Off;
            if (innerKerbLeft.PointDistance(wheelSurface2d) > 0.0f)
            {
                //On track
                if (innerKerbRight.PointDistance(wheelSurface2d) > 0.0f)
                {
                    //Inside right kerb
                    wheelSurface = WheelSurface.Tarmac;
                }
                else if (innerKerbRightOutlap.PointDistance(wheelSurface2d) > 0.0f)
                {
                    //Inside right kerb outlap
                    wheelSurface = WheelSurface.Tarmac;
                }
                else if (outerKerbRight.PointDistance(wheelSurface2d) > 0.0f)
                {
                    //Between right kerbs
                    wheelSurface = WheelSurface.Tarmac;
                }
                else if (outerKerbRightOutlap.PointDistance(wheelSurface2d) > 0.0f)
                {
                    //Outside right kerb
                    wheelSurface = WheelSurface.Kerb;
                }
            }
            else if (innerKerbLeftOutlap.PointDistance(wheelSurface2d) > 0.0f)
            {
                // Inside left kerb outlap
                wheelSurface = WheelSurface.Tarmac;
            }
            else if (outerKerbLeft.PointDistance(wheelSurface2d) > 0.0f)
            {
                // Between left kerbs inside outlap
                wheelSurface = WheelSurface.Tarmac;
            }
            else if (outerKerbLeftOutlap.PointDistance(wheelSurface2d) > 0.0f)
            {
                // Outside kerb outlap
                wheelSurface = WheelSurface.Kerb;
            }
            m_wheelSurfaces[i] = wheelSurface;
        }

        for (int i = 0; i < m_wheelSurfaces.Length; ++i)
        {
            if (m_wheelSurfaces[i] == WheelSurface.Tarmac)
            {
                //Only change on tarmac surfaces
                if (wetness == AITrackWetness.Wet )
                {
                    m_wheelSurfaces[i] = WheelSurface.WetTarmac;
                }
                else if (wetness == AITrackWetness.DampPatches )
                {
                    m_wheelSurfaces[i] = WheelSurface.DampTarmac;
                }
            }
        }
    }

    public void SetDriver(DriverCard driverCard)
    {
        // Must be called before Init; Init reads this card for the name, helmet and decals.
        m_driver = driverCard;
    }

    public Vector3 GetCameraFollowPos()
    {
        return transform.position;
    }

    /// <summary>
    /// Fits fresh tyres without counting a pit stop or adding to the tyre history, unlike PitStop.
    /// </summary>
    public void SetTyres(ETyreType tyreType)
    {
        CurrentTyres = tyreType;
        NextPitTyres = ETyreType.None;
        TyreCondition = 1.0f;
    }

    /// <summary>
    /// Counts the stop, appends the new tyres to the history and asks any assigned boost to use
    /// itself.
    /// </summary>
    public void PitStop(ETyreType tyreType)
    {
        CurrentTyres = tyreType;
        NextPitTyres = ETyreType.None;
        TyreCondition = 1.0f;
        NumPitStops++;
        m_tyres.Add((int)CurrentTyres);

        if (Boost != null)
        {
            Boost.TryUse();
        }
    }

    public void SetWheelsVisible(bool visible)
    {
        // Toggles between the wheeled mesh and the wheel-less mesh, so that exactly one of them
        // shows when both are assigned.
        if (m_wheelsMesh != null)
        {
            m_wheelsMesh.enabled = visible;
        }

        if (m_noWheelsMesh != null)
        {
            m_noWheelsMesh.enabled = !visible;
        }
    }

    /// <summary>
    /// The player's choice applies at once and starts a timeout, so that a server update still
    /// carrying the old value cannot undo it before the request has been handled.
    /// </summary>
    public void OnPlayerSetPitState(ETyreType nextTyres)
    {
        NextPitTyres = nextTyres;
        m_pitStateRequestTimeout = Game.Race.ConnectionRetryTimeoutTime;
    }

    public void OnPlayerSetDrivingStyle(EDrivingStyle drivingStyle)
    {
        DrivingStyle = drivingStyle;
        m_drivingStyleRequestTimeout = Game.Race.ConnectionRetryTimeoutTime;
    }

    public void OnServerSetPitState(ETyreType nextTyres)
    {
        if (m_pitStateRequestTimeout <= 0f)
        {
            NextPitTyres = nextTyres;
        }
    }

    public void OnServerSetDrivingStyle(EDrivingStyle drivingStyle)
    {
        if (m_drivingStyleRequestTimeout <= 0f)
        {
            DrivingStyle = drivingStyle;
        }
    }

    public void OnPitStateChanged(EPitState pitState)
    {
        // ElapsedPitTime resets only when the car enters the pit bay from outside, so moving from
        // Entering to Exiting keeps counting.
        bool wasInPit = InPitBay;
        bool nowInPit = pitState == EPitState.Exiting || pitState == EPitState.Entering;

        if (!wasInPit && nowInPit)
        {
            Debug.Log("Resetting pit time");
            ElapsedPitTime = 0.0f;
        }

        PitState = pitState;
    }

    public bool IsVisible {
        get {
            // The safety car's visibility follows the race's safety-car flag; other cars are
            // visible when their body or sprite renderer is.
            if (IsSafetyCar)
            {
                return Game.Race.IsSafetyCarOnTrack;
            }
            return m_bodyMesh.isVisible || m_carSprites.isVisible;
        }
    }

    public string RaceRankString {
        get {
            string[] rankStrings = { "", "1st", "2nd", "3rd", "4th", "5th", "6th", "7th", "8th", "9th", "10th", "11th", "12th", "13th", "14th", "15th", "16th", "17th", "18th", "19th", "20th", "21st", "22nd", "23rd", "24th", "25th", "26th", "27th", "28th", "29th", "30th", "31st", "32nd", "33rd", "34th" };
            // Index 0 is empty, so ranks start at 1; for example, rank 21 gives "21st".
            return rankStrings[RaceRank];
        }
    }

    public float GetTyreRangeMeters(ETyreType tyreType, EDrivingStyle drivingStyle)
    {
        // The rules combine the base tyre range with the driver's tyre-wear scale and any active
        // boost scale.
        return m_rules.GetTyreRangeMeters(tyreType, drivingStyle, getDriverTyreWearScale(), getBoostTyreWearScale());
    }
}
