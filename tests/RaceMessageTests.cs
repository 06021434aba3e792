/*
 * Checks that the race protocol's messages come through the wire intact. Each message gets a
 * header from a session and is written as header then payload; the bytes are read back through
 * ZalnoviaUDPProtocolHeader and F1UDPMessageFactory, and the copy is compared with the original.
 * Most messages are compared field by field through their JSON. The fast tick is compared with
 * tolerances, because its positions, velocities and yaw lose precision on the wire. Other tests
 * check that unknown or cut-off packets come back as null, and that adjusting a tick changes a
 * clone and leaves the original as it was.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using QuaroLia;
using QuaroLia.Messages;
using Xunit;
using Zalnovia.Core.UDP;

public class RaceMessageTests
{
    /// <summary>
    /// One factory serves every test; both RoundTrip and the short-packet test deserialize through
    /// it.
    /// </summary>
    static readonly F1UDPMessageFactory Factory = new F1UDPMessageFactory();

    static byte[] Packet(UDPMessageBase message)
    {
        // CreateHeader fills the header from this session, so the header must exist before
        // SerializeHeader writes it.
        var session = new SessionInfo(ProtocolIds.DefaultClientApplication, F1UDPMessageFactory.c_ProtocolVersion, 1, 7);
        message.CreateHeader(session);
        var bytes = new List<byte>();
        message.SerializeHeader(bytes);
        message.Serialize(bytes);
        return bytes.ToArray();
    }

    static T RoundTrip<T>(T message) where T : UDPMessageBase
    {
        var reader = new ByteArrayReader();
        reader.SetBytes(Packet(message));
        // Reading the header moves the reader to the start of the payload, which is where
        // DeserializeMessage expects to begin.
        var header = new ZalnoviaUDPProtocolHeader(reader);
        Assert.Equal(F1UDPMessageFactory.c_ProtocolVersion, header.protocolId);
        var copy = Factory.DeserializeMessage(header.messageType, reader);
        Assert.IsType<T>(copy);
        // No bytes may be left over: if a payload reads fewer bytes than it wrote, this fails even
        // when every field matches.
        Assert.Equal(0, reader.GetBytesLeft());
        return (T)copy;
    }

    /// <summary>
    /// Compares only the payload: both headers are cleared before serializing to JSON, because the
    /// copy's header comes from the wire and need not match the original object. This clears the
    /// header of the message passed in.
    /// </summary>
    static void AssertSameFields<T>(T message) where T : UDPMessageBase
    {
        T copy = RoundTrip(message);
        message.Header = null;
        copy.Header = null;
        Assert.Equal(JsonConvert.SerializeObject(message), JsonConvert.SerializeObject(copy));
    }

    [Fact]
    public void EveryMessageWithAPayloadSurvivesTheWire()
    {
        // The Guids are random, so these round trips cannot depend on any particular value.
        Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid(), d = Guid.NewGuid();
        // Only two components of the loadout are filled; the rest keep their defaults, so the
        // nested rival data is also checked with default values.
        var loadout = new TeamLoadoutData();
        loadout.m_driver1Component.Guid = a.ToString();
        loadout.m_driver1Component.Level = 3;
        loadout.m_gearboxComponent.Guid = b.ToString();
        loadout.m_gearboxComponent.Level = 7;

        AssertSameFields(new QualifyingSendOut(1, ETyreType.Hard));
        AssertSameFields(new QualifyingPlayerReadyUp(true));
        AssertSameFields(new SetBoost(1, a));
        AssertSameFields(new SetDrivingStyle(1, EDrivingStyle.Push));
        AssertSameFields(new SetPitState(0, ETyreType.Inter));
        AssertSameFields(new SetStartingTyres(1, ETyreType.Soft));
        AssertSameFields(new QualifyingResults(WeatherType.LightRain, 21, new[] { 80.5f, 81.25f, 79f },
            new[] { new QualifyingRun(ETyreType.Soft, 78f), new QualifyingRun(ETyreType.Hard, 79.5f),
                    new QualifyingRun(ETyreType.Soft, 80f), new QualifyingRun(ETyreType.Wet, 90.75f) }));
        AssertSameFields(new QualifyingFinishCountdown(12, true));
        AssertSameFields(new RaceReady(c.ToString(), 5, 0, 1, new PlayerMatchmakingData("Rival", 1234567890123L, 42, loadout)));
        // Without a rival, an empty one goes out.
        RaceReady alone = RoundTrip(new RaceReady(c.ToString(), 5, 0));
        // The first item shows that the Guid sent as a string comes back as a Guid.
        Assert.Equal((c, (byte)5, ""), (alone.TrackGUID, alone.LapCount, alone.Rival.Name));
        AssertSameFields(new RaceCountDown(3));
        AssertSameFields(new RaceFinished(1));
        AssertSameFields(new CarFinishedSector(4, 2, 1, 95.5f));
        AssertSameFields(new CarFinishedLap(4, 88.25f));
        AssertSameFields(new RaceTickSlow(60, 24, new[] { new CarTickSlow { Index = 0, Fuel = 900, GapTime = 0f }, new CarTickSlow { Index = 3, Fuel = 12, GapTime = 1.5f } }));
        AssertSameFields(new WeatherUpdate(new[] { WeatherType.Cloudy, WeatherType.HeavyRain }, new byte[] { 20, 17 }, 120f));
        AssertSameFields(new RaceModeSync(RaceMode.RaceCountDown));
        AssertSameFields(new DebugEndMatch(1));
        AssertSameFields(new DebugCarBreakdown(5));
        AssertSameFields(new PurchaseBoosts(a, 3));
        AssertSameFields(new BoostPurchased(a.ToString(), b.ToString(), 2, 40));
        AssertSameFields(new UpdateTeamLivery(1, a, b, c, d));
        AssertSameFields(new UpdateOpponentBoosts(new[] { a, Guid.Empty }));
        AssertSameFields(new TyresChangeStart(2, ETyreType.Wet));

        // Positions, velocities and yaw are quantised on the wire; the bit fields are exact.
        var tick = new CarTickFast
        {
            index = 2, Yaw = 1.5f, TyreCondition = 87, Skidding = true, NextSpan = -12,
            WorldPosX = -350.25f, WorldPosY = 612.5f, VelocityX = 31.5f, VelocityY = -4.25f, ElapsedSectors = 9,
            CurrentTyres = ETyreType.Inter, NextTyres = ETyreType.Hard, DrivingStyle = EDrivingStyle.Push,
            PitState = EPitState.Exiting, RetiredState = ERetiredState.RanOutOfTime, ComponentBreakdown = true, RaceRank = 6
        };
        // The second car sets only index, tyres and rank, which shows that each car entry is
        // decoded on its own and kept in order.
        var other = new CarTickFast { index = 5, CurrentTyres = ETyreType.Soft, RaceRank = 1 };
        RaceTickFast fast = RoundTrip(new RaceTickFast(new[] { tick, other }, 65.5f));
        Assert.Equal(65.5f, fast.RaceTime);
        Assert.Equal(2, fast.TickUpdates.Length);
        CarTickFast got = fast.TickUpdates[0];
        Assert.Equal(2, got.index);
        Assert.Equal(5, fast.TickUpdates[1].index);
        Assert.Equal(ETyreType.Soft, fast.TickUpdates[1].CurrentTyres);
        // The tolerances differ by field: 0.025 for yaw, 0.03 for world position and 0.015 for
        // velocity.
        Assert.Equal(1.5f, got.Yaw, 0.025f);
        Assert.Equal(-350.25f, got.WorldPosX, 0.03f);
        Assert.Equal(612.5f, got.WorldPosY, 0.03f);
        Assert.Equal(31.5f, got.VelocityX, 0.015f);
        Assert.Equal(-4.25f, got.VelocityY, 0.015f);
        Assert.Equal((87, true, (short)-12, (byte)9), (got.TyreCondition, got.Skidding, got.NextSpan, got.ElapsedSectors));
        Assert.Equal((ETyreType.Inter, ETyreType.Hard, EDrivingStyle.Push, EPitState.Exiting, ERetiredState.RanOutOfTime),
            (got.CurrentTyres, got.NextTyres, got.DrivingStyle, got.PitState, got.RetiredState));
        // FinishedRace was never set, so it must still be false after the round trip.
        Assert.Equal((true, false, (byte)6), (got.ComponentBreakdown, got.FinishedRace, got.RaceRank));
    }

    [Fact]
    public void AnUnknownOrShortPacketGivesNull()
    {
        var reader = new ByteArrayReader();
        reader.SetBytes(new byte[] { 1, 2, 3 });
        // An unknown message type with a few stray bytes gives null rather than an exception.
        Assert.Null(Factory.DeserializeMessage(250, reader));

        byte[] packet = Packet(new RaceReady(Guid.NewGuid().ToString(), 3, 0, 1, new PlayerMatchmakingData("R", 0, 0, null)));
        var truncated = new ByteArrayReader();
        // The packet is cut to the header plus 10 bytes. After the header is read, only 10 payload
        // bytes remain for a RaceReady that carries a rival, and the test expects null.
        truncated.SetBytes(packet[..(ZalnoviaUDPProtocolHeader.GetSize() + 10)]);
        var header = new ZalnoviaUDPProtocolHeader(truncated);
        Assert.Null(Factory.DeserializeMessage(header.messageType, truncated));
    }

    [Fact]
    public void AClonedTickCanBeAdjustedWithoutChangingTheOriginal()
    {
        var tick = new RaceTickFast(new[] { new CarTickFast { index = 0, WorldPosX = 10f } }, 1f);
        // WithAdjustments adds each vector to the matching car's position: 10 + 5 gives 15, while
        // the original tick keeps 10, so it must work on a copy.
        RaceTickFast moved = tick.WithAdjustments(new[] { new UnityEngineNetStandard.HVector2(5f, 0f) });
        Assert.Equal(15f, moved.TickUpdates[0].WorldPosX);
        Assert.Equal(10f, tick.TickUpdates[0].WorldPosX);
    }
}
