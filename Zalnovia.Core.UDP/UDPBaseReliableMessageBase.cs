namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// Pins base reliable messages to protocol id 0 and overrides the header version after the
    /// normal header is built. Receivers check base packets against that version.
    /// </summary>
    public abstract class UDPBaseReliableMessageBase : UDPReliableMessageBase
    {
        public sealed override int GetProtocolId()
        {
            return 0;
        }
        public override void CreateHeader(SessionInfo session)
        {
            base.CreateHeader(session);
            this.Header.version = UDPBaseMessageFactory.udpBaseProtocolVersion;
        }
    }
}
