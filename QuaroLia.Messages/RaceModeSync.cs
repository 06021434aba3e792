/*
 * Tells the peer which RaceMode to switch to, as a reliable message whose payload is the mode cast
 * to one byte.
 */
namespace QuaroLia.Messages
{
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Message to switch from connected to race mode
        ///
        ///</summary>
    public class RaceModeSync : UDPReliableMessageBase
    {
        public RaceMode Current;

        public RaceModeSync(RaceMode mode)
        {
            Current = mode;
        }

        public RaceModeSync(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.RaceModeSync;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override void Serialize(List<byte> bytes)
        {
            // Only the low byte of the enum value is sent, so RaceMode values must fit in 0–255 to
            // round-trip.
            bytes.Add((byte)Current);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            // A byte with no matching RaceMode member still casts, yielding an unnamed enum value.
            Current = (RaceMode)reader.ReadByte();
        }
    }
}
