/*
 * Pairs a retriable message with its send time so acks can yield an RTT and stale entries can be
 * resent.
 */
namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// Stored seperatly from the UDPMessageBase, since we need additional info like, time of send and if it was received. 
    /// </summary>
    public class SentMessage
    {
        public long timeSent;
        public UDPMessageBase message;

        public SentMessage(long ts, UDPMessageBase mb)
        {
            this.timeSent = ts;
            this.message = mb;
        }
    }
}
