// Stand-in for the game's REST server (the backend itself is not here): matchmaking, the boosts a
// race server buys for its player, the race results it reports, and the race round-up the client
// asks for afterwards.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class RestServer
    {
        private const int CrateTypeStandard = 1;

        private readonly List<MatchTicket> m_matches = new List<MatchTicket>();
        private readonly HashSet<MatchTicket> m_resultsToRoundUp = new HashSet<MatchTicket>();
        private int m_nextSessionId;

        /// <summary>The race matchmade with this key (the GUID string handed to the client), or null.</summary>
        public MatchTicket FindMatch(string key)
        {
            lock (m_lock)
            {
                return m_matches.FindLast(m => m.Key == key);
            }
        }

        /// <summary>The latest race matchmade with these header ids, or null.</summary>
        public MatchTicket FindMatch(int sessionId, int playerId)
        {
            lock (m_lock)
            {
                return m_matches.FindLast(m => m.SessionId == sessionId && m.PlayerId == playerId);
            }
        }

        /// <summary>
        /// Applies a race result once per match: a win pays twice the entry fee, adds the series'
        /// win flags and a standard crate (when a slot is free); a loss takes the loss flags; the
        /// score goes to race points, the race crate progress and the weekly league; each boost id
        /// listed (once per use) is spent. False when the key is unknown or already reported.
        /// </summary>
        public bool ReportRaceResult(string key, bool won, int score, IEnumerable<string> boostsUsed)
        {
            lock (m_lock)
            {
                var match = m_matches.FindLast(m => m.Key == key);
                if (match == null || match.ResultReported)
                {
                    return false;
                }
                match.ResultReported = true;
                var user = m_users[match.UserId];
                ApplyRace(user, match.SeriesIndex, won, score, boostsUsed ?? new string[0]);
                if (won)
                {
                    user.SoftCurrency += 2 * Int(SeriesDef(match.SeriesIndex), "entryFee");
                    AddCrateRecord(user, CrateOfType(CrateTypeStandard));
                }
                m_resultsToRoundUp.Add(match);
                return true;
            }
        }

        /// <summary>
        /// Boosts a player buys before a race, asked for by the race server of the match with this
        /// key: the store entry's price is taken in its currency and its boosts added, as a store
        /// purchase. False, with nothing charged, for an entry that is not boosts, is sold out or
        /// that the player cannot afford; else the boost, the number added and the player's
        /// balance in that currency.
        /// </summary>
        public bool BuyBoosts(string key, string storeEntryId, out string boostId, out int amount, out int balance)
        {
            lock (m_lock)
            {
                boostId = null;
                amount = balance = 0;
                var match = m_matches.FindLast(m => m.Key == key);
                JObject def;
                if (match == null || !m_storeDefs.TryGetValue(storeEntryId, out def) || Int(def, "type") != 2)
                {
                    return false;
                }
                var user = m_users[match.UserId];
                int bought;
                user.StorePurchases.TryGetValue(storeEntryId, out bought);
                bool hard = Int(def, "hardCurrencyPrice") > 0;
                if (bought >= Int(def, "maxAmount") || (hard ? user.HardCurrency : user.SoftCurrency) < Int(def, hard ? "hardCurrencyPrice" : "softCurrencyPrice"))
                {
                    return false;
                }
                Spend(user, hard ? "hardCurrency" : "softCurrency", Int(def, "softCurrencyPrice"), Int(def, "hardCurrencyPrice"), false);
                user.StorePurchases[storeEntryId] = bought + 1;
                boostId = (string)def["itemId"];
                amount = Int(def, "amount");
                AddCards(user, boostId, amount, new Outcome());
                balance = hard ? user.HardCurrency : user.SoftCurrency;
                return true;
            }
        }

        private JObject SeriesDef(int index)
        {
            foreach (JObject series in Content["series"])
            {
                if (Int(series, "index") == index)
                {
                    return series;
                }
            }
            return null;
        }

        /// <summary>Flags, series reached, race points, race crate progress, league score, boosts spent; returns the boosts whose record changed.</summary>
        private List<string> ApplyRace(ServerUser user, int seriesIndex, bool won, int score, IEnumerable<string> boostsUsed)
        {
            var series = SeriesDef(seriesIndex);
            int slot = Math.Min(seriesIndex, user.SeriesFlags.Length - 1);
            if (series != null && slot >= 0)
            {
                int flags = user.SeriesFlags[slot] + (won ? Int(series, "winFlags") : -Int(series, "lossFlags"));
                user.SeriesFlags[slot] = Math.Max(0, Math.Min(Int(series, "maxFlags"), flags));
            }
            int total = 0;
            foreach (int f in user.SeriesFlags)
            {
                total += f;
            }
            foreach (JObject def in Content["series"])
            {
                if (total >= Int(def, "flagsToUnlock"))
                {
                    user.CurrentSeries = Math.Max(user.CurrentSeries, Int(def, "index"));
                }
            }
            user.RacePoints += score;
            user.RaceCrateProgress = Math.Min(Setting("raceCratePoints"), user.RaceCrateProgress + score);
            var entry = CurrentEntry(user);
            if (entry != null)
            {
                entry.Score += score;
            }
            var changed = new List<string>();
            foreach (var boostId in boostsUsed)
            {
                CardState boost;
                if (boostId != null && user.Cards.TryGetValue(boostId, out boost) && boost.Amount > 0)
                {
                    boost.Amount--;
                    changed.Add(boostId);
                }
            }
            return changed;
        }

        /// <summary>
        /// Takes the series' entry fee and hands out the race server's ids: key (new GUID string),
        /// playerId (1-65535), sessionId (0-255) and serviceId (8 ASCII characters).
        /// </summary>
        private JObject Matchmake(ServerUser user, JObject body)
        {
            int seriesIndex = body["seriesIndex"] != null ? (int)body["seriesIndex"] : -1;
            var series = SeriesDef(seriesIndex);
            if (series == null)
            {
                throw new Refusal(400, "No such series");
            }
            if (seriesIndex > user.CurrentSeries)
            {
                throw new Refusal(400, "Series not reached yet");
            }
            var trackIds = (JArray)series["trackIds"];
            string trackId = (string)trackIds[m_random.Next(trackIds.Count)];
            JObject track = null;
            foreach (JObject t in m_document["tracks"])
            {
                if ((string)t["id"] == trackId)
                {
                    track = t;
                }
            }
            if (track == null)
            {
                throw new Refusal(500, "Content has no track " + trackId);
            }
            int fee = Int(series, "entryFee");
            if (user.SoftCurrency < fee)
            {
                throw new Refusal(400, "Not enough softCurrency for the entry fee");
            }
            user.SoftCurrency -= fee;

            var match = new MatchTicket
            {
                Key = Guid.NewGuid().ToString(),
                PlayerId = m_random.Next(1, 65536),
                SessionId = m_nextSessionId++ & 0xFF,
                ServiceId = ServiceId,
                UserId = user.Id,
                SeriesIndex = seriesIndex,
                Loadout = body["loadout"] as JObject ?? new JObject(),
                CardLevels = new Dictionary<string, int>(),
                Boosts = new Dictionary<string, int>(),
                TrackDataId = trackId,
                TrackLayoutId = (string)track["trackGuid"],
                LapCount = Int(track, "lapcount"),
                Created = NowUnlocked
            };
            foreach (var pair in user.Cards)
            {
                if (m_boostDefs.ContainsKey(pair.Key))
                {
                    match.Boosts[pair.Key] = pair.Value.Amount;
                }
                else
                {
                    match.CardLevels[pair.Key] = pair.Value.Level;
                }
            }
            m_matches.Add(match);

            var reply = Reply(user);
            reply["key"] = match.Key;
            reply["playerId"] = match.PlayerId;
            reply["sessionId"] = match.SessionId;
            reply["serviceId"] = match.ServiceId;
            return reply;
        }

        /// <summary>
        /// The state after the last race: crateRecords, boosts, offerReceipts, and the league
        /// player data (under weeklyEventPlayerData only when a reported result is rounded up).
        /// A match of the user's that no result came for (forfeited, left, or given up in
        /// matchmaking) is settled first, as lost; the race server's late report is then refused.
        /// </summary>
        private JObject RaceRoundup(ServerUser user)
        {
            foreach (var match in m_matches.FindAll(m => m.UserId == user.Id && !m.ResultReported))
            {
                match.ResultReported = true;
                ApplyRace(user, match.SeriesIndex, false, 0, new string[0]);
                m_resultsToRoundUp.Add(match);
            }
            bool afterResult = m_resultsToRoundUp.RemoveWhere(m => m.UserId == user.Id) > 0;
            var reply = Reply(user);
            AddCrates(reply, user);
            reply["boosts"] = Boosts(user);
            reply["offerReceipts"] = OfferReceipts(user);
            AddLeague(reply, user, afterResult);
            return reply;
        }
    }
}
