namespace QuaroLia
{
    using System;

    ///<summary>

        /// The cards a team races with: two drivers and six car components
        ///
        ///</summary>
    [Serializable]
    public class TeamLoadoutData
    {
        public CardIdentifier m_driver1Component = new CardIdentifier();
        public CardIdentifier m_driver2Component = new CardIdentifier();
        public CardIdentifier m_frontWingComponent = new CardIdentifier();
        public CardIdentifier m_rearWingComponent = new CardIdentifier();
        public CardIdentifier m_suspensionComponent = new CardIdentifier();
        public CardIdentifier m_brakesComponent = new CardIdentifier();
        public CardIdentifier m_engineComponent = new CardIdentifier();
        public CardIdentifier m_gearboxComponent = new CardIdentifier();

        public CardIdentifier[] Cards()
        {
            return new[]
            {
                m_driver1Component, m_driver2Component, m_frontWingComponent, m_rearWingComponent,
                m_suspensionComponent, m_brakesComponent, m_engineComponent, m_gearboxComponent
            };
        }

        /// <summary>
        /// A copy with every level one lower: the game counts card levels from 1, the server and the
        /// exported data from 0.
        /// </summary>
        public TeamLoadoutData WithZeroIndexedLevels()
        {
            var copy = new TeamLoadoutData();
            var from = Cards();
            var to = copy.Cards();
            for (int i = 0; i < from.Length; i++)
            {
                to[i].Guid = from[i].Guid;
                to[i].Level = from[i].Level - 1;
            }
            return copy;
        }
    }
}
