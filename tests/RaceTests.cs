using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using GameServer;
using Newtonsoft.Json.Linq;
using QuaroLia;
using QuaroLia.Messages;
using UnityEngineNetStandard;
using Xunit;
using Zalnovia.Core.UDP;

/// <summary>
/// The race as a client sees it: a local race through ClientToLocalServerNetworking, an online one
/// through ClientToServerNetworking (the 003 UDP session with the 001 messages) against the race
/// server on 127.0.0.1. The game's ClientRace, MatchMakingManager and FakeServer wait for the
/// platform, card and UI classes, so a recorder here plays the client's part.
/// </summary>
public class RaceTests
{
    private const string k_trackGuid = "7a000000-0000-4000-8000-000000000001";
    private const int k_teams = 12;

    /// <summary>
    /// Takes what the server sends, as ClientRace does, and keeps it for the test.
    /// </summary>
    private class Recorder : IClientNetworkReceiver
    {
        public readonly ConcurrentQueue<UDPMessageBase> Received = new ConcurrentQueue<UDPMessageBase>();

        public void HandleNetworkMessage(UDPMessageBase message)
        {
            Received.Enqueue(message);
        }

        public List<UDPMessageBase> Take()
        {
            var taken = new List<UDPMessageBase>();
            UDPMessageBase message;
            while (Received.TryDequeue(out message))
            {
                taken.Add(message);
            }
            return taken;
        }
    }

    /// <summary>
    /// A rounded oval: two 300 m straights joined by half circles of 80 m, 12 m wide, points about
    /// 10 m apart, the pit box halfway down the start straight.
    /// </summary>
    private static TrackLayout OvalLayout()
    {
        var centre = new List<HVector3>();
        for (float z = 0f; z < 300f; z += 10f)
        {
            centre.Add(new HVector3(0f, 0f, z));
        }
        for (int i = 0; i < 25; i++)
        {
            double a = Math.PI * i / 25;
            centre.Add(new HVector3(80f - 80f * (float)Math.Cos(a), 0f, 300f + 80f * (float)Math.Sin(a)));
        }
        for (float z = 300f; z > 0f; z -= 10f)
        {
            centre.Add(new HVector3(160f, 0f, z));
        }
        for (int i = 0; i < 25; i++)
        {
            double a = Math.PI * i / 25;
            centre.Add(new HVector3(80f + 80f * (float)Math.Cos(a), 0f, -80f * (float)Math.Sin(a)));
        }

        var layout = new TrackLayout();
        for (int i = 0; i < centre.Count; i++)
        {
            HVector3 next = centre[(i + 1) % centre.Count];
            HVector3 dir = (next - centre[i]).Normalized();
            var left = new HVector3(-dir.z, 0f, dir.x);
            layout.TrackPoints.Add(new AITrackPoint
            {
                Type = i == 15 ? AITrackPoint.EType.PitStop : AITrackPoint.EType.Normal,
                PositionLeft = centre[i] + left * 6f,
                PositionRight = centre[i] - left * 6f,
                KerbWidthLeft = 1f,
                KerbWidthRight = 1f
            });
        }
        return layout;
    }

    private static F1ServerRaceInitializationObject LocalRaceSetup(int laps)
    {
        var teams = Enumerable.Range(0, k_teams).Select(i => CarStats.MinLoadout()).ToArray();
        var player = new PlayerMatchmakingData("Player", 0, 0, new TeamLoadoutData());
        var rival = new PlayerMatchmakingData("Rival", 0, 0, new TeamLoadoutData());
        return new F1ServerRaceInitializationObject
        {
            AllowDebugCommands = true,
            layout = OvalLayout(),
            weather = new FixedWeather(WeatherType.Dry),
            gameRules = new GameRules(),
            TrackData = new ServerTrackData { trackGuid = k_trackGuid, lapcount = laps },
            players = teams.Take(1).ToArray(),
            botRivals = teams.Skip(1).Take(1).ToArray(),
            aiTeams = teams.Skip(2).ToArray(),
            boosts = new object[1][] { new object[0] },
            liveries = new CarLiveryData[2],
            secrets = new string[2],
            PlayerMatchmakingData = new[] { player, rival }
        };
    }

    private static int CarIndex(int team, int driver)
    {
        return 1 + team * 2 + driver;
    }

