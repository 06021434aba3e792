/// <summary>
/// Six weather states numbered 0 to 5; every other member is an alias that shares one of those
/// numbers, so ToString may give any of its names.
/// </summary>
public enum WeatherType
{
    Dry = 0,
    PartlyCloudy = 1,
    Cloudy = 2,
    Overcast = 3,
    LightRain = 4,
    HeavyRain = 5,

    Sunny = Dry,
    SUNNY = Dry,
    PARTLY_CLOUDY = PartlyCloudy,
    CLOUDY = Cloudy,
    LIGHT_RAIN = LightRain,
    HEAVY_RAIN = HeavyRain,
    RainLight = LightRain,
    RainHeavy = HeavyRain,
    Rain_Light = LightRain,
    Rain_Heavy = HeavyRain,
}
