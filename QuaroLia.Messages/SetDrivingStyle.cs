namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Sent by a client to change the driving style of one of its drivers
        ///
        ///</summary>
    public class SetDrivingStyle : UDPReliableMessageBase
    {
        public byte DriverIndex;
        public EDrivingStyle Style;
        public SetDrivingStyle(int driverIndex, EDrivingStyle style)
        {
            DriverIndex = (byte)driverIndex;
            Style = style;
        }

        public SetDrivingStyle(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.SetDrivingStyle;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        /// <summary>
        /// Layout is 2 bytes: driver index, then driving style.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(DriverIndex);
            bytes.Add((byte)Style);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            DriverIndex = reader.ReadByte();
            Style = (EDrivingStyle)reader.ReadByte();
        }
    }
}
