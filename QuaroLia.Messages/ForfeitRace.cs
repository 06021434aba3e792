namespace QuaroLia.Messages
{
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Sent by a client that gives up the race
        ///
        ///</summary>
    public class ForfeitRace : UDPReliableMessageBase
    {
        /// <summary>
        /// Carries no payload; the message type alone is the request.
        /// </summary>
        public ForfeitRace() : base() {
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.ForfeitRace;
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
