/// <summary>
/// States of a weekly event
/// </summary>
public enum WeeklyEventState
{
    Scheduling                      = 0,
    Running                         = 1,
    Awarding                        = 2,
    Finished                        = 3,
    /// <summary>
    /// RetryAwarding is 4, after Finished; numeric order is not lifecycle order.
    /// </summary>
    RetryAwarding                   = 4,

    // Other spellings of Scheduling (an event that has not started), used by files from other
    // versions.
    Inactive                        = Scheduling,
    Empty                           = Scheduling,
}
