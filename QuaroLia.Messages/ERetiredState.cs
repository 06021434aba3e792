namespace QuaroLia
{
    /// <summary>
    /// Why a car stopped; the values the server sends fit the two bits CarTickFast gives them.
    /// </summary>
    public enum ERetiredState
    {
        NotRetired = 0,
        CrashedIntoWall = 1,
        RanOutOfFuel = 2,
        RanOutOfTime = 3,
        Removed = 4,

        Crashed = CrashedIntoWall,
        CarCrashed = CrashedIntoWall,
        OutOfFuel = RanOutOfFuel,
    }
}
