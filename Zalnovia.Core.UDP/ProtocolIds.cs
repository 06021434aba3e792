namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// The protocol id in the header; 0 is the base protocol (UDPBaseMessageFactory).
    /// </summary>
    public enum ProtocolIds : byte
    {
        DefaultClientApplication = 2
    }
}
