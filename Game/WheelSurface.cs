/// <summary>
/// What a wheel of a car is on.
/// </summary>
public enum WheelSurface
{
    Tarmac,
    WetTarmac,
    DampTarmac,
    Kerb,
    Off,
}
