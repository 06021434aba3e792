namespace QuaroLia.Helpers
{
    ///<summary>

        /// Reads and writes bit fields inside a byte
        ///
        ///</summary>
    public static class ByteExtensions
    {
        /// <summary>
        /// The byte with bit 'bit' set or cleared.
        /// </summary>
        public static byte WithBit(byte value, int bit, bool set)
        {
            return set ? (byte)(value | (1 << bit)) : (byte)(value & ~(1 << bit));
        }

        /// <summary>
        /// The byte with 'count' bits from 'offset' replaced by the low bits of 'field'.
        /// </summary>
        public static byte WithValue(byte value, int offset, int count, byte field)
        {
            int mask = ((1 << count) - 1) << offset;
            return (byte)((value & ~mask) | ((field << offset) & mask));
        }

        public static bool IsBitSet(this byte value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        public static byte ReadValue(this byte value, int offset, int count)
        {
            return (byte)((value >> offset) & ((1 << count) - 1));
        }
    }
}
