/*
 * Carries slower per-car updates, fuel and gap time, together with track wetness and temperature,
 * as an unreliable message. The payload is a 4-byte car mask, the two weather bytes, then 6 bytes
 * per car (a 2-byte Fuel and a 4-byte GapTime), so three cars give 24 bytes. As in RaceTickFast,
 * entries are rebuilt in ascending index order, so CarUpdates should be sorted by Index without
 * duplicates.
 */
namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;
    
    ///<summary>

        /// Updates sent by server at 2hz (~500ms)
        ///
        ///</summary>
    public class RaceTickSlow : UDPUnreliableMessageBase
    {
        public byte TrackWetness;
        public byte Temperature;
        public uint carIndicesMask;
        public CarTickSlow[] CarUpdates;

        public RaceTickSlow(byte trackWetness, byte temperature, CarTickSlow[] carUpdates) {
            this.TrackWetness = trackWetness;
            this.Temperature = temperature;
            this.CarUpdates = carUpdates;
            for (uint i = 0; i < carUpdates.Length; i++)
            {
                // Each car's Index sets one bit, and indices must be below 32 because the shift
                // count wraps at 32.
                this.carIndicesMask |= (((uint) 1) << carUpdates[i].Index);
            }
        }

        public RaceTickSlow(ByteArrayReader reader)
        {
            Deserialize(reader);
        }
        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.RaceTickSlow;
        }

        public override void Serialize(List<byte> bytes)
        {
            // Unlike RaceTickFast, the mask comes first here, ahead of the two weather bytes.
            bytes.AddRange(BitConverter.GetBytes(carIndicesMask));
            bytes.Add(TrackWetness);
            bytes.Add(Temperature);
            foreach(var r in CarUpdates) {
                bytes.AddRange(BitConverter.GetBytes(r.Fuel));
                bytes.AddRange(BitConverter.GetBytes(r.GapTime));
            }
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            carIndicesMask = reader.ReadUInt32();
            TrackWetness = reader.ReadByte();
            Temperature = reader.ReadByte();
            
            // The set-bit count decides how many 6-byte entries are read. The loop then assigns
            // indices in ascending bit order, so mask 0b101 gives indices 0 and 2.
            int numberOfTickUpdates = (int)ByteHelpers.Bitcount(carIndicesMask);
            CarUpdates = new CarTickSlow[numberOfTickUpdates];

            int foundTicks = 0;
            byte index = 0;

            while (foundTicks < CarUpdates.Length)
            {
                if ((carIndicesMask & (1 << index)) > 0)
                {

                    var update = new CarTickSlow();
                    update.Index = index;
                    update.Fuel = (ushort) reader.ReadUInt16();
                    update.GapTime = reader.ReadFloat();
                    CarUpdates[foundTicks] = update;

                    foundTicks += 1;
                }

                index += 1;
            }
        }

    }
}
