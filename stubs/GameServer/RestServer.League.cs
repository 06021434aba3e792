// Stand-in for the game's REST server (the backend itself is not here): the weekly league. One
// event a week (Monday 00:00 UTC to the next Monday), players register into buckets of their
// division, race scores add up, and when the week is over each entry becomes a pending prize.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class RestServer
    {
        private readonly List<LeagueEntry> m_leagueEntries = new List<LeagueEntry>();

        private DateTime WeekStart
        {
            get
            {
                var day = NowUnlocked.Date;
                return day.AddDays(-(((int)day.DayOfWeek + 6) % 7));
            }
        }

        private string CurrentEventId
        {
            get { return "weekly-" + WeekStart.ToString("yyyyMMdd", CultureInfo.InvariantCulture); }
        }

        private JObject CurrentEvent()
        {
            var start = WeekStart;
            return new JObject
            {
                ["id"] = CurrentEventId,
                ["version"] = 1,
                ["startDate"] = Iso(start),
                ["endDate"] = Iso(start.AddDays(7)),
                ["name"] = "WEEKLY_LEAGUE",
                ["description"] = "WEEKLY_LEAGUE_DESC",
                ["eventType"] = 0,
                ["state"] = 1,
                ["bucketSize"] = Setting("leagueBucketSize"),
                ["prizeDefinitions"] = Content["divisions"].DeepClone()
            };
        }

        private LeagueEntry CurrentEntry(ServerUser user)
        {
            string eventId = CurrentEventId;
            return m_leagueEntries.Find(e => e.UserId == user.Id && e.EventId == eventId);
        }

        private JObject PlayerData(ServerUser user, LeagueEntry entry)
        {
            return new JObject
            {
                ["zalnoviaId"] = user.Id,
                ["eventId"] = entry.EventId,
                ["eventVersion"] = 1,
                ["entryDateTime"] = Iso(entry.EntryDateTime),
                ["region"] = string.Empty,
                ["socialId"] = string.Empty,
                ["displayName"] = user.SocialName,
                ["bucketId"] = entry.BucketId
            };
        }

        /// <summary>A bucket's entries, best score first (earlier entry first on a tie).</summary>
        private List<LeagueEntry> Ranked(string bucketId)
        {
            var entries = m_leagueEntries.FindAll(e => e.BucketId == bucketId);
            entries.Sort((a, b) => a.Score != b.Score ? b.Score.CompareTo(a.Score) : a.EntryDateTime.CompareTo(b.EntryDateTime));
            return entries;
        }

        private JArray LeaderboardEntries(string bucketId)
        {
            var list = new JArray();
            foreach (var entry in Ranked(bucketId))
            {
                list.Add(new JObject
                {
                    ["zalnoviaId"] = entry.UserId,
                    ["socialName"] = m_users[entry.UserId].SocialName,
                    ["socialId"] = string.Empty,
                    ["eventScore"] = entry.Score
                });
            }
            return list;
        }

        /// <summary>
        /// weeklyEvent, and when the user is registered for it, the player data (under
        /// weeklyEventPlayerData after a race, playerData otherwise) and the bucket's leaderboardEntries.
        /// </summary>
        private void AddLeague(JObject reply, ServerUser user, bool afterRace)
        {
            Settle();
            reply["weeklyEvent"] = CurrentEvent();
            var entry = CurrentEntry(user);
            if (entry != null)
            {
                reply[afterRace ? "weeklyEventPlayerData" : "playerData"] = PlayerData(user, entry);
                reply["leaderboardEntries"] = LeaderboardEntries(entry.BucketId);
            }
        }

        /// <summary>
        /// Turns the entries of finished events into pending prizes: 1st, 2nd and 3rd get their
        /// division's place crates, the rest of the reward bracket its bracket crate; the top
        /// promotionThreshold go up a division, the bottom demotionThreshold down.
        /// </summary>
        private void Settle()
        {
            var now = NowUnlocked;
            var divisions = (JArray)Content["divisions"];
            foreach (var finished in m_leagueEntries.FindAll(e => !e.Settled && e.EventEnd <= now))
            {
                if (finished.Settled)
                {
                    continue;
                }
                var ranked = Ranked(finished.BucketId);
                var board = LeaderboardEntries(finished.BucketId);
                for (int i = 0; i < ranked.Count; i++)
                {
                    var entry = ranked[i];
                    int position = i + 1;
                    JObject division = null;
                    foreach (JObject d in divisions)
                    {
                        if (Int(d, "index") == entry.Division)
                        {
                            division = d;
                        }
                    }
                    var prizes = new JArray();
                    if (division != null)
                    {
                        string crate = position == 1 ? (string)division["firstPlaceCrate"]
                            : position == 2 ? (string)division["secondPlaceCrate"]
                            : position == 3 ? (string)division["thirdPlaceCrate"]
                            : position <= Int(division, "rewardBracketSize") ? (string)division["rewardBracketCrate"] : null;
                        if (!string.IsNullOrEmpty(crate))
                        {
                            prizes.Add(Reward(6, crate, 1));
                        }
                        if (position <= Int(division, "promotionThreshold") && entry.Division < divisions.Count - 1)
                        {
                            prizes.Add(Reward(9, string.Empty, 1));
                        }
                        else if (position > ranked.Count - Int(division, "demotionThreshold") && entry.Division > 0)
                        {
                            prizes.Add(Reward(9, string.Empty, -1));
                        }
                    }
                    m_users[entry.UserId].PendingPrizes.Add(new PendingPrize
                    {
                        EventId = entry.EventId,
                        BucketId = entry.BucketId,
                        FinalScore = entry.Score,
                        LeaderboardPosition = position,
                        NumEntrants = ranked.Count,
                        Prizes = prizes,
                        FinalLeaderboard = board
                    });
                    entry.Settled = true;
                }
            }
        }

        private JArray PendingPrizeList(ServerUser user)
        {
            var list = new JArray();
            foreach (var prize in user.PendingPrizes)
            {
                list.Add(new JObject
                {
                    ["userId"] = user.Id,
                    ["bucketId"] = prize.BucketId,
                    ["eventId"] = prize.EventId,
                    ["finalScore"] = prize.FinalScore,
                    ["leaderboardPosition"] = prize.LeaderboardPosition,
                    ["numEntrants"] = prize.NumEntrants,
                    ["prizes"] = prize.Prizes.DeepClone()
                });
            }
            return list;
        }

        /// <summary>Registers for the current event in the first bucket of the user's division with room.</summary>
        private JObject LeagueRegister(ServerUser user, JObject body)
        {
            string eventId = Require(body, "eventId");
            if (eventId != CurrentEventId)
            {
                throw new Refusal(400, "Not the current event");
            }
            var entry = CurrentEntry(user);
            if (entry == null)
            {
                string bucketId = null;
                for (int n = 0; bucketId == null; n++)
                {
                    string candidate = string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}", eventId, user.CurrentDivision, n);
                    if (m_leagueEntries.FindAll(e => e.BucketId == candidate).Count < Setting("leagueBucketSize"))
                    {
                        bucketId = candidate;
                    }
                }
                entry = new LeagueEntry
                {
                    EventId = eventId,
                    EventEnd = WeekStart.AddDays(7),
                    BucketId = bucketId,
                    Division = user.CurrentDivision,
                    UserId = user.Id,
                    EntryDateTime = NowUnlocked
                };
                m_leagueEntries.Add(entry);
            }
            var reply = Reply(user);
            reply["playerData"] = PlayerData(user, entry);
            reply["leaderboardEntries"] = LeaderboardEntries(entry.BucketId);
            return reply;
        }

        private JObject BucketLeaderboard(ServerUser user, string eventId, string bucketId)
        {
            if (!m_leagueEntries.Exists(e => e.EventId == eventId && e.BucketId == bucketId))
            {
                throw new Refusal(404, "No such bucket");
            }
            var reply = Reply(user);
            reply["leaderboardEntries"] = LeaderboardEntries(bucketId);
            return reply;
        }

        private JObject PendingPrizes(ServerUser user)
        {
            Settle();
            var reply = Reply(user);
            reply["pendingEventPrizes"] = PendingPrizeList(user);
            return reply;
        }

        private JObject CurrentLeague(ServerUser user)
        {
            var reply = Reply(user);
            AddLeague(reply, user, false);
            return reply;
        }

        /// <summary>
        /// Grants a pending prize: rewards (not crates, e.g. the division change), crateRewards
        /// [{crateId, rewards}] for the crates, opened now, and the bucket's final leaderboardEntries.
        /// </summary>
        private JObject ClaimEventPrize(ServerUser user, JObject body)
        {
            Settle();
            string eventId = Require(body, "eventId");
            string bucketId = Require(body, "bucketId");
            var prize = user.PendingPrizes.Find(p => p.EventId == eventId && p.BucketId == bucketId);
            if (prize == null)
            {
                throw new Refusal(404, "No such pending prize");
            }
            user.PendingPrizes.Remove(prize);
            var outcome = new Outcome();
            foreach (JObject reward in prize.Prizes)
            {
                Grant(user, reward, outcome);
            }
            var reply = Reply(user);
            reply["cardRecords"] = CardRecords(user, outcome.ChangedCards);
            reply["rewards"] = outcome.Rewards;
            reply["crateRewards"] = outcome.OpenedCrates;
            reply["leaderboardEntries"] = prize.FinalLeaderboard.DeepClone();
            return reply;
        }
    }
}
