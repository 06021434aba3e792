/*
 * Runs the REST and race servers on the loopback address and takes one client session through
 * matchmaking and a whole race. Matchmake walks the REST sign-in chain, each reply's token
 * authorising the next call, and returns the race key and ids. Connect turns those into a
 * SessionInfo and a ClientToServerNetworking. PumpUntil polls on the test thread until a condition
 * holds or time runs out. Servers are started with port 0 and stopped in finally blocks, together
 * with resetting the static serverId.
 */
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
using Host;
using Newtonsoft.Json.Linq;
using QuaroLia;
using QuaroLia.Messages;
using Xunit;
using Zalnovia.Core.UDP;

/// <summary>
/// The online race's handshake as a client sees it: ClientToServerNetworking (the Zalnovia.Core.UDP
/// session with the QuaroLia.Messages race messages) against the race server on 127.0.0.1, a
/// recorder in the client's part (RaceFlowTests run the race through the game's own ClientRace).
/// </summary>
public class RaceTests
{
    /// <summary>
    /// Twelve teams of two drivers. Every per-car array checked below has 1 + 2 × 12 = 25 entries,
    /// which CarIndex accounts for.
    /// </summary>
    private const string k_trackGuid = FirstScene.TrackLayoutGuid;
    private const int k_teams = 12;

    /// <summary>
    /// Takes what the server sends, as ClientRace does, and keeps it for the test.
    /// </summary>
    private class Recorder : IClientNetworkReceiver
    {
        /// <summary>
        /// A concurrent queue lets HandleNetworkMessage enqueue from whichever thread delivers
        /// while the test thread drains it.
        /// </summary>
        public readonly ConcurrentQueue<UDPMessageBase> Received = new ConcurrentQueue<UDPMessageBase>();

        public void HandleNetworkMessage(UDPMessageBase message)
        {
            Received.Enqueue(message);
        }

        /// <summary>
        /// Drains everything queued so far. Messages arriving after the queue is found empty wait
        /// for the next call.
        /// </summary>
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
    /// Slot 0 is skipped, then two slots per team: team 0's drivers are 1 and 2, and team 3's first
    /// driver is 1 + 6 + 0 = 7.
    /// </summary>
    private static int CarIndex(int team, int driver)
    {
        return 1 + team * 2 + driver;
    }

    private class Matchmade
    {
        public string Key;
        public ushort PlayerId;
        public byte SessionId;
        public string ServiceId;
    }

    /// <summary>
    /// Posts JSON synchronously by blocking on the tasks, adding a bearer token when one is given.
    /// Any status but OK fails the test with the path and the reply text.
    /// </summary>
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
            // Each step hands a token to the next: the registration token authorises register, its
            // login token authorises login_v2, and the access token authorises the rest.
            string registration = (string)Post(http, rest.BaseUrl, "reg/factory", null, new JObject { ["appId"] = "test", ["appVersion"] = "1.0.00", ["deviceId"] = Guid.NewGuid().ToString() })["registrationToken"];
            string login = (string)Post(http, rest.BaseUrl, "api/game/register", registration, new JObject { ["gmtOffset"] = 0 })["loginToken"];
            string access = (string)Post(http, rest.BaseUrl, "api/game/login_v2", login, new JObject())["accessToken"];
            // Claimed before matchmaking, whose loadout names the two starter driver cards.
            Post(http, rest.BaseUrl, "api/game/claimstartercards", access, new JObject());
            var loadout = new JObject
            {
                ["driver1"] = "d0000000-0000-4000-8000-000000000001",
                ["driver2"] = "d0000000-0000-4000-8000-000000000002"
            };
            JObject reply = Post(http, rest.BaseUrl, "api/game/matchmake", access, new JObject { ["seriesIndex"] = 0, ["loadout"] = loadout });
            // The JSON numbers are read as long and narrowed to the ushort and byte that
            // SessionInfo takes.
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
        // The session and player ids come from the matchmaking reply. The secret is the one value
        // the second test varies, giving a wrong key to one client and the right key to the other.
        var info = new SessionInfo(ProtocolIds.DefaultClientApplication, 2, match.SessionId, match.PlayerId, true);
        info.updateRequestPerSecond = 5;
        info.SetSecret(secret);
        info.remoteAddress = new IPEndPoint(IPAddress.Loopback, port);
        // serverId is static, so it affects every session in the process. Each test sets it back
        // to null in its finally.
        SessionInfo.serverId = match.ServiceId.ToCharArray();
        return new ClientToServerNetworking(client, info);
    }

