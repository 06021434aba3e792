namespace QuaroLia
{
    using QuaroLia.Messages;

    ///<summary>

        /// Turns the race ticks that arrive from the server, late, early or not at all, into one
        /// tick to show per physics step
        ///
        ///</summary>
    public interface ITickSmoother
    {
        void PutTick(RaceTickFast tick);

        /// <summary>
        /// The tick to show after deltaTime more seconds, or null when none has arrived yet.
        /// </summary>
        RaceTickFast GetTick(float deltaTime);

        string DebugString { get; }
    }
}