    [Fact]
    public void LocalRaceRunsFromRaceReadyToRaceFinishedWithEveryCarFinishing()
    {
        var race = new LocalRace(LocalRaceSetup(2));
        race.Init();
        var networking = new ClientToLocalServerNetworking(race);
        var awaiter = new MatchmakingAwaiter();
        networking.AddClient(awaiter);
        awaiter.SetNetworkingClient(networking);
        race.ReplaceNetworking(networking);
        race.Start();

        awaiter.Update();
        Assert.Equal(MatchmakingAwaiter.MatchmakingState.Found, awaiter.m_state);
        RaceReady raceReady = awaiter.GetRaceReady();
        Assert.Equal(new Guid(k_trackGuid), raceReady.TrackGUID);
        Assert.Equal(0, raceReady.PlayerTeamIndex);
        Assert.Equal(1, raceReady.RivalTeamIndex);

        var client = new Recorder();
        networking.SetClient(client);
        networking.SendMessageToServer(new QualifyingPlayerLoaded());

        RaceTickFast lastTick = null;
        RaceFinished finished = null;
        QualifyingResults qualifying = null;
        var sectors = new List<CarFinishedSector>();
        for (int tick = 0; tick < 100000 && finished == null; tick++)
        {
            race.m_matchRunner.UpdateTick();
            foreach (UDPMessageBase message in client.Take())
            {
                if (message is QualifyingResults)
                {
                    qualifying = (QualifyingResults)message;
                    networking.SendMessageToServer(new QualifyingPlayerFinishedAnim());
                    networking.SendMessageToServer(new QualifyingPlayerReadyUp(true));
                }
                lastTick = message as RaceTickFast ?? lastTick;
                finished = message as RaceFinished ?? finished;
                if (message is CarFinishedSector)
                {
                    sectors.Add((CarFinishedSector)message);
                }
            }
        }

        Assert.NotNull(qualifying);
        Assert.Equal(1 + 2 * k_teams, qualifying.LapTimes.Length);
        Assert.NotNull(finished);
        Assert.True(race.IsRaceOver());
        Assert.All(lastTick.TickUpdates.Skip(1), car => Assert.True(car.FinishedRace));
        Assert.Equal(Enumerable.Range(1, 2 * k_teams), lastTick.TickUpdates.Skip(1).Select(c => (int)c.RaceRank).OrderBy(r => r));

        // Every car reports every sector of both laps.
        int numSectors = race.TrackLayout.NumSectors;
        Assert.All(Enumerable.Range(1, 2 * k_teams), car =>
            Assert.Equal(Enumerable.Range(numSectors - 1, 2 * numSectors + 1), sectors.Where(s => s.CarIndex == car).Select(s => s.Lap * numSectors + s.Sector)));

        int winner = race.Cars.GetTeamAtRank(1).Index;
        Assert.Equal(winner, finished.Winner);
    }

    /// <summary>
    /// Runs a local race to lights out, then on for the given seconds, returning the ticks seen.
    /// </summary>
    private static List<UDPMessageBase> RunLocalRace(ServerRace race, ClientToLocalServerNetworking networking, Recorder client, Action onRaceStarted, float seconds)
    {
        var seen = new List<UDPMessageBase>();
        bool started = false;
        float raceTime = 0f;
        for (int tick = 0; tick < 200000 && raceTime < seconds && !race.IsRaceOver(); tick++)
        {
            race.m_matchRunner.UpdateTick();
            foreach (UDPMessageBase message in client.Take())
            {
                seen.Add(message);
                if (message is QualifyingResults)
                {
                    networking.SendMessageToServer(new QualifyingPlayerFinishedAnim());
                    networking.SendMessageToServer(new QualifyingPlayerReadyUp(true));
                }
                if (message is RaceStarted && !started)
                {
                    started = true;
                    onRaceStarted();
                }
                if (message is RaceTickFast)
                {
                    raceTime = ((RaceTickFast)message).RaceTime;
                }
            }
        }
        return seen;
    }

