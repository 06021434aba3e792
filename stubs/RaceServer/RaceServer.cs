// Stand-in for the game's online race server (the server is not here): the same simulation
// (ServerRace) behind a UDP endpoint, the Zalnovia.Core.UDP library's ZalnoviaUDPClient with a
// ServerSessionMessageHandler per match. A packet is taken only for a race the REST server
// (RestServer) matchmade, with the proof of identity made from that match's key; the player
// races the simulation's cars and a bot rival, boosts the player buys before the race are bought
// from the REST server, and the result goes back to the REST server.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using QuaroLia;
using QuaroLia.Messages;
using Zalnovia.Core.UDP;

namespace GameServer
{
    public class RaceServer
    {
        /// <summary>
        /// The session version the game opens its race sessions with.
        /// </summary>
        private const byte c_SessionVersion = 2;

        private const int c_PlayerTeam = 0;
        private const int c_AiTeams = 10;
        private const double c_LoopMilliseconds = 10;
        private const double c_ResultResendSeconds = 3;

        private class Match : IRaceServerNetworking
        {
            public MatchTicket Ticket;
            public F1ServerRaceInitializationObject Init;
            public readonly Dictionary<string, int> Purchases = new Dictionary<string, int>();
            public SessionInfo Session;
            public ServerSessionMessageHandler Handler;
            public ServerRace Race;
            public bool Reported;
            public Stopwatch SinceFinish;
            public readonly Dictionary<int, UDPMessageBase> Latest = new Dictionary<int, UDPMessageBase>();
            public readonly Stopwatch SinceUpdate = Stopwatch.StartNew();

            /// <summary>
            /// A command goes out at once; of the updates (ticks), the latest of each kind goes out
            /// at the session's send rate, as a snapshot: each update queued takes a sequence
            /// number, and ticks simulated faster than real time would push the commands out of the
            /// range the client's acks cover, so they would be sent again and again.
            /// </summary>
            public void SendToTeam(int teamIndex, UDPMessageBase message)
            {
                if (teamIndex != c_PlayerTeam)
                {
                    return;
                }
                if (message.GetUDPMessageType() == UDPMessageBase.UDPMessageBaseType.Unreliable)
                {
                    Latest[message.GetMessagePayloadType()] = message;
                }
                else
                {
                    Handler.QueueSendMessage(message);
                }
            }

            public void QueueUpdates()
            {
                if (SinceUpdate.ElapsedMilliseconds >= Session.updateFrequnecyInMilliseconds)
                {
                    foreach (UDPMessageBase message in Latest.Values)
                    {
                        Handler.QueueSendMessage(message);
                    }
                    Latest.Clear();
                    SinceUpdate.Restart();
                }
            }
        }

        private readonly RestServer m_rest;
        private readonly Dictionary<string, TrackLayout> m_layouts = new Dictionary<string, TrackLayout>();
        private readonly List<Match> m_matches = new List<Match>();
        private ZalnoviaUDPClient m_udpClient;
        private Thread m_thread;
        private volatile bool m_running;
        private float m_speed = 1f;

        public RaceServer(RestServer rest)
        {
            m_rest = rest;
        }

        public int Port { get; private set; }

        /// <summary>
        /// How many times faster than real time the races run.
        /// </summary>
        public float Speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        /// <summary>
        /// The layout of a track the server can race on, by its layout GUID (the matchmade track's
        /// trackGuid); the real server reads its tracks from its own data.
        /// </summary>
        public void AddTrack(string layoutGuid, TrackLayout layout)
        {
            lock (m_layouts)
            {
                m_layouts[layoutGuid] = layout;
            }
        }

