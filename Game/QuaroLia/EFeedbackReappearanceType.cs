namespace QuaroLia
{
    /// <summary>
    /// When a radio message may be shown again: any time, or only after the player accepted or
    /// rejected it.
    /// </summary>
    public enum EFeedbackReappearanceType
    {
        CanAppear,
        MustAccept,
        MustReject,
    }
}
