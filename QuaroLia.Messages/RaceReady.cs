/*
 * Carries the race setup sent when play switches from qualifying to race: the track Guid, lap
 * count, player and rival team indices, and the rival's matchmaking data. The payload is 16 Guid
 * bytes, then three single bytes, then whatever PlayerMatchmakingData.ToBytes produces, which
 * Deserialize reads back through PlayerMatchmakingData.Deserialize.
 */
namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;
    using Newtonsoft.Json;

    ///<summary>

        /// Sent from host to individual clients to swap from qualifying to race.
        ///
        ///</summary>
    public class RaceReady : UDPReliableMessageBase
    {
        public int PlayerTeamIndex;
        public int RivalTeamIndex;
        public Guid TrackGUID;
        public byte LapCount;
        public PlayerMatchmakingData Rival;

        public RaceReady(string trackGUID, int lapCount, int playerTeamIndex, int rivalTeamIndex, PlayerMatchmakingData rivalInfo)
        {
            PlayerTeamIndex = playerTeamIndex;
            RivalTeamIndex = rivalTeamIndex;
            // Guid.Parse throws on a malformed track id string, so construction fails before the
            // message exists.
            TrackGUID = Guid.Parse(trackGUID);
            LapCount = (byte) lapCount;
            Rival = rivalInfo;
        }

        /// <summary>
        /// Leaves Rival null; Serialize then sends an empty rival.
        /// </summary>
        public RaceReady(string trackGUID, int lapCount, int playerTeamIndex)
        {
            PlayerTeamIndex = playerTeamIndex;
            // On the wire -1 becomes the byte 255, and Deserialize reads it into the int as 255,
            // not -1.
            RivalTeamIndex = -1;
            TrackGUID = Guid.Parse(trackGUID);
            LapCount = (byte) lapCount;
        }

        public RaceReady(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override int GetMessagePayloadType() 
        {
            return (int) F1MessageTypes.RaceReady;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.AddRange(TrackGUID.ToByteArray());
            bytes.Add(LapCount);
            bytes.Add((byte)PlayerTeamIndex);
            bytes.Add((byte)RivalTeamIndex);
            // Sends a placeholder PlayerMatchmakingData when Rival is null, which keeps the
            // payload shape fixed so that Deserialize always finds rival bytes to read.
            bytes.AddRange((Rival ?? new PlayerMatchmakingData("", 0, 0, null)).ToBytes());
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            TrackGUID = new Guid(reader.ReadBytes(16));
            LapCount = reader.ReadByte();
            PlayerTeamIndex = reader.ReadByte();
            RivalTeamIndex = reader.ReadByte();
            Rival = PlayerMatchmakingData.Deserialize(reader);
        }
    }
}
