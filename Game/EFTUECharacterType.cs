/// <summary>
/// How the FTUE character shows with a step's text.
/// </summary>
public enum EFTUECharacterType
{
    InsideTextBox                   = 0,
    OutsideTextBox                  = 1,
    ReFuel                          = 2,
}
