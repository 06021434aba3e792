/*
 * Counts the set bits of a 32-bit value; session tracking uses it to tally packet loss.
 */
namespace Zalnovia.Core.UDP
{
    public class ByteHelpers
    {
        public static uint Bitcount(uint value)
        {
            //bits.. This is a thing
            value = value - ((value >> 1) & 0x55555555);
            // Sums bits in pairs, then in nibbles; the next line sums bytes, and the multiply adds
            // all four byte counts into the top byte. For example, 0xFF gives 8.
            value = (value & 0x33333333) + ((value >> 2) & 0x33333333);
            return (((value + (value >> 4)) & 0xF0F0F0F) * 0x1010101) >> 24;
        }
    }
}
