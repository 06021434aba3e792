namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// Builds a message from its payload type and the bytes after the header; fits
    /// DefaultSessionMessageHandler.DeserializeMessageFunc.
    /// </summary>
    public interface UDPMessageFactory
    {
        UDPMessageBase DeserializeMessage(int messageType, ByteArrayReader reader);
    }
}
