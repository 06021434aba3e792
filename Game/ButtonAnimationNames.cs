/// <summary>
/// The press animation a ZalnoviaButton plays
/// </summary>
public enum ButtonAnimationNames
{
    Default                             = 0,
    Custom                              = 1,
}
