/*
 * Holds one received datagram: a reader over its bytes, its parsed header and the sender's
 * endpoint, as queued by the UDP client's receive callback.
 */
using System.Net;

namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// A Received UDP packet
    /// </summary>
    public class ReceivedPacket
    {
        public ByteArrayReader bytes;
        public ZalnoviaUDPProtocolHeader header;
        public IPEndPoint endpoint;

        public ReceivedPacket(ByteArrayReader bytes, ZalnoviaUDPProtocolHeader header, IPEndPoint endpoint)
        {
            this.bytes = bytes;
            this.header = header;
            this.endpoint = endpoint;
        }

    }
}
