/// <summary>
/// The gesture hint an FTUE step shows.
/// </summary>
public enum EFTUEGestureType
{
    None                            = 0,
    TapUp                           = 1,
    TapDown                         = 2,
    TapLeft                         = 3,
    TapRight                        = 4,
    TapScreen                       = 5,
    Swipe                           = 6,
    Pinch                           = 7,
}
