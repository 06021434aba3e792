using System;
using System.Collections.Generic;
using System.Net;

namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// Contains all info relavent to the current session. 
    /// </summary>
    public class SessionInfo
    {
        public enum SessionConnectionState
        {
            Disconnected,
            Waiting,
            Connected,
            ForceDisconnected // So we get this out of proccessing
        }


        public NetworkStats debugStats = new NetworkStats();
        public bool keepDebugStats = true;

        public long timeoutMilliseconds = 10000; //ms to timeout. 

        public uint localSequenceNumber = 0;
        public uint localSequenceHistory = 0;
        public uint remoteSequenceNumber = 0;
        public uint remoteSequenceHistory = 0;
        public SortedDictionary<uint,SentMessage> sentMessages = new SortedDictionary<uint, SentMessage>();
        public long timeLastReceived = 0;
        public long timeLastUpdateSent = 0;
        public long timeLastSent = 0;
        public long retryTimeout = 1000;

        public int updateFrequnecyInMilliseconds = 33; //30 requests / sec 
        

        public ProtocolIds requiredProtocolId;
        public byte version;
        public byte sessionID;
        public ushort playerId;
        public static char[] serverId;


        public long connectionStartTime = 0;
        public IPEndPoint remoteAddress;

        public SessionInfo(ProtocolIds requiredProtocolId, byte version, byte sessionID, ushort playerId, bool debug = true)
        {
            this.requiredProtocolId = requiredProtocolId;
            this.version = version;
            this.sessionID = sessionID;
            this.playerId = playerId;
         }

        public string secret;
        public int updateRequestPerSecond
        {
            set
            {
                updateFrequnecyInMilliseconds = 1000 / value;
            }
            get
            {
                return 1000/updateFrequnecyInMilliseconds;
            }
        }
        public void SetSecret(string secret)
        {
            this.secret = secret;
        }
        bool forceDisconnect = false;
        public SessionConnectionState GetState()
        {
            if (forceDisconnect) return SessionConnectionState.ForceDisconnected;

            long curTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            if (timeLastSent + timeoutMilliseconds >= curTime && remoteSequenceNumber == 0)
            {
                return SessionConnectionState.Waiting;
            }
            else if (timeLastReceived + timeoutMilliseconds < curTime)
            {
                return SessionConnectionState.Disconnected;
            }
            return SessionConnectionState.Connected;
        }

        // Stateful tracking of sent messages

        public void TrackSent(long time, UDPMessageBase message)
        {
            if (forceDisconnect) return;

            timeLastSent = time;
            if (message.ShouldRetry())
            {
                sentMessages.Add(message.Header.sequence,new SentMessage(time, message));
            }

            if (keepDebugStats)
            {
                debugStats.totalPacketsSent++;
            }
            return;
        }

        ///<summary>Use if you are creating a message and want to know what sequence it'll have.</summary>

        public uint GetAndIncrementLocalSequence()
        {
            if(localSequenceNumber == uint.MaxValue)
            {
                localSequenceNumber = 0;
            }
            else
            {
                localSequenceNumber++;
            }
            return localSequenceNumber;
        }

        public uint[] TrackReceive(long time, ZalnoviaUDPProtocolHeader header)
        {
            List<uint> sequencesReceived = new List<uint>();
            if (forceDisconnect) return sequencesReceived.ToArray();

            timeLastReceived = time;
            if (connectionStartTime == 0)
            {
                connectionStartTime = time;
            }
            debugStats.totalPacketsRecivied++;

            // This opperation will tell as that how far ahead the new message is from our old one
            int difference = (int)(header.sequence - remoteSequenceNumber);

            if (difference > 0)
            {
                // If greater than 0, we know its from a new message, so we can calculate the number of lost packets
                remoteSequenceNumber = header.sequence;
                remoteSequenceHistory = header.ackHistory;

                // The difference value tells as how far from our old sequence is, and by using it to bitshift over all bits that shoud be the 
                // same between the old sequence and new sequence, we can calculate the number of lost packets by diving each, into its sequence values,
                // and comparing the number of bits that are == 1. The ones that are different are where packets have been lost.
                uint messageMask = uint.MaxValue ^ (uint.MaxValue >> difference);
                if (keepDebugStats && header.sequence > 32)
                {
                    // We dont want to count packet loss at the start of the connection, as certain bits will be undeclared such as
                    // the beginning of the ackHistory.
                    debugStats.totalPacketsLost += (int)(ByteHelpers.Bitcount(messageMask) - ByteHelpers.Bitcount(remoteSequenceHistory & messageMask));
                }
                // New messages after the first.
                localSequenceHistory <<= difference;
                localSequenceHistory |= 1;
            }
            else if (difference > -32)
            {
               // Out of order packets. Account for this by applying the value to our sequence history. 
                uint newBit = (uint)1 << Math.Abs(difference);
                localSequenceHistory |= newBit;
            }

            // AckBitMask - each bit set in ackHistory acknowledges the message that many sequences before ackSequence,
            // starting with the lowest bit for the message one before.
            uint ackBitMask = 1;
            if (sentMessages.ContainsKey(header.ackSequence))
            {
                SentMessage sentMessage = sentMessages[header.ackSequence];
                uint ping = (uint)(time - sentMessage.timeSent); //This will give us the round trip time (RTT)
                if (keepDebugStats)
                {
                    debugStats.runningExponentialRTT = debugStats.runningTotalAlpha * ping + (1 - debugStats.runningTotalAlpha) * debugStats.runningExponentialRTT;
                }
                sequencesReceived.Add(header.ackSequence);
                sentMessages.Remove(header.ackSequence);
            }
            for (int i = 1; i > 0; i <<= 1)
            {
                if ((i & header.ackHistory) > 0) //Check bits of this uint that are set. the &s lets us check that particular bit
                {
                    if (sentMessages.ContainsKey(header.ackSequence-ackBitMask)) //if we did send this message
                    {
                        SentMessage sentMessage = sentMessages[header.ackSequence - ackBitMask];
                        uint ping = (uint)(time - sentMessage.timeSent); //This will give us the round trip time (RTT)
                        if (keepDebugStats)
                        {
                            debugStats.runningExponentialRTT = debugStats.runningTotalAlpha * ping + (1 - debugStats.runningTotalAlpha) * debugStats.runningExponentialRTT;
                        }
                            sequencesReceived.Add(header.ackSequence - ackBitMask);
                        sentMessages.Remove(header.ackSequence - ackBitMask);
                    }
                }
                ackBitMask++;
            }
            return sequencesReceived.ToArray();
        }
        public void ForceDisconnect()
        {
            forceDisconnect = true;
        }

        public string DebugInfoToString(long time)
        {
            string ret = "";
            ret += "\nState : " + GetState();
            ret += "\nSqn : " + localSequenceNumber;
            ret += "\nAck : " + remoteSequenceNumber;
            ret += "\nHistory : " + Convert.ToString(remoteSequenceHistory, 2);
            ret += "\nSending to : " + remoteAddress.Address + ":" + remoteAddress.Port;
            if(debugStats.totalPacketsSent > 0)
            {
                float rps = (float)(debugStats.totalPacketsSent / ((time - connectionStartTime) / 1000.0f));
                ret += "\nRPS Sent : " + rps;
                debugStats.sentRequestsPerSecond = rps;
            }
            if (debugStats.totalPacketsRecivied > 0)
            {
                float rps = (float)(debugStats.totalPacketsRecivied / ((time - connectionStartTime) / 1000.0f));
                ret += "\nRPS Received : " + rps;
                debugStats.receivedRequestsPerSecond = rps;
            }
            if (remoteSequenceNumber != 0)
            {
                ret += "\nPacketLoss : " + debugStats.totalPacketsLost / (float)remoteSequenceNumber * 100 + "%";
            }
            ret += debugStats.ToString();
            return ret;
        }
    }
}
