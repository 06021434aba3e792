/*
 * Defines the fixed header that starts every datagram: 42 bytes made of four single-byte ids, an
 * 8-byte server id, the player id, the sequence, ack sequence and ack history, and a 16-byte
 * proof. Serialize and DeSerialize must keep the same field order and widths. A too-short buffer
 * leaves the defaults in place.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zalnovia.Core.UDP
{
    public class ZalnoviaUDPProtocolHeader
    {
        /// <summary>
        /// Stays 0xFF when a datagram was too short to parse, which no real sender's id is expected
        /// to match.
        /// </summary>
        public byte protocolId = 0xFF;
        public byte version;
        public byte messageType;
        public byte sessionID;
        public ushort playerId;

        static int c_serverIdSize = 8;
        static int c_proofSize = 16;
        public char[] serverId = new char[c_serverIdSize];

        /// <summary>
        /// Sender's sequence for this message. ackSequence is the newest sequence it has received
        /// from us, and each set bit of ackHistory acknowledges an older one.
        /// </summary>
        public uint sequence;
        public uint ackSequence;
        public uint ackHistory;

        /// <summary>
        /// One AES block. It holds the encrypted sequence when a message requires proof of
        /// identity.
        /// </summary>
        public byte[] proof = new byte[c_proofSize];

        public ZalnoviaUDPProtocolHeader()
        {

        }
        public ZalnoviaUDPProtocolHeader(ByteArrayReader reader)
        {
            DeSerialize(reader);
        }
        public static int GetSize()
        {
            // 4 + 8 + 2 + 4 + 4 + 4 + 16 = 42 bytes.
            return 1+1+1+1 //Protocol ID, Protocol Version,Message Type, Session ID
                +c_serverIdSize
                +  2 //Player ID
                +  4 //Sequence
                +4 //Ack Sequence
                + 4 //Ack history
                + c_proofSize
                ;

        }
        public void Serialize(List<byte> bytes)
        {
            bytes.Add(protocolId);
            bytes.Add(version);
            bytes.Add(messageType);
            bytes.Add(sessionID);
            // UTF-8 gives exactly 8 bytes only when serverId holds 8 ASCII characters. Any other
            // byte count shifts every later field, because DeSerialize always reads exactly 8.
            bytes.AddRange(Encoding.UTF8.GetBytes(serverId));

            // BitConverter writes in machine byte order, matching ByteArrayReader's reads on the
            // other end.
            bytes.AddRange(BitConverter.GetBytes(playerId));
            bytes.AddRange(BitConverter.GetBytes(sequence));
            bytes.AddRange(BitConverter.GetBytes(ackSequence));
            bytes.AddRange(BitConverter.GetBytes(ackHistory));
            bytes.AddRange(proof);

        }
        public void DeSerialize(ByteArrayReader reader)
        {
            // A short buffer leaves every field at its default and the cursor unmoved.
            if (reader.GetBytesLeft() < GetSize())
            {
                return; 
            }
            protocolId = reader.ReadByte();
            version = reader.ReadByte();
            messageType = reader.ReadByte();
            sessionID = reader.ReadByte();
            serverId = Encoding.UTF8.GetChars(reader.ReadBytes(c_serverIdSize));

            playerId = reader.ReadUInt16();
            sequence = reader.ReadUInt32();
            ackSequence = reader.ReadUInt32();
            ackHistory = reader.ReadUInt32();
            // After this the reader sits at the payload, which the message factory reads next.
            proof = reader.ReadBytes(c_proofSize);
        }

    }
}
