namespace QuaroLia
{
    using System;

    ///<summary>

        /// A dry start, clouding over, then rain that gets heavier
        ///
        ///</summary>
    [Serializable]
    public class DryThenWetWeather : Weather
    {
        public DryThenWetWeather()
        {
            m_periods = new[] { WeatherType.Dry, WeatherType.Overcast, WeatherType.LightRain, WeatherType.HeavyRain };
            m_periodLength = 60f;
        }
    }
}
