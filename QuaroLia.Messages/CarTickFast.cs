/*
 * Holds one car's fast-changing state and converts yaw, position and velocity between float fields
 * and compact byte forms. RaceTickFast packs each instance into 16 bytes, using these helpers for
 * the scaled values and its own bit packing for the tyre, style, pit and flag fields, whose widths
 * the field comments give.
 */
namespace QuaroLia.Messages
{
    using System;
    using Helpers;
    using UnityEngineNetStandard;


    ///<summary>

        /// The unreliable fast updating parameters for each car that determines its state on screen
        ///
        ///</summary>
    public struct CarTickFast
    {
        /// <summary>
        /// Gives the bit position of this car in RaceTickFast's car mask, so it must be below 32
        /// for that mask.
        /// </summary>
        public byte index;
        public float Yaw; // in radians
        /// <summary>
        /// Only 7 bits travel, because bit 7 of the same byte carries Skidding.
        /// </summary>
        public byte TyreCondition; // 0-100, 7 bits
        public short NextSpan; // time remaining until the next sector,0 for none
        public float WorldPosX;
        public float WorldPosY;
        public float VelocityX;
        public float VelocityY; // in splines/second
        public byte ElapsedSectors;
        public ETyreType CurrentTyres;
        public ETyreType NextTyres;
        public EDrivingStyle DrivingStyle; // 2 bits
        public EPitState PitState; // 2 bits only
        public ERetiredState RetiredState; // 2 bits only
        public bool Braking; // 1 bit only
        public bool Skidding; // 1 bit only
        public bool ComponentBreakdown;
        public bool FinishedRace; // 1 bit only
        public byte RaceRank;

        /// <summary>
        /// Wraps the yaw with MathHelpers.WrapYaw, then scales it against 6.2831855, one full turn
        /// in radians, into a single byte, so at most 256 distinct angles survive.
        /// </summary>
        public byte GetYawAsByte() {
            return MathHelpers.RemapToByte(MathHelpers.WrapYaw(Yaw), 6.2831855f);
        }

        public void SetYawFromByte(byte byteYaw) {
            Yaw = MathHelpers.RemapToFloat(byteYaw, 6.2831855f);
        }

        public byte[] GetWorldPosAsByteArray() {
            // Scales both axes against 2000 into a ushort and emits each as two bytes in
            // BitConverter's machine byte order, x before y.
            ushort xAsShort = MathHelpers.RemapToUShort(WorldPosX, 2000f);
            ushort yAsShort = MathHelpers.RemapToUShort(WorldPosY, 2000f);
            byte[] xBytes = BitConverter.GetBytes(xAsShort);
            byte[] yBytes = BitConverter.GetBytes(yAsShort);
            return new[] {xBytes[0], xBytes[1], yBytes[0], yBytes[1]};
        }

        public void SetWorldPosFromUShorts(ushort x, ushort y) {
            WorldPosX = MathHelpers.RemapToFloat(x, 2000f);
            WorldPosY = MathHelpers.RemapToFloat(y, 2000f);
        }

        public byte[] GetVelocityAsByteArray() {
            // Uses the same two-ushort layout as position, but scales against 1000.
            ushort velocityXAsShort = MathHelpers.RemapToUShort(VelocityX, 1000f);
            ushort velocityYAsShort = MathHelpers.RemapToUShort(VelocityY, 1000f);
            byte[] x = BitConverter.GetBytes(velocityXAsShort);
            byte[] y = BitConverter.GetBytes(velocityYAsShort);
            return new[]
            {
                x[0], x[1], y[0], y[1]
            };
        }

        public void SetVelocityFromUShorts(ushort x, ushort y) {
            VelocityX = MathHelpers.RemapToFloat(x, 1000f);
            VelocityY = MathHelpers.RemapToFloat(y, 1000f);
        }
    }

}
