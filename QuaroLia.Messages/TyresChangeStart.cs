/*
 * Tells remote clients to begin a tyre change for one car, as a reliable 2-byte payload: the car
 * index byte, then the tyre type stored as a byte.
 */
namespace QuaroLia.Messages
{
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Sent from host to remote clients to start a tyre change for the specified car.
        ///
        ///</summary>
    public class TyresChangeStart : UDPReliableMessageBase
    {
        public byte m_carIndex;
        /// <summary>
        /// Held as a byte so it can be written directly; TyreType casts it back to ETyreType, so
        /// tyre enum values must fit in 0–255.
        /// </summary>
        byte m_tyreType;

        public TyresChangeStart(int carIndex, ETyreType tyreType)
        {
            m_carIndex = (byte)carIndex;
            m_tyreType = (byte)tyreType;
        }

        public TyresChangeStart(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public ETyreType TyreType {
            get { return (ETyreType)m_tyreType; }
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.TyresChangeStart;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(m_carIndex);
            bytes.Add(m_tyreType);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            // Reads in Serialize's order, the car index first and the tyre type second.
            m_carIndex = reader.ReadByte();
            m_tyreType = reader.ReadByte();
        }

    }
}
