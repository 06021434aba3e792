/*
 * Announces the race result as an unreliable message carrying only the winner, as one byte.
 */
namespace QuaroLia.Messages
{
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// The race has finished, this is the result
        ///
        ///</summary>
    public class RaceFinished : UDPUnreliableMessageBase
    {
        /// <summary>
        /// Sent and read back as the same single byte, so the value must fit in 0–255; no other
        /// result data travels with it.
        /// </summary>
        public byte Winner;

        public RaceFinished(byte winner)
        {
            Winner = winner;
        }

        public RaceFinished(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.RaceFinished;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(Winner);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            // Mirrors Serialize by reading the one payload byte.
            Winner = reader.ReadByte();
        }
    }
}
