// Stand-in for Unity's engine (UnityEngine.AudioClip, AudioSource, AudioListener and
// UnityEngine.Audio's AudioMixer, AudioMixerSnapshot): holders of the values set on them; no
// sound plays. An AudioSource is playing from Play until Stop or Pause; a mixer keeps the
// parameters set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class AudioClip : Object
    {
        int m_samples;
        int m_frequency;

        /// <summary>
        /// A blank clip (one second of silence at 44.1 kHz), as Resources hands out for art nobody
        /// put.
        /// </summary>
        AudioClip()
        {
            m_frequency = 44100;
            m_samples = 44100;
        }

        public int samples
        {
            get { return m_samples; }
        }

        public int frequency
        {
            get { return m_frequency; }
        }
    }

    public sealed partial class AudioSource : Behaviour
    {
        AudioClip m_clip;
        float m_volume = 1f;
        float m_pitch = 1f;
        bool m_mute;
        [System.NonSerialized] bool m_playing;
        [System.NonSerialized] int m_timeSamples;

        public AudioClip clip
        {
            get { return m_clip; }
            set { m_clip = value; }
        }

        public float volume
        {
            get { return m_volume; }
            set { m_volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_pitch; }
            set { m_pitch = value; }
        }

        public bool mute
        {
            get { return m_mute; }
            set { m_mute = value; }
        }

        public bool isPlaying
        {
            get { return m_playing; }
        }

        public int timeSamples
        {
            get { return m_timeSamples; }
            set { m_timeSamples = value; }
        }

        /// <summary>
        /// The play position in seconds, kept as samples of the clip.
        /// </summary>
        public float time
        {
            get { return m_clip == null ? 0f : (float)m_timeSamples / m_clip.frequency; }
            set { m_timeSamples = m_clip == null ? 0 : (int)(value * m_clip.frequency); }
        }

        /// <summary>
        /// Plays the clip; with no clip there is nothing to play.
        /// </summary>
        public void Play()
        {
            m_playing = m_clip != null;
        }

        public void Pause()
        {
            m_playing = false;
        }

        public void Stop()
        {
            m_playing = false;
            m_timeSamples = 0;
        }
    }

    public sealed partial class AudioListener : Behaviour
    {
    }
}

namespace UnityEngine.Audio
{
    public partial class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            m_parameters[name] = value;
            return true;
        }

        /// <summary>
        /// The value last set for the parameter; false if none was set.
        /// </summary>
        public bool GetFloat(string name, out float value)
        {
            return m_parameters.TryGetValue(name, out value);
        }
    }

    public partial class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach)
        {
        }
    }
}
