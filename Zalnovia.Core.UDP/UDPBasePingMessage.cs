using System.Collections.Generic;

namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// Unreliable base message with payload type 0 and no body. The handler sends it when no update
    /// is queued so the peer still sees traffic.
    /// </summary>
    public class UDPBasePingMessage : UDPBaseUnreliableMessageBase
    {
        public uint pingNum = 0;
        public UDPBasePingMessage(ByteArrayReader reader)
        {

        }
        public UDPBasePingMessage()
        {

        }

        public override int GetMessagePayloadType()
        {
            return 0;
        }

        public override void Serialize(List<byte> bytes)
        {
        }
        public override void Deserialize(ByteArrayReader reader)
        {
        }
    }
}
