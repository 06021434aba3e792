/*
 * A reliable base-protocol message, payload type 3, that carries a new player id, instance id,
 * server id and send rate in milliseconds. Serialize writes the fields in the same order
 * Deserialize reads them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// Moves the session to another player id, instance and server, at a new send rate.
    /// </summary>
    public class UDPBaseRedirectMessage : UDPBaseReliableMessageBase
    {
        public ushort playerId;
        public byte instanceId;
        public string serverId = "";
        public uint newMillisecondSendRate;

        public UDPBaseRedirectMessage(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return 3;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.AddRange(BitConverter.GetBytes(playerId));
            bytes.Add(instanceId);
            // The server id is written as a two-byte length followed by its ASCII bytes. The
            // character count equals the byte count because ASCII gives one byte per character,
            // with non-ASCII characters turned into '?'. A length above 65535 wraps in the ushort
            // cast. BitConverter writes in the machine's byte order.
            bytes.AddRange(BitConverter.GetBytes((ushort)serverId.Length));
            bytes.AddRange(Encoding.ASCII.GetBytes(serverId));
            bytes.AddRange(BitConverter.GetBytes(newMillisecondSendRate));
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            playerId = reader.ReadUInt16();
            instanceId = reader.ReadByte();
            serverId = reader.ReadString();
            newMillisecondSendRate = reader.ReadUInt32();
        }
    }
}
