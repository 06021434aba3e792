/*
 * Tests the UDP session layer that the race messages travel over. SessionInfo tracks what was sent
 * and received: replies acknowledge messages, unanswered ones are resent under a new sequence, and
 * a session that stays silent past its timeout counts as disconnected. ServerSessionMessageHandler
 * accepts only messages whose headers were made with the same secret and left unchanged. A
 * base-protocol rate message updates a session's timings. Two ZalnoviaUDPClients on loopback
 * exchange race messages, and packets of another protocol are dropped. SessionInfo.serverId is
 * static, so each test sets it first, and the test that changes it clears it again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QuaroLia;
using QuaroLia.Messages;
using Xunit;
using Zalnovia.Core.UDP;

public class UdpSessionTests
{
    /// <summary>
    /// Every session points at a loopback address so that headers and sends have a remote end; the
    /// secret goes in through SetSecret and is null by default.
    /// </summary>
    static SessionInfo NewSession(string secret = null)
    {
        var session = new SessionInfo(ProtocolIds.DefaultClientApplication, F1UDPMessageFactory.c_ProtocolVersion, 1, 3);
        session.remoteAddress = new IPEndPoint(IPAddress.Loopback, 9);
        session.SetSecret(secret);
        return session;
    }

    /// <summary>
    /// Nothing goes on the network here: the message gets its header and is recorded in the
    /// session's sent list as if it had just been sent.
    /// </summary>
    static ZalnoviaUDPProtocolHeader Send(SessionInfo from, UDPMessageBase message)
    {
        message.CreateHeader(from);
        from.TrackSent(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), message);
        return message.Header;
    }

    [Fact]
    public void AcknowledgesWhatArrivedAndResendsWhatDidNot()
    {
        SessionInfo.serverId = null;
        SessionInfo client = NewSession(), server = NewSession();
        var handler = new ServerSessionMessageHandler(client, new F1UDPMessageFactory());
        // Sends four laps with times 61 to 64, one for each i in 1 to 4.
        var sent = Enumerable.Range(1, 4).Select(i => Send(client, new CarFinishedLap(i, 60f + i))).ToArray();
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // Sent and not yet answered, the session waits; unanswered past the timeout, it is dropped.
        Assert.Equal(SessionInfo.SessionConnectionState.Waiting, client.GetState());
        // Moving the last send back by one more than the timeout is enough to turn Waiting into
        // Disconnected.
        client.timeLastSent -= client.timeoutMilliseconds + 1;
        Assert.Equal(SessionInfo.SessionConnectionState.Disconnected, client.GetState());

        // The server receives 1, then 3 (2 is late), then 2 out of order; 4 is lost.
        server.TrackReceive(now, sent[0]);
        server.TrackReceive(now, sent[2]);
        server.TrackReceive(now, sent[1]);
        var reply = new RaceCountDown(3);
        reply.CreateHeader(server);
        // Because the reply's header comes from the server session, it acknowledges what the
        // server took in. TrackReceive returns those sequences and marks the client connected
        // again.
        uint[] acknowledged = client.TrackReceive(now, reply.Header);
        Assert.Equal(SessionInfo.SessionConnectionState.Connected, client.GetState());

        // The acknowledged sequences are 1, 2 and 3 even though 2 arrived after 3, which shows
        // this session numbers its messages from 1.
        Assert.Equal(new uint[] { 1, 2, 3 }, acknowledged.OrderBy(s => s));
        // Acknowledged messages leave the sent list; only the lost fourth one stays.
        Assert.Equal(new[] { sent[3].sequence }, client.sentMessages.Keys);

        // With a negative retry timeout every pending message is due at once; the one resent is
        // lap 4 (60 + 4 = 64), under a sequence newer than its first one.
        client.retryTimeout = -1;
        var resent = handler.GetMessagesToSend().OfType<CarFinishedLap>().Single();
        Assert.Equal(64f, resent.LapTime);
        Assert.True(resent.Header.sequence > sent[3].sequence);
    }

    [Fact]
    public void AcceptsAProofMadeWithTheSessionSecretOnly()
    {
        SessionInfo.serverId = "SRV00042".ToCharArray();
        string secret = Guid.NewGuid().ToString();
        var server = new ServerSessionMessageHandler(NewSession(secret), new F1UDPMessageFactory());

        // Three headers are checked. The first is made with the server's secret. The second is
        // made with a different secret. The third is made with the right secret, but its sequence
        // is changed after CreateHeader built the header. Only the first passes.
        var honest = new SetDrivingStyle(0, EDrivingStyle.Eco);
        honest.CreateHeader(NewSession(secret));
        var forged = new SetDrivingStyle(0, EDrivingStyle.Push);
        forged.CreateHeader(NewSession(Guid.NewGuid().ToString()));
        var replayed = new SetDrivingStyle(0, EDrivingStyle.Push);
        replayed.CreateHeader(NewSession(secret));
        replayed.Header.sequence++;

        Assert.True(server.ValidateMessage(honest));
        Assert.False(server.ValidateMessage(forged));
        Assert.False(server.ValidateMessage(replayed));
        SessionInfo.serverId = null;
    }

    /// <summary>
    /// Accepts every message, so the rate test runs through the packet path without needing a valid
    /// header.
    /// </summary>
    private class ClientHandler : DefaultSessionMessageHandler
    {
        public ClientHandler(SessionInfo info) : base(info, new F1UDPMessageFactory())
        {
        }

        public override bool ValidateMessage(UDPMessageBase messageBase)
        {
            return true;
        }
    }

    [Fact]
    public void AppliesTheRatesABaseMessageChanges()
    {
        SessionInfo.serverId = null;
        var client = NewSession();
        var change = new UDPBaseAdjustRateMessage(50, 400, 3000);
        // The header comes from a session with the base protocol's version, so the base message is
        // built as it would arrive from the base layer.
        change.CreateHeader(new SessionInfo(ProtocolIds.DefaultClientApplication, UDPBaseMessageFactory.udpBaseProtocolVersion, 1, 3));
        var bytes = new List<byte>();
        change.SerializeHeader(bytes);
        change.Serialize(bytes);
        var reader = new ByteArrayReader();
        reader.SetBytes(bytes.ToArray());

        // The reader is shared: the header is read from it first, and the packet's payload is read
        // from where the header ended.
        new ClientHandler(client).RecievePacket(new ReceivedPacket(reader, new ZalnoviaUDPProtocolHeader(reader), client.remoteAddress));

        // The three values from the message end up as update frequency, retry timeout and session
        // timeout.
        Assert.Equal((50, 400L, 3000L), (client.updateFrequnecyInMilliseconds, client.retryTimeout, client.timeoutMilliseconds));
    }

    /// <summary>
    /// Binding to port 0 lets the system pick a free port; the socket is closed again before the
    /// port is handed out.
    /// </summary>
    static int FreePort()
    {
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }
    }

    /// <summary>
    /// Polls the client every 10 ms for up to 5 seconds and feeds each packet to the handler. It
    /// returns the first message the handler accepted, or null if none arrived in time.
    /// </summary>
    static UDPMessageBase Receive(ZalnoviaUDPClient udp, DefaultSessionMessageHandler handler)
    {
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < 5000)
        {
            foreach (ReceivedPacket packet in udp.GetMessages())
            {
                handler.RecievePacket(packet);
            }
            var messages = handler.GetReceivedMessages();
            if (messages.Count > 0)
            {
                return messages[0];
            }
            Thread.Sleep(10);
        }
        return null;
    }

    [Fact]
    public void TwoClientsOnLoopbackExchangeMessages()
    {
        SessionInfo.serverId = null;
        int portA = FreePort(), portB = FreePort();
        var a = new ZalnoviaUDPClient();
        var b = new ZalnoviaUDPClient();
        a.Init(portA, ProtocolIds.DefaultClientApplication);
        b.Init(portB, ProtocolIds.DefaultClientApplication);
        a.Start();
        b.Start();
        try
        {
            SessionInfo sessionA = NewSession(), sessionB = NewSession();
            // Only A is told where to send; B learns A's address from the packet that arrives,
            // which the test checks after the first exchange.
            sessionA.remoteAddress = new IPEndPoint(IPAddress.Loopback, portB);
            var handlerA = new ServerSessionMessageHandler(sessionA, new F1UDPMessageFactory());
            var handlerB = new ServerSessionMessageHandler(sessionB, new F1UDPMessageFactory());

            // A packet of another protocol is not taken in, even with the base protocol's version.
            var foreign = new byte[ZalnoviaUDPProtocolHeader.GetSize()];
            foreign[0] = 7;
            foreign[1] = UDPBaseMessageFactory.udpBaseProtocolVersion;
            using (var other = new UdpClient())
            {
                other.Send(foreign, foreign.Length, new IPEndPoint(IPAddress.Loopback, portB));
            }
            // The pause gives the foreign packet time to arrive before the test checks that B took
            // in nothing.
            Thread.Sleep(200);
            Assert.Empty(b.GetMessages());

            var request = new SetPitState(1, ETyreType.Hard);
            request.CreateHeader(sessionA);
            Assert.True(a.Send(request, sessionA));
            var got = Assert.IsType<SetPitState>(Receive(b, handlerB));
            Assert.Equal((1, ETyreType.Hard), (got.DriverIndex, got.Tyres));
            Assert.Equal(portA, sessionB.remoteAddress.Port);

            var answer = new CarFinishedLap(1, 71.5f);
            answer.CreateHeader(sessionB);
            Assert.True(b.Send(answer, sessionB));
            Assert.Equal(71.5f, Assert.IsType<CarFinishedLap>(Receive(a, handlerA)).LapTime);
            // B's answer carries its acknowledgement of A's request, so A's sent list is empty
            // again.
            Assert.Empty(sessionA.sentMessages);
        }
        finally
        {
            // Both clients are stopped even if an assertion fails, so their sockets do not stay
            // open into other tests.
            a.Stop();
            b.Stop();
        }
    }
}
