/*
 * Numbers every race message type. Each message's GetMessagePayloadType casts one of these members
 * to int, so that number is what identifies the message on the wire. Changing a value breaks
 * agreement between the sides that use it.
 */
namespace QuaroLia.Messages
{
    ///<summary>

        /// Payload type of every race message, sent as one byte in the header
        ///
        ///</summary>
    public enum F1MessageTypes
    {
        /// <summary>
        /// Values are grouped in tens: setup 1 to 7, race flow 10 to 23, debug 30 to 32, boosts 40
        /// to 43 and tyres 50 to 52. The numbers between the groups are unused.
        /// </summary>
        QualifyingPlayerLoaded = 1,
        QualifyingPlayerFinishedAnim = 2,
        QualifyingSendOut = 3,
        QualifyingPlayerReadyUp = 4,
        SetBoost = 5,
        SetDrivingStyle = 6,
        ForfeitRace = 7,

        QualifyingResults = 10,
        QualifyingFinishCountdown = 11,
        RaceReady = 12,
        RaceCountdown = 13,
        RaceStarted = 14,
        RaceFinished = 15,
        CarHasFinishedSector = 16,
        CarHasFinishedLap = 17,
        RaceTickFast = 18,
        RaceTickSlow = 19,
        ScheduleWeatherChange = 20,
        RaceModeSync = 21,
        PlayerSwappedForBot = 22,
        MatchmakeRedirect = 23,

        DebugMakeThisFinalLap = 30,
        DebugEndMatch = 31,
        DebugCarBreakdown = 32,

        PurchaseBoosts = 40,
        BoostPurchased = 41,
        UpdateTeamLivery = 42,
        UpdateOpponentBoosts = 43,

        SetPitState = 50,
        SetStartingTyres = 51,
        TyresChangeStart = 52,

        // Names ClientRace uses for the same messages.
        RaceBegun = RaceStarted,
        /// <summary>
        /// Each alias shares its target's number, so ToString on such a value may give either name,
        /// and a switch cannot have a case for both the alias and its target.
        /// </summary>
        CarFinishedSector = CarHasFinishedSector,
        WeatherUpdate = ScheduleWeatherChange,
        PurchaseBoost = BoostPurchased,
        TyreChangeStart = TyresChangeStart,
        DebugOpponentIsBot = PlayerSwappedForBot,
    }
}
