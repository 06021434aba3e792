using System.Collections.Generic;

namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// Base-protocol reliable message with payload type 2 and no body; only its header carries
    /// information.
    /// </summary>
    public class UDPBaseMakeConnectionMessage : UDPBaseReliableMessageBase
    {
        public UDPBaseMakeConnectionMessage(ByteArrayReader reader)
        {
        }
        public UDPBaseMakeConnectionMessage()
        {
        }

        public override int GetMessagePayloadType()
        {
            return 2;
        }

        public override void Serialize(List<byte> bytes)
        {
        }
        public override void Deserialize(ByteArrayReader reader)
        {
        }
    }
}
