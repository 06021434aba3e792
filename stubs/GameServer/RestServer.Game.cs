// Stand-in for the game's REST server (the backend itself is not here): content, sync, store,
// offers, cards, crates, liveries, FTUE flags, rewarded ads and the social rewards.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class RestServer
    {
        private const int FtueStarted = 1;
        private const int FtueCompleted = 2;
        private const int StarterRarity = 0;
        private const int CrateTypeFree = 0;
        private const int CrateTypeRace = 5;
        private const int CrateTypeFtue = 6;

        /// <summary>What one request granted: cards whose record changed, crates opened (with what was drawn).</summary>
        private class Outcome
        {
            public readonly List<string> ChangedCards = new List<string>();
            public readonly JArray OpenedCrates = new JArray();
            public readonly JArray Rewards = new JArray();
        }

        private JObject m_document;
        private string m_globalHash;
        private readonly Dictionary<string, JObject> m_cardDefs = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> m_boostDefs = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> m_crateDefs = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> m_liveryDefs = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> m_storeDefs = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> m_offerDefs = new Dictionary<string, JObject>();
        /// <summary>"socialType/socialAccessToken" to user id.</summary>
        private readonly Dictionary<string, string> m_socialMappings = new Dictionary<string, string>();

        /// <summary>The content as sent by api/content/latest (carparts, drivers, boosts, series...), without globalhash.</summary>
        public JObject Content { get; private set; }

        private static string ReadEmbeddedContent()
        {
            using (var stream = typeof(RestServer).Assembly.GetManifestResourceStream("GameServer.content.json"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private void LoadContent(string json)
        {
            m_document = ParseObject(json);
            Content = (JObject)m_document["content"];
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Content.ToString(Formatting.None)));
                m_globalHash = BitConverter.ToString(hash, 0, 8).Replace("-", string.Empty).ToLowerInvariant();
            }
            Index(Content["carparts"], m_cardDefs);
            Index(Content["drivers"], m_cardDefs);
            Index(Content["boosts"], m_boostDefs);
            Index(Content["crates"], m_crateDefs);
            Index(Content["liveries"], m_liveryDefs);
            Index(m_document["store"], m_storeDefs);
            Index(m_document["offers"], m_offerDefs);
        }

        private static void Index(JToken list, Dictionary<string, JObject> into)
        {
            foreach (JObject item in list)
            {
                into[(string)item["id"]] = item;
            }
        }

        private static int Int(JToken item, string key)
        {
            var token = item[key];
            return token == null || token.Type == JTokenType.Null ? 0 : (int)token;
        }

        private int Setting(string key)
        {
            return Int(m_document, key);
        }

        /// <summary>
        /// Stand-in only, for a host or a test that starts at the home screen: a player signing up
        /// has already played the tutorial (starter cards given, its races done), as one who
        /// reinstalled the game would have.
        /// </summary>
        public bool NewPlayersHaveFinishedTutorial { get; set; }

        private ServerUser NewUser(string id, string deviceId)
        {
            var now = NowUnlocked;
            var user = new ServerUser
            {
                Id = id,
                DeviceId = deviceId,
                SoftCurrency = Int(m_document["newUser"], "softCurrency"),
                HardCurrency = Int(m_document["newUser"], "hardCurrency"),
                SeriesFlags = new int[((JArray)Content["series"]).Count],
                FreeCrateClaimTime = now,
                OffersTriggered = now,
                AdsPeriodEnd = now.Date.AddDays(1)
            };
            if (NewPlayersHaveFinishedTutorial)
            {
                ClaimStarterCards(user);
                foreach (string flag in new[] { "TrainingRaceReward", "EasyRace1Reward", "EasyRace2Reward" })
                {
                    SetFtueFlag(user, flag, FtueCompleted);
                }
            }
            foreach (var livery in m_liveryDefs.Values)
            {
                if (Int(livery, "cost") == 0)
                {
                    user.Liveries.Add((string)livery["id"]);
                    if (user.LiveryId.Length == 0)
                    {
                        user.LiveryId = (string)livery["id"];
                    }
                }
            }
            return user;
        }

        #region reply parts

        /// <summary>serverTime and the user block every game answer carries.</summary>
        private JObject Reply(ServerUser user)
        {
            return new JObject
            {
                ["serverTime"] = Iso(NowUnlocked),
                ["user"] = new JObject
                {
                    ["zalnoviaId"] = user.Id,
                    ["socialName"] = user.SocialName,
                    ["currentSeries"] = user.CurrentSeries,
                    ["softCurrency"] = user.SoftCurrency,
                    ["hardCurrency"] = user.HardCurrency,
                    ["currentDivision"] = user.CurrentDivision,
                    ["racePoints"] = user.RacePoints,
                    ["seriesFlags"] = new JArray(user.SeriesFlags),
                    ["cohorts"] = new JObject()
                }
            };
        }

        private static JObject CardRecord(string cardId, CardState card)
        {
            return new JObject { ["cardId"] = cardId, ["level"] = card.Level, ["amount"] = card.Amount };
        }

        private static JArray CardRecords(ServerUser user, IEnumerable<string> cardIds)
        {
            var records = new JArray();
            var seen = new HashSet<string>();
            foreach (var id in cardIds)
            {
                if (seen.Add(id))
                {
                    records.Add(CardRecord(id, user.Cards[id]));
                }
            }
            return records;
        }

        private JObject Deck(ServerUser user)
        {
            var carparts = new JArray();
            var drivers = new JArray();
            var boosts = new JArray();
            foreach (var pair in user.Cards)
            {
                if (m_boostDefs.ContainsKey(pair.Key))
                {
                    boosts.Add(new JObject { ["cardId"] = pair.Key, ["amount"] = pair.Value.Amount });
                }
                else if (m_cardDefs[pair.Key]["driverStatsPerLevel"] != null)
                {
                    drivers.Add(CardRecord(pair.Key, pair.Value));
                }
                else
                {
                    carparts.Add(CardRecord(pair.Key, pair.Value));
                }
            }
            return new JObject { ["carparts"] = carparts, ["drivers"] = drivers, ["boosts"] = boosts };
        }

        private JArray Boosts(ServerUser user)
        {
            return (JArray)Deck(user)["boosts"];
        }

        /// <summary>crateRecords, freeCrateClaimTime, raceCrateProgress.</summary>
        private static void AddCrates(JObject reply, ServerUser user)
        {
            var records = new JArray();
            foreach (var crate in user.Crates)
            {
                records.Add(CrateRecordJson(crate));
            }
            reply["crateRecords"] = records;
            reply["freeCrateClaimTime"] = Iso(user.FreeCrateClaimTime);
            reply["raceCrateProgress"] = user.RaceCrateProgress;
        }

        private static JObject CrateRecordJson(CrateState crate)
        {
            return new JObject
            {
                ["id"] = crate.Id,
                ["crateId"] = crate.CrateId,
                ["type"] = crate.Type,
                ["expiryDate"] = crate.ExpiryDate.HasValue ? Iso(crate.ExpiryDate.Value) : null,
                ["slotIndex"] = crate.SlotIndex
            };
        }

        /// <summary>cardRecords and the flat crateRewards list of every crate opened.</summary>
        private static void AddOutcome(JObject reply, ServerUser user, Outcome outcome)
        {
            reply["cardRecords"] = CardRecords(user, outcome.ChangedCards);
            var crateRewards = new JArray();
            foreach (var crate in outcome.OpenedCrates)
            {
                foreach (var reward in crate["rewards"])
                {
                    crateRewards.Add(reward.DeepClone());
                }
            }
            reply["crateRewards"] = crateRewards;
        }

        private static JObject FtueProgress(ServerUser user)
        {
            var flags = new JObject();
            foreach (var pair in user.FtueFlags)
            {
                flags[pair.Key] = pair.Value;
            }
            return new JObject { ["ftueFlags"] = flags };
        }

        private JArray OfferReceipts(ServerUser user)
        {
            var receipts = new JArray();
            foreach (var def in m_offerDefs.Values)
            {
                var offer = (JObject)def.DeepClone();
                offer.Remove("id");
                int claims;
                user.OfferClaims.TryGetValue((string)def["id"], out claims);
                receipts.Add(new JObject
                {
                    ["offerId"] = def["id"],
                    ["numTimesClaimed"] = claims,
                    ["triggeredDate"] = Iso(user.OffersTriggered),
                    ["offer"] = offer
                });
            }
            return receipts;
        }

        #endregion

        private JObject Sync(ServerUser user, string hashHeader)
        {
            if (hashHeader != null && hashHeader != m_globalHash)
            {
                throw new Refusal(406, "Content has changed");
            }
            var reply = Reply(user);
            reply["deck"] = Deck(user);
            AddCrates(reply, user);
            reply["ftueProgress"] = FtueProgress(user);
            AddLeague(reply, user, false);
            reply["pendingEventPrizes"] = PendingPrizeList(user);
            var liveries = new JArray();
            foreach (var id in user.Liveries)
            {
                liveries.Add(new JObject { ["id"] = id });
            }
            reply["liveries"] = liveries;
            reply["liveryId"] = user.LiveryId;
            reply["liveryColourId"] = user.LiveryColourId;
            reply["liveryColourId2"] = user.LiveryColourId2;
            reply["liveryColourId3"] = user.LiveryColourId3;
            reply["offerReceipts"] = OfferReceipts(user);
            reply["rewardedAd"] = AdState(user);
            return reply;
        }

        private JObject LatestContent()
        {
            var reply = (JObject)Content.DeepClone();
            reply["globalhash"] = m_globalHash;
            reply["serverTime"] = Iso(NowUnlocked);
            return reply;
        }

        #region store and offers

        /// <summary>Sets every player's currencies, as the game's support tools would.</summary>
        public void SetCurrencies(int softCurrency, int hardCurrency)
        {
            lock (m_lock)
            {
                foreach (var user in m_users.Values)
                {
                    user.SoftCurrency = softCurrency;
                    user.HardCurrency = hardCurrency;
                }
            }
        }

        private JObject StoreEntry(ServerUser user, JObject def)
        {
            var entry = (JObject)def.DeepClone();
            int bought;
            user.StorePurchases.TryGetValue((string)def["id"], out bought);
            entry["numberPurchased"] = bought;
            return entry;
        }

        private JObject StoreContent(ServerUser user)
        {
            var entries = new JArray();
            foreach (var def in m_storeDefs.Values)
            {
                entries.Add(StoreEntry(user, def));
            }
            var reply = Reply(user);
            reply["entries"] = entries;
            reply["refreshTime"] = Iso(NowUnlocked.Date.AddDays(1));
            return reply;
        }

        /// <summary>Spends the price in the named currency; a price of 0 is refused unless allowFree.</summary>
        private static void Spend(ServerUser user, string currencyType, int softPrice, int hardPrice, bool allowFree)
        {
            int price = currencyType == "softCurrency" ? softPrice : currencyType == "hardCurrency" ? hardPrice : -1;
            if (price < 0 || (price == 0 && !allowFree))
            {
                throw new Refusal(400, "Not sold for " + (currencyType ?? "no currency"));
            }
            if (currencyType == "softCurrency")
            {
                if (user.SoftCurrency < price)
                {
                    throw new Refusal(400, "Not enough softCurrency");
                }
                user.SoftCurrency -= price;
            }
            else
            {
                if (user.HardCurrency < price)
                {
                    throw new Refusal(400, "Not enough hardCurrency");
                }
                user.HardCurrency -= price;
            }
        }

        private JObject PurchaseStoreEntry(ServerUser user, JObject body)
        {
            string id = Require(body, "storeEntryId");
            JObject def;
            if (!m_storeDefs.TryGetValue(id, out def))
            {
                throw new Refusal(404, "No such store entry");
            }
            // Any request that brings a store receipt is refused with 402, here and in ClaimOffer,
            // because this stub has no store billing to check the receipt against. As a result,
            // entries sold for real money are never granted. The game's own server sells such
            // entries by receipt, as the refusal below for an entry with an iapID shows.
            if (body["receiptType"] != null)
            {
                throw new Refusal(402, "Receipt not valid: there is no store billing here");
            }
            if (!string.IsNullOrEmpty((string)def["iapID"]))
            {
                throw new Refusal(400, "This entry is bought with a store receipt");
            }
            int bought;
            user.StorePurchases.TryGetValue(id, out bought);
            if (bought >= Int(def, "maxAmount"))
            {
                throw new Refusal(400, "Sold out");
            }
            Spend(user, Text(body, "currencyType"), Int(def, "softCurrencyPrice"), Int(def, "hardCurrencyPrice"), false);
            user.StorePurchases[id] = bought + 1;

            // Store item types: 0 SoftCurrency, 1 HardCurrency, 2 Boost, 3 Driver, 4 CarPart, 5 Crate.
            var outcome = new Outcome();
            int amount = Int(def, "amount");
            string itemId = (string)def["itemId"];
            switch (Int(def, "type"))
            {
                case 0: Grant(user, Reward(0, string.Empty, amount), outcome); break;
                case 1: Grant(user, Reward(1, string.Empty, amount), outcome); break;
                case 2: Grant(user, Reward(2, itemId, amount), outcome); break;
                case 3: Grant(user, Reward(3, itemId, amount), outcome); break;
                case 4: Grant(user, Reward(4, itemId, amount), outcome); break;
                case 5: Grant(user, Reward(6, itemId, amount), outcome); break;
            }
            var reply = Reply(user);
            AddOutcome(reply, user, outcome);
            reply["storeEntry"] = StoreEntry(user, def);
            return reply;
        }

        private JObject ClaimOffer(ServerUser user, JObject body)
        {
            string id = Require(body, "offerId");
            JObject def;
            if (!m_offerDefs.TryGetValue(id, out def))
            {
                throw new Refusal(404, "No such offer");
            }
            if (body["receiptType"] != null)
            {
                throw new Refusal(402, "Receipt not valid: there is no store billing here");
            }
            if (!string.IsNullOrEmpty((string)def["iap"]))
            {
                throw new Refusal(400, "This offer is bought with a store receipt");
            }
            if ((bool)def["isKilled"] || NowUnlocked >= user.OffersTriggered.AddMinutes(Int(def, "duration")))
            {
                throw new Refusal(400, "Offer is over");
            }
            int claims;
            user.OfferClaims.TryGetValue(id, out claims);
            if (claims >= Int(def, "maxClaims"))
            {
                throw new Refusal(400, "Offer already claimed");
            }
            Spend(user, Text(body, "currencyType"), Int(def, "softCurrency1Cost"), Int(def, "hardCurrency1Cost"), true);
            user.OfferClaims[id] = claims + 1;
            var outcome = new Outcome();
            foreach (JObject reward in def["rewards"])
            {
                Grant(user, reward, outcome);
            }
            var reply = Reply(user);
            AddOutcome(reply, user, outcome);
            return reply;
        }

        #endregion

        #region rewards and crates

        /// <summary>
        /// Applies one RewardData: 0 soft, 1 hard, 2 boost, 3 driver, 4 car part (cards added to
        /// the record), 6 crate (opened now), 8 race points, 9 division change; 5 and 7 keep nothing.
        /// </summary>
        private void Grant(ServerUser user, JObject reward, Outcome outcome)
        {
            int type = Int(reward, "type");
            int amount = Int(reward, "amount");
            string item = Text(reward, "itemGUID");
            switch (type)
            {
                case 0: user.SoftCurrency += amount; break;
                case 1: user.HardCurrency += amount; break;
                case 2:
                case 3:
                case 4: AddCards(user, item, amount, outcome); break;
                case 6:
                    for (int i = 0; i < Math.Max(1, amount); i++)
                    {
                        OpenCrateFor(user, CrateDef(item), outcome);
                    }
                    return;
                case 8: user.RacePoints += amount; break;
                case 9:
                    int top = ((JArray)Content["divisions"]).Count - 1;
                    user.CurrentDivision = Math.Max(0, Math.Min(top, user.CurrentDivision + amount));
                    break;
            }
            outcome.Rewards.Add(reward.DeepClone());
        }

        private void AddCards(ServerUser user, string cardId, int amount, Outcome outcome)
        {
            if (cardId == null || (!m_cardDefs.ContainsKey(cardId) && !m_boostDefs.ContainsKey(cardId)))
            {
                throw new Refusal(500, "Content names an unknown card: " + cardId);
            }
            CardState card;
            if (!user.Cards.TryGetValue(cardId, out card))
            {
                card = new CardState();
                user.Cards.Add(cardId, card);
            }
            card.Amount += amount;
            outcome.ChangedCards.Add(cardId);
        }

        private JObject CrateDef(string crateId)
        {
            JObject def;
            if (crateId == null || !m_crateDefs.TryGetValue(crateId, out def))
            {
                throw new Refusal(404, "No such crate: " + crateId);
            }
            return def;
        }

        private JObject CrateOfType(int type)
        {
            foreach (var def in m_crateDefs.Values)
            {
                if (Int(def, "type") == type)
                {
                    return def;
                }
            }
            throw new Refusal(500, "Content has no crate of type " + type);
        }

        private void OpenCrateFor(ServerUser user, JObject crate, Outcome outcome)
        {
            var drawn = DrawCrate(user, crate);
            var applied = new Outcome();
            foreach (JObject reward in drawn)
            {
                if (Int(reward, "type") != 6)
                {
                    Grant(user, reward, applied);
                }
            }
            outcome.ChangedCards.AddRange(applied.ChangedCards);
            outcome.OpenedCrates.Add(new JObject { ["crateId"] = crate["id"], ["rewards"] = applied.Rewards });
        }

        /// <summary>
        /// Draws a crate's prizes: soft, hard and boost prizes each with their chance and amount
        /// expression ("a-b" or "a"); totalCards cards split over numberOfPrizes card stacks, the
        /// first guaranteedEpics stacks epic, the next guaranteedRares rare, the others common
        /// raised to rare or epic by the bonus chances; then the guaranteed prizes.
        /// </summary>
        private JArray DrawCrate(ServerUser user, JObject crate)
        {
            var prizes = new JArray();
            if (m_random.NextDouble() < (double)crate["softCurrencyChance"])
            {
                prizes.Add(Reward(0, string.Empty, Evaluate((string)crate["softCurrencyAmountExpression"])));
            }
            if (m_random.NextDouble() < (double)crate["hardCurrencyChance"])
            {
                prizes.Add(Reward(1, string.Empty, Evaluate((string)crate["hardCurrencyAmountExpression"])));
            }
            if (m_random.NextDouble() < (double)crate["boostChance"] && m_boostDefs.Count > 0)
            {
                var pool = new List<string>();
                foreach (var id in crate["possibleBoosts"])
                {
                    pool.Add((string)id);
                }
                if (pool.Count == 0)
                {
                    pool.AddRange(m_boostDefs.Keys);
                }
                prizes.Add(Reward(2, pool[m_random.Next(pool.Count)], Evaluate((string)crate["boostAmountExpression"])));
            }

            int series = (bool)crate["usePlayerSeriesToGenerate"] ? user.CurrentSeries : Int(crate, "series");
            int stacks = Math.Max(1, Int(crate, "numberOfPrizes"));
            int total = Int(crate, "totalCards");
            int epics = Int(crate, "guaranteedEpics");
            int rares = Int(crate, "guaranteedRares");
            var picked = new HashSet<string>();
            for (int i = 0; i < stacks; i++)
            {
                int count = total / stacks + (i < total % stacks ? 1 : 0);
                if (count == 0)
                {
                    continue;
                }
                int rarity = i < epics ? 3 : i < epics + rares ? 2 : 1;
                if (rarity == 1)
                {
                    double roll = m_random.NextDouble();
                    rarity = roll < (double)crate["bonusEpicChance"] ? 3 : roll < (double)crate["bonusRareChance"] ? 2 : 1;
                }
                var card = PickCard(rarity, series, picked);
                if (card != null)
                {
                    picked.Add((string)card["id"]);
                    prizes.Add(Reward(card["driverStatsPerLevel"] != null ? 3 : 4, (string)card["id"], count));
                }
            }
            foreach (var prize in crate["guaranteedPrizes"])
            {
                prizes.Add(prize.DeepClone());
            }
            return prizes;
        }

        /// <summary>A non-starter card of the rarity (or the next lower one) up to the series, preferring ones not picked yet.</summary>
        private JObject PickCard(int rarity, int series, HashSet<string> picked)
        {
            for (int r = rarity; r >= 1; r--)
            {
                var pool = new List<JObject>();
                var fresh = new List<JObject>();
                foreach (var def in m_cardDefs.Values)
                {
                    if (Int(def, "rarity") == r && Int(def, "series") <= series)
                    {
                        pool.Add(def);
                        if (!picked.Contains((string)def["id"]))
                        {
                            fresh.Add(def);
                        }
                    }
                }
                var from = fresh.Count > 0 ? fresh : pool;
                if (from.Count > 0)
                {
                    return from[m_random.Next(from.Count)];
                }
            }
            return null;
        }

        private int Evaluate(string expression)
        {
            var parts = (expression ?? "0").Split('-');
            int low = int.Parse(parts[0].Trim());
            int high = parts.Length > 1 ? int.Parse(parts[1].Trim()) : low;
            return m_random.Next(low, high + 1);
        }

        private CrateState FindCrateRecord(ServerUser user, string recordId)
        {
            foreach (var crate in user.Crates)
            {
                if (crate.Id == recordId)
                {
                    return crate;
                }
            }
            return null;
        }

        /// <summary>Adds a crate record in the first free slot; false when every slot is taken.</summary>
        private bool AddCrateRecord(ServerUser user, JObject def)
        {
            for (int slot = 0; slot < Setting("crateSlots"); slot++)
            {
                if (user.Crates.Find(c => c.SlotIndex == slot) == null)
                {
                    user.Crates.Add(new CrateState { Id = Guid.NewGuid().ToString(), CrateId = (string)def["id"], Type = Int(def, "type"), SlotIndex = slot });
                    return true;
                }
            }
            return false;
        }

        private JObject UnlockCrate(ServerUser user, JObject body)
        {
            var record = FindCrateRecord(user, Require(body, "crateRecordId"));
            if (record == null)
            {
                throw new Refusal(404, "No such crate record");
            }
            if (record.ExpiryDate.HasValue)
            {
                throw new Refusal(400, "Crate is already unlocking");
            }
            var now = NowUnlocked;
            if (user.Crates.Exists(c => c.ExpiryDate.HasValue && c.ExpiryDate.Value > now))
            {
                throw new Refusal(400, "Another crate is unlocking");
            }
            record.ExpiryDate = record.Type == CrateTypeFtue ? now.AddSeconds(15) : now.AddHours(Int(CrateDef(record.CrateId), "openingDuration"));
            var reply = Reply(user);
            AddCrates(reply, user);
            reply["crateRecord"] = CrateRecordJson(record);
            return reply;
        }

        private int FreeCratesAvailable(ServerUser user)
        {
            var now = NowUnlocked;
            if (now < user.FreeCrateClaimTime)
            {
                return 0;
            }
            return now >= user.FreeCrateClaimTime.AddHours(Setting("freeCrateIntervalHours")) ? 2 : 1;
        }

        /// <summary>
        /// Opens a crate record (unlocked, or rushed with hard currency), the free crate (no ids),
        /// or once the FTUE crate the client adds on its own (its crateId, a record id the server
        /// does not know).
        /// </summary>
        private JObject OpenCrate(ServerUser user, JObject body)
        {
            string crateId = Text(body, "crateId");
            string recordId = Text(body, "recordId");
            bool usePremium = body["usePremium"] != null && (bool)body["usePremium"];
            var now = NowUnlocked;
            JObject def;
            var record = recordId != null ? FindCrateRecord(user, recordId) : null;
            if (record != null)
            {
                def = CrateDef(record.CrateId);
                bool unlocked = record.ExpiryDate.HasValue && record.ExpiryDate.Value <= now;
                if (!unlocked)
                {
                    if (!usePremium)
                    {
                        throw new Refusal(400, "Crate is still locked");
                    }
                    int minutes = record.ExpiryDate.HasValue ? (int)(record.ExpiryDate.Value - now).TotalMinutes : Int(def, "openingDuration") * 60;
                    Spend(user, "hardCurrency", 0, record.Type == CrateTypeFtue ? 1 : minutes / 24 + 1, false);
                }
                user.Crates.Remove(record);
            }
            else if (recordId == null && crateId == null)
            {
                int available = FreeCratesAvailable(user);
                if (available == 0)
                {
                    throw new Refusal(400, "No free crate yet");
                }
                def = CrateOfType(CrateTypeFree);
                user.FreeCrateClaimTime = available == 2 ? now : now.AddHours(Setting("freeCrateIntervalHours"));
            }
            else if (crateId != null && Int(CrateDef(crateId), "type") == CrateTypeFtue && !user.FtueCrateOpened)
            {
                def = CrateDef(crateId);
                user.FtueCrateOpened = true;
            }
            else
            {
                throw new Refusal(404, "No such crate record");
            }
            var outcome = new Outcome();
            OpenCrateFor(user, def, outcome);
            var reply = Reply(user);
            AddOutcome(reply, user, outcome);
            AddCrates(reply, user);
            return reply;
        }

        private JObject OpenRaceCrate(ServerUser user)
        {
            if (user.RaceCrateProgress < Setting("raceCratePoints"))
            {
                throw new Refusal(400, "Race crate not earned yet");
            }
            user.RaceCrateProgress -= Setting("raceCratePoints");
            var outcome = new Outcome();
            OpenCrateFor(user, CrateOfType(CrateTypeRace), outcome);
            var reply = Reply(user);
            AddOutcome(reply, user, outcome);
            AddCrates(reply, user);
            return reply;
        }

        #endregion

        /// <summary>
        /// Raises a car part or driver one level, spending cardsToUpgrade cards and
        /// softCurrencyToUpgrade of its current level. Answers card{cardId, level, amount} + user.
        /// </summary>
        private JObject UpgradeCard(ServerUser user, JObject body)
        {
            string cardId = Require(body, "cardId");
            JObject def;
            CardState card;
            if (!m_cardDefs.TryGetValue(cardId, out def))
            {
                throw new Refusal(404, "No such car part or driver");
            }
            if (!user.Cards.TryGetValue(cardId, out card))
            {
                throw new Refusal(400, "Card not owned");
            }
            var levels = (JArray)(def["carPartStatsPerLevel"] ?? def["driverStatsPerLevel"]);
            var level = levels[card.Level];
            int cards = Int(level, "cardsToUpgrade");
            int coins = Int(level, "softCurrencyToUpgrade");
            if (cards == 0 || card.Level + 1 >= levels.Count)
            {
                throw new Refusal(400, "Card is at its top level");
            }
            if (card.Amount < cards)
            {
                throw new Refusal(400, "Not enough cards");
            }
            if (user.SoftCurrency < coins)
            {
                throw new Refusal(400, "Not enough softCurrency");
            }
            card.Amount -= cards;
            user.SoftCurrency -= coins;
            card.Level++;
            var reply = Reply(user);
            reply["card"] = CardRecord(cardId, card);
            return reply;
        }

        #region liveries

        private JObject EquipLivery(ServerUser user, JObject body)
        {
            string liveryId = Require(body, "liveryId");
            if (!user.Liveries.Contains(liveryId))
            {
                throw new Refusal(400, "Livery not owned");
            }
            user.LiveryId = liveryId;
            user.LiveryColourId = Text(body, "colourId") ?? string.Empty;
            user.LiveryColourId2 = Text(body, "colourId2") ?? string.Empty;
            user.LiveryColourId3 = Text(body, "colourId3") ?? string.Empty;
            return Reply(user);
        }

        private JObject UnlockLivery(ServerUser user, JObject body)
        {
            string liveryId = Require(body, "liveryId");
            JObject def;
            if (!m_liveryDefs.TryGetValue(liveryId, out def))
            {
                throw new Refusal(404, "No such livery");
            }
            if (user.Liveries.Contains(liveryId))
            {
                throw new Refusal(400, "Livery already owned");
            }
            Spend(user, "hardCurrency", 0, Int(def, "cost"), true);
            user.Liveries.Add(liveryId);
            return Reply(user);
        }

        #endregion

        #region FTUE

        /// <summary>Sets a tutorial flag of every player (1 started, 2 completed), as the game's support tools would.</summary>
        public void SetFtueFlags(string flag, int state)
        {
            lock (m_lock)
            {
                foreach (var user in m_users.Values)
                {
                    user.FtueFlags[flag] = state;
                }
            }
        }

        private static void SetFtueFlag(ServerUser user, string flag, int state)
        {
            int current;
            user.FtueFlags.TryGetValue(flag, out current);
            user.FtueFlags[flag] = Math.Max(current, state);
        }

        private static string EasyRaceFlag(JObject body)
        {
            string flag = Require(body, "ftueFlag");
            if (flag != "EasyRace1Reward" && flag != "EasyRace2Reward")
            {
                throw new Refusal(400, "Not an easy race flag: " + flag);
            }
            return flag;
        }

        private JObject SetFtueFlag(ServerUser user, JObject body)
        {
            string flag = Require(body, "flagName");
            string state = Require(body, "flagState");
            if (state != "Started" && state != "Completed")
            {
                throw new Refusal(400, "Unknown flag state: " + state);
            }
            if (flag == "StarterCardsAwarded")
            {
                // The flag is the award: setting it gives the starter cards, once.
                return ClaimStarterCards(user);
            }
            SetFtueFlag(user, flag, state == "Started" ? FtueStarted : FtueCompleted);
            var reply = Reply(user);
            reply["ftueProgress"] = FtueProgress(user);
            return reply;
        }

        /// <summary>Grants every starter car part and driver (rarity 0) once, at level 0.</summary>
        private JObject ClaimStarterCards(ServerUser user)
        {
            var changed = new List<string>();
            int state;
            user.FtueFlags.TryGetValue("StarterCardsAwarded", out state);
            if (state != FtueCompleted)
            {
                foreach (var pair in m_cardDefs)
                {
                    if (Int(pair.Value, "rarity") == StarterRarity && !user.Cards.ContainsKey(pair.Key))
                    {
                        user.Cards.Add(pair.Key, new CardState());
                        changed.Add(pair.Key);
                    }
                }
                SetFtueFlag(user, "StarterCardsAwarded", FtueCompleted);
            }
            var reply = Reply(user);
            reply["cardRecords"] = CardRecords(user, changed);
            reply["ftueProgress"] = FtueProgress(user);
            return reply;
        }

        private JObject StartFtueMatch(ServerUser user, JObject body)
        {
            SetFtueFlag(user, EasyRaceFlag(body), FtueStarted);
            var reply = Reply(user);
            reply["ftueProgress"] = FtueProgress(user);
            return reply;
        }

        /// <summary>Completes a started easy race: boosts used are spent, the score counts, a win adds the series' win flags.</summary>
        private JObject EndFtueMatch(ServerUser user, JObject body)
        {
            string flag = EasyRaceFlag(body);
            int state;
            user.FtueFlags.TryGetValue(flag, out state);
            if (state != FtueStarted)
            {
                throw new Refusal(400, "Easy race not started: " + flag);
            }
            SetFtueFlag(user, flag, FtueCompleted);
            var used = new List<string>();
            var equipped = body["boostsEquipped"] as JArray ?? new JArray();
            var counts = body["boostsUsed"] as JArray ?? new JArray();
            for (int i = 0; i < equipped.Count && i < counts.Count; i++)
            {
                for (int n = 0; n < (int)counts[i]; n++)
                {
                    used.Add((string)equipped[i]);
                }
            }
            bool won = body["won"] != null && (bool)body["won"];
            var changed = ApplyRace(user, 0, won, body["score"] != null ? (int)body["score"] : 0, used);
            var reply = Reply(user);
            reply["cardRecords"] = CardRecords(user, changed);
            reply["ftueProgress"] = FtueProgress(user);
            AddLeague(reply, user, true);
            return reply;
        }

        #endregion

        #region rewarded ads

        /// <summary>{adRewardConfig{ads:[RewardData], endTime}, adRewardProgress{numAdsWatched}}; the count resets each UTC day.</summary>
        private JObject AdState(ServerUser user)
        {
            var now = NowUnlocked;
            if (now >= user.AdsPeriodEnd)
            {
                user.AdsWatched = 0;
                user.AdsPeriodEnd = now.Date.AddDays(1);
            }
            return new JObject
            {
                ["adRewardConfig"] = new JObject { ["ads"] = m_document["ads"].DeepClone(), ["endTime"] = Iso(user.AdsPeriodEnd) },
                ["adRewardProgress"] = new JObject { ["numAdsWatched"] = user.AdsWatched }
            };
        }

        private JObject AdProgress(ServerUser user)
        {
            var reply = Reply(user);
            reply.Merge(AdState(user));
            return reply;
        }

        /// <summary>Debug: sets the ads watched today to adRewardProgress.numAdsWatched; answers as api/user/adprogress.</summary>
        private JObject DebugAdProgress(ServerUser user, JObject body)
        {
            var progress = body["adRewardProgress"] as JObject ?? throw new Refusal(400, "Missing adRewardProgress");
            AdState(user);
            user.AdsWatched = Int(progress, "numAdsWatched");
            return AdProgress(user);
        }

        private JObject ClaimAd(ServerUser user)
        {
            AdState(user);
            var ads = (JArray)m_document["ads"];
            if (user.AdsWatched >= ads.Count)
            {
                throw new Refusal(400, "No ad reward left today");
            }
            var outcome = new Outcome();
            Grant(user, (JObject)ads[user.AdsWatched], outcome);
            user.AdsWatched++;
            var reply = Reply(user);
            AddOutcome(reply, user, outcome);
            reply["adRewardProgress"] = new JObject { ["numAdsWatched"] = user.AdsWatched };
            return reply;
        }

        #endregion

        #region social

        private static string SocialKey(JObject body)
        {
            return Text(body, "socialType") + "/" + Text(body, "socialAccessToken");
        }

        /// <summary>
        /// Links the social account (named by its type and access token) to the user. Linked to
        /// this user already: 400 "Social mapping already exists". Linked to another user: that
        /// user's access token and newUser{socialName, softCurrency, hardCurrency, seriesFlags}.
        /// </summary>
        private JObject Associate(ServerUser user, JObject body)
        {
            string type = Require(body, "socialType");
            Require(body, "socialAccessToken");
            if (type != "facebook" && type != "googleplay")
            {
                throw new Refusal(400, "Unknown socialType");
            }
            string key = SocialKey(body);
            string ownerId;
            if (m_socialMappings.TryGetValue(key, out ownerId))
            {
                if (ownerId == user.Id)
                {
                    throw new Refusal(400, "Social mapping already exists", "Social mapping already exists");
                }
                var owner = m_users[ownerId];
                return new JObject
                {
                    ["accessToken"] = MintToken(TokenKind.Access, owner.Id, owner.DeviceId),
                    ["newUser"] = new JObject
                    {
                        ["socialName"] = owner.SocialName,
                        ["softCurrency"] = owner.SoftCurrency,
                        ["hardCurrency"] = owner.HardCurrency,
                        ["seriesFlags"] = new JArray(owner.SeriesFlags)
                    },
                    ["serverTime"] = Iso(NowUnlocked)
                };
            }
            m_socialMappings[key] = user.Id;
            if (!user.SocialTypes.Contains(type))
            {
                user.SocialTypes.Add(type);
            }
            return new JObject
            {
                ["accessToken"] = MintToken(TokenKind.Access, user.Id, user.DeviceId),
                ["serverTime"] = Iso(NowUnlocked)
            };
        }

        /// <summary>The access token of the account the social account is linked to, or "" when none.</summary>
        private JObject Recover(ServerUser user, JObject body)
        {
            string ownerId;
            string token = string.Empty;
            if (m_socialMappings.TryGetValue(SocialKey(body), out ownerId))
            {
                token = MintToken(TokenKind.Access, ownerId, m_users[ownerId].DeviceId);
            }
            return new JObject { ["accessToken"] = token, ["serverTime"] = Iso(NowUnlocked) };
        }

        private JObject ClaimSocialLoginReward(ServerUser user)
        {
            if (!user.SocialTypes.Contains("facebook"))
            {
                throw new Refusal(400, "No social account linked");
            }
            int state;
            user.FtueFlags.TryGetValue("SocialLoginRewardClaimed", out state);
            if (state == FtueCompleted)
            {
                throw new Refusal(400, "Already claimed");
            }
            SetFtueFlag(user, "SocialLoginRewardClaimed", FtueCompleted);
            var outcome = new Outcome();
            OpenCrateFor(user, CrateDef((string)m_document["socialLoginCrate"]), outcome);
            var reply = Reply(user);
            AddOutcome(reply, user, outcome);
            reply["ftueProgress"] = FtueProgress(user);
            return reply;
        }

        private JObject ClaimRatingReward(ServerUser user)
        {
            if (user.RatingRewardClaimed)
            {
                throw new Refusal(400, "Already claimed");
            }
            user.RatingRewardClaimed = true;
            var outcome = new Outcome();
            foreach (JObject reward in m_document["ratingReward"])
            {
                Grant(user, reward, outcome);
            }
            var reply = Reply(user);
            AddOutcome(reply, user, outcome);
            return reply;
        }

        /// <summary>
        /// The other Facebook-linked players, scored by their total flags. No user block: the
        /// friends tab asks again on each profile update.
        /// </summary>
        private JObject SocialLeaderboard(ServerUser user)
        {
            var entries = new JArray();
            foreach (var other in m_users.Values)
            {
                if (other != user && other.SocialTypes.Contains("facebook"))
                {
                    int flags = 0;
                    foreach (int f in other.SeriesFlags)
                    {
                        flags += f;
                    }
                    entries.Add(new JObject { ["zalnoviaId"] = other.Id, ["socialName"] = other.SocialName, ["socialId"] = string.Empty, ["eventScore"] = flags });
                }
            }
            return new JObject { ["serverTime"] = Iso(NowUnlocked), ["leaderboard"] = entries };
        }

        #endregion
    }
}
