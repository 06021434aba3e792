namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Sent by a client to choose the tyres one of its drivers starts the race on
        ///
        ///</summary>
    public class SetStartingTyres : UDPReliableMessageBase
    {
        public byte DriverIndex;
        public ETyreType Tyres;
        public SetStartingTyres(byte driverIndex, ETyreType tyres)
        {
            DriverIndex = driverIndex;
            Tyres = tyres;
        }

        public SetStartingTyres(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.SetStartingTyres;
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
