/// <summary>
/// How a race ended for the player. Loss is 0, so a race without a result does not read as won.
/// </summary>
public enum RaceResult
{
    Loss                            = 0,
    Win                             = 1,
    /// <summary>
    /// The race server stopped answering before the race ended.
    /// </summary>
    server_no_response              = 2,
}
