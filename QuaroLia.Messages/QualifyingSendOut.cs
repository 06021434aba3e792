namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Sent by a client to send one of its drivers out on a qualifying run
        ///
        ///</summary>
    public class QualifyingSendOut : UDPReliableMessageBase
    {
        public byte DriverIndex;
        public ETyreType Tyres;
        public QualifyingSendOut(int driverIndex, ETyreType tyres)
        {
            DriverIndex = (byte)driverIndex;
            Tyres = tyres;
        }

        public QualifyingSendOut(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.QualifyingSendOut;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        /// <summary>
        /// Layout is 2 bytes: driver index, then tyre type.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(DriverIndex);
            bytes.Add((byte)Tyres);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            DriverIndex = reader.ReadByte();
            Tyres = (ETyreType)reader.ReadByte();
        }
    }
}
