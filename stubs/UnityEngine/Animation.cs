// Stand-in for Unity's engine (UnityEngine.Animator and its types, AnimationClip, UnityEngine.Playables'
// PlayableDirector). An Animator keeps the parameters set on it and answers them (a trigger reads
// as a bool until reset); where its controller has a transition on a trigger, setting the trigger
// plays that clip from its start, after each frame's Update (at the animator's speed, in scaled
// time), setting the fields its curves animate; nothing is drawn. A director is Playing from
// Play until Stop, at the time set on it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        [NonSerialized] Dictionary<string, bool> m_bools = new Dictionary<string, bool>();
        [NonSerialized] Dictionary<string, int> m_ints = new Dictionary<string, int>();
        [NonSerialized] Dictionary<string, float> m_floats = new Dictionary<string, float>();
        static readonly List<Animator> s_playing = new List<Animator>();
        [NonSerialized] AnimationClip m_clip;
        [NonSerialized] float m_clipTime;
        RuntimeAnimatorController m_controller;
        AnimatorCullingMode m_cullingMode = AnimatorCullingMode.AlwaysAnimate;
        float m_speed = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_controller; }
            set { m_controller = value; }
        }

        public AnimatorCullingMode cullingMode
        {
            get { return m_cullingMode; }
            set { m_cullingMode = value; }
        }

        public float speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        public void SetBool(string name, bool value) { m_bools[name] = value; }
        public bool GetBool(string name) { return m_bools.TryGetValue(name, out bool value) && value; }
        public void SetTrigger(string name)
        {
            AnimationClip clip = m_controller != null ? m_controller.TransitionOn(name) : null;
            if (clip == null)
            {
                m_bools[name] = true;
                return;
            }
            // The transition takes the trigger and plays its state's clip.
            m_bools[name] = false;
            m_clip = clip;
            m_clipTime = 0f;
            if (!s_playing.Contains(this))
            {
                s_playing.Add(this);
            }
        }

        public void ResetTrigger(string name) { m_bools[name] = false; }
        public void SetInteger(string name, int value) { m_ints[name] = value; }
        public int GetInteger(string name) { return m_ints.TryGetValue(name, out int value) ? value : 0; }
        public void SetFloat(string name, float value) { m_floats[name] = value; }
        public float GetFloat(string name) { return m_floats.TryGetValue(name, out float value) ? value : 0f; }

        /// <summary>
        /// The state of a layer is always at its start.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }

        /// <summary>
        /// Moves the clips playing on active animators on by a frame; a clip that has reached its
        /// end stays at its last values.
        /// </summary>
        internal static void UpdatePlaying()
        {
            foreach (Animator animator in s_playing.ToArray())
            {
                if (animator.m_destroyed)
                {
                    s_playing.Remove(animator);
                }
                else if (animator.isActiveAndEnabled)
                {
                    animator.m_clipTime = Math.Min(animator.m_clipTime + Time.deltaTime * animator.m_speed, animator.m_clip.length);
                    animator.m_clip.Sample(animator.gameObject, animator.m_clipTime);
                    if (animator.m_clipTime >= animator.m_clip.length)
                    {
                        s_playing.Remove(animator);
                    }
                }
            }
        }
    }

    public static partial class EngineHost
    {
        static partial void UpdateAnimators()
        {
            Animator.UpdatePlaying();
        }
    }

    /// <summary>
    /// A clip: curves, each setting a field (or property) of a component on an object found by its
    /// path from the animator's.
    /// </summary>
    public partial class AnimationClip : Object
    {
        readonly List<(string path, Type type, string name, AnimationCurve curve)> m_curves = new List<(string, Type, string, AnimationCurve)>();

        /// <summary>
        /// The time of the last key of its curves.
        /// </summary>
        public float length { get; private set; }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            m_curves.Add((relativePath, type, propertyName, curve));
            length = Math.Max(length, curve[curve.length - 1].time);
        }

        public void SampleAnimation(GameObject go, float time)
        {
            Sample(go, time);
        }

        internal void Sample(GameObject go, float time)
        {
            foreach (var (path, type, name, curve) in m_curves)
            {
                Transform target = string.IsNullOrEmpty(path) ? go.transform : go.transform.Find(path);
                Component component = target != null ? target.GetComponent(type) : null;
                if (component == null)
                {
                    continue;
                }
                const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                float value = curve.Evaluate(time);
                FieldInfo field = type.GetField(name, any);
                if (field != null)
                {
                    field.SetValue(component, value);
                }
                else
                {
                    type.GetProperty(name, any).SetValue(component, value);
                }
            }
        }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime
        {
            get { return 0f; }
        }
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullCompletely = 2
    }

    public partial class AnimationCurve
    {
        public int length
        {
            get { return m_keys.Length; }
        }

        public Keyframe this[int index]
        {
            get { return m_keys[index]; }
        }
    }

    /// <summary>
    /// A controller: the clips its states play, each entered on a trigger (from any state).
    /// </summary>
    public partial class RuntimeAnimatorController : Object
    {
        readonly Dictionary<string, AnimationClip> m_transitions = new Dictionary<string, AnimationClip>();

        public AnimationClip[] animationClips
        {
            get { return new List<AnimationClip>(m_transitions.Values).ToArray(); }
        }

        /// <summary>
        /// Stand-in for the state machine an editor builds: the trigger that enters a clip's state.
        /// </summary>
        public void StandInAddTransition(string trigger, AnimationClip clip)
        {
            m_transitions[trigger] = clip;
        }

        internal AnimationClip TransitionOn(string trigger)
        {
            return m_transitions.TryGetValue(trigger, out AnimationClip clip) ? clip : null;
        }
    }
}

namespace UnityEngine.Playables
{
    public partial class PlayableDirector : Behaviour
    {
        double m_initialTime;
        [System.NonSerialized] double m_time;
        [System.NonSerialized] PlayState m_state = PlayState.Paused;

        public PlayState state
        {
            get { return m_state; }
        }

        public double time
        {
            get { return m_time; }
            set { m_time = value; }
        }

        public double initialTime
        {
            get { return m_initialTime; }
            set { m_initialTime = value; }
        }

        public void Play()
        {
            m_state = PlayState.Playing;
        }

        public void Stop()
        {
            m_state = PlayState.Paused;
            m_time = m_initialTime;
        }
    }

    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }
}
