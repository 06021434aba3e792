/// <summary>
/// What the back button does on a screen
/// </summary>
public enum BackActionType
{
    Default                             = 0,
    None                                = 1,
}
