namespace QuaroLia
{
    /// <summary>
    /// The stage of a race, sent as one byte by RaceModeSync. Code compares stages by order, so
    /// the stages of a race come in the order they are passed through, after the kinds of race
    /// (the camera takes taps from Invitational on).
    /// </summary>
    public enum RaceMode
    {
        None = 0,
        Ignore = 1,
        Invitational = 2,
        PlayerSinglePlayer = 3,
        HotlapSetup = 4,
        Multiplayer = 5,
        PracticeRace = 6,
        QuickRace = 7,
        Qualifying = 8,
        QualifyingAnimEnd = 9,
        RaceCountDown = 10,
        Race = 11,
        Finish = 12,
        Debrief = 13,
        AI_PRACTICE = 14,
        CHASE = 15,
        BATTLE = 16,
        FLYAROUND = 17,
        RaceReplay = 18,
        SPECTATE = 19,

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
