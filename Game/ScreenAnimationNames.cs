/// <summary>
/// Identifies the screen animations
/// </summary>
public enum ScreenAnimationNames
{
    None                            = 0,
    Default                         = 1,
    /// <summary>
    /// These numbers differ from OverlayNames.TopBar and BottomBar; never cast between the two
    /// enums.
    /// </summary>
    TopBar                          = 2,
    BottomBar                       = 3,
    Custom                          = 4,
}
