// Stand-in for the game's race simulation (the race server's library is not here): the life of a
// simulated race, as FakeServer drives it.

/// <summary>
/// Created by the constructor, Running from Start, Finished once the race is over, Stopped after
/// Stop or Abort.
/// </summary>
public enum SimulationInstanceState
{
    Created,
    Running,
    Finished,
    Stopped,
}
