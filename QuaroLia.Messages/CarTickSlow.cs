namespace QuaroLia.Messages
{
    using System;

    ///<summary>

        /// Info about each car's state that are sent at a slower cadence (2hz)
        ///
        ///</summary>
    public class CarTickSlow {
        /// <summary>
        /// Used as a bit position in RaceTickSlow's 32-bit mask, so it must be below 32.
        /// </summary>
        public byte Index;
        /// <summary>
        /// Two bytes on the wire, so 0 to 65535.
        /// </summary>
        public ushort Fuel;
        public float GapTime;
    }
}
