namespace QuaroLia
{
    /// <summary>
    /// The stage of a race, sent as one byte by RaceModeSync. Code compares stages by order, so
    /// the stages of a race come in the order they are passed through.
    /// </summary>
    public enum RaceMode
    {
        None = 0,
        Ignore = 1,
        Qualifying = 2,
        QualifyingAnimEnd = 3,
        RaceCountDown = 4,
        Race = 5,
        Finish = 6,
        Debrief = 7,
        AI_PRACTICE = 8,
        CHASE = 9,
        BATTLE = 10,
        FLYAROUND = 11,
        RaceReplay = 12,
        SPECTATE = 13,
        Invitational = 14,
        PlayerSinglePlayer = 15,
        HotlapSetup = 16,
        Multiplayer = 18,
        PracticeRace = 19,
        QuickRace = 20,

        Invalid = None,
        Unknown = None,
        pre_race = Qualifying,
        over = Finish,
        Qualification = Qualifying,
        QUALIFYING = Qualifying,
        PreRace = QualifyingAnimEnd,
        Countdown = RaceCountDown,
        REAL = Race,
        LIVE = Race,
        Individual = Race,
        RACE_FINISHED = Finish,
        Over = Finish,
        REPLAY = RaceReplay,
    }
}
