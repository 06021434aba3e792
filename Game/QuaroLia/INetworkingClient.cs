namespace QuaroLia
{
    using Zalnovia.Core.UDP;

    ///<summary>

        /// A client's link to its race server, over UDP (ClientToServerNetworking) or to the race
        /// running in the game (ClientToLocalServerNetworking)
        ///
        ///</summary>
    public interface INetworkingClient
    {
        /// <summary>
        /// Who the server's messages go to from now on.
        /// </summary>
        void SetClient(IClientNetworkReceiver client);

        void Start();

        /// <summary>
        /// Called every physics step: hands received messages on and sends what is due.
        /// </summary>
        void Update();

        /// <summary>
        /// Safe to call more than once.
        /// </summary>
        void Stop();

        void SendMessageToServer(UDPMessageBase message);

        /// <summary>
        /// The UDP session, or null when there is none.
        /// </summary>
        SessionInfo GetSessionInfo();

        void AddLog(string line);

        void WriteLogs();

        void WriteRaceResults(int racesFinished, bool won);
    }
}
