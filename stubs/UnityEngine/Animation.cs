// Stand-in for Unity's engine (UnityEngine.Animator and its types, UnityEngine.Playables'
// PlayableDirector): no animation runs. An Animator keeps the parameters set on it and answers
// them (a trigger reads as a bool until reset); a director is Playing from Play until Stop, at
// the time set on it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        [NonSerialized] Dictionary<string, bool> m_bools = new Dictionary<string, bool>();
        [NonSerialized] Dictionary<string, int> m_ints = new Dictionary<string, int>();
        [NonSerialized] Dictionary<string, float> m_floats = new Dictionary<string, float>();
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
        public void SetTrigger(string name) { m_bools[name] = true; }
        public void ResetTrigger(string name) { m_bools[name] = false; }
        public void SetInteger(string name, int value) { m_ints[name] = value; }
        public int GetInteger(string name) { return m_ints.TryGetValue(name, out int value) ? value : 0; }
        public void SetFloat(string name, float value) { m_floats[name] = value; }
        public float GetFloat(string name) { return m_floats.TryGetValue(name, out float value) ? value : 0f; }

        /// <summary>
        /// No state plays: the state of a layer is always at its start.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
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

    public partial class RuntimeAnimatorController : Object
    {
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
