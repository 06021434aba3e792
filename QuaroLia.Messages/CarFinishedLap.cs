/*
 * Reports one car's lap time as a reliable message with a 5-byte payload: the 4-byte float
 * LapTime, then the car index byte.
 */
namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Called when a car has finished a lap
        ///
        ///</summary>
    public class CarFinishedLap : UDPReliableMessageBase
    {
        public float LapTime;
        public byte m_carIndex;

        public CarFinishedLap(int carIndex, float lapTime)
        {
            // The wire carries a single byte, so car indices above 255 lose their high bits here.
            m_carIndex = (byte)carIndex;
            LapTime = lapTime;
        }

        public CarFinishedLap(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.CarHasFinishedLap;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.AddRange(BitConverter.GetBytes(LapTime));
            bytes.Add(m_carIndex);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            // Reads in the same order Serialize writes, the float first and the index byte second.
            LapTime = reader.ReadFloat();
            m_carIndex = reader.ReadByte();
        }
    }

}
