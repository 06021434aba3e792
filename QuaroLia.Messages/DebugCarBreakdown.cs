/*
 * A reliable UDP debug message that carries one car index as a single byte. Serialize writes only
 * that byte, and the reader constructor reads it back through Deserialize.
 */
namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Debug request: the given car breaks down
        ///
        ///</summary>
    public class DebugCarBreakdown : UDPReliableMessageBase
    {
        public byte CarIndex;
        public DebugCarBreakdown(int carIndex)
        {
            // The int is cast to byte without a check, so an index outside 0 to 255 wraps; for
            // example, 256 is sent as 0.
            CarIndex = (byte)carIndex;
        }

        public DebugCarBreakdown(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.DebugCarBreakdown;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(CarIndex);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            CarIndex = reader.ReadByte();
        }
    }
}
