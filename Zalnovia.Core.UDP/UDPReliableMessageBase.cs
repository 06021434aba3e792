namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// A message that is resent until the other end acknowledges it, and handed on in order of
    /// arrival.
    /// </summary>
    public abstract class UDPReliableMessageBase : UDPMessageBase
    {
        public override UDPMessageBaseType GetUDPMessageType()
        {
            return UDPMessageBaseType.Reliable;
        }
    }
}
