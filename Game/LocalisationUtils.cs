/*
 * Converts distances in metres and temperatures in Celsius into the player's units, formats them
 * with a matching symbol, and maps weather types to localised text. Distance units follow a static
 * flag that SetRegion sets. Temperature units are read from the current save on every call.
 */
using System.Globalization;
using UnityEngine;

public class LocalisationUtils
{
    #region PROPERTIES
    /// <summary>
    /// Distances stay metric until SetRegion picks a non-metric region.
    /// </summary>
    private static bool useMetric = true;
    public static string DistanceSymbol
    {
        get
        {
            return useMetric ? "km" : "m";
        }
    }

    public static string TemperatureSymbol
    {
        get
        {
            return ZalnoviaSaveManager<Save>.Current.m_useCelcius ? "°C" : "°F";
        }
    }
    #endregion

    #region FUNCTIONS
    //store region
    public static void SetRegion(string culture = "GB")
    {
        RegionInfo reg = new RegionInfo(culture);
        useMetric = reg.IsMetric;
    }

    public static string GetLocalisedDistanceText(int metres)
    {
        return string.Format("{0:N3}{1}", LocaliseDistance(metres), DistanceSymbol);
    }

    public static float LocaliseDistance(int metres)
    {
        // Dividing by 1000f keeps the fraction. If not metric, the result is scaled again, so 1500
        // becomes 1.5, then about 0.932.
        float localisedDistance = metres / 1000f;
        if (!useMetric)
            localisedDistance *= 0.621371f;

        return localisedDistance;
    }

    public static string GetLocalisedTemperatureText(int celsius)
    {
        return string.Format("{0:N0}{1}", LocaliseTemperature(celsius), TemperatureSymbol);
    }

    public static int LocaliseTemperature(int celsius)
    {
        if (ZalnoviaSaveManager<Save>.Current.m_useCelcius)
            return celsius;

        // Rounds to the nearest degree, so 20 becomes 68.
        return Mathf.RoundToInt((celsius * 1.8f) + 32);
    }

    public static string LocaliseWeather(WeatherType weather)
    {
        switch (weather)
        {
            case WeatherType.SUNNY:
                return Game.Localise(LocalisationKeys.WEATHER_SUNNY);

            case WeatherType.PARTLY_CLOUDY:
                return Game.Localise(LocalisationKeys.WEATHER_PARTLY_CLOUDY);

            case WeatherType.CLOUDY:
                return Game.Localise(LocalisationKeys.WEATHER_CLOUDY);

            case WeatherType.LIGHT_RAIN:
                return Game.Localise(LocalisationKeys.WEATHER_LIGHT_RAIN);

            case WeatherType.HEAVY_RAIN:
                return Game.Localise(LocalisationKeys.WEATHER_HEAVY_RAIN);

            // Any weather type without a case gives empty text.
            default:
                return string.Empty;
        }
    }
    #endregion
}
