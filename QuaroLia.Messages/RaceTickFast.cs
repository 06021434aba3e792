/*
 * Carries the frequent, unreliable snapshot of the listed cars: a 4-byte race time, a 32-bit mask
 * whose set bits name the car indices present, then 16 packed bytes per car. Serialize writes
 * entries in array order, but Deserialize rebuilds them in ascending bit order. TickUpdates must
 * therefore be sorted by index, with no duplicates, to round-trip. WithAdjustments and
 * WithPredictionDataFrom return altered clones rather than changing this tick.
 */
namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using Zalnovia.Core.UDP;
    using Helpers;
    using UnityEngineNetStandard;

    ///<summary>

        /// Represents an unreliable race tick that may arrive late or be dropped
        ///
        ///</summary>
    public class RaceTickFast : UDPUnreliableMessageBase
    {
        public float RaceTime;
        public CarTickFast[] TickUpdates;
        /// <summary>
        /// Bit i is set when the car with index i has an entry; Deserialize uses the count of set
        /// bits as the number of entries.
        /// </summary>
        public uint carIndiciesMask;

        public bool FakeTick;

        public RaceTickFast(CarTickFast[] fastTicks, float raceTime)
        {
            if (fastTicks == null) {
                throw new ArgumentNullException();
            }
            this.RaceTime = raceTime;
            TickUpdates = fastTicks;

            this.carIndiciesMask = 0;
            for (uint i = 0; i < TickUpdates.Length; i++)
            {
                // Each index sets one bit, so indices 0, 2 and 5 give the mask 0b100101, which is
                // 37. A uint shift uses only the low five bits of the count, so indices must be
                // below 32; index 32 would set bit 0 again.
                this.carIndiciesMask |= (((uint) 1) << TickUpdates[i].index);
            }
        }

        public RaceTickFast(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        /// <summary>
        /// Exposes the base header's sequence number and returns 0 when no header is attached.
        /// </summary>
        public uint Sequence {
            get {
                if (Header == null) {
                    return 0;
                }
                return Header.sequence;
            }
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.RaceTickFast;
        }

        public override void Serialize(List<byte> bytes)
        {
            // The sizes in the trailing comments add up to 8 header bytes plus 16 per car, so
            // three cars produce 56 bytes.
            bytes.AddRange(BitConverter.GetBytes(RaceTime)); // 4

            bytes.AddRange(BitConverter.GetBytes(carIndiciesMask)); // 4

            for (int i = 0; i < TickUpdates.Length; i++)
            {
                // for each entry present at bit position, serialize 16 bytes:
                var update = TickUpdates[i];
                bytes.Add(update.GetYawAsByte()); // 1
                // TyreCondition goes in bits 0–6 and Skidding in bit 7, so a condition above 127
                // would collide with the skid flag.
                bytes.Add(ByteExtensions.WithBit(update.TyreCondition, 7, update.Skidding)); // 1
                // NextSpan is written as a signed short; Deserialize reads it as a ushort, and the
                // cast back to short restores the sign.
                bytes.AddRange(BitConverter.GetBytes(update.NextSpan)); // 2
                bytes.AddRange(update.GetWorldPosAsByteArray()); // 4
                bytes.AddRange(update.GetVelocityAsByteArray()); // 4
                bytes.Add(update.ElapsedSectors); // 1
                // Packs four 2-bit fields into one byte: CurrentTyres in bits 0–1, NextTyres in
                // 2–3, DrivingStyle in 4–5 and PitState in 6–7. Each enum value must lie within
                // 0–3.
                byte tyres = 
                    ByteExtensions.WithValue(
                        ByteExtensions.WithValue(
                            ByteExtensions.WithValue(
                                ByteExtensions.WithValue(
                                    0, 0, 2, (byte)update.CurrentTyres
                                ), 2, 2, (byte)update.NextTyres
                            ), 4, 2, (byte)update.DrivingStyle
                        ), 6, 2, (byte)update.PitState
                    );
                bytes.Add(tyres); // 1
                // Puts ComponentBreakdown in bit 0, FinishedRace in bit 1 and RetiredState in bits
                // 2–3, leaving bits 4–7 at zero.
                byte flags = 
                    ByteExtensions.WithValue(
                        ByteExtensions.WithBit(
                            ByteExtensions.WithBit(
                                (byte)0, 0, update.ComponentBreakdown
                            ), 1, update.FinishedRace
                        ), 2, 2, (byte)update.RetiredState
                    );
                bytes.Add(flags); // 1
                bytes.Add(update.RaceRank); // 1

                // total TickUpdate size is 16 bytes
            }
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            RaceTime = reader.ReadFloat();
            carIndiciesMask = reader.ReadUInt32();
            
            // The number of set mask bits fixes how many 16-byte entries follow. An empty mask
            // yields an empty array, and the loop below never runs.
            int numberOfTickUpdates = (int)ByteHelpers.Bitcount(carIndiciesMask);
            TickUpdates = new CarTickFast[numberOfTickUpdates];

            int foundTicks = 0;
            byte index = 0;

            // Walks bit positions upward from 0, reading an entry only where a bit is set, and
            // stops once all counted entries are read; for mask 37 it reads entries for indices 0,
            // 2 and 5.
            while (foundTicks < TickUpdates.Length)
            {
                if ((carIndiciesMask & (1 << index)) > 0)
                {

                    var update = new CarTickFast();
                    update.index = index;
                    update.SetYawFromByte(reader.ReadByte());
                    
                    byte tyreCondition = reader.ReadByte();
                    // Splits the byte back into the 7-bit condition and the skid flag that
                    // Serialize packed together.
                    update.TyreCondition = tyreCondition.ReadValue(0, 7); // [0..6]
                    update.Skidding = tyreCondition.IsBitSet(7); // [7]

                    update.NextSpan = (short) reader.ReadUInt16();

                    ushort posX = reader.ReadUInt16();
                    ushort posY = reader.ReadUInt16();
                    update.SetWorldPosFromUShorts(posX, posY);

                    ushort velX = reader.ReadUInt16();
                    ushort velY = reader.ReadUInt16();
                    update.SetVelocityFromUShorts(velX, velY);
                    update.ElapsedSectors = reader.ReadByte();

                    byte tyres = reader.ReadByte();
                    update.CurrentTyres = (ETyreType) tyres.ReadValue(0, 2);
                    update.NextTyres = (ETyreType) tyres.ReadValue(2, 2);
                    update.DrivingStyle = (EDrivingStyle) tyres.ReadValue(4, 2);
                    update.PitState = (EPitState) tyres.ReadValue(6, 2);

                    byte flags = reader.ReadByte();
                    update.ComponentBreakdown = flags.IsBitSet(0);
                    update.FinishedRace = flags.IsBitSet(1);
                    update.RetiredState = (ERetiredState) flags.ReadValue(2, 2); // [2..3]

                    update.RaceRank = reader.ReadByte();
                    TickUpdates[foundTicks] = update;

                    foundTicks += 1;
                }

                index += 1;
            }
        }

        /// <summary>
        /// Returns positions in TickUpdates order, not indexed by car index.
        /// </summary>
        public UnityEngineNetStandard.HVector2[] GetPositions() {
            var result = new UnityEngineNetStandard.HVector2[this.TickUpdates.Length];
            for (int i = 0; i < result.Length; i++) {
                result[i] = new UnityEngineNetStandard.HVector2(this.TickUpdates[i].WorldPosX, this.TickUpdates[i].WorldPosY);
            }
            return result;
        }

        public float[] GetYaws() {
            var result = new float[this.TickUpdates.Length];
            for (int i = 0; i < result.Length; i++) {
                result[i] = this.TickUpdates[i].Yaw;
            }
            return result;
        }

        /// <summary>
        /// Applies per-car offsets to positions and yaw on a clone, matching offsets to entries by
        /// array position. Each non-null array needs one entry per car, or
        /// ArgumentOutOfRangeException is thrown. The length check runs inside the loop, so with no
        /// cars nothing is checked.
        /// </summary>
        public RaceTickFast WithAdjustments(UnityEngineNetStandard.HVector2[] positionAdjustments = null, float[] yawAdjustments = null) {
            var copy = (RaceTickFast) Clone();
            for (int i = 0; i < copy.TickUpdates.Length; i++) {
                if (positionAdjustments != null) {
                    if (positionAdjustments.Length != copy.TickUpdates.Length) {
                        throw new ArgumentOutOfRangeException(nameof(positionAdjustments), $"positions length {positionAdjustments.Length} did not number of cars in original tick: {TickUpdates.Length}");
                    }
                    copy.TickUpdates[i].WorldPosX += positionAdjustments[i].x;
                    copy.TickUpdates[i].WorldPosY += positionAdjustments[i].y;
                }

                if (yawAdjustments != null) {
                    if (yawAdjustments.Length != copy.TickUpdates.Length) {
                        throw new ArgumentOutOfRangeException(nameof(yawAdjustments), $"yaw length {yawAdjustments.Length} did not number of cars in original tick: {TickUpdates.Length}");
                    }
                    copy.TickUpdates[i].Yaw += yawAdjustments[i];
                }
            }
            return copy;
        }

        /// <summary>
        /// Returns a clone that takes the race time, and each entry's position, yaw, skid flag and
        /// NextSpan, from the other tick. Tyres, style, pit, retirement, breakdown, finish and rank
        /// stay from this one. Entries pair by array position, so both ticks are expected to list
        /// the same cars in the same order.
        /// </summary>
        public RaceTickFast WithPredictionDataFrom(RaceTickFast otherTickFast) {
            var copy = (RaceTickFast) Clone();
             copy.RaceTime = otherTickFast.RaceTime;
            if (otherTickFast.TickUpdates.Length != copy.TickUpdates.Length) {
                throw new ArgumentOutOfRangeException(nameof(TickUpdates), $"adjustment length {otherTickFast.TickUpdates.Length} did not match TickUpdates length {TickUpdates.Length}");
            }
            for (int i = 0; i < copy.TickUpdates.Length; i++) {
                CarTickFast otherUpdate = otherTickFast.TickUpdates[i];
                copy.TickUpdates[i].WorldPosX = otherUpdate.WorldPosX;
                copy.TickUpdates[i].WorldPosY = otherUpdate.WorldPosY;
                copy.TickUpdates[i].Yaw = otherUpdate.Yaw;
                copy.TickUpdates[i].Skidding = otherUpdate.Skidding;
                copy.TickUpdates[i].NextSpan = otherUpdate.NextSpan;
            }
            return copy;
        }
    }

}
