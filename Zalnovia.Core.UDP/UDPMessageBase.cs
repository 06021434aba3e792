using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// Base of every message sent over a session: a ZalnoviaUDPProtocolHeader followed by the
    /// payload the subclass writes in Serialize and reads back in Deserialize.
    /// </summary>
    public abstract class UDPMessageBase : ICloneable
    {
        public enum UDPMessageBaseType
        {
            Reliable,
            Unreliable
        }

        public ZalnoviaUDPProtocolHeader Header { get; set; }

        public abstract int GetProtocolId();
        public abstract int GetMessagePayloadType();
        public abstract UDPMessageBaseType GetUDPMessageType();
        public abstract void Serialize(List<byte> bytes);
        public abstract void Deserialize(ByteArrayReader reader);

        /// <summary>
        /// Reliable messages are kept in SessionInfo.sentMessages until acknowledged, and sent again
        /// after the retry timeout.
        /// </summary>
        public virtual bool ShouldRetry()
        {
            return GetUDPMessageType() == UDPMessageBaseType.Reliable;
        }

        /// <summary>
        /// When the session holds a secret, the header carries the sequence encrypted with it, and
        /// ServerSessionMessageHandler.ValidateMessage refuses a message whose proof does not match.
        /// </summary>
        public virtual bool RequiresProofOfIdentity()
        {
            return true;
        }

        /// <summary>
        /// Gives the message a new header for the session: next local sequence, and the
        /// acknowledgement of what has been received from the other end.
        /// </summary>
        public virtual void CreateHeader(SessionInfo session)
        {
            Header = new ZalnoviaUDPProtocolHeader();
            Header.protocolId = (byte)GetProtocolId();
            Header.version = session.version;
            Header.messageType = (byte)GetMessagePayloadType();
            Header.sessionID = session.sessionID;
            Header.playerId = session.playerId;
            if (SessionInfo.serverId != null)
            {
                Array.Copy(SessionInfo.serverId, Header.serverId, Math.Min(SessionInfo.serverId.Length, Header.serverId.Length));
            }
            Header.sequence = session.GetAndIncrementLocalSequence();
            Header.ackSequence = session.remoteSequenceNumber;
            // Bit 0 of localSequenceHistory is remoteSequenceNumber itself; bit 0 of ackHistory is
            // the one before it.
            Header.ackHistory = session.localSequenceHistory >> 1;
            if (RequiresProofOfIdentity() && !string.IsNullOrEmpty(session.secret))
            {
                byte[] key = Encoding.ASCII.GetBytes(session.secret.Replace("-", ""));
                byte[] serverIdBytes = Encoding.ASCII.GetBytes(SessionInfo.serverId);
                byte[] iv = new byte[16];
                Array.Copy(serverIdBytes, iv, serverIdBytes.Length);
                Array.Copy(serverIdBytes, 0, iv, 8, serverIdBytes.Length);
                Header.proof = AESCrypto.AES_Encrypt(BitConverter.GetBytes(Header.sequence), key, iv);
            }
        }

        public void SerializeHeader(List<byte> bytes)
        {
            Header.Serialize(bytes);
        }

        /// <summary>
        /// A shallow copy whose array fields are copied too, so the copy can be edited without
        /// changing the original.
        /// </summary>
        public object Clone()
        {
            object copy = MemberwiseClone();
            for (Type type = GetType(); type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(copy) is Array array)
                    {
                        field.SetValue(copy, array.Clone());
                    }
                }
            }
            return copy;
        }
    }
}
