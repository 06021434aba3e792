// Stand-in for the game's race simulation (the race server's library is not here): a race the game
// runs itself (FakeServer), against the simulation's cars.
using QuaroLia;

public class LocalRace : ServerRace
{
    public LocalRace(F1ServerRaceInitializationObject init) : base(init)
    {
    }
}