    [Fact]
    public void DrivingStyleAndPitCommandsChangeWhatTheSimulationDoesForThatCar()
    {
        var race = new LocalRace(LocalRaceSetup(5));
        race.Init();
        var networking = new ClientToLocalServerNetworking(race);
        var client = new Recorder();
        networking.AddClient(client);
        race.ReplaceNetworking(networking);
        race.Start();
        networking.SendMessageToServer(new QualifyingPlayerLoaded());

        // Both player cars have the same stats: one pushes, the other saves fuel, then pits for hards.
        List<UDPMessageBase> seen = RunLocalRace(race, networking, client, () =>
        {
            networking.SendMessageToServer(new SetDrivingStyle(0, EDrivingStyle.Push));
            networking.SendMessageToServer(new SetDrivingStyle(1, EDrivingStyle.Eco));
            networking.SendMessageToServer(new SetPitState(1, ETyreType.Hard));
        }, 60f);

        List<RaceTickFast> ticks = seen.OfType<RaceTickFast>().Where(t => t.RaceTime > 0f).ToList();
        RaceTickFast last = ticks.Last();
        CarTickFast pusher = last.TickUpdates[CarIndex(0, 0)];
        CarTickFast saver = last.TickUpdates[CarIndex(0, 1)];
        Assert.Equal(EDrivingStyle.Push, pusher.DrivingStyle);
        Assert.Equal(EDrivingStyle.Eco, saver.DrivingStyle);
        Assert.True(pusher.RaceRank < saver.RaceRank);

        RaceTickSlow slow = seen.OfType<RaceTickSlow>().Last();
        Assert.True(slow.CarUpdates[CarIndex(0, 0)].Fuel < slow.CarUpdates[CarIndex(0, 1)].Fuel);

        // The pit stop: in the pit lane, stopped for the tyres, then out on hards.
        TyresChangeStart change = seen.OfType<TyresChangeStart>().Single();
        Assert.Equal(CarIndex(0, 1), change.m_carIndex);
        Assert.Equal(ETyreType.Hard, change.TyreType);
        List<EPitState> states = ticks.Select(t => t.TickUpdates[CarIndex(0, 1)].PitState).Distinct().ToList();
        Assert.Equal(new[] { EPitState.Racing, EPitState.Entering, EPitState.WaitingForServiceCompleted, EPitState.Exiting }, states);
        Assert.Equal(ETyreType.Hard, saver.CurrentTyres);
        Assert.Equal(ETyreType.None, saver.NextTyres);
        Assert.Equal(ETyreType.Soft, pusher.CurrentTyres);
        Assert.DoesNotContain(ticks, t => t.TickUpdates[CarIndex(0, 0)].PitState != EPitState.Racing);
    }

    #region Online

    private class Matchmade
    {
        public string Key;
        public ushort PlayerId;
        public byte SessionId;
        public string ServiceId;
    }

