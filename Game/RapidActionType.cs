/// <summary>
/// Types of input actions
/// </summary>
public enum RapidActionType
{
    /// <summary>
    /// None is 0, so default(RapidActionType) means no action; values run without gaps from 0 to
    /// 17.
    /// </summary>
    None                            = 0,
    Primary                         = 1,
    Secondary                       = 2,
    /// <summary>
    /// Driving actions Gas to GearDown fill 3 to 8, and directions Left to Down fill 9 to 12.
    /// </summary>
    Gas                             = 3,
    Brake                           = 4,
    Turbo                           = 5,
    Handbrake                       = 6,
    GearUp                          = 7,
    GearDown                        = 8,
    Left                            = 9,
    Right                           = 10,
    Up                              = 11,
    Down                            = 12,
    Jump                            = 13,
    Defend                          = 14,
    GoToScreen                      = 15,
    OpenPopup                       = 16,
    Custom                          = 17,
}
