namespace QuaroLia
{
    using System;

    ///<summary>

        /// A track's weather for a race: a list of conditions, each lasting one period of the race
        /// and the last one holding to the end, with the air temperature of a dry day
        ///
        ///</summary>
    [Serializable]
    public class Weather
    {
        public WeatherType[] m_periods = { WeatherType.Dry };
        public float m_periodLength = 180f;
        public int m_temperature = 24;

        public int GetPeriod(float raceTime)
        {
            int period = (int)Math.Floor(raceTime / m_periodLength);
            return Math.Max(0, Math.Min(m_periods.Length - 1, period));
        }

        public WeatherType GetWeather(int period)
        {
            return m_periods[Math.Max(0, Math.Min(m_periods.Length - 1, period))];
        }

        /// <summary>
        /// Cloud takes a little off the dry temperature, rain more.
        /// </summary>
        public byte GetTemperature(int period)
        {
            WeatherType weather = GetWeather(period);
            int drop = weather == WeatherType.LightRain || weather == WeatherType.HeavyRain ? 6 : (weather == WeatherType.Dry ? 0 : 2);
            return (byte)Math.Max(0, m_temperature - drop);
        }

        /// <summary>
        /// The race time the period ends at, one period length after its start; the last weather
        /// holds on past its end.
        /// </summary>
        public float GetPeriodEnd(int period)
        {
            return (period + 1) * m_periodLength;
        }

        /// <summary>
        /// How much water a condition leaves on the track (0 to 1) once it has lasted a while.
        /// </summary>
        public static float GetWetness(WeatherType weather)
        {
            switch (weather)
            {
                case WeatherType.HeavyRain:
                    return 1f;
                case WeatherType.LightRain:
                    return 0.6f;
                default:
                    return 0f;
            }
        }

        public static AITrackWetness WetnessToEnum(float wetness)
        {
            if (wetness < 0.1f)
            {
                return AITrackWetness.Dry;
            }
            if (wetness < 0.4f)
            {
                return AITrackWetness.DampPatches;
            }
            if (wetness < 0.7f)
            {
                return AITrackWetness.Damp;
            }
            return AITrackWetness.Wet;
        }
    }
}