    private static JObject Post(HttpClient http, string baseUrl, string path, string token, JObject body)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, baseUrl + path)
        {
            Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json")
        };
        if (token != null)
        {
            request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
        }
        HttpResponseMessage response = http.SendAsync(request).Result;
        string text = response.Content.ReadAsStringAsync().Result;
        Assert.True(response.StatusCode == HttpStatusCode.OK, path + ": " + text);
        return JObject.Parse(text);
    }

    /// <summary>
    /// Signs a new device in and matchmakes it with the starter cards, as the game's REST calls do.
    /// </summary>
    private static Matchmade Matchmake(RestServer rest)
    {
        using (var http = new HttpClient())
        {
            string registration = (string)Post(http, rest.BaseUrl, "reg/factory", null, new JObject { ["appId"] = "test", ["appVersion"] = "1.0.00", ["deviceId"] = Guid.NewGuid().ToString() })["registrationToken"];
            string login = (string)Post(http, rest.BaseUrl, "api/game/register", registration, new JObject { ["gmtOffset"] = 0 })["loginToken"];
            string access = (string)Post(http, rest.BaseUrl, "api/game/login_v2", login, new JObject())["accessToken"];
            Post(http, rest.BaseUrl, "api/game/claimstartercards", access, new JObject());
            var loadout = new JObject
            {
                ["driver1"] = "d0000000-0000-4000-8000-000000000001",
                ["driver2"] = "d0000000-0000-4000-8000-000000000002"
            };
            JObject reply = Post(http, rest.BaseUrl, "api/game/matchmake", access, new JObject { ["seriesIndex"] = 0, ["loadout"] = loadout });
            return new Matchmade
            {
                Key = (string)reply["key"],
                PlayerId = (ushort)(long)reply["playerId"],
                SessionId = (byte)(long)reply["sessionId"],
                ServiceId = (string)reply["serviceId"]
            };
        }
    }

    /// <summary>
    /// The client's session as MatchMakingManager opens it from the matchmaking reply.
    /// </summary>
    private static ClientToServerNetworking Connect(Matchmade match, string secret, int port, IClientNetworkReceiver client)
    {
        var info = new SessionInfo(ProtocolIds.DefaultClientApplication, 2, match.SessionId, match.PlayerId, true);
        info.updateRequestPerSecond = 5;
        info.SetSecret(secret);
        info.remoteAddress = new IPEndPoint(IPAddress.Loopback, port);
        SessionInfo.serverId = match.ServiceId.ToCharArray();
        return new ClientToServerNetworking(client, info);
    }

    private static void PumpUntil(Func<bool> done, Action pump, double seconds)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds)
        {
            pump();
            Thread.Sleep(5);
        }
    }

    [Fact]
    public void OnlineRaceOverUdpCompletesTheHandshakeAndReceivesTicks()
    {
        var rest = new RestServer();
        rest.Start(0);
        var server = new RaceServer(rest);
        server.AddTrack(k_trackGuid, OvalLayout());
        server.Speed = 40f;
        server.Start(0);
        ClientToServerNetworking networking = null;
        try
        {
            Matchmade match = Matchmake(rest);
            var awaiter = new MatchmakingAwaiter();
            networking = Connect(match, match.Key, server.Port, awaiter);
            awaiter.SetNetworkingClient(networking);
            networking.Start();

            PumpUntil(() => awaiter.m_state != MatchmakingAwaiter.MatchmakingState.InProgress, awaiter.Update, 10);
            Assert.Equal(MatchmakingAwaiter.MatchmakingState.Found, awaiter.m_state);
            RaceReady raceReady = awaiter.GetRaceReady();
            Assert.Equal(new Guid(k_trackGuid), raceReady.TrackGUID);
            Assert.Equal(3, raceReady.LapCount);
            Assert.Equal(0, raceReady.PlayerTeamIndex);
            Assert.Equal(1, raceReady.RivalTeamIndex);
            Assert.Equal("d0000000-0000-4000-8000-000000000001", raceReady.Rival.Loadout.m_driver1Component.Guid);

            var client = new Recorder();
            networking.SetClient(client);
            networking.SendMessageToServer(new QualifyingPlayerLoaded());

            var seen = new List<UDPMessageBase>();
            PumpUntil(() => seen.OfType<RaceFinished>().Any(), () =>
            {
                networking.Update();
                foreach (UDPMessageBase message in client.Take())
                {
                    seen.Add(message);
                    if (message is QualifyingResults)
                    {
                        networking.SendMessageToServer(new QualifyingPlayerFinishedAnim());
                        networking.SendMessageToServer(new QualifyingPlayerReadyUp(true));
                    }
                }
            }, 60);

            Assert.Contains(seen, m => m is PlayerSwappedForBot);
            Assert.Equal(1 + 2 * k_teams, seen.OfType<QualifyingResults>().Single().LapTimes.Length);
            Assert.Contains(seen, m => m is RaceStarted);
            List<RaceTickFast> ticks = seen.OfType<RaceTickFast>().Where(t => t.RaceTime > 0f).ToList();
            Assert.True(ticks.Count > 10);
            Assert.All(ticks, t => Assert.Equal(1 + 2 * k_teams, t.TickUpdates.Length));
            Assert.True(ticks.Last().RaceTime > ticks.First().RaceTime);
            Assert.True(ticks.Last().TickUpdates[CarIndex(0, 0)].ElapsedSectors > ticks.First().TickUpdates[CarIndex(0, 0)].ElapsedSectors);
            Assert.InRange(seen.OfType<RaceFinished>().First().Winner, 0, k_teams - 1);
            Assert.Equal(SessionInfo.SessionConnectionState.Connected, networking.GetSessionInfo().GetState());

            // The server reported the result against the key.
            PumpUntil(() => rest.FindMatch(match.Key).ResultReported, () => { }, 5);
            Assert.True(rest.FindMatch(match.Key).ResultReported);
        }
        finally
        {
            networking?.Stop();
            server.Stop();
            rest.Stop();
            SessionInfo.serverId = null;
        }
    }

    [Fact]
    public void RaceServerRefusesAWrongMatchmakingKey()
    {
        var rest = new RestServer();
        rest.Start(0);
        var server = new RaceServer(rest);
        server.AddTrack(k_trackGuid, OvalLayout());
        server.Start(0);
        ClientToServerNetworking impostor = null;
        ClientToServerNetworking player = null;
        try
        {
            Matchmade match = Matchmake(rest);
            var impostorAwaiter = new MatchmakingAwaiter();
            impostor = Connect(match, Guid.NewGuid().ToString(), server.Port, impostorAwaiter);
            impostorAwaiter.SetNetworkingClient(impostor);
            impostor.Start();
            PumpUntil(() => false, impostorAwaiter.Update, 2);

            Assert.Equal(MatchmakingAwaiter.MatchmakingState.InProgress, impostorAwaiter.m_state);
            Assert.Equal(0, impostor.GetSessionInfo().timeLastReceived);
            impostor.Stop();

            // The same match with its own key gets its race.
            var awaiter = new MatchmakingAwaiter();
            player = Connect(match, match.Key, server.Port, awaiter);
            awaiter.SetNetworkingClient(player);
            player.Start();
            PumpUntil(() => awaiter.m_state != MatchmakingAwaiter.MatchmakingState.InProgress, awaiter.Update, 10);
            Assert.Equal(MatchmakingAwaiter.MatchmakingState.Found, awaiter.m_state);
        }
        finally
        {
            impostor?.Stop();
            player?.Stop();
            server.Stop();
            rest.Stop();
            SessionInfo.serverId = null;
        }
    }

    #endregion
}
