/*
 * Sends the race start countdown value as an unreliable message whose whole payload is the single
 * Count byte, so counts must lie within 0–255.
 */
namespace QuaroLia.Messages
{
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Sent by server as race is counting down
        ///
        ///</summary>
    public class RaceCountDown : UDPUnreliableMessageBase
    {
        public byte Count;

        public RaceCountDown(byte count)
        {
            Count = count;
        }

        public RaceCountDown(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.RaceCountdown;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(Count);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            // Reads back the single byte written by Serialize; the message has no other fields.
            Count = reader.ReadByte();
        }
    }

}
