namespace QuaroLia
{
    /// <summary>
    /// The radio messages a driver sends the player.
    /// </summary>
    public enum EFeedbackId
    {
        DriverFuelCriticallyLow,
        DriverFuelTooLittle,
        DriverFuelTooMuch,
        DriverNeedsWetTyres,
        DriverTyresTooMuchWear,
        EngineBreakdownRace,
        PitStopSafetyCar,
        PitNow,
        PitNowMisc,
        PitNowTyres,
        TyresLow,
        RainIn,
        Smoothness,
        PackagePosture,
    }
}
