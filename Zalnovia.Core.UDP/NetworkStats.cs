using System.Collections.Generic;

namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// Counters and averages that SessionInfo updates while tracking traffic and that its debug
    /// text reports.
    /// </summary>
    public class NetworkStats
    {
        /// <summary>
        /// Weight of the newest RTT sample. With 0.5, a previous 40 and a new 60 ms sample give 50.
        /// </summary>
        public float runningTotalAlpha = 0.5f;
        public float runningExponentialRTT = 0;

        /// <summary>
        /// Nothing in this code fills this list.
        /// </summary>
        public List<int> queueLengthSamples = new List<int>();

        public int totalPacketsLost = 0;
        public int totalPacketsRecivied = 0;
        public int totalPacketsSent = 0;

        public float sentRequestsPerSecond = 0;
        public float receivedRequestsPerSecond = 0;

        public override string ToString()
        {
            return "\nRTT : " + runningExponentialRTT;
        }
    }
}
