/// <summary>
/// What a weather condition means for the track.
/// </summary>
public static class WeatherTypeExtensions
{
    public static bool IsRainy(this WeatherType weather)
    {
        return weather == WeatherType.LightRain || weather == WeatherType.HeavyRain;
    }

    public static bool IsDry(this WeatherType weather)
    {
        return !weather.IsRainy();
    }
}
