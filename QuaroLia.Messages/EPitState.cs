namespace QuaroLia
{
    /// <summary>
    /// Where a car is in a pit stop; sent in two bits of CarTickFast, so every value is 0 to 3.
    /// </summary>
    public enum EPitState
    {
        Racing = 0,
        Entering = 1,
        WaitingForServiceCompleted = 2,
        Exiting = 3,

        InPitlane = Entering,
        InPitStall = WaitingForServiceCompleted,
        Changing = WaitingForServiceCompleted,
        PostChanging = Exiting,
    }
}
