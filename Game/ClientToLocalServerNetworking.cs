using System.Collections.Generic;
using QuaroLia;
using QuaroLia.Messages;
using Zalnovia.Core.UDP;

/// <summary>
/// The connection of a race played against the game's own simulation (FakeServer): messages pass
/// in the game, with no session. The player plays team 0.
/// </summary>
public class ClientToLocalServerNetworking : INetworkingClient, IRaceServerNetworking
{
    private const int k_playerTeam = 0;

    private readonly ServerRace m_race;
    private readonly List<IClientNetworkReceiver> m_clients = new List<IClientNetworkReceiver>();
    private readonly ClientToServerNetworkLogger m_logger = new ClientToServerNetworkLogger("LocalRace");
    private uint m_sequence;

    public ClientToLocalServerNetworking(ServerRace race)
    {
        m_race = race;
    }

    public void AddClient(IClientNetworkReceiver client)
    {
        m_clients.Add(client);
    }

    public void SetClient(IClientNetworkReceiver client)
    {
        m_clients.Clear();
        m_clients.Add(client);
    }

    /// <summary>
    /// The race is started by FakeServer.
    /// </summary>
    public void Start()
    {
    }

    /// <summary>
    /// Messages are handed on as they are sent, so there is nothing to pump.
    /// </summary>
    public void Update()
    {
    }

    public void Stop()
    {
        m_clients.Clear();
    }

    public void SendMessageToServer(UDPMessageBase message)
    {
        m_logger.AddLog("Sent " + (F1MessageTypes)message.GetMessagePayloadType());
        m_race.HandleClientMessage(k_playerTeam, message);
    }

    public void SendToTeam(int teamIndex, UDPMessageBase message)
    {
        if (teamIndex != k_playerTeam)
        {
            return;
        }

        // Numbered as a session numbers what it sends, so that the client applies the messages of
        // a frame in the order they were sent.
        message.Header = new ZalnoviaUDPProtocolHeader { sequence = ++m_sequence };
        foreach (IClientNetworkReceiver client in m_clients.ToArray())
        {
            client.HandleNetworkMessage(message);
        }
    }

    public SessionInfo GetSessionInfo()
    {
        return null;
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
}
