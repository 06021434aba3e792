/// <summary>
/// Scroll axis choice; Horizontal is 0, so it is the default.
/// </summary>
public enum ScrollRectAlignment
{
    Horizontal                      = 0,
    Vertical                        = 1,
}
