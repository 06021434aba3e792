/// <summary>
/// Events handled by ZalnoviaAudioManager
/// </summary>
public enum ZalnoviaAudioEventCode
{
    /// <summary>
    /// Codes are routed through EventRouter.Global. ZalnoviaButton sends PlayOneShotSound with a
    /// SoundClipNames value as the event's data.
    /// </summary>
    PlayOneShotSound                    = 0,
    StopAllSounds                       = 1,
    PlayMusic                           = 2,
    StopMusic                           = 3,
    StopAllMusicAndPlay                 = 4,
    StopAllMusicEnplaceMusic            = 5,
    SetSFXVolume                        = 6,
    SetMusicVolume                      = 7,
    PlayAmbient                         = 8,
    StopAmbient                         = 9,
    /// <summary>
    /// Mute and Unmute are separate codes rather than one code with a flag.
    /// </summary>
    Mute                                = 10,
    Unmute                              = 11,
}
