/*
 * Holds a team's race numbers, two drivers and six parts, and turns the part stats into averages.
 * Stats run from c_MinStat to c_MaxStat, and Normalise maps that range onto 0 to 1 with clamping.
 * The part averages pass through Normalise except pit-stop time, which stays in its own units.
 * MaxLoadout and MinLoadout build a team with every stat at one end of the range.
 */
namespace QuaroLia
{
    using System;

    ///<summary>

        /// What a team races with, as numbers: its two drivers' stats and its six car parts' stats
        /// (CardManager.GetCarStats builds it from a loadout's cards)
        ///
        ///</summary>
    [Serializable]
    public class CarStats
    {
        public const int c_MinStat = 1;
        public const int c_MaxStat = 100;

        public DriverData m_driver1 = new DriverData();
        public DriverData m_driver2 = new DriverData();
        public ComponentData m_frontWing = new ComponentData();
        public ComponentData m_rearWing = new ComponentData();
        public ComponentData m_suspension = new ComponentData();
        public ComponentData m_brakes = new ComponentData();
        public ComponentData m_engine = new ComponentData();
        public ComponentData m_gearbox = new ComponentData();

        public static CarStats MaxLoadout()
        {
            return loadout(c_MaxStat, ComponentData.c_FastestPitStopTime);
        }

        public static CarStats MinLoadout()
        {
            return loadout(c_MinStat, ComponentData.c_SlowestPitStopTime);
        }

        public DriverData GetDriver(int driverIndex)
        {
            // Any index other than 0, including a negative one, returns the second driver.
            return driverIndex == 0 ? m_driver1 : m_driver2;
        }

        public ComponentData[] Components()
        {
            // A new array is built on each call, so assigning an element of it leaves this
            // object's fields unchanged.
            return new[] { m_frontWing, m_rearWing, m_suspension, m_brakes, m_engine, m_gearbox };
        }

        public void ApplyDriversModifier(float modifier)
        {
            m_driver1 = m_driver1.Scaled(modifier);
            m_driver2 = m_driver2.Scaled(modifier);
        }

        public void ApplyComponentsModifier(float modifier)
        {
            m_frontWing = m_frontWing.Scaled(modifier);
            m_rearWing = m_rearWing.Scaled(modifier);
            m_suspension = m_suspension.Scaled(modifier);
            m_brakes = m_brakes.Scaled(modifier);
            m_engine = m_engine.Scaled(modifier);
            m_gearbox = m_gearbox.Scaled(modifier);
        }

        /// <summary>
        /// The part stats averaged over the six parts, 0 to 1 of the stat range.
        /// </summary>
        public float ComponentPerformance()
        {
            float sum = 0f;
            foreach (ComponentData component in Components())
            {
                // Each part contributes the mean of its Power, Aero and Grip, and the six means
                // are then averaged and normalised. Example: every part at 100 gives 1, and every
                // part at 1 gives 0.
                sum += (component.Power + component.Aero + component.Grip) / 3f;
            }
            return Normalise(sum / 6f);
        }

        public float Reliability()
        {
            float sum = 0f;
            foreach (ComponentData component in Components())
            {
                sum += component.Reliability;
            }
            return Normalise(sum / 6f);
        }

        public float PitStopTime()
        {
            float sum = 0f;
            foreach (ComponentData component in Components())
            {
                sum += component.PitStopTime;
            }
            // Not normalised: the result is the plain mean of the six pit-stop times.
            return sum / 6f;
        }

        /// <summary>
        /// A stat as 0 to 1 of the stat range.
        /// </summary>
        public static float Normalise(float stat)
        {
            // The range width is 99. Example: a stat of 50.5 gives 49.5 / 99 = 0.5, and values
            // outside 1 to 100 clamp to 0 or 1.
            return Math.Max(0f, Math.Min(1f, (stat - c_MinStat) / (c_MaxStat - c_MinStat)));
        }

        private static CarStats loadout(int stat, float pitStopTime)
        {
            // Every driver stat and every part stat gets the same value, so the whole loadout sits
            // at one end of the range.
            var driver = new DriverData
            {
                Overtaking = stat, Blocking = stat, Smoothness = stat, FuelUse = stat, TyreUse = stat, WetnessAbility = stat
            };
            var component = new ComponentData
            {
                Power = stat, Aero = stat, Grip = stat, Reliability = stat, PitStopTime = pitStopTime
            };
            return new CarStats
            {
                m_driver1 = driver, m_driver2 = driver.Scaled(1f),
                m_frontWing = component, m_rearWing = component.Scaled(1f), m_suspension = component.Scaled(1f),
                m_brakes = component.Scaled(1f), m_engine = component.Scaled(1f), m_gearbox = component.Scaled(1f)
            };
        }
    }
}
