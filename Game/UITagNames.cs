/// <summary>
/// Tag names with None as 0 and Button1 to Button3 at 2 to 4.
/// </summary>
public enum UITagNames
{
    None                            = 0,
    Default                         = 1,
    Button1                         = 2,
    Button2                         = 3,
    Button3                         = 4,
    Custom                          = 5,
}
