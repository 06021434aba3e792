/*
 * Maps base-protocol message type numbers to message classes; the static form lets
 * DefaultSessionMessageHandler decode protocol 0 packets without creating an instance.
 */
namespace Zalnovia.Core.UDP
{
    public class UDPBaseMessageFactory : UDPMessageFactory
    {
        public static byte udpBaseProtocolVersion = 1;
        public int GetProtocolVersion()
        {
            return udpBaseProtocolVersion;
        }
        public static UDPMessageBase StaticDeserializeMessage(int messageType, ByteArrayReader reader)
        {
            switch (messageType)
            {
                case 0: return new UDPBasePingMessage(reader);
                case (int)UDPBaseMessages.CHANGE_UDP_RATE: return new UDPBaseAdjustRateMessage(reader);
                case 2: return new UDPBaseMakeConnectionMessage(reader);
                case 3: return new UDPBaseRedirectMessage(reader);

            }
            // An unknown type yields null, which RecievePacket treats as a packet to drop.
            return null;
        }
        public UDPMessageBase DeserializeMessage(int messageType, ByteArrayReader reader)
        {
            return StaticDeserializeMessage(messageType, reader);
        }
    }
}
