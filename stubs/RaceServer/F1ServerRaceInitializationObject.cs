// Stand-in for the game's race simulation (the race server's library is not here): what a race is
// set up from.
namespace QuaroLia
{
    /// <summary>
    /// The teams are numbered in the order players, botRivals, aiTeams: the players' teams are
    /// driven by their clients, the others by the simulation.
    /// </summary>
    public class F1ServerRaceInitializationObject
    {
        public bool AllowDebugCommands;
        public bool LiveMatch;
        public int Series;
        public TrackLayout layout;
        public Weather weather;
        public GameRules gameRules;
        public ServerTrackData TrackData;
        public CarStats[] players;
        public CarStats[] botRivals;
        public CarStats[] aiTeams;

        /// <summary>
        /// The boosts each team may fit, by team (the game's BoostRaceData).
        /// </summary>
        public object[][] boosts;

        public CarLiveryData[] liveries;

        /// <summary>
        /// The players' matchmaking keys, by team.
        /// </summary>
        public string[] secrets;

        /// <summary>
        /// What each racing player and rival shows the others, by team.
        /// </summary>
        public PlayerMatchmakingData[] PlayerMatchmakingData;
    }
}
