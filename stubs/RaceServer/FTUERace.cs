// Stand-in for the game's race simulation (the race server's library is not here): the tutorial's
// race, in which the simulation's cars go easy.
using QuaroLia;

public class FTUERace : LocalRace
{
    public FTUERace(F1ServerRaceInitializationObject init) : base(init)
    {
    }

    public override bool IsFtue
    {
        get { return true; }
    }
}
