namespace QuaroLia.Messages
{
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Debug request: the current lap becomes the last one
        ///
        ///</summary>
    public class DebugMakeThisFinalLap : UDPReliableMessageBase
    {
        /// <summary>
        /// Carries no payload; the message type alone is the request.
        /// </summary>
        public DebugMakeThisFinalLap() : base() {
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.DebugMakeThisFinalLap;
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
