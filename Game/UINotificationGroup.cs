/// <summary>
/// Groups of UI notifications
/// </summary>
public enum UINotificationGroup
{
    /// <summary>
    /// There is no None member: GEARBOX is 0, so default(UINotificationGroup) and any unset field
    /// read as GEARBOX.
    /// </summary>
    GEARBOX                         = 0,
    BRAKES                          = 1,
    ENGINE                          = 2,
    SUSPENSION                      = 3,
    FRONTWING                       = 4,
    REARWING                        = 5,
    DRIVERS                         = 6,
    BOOSTS                          = 7,
}
