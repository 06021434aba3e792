namespace QuaroLia
{
    /// <summary>
    /// The commentary lines the race plays.
    /// </summary>
    public enum ECommentId
    {
        LightsOut,
        LapCommentary,
        FinalLap,
        FastSector,
        YourBestLapTime,
        GreatOvertake,
        Crash,
        CarOutOfFuelPlayerCar,
        PitStopPlayer,
        PitStopTyresPlayer,
        SafetyCarIn,
    }
}
