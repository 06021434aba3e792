using System;
using UnityEngine;

/// <summary>
/// Helps bridge the gap between global game events such as those used in animations
/// and the AudioManager
/// </summary>
[RequireComponent(typeof(Animator))]
public class AudioEventRouter : MonoBehaviour
{

    /// <summary>
    /// Performs a sound effect based on text provided in SerializedFieldEvents
    /// </summary>
    public void PlayOneShotSound(string soundName)
    {
        // Null or empty names are skipped without a warning. IsDefined would throw on null.
        if (string.IsNullOrEmpty(soundName))
        {
            return;
        }
        // The name must match a SoundClipNames member exactly, case included. Numeric strings fail
        // this check, so Parse below cannot throw.
        if (Enum.IsDefined(typeof(SoundClipNames), soundName))
        {
            SoundClipNames name = (SoundClipNames)Enum.Parse(typeof(SoundClipNames), soundName);
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, name);
        }
        else
        {
            Debug.LogWarning("Sound not found: " + soundName);
        }
    }

    /// <summary>
    /// Stops playing all sounds
    /// </summary>
    public void StopAllSounds()
    {
        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.StopAllSounds);
    }
}
