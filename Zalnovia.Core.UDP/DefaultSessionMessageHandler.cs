/*
 * Runs one UDP session between the packet layer and the application. RecievePacket decodes each
 * packet, ReceiveMessage validates it and records it in SessionInfo, and the result is either
 * applied at once as a base-protocol command or buffered until GetReceivedMessages drains it.
 * Outgoing messages are queued by QueueSendMessage or QueueSendMessageWithHandle, and
 * GetMessagesToSend drains them once per tick; it also re-sends timed-out tracked messages and
 * paces unreliable updates to sessionInfo.updateFrequnecyInMilliseconds. Unreliable messages are
 * kept one per payload type, and reliable ones in arrival order. The updateToSendMessages
 * dictionary is also the lock object that guards both send queues.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;

namespace Zalnovia.Core.UDP
{
    /** 
     *  DefaultSessionMessageHandler is an implementation of ISessionMessageHandler.
     *  You can use this one handler per game/network session implementation. 
     * 
     *  It internally tracks reliable messages being sent/recieved and uses sequence numbers
     *  to determine what to forward to the application layer. 
     */
    public abstract class DefaultSessionMessageHandler : ISessionMessageHandler, IBackendSessionMessageHandler, IFrontendSessionMessageHandler
    {
        /// <summary>
        /// Shared session state: sequence numbers, the remote address, timers and the sentMessages
        /// retry table are all read and written here.
        /// </summary>
        protected SessionInfo sessionInfo;
        protected UDPMessageFactory messageFactory;
        /// <summary>
        /// Signature that both the session factory's DeserializeMessage and
        /// UDPBaseMessageFactory.StaticDeserializeMessage fit, so RecievePacket can pick either one
        /// per packet.
        /// </summary>
        public delegate UDPMessageBase DeserializeMessageFunc(int messageType, ByteArrayReader reader);
        /// <summary>
        /// Runs first on every received message; returning false drops the message before any
        /// session state or ack tracking is touched.
        /// </summary>
        public abstract bool ValidateMessage(UDPMessageBase messageBase);

        /// <summary>
        /// Milliseconds that the last update overshot its send interval; GetMessagesToSend adds it
        /// to the timer so the next update comes sooner.
        /// </summary>
        private long accumulatedWait = 0;
        public DefaultSessionMessageHandler(SessionInfo info, UDPMessageFactory factory)
        {
            sessionInfo = info;
            messageFactory = factory;
        }

        //Messages that have been sent that we're tracking for resend and to be able to call callbacks. 
        protected Dictionary<uint, MessageHandle> messageHandles = new Dictionary<uint, MessageHandle>();

        //Messages to send this tick
        protected Dictionary<int, UDPMessageBase> updateToSendMessages = new Dictionary<int, UDPMessageBase>();
        /// <summary>
        /// Reliable outgoing messages in queue order; unlike updateToSendMessages, nothing here
        /// replaces an earlier entry.
        /// </summary>
        private IList<UDPMessageBase> toSendCommandMessages = new List<UDPMessageBase>();


        //Messages recieved this tick
        protected Dictionary<int, uint> updateReceivedMessageReccency = new Dictionary<int, uint>();
        /// <summary>
        /// Newest unreliable message per payload type for this tick, kept in step with
        /// updateReceivedMessageReccency.
        /// </summary>
        protected Dictionary<int, UDPMessageBase> updateReceivedMessages = new Dictionary<int, UDPMessageBase>();
        /// <summary>
        /// Reliable received messages in arrival order, all of which are handed out.
        /// </summary>
        private IList<UDPMessageBase> recievedCommandMessages = new List<UDPMessageBase>();


        //Time tracking. Set the sessionInfo.updateFrequnecyInMilliseconds to change the update frequency.
        private Stopwatch sendTimer = new Stopwatch();

        // Receive flow
        public void RecievePacket(ReceivedPacket packet)
        {
            DeserializeMessageFunc dmessageFunc = messageFactory.DeserializeMessage;
            byte protocolVersion = sessionInfo.version;
            // Protocol id 0 marks base-protocol packets, so they are checked against the base
            // version and decoded by the base factory instead of the session's own.
            if (packet.header.protocolId == 0)
            {
                protocolVersion = UDPBaseMessageFactory.udpBaseProtocolVersion;
                dmessageFunc = UDPBaseMessageFactory.StaticDeserializeMessage;
            }
            // A version mismatch drops the packet silently.
            if (packet.header.version != protocolVersion)
            {
                return;
            }

            // A null result means the message type was not recognised, and the packet is dropped.
            UDPMessageBase messageBase = dmessageFunc(packet.header.messageType, packet.bytes);
            if (messageBase == null)
            {
                return;
            }
            // The deserializer reads only the body, so the header parsed by the receive thread is
            // attached here for ValidateMessage and TrackReceive.
            messageBase.Header = packet.header;
            ReceiveMessage(messageBase, packet.endpoint);
        }

        private void ReceiveMessage(UDPMessageBase message, IPEndPoint endpoint)
        {
            if (!ValidateMessage(message))
            {
                return;
            }

            if (sessionInfo.GetState() == SessionInfo.SessionConnectionState.ForceDisconnected)
            {
                return;
            }
            long ourTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Follows the sender's endpoint, so replies go to the latest address this session
            // heard from.
            if (endpoint != sessionInfo.remoteAddress)
            {
                sessionInfo.remoteAddress = endpoint;
            }
            ourTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // TrackReceive updates the receive time and ack history for every message, base
            // commands included, and returns the sequences of our tracked sent messages that this
            // header acknowledges.
            var receivedMessageSequences = sessionInfo.TrackReceive(ourTime, message.Header);

            if (message.Header.protocolId == 0)
            {
                // Base commands are applied at once and never reach GetReceivedMessages.
                ProccessBaseCommand(message);
            }
            else
            {

                // Each acknowledged sequence that has a handle fires its confirmation once and is
                // then removed.
                for (int j = 0; j < receivedMessageSequences.Length; j++)
                {
                    if (messageHandles.ContainsKey(receivedMessageSequences[j]))
                    {
                        messageHandles[receivedMessageSequences[j]].OnConfirmReceived();
                        messageHandles.Remove(receivedMessageSequences[j]);
                    }
                }
                ourTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

                if (message.GetUDPMessageType() == UDPMessageBase.UDPMessageBaseType.Unreliable)
                {
                    // Only a strictly higher sequence replaces the stored one. For example, after
                    // sequence 10 for a type arrives, sequences 8 and 10 for that type are ignored
                    // until GetReceivedMessages clears the table.
                    if (updateReceivedMessageReccency.ContainsKey(message.GetMessagePayloadType()))
                    {
                        if (message.Header.sequence > updateReceivedMessageReccency[message.GetMessagePayloadType()])
                        {
                            updateReceivedMessageReccency[message.GetMessagePayloadType()] = message.Header.sequence;
                            updateReceivedMessages[message.GetMessagePayloadType()] = message;
                        }
                    }
                    else
                    {
                        updateReceivedMessageReccency.Add(message.GetMessagePayloadType(), message.Header.sequence);
                        updateReceivedMessages.Add(message.GetMessagePayloadType(), message);
                    }
                }
                else
                {
                    recievedCommandMessages.Add(message);
                }

            }
        }

        public virtual void ProccessBaseCommand(UDPMessageBase messageBase)
        {
            // Payload type 3 is the type that UDPBaseMessageFactory decodes as
            // UDPBaseRedirectMessage, which the cast below relies on.
            if (messageBase.GetMessagePayloadType() == 3)
            {
                UDPBaseRedirectMessage redirectMessage = messageBase as UDPBaseRedirectMessage;
                sessionInfo.playerId = redirectMessage.playerId;
                sessionInfo.sessionID = redirectMessage.instanceId;
                // serverId is static on SessionInfo, so this write is seen by every session.
                SessionInfo.serverId = redirectMessage.serverId.ToCharArray();
                sessionInfo.updateFrequnecyInMilliseconds = (int)redirectMessage.newMillisecondSendRate;
            }
            else if (messageBase.GetMessagePayloadType() == (int)UDPBaseMessages.CHANGE_UDP_RATE)
            {
                UDPBaseAdjustRateMessage rateMessage = messageBase as UDPBaseAdjustRateMessage;
                sessionInfo.updateFrequnecyInMilliseconds = (int)rateMessage.newSendRateInMilliseconds;
                sessionInfo.retryTimeout = rateMessage.newRetryDelayInMilliseconds;
                sessionInfo.timeoutMilliseconds = rateMessage.newTimeoutDelayInMilliseconds;
            }
        }

        // Server will queue all messages to be sent in the next tick.
        public bool QueueSendMessage(UDPMessageBase originalMessage)
        {
            if (sessionInfo.GetState() == SessionInfo.SessionConnectionState.ForceDisconnected)
            {
                return false;
            }
            UDPMessageBase message = originalMessage;
            if (sessionInfo.remoteAddress != null && message != null)
            {
                // The same lock is taken in GetMessagesToSend, so a message cannot be queued while
                // the queues are being drained.
                lock (updateToSendMessages)
                {
                    message = originalMessage.Clone() as UDPMessageBase;
                    // The header, and with it the next local sequence, is built on the value
                    // returned by Clone rather than on originalMessage.
                    message.CreateHeader(sessionInfo);

                    if (message.GetUDPMessageType() == UDPMessageBase.UDPMessageBaseType.Unreliable)
                    {
                        // An unreliable message replaces any earlier one of the same payload type
                        // that is still queued, so only the latest goes out with the next update.
                        updateToSendMessages[message.GetMessagePayloadType()] = message;
                    }
                    else
                    {
                        toSendCommandMessages.Add(message);

                    }
                    // Returns false, and queues nothing, when the session is force-disconnected,
                    // no remote address is known yet or the message is null.
                    return true;
                }
            }
            return false;
        }

        public MessageHandle QueueSendMessageWithHandle(UDPMessageBase originalMessage)
        {
            if (sessionInfo.GetState() == SessionInfo.SessionConnectionState.ForceDisconnected)
            {
                return null;
            }
            UDPMessageBase message = originalMessage;
            if (sessionInfo.remoteAddress != null && message != null)
            {
                lock (updateToSendMessages)
                {
                    message = originalMessage.Clone() as UDPMessageBase;
                    MessageHandle handle = new MessageHandle();
                    message.CreateHeader(sessionInfo);
                    // The handle is keyed by the sequence that CreateHeader just assigned; it is
                    // confirmed when that sequence appears in a later TrackReceive result.
                    handle.MessageSequence = message.Header.sequence;
                    messageHandles.Add(handle.MessageSequence, handle);

                    if (message.GetUDPMessageType() == UDPMessageBase.UDPMessageBaseType.Unreliable)
                    {
                        updateToSendMessages[message.GetMessagePayloadType()] = message;
                    }
                    else
                    {
                        toSendCommandMessages.Add(message);

                    }
                    return handle;
                }
            }
            return null;
        }
        /// <summary>
        /// Reliable messages come first in arrival order, followed by the newest unreliable message
        /// per payload type. Clearing the recency table lets the next tick accept any sequence
        /// again.
        /// </summary>
        public IList<UDPMessageBase> GetReceivedMessages()
        {
            List<UDPMessageBase> messages = new List<UDPMessageBase>();
            messages.AddRange(recievedCommandMessages);
            recievedCommandMessages.Clear();
            foreach (var v in updateReceivedMessages.Values)
            {
                messages.Add(v);
            }
            updateReceivedMessages.Clear();
            updateReceivedMessageReccency.Clear();
            return messages;
        }

        /// <summary>
        /// Returns all messages that need to be send this tick. Some of the returned messages will be retransmit commands that have 
        /// timed out in sessionInfo.sentMessages
        /// </summary>
        public IList<UDPMessageBase> GetMessagesToSend()
        {
            List<UDPMessageBase> messages = new List<UDPMessageBase>();
            lock (updateToSendMessages)
            {
                if (sessionInfo.remoteAddress != null)
                {
                    // Reliable messages are sent every call, whatever the update interval.
                    messages.AddRange(toSendCommandMessages);
                    toSendCommandMessages.Clear();
                    List<uint> toRemove = new List<uint>();

                    // A message whose retry timeout has passed is rebuilt with a new header and
                    // sent again. It is removed after the loop because a SortedDictionary cannot
                    // change while it is enumerated.
                    foreach (var sent in sessionInfo.sentMessages)
                    {
                        if (sent.Value.timeSent + sessionInfo.retryTimeout < DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
                        {
                            UDPMessageBase retryMessage = sent.Value.message;
                            retryMessage.CreateHeader(sessionInfo);
                            messages.Add(retryMessage);
                            toRemove.Add(sent.Key);
                        }
                    }
                    for (int i = 0; i < toRemove.Count; i++)
                    {
                        sessionInfo.sentMessages.Remove(toRemove[i]);
                    }
                    long waitTime = sessionInfo.updateFrequnecyInMilliseconds;
                    long currentTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    // sendTimer starts only at its first Restart, so the first update relies on
                    // timeLastUpdateSent being 0 to go out at once.
                    if (sendTimer.ElapsedMilliseconds + accumulatedWait >= waitTime || sessionInfo.timeLastUpdateSent == 0)
                    {
                        if (sessionInfo.timeLastUpdateSent != 0)
                        {
                            // Carries the overshoot forward. With a 33 ms interval and 40 ms
                            // elapsed, accumulatedWait becomes 7, so the next update fires after
                            // 26 ms.
                            accumulatedWait = Math.Abs(waitTime - (sendTimer.ElapsedMilliseconds + accumulatedWait));
                        }
                        if (updateToSendMessages.Count > 0)
                        {
                            foreach (var msg in updateToSendMessages.Values)
                            {
                                messages.Add(msg);
                            }
                        }
                        else
                        {
                            //If there are no messages to send, send a ping. At least that way we can track if a player has connected. 
                            UDPBasePingMessage msg = new UDPBasePingMessage();
                            msg.CreateHeader(sessionInfo);
                            messages.Add(msg);
                        }
                        // Clearing here means each unreliable update is sent at most once, with no
                        // retry through this path.
                        updateToSendMessages.Clear();
                        sessionInfo.timeLastUpdateSent = currentTime;
                        sendTimer.Restart();
                    }
                }
            }
            return messages;
        }

        public SessionInfo GetSessionInfo()
        {
            return sessionInfo;
        }

        /// <summary>
        /// Per-tick hook for subclasses; it does nothing here.
        /// </summary>
        public virtual void Update()
        {

        }
        /// <summary>
        /// This class never sets or reads the flag.
        /// </summary>
        public bool ShouldUnregister
        {
            get;set;
        }
    }
}
