/*
 * Signals that a player was replaced by a bot. The payload is empty, so the message type alone
 * carries the meaning, and the factory builds the message without reading any bytes.
 */
namespace QuaroLia.Messages
{
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// A player has been swapped out for a bot
        ///
        ///</summary>
    public class PlayerSwappedForBot : UDPReliableMessageBase
    {
        public PlayerSwappedForBot() : base() {
        }

        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.PlayerSwappedForBot;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override void Serialize(List<byte> bytes)
        {
        }

        public override void Deserialize(ByteArrayReader reader)
        {
        }

    }
}
