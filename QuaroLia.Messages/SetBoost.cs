namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Sent by a client to equip a boost on one of its drivers; an empty GUID removes it
        ///
        ///</summary>
    public class SetBoost : UDPReliableMessageBase
    {
        public byte DriverIndex;
        public Guid BoostId;
        public SetBoost(int driverIndex, Guid boostId)
        {
            DriverIndex = (byte)driverIndex;
            BoostId = boostId;
        }

        public SetBoost(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.SetBoost;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        /// <summary>
        /// Layout is 17 bytes: driver index, then the boost GUID.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(DriverIndex);
            bytes.AddRange(BoostId.ToByteArray());
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            DriverIndex = reader.ReadByte();
            BoostId = new Guid(reader.ReadBytes(16));
        }
    }
}