    private static void PumpUntil(Func<bool> done, Action pump, double seconds)
    {
        var clock = Stopwatch.StartNew();
        // Polls every 5 ms and returns silently on timeout, so the caller's next assertion reports
        // a failure.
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
        // Started with 0; the race server's actual port is read back from Port when connecting.
        rest.Start(0);
        var server = new RaceServer(rest);
        server.AddTrack(k_trackGuid, FirstScene.Layout());
        server.Speed = 40f;
        server.Start(0);
        ClientToServerNetworking networking = null;
        try
        {
            Matchmade match = Matchmake(rest);
            var awaiter = new MatchmakingAwaiter();
            networking = Connect(match, match.Key, server.Port, awaiter);
            // The awaiter is given the session before Start, so it is ready for the first message.
            awaiter.SetNetworkingClient(networking);
            networking.Start();

            // Waits up to 10 seconds for the awaiter to leave InProgress. It must end in Found,
            // holding the RaceReady that is checked next.
            PumpUntil(() => awaiter.m_state != MatchmakingAwaiter.MatchmakingState.InProgress, awaiter.Update, 10);
            Assert.Equal(MatchmakingAwaiter.MatchmakingState.Found, awaiter.m_state);
            RaceReady raceReady = awaiter.GetRaceReady();
            Assert.Equal(new Guid(k_trackGuid), raceReady.TrackGUID);
            Assert.Equal(3, raceReady.LapCount);
            Assert.Equal(0, raceReady.PlayerTeamIndex);
            Assert.Equal(1, raceReady.RivalTeamIndex);
            // The rival's first driver must be the starter driver that this client's own loadout
            // named.
            Assert.Equal("d0000000-0000-4000-8000-000000000001", raceReady.Rival.Loadout.m_driver1Component.Guid);

            var client = new Recorder();
            // From here the recorder receives the race messages in place of the awaiter.
            // QualifyingPlayerLoaded is the client's first race message.
            networking.SetClient(client);
            networking.SendMessageToServer(new QualifyingPlayerLoaded());

            var seen = new List<UDPMessageBase>();
            PumpUntil(() => seen.OfType<RaceFinished>().Any(), () =>
            {
                networking.Update();
                foreach (UDPMessageBase message in client.Take())
                {
                    seen.Add(message);
                    // The results are answered at once with the finished-animation and ready-up
                    // messages. The loop relies on these to reach RaceStarted and RaceFinished
                    // within 60 seconds.
                    if (message is QualifyingResults)
                    {
                        networking.SendMessageToServer(new QualifyingPlayerFinishedAnim());
                        networking.SendMessageToServer(new QualifyingPlayerReadyUp(true));
                    }
                }
            }, 60);

            Assert.Contains(seen, m => m is PlayerSwappedForBot);
            // One lap time per car: 1 + 2 × 12 = 25 entries, the same count every fast tick must
            // carry.
            Assert.Equal(1 + 2 * k_teams, seen.OfType<QualifyingResults>().Single().LapTimes.Length);
            Assert.Contains(seen, m => m is RaceStarted);
            // Ticks at race time zero are dropped, so the first and last ticks compared show
            // progress.
            List<RaceTickFast> ticks = seen.OfType<RaceTickFast>().Where(t => t.RaceTime > 0f).ToList();
            Assert.True(ticks.Count > 10);
            Assert.All(ticks, t => Assert.Equal(1 + 2 * k_teams, t.TickUpdates.Length));
            Assert.True(ticks.Last().RaceTime > ticks.First().RaceTime);
            // Team 0's first driver, in slot 1, must have passed more sectors by the last tick
            // than by the first.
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
            // Connect stored the match's serviceId in this static field, so it is cleared for
            // later sessions.
            SessionInfo.serverId = null;
        }
    }

    [Fact]
    public void RaceServerRefusesAWrongMatchmakingKey()
    {
        var rest = new RestServer();
        rest.Start(0);
        var server = new RaceServer(rest);
        server.AddTrack(k_trackGuid, FirstScene.Layout());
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
            // The predicate never holds, so this always pumps for the full 2 seconds.
            PumpUntil(() => false, impostorAwaiter.Update, 2);

            Assert.Equal(MatchmakingAwaiter.MatchmakingState.InProgress, impostorAwaiter.m_state);
            // timeLastReceived still at 0 means the server sent nothing at all to the wrong key,
            // not even a refusal.
            Assert.Equal(0, impostor.GetSessionInfo().timeLastReceived);
            // Stopped before the right key connects with the same session and player ids.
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
}
