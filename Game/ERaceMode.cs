using QuaroLia;

/// <summary>
/// The race modes named by the camera's touch controls, as the stages of RaceMode they mean: from
/// the first stage cars drive (qualifying) to the race itself.
/// </summary>
public static class ERaceMode
{
    public const RaceMode FreePractice = RaceMode.Qualifying;
    public const RaceMode QualifyingRace = RaceMode.Race;
}
