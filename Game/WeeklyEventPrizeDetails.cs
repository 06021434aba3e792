/*
 * Collects the outcome of a weekly event for the player: direct rewards, rewards from crates, and
 * the leaderboard. Both constructors sort the leaderboard by descending score and then choose the
 * crate ID from the player's rank. The crate ID comes from the current division data in
 * Game.LeaderboardManager. Sort must run before DetermineCrateID, because the rank is the index in
 * the sorted list.
 */
using System.Collections.Generic;
using System;
using System.Linq;

public class WeeklyEventPrizeDetails
{

    public WeeklyEventPrizeDetails(ResponseHelper prizeDetailsHelper)
    {
        // An absent rewards list leaves Rewards empty rather than null.
        Rewards = new List<RewardData>();
        List<IDictionary<string, object>> rewardsRaw = prizeDetailsHelper.GetList<IDictionary<string, object>>("rewards");
        if (rewardsRaw != null)
        {
            for (int i = 0; i < rewardsRaw.Count; i++)
            {
                ResponseHelper reward = new ResponseHelper(rewardsRaw[i]);
                Rewards.Add(new RewardData(reward));
            }   
        }

        // Rewards from every crate are flattened into this one list, in crate order.
        CrateRewards = new List<RewardData>();
        List<IDictionary<string, object>> cratesRaw = prizeDetailsHelper.GetList<IDictionary<string, object>>("crateRewards");
        if (cratesRaw != null)
        {
            for (int i = 0; i < cratesRaw.Count; i++)
            {
                ResponseHelper currentCrateHelper = new ResponseHelper(cratesRaw[i]);
                // Crate entries without a rewards key are skipped.
                if (currentCrateHelper.ContainsKey("rewards"))
                {
                    List<IDictionary<string, object>> crateRewardsRaw = currentCrateHelper.GetList<IDictionary<string, object>>("rewards");
                    for (int j = 0; j < crateRewardsRaw.Count; j++)
                    {
                        ResponseHelper crateReward = new ResponseHelper(crateRewardsRaw[j]);
                        CrateRewards.Add(new RewardData(crateReward)); 
                    }
                }
            }   
        }


        LeaderboardEntries = new List<LeaderboardEntry>();
        List<IDictionary<string, object>> leaderboardRaw = prizeDetailsHelper.GetList<IDictionary<string, object>>("leaderboardEntries");
        if (leaderboardRaw != null)
        {
            for (int i = 0; i < leaderboardRaw.Count; i++)
            {
                ResponseHelper entry = new ResponseHelper(leaderboardRaw[i]);
                LeaderboardEntries.Add(new LeaderboardEntry(entry));
            }   
        }

        // Runs before DetermineCrateID, which uses list order as rank.
        Sort();
  
        DetermineCrateID(); 
    }

    /// <summary>
    /// Uses the given lists as they are, but Sort replaces LeaderboardEntries with a new sorted
    /// list, so the caller's leaderboard list is not reordered.
    /// </summary>
    public WeeklyEventPrizeDetails(List<RewardData> rewards, List<RewardData> crateRewards, List<LeaderboardEntry> leaderboardEntries)
    {
        Rewards = rewards;
        CrateRewards = crateRewards;
        LeaderboardEntries = leaderboardEntries;
        Sort();
        DetermineCrateID();
    }

    public string CrateID { get; private set; }
    public List<RewardData> Rewards { get; private set; }

    public List<RewardData> CrateRewards { get; private set; }

    public List<LeaderboardEntry> LeaderboardEntries { get; private set; }

    /// <summary>
    /// Returns the zero-based index of the first player entry in sorted order, or -1 when no entry
    /// is marked as the player.
    /// </summary>
    public int GetPlayerPosition()
    {
        for (int i = 0; i < LeaderboardEntries.Count; i++)
        {
            if (LeaderboardEntries[i].IsPlayer)
            {
                return i;
            }
        }                           

        return -1;
    }


    /// <summary>
    /// Returns the Leaderboard Entry at requested index, returns NULL if out of range
    /// </summary>
    /// <returns>Retruns the Leaderboard Entry at requested index, returns NULL if out of range</returns>
    /// <param name="index">Index.</param>
    public LeaderboardEntry GetPlayerAtLeaderboardPos(int index)
    {
        if (index >= 0 && index < LeaderboardEntries.Count)
        {
            return LeaderboardEntries[index];
        }

        return null;
    }


    /// <summary>
    /// If several division-change rewards exist, the last one's amount wins; none gives 0.
    /// </summary>
    public int GetDivisionChangeInRewards()
    {
        int change = 0;
        foreach (RewardData r in Rewards)
        {
            if (r.RewardType == RewardData.Type.DivisionChange)
            {
                change = r.Amount;
            }
        }
        return change;
    }


    private void Sort()
    {
        // OrderByDescending is a stable sort, so entries with equal scores keep their server
        // order.
        LeaderboardEntries = LeaderboardEntries.OrderByDescending(x => x.Score).ToList();
    }

    /// <summary>
    /// Ranks 0, 1 and 2 map to the first, second and third place crates; any other rank, including
    /// -1 when the player is absent, uses the default crate. For example, a player at index 1 after
    /// sorting gets SecondPlaceCrate.
    /// </summary>
    private void DetermineCrateID()
    {
        int playerPosition = GetPlayerPosition();
        DivisionData currentDivData = Game.LeaderboardManager.GetCurrentDivisionData(); 

        if (playerPosition == 0)
        {
            CrateID = currentDivData.FirstPlaceCrate;
        }
        else if (playerPosition == 1)
        {
            CrateID = currentDivData.SecondPlaceCrate;
        }
        else if (playerPosition == 2)
        {
            CrateID = currentDivData.ThirdPlaceCrate;
        }
        else 
        {
            CrateID = currentDivData.DefaultRewardCrate;
        }


    }

}
