namespace QuaroLia.Messages
{
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;

    
    // helper message to redirect all players in match to match server, or 
    // all players to the new server after a failover.
    public class MatchmakeRedirect : UDPReliableMessageBase
    {
        public MatchmakeRedirect() : base() {
        }

        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.MatchmakeRedirect;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override void Serialize(System.Collections.Generic.List<byte> bytes)
        {
        }

        public override void Deserialize(ByteArrayReader reader)
        {
        }

    }
}
