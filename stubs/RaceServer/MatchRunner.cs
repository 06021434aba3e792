// Stand-in for the game's race simulation (the race server's library is not here): steps a race
// on by one fixed tick at a time.
public class MatchRunner
{
    /// <summary>
    /// Seconds of race a tick lasts at speed 1: the engine's physics step.
    /// </summary>
    public const float TickSeconds = 0.02f;

    private readonly ServerRace m_race;

    public MatchRunner(ServerRace race)
    {
        m_race = race;
    }

    public void UpdateTick()
    {
        m_race.UpdateTick();
    }
}
