namespace QuaroLia.Messages
{
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Sent by a client when its track has loaded and it is ready for qualifying
        ///
        ///</summary>
    public class QualifyingPlayerLoaded : UDPReliableMessageBase
    {
        /// <summary>
        /// Carries no payload; the message type alone is the request.
        /// </summary>
        public QualifyingPlayerLoaded() : base() {
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.QualifyingPlayerLoaded;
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
