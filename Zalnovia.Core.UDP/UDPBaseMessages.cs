namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// Payload types of the base protocol that have no literal in UDPBaseMessageFactory.
    /// </summary>
    public enum UDPBaseMessages
    {
        CHANGE_UDP_RATE = 1
    }
}
