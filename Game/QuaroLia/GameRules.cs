namespace QuaroLia
{
    using System;

    ///<summary>

        /// The numbers a race is run by that client and server share: fuel, tyre life, points and
        /// the qualifying countdown
        ///
        ///</summary>
    [Serializable]
    public class GameRules
    {
        ///<summary>

            /// Maps a driver stat (CarStats.c_MinStat to c_MaxStat) linearly onto a modifier
            ///
            ///</summary>
        [Serializable]
        public class StatScale
        {
            public float AtMinStat;
            public float AtMaxStat;

            public StatScale(float atMinStat, float atMaxStat)
            {
                AtMinStat = atMinStat;
                AtMaxStat = atMaxStat;
            }

            public float Get(float stat)
            {
                float t = CarStats.Normalise(stat);
                return AtMinStat + (AtMaxStat - AtMinStat) * t;
            }
        }

        /// <summary>
        /// Seconds between the end of the qualifying animation and the race countdown.
        /// </summary>
        public float QualificationEndCountdown = 15f;

        /// <summary>
        /// The slowest a part's pit stop time can be, the full bar of the card stats.
        /// </summary>
        public float MaxPitStopTime = ComponentData.c_SlowestPitStopTime;

        /// <summary>
        /// Laps of spare fuel a car starts with beyond the race distance, for a driver of average use.
        /// With the styles' use below, a car driven at Medium all race, of any driver, is never told
        /// it has too little fuel (the lap of margin at Eco) and is told it has too much (a fifth of
        /// a lap to spare at Push) only on its last lap.
        /// </summary>
        public float ExtraFuelLaps = 0.66f;

        /// <summary>
        /// Laps of fuel a lap takes in each driving style (Eco, Medium, Push).
        /// </summary>
        public float[] FuelUsedPerLap = { 0.5f, 1f, 1.6f };

        /// <summary>
        /// Metres a new tyre lasts driving at Medium (None, Soft, Hard, Inter, Medium).
        /// </summary>
        public float[] TyreRangeMeters = { 0f, 8000f, 16000f, 10000f, 12000f };

        /// <summary>
        /// How much faster each driving style wears the tyres (Eco, Medium, Push).
        /// </summary>
        public float[] TyreWearPerStyle = { 0.8f, 1f, 1.3f };

        /// <summary>
        /// Points for each finishing position, from first.
        /// </summary>
        public int[] PointsPerRank = { 25, 18, 15, 12, 10, 8, 6, 4, 2, 1 };

        public StatScale DriverFuelUseScale = new StatScale(0.2f, -0.2f);
        public StatScale DriverTyreWearScale = new StatScale(0.3f, -0.3f);

        /// <summary>
        /// Spare laps of fuel for a driver and boost whose use is scaled by the given factors: the
        /// thirstier the car, the less it has to spare.
        /// </summary>
        public float GetExtraDriverFuel(float driverFuelScale, float boostFuelScale)
        {
            return ExtraFuelLaps / (driverFuelScale * boostFuelScale);
        }

        public float GetFuelUsedPerLap(EDrivingStyle drivingStyle)
        {
            return FuelUsedPerLap[styleIndex(drivingStyle)];
        }

        public float GetTyreRangeMeters(ETyreType tyreType, EDrivingStyle drivingStyle, float driverTyreWearScale, float boostTyreWearScale)
        {
            int tyre = (int)tyreType;
            float range = tyre >= 0 && tyre < TyreRangeMeters.Length ? TyreRangeMeters[tyre] : 0f;
            return range / (TyreWearPerStyle[styleIndex(drivingStyle)] * driverTyreWearScale * boostTyreWearScale);
        }

        /// <summary>
        /// Rank 1 is first; ranks outside the points score nothing.
        /// </summary>
        public int GetScoreForRank(int rank)
        {
            return rank >= 1 && rank <= PointsPerRank.Length ? PointsPerRank[rank - 1] : 0;
        }

        private static int styleIndex(EDrivingStyle drivingStyle)
        {
            return Math.Max(0, Math.Min(2, (int)drivingStyle));
        }
    }
}
