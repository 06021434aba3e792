/// <summary>
/// The leaderboards: the player's league bucket, everyone, and the player's friends.
/// </summary>
public enum ELeaderboardType
{
    League                          = 0,
    Global                          = 1,
    Friends                         = 2,
}
