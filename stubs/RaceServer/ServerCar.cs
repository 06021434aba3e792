// Stand-in for the game's race simulation (the race server's library is not here): one car as the
// simulation runs it.
using System;
using Newtonsoft.Json.Linq;
using UnityEngineNetStandard;

namespace QuaroLia
{
    public class ServerCar : ICar
    {
        /// <summary>
        /// A boost fitted to a car: the game's BoostRaceData, read by its member names, and how many
        /// of it the race has used. As on the client, each pit stop uses the next one the team
        /// holds, and its modifiers apply while a use is running.
        /// </summary>
        public class ServerBoost
        {
            public readonly string Guid;
            public readonly float SpeedModifier;
            public readonly float GripModifier;
            public readonly float WetnessModifier;
            public readonly float TyreUseModifier;
            public readonly float FuelUseModifier;
            public readonly float OvertakeModifier;
            public int Used;
            public int Owned;

            public bool IsActive { get; private set; }

            public ServerBoost(object boostRaceData)
            {
                JObject data = JObject.FromObject(boostRaceData);
                Guid = (string)data["Guid"];
                SpeedModifier = read(data, "SpeedModifier");
                GripModifier = read(data, "GripModifier");
                WetnessModifier = read(data, "WetnessModifier");
                TyreUseModifier = read(data, "TyreUseModifier");
                FuelUseModifier = read(data, "FuelUseModifier");
                OvertakeModifier = read(data, "OvertakeModifier");
                Owned = (int)read(data, "Owned");
            }

            /// <summary>
            /// Uses one more boost if any is left; with none left the boost stops applying.
            /// </summary>
            public void TryUse()
            {
                IsActive = Used < Owned;
                if (IsActive)
                {
                    Used++;
                }
            }

            private static float read(JObject data, string name)
            {
                JToken value = data[name];
                return value == null || value.Type == JTokenType.Null ? 0f : (float)value;
            }
        }

        private readonly GameRules m_rules;

        public ServerCar(int carIndex, int teamIndex, int driverIndex, ECarType type, CarStats stats, GameRules rules)
        {
            CarIndex = carIndex;
            TeamIndex = teamIndex;
            DriverIndex = driverIndex;
            Type = type;
            Stats = stats;
            m_rules = rules;
            CurrentTyres = ETyreType.Soft;
            DrivingStyle = EDrivingStyle.Medium;
            Fuel = 1f;
            TyreCondition = 1f;
        }

        public int CarIndex { get; private set; }
        public int TeamIndex { get; private set; }
        public int DriverIndex { get; private set; }
        public ECarType Type { get; private set; }
        public CarStats Stats { get; private set; }

        public bool IsSafetyCar
        {
            get { return Type == ECarType.SafetyCar; }
        }

        public bool IsPlayerOrRival
        {
            get { return Type == ECarType.Player; }
        }

        public DriverData Driver
        {
            get { return Stats.GetDriver(DriverIndex); }
        }

        public int RaceRank { get; set; }
        public int QualifyingRank { get; set; }
        public float BestQualifyingLapTime { get; set; }
        public int GridSlot { get; set; }

        /// <summary>
        /// Metres driven since the start line at lights out; negative on the grid.
        /// </summary>
        public float Distance { get; set; }
        public float Speed { get; set; }

        /// <summary>
        /// Where across the track the car runs: 0 the left edge, 1 the right.
        /// </summary>
        public float Line { get; set; }

        public ETyreType CurrentTyres { get; set; }
        public ETyreType NextPitTyres { get; set; }
        public bool PittingThisLap { get; set; }
        public float TyreCondition { get; set; }

        /// <summary>
        /// Fraction of the starting load left.
        /// </summary>
        public float Fuel { get; set; }

        public EDrivingStyle DrivingStyle { get; set; }
        public EPitState PitState { get; set; }
        public float PitTimeLeft { get; set; }
        public ERetiredState RetiredState { get; set; }
        public bool Breakdown { get; set; }
        public bool Skidding { get; set; }
        public byte ElapsedSectors { get; set; }
        public bool FinishedRace { get; set; }
        public float FinishTime { get; set; }
        public float GapTime { get; set; }
        public ServerBoost Boost { get; set; }

        /// <summary>
        /// The boost whose use is running, or null.
        /// </summary>
        public ServerBoost ActiveBoost
        {
            get { return Boost != null && Boost.IsActive ? Boost : null; }
        }

        /// <summary>
        /// What the race debug overlay shows of a car: whether it is still on the straight it
        /// started on, on a straight at all, how many cars (itself too) are within 30 m, its health,
        /// how far off the middle of the track it runs, and the cars close ahead and behind.
        /// </summary>
        public bool OnStartingStraight;
        public bool OnStraight;
        public int Congestion;
        public float Health = 1f;
        public float LineDeviationAIDebug;
        public ServerCar m_slowDownForCar;
        public ServerCar m_carToOvertake;
        public ServerCar m_carToBlock;

        /// <summary>
        /// The layout the car drives on.
        /// </summary>
        public TrackLayout Layout { get; set; }

        /// <summary>
        /// Where the car's line goes over the next metres (ServerCarController.RACING_LINE_DISTANCES).
        /// </summary>
        public HVector3[] GetRacingLineCoordinates()
        {
            var points = new HVector3[ServerCarController.RACING_LINE_DISTANCES.Length];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = Layout.GetPositionAtDistance(Distance + ServerCarController.RACING_LINE_DISTANCES[i], Line);
            }
            return points;
        }

        public bool Retired
        {
            get { return RetiredState != ERetiredState.NotRetired; }
        }

        public int Score
        {
            get { return Retired && !FinishedRace ? 0 : m_rules.GetScoreForRank(RaceRank); }
        }
    }
}
