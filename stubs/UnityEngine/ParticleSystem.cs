// Stand-in for Unity's engine (UnityEngine.ParticleSystem): nothing is emitted or simulated. A
// system is playing from Play until Stop, keeps its maximum particle count, simulation space and
// the particles set on it; with children, a call acts on the particle systems below it too.
using System;

namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        int m_maxParticles = 1000;
        ParticleSystemSimulationSpace m_simulationSpace = ParticleSystemSimulationSpace.Local;
        [NonSerialized] bool m_playing;
        [NonSerialized] Particle[] m_particles = new Particle[0];

        public partial struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 rotation3D { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
        }

        /// <summary>
        /// The main settings; a view on the system, as in Unity.
        /// </summary>
        public partial struct MainModule
        {
            readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system)
            {
                m_system = system;
            }

            public int maxParticles
            {
                get { return m_system.m_maxParticles; }
                set { m_system.m_maxParticles = value; }
            }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get { return m_system.m_simulationSpace; }
            }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public bool isPlaying
        {
            get { return m_playing; }
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.m_playing = true;
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.m_playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                {
                    system.m_particles = new Particle[0];
                }
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.m_particles = new Particle[0];
            }
        }

        /// <summary>
        /// Copies the live particles into the array; answers how many were copied.
        /// </summary>
        public int GetParticles(Particle[] particles)
        {
            int count = Math.Min(particles.Length, m_particles.Length);
            Array.Copy(m_particles, particles, count);
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_particles = new Particle[Math.Min(size, Math.Min(particles.Length, m_maxParticles))];
            Array.Copy(particles, m_particles, m_particles.Length);
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }
}
