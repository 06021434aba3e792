namespace QuaroLia
{
    using Zalnovia.Core.UDP;

    ///<summary>

        /// Takes the messages the race server sends a client; it may be called off the main thread
        ///
        ///</summary>
    public interface IClientNetworkReceiver
    {
        void HandleNetworkMessage(UDPMessageBase message);
    }
}
