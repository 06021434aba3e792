/// <summary>
/// Snap positions; SnapToTop is 0 and so the default value.
/// </summary>
public enum ScrollSnapAlignment
{
    SnapToTop                       = 0,
    SnapToCenter                    = 1,
    SnapToBottom                    = 2,
}
