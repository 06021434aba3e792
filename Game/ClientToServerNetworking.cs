using System;
using QuaroLia;
using QuaroLia.Messages;
using Zalnovia.Core.UDP;

/// <summary>
/// The connection of an online race: a UDP session with the race server the matchmaking named.
/// Start opens it (MakeConnection); Update, called every physics step, hands received messages to
/// the client and sends what is due; Stop ends it for good.
/// </summary>
public class ClientToServerNetworking : INetworkingClient
{
    /// <summary>
    /// The client's end of the session: the race's own messages (F1UDPMessageFactory) on top of the
    /// base protocol. The server's packets are trusted as they come.
    /// </summary>
    private class ClientSessionMessageHandler : DefaultSessionMessageHandler
    {
        public ClientSessionMessageHandler(SessionInfo info) : base(info, new F1UDPMessageFactory())
        {
        }

        public override bool ValidateMessage(UDPMessageBase messageBase)
        {
            return true;
        }
    }

    private readonly SessionInfo m_session;
    private readonly ClientSessionMessageHandler m_handler;
    private readonly ZalnoviaUDPClient m_udpClient = new ZalnoviaUDPClient();
    private readonly ClientToServerNetworkLogger m_logger;
    private IClientNetworkReceiver m_client;
    private bool m_started;
    private bool m_stopped;

    public ClientToServerNetworking(IClientNetworkReceiver client, SessionInfo session)
    {
        m_client = client;
        m_session = session;
        m_handler = new ClientSessionMessageHandler(session);
        m_logger = new ClientToServerNetworkLogger(string.Format("Race_{0}_{1}", session.sessionID, session.playerId));
    }

    public void SetClient(IClientNetworkReceiver client)
    {
        m_client = client;
    }

    public void Start()
    {
        if (m_started)
        {
            return;
        }
        m_started = true;

        m_udpClient.Init(0, m_session.requiredProtocolId);
        m_udpClient.Start();
        AddLog("Connecting to " + m_session.remoteAddress);
        m_handler.QueueSendMessage(new UDPBaseMakeConnectionMessage());
        sendDueMessages();
    }

    public void Update()
    {
        if (!m_started || m_stopped)
        {
            return;
        }

        foreach (ReceivedPacket packet in m_udpClient.GetMessages())
        {
            m_handler.RecievePacket(packet);
        }

        foreach (UDPMessageBase message in m_handler.GetReceivedMessages())
        {
            if (m_client != null)
            {
                m_client.HandleNetworkMessage(message);
            }
        }

        sendDueMessages();
    }

    public void Stop()
    {
        if (!m_started || m_stopped)
        {
            return;
        }
        m_stopped = true;

        AddLog("Disconnecting");
        m_session.ForceDisconnect();
        m_udpClient.Stop();
    }

    public void SendMessageToServer(UDPMessageBase message)
    {
        AddLog("Sent " + (F1MessageTypes)message.GetMessagePayloadType());
        m_handler.QueueSendMessage(message);
    }

    public SessionInfo GetSessionInfo()
    {
        return m_session;
    }

    public void AddLog(string line)
    {
        m_logger.AddLog(line);
    }

    public void WriteLogs()
    {
        m_logger.WriteLogs();
    }

    public void WriteRaceResults(int racesFinished, bool won)
    {
        m_logger.WriteRaceResults(racesFinished, won);
    }

    private void sendDueMessages()
    {
        foreach (UDPMessageBase message in m_handler.GetMessagesToSend())
        {
            m_udpClient.Send(message, m_session);
        }
    }
}
