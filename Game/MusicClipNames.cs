/// <summary>
/// Identifies the music clips that can be played
/// </summary>
public enum MusicClipNames
{
    /// <summary>
    /// None is 0, the value of any unassigned clip field.
    /// </summary>
    None                            = 0,
    FrontendMusic                   = 1,
    Crate_Screen                    = 2,
    Race_Start                      = 3,
    Race_Ended                      = 4,
    Race_Won                        = 5,
}
