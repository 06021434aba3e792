/*
 * Plays sound effects, two music tracks and an ambient loop in response to subscribed events.
 * Start loads saved volumes, builds name-to-resource dictionaries from the serialised arrays,
 * pushes the volumes to the mixer and schedules the auto-play track. An event parameter is either
 * a bare id or an object array, and GetAudioEventParams parses both forms. A music request either
 * starts an idle source at once or queues a fade-out and fade-in on that source's
 * MusicSourceSettings, which Update advances every frame. Volumes live in static fields, are
 * written to exposed mixer parameters and are persisted in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using System;

public class ZalnoviaAudioManager : EventSubscriber
{
    /// <summary>
    /// Static, so the levels are shared by all instances and readable elsewhere through SFXVolume
    /// and MusicVolume.
    /// </summary>
    private static float m_sfxVolume = 1.0f;
    public static float SFXVolume { get { return m_sfxVolume; } }

    private static float m_musicVolume = 1.0f;
    public static float MusicVolume { get { return m_musicVolume; } }

    /// <summary>
    /// Each string is both a PlayerPrefs key and an exposed parameter name on the master mixer, so
    /// renaming one affects both.
    /// </summary>
    private const string k_musicVolumeKey = "MusicVolume";
    private const string k_sfxVolumeKey = "SFXVolume";
    private const string k_musicPitchKey = "MusicPitch";

    [Serializable]
    public struct AudioManagerSettings
    {
        public AudioMixer m_masterMixer;
        public AudioSource m_musicSource;
        public AudioSource m_musicSourceAlt;
        public AudioSource m_ambientSource;
        public AudioChannel[] m_soundChannels;
        public float m_musicCrossfadeTime;
        public MusicClipNames m_autoPlayMusic;
    }

    [SpaceAttribute, SerializeField]
    private AudioManagerSettings m_settings = new AudioManagerSettings();

    /// <summary>
    /// Reads and writes the exposed pitch parameter directly on the mixer; nothing is cached here.
    /// </summary>
    public float MusicPitch { get { float pitch = 0.0f; m_settings.m_masterMixer.GetFloat(k_musicPitchKey, out pitch); return pitch; } set { m_settings.m_masterMixer.SetFloat(k_musicPitchKey, value); } }

    [SerializeField]
    private AudioResource[] m_musicClips;
    [SerializeField]
    private AudioResource[] m_ambientClips;
    [SerializeField]
    private AudioResource[] m_soundClips;

    [SerializeField, HideInInspector]
    private bool m_enumsOutOfDate = false;
    public bool EnumsOutOfDate { get { return m_enumsOutOfDate; } }

    /// <summary>
    /// Keyed by AudioResource.Name. Enum ids are turned into strings with ToString, so an enum
    /// member name must equal a resource name to be found.
    /// </summary>
    private Dictionary<string, AudioResource> m_soundDict = new Dictionary<string, AudioResource>();
    private Dictionary<string, AudioResource> m_musicDict = new Dictionary<string, AudioResource>();
    private Dictionary<string, AudioResource> m_ambientDict = new Dictionary<string, AudioResource>();

    /// <summary>
    /// One fade state per music source, paired with m_musicSource and m_musicSourceAlt.
    /// </summary>
    private MusicSourceSettings m_musicSourceSettings = new MusicSourceSettings();
    private MusicSourceSettings m_musicSourceSettingsAlt = new MusicSourceSettings();

    /// <summary>
    /// While muted, m_musicVolume holds the muted floor and the real level waits in
    /// m_savedMusicVolume.
    /// </summary>
    private bool m_musicMuted = false;
    private float m_savedMusicVolume = 0.0f;

    /// <summary>
    /// Floor used for both mixer parameters when muted; SetVolumes never sends anything lower.
    /// </summary>
    private const float m_mutedMusicVolume = -80.0f;
    
    /// <summary>
    /// Parsed form of an event parameter; GetAudioEventParams shows the array order.
    /// </summary>
    private class AudioEventParams
    {
        public string m_id;
        public float m_volume = 1.0f;
        public float m_pitch = 1.0f;
        public bool m_useMusicAltSource = false;
        public bool m_crossFadeTimingMatching = false;
        public string[] m_alternativeIds;
    }

    /// <summary>
    /// Fade state for one music source: fade out, swap to NextMusicClip, then fade in, each phase
    /// running over crossFadeTime seconds measured from MusicFadeStart.
    /// </summary>
    private class MusicSourceSettings
    {
        public AudioClip NextMusicClip = null;
        public float MusicFadeStart = 0.0f;
        public bool IsMusicFadingOut = false;
        public bool IsMusicFadingIn = false;
        public float NextMusicClipVolume = 1.0f;
        public float NextMusicClipPitch = 1.0f;
        public float MusicFadeStartVolume = 1.0f;

        public void Update(AudioSource musicSource, float crossFadeTime)
        {
            // Example: with a 2 s crossfade, 0.5 s after MusicFadeStart gives t = 0.25.
            float t = Mathf.Clamp01((Time.time - MusicFadeStart) / crossFadeTime);
            if (IsMusicFadingOut)
            {
                // Volume falls along the curve from the level the fade started at, not from 1.
                float targetVolume = (1f - CurveUtils.SineInOut(t)) * MusicFadeStartVolume;
                musicSource.volume = targetVolume;

                if (t >= 1.0f)
                {
                    IsMusicFadingOut = false;
                    IsMusicFadingIn = true;
                    MusicFadeStart = Time.time;

                    // With nothing queued the source is cleared and left silent, which is how Stop
                    // ends a track.
                    if(NextMusicClip != null)
                        musicSource.clip = NextMusicClip;
                    else
                    {
                        musicSource.clip = null;
                        IsMusicFadingIn = false;
                    }

                    NextMusicClip = null;
                    musicSource.volume = 0.0f;
                    // The source is silenced before Play, so the new clip starts at zero volume
                    // for the fade-in.
                    musicSource.Pause();
                    if (musicSource.clip != null)
                    {
                        musicSource.pitch = NextMusicClipPitch;
                        musicSource.Play();
                    }
                    else
                        IsMusicFadingIn = false;
                }
            }
            else if (IsMusicFadingIn)
            {
                // Rises toward the queued clip's volume.
                float targetVolume = CurveUtils.SineInOut(t) * NextMusicClipVolume;
                musicSource.volume = targetVolume;

                if (t >= 1.0f)
                {
                    // Both flags are now clear, so Update leaves the volume alone from here on.
                    IsMusicFadingOut = false;
                    IsMusicFadingIn = false;
                    MusicFadeStart = Time.time;
                }
            }
        }

        /// <summary>
        /// Starts a fade-out from currentVolume with nothing queued; when it ends, Update clears
        /// the clip.
        /// </summary>
        public void Stop(float currentVolume)
        {
            NextMusicClip = null;
            MusicFadeStart = Time.time;
            IsMusicFadingOut = true;
            IsMusicFadingIn = false;
            MusicFadeStartVolume = currentVolume;
        }
    }

    private void Start()
    {
        // Prefs are read before SetVolumes so the mixer starts at the saved levels.
        GetPlayerPrefs();
        InitialiseClips();
        SetVolumes();
        // Invoke finds the method by name, so renaming DelayedStartMusic stops auto-play; it runs
        // about 0.1 s after Start.
        Invoke("DelayedStartMusic", 0.1f);
    }

    // UnityCallback
    private void Update()
    {
        // Both fade states advance every frame; an idle state with no fade flag set only computes
        // t.
        m_musicSourceSettings.Update(m_settings.m_musicSource, m_settings.m_musicCrossfadeTime);
        m_musicSourceSettingsAlt.Update(m_settings.m_musicSourceAlt, m_settings.m_musicCrossfadeTime);
    }
    
    /// <summary>
    /// Besides the audio events, opening a popup is hooked to play a sound; base.Subscribe runs
    /// last.
    /// </summary>
    protected override void Subscribe()
    {
        // Audio
        SubscribeTo(ZalnoviaAudioEventCode.PlayOneShotSound, OnPlayOneShotSound);
        SubscribeTo(ZalnoviaAudioEventCode.StopAllSounds, OnStopAllSounds);
        SubscribeTo(ZalnoviaAudioEventCode.PlayMusic, OnPlayMusic);
        SubscribeTo(ZalnoviaAudioEventCode.StopMusic, OnStopMusic);
        SubscribeTo(ZalnoviaAudioEventCode.StopAllMusicAndPlay, OnStopAllMusicAndPlay);
        SubscribeTo(ZalnoviaAudioEventCode.SetSFXVolume, OnSetSFXVolume);
        SubscribeTo(ZalnoviaAudioEventCode.SetMusicVolume, OnSetMusicVolume);
        SubscribeTo(ZalnoviaAudioEventCode.PlayAmbient, OnPlayAmbient);
        SubscribeTo(ZalnoviaAudioEventCode.StopAmbient, OnStopAmbient);
        SubscribeTo(ZalnoviaAudioEventCode.Mute, OnMute);
        SubscribeTo(ZalnoviaAudioEventCode.Unmute, OnUnmute);

        SubscribeTo(ZalnoviaUIEventCode.OpenPopup, PlayPopupNoise);

        base.Subscribe();
    }

    public void ValidateAudioClips()
    {
    }

    private void PlayPopupNoise(Enum enumType, object parameter)
    {
        PopupNames popup = PopupNames.None;
        // The parameter is either an array with the popup first or the popup itself.
        if (parameter.GetType().IsArray)
        {
            var parameters = (object[])parameter;
            popup = (PopupNames)parameters[0];
        }
        else
        {
            popup = (PopupNames)parameter;
        }

        // Loading popups and None make no sound.
        if (popup == PopupNames.LoadingPopup || popup == PopupNames.None)
            return;

        // Calls the one-shot handler directly instead of raising an event, passing a bare enum id.
        OnPlayOneShotSound(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.Popup_Open);
    }

    private void SetVolumes()
    {
        // Levels at or below the muted floor are sent as the floor.
        m_settings.m_masterMixer.SetFloat(k_sfxVolumeKey, (m_sfxVolume > m_mutedMusicVolume) ? m_sfxVolume : m_mutedMusicVolume);
        m_settings.m_masterMixer.SetFloat(k_musicVolumeKey, (m_musicVolume > m_mutedMusicVolume) ? m_musicVolume : m_mutedMusicVolume);
    }

    private void DelayedStartMusic()
    {
        float mixerMusicVolume = 0.0f;
        m_settings.m_masterMixer.GetFloat(k_musicVolumeKey, out mixerMusicVolume);

        // Auto-play is skipped when no track is set or when the music mixer level sits at the
        // floor, for example when music was turned fully down.
        if (m_settings.m_autoPlayMusic != MusicClipNames.None && mixerMusicVolume > m_mutedMusicVolume)
            OnPlayMusic(ZalnoviaAudioEventCode.PlayMusic, m_settings.m_autoPlayMusic);
    }

    private void GetPlayerPrefs()
    {
        if (PlayerPrefs.HasKey(k_musicVolumeKey))
            m_musicVolume = PlayerPrefs.GetFloat(k_musicVolumeKey);

        if (PlayerPrefs.HasKey(k_sfxVolumeKey))
            m_sfxVolume = PlayerPrefs.GetFloat(k_sfxVolumeKey);
    }

    private void SetPlayerPrefs()
    {
        // When muted, the level from before muting is saved, so muting is not persisted.
        PlayerPrefs.SetFloat(k_musicVolumeKey, m_musicMuted ? m_savedMusicVolume : m_musicVolume);
        PlayerPrefs.SetFloat(k_sfxVolumeKey, m_sfxVolume);
    }

    private void InitialiseClips()
    {
        // The first resource with a given Name wins; later duplicates are neither initialised nor
        // stored.
        for (int i = 0; i < m_musicClips.Length; i++)
        {
            if (!m_musicDict.ContainsKey(m_musicClips[i].Name))
            {
                m_musicClips[i].Init(this);
                m_musicDict.Add(m_musicClips[i].Name, m_musicClips[i]);
            }
        }

        for (int i = 0; i < m_ambientClips.Length; i++)
        {
            if (!m_ambientDict.ContainsKey(m_ambientClips[i].Name))
            {
                m_ambientClips[i].Init(this);
                m_ambientDict.Add(m_ambientClips[i].Name, m_ambientClips[i]);
            }
        }

        for (int i = 0; i < m_soundClips.Length; i++)
        {
            if (!m_soundDict.ContainsKey(m_soundClips[i].Name))
            {
                m_soundClips[i].Init(this);
                m_soundDict.Add(m_soundClips[i].Name, m_soundClips[i]);
            }
        }
    }

    private void OnPlayMusic(Enum evt, object parameter)
    {
        AudioEventParams audioParams = GetAudioEventParams(parameter);

        if (m_musicDict.ContainsKey(audioParams.m_id))
        {
            AudioResource clip = m_musicDict[audioParams.m_id];
            // Example: an event volume of 0.5 on a resource with volume 0.8 plays at 0.4.
            audioParams.m_volume *= clip.Volume;

            // The alt flag picks which source, and which fade state, the request drives.
            AudioSource activeMusicSource = audioParams.m_useMusicAltSource ? m_settings.m_musicSourceAlt : m_settings.m_musicSource;

            if (clip.Clip != null)
            {
                MusicSourceSettings info = audioParams.m_useMusicAltSource ? m_musicSourceSettingsAlt : m_musicSourceSettings;
                AudioSource opposingMusicSource = audioParams.m_useMusicAltSource ? m_settings.m_musicSource : m_settings.m_musicSourceAlt;

                // Any fade in progress on this source is cancelled. If the same clip is requested
                // again nothing else changes, so it keeps whatever volume the cancelled fade had
                // reached.
                info.IsMusicFadingIn = false;
                info.IsMusicFadingOut = false;

                if (activeMusicSource.clip == null)
                {
                    activeMusicSource.volume = audioParams.m_volume;
                    activeMusicSource.pitch = audioParams.m_pitch;
                    activeMusicSource.clip = clip.Clip;

                    if (audioParams.m_crossFadeTimingMatching && opposingMusicSource.clip != null)
                    {
                        // Syncs position to the other source, wrapped to this clip's length: an
                        // opposing source at sample 300000 with a 200000-sample clip starts this
                        // one at 100000.
                        activeMusicSource.timeSamples = opposingMusicSource.timeSamples % activeMusicSource.clip.samples;
                    }
                    else
                    {
                        activeMusicSource.time = 0.0f;
                    }

                    activeMusicSource.Play();
                }
                else if (activeMusicSource.clip != clip.Clip)
                {
                    // A different clip is already on this source, so it fades out and the new clip
                    // is queued with its volume for the fade-in.
                    info.IsMusicFadingOut = true;
                    info.MusicFadeStart = Time.time;
                    info.MusicFadeStartVolume = activeMusicSource.volume;
                    info.NextMusicClip = clip.Clip;
                    info.NextMusicClipVolume = audioParams.m_volume;
                }
            }
            else
            {
                // Clip data is not loaded yet, so volume and pitch are set now and
                // DelayedPlayMusicCallback assigns the loaded clip to m_musicSource and plays it.
                activeMusicSource.volume = audioParams.m_volume;
                activeMusicSource.pitch = audioParams.m_pitch;
                clip.NotifyWhenReady(DelayedPlayMusicCallback, 0);
            }
        }
        else
        {
            Debug.LogWarning("Audio clip not found! " + audioParams.m_id);
        }
    }

    private void DelayedPlayMusicCallback(AudioClip audioClip, int index)
    {
        m_settings.m_musicSource.clip = audioClip;
        m_settings.m_musicSource.Play();
    }

    private void OnPlayOneShotSound(Enum evt, object parameter)
    {
        AudioEventParams audioParams = GetAudioEventParams(parameter);

        if (m_soundDict.ContainsKey(audioParams.m_id))
        {
            AudioResource clip = m_soundDict[audioParams.m_id];
            int channel = clip.Channel;

            // Event and resource values multiply, so an event pitch of 1 keeps the resource's
            // pitch.
            audioParams.m_volume *= clip.Volume;
            audioParams.m_pitch *= clip.Pitch;

            // Example: channel 5 with 3 channels configured plays on channel 2.
            if (channel >= m_settings.m_soundChannels.Length)
            {
                // Force to the last channel--last-resort channel
                channel = m_settings.m_soundChannels.Length - 1;
            }

            m_settings.m_soundChannels[channel].PlayOneShotSound(clip, audioParams.m_volume, audioParams.m_pitch);
        }
        else
        {
            Debug.LogWarning("Audio clip not found! " + audioParams.m_id);
        }
    }

    private void OnStopAllSounds(Enum evt, object parameter)
    {
        foreach (AudioChannel channel in m_settings.m_soundChannels)
        {
            channel.StopAllSounds();
        }
    }

    private void OnStopAllMusicAndPlay(Enum evt, object parameter)
    {
        // AllSFXResourceNames of the matching music resource lists the clip names that count as
        // the same track. If no resource matches the id the list is empty, nothing is stopped and
        // the request goes straight to OnPlayMusic.
        var stopParams = GetAudioEventParams(parameter);
        string dontStopId = stopParams.m_id;
        string[] dontStopClips = Array.Empty<string>();

        bool clipPlaying = false;

        for (int i = 0; i < m_musicClips.Length; i++)
        {
            if (m_musicClips[i].Name == dontStopId)
            {
                dontStopClips = m_musicClips[i].AllSFXResourceNames;
                break;
            }
        }

        if (m_settings.m_musicSource.clip != null)
        {
            // A clip of the group keeps playing; any other clip fades out.
            for (int i = 0; i < dontStopClips.Length; i++)
            {
                if (Array.IndexOf(dontStopClips, m_settings.m_musicSource.clip.name) < 0)
                {
                    m_musicSourceSettings.Stop(m_settings.m_musicSource.volume);
                }
                else
                {
                    clipPlaying = true;
                }
            }
        }

        if (m_settings.m_musicSourceAlt.clip != null)
        {
            for (int i = 0; i < dontStopClips.Length; i++)
            {
                if (Array.IndexOf(dontStopClips, m_settings.m_musicSourceAlt.clip.name) < 0)
                {
                    m_musicSourceSettingsAlt.Stop(m_settings.m_musicSourceAlt.volume);
                }
                else
                {
                    clipPlaying = true;
                }
            }
        }

        // A queued clip outside the group is dropped, so the running fade-out ends with the source
        // cleared.
        if (m_musicSourceSettings.NextMusicClip != null)
        {
            for (int i = 0; i < dontStopClips.Length; i++)
            {
                if (Array.IndexOf(dontStopClips, m_musicSourceSettings.NextMusicClip.name) < 0)
                {
                    m_musicSourceSettings.NextMusicClip = null;
                    break;
                }
                else
                {
                    clipPlaying = true;
                }
            }
        }

        if (m_musicSourceSettingsAlt.NextMusicClip != null)
        {
            for (int i = 0; i < dontStopClips.Length; i++)
            {
                if (Array.IndexOf(dontStopClips, m_musicSourceSettingsAlt.NextMusicClip.name) < 0)
                {
                    m_musicSourceSettingsAlt.NextMusicClip = null;
                    break;
                }
                else
                {
                    clipPlaying = true;
                }
            }
        }

        // The requested track starts, with the same parameters, only when no clip of the group is
        // playing or queued.
        if (!clipPlaying)
        {
            OnPlayMusic(evt, parameter);
        }
    }


    private void OnStopMusic(Enum evt, object parameter)
    {
        // Unlike the play handlers, this one needs a plain string name as its parameter.
        string stopMusicId = (string)parameter;
        string[] stopMusicClips = Array.Empty<string>();
        for (int i = 0; i < m_musicClips.Length; i++)
        {
            if (m_musicClips[i].Name == stopMusicId)
            {
                stopMusicClips = m_musicClips[i].AllSFXResourceNames;
                break;
            }
        }

        // Only sources whose current clip belongs to the named group fade out; others keep
        // playing.
        if (m_settings.m_musicSource.clip != null)
        {
            for (int i = 0; i < stopMusicClips.Length; i++)
            {
                if (m_settings.m_musicSource.clip.name == stopMusicClips[i])
                {
                    m_musicSourceSettings.Stop(m_settings.m_musicSource.volume);
                }
            }
        }

        if (m_settings.m_musicSourceAlt.clip != null)
        {
            for (int i = 0; i < stopMusicClips.Length; i++)
            {
                if (m_settings.m_musicSourceAlt.clip.name == stopMusicClips[i])
                {
                    m_musicSourceSettingsAlt.Stop(m_settings.m_musicSourceAlt.volume);
                }
            }
        }

        // A queued clip of the group is dropped, so any fade-out in progress ends in silence.
        if (m_musicSourceSettings.NextMusicClip != null)
        {
            for (int i = 0; i < stopMusicClips.Length; i++)
            {
                if (m_musicSourceSettings.NextMusicClip.name == stopMusicClips[i])
                {
                    m_musicSourceSettings.NextMusicClip = null;
                    break;
                }
            }
        }

        if (m_musicSourceSettingsAlt.NextMusicClip != null)
        {
            for (int i = 0; i < stopMusicClips.Length; i++)
            {
                if (m_musicSourceSettingsAlt.NextMusicClip.name == stopMusicClips[i])
                {
                    m_musicSourceSettingsAlt.NextMusicClip = null;
                    break;
                }
            }
        }
    }

    private void OnSetSFXVolume(Enum evt, object parameter)
    {
        // The parameter must be a boxed float; unboxing any other numeric type throws
        // InvalidCastException.
        m_sfxVolume = (float)parameter;
        SetVolumes();
        SetPlayerPrefs();
    }

    private void OnSetMusicVolume(Enum evt, object parameter)
    {
        // Stored in the static level, pushed to the mixer and saved at once; the same float rule
        // applies.
        m_musicVolume = (float)parameter;
        SetVolumes();
        SetPlayerPrefs();
    }

    private void OnPlayAmbient(Enum evt, object parameter)
    {
        AudioEventParams audioParams = GetAudioEventParams(parameter);

        if (m_ambientDict.ContainsKey(audioParams.m_id))
        { 
            AudioResource clip = m_ambientDict[audioParams.m_id];
            audioParams.m_volume *= clip.Volume;

            if (clip.Clip != null)
            {
                // Switching ambient is a hard cut with no fade: the old clip is silenced and
                // paused before the new one starts.
                if (m_settings.m_ambientSource.clip != null)
                {
                    m_settings.m_ambientSource.volume = 0.0f;
                    m_settings.m_ambientSource.Pause();
                }

                m_settings.m_ambientSource.volume = audioParams.m_volume;
                m_settings.m_ambientSource.pitch = audioParams.m_pitch;
                m_settings.m_ambientSource.clip = clip.Clip;
                m_settings.m_ambientSource.Play();
            }
            else
            {
                // Not loaded yet, so volume and pitch are set now and DelayedPlayAmbientCallback
                // assigns and plays the clip when it is ready.
                m_settings.m_ambientSource.volume = audioParams.m_volume;
                m_settings.m_ambientSource.pitch = audioParams.m_pitch;
                clip.NotifyWhenReady(DelayedPlayAmbientCallback, 0);
            }
        }
        else
        {
            Debug.LogWarning("Ambient audio clip '" + audioParams.m_id + "' not found! ");
        }
    }

    private void DelayedPlayAmbientCallback(AudioClip audioClip, int index)
    {
        m_settings.m_ambientSource.clip = audioClip;
        m_settings.m_ambientSource.Play();
    }

    private void OnStopAmbient(Enum evt, object parameter)
    {
        if (m_settings.m_ambientSource.clip != null)
        {
            m_settings.m_ambientSource.volume = 0.0f;
            m_settings.m_ambientSource.Pause();
            // Clearing the clip means OnPlayAmbient finds an empty source next time.
            m_settings.m_ambientSource.clip = null;
        }
    }

    /// <summary>
    /// Forces both mixer parameters to the floor without touching the static levels or prefs, so
    /// OnUnmute can restore them through SetVolumes.
    /// </summary>
    private void OnMute()
    {
        m_settings.m_masterMixer.SetFloat(k_musicVolumeKey, m_mutedMusicVolume);
        m_settings.m_masterMixer.SetFloat(k_sfxVolumeKey, m_mutedMusicVolume);
    }

    private void OnUnmute()
    {
        SetVolumes();
    }

    private static AudioEventParams GetAudioEventParams(object parameter)
    {
        // Defaults: empty id, volume and pitch 1, main music source, no timing match.
        AudioEventParams audioParams = new AudioEventParams();
        audioParams.m_id = string.Empty;
        audioParams.m_volume = 1.0f;
        audioParams.m_pitch = 1.0f;
        audioParams.m_useMusicAltSource = false;

        // The array order is id, volume, pitch, use-alt-source, match-crossfade-timing, and
        // trailing entries may be left out. Values must be boxed as exactly float and bool.
        if (parameter is Array)
        {
            var parameters = (object[])parameter;

            if (parameters.Length > 0)
            {
                // Enum ids become their member names.
                if (parameters[0] is SoundClipNames)
                {
                    audioParams.m_id = ((SoundClipNames)parameters[0]).ToString();
                }
                else if (parameters[0] is MusicClipNames)
                {
                    audioParams.m_id = ((MusicClipNames)parameters[0]).ToString();
                }
                else if (parameters[0] is AmbientClipNames)
                {
                    audioParams.m_id = ((AmbientClipNames)parameters[0]).ToString();
                }
                else
                {
                    // Any other first element is cast to string.
                    audioParams.m_id = (string)parameters[0];
                }
            }
            if (parameters.Length > 1)
            {
                audioParams.m_volume = (float)parameters[1];
            }
            if (parameters.Length > 2)
            {
                audioParams.m_pitch = (float)parameters[2];
            }
            if (parameters.Length > 3)
            {
                audioParams.m_useMusicAltSource = (bool)parameters[3];
            }
            if (parameters.Length > 4)
            {
                audioParams.m_crossFadeTimingMatching = (bool)parameters[4];
            }
        }
        else if (parameter is SoundClipNames)
        {
            audioParams.m_id = ((SoundClipNames)parameter).ToString();
        }
        else if (parameter is MusicClipNames)
        {
            audioParams.m_id = ((MusicClipNames)parameter).ToString();
        }
        else if (parameter is AmbientClipNames)
        {
            audioParams.m_id = ((AmbientClipNames)parameter).ToString();
        }
        else
        {
            audioParams.m_id = (string)parameter;
        }

        return audioParams;
    }

    public void SetMusicMute(bool mute)
    {
        // Mutes only from unmuted and unmutes only from muted; repeating the current state does
        // nothing.
        if (!m_musicMuted && mute != false)
        {
            // This changes the static music volume; SetPlayerPrefs saves the level kept here.
            m_savedMusicVolume = m_musicVolume;
            // While muted, MusicVolume reports the floor instead of the user's level.
            m_musicVolume = m_mutedMusicVolume;
            SetVolumes();
            m_musicMuted = mute;
        }
        else if (m_musicMuted && !mute)
        {
            // Restores the level stored when muting and pushes it back to the mixer.
            m_musicVolume = m_savedMusicVolume;
            SetVolumes();
            m_musicMuted = mute;
        }
    }
}
