/// <summary>
/// How a race ended for the player.
/// </summary>
public enum RaceResult
{
    None,
    Win,
    Loss,
    server_no_response,
}
