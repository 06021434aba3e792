/*
 * Plays or stops audio once each time the screen on the same object opens. Every frame, Update
 * checks whether the screen is open. On the first open frame it routes events to the global
 * EventRouter for the chosen one-shot sound, music and ambient clips. It then latches didPlay
 * until the screen closes, so nothing repeats while the screen stays open.
 */
using UnityEngine;

// Attached to the Screens: Add Music, tick play music on show, pick from a long list...

[RequireComponent(typeof(ZalnoviaScreenBase))]
public class ScreenAudioPlayer : MonoBehaviour
{
    public enum EActionType
    {
        Play,
        Stop,
        StopAllMusicAndPlay,
    }

    public enum EMusicChannelOptions
    {
        First,
        FirstAtSameTimeAsSecond,
        Second,
        SecondAtSameTimeAsFirst
    }

    /// <summary>
    /// Play and StopAllMusicAndPlay start the music clip, each with its own event code, and Stop
    /// stops it. For ambient, only Play starts the clip; any other action, StopAllMusicAndPlay
    /// included, stops ambient.
    /// </summary>
    [SerializeField] private EActionType m_actionType = EActionType.Play;
    [SerializeField] private SoundClipNamesClass m_soundClip;
    [SerializeField] private MusicClipNamesClass m_musicClip;
    [SerializeField] private AmbientClipNamesClass m_ambientClip;
    /// <summary>
    /// Only read when a music clip is set and the action plays music.
    /// </summary>
    [SerializeField] private EMusicChannelOptions m_musicChannelOptions;

    private ZalnoviaScreenBase screen;
    /// <summary>
    /// Becomes true on the first open frame and stays true until a closed frame is seen, which
    /// keeps audio to one burst per opening.
    /// </summary>
    private bool didPlay;

    void Awake()
    {
        screen = GetComponent<ZalnoviaScreenBase>();
    }

    void Update()
    {
        // Opening a crate is a popup, so don't make the home screen play audio on show
        if (screen.ScreenName == ScreenNames.HomeScreen && Game.ScreenManager.IsPopupOpen(PopupNames.OpenCratePopup))
        {
            // Because the latch is cleared here, the home screen's audio plays again once the
            // crate popup closes, if the home screen is still open.
            didPlay = false;
            return;
        }

        if (!didPlay && screen.IsOpen)
        {
            didPlay = true;

            // The one-shot sound is sent for every action type, Stop included.
            if (m_soundClip.Value != SoundClips.None)
            {
                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, m_soundClip.Value);
            }
            if (m_musicClip.Value != MusicClips.None)
            {
                if (m_actionType == EActionType.Play || m_actionType == EActionType.StopAllMusicAndPlay)
                {
                    ZalnoviaAudioEventCode eventCode = m_actionType == EActionType.Play ?
                        ZalnoviaAudioEventCode.PlayMusic : ZalnoviaAudioEventCode.StopAllMusicEnplaceMusic;
                    if (m_musicChannelOptions == EMusicChannelOptions.First)
                    {
                        EventRouter.Global.RouteEvent(eventCode, m_musicClip.Value);
                    }
                    else if (m_musicChannelOptions == EMusicChannelOptions.FirstAtSameTimeAsSecond)
                    {
                        // The array form carries the clip, two float values and two flags. The
                        // fourth element is true only for the Second options, and the fifth only
                        // for the AtSameTime options.
                        object[] options = new object[5] { m_musicClip.Value, 1f, 1f, false, true };
                        EventRouter.Global.RouteEvent(eventCode, options);
                    }
                    else if (m_musicChannelOptions == EMusicChannelOptions.Second)
                    {
                        object[] options = new object[5] { m_musicClip.Value, 1f, 1f, true, false };
                        EventRouter.Global.RouteEvent(eventCode, options);
                    }
                    else if (m_musicChannelOptions == EMusicChannelOptions.SecondAtSameTimeAsFirst)
                    {
                        object[] options = new object[5] { m_musicClip.Value, 1f, 1f, true, true };
                        EventRouter.Global.RouteEvent(eventCode, options);
                    }
                }
                else
                {
                    // Stop passes the clip as a string, while the play events pass the clip value.
                    EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.StopMusic, m_musicClip.Value.ToString());
                }
            }
            if (m_ambientClip.Value != AmbientClips.None)
            {
                if (m_actionType == EActionType.Play)
                {
                    EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayAmbient, m_ambientClip.Value);
                }
                else
                {
                    EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.StopAmbient);
                }
            }
        }

        if (didPlay && !screen.IsOpen)
        {
            didPlay = false;
        }
    }
}
