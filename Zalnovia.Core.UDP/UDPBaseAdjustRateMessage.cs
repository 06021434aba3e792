/*
 * Carries a new send rate, retry delay and timeout, each in milliseconds, as a reliable message
 * whose payload is three unsigned integers written and read in one fixed order.
 */
using System;
using System.Collections.Generic;

namespace Zalnovia.Core.UDP
{
    public class UDPBaseAdjustRateMessage : UDPBaseReliableMessageBase
    {
        public uint newSendRateInMilliseconds;
        public uint newRetryDelayInMilliseconds;
        public uint newTimeoutDelayInMilliseconds;

        /// <summary>
        /// Rebuilds a received message by reading its payload directly from the reader.
        /// </summary>
        public UDPBaseAdjustRateMessage (ByteArrayReader reader)
        {
            Deserialize (reader);
        }

        public UDPBaseAdjustRateMessage (uint newSendRateInMilliseconds, uint newRetryDelayInMilliseconds, uint newTimeoutDelayInMilliseconds)
        {
            this.newSendRateInMilliseconds = newSendRateInMilliseconds;
            this.newRetryDelayInMilliseconds = newRetryDelayInMilliseconds;
            this.newTimeoutDelayInMilliseconds = newTimeoutDelayInMilliseconds;
        }

		public override int GetMessagePayloadType() {
			return (int)UDPBaseMessages.CHANGE_UDP_RATE;


        }

        public override void Serialize (List<byte> bytes)
        {
            // Appends 12 bytes in all, 4 per field, in the machine byte order that BitConverter
            // uses.
            bytes.AddRange (BitConverter.GetBytes (newSendRateInMilliseconds));
            bytes.AddRange (BitConverter.GetBytes (newRetryDelayInMilliseconds));
            bytes.AddRange (BitConverter.GetBytes (newTimeoutDelayInMilliseconds));
        }

        public override void Deserialize (ByteArrayReader reader)
        {
            // Reads in the same order Serialize writes, so swapping lines would mix up rate, retry
            // and timeout.
            newSendRateInMilliseconds = reader.ReadUInt32 ();
            newRetryDelayInMilliseconds = reader.ReadUInt32 ();
            newTimeoutDelayInMilliseconds = reader.ReadUInt32 ();
        }
    }
}
