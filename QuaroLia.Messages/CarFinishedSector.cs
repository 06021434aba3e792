/*
 * Reports that a car crossed a sector boundary, as a reliable 7-byte payload: car index, sector
 * and lap bytes, then the 4-byte RaceTime float.
 */
namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Called when a car has finished a sector, RaceTime should be *total race time since start*
        ///
        ///</summary>
    public class CarFinishedSector : UDPReliableMessageBase
    {
        public byte CarIndex;
        public byte Sector;
        public byte Lap;
        public float RaceTime;

        /// <summary>
        /// The parameters come in lap-then-sector order, but the payload puts Sector before Lap.
        /// Each int is cut to one byte, so the values must stay within 0–255.
        /// </summary>
        public CarFinishedSector(int carIndex, int lap, int sector, float raceTime)
        {
            CarIndex = (byte)carIndex;
            Lap = (byte)lap;
            Sector = (byte)sector;
            RaceTime = raceTime;
        }

        public CarFinishedSector(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.CarHasFinishedSector;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(CarIndex);
            bytes.Add(Sector);
            bytes.Add(Lap);
            bytes.AddRange(BitConverter.GetBytes(RaceTime));
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            // Must mirror Serialize's order exactly; swapping the Sector and Lap reads would
            // quietly exchange the two values.
            CarIndex = reader.ReadByte();
            Sector = reader.ReadByte();
            Lap = reader.ReadByte();
            RaceTime = reader.ReadFloat();
        }
    }
}
