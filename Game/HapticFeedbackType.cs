/// <summary>
/// The vibrations HapticsManager can play
/// </summary>
public enum HapticFeedbackType
{
    /// <summary>
    /// None is 0, the value any unassigned field of this type holds.
    /// </summary>
    None                                = 0,
    SelectionChange                     = 1,
    Success                             = 2,
    Warning                             = 3,
    Failure                             = 4,
    /// <summary>
    /// Impact strengths rise with the value, from 5 for light to 7 for heavy.
    /// </summary>
    ImpactLight                         = 5,
    ImpactMedium                        = 6,
    ImpactHeavy                         = 7,
}
