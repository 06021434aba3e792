using UnityEngine;

/// <summary>
/// What a racer shows of themselves: name, flags and social id; and names for players who have
/// none of their own.
/// </summary>
public class UserData
{
    public string UserName { get; set; }
    public int FlagCount { get; set; }
    public string SocialID { get; set; }

    /// <summary>
    /// A made-up racer name for an opponent.
    /// </summary>
    public static string FakeUserName()
    {
        return "Racer" + Random.Range(1000, 10000);
    }

    /// <summary>
    /// A racer name made from the player's id, the same for the same id.
    /// </summary>
    public static string FakeUserNameFromID(string id)
    {
        int hash = 0;
        foreach (char c in id ?? string.Empty)
        {
            hash = hash * 31 + c;
        }
        return "Racer" + (1000 + (hash & 0x7fffffff) % 9000);
    }

    /// <summary>
    /// A flag count near the player's own, never below 0: with 10 flags the range is 5 to 14, with
    /// 0 flags it is -5 to 4, clamped to 0 (as PlayerProfile.FakeRivalFlags).
    /// </summary>
    public static int FakeRivalFlags(int playerFlags)
    {
        int diff = playerFlags == 0 ? 5 : playerFlags / 2;
        return Mathf.Max(Random.Range(playerFlags - diff, playerFlags + diff), 0);
    }
}
