namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// A message that is never resent; of several received in one tick only the latest of each
    /// payload type is handed on.
    /// </summary>
    public abstract class UDPUnreliableMessageBase : UDPMessageBase
    {
        public override UDPMessageBaseType GetUDPMessageType()
        {
            return UDPMessageBaseType.Unreliable;
        }
    }
}
