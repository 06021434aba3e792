/*
 * Sends the qualifying finish countdown as an unreliable message with a 3-byte payload: the 2-byte
 * Count, then one byte for RivalReady.
 */
namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Called when the qualifying is over and race finish is counting down
        ///
        ///</summary>
    public class QualifyingFinishCountdown : UDPUnreliableMessageBase
    {
        public ushort Count;
        public bool RivalReady;

        public QualifyingFinishCountdown(ushort count, bool rivalReady)
        {
            Count = count;
            RivalReady = rivalReady;
        }

        public QualifyingFinishCountdown(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.QualifyingFinishCountdown;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.AddRange(BitConverter.GetBytes(Count));
            // Writes the flag as 1 or 0, and Deserialize turns that byte back into a bool with
            // ReadBool.
            bytes.Add(RivalReady ? (byte)1 : (byte)0);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            // Must follow Serialize's order, reading the ushort before the flag byte.
            Count = reader.ReadUInt16();
            RivalReady = reader.ReadBool();
        }
    }
}
