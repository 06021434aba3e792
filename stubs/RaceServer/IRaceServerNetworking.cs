// Stand-in for the game's race simulation (the race server's library is not here): how a race
// reaches the players' clients, in the game (ClientToLocalServerNetworking) or over UDP
// (GameServer.RaceServer).
using Zalnovia.Core.UDP;

namespace QuaroLia
{
    public interface IRaceServerNetworking
    {
        /// <summary>
        /// Sends to the client playing a team; teams with no client drop it.
        /// </summary>
        void SendToTeam(int teamIndex, UDPMessageBase message);
    }
}
