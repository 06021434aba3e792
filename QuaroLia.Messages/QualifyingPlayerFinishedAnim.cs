namespace QuaroLia.Messages
{
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Sent by a client when its qualifying animation has finished
        ///
        ///</summary>
    public class QualifyingPlayerFinishedAnim : UDPReliableMessageBase
    {
        /// <summary>
        /// Carries no payload; the message type alone is the request.
        /// </summary>
        public QualifyingPlayerFinishedAnim() : base() {
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.QualifyingPlayerFinishedAnim;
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
