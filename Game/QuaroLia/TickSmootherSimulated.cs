namespace QuaroLia
{
    using QuaroLia.Messages;

    ///<summary>

        /// Shows the client's own copy of the race, set back to each tick the server sends: the cars
        /// drive on smoothly between ticks and jump only as far as the copy had guessed wrong
        ///
        ///</summary>
    public class TickSmootherSimulated : ITickSmoother
    {
        private readonly LocalPredictionRace m_race;
        private RaceTickFast m_latest;

        public TickSmootherSimulated(LocalPredictionRace race)
        {
            m_race = race;
        }

        public string DebugString
        {
            get { return m_latest == null ? "Simulated: no tick yet" : string.Format("Simulated: server {0:0.00}s, shown {1:0.00}s", m_latest.RaceTime, m_race.RaceTime); }
        }

        public void PutTick(RaceTickFast tick)
        {
            if (m_latest != null && tick.RaceTime < m_latest.RaceTime)
            {
                return;
            }
            m_latest = tick;
            m_race.SyncTo(tick);
        }

        public RaceTickFast GetTick(float deltaTime)
        {
            if (m_latest == null)
            {
                return null;
            }
            if (m_latest.RaceTime <= 0f)
            {
                return m_latest;
            }
            return m_latest.WithPredictionDataFrom(m_race.Predict(deltaTime));
        }
    }
}
