/// <summary>
/// State of a server-side FTUE flag, as the server sends it; a flag not sent is not started.
/// States only grow, so a later state compares greater.
/// </summary>
public enum EFTUEFlagState
{
    Started                         = 1,
    Completed                       = 2,
}
