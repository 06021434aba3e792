namespace QuaroLia
{
    ///<summary>

        /// A car as the race's car list (CarManager) sorts and groups it; the client's and the
        /// server's cars both are one
        ///
        ///</summary>
    public interface ICar
    {
        int CarIndex { get; }
        int TeamIndex { get; }
        int DriverIndex { get; }
        bool IsSafetyCar { get; }
        int RaceRank { get; set; }
        int QualifyingRank { get; set; }
        float BestQualifyingLapTime { get; }
        bool FinishedRace { get; }
        int Score { get; }
    }
}
