/// <summary>
/// What a ZalnoviaButton does besides its own click handlers
/// </summary>
public enum ButtonActionType
{
    None                                = 0,
    Close                               = 1,
    Cancel                              = 2,
    Custom                              = 3,
}
