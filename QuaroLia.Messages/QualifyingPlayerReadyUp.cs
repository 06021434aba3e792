namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Sent by a client when the player is, or is no longer, ready to start the race
        ///
        ///</summary>
    public class QualifyingPlayerReadyUp : UDPReliableMessageBase
    {
        public bool Ready;
        public QualifyingPlayerReadyUp(bool ready)
        {
            Ready = ready;
        }

        public QualifyingPlayerReadyUp(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.QualifyingPlayerReadyUp;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        /// <summary>
        /// One byte, 1 for ready.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(Ready ? (byte)1 : (byte)0);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            Ready = reader.ReadBool();
        }
    }
}
