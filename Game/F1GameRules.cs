using QuaroLia;

/// <summary>
/// The rules the game races by when a match brings none of its own (LocalRaceConfig.CustomRules).
/// </summary>
public static class F1GameRules
{
    public static GameRules Rules = new GameRules();
}