        /// <summary>
        /// Listens on the port; 0 picks a free one (see Port).
        /// </summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
                }
            }
            Port = port;

            m_udpClient = new ZalnoviaUDPClient();
            m_udpClient.Init(port, ProtocolIds.DefaultClientApplication);
            m_udpClient.Start();
            m_running = true;
            m_thread = new Thread(run) { IsBackground = true, Name = "GameServer.RaceServer" };
            m_thread.Start();
        }

        public void Stop()
        {
            if (!m_running)
            {
                return;
            }
            m_running = false;
            m_thread.Join();
            m_udpClient.Stop();
        }

        private void run()
        {
            var clock = Stopwatch.StartNew();
            double simulated = 0, due = 0, elapsed = 0;
            while (m_running)
            {
                foreach (ReceivedPacket packet in m_udpClient.GetMessages())
                {
                    receive(packet);
                }

                // A change of speed counts from then on.
                double now = clock.Elapsed.TotalSeconds;
                due += (now - elapsed) * m_speed;
                elapsed = now;
                int ticks = 0;
                while (simulated + MatchRunner.TickSeconds <= due && ticks < 1000)
                {
                    simulated += MatchRunner.TickSeconds;
                    ticks++;
                }

                foreach (Match match in m_matches.ToArray())
                {
                    update(match, ticks);
                }

                Thread.Sleep(TimeSpan.FromMilliseconds(c_LoopMilliseconds));
            }
        }

        /// <summary>
        /// A packet for a race nobody matchmade, or whose proof does not match the match's key, is
        /// dropped: the sender gets nothing back.
        /// </summary>
        private void receive(ReceivedPacket packet)
        {
            Match match = m_matches.Find(m => m.Session.sessionID == packet.header.sessionID && m.Session.playerId == packet.header.playerId);
            if (match == null)
            {
                MatchTicket ticket = m_rest.FindMatch(packet.header.sessionID, packet.header.playerId);
                if (ticket == null || ticket.ResultReported)
                {
                    return;
                }

                var session = new SessionInfo(ProtocolIds.DefaultClientApplication, c_SessionVersion, (byte)ticket.SessionId, (ushort)ticket.PlayerId);
                session.SetSecret(ticket.Key);
                SessionInfo.serverId = ticket.ServiceId.ToCharArray();
                match = new Match
                {
                    Ticket = ticket,
                    Session = session,
                    Handler = new ServerSessionMessageHandler(session, new F1UDPMessageFactory())
                };
                m_matches.Add(match);
            }

            try
            {
                match.Handler.RecievePacket(packet);
            }
            catch (Exception)
            {
                // A proof that does not decrypt: refused like one that does not match.
            }
        }

        private void update(Match match, int ticks)
        {
            if (match.Session.remoteAddress == null)
            {
                return;
            }

            if (match.Race == null && !startRace(match))
            {
                return;
            }

            foreach (UDPMessageBase message in match.Handler.GetReceivedMessages())
            {
                if (message is PurchaseBoosts)
                {
                    buyBoosts(match, (PurchaseBoosts)message);
                    continue;
                }
                match.Race.HandleClientMessage(c_PlayerTeam, message);
                if (message is QualifyingPlayerLoaded)
                {
                    // No second player came: the rival is driven by the server from now on.
                    match.Handler.QueueSendMessage(new PlayerSwappedForBot());
                }
            }

            for (int i = 0; i < ticks && !match.Race.IsRaceOver(); i++)
            {
                match.Race.UpdateTick();
            }

            if (!match.Race.IsRaceOver() && match.Session.GetState() == SessionInfo.SessionConnectionState.Disconnected)
            {
                // The player has gone: the race is lost.
                match.Race.Abort();
            }

            if (match.Race.IsRaceOver())
            {
                finish(match);
            }

            match.QueueUpdates();
            foreach (UDPMessageBase message in match.Handler.GetMessagesToSend())
            {
                m_udpClient.Send(message, match.Session);
            }
        }

        /// <summary>
        /// Boosts bought before the race: the REST server charges the player and adds them, the
        /// race can fit them, and the player is told. The request carries how many times the
        /// player has bought from the entry in this race: one already answered is not charged
        /// again; one the player cannot afford gets no answer.
        /// </summary>
        private void buyBoosts(Match match, PurchaseBoosts purchase)
        {
            string entryId = purchase.StoreEntryId.ToString();
            int bought;
            match.Purchases.TryGetValue(entryId, out bought);
            if (purchase.Amount != bought || !m_rest.BuyBoosts(match.Ticket.Key, entryId, out string boostId, out int amount, out int balance))
            {
                return;
            }
            match.Purchases[entryId] = bought + 1;
            object[] held = match.Init.boosts[c_PlayerTeam];
            JObject kept = held.Cast<JObject>().FirstOrDefault(boost => (string)boost["Guid"] == boostId);
            if (kept != null)
            {
                kept["Owned"] = (int)kept["Owned"] + amount;
            }
            else
            {
                match.Init.boosts[c_PlayerTeam] = held.Concat(new[] { boostData(boostId, amount, m_rest.Content) }).ToArray();
            }
            match.Handler.QueueSendMessage(new BoostPurchased(entryId, boostId, amount, balance));
        }

        private void finish(Match match)
        {
            if (!match.Reported)
            {
                match.Reported = true;
                match.SinceFinish = Stopwatch.StartNew();
                bool won = match.Race.Winner == c_PlayerTeam;
                TeamInfo team = match.Race.Cars.GetTeam(c_PlayerTeam);
                int score = match.Race.Winner < 0 || team == null ? 0 : team.Score;
                var boostsUsed = new List<string>();
                foreach (ServerCar car in match.Race.Cars.Where(c => c.TeamIndex == c_PlayerTeam && c.Boost != null))
                {
                    boostsUsed.AddRange(Enumerable.Repeat(car.Boost.Guid, car.Boost.Used));
                }
                m_rest.ReportRaceResult(match.Ticket.Key, won, score, boostsUsed);
            }

            // The result is unreliable: it goes out again for a while, then the match is closed.
            if (match.SinceFinish.Elapsed.TotalSeconds < c_ResultResendSeconds)
            {
                if (match.Race.Winner >= 0)
                {
                    match.Handler.QueueSendMessage(new RaceFinished((byte)match.Race.Winner));
                }
            }
            else
            {
                match.Session.ForceDisconnect();
                m_matches.Remove(match);
            }
        }

        #region Building the race

        /// <summary>
        /// The player races their loadout against a bot rival with the same cars and ten teams of
        /// the content's starter cards.
        /// </summary>
        private bool startRace(Match match)
        {
            MatchTicket ticket = match.Ticket;
            TrackLayout layout;
            lock (m_layouts)
            {
                if (!m_layouts.TryGetValue(ticket.TrackLayoutId, out layout))
                {
                    return false;
                }
            }

            JObject content = m_rest.Content;
            TeamLoadoutData playerLoadout = loadoutFromTicket(ticket, content);
            CarStats playerStats = stats(playerLoadout, content);
            TeamLoadoutData starterLoadout = starters(content);

            var aiTeams = new CarStats[c_AiTeams];
            for (int i = 0; i < aiTeams.Length; i++)
            {
                aiTeams[i] = stats(starterLoadout, content);
            }

            var init = new F1ServerRaceInitializationObject
            {
                AllowDebugCommands = false,
                LiveMatch = true,
                Series = ticket.SeriesIndex,
                layout = layout,
                weather = new Weather(),
                gameRules = new GameRules(),
                TrackData = new ServerTrackData { id = ticket.TrackDataId, trackGuid = ticket.TrackLayoutId, lapcount = ticket.LapCount, weather = new Weather() },
                players = new[] { playerStats },
                botRivals = new[] { stats(playerLoadout, content) },
                aiTeams = aiTeams,
                boosts = new object[][] { boosts(ticket, content) },
                liveries = new CarLiveryData[2],
                secrets = new[] { ticket.Key },
                PlayerMatchmakingData = new[]
                {
                    new PlayerMatchmakingData("Player", 0, 0, playerLoadout),
                    new PlayerMatchmakingData("Rival", 0, 0, playerLoadout)
                }
            };

            match.Init = init;
            match.Race = new ServerRace(init);
            match.Race.Init();
            match.Race.ReplaceNetworking(match);
            match.Race.Start();
            return true;
        }

        /// <summary>
        /// The cards of the loadout the client sent, placed by what they are; a slot the loadout
        /// leaves empty gets the content's starter card. Levels are the client's (from 1).
        /// </summary>
        private static TeamLoadoutData loadoutFromTicket(MatchTicket ticket, JObject content)
        {
            TeamLoadoutData loadout = starters(content);
            var ids = ticket.Loadout.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String).Select(v => (string)v).ToList();

            var drivers = new List<CardIdentifier> { loadout.m_driver1Component, loadout.m_driver2Component };
            int driver = 0;
            foreach (string id in ids)
            {
                int level;
                ticket.CardLevels.TryGetValue(id, out level);
                JObject card = find(content["drivers"], id);
                if (card != null && driver < drivers.Count)
                {
                    drivers[driver].Guid = id;
                    drivers[driver].Level = level + 1;
                    driver++;
                    continue;
                }
                card = find(content["carparts"], id);
                if (card != null)
                {
                    CardIdentifier slot = partSlot(loadout, (int)card["carPartType"]);
                    slot.Guid = id;
                    slot.Level = level + 1;
                }
            }
            return loadout;
        }

        private static TeamLoadoutData starters(JObject content)
        {
            var loadout = new TeamLoadoutData();
            List<JObject> drivers = content["drivers"].OfType<JObject>().Where(d => (int)d["rarity"] == 0).ToList();
            for (int i = 0; i < 2 && drivers.Count > 0; i++)
            {
                CardIdentifier slot = i == 0 ? loadout.m_driver1Component : loadout.m_driver2Component;
                slot.Guid = (string)drivers[i % drivers.Count]["id"];
                slot.Level = 1;
            }
            foreach (JObject part in content["carparts"].OfType<JObject>().Where(p => (int)p["rarity"] == 0))
            {
                CardIdentifier slot = partSlot(loadout, (int)part["carPartType"]);
                if (string.IsNullOrEmpty(slot.Guid))
                {
                    slot.Guid = (string)part["id"];
                    slot.Level = 1;
                }
            }
            return loadout;
        }

        /// <summary>
        /// The loadout slot of a car part type (the content's carPartType).
        /// </summary>
        private static CardIdentifier partSlot(TeamLoadoutData loadout, int carPartType)
        {
            switch (carPartType)
            {
                case 0: return loadout.m_frontWingComponent;
                case 1: return loadout.m_rearWingComponent;
                case 2: return loadout.m_brakesComponent;
                case 3: return loadout.m_engineComponent;
                case 4: return loadout.m_suspensionComponent;
                default: return loadout.m_gearboxComponent;
            }
        }

        /// <summary>
        /// The stats of the loadout's cards at their levels, from the content.
        /// </summary>
        private static CarStats stats(TeamLoadoutData loadout, JObject content)
        {
            return new CarStats
            {
                m_driver1 = driverStats(loadout.m_driver1Component, content),
                m_driver2 = driverStats(loadout.m_driver2Component, content),
                m_frontWing = partStats(loadout.m_frontWingComponent, content),
                m_rearWing = partStats(loadout.m_rearWingComponent, content),
                m_suspension = partStats(loadout.m_suspensionComponent, content),
                m_brakes = partStats(loadout.m_brakesComponent, content),
                m_engine = partStats(loadout.m_engineComponent, content),
                m_gearbox = partStats(loadout.m_gearboxComponent, content)
            };
        }

        private static DriverData driverStats(CardIdentifier card, JObject content)
        {
            JObject level = levelStats(find(content["drivers"], card.Guid), "driverStatsPerLevel", card.Level);
            if (level == null)
            {
                return new DriverData();
            }
            return new DriverData
            {
                Overtaking = (int)level["overtaking"],
                Blocking = (int)level["blocking"],
                Smoothness = (int)level["smoothness"],
                FuelUse = (int)level["fuelUse"],
                TyreUse = (int)level["tyreUse"],
                WetnessAbility = (int)level["wetWeatherability"]
            };
        }

        private static ComponentData partStats(CardIdentifier card, JObject content)
        {
            JObject level = levelStats(find(content["carparts"], card.Guid), "carPartStatsPerLevel", card.Level);
            if (level == null)
            {
                return new ComponentData();
            }
            return new ComponentData
            {
                Power = (int)level["power"],
                Aero = (int)level["aero"],
                Grip = (int)level["grip"],
                Reliability = (int)level["reliability"],
                PitStopTime = (float)level["pitStopTime"]
            };
        }

        private static JObject levelStats(JObject card, string key, int level)
        {
            JArray levels = card == null ? null : card[key] as JArray;
            if (levels == null || levels.Count == 0)
            {
                return null;
            }
            return (JObject)levels[Math.Max(0, Math.Min(levels.Count - 1, level - 1))];
        }

        /// <summary>
        /// The boosts the player held at matchmaking, with the modifiers of their tiers (a hundredth
        /// per tier), as the simulation reads a boost.
        /// </summary>
        private static object[] boosts(MatchTicket ticket, JObject content)
        {
            return ticket.Boosts.Where(b => b.Value > 0).Select(b => boostData(b.Key, b.Value, content)).Where(b => b != null).ToArray();
        }

        private static object boostData(string boostId, int owned, JObject content)
        {
            JObject boost = find(content["boosts"], boostId);
            if (boost == null)
            {
                return null;
            }
            return new JObject
            {
                ["Guid"] = boostId,
                ["SpeedModifier"] = 0.01f * (int)boost["speedTier"],
                ["GripModifier"] = 0.01f * (int)boost["gripTier"],
                ["WetnessModifier"] = 0.01f * (int)boost["wetnessTier"],
                ["TyreUseModifier"] = -0.01f * (int)boost["tyreUseTier"],
                ["FuelUseModifier"] = -0.01f * (int)boost["fuelUseTier"],
                ["OvertakeModifier"] = 0.01f * (int)boost["overtakeTier"],
                ["Owned"] = owned
            };
        }

        private static JObject find(JToken cards, string id)
        {
            return cards == null ? null : cards.OfType<JObject>().FirstOrDefault(c => (string)c["id"] == id);
        }

        #endregion
    }
}
