// Stand-in for the game's race simulation (the race server's library is not here): the cars of a
// race, the client's (ClientCarManager) or the server's, with their ranks and teams.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QuaroLia
{
    public class CarManager<T> : IEnumerable<T> where T : class, ICar
    {
        /// <summary>
        /// The rank GetTeamRank gives a team that is not in the race.
        /// </summary>
        public const int UnrankedTeam = 99;

        private readonly List<T> m_cars = new List<T>();
        private readonly List<TeamInfo> m_teams = new List<TeamInfo>();

        public int NumCars
        {
            get { return m_cars.Count; }
        }

        public int NumTeams
        {
            get { return m_teams.Count; }
        }

        /// <summary>
        /// Cars are registered in car index order.
        /// </summary>
        public void RegisterCar(T car)
        {
            m_cars.Add(car);
        }

        /// <summary>
        /// One TeamInfo per team index the registered cars carry (the safety car has none).
        /// </summary>
        public void SetUpTeams()
        {
            m_teams.Clear();
            foreach (int index in m_cars.Where(c => !c.IsSafetyCar).Select(c => c.TeamIndex).Distinct().OrderBy(i => i))
            {
                m_teams.Add(new TeamInfo(index));
            }
            UpdateTeamRankings();
        }

        public T GetCar(int carIndex)
        {
            return m_cars[carIndex];
        }

        public T GetCar(int teamIndex, int driverIndex)
        {
            return m_cars.FirstOrDefault(c => !c.IsSafetyCar && c.TeamIndex == teamIndex && c.DriverIndex == driverIndex);
        }

        public T GetSafetyCar()
        {
            return m_cars.FirstOrDefault(c => c.IsSafetyCar);
        }

        /// <summary>
        /// Rank 1 is the leader; null when no car holds the rank.
        /// </summary>
        public T GetCarAtRaceRank(int rank)
        {
            return m_cars.FirstOrDefault(c => !c.IsSafetyCar && c.RaceRank == rank);
        }

        public T GetCarAtQualifyingRank(int rank)
        {
            return m_cars.FirstOrDefault(c => !c.IsSafetyCar && c.QualifyingRank == rank);
        }

        public TeamInfo GetTeam(int teamIndex)
        {
            return m_teams.FirstOrDefault(t => t.Index == teamIndex);
        }

        public int GetTeamRank(int teamIndex)
        {
            TeamInfo team = GetTeam(teamIndex);
            return team == null ? UnrankedTeam : team.Rank;
        }

        /// <summary>
        /// The team at a standing (1 is the leading team), or null.
        /// </summary>
        public TeamInfo GetTeamAtRank(int rank)
        {
            return m_teams.FirstOrDefault(t => t.Rank == rank);
        }

        public bool HasAnyCarFinished()
        {
            return m_cars.Any(c => !c.IsSafetyCar && c.FinishedRace);
        }

        /// <summary>
        /// Ranks the cars by their best qualifying lap, fastest first; cars with no lap time go last.
        /// </summary>
        public void UpdateQualifyRanks()
        {
            int rank = 1;
            foreach (T car in m_cars.Where(c => !c.IsSafetyCar).OrderBy(c => c.BestQualifyingLapTime > 0f ? c.BestQualifyingLapTime : float.MaxValue).ThenBy(c => c.CarIndex))
            {
                car.QualifyingRank = rank++;
            }
        }

        public void CopyRaceRankFromQualifying()
        {
            foreach (T car in m_cars.Where(c => !c.IsSafetyCar))
            {
                car.RaceRank = car.QualifyingRank;
            }
        }

        /// <summary>
        /// A team's score is what its cars score at their race ranks; the highest scoring team
        /// leads, a tie going to the team with the better placed car.
        /// </summary>
        public void UpdateTeamRankings()
        {
            foreach (TeamInfo team in m_teams)
            {
                team.Score = teamCars(team.Index).Sum(c => c.Score);
            }

            int rank = 1;
            foreach (TeamInfo team in m_teams.OrderByDescending(t => t.Score).ThenBy(t => bestRank(t.Index)).ThenBy(t => t.Index))
            {
                team.Rank = rank++;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_cars.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private IEnumerable<T> teamCars(int teamIndex)
        {
            return m_cars.Where(c => !c.IsSafetyCar && c.TeamIndex == teamIndex);
        }

        private int bestRank(int teamIndex)
        {
            return teamCars(teamIndex).Select(c => c.RaceRank > 0 ? c.RaceRank : int.MaxValue).DefaultIfEmpty(int.MaxValue).Min();
        }
    }
}
