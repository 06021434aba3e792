namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Sent by a client to call one of its drivers into the pits for a tyre type; None cancels the stop
        ///
        ///</summary>
    public class SetPitState : UDPReliableMessageBase
    {
        public byte DriverIndex;
        public ETyreType Tyres;
        public SetPitState(int driverIndex, ETyreType tyres)
        {
            DriverIndex = (byte)driverIndex;
            Tyres = tyres;
        }

        public SetPitState(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.SetPitState;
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
