namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// Tracks whether one queued message's sequence has been acknowledged by the peer.
    /// </summary>
    public class MessageHandle
    {
        private bool wasReceived = false;
        private uint messageSequence;
        public void OnConfirmReceived()
        {
            wasReceived = true;
        }
        /// <summary>
        /// The setter ignores its value; only OnConfirmReceived can set the flag.
        /// </summary>
        public bool WasReceived { get => wasReceived; private set { } }
        public uint MessageSequence { get => messageSequence; set => messageSequence = value; }
    }
}
