/// <summary>
/// The look of a commentary line on the race HUD.
/// </summary>
public enum CommentaryWidgetStyle
{
    Neutral,
    Positive,
    Negative,
    FinalLap,
    PBSector,
    SafetyIn,
    SafetyOut,
}
