/*
 * Holds a player's final score, leaderboard position, entrant count and pending rewards for one
 * weekly event. It is built either from explicit values or from a server response.
 */
using System.Collections.Generic;

/// <summary>
/// The prize awaiting a player for their result in a Weekly Event
/// </summary>

public class WeeklyEventPendingPrize
{

    /// <summary>
    /// Stores the given prizes list by reference, so later changes to that list show through
    /// Prizes.
    /// </summary>
    public WeeklyEventPendingPrize(string userID, string bucketID, string eventID, int finalScore, int leaderboardPos, int numEntrants, List<RewardData> prizes)
    {
        UserID = userID;
        BucketID = bucketID;
        EventID = eventID;
        FinalScore = finalScore;
        LeaderboardPosition = leaderboardPos;
        NumEntrants = numEntrants;
        Prizes = prizes;
    }

    /// <summary>
    /// Missing fields fall back to empty strings and zeros; an absent prizes list gives an empty
    /// Prizes list rather than null.
    /// </summary>
    public WeeklyEventPendingPrize(ResponseHelper responseHelper)
    {
        UserID = responseHelper.GetString("userId", string.Empty); 
        BucketID = responseHelper.GetString("bucketId", string.Empty);
        EventID = responseHelper.GetString("eventId", string.Empty);
        FinalScore = responseHelper.GetInt("finalScore", 0);
        LeaderboardPosition = responseHelper.GetInt("leaderboardPosition", 0);
        NumEntrants = responseHelper.GetInt("numEntrants", 0);
        Prizes = new List<RewardData>();

        List<IDictionary<string, object>> prizesRaw = responseHelper.GetList<IDictionary<string, object>>("prizes");
        if (prizesRaw != null)
        {
            for (int i = 0; i < prizesRaw.Count; i++)
            {
                // Each raw prize becomes one RewardData, kept in server order.
                ResponseHelper reward = new ResponseHelper(prizesRaw[i]);
                Prizes.Add(new RewardData(reward));
            }   
        }
    }

    public string UserID { get; private set; }
    public string BucketID { get; private set; }
    public string EventID { get; private set; }
    public int FinalScore { get; private set; }
    public int LeaderboardPosition { get; private set; }
    public int NumEntrants { get; private set; }
    public List<RewardData> Prizes { get; private set; }
}
