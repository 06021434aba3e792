namespace QuaroLia
{
    ///<summary>

        /// A team of two cars in a race: where it stands and how far its player is through qualifying
        ///
        ///</summary>
    public class TeamInfo
    {
        public readonly int Index;

        /// <summary>
        /// 1 for the leading team; set by CarManager.UpdateTeamRankings.
        /// </summary>
        public int Rank;

        /// <summary>
        /// The points its cars hold at their current race ranks.
        /// </summary>
        public int Score;

        public bool m_qualifyingReadiedUp;
        public bool m_readyToStartQualifyingCountdown;

        public TeamInfo(int index)
        {
            Index = index;
        }

        public static string GetTeamName(Team team)
        {
            return team.ToString();
        }
    }
}
