/*
 * Marks the start of the race as a reliable message with an empty payload. The factory creates it
 * without reading from the stream, so the type number alone carries the event.
 */
namespace QuaroLia.Messages
{
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// The race has started
        ///
        ///</summary>
    public class RaceStarted : UDPReliableMessageBase
    {
        public RaceStarted() : base() {
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.RaceStarted;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override void Serialize(List<byte> bytes)
        {
        }

        public override void Deserialize(ByteArrayReader reader)
        {
        }
    }

}
