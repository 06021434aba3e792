/*
 * A reliable UDP debug message whose whole payload is the winning team's index in one byte.
 * Serialize writes it and Deserialize reads it back. Its payload type is
 * F1MessageTypes.DebugEndMatch, which is 31, and it uses the protocol id of F1UDPMessageFactory.
 */
namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Debug request: the match ends at once with the given team as the winner
        ///
        ///</summary>
    public class DebugEndMatch : UDPReliableMessageBase
    {
        public byte WinnerTeamIndex;
        public DebugEndMatch(int winnerTeamIndex)
        {
            // The cast to byte is unchecked, so a team index of -1 becomes 255 in the message.
            WinnerTeamIndex = (byte)winnerTeamIndex;
        }

        public DebugEndMatch(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.DebugEndMatch;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(WinnerTeamIndex);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            WinnerTeamIndex = reader.ReadByte();
        }
    }
}
