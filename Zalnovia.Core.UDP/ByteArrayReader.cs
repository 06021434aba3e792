/*
 * Reads fields in order from a byte buffer, moving one shared cursor forward by each field's size.
 * Fields must therefore be read in exactly the order and widths they were written. Multi-byte
 * values use BitConverter's machine byte order, and reading past the end throws instead of
 * padding.
 */
using System;
using System.Text;

namespace Zalnovia.Core.UDP
{
    public class ByteArrayReader
    {

        private byte[] payload;
        private int cursor; //Position in the byte array of where the reader currentlt is. 
        public ByteArrayReader()
        {

        }
        /// <summary>
        /// Replaces the buffer and rewinds the cursor to 0. The array is held by reference, so
        /// later changes to it show up in reads.
        /// </summary>
        public void SetBytes(byte[] bytes)
        {
            payload = bytes;
            cursor = 0;
        }
        public bool ReadBool()
        {
            bool value = BitConverter.ToBoolean(payload, cursor);
            cursor += 1;
            return value;
        }
        public byte ReadByte()
        {
            return payload[cursor++];
        }
        public uint ReadUInt32()
        {
            uint value = BitConverter.ToUInt32(payload, cursor);
            cursor += 4;
            return value;
        }
        public ushort ReadUInt16()
        {
            ushort value = BitConverter.ToUInt16(payload, cursor);
            cursor += 2;
            return value;
        }
        public float ReadFloat()
        {
            float value = BitConverter.ToSingle(payload, cursor);
            cursor += 4;
            return value;
        }
        public byte[] ReadBytes(int count)
        {
            byte[] bytes = new byte[count];
            Array.Copy(payload, cursor, bytes, 0, count);
            cursor += count;
            return bytes;
        }
        /// <summary>
        /// A length of 0 means a ushort length prefix is read first, so an empty string cannot be
        /// asked for explicitly. For example, on a little-endian machine the bytes 03 00 'a' 'b'
        /// 'c' give "abc" and move the cursor 5. Bytes outside ASCII decode as '?'.
        /// </summary>
        public string ReadString(ushort length = 0)
        {
            if (length == 0) //Length isnt predefined, read it from the data. 
            {
                length = ReadUInt16();
            }
            byte[] bytes = ReadBytes(length);
            return new string(Encoding.ASCII.GetChars(bytes));
        }
        public int GetBytesLeft()
        {
            // Zero when the buffer is fully consumed; the header uses this to refuse a buffer too
            // short to hold it.
            return payload.Length - cursor;
        }
    }
}
