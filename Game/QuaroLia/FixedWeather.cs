namespace QuaroLia
{
    using System;

    ///<summary>

        /// The same condition all race long
        ///
        ///</summary>
    [Serializable]
    public class FixedWeather : Weather
    {
        public FixedWeather(WeatherType weather)
        {
            m_periods = new[] { weather };
        }
    }
}
