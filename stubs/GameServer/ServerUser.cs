// Stand-in for the game's REST server (the backend itself is not here): the state it keeps per
// user, per league entry and per matchmade race, in memory (the users also in the server's state
// file, where it keeps one).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    internal class ServerUser
    {
        public string Id;
        public string DeviceId;
        public string SocialName = string.Empty;
        public List<string> SocialTypes = new List<string>();
        public int SoftCurrency;
        public int HardCurrency;
        public int CurrentSeries;
        public int[] SeriesFlags;
        public int RacePoints;
        public int CurrentDivision;

        /// <summary>Car parts, drivers and boosts owned, by card id.</summary>
        public Dictionary<string, CardState> Cards = new Dictionary<string, CardState>();
        public List<CrateState> Crates = new List<CrateState>();
        public DateTime FreeCrateClaimTime;
        public int RaceCrateProgress;
        public bool FtueCrateOpened;

        /// <summary>FTUE flag name to state: 1 Started, 2 Completed.</summary>
        public Dictionary<string, int> FtueFlags = new Dictionary<string, int>();

        public HashSet<string> Liveries = new HashSet<string>();
        public string LiveryId = string.Empty;
        public string LiveryColourId = string.Empty;
        public string LiveryColourId2 = string.Empty;
        public string LiveryColourId3 = string.Empty;

        /// <summary>Store entry id to number bought.</summary>
        public Dictionary<string, int> StorePurchases = new Dictionary<string, int>();
        public DateTime OffersTriggered;
        /// <summary>Offer id to number of claims.</summary>
        public Dictionary<string, int> OfferClaims = new Dictionary<string, int>();

        public int AdsWatched;
        public DateTime AdsPeriodEnd;
        public bool RatingRewardClaimed;

        public List<PendingPrize> PendingPrizes = new List<PendingPrize>();
    }

    internal class CardState
    {
        /// <summary>0-based, as the client expects it (it adds 1).</summary>
        public int Level;
        public int Amount;
    }

    internal class CrateState
    {
        public string Id;
        public string CrateId;
        public int Type;
        /// <summary>Null until unlocking starts.</summary>
        public DateTime? ExpiryDate;
        public int SlotIndex;
    }

    internal class LeagueEntry
    {
        public string EventId;
        public DateTime EventEnd;
        public string BucketId;
        public int Division;
        public string UserId;
        public int Score;
        public DateTime EntryDateTime;
        public bool Settled;
    }

    internal class PendingPrize
    {
        public string EventId;
        public string BucketId;
        public int FinalScore;
        public int LeaderboardPosition;
        public int NumEntrants;
        public JArray Prizes;
        public JArray FinalLeaderboard;
    }

    /// <summary>
    /// One matchmade race, as a race server needs it: the key (AES secret, GUID string), the ids
    /// it put in the packet header, whose race it is and with what.
    /// </summary>
    public class MatchTicket
    {
        public string Key;
        public int PlayerId;
        public int SessionId;
        public string ServiceId;
        public string UserId;
        public int SeriesIndex;
        /// <summary>The loadout object the client sent (TeamLoadout.ToGUIDDictionary), as JSON.</summary>
        public JObject Loadout;
        /// <summary>The player's cards at matchmaking: card id to 0-based level.</summary>
        public Dictionary<string, int> CardLevels;
        /// <summary>The player's boosts at matchmaking: card id to amount.</summary>
        public Dictionary<string, int> Boosts;
        public string TrackDataId;
        public string TrackLayoutId;
        public int LapCount;
        public DateTime Created;
        public bool ResultReported;
    }
}
