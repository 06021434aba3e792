namespace QuaroLia
{
    /// <summary>
    /// What accepting a driver's radio message does.
    /// </summary>
    public enum EFeedbackActionId
    {
        Feedback_SlowDown,
        Feedback_SpeedUp,
        Feedback_OpenPitMenu,
        Feedback_Pit_InvalidTyre,
        TrackLimitsFeedback,
    }
}
