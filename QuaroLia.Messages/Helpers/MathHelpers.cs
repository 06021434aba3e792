namespace QuaroLia.Helpers
{
    using System;
    using UnityEngineNetStandard;

    ///<summary>

        /// Packs floats into bytes and ushorts for the wire, and wraps values into a range
        ///
        ///</summary>
    public static class MathHelpers
    {
        private const float c_TwoPi = 6.2831855f;

        /// <summary>
        /// Maps [0, range) onto 0..255; range itself wraps to 0, as a full turn does.
        /// </summary>
        public static byte RemapToByte(float value, float range)
        {
            return (byte)((int)Math.Round(value / range * 256f) & 0xFF);
        }

        public static float RemapToFloat(byte value, float range)
        {
            return value * range / 256f;
        }

        /// <summary>
        /// Maps [-range/2, range/2] onto 0..65535, clamping values outside it.
        /// </summary>
        public static ushort RemapToUShort(float value, float range)
        {
            double scaled = Math.Round((value / range + 0.5) * ushort.MaxValue);
            return (ushort)Math.Max(0, Math.Min(ushort.MaxValue, scaled));
        }

        public static float RemapToFloat(ushort value, float range)
        {
            return (value / (float)ushort.MaxValue - 0.5f) * range;
        }

        /// <summary>
        /// The angle in radians brought into [0, 2π).
        /// </summary>
        public static float WrapYaw(float yaw)
        {
            return Wrap(yaw, c_TwoPi);
        }

        /// <summary>
        /// The value brought into [0, max).
        /// </summary>
        public static float Wrap(float value, float max)
        {
            float wrapped = value % max;
            return wrapped < 0f ? wrapped + max : wrapped;
        }

        /// <summary>
        /// The track plane: x stays x and z becomes y, height is dropped.
        /// </summary>
        public static HVector2 Vector3dTo2d(HVector3 v)
        {
            return new HVector2(v.x, v.z);
        }
    }
}
