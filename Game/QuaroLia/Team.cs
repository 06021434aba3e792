namespace QuaroLia
{
    /// <summary>
    /// A team in a race. The racing teams come in the order of a series' loadouts (player, rival,
    /// then the AI teams), so a loadout index cast to Team gives its team; the safety car and the
    /// two liveried teams of the brandings follow.
    /// </summary>
    public enum Team
    {
        Player = 0,
        Rival = 1,
        Ferrari = 2,
        RedBull = 3,
        Mercedes = 4,
        ForceIndia = 5,
        Williams = 6,
        Renault = 7,
        Tororosso = 8,
        haas = 9,
        Mclaren = 10,
        Sauber = 11,
        Safety = 12,
        Rookie = 13,
        Ravenhill = 14,

        Bot = Rival,
        PLAYER = Player,
        RIVAL = Rival,
        SafetyCar = Safety,
    }
}
