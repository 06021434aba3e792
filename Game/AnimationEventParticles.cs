/*
 * Caches the particle systems on this object and its children once, then starts or stops them by
 * GameObject name through public string methods, so animation events can drive effects. Stopping
 * also clears particles already emitted.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AnimationEventParticles : MonoBehaviour
{
    private ParticleSystem[] m_allParticles;

    private void Awake()
    {
        // By default this skips inactive children, and systems added later are never found, so
        // every lookup below uses this snapshot.
        m_allParticles = GetComponentsInChildren<ParticleSystem>();
    }
    public void PlayParticles(string particles)
    {
        if(m_allParticles != null)
        {
            for(int i = 0; i < m_allParticles.Length; i ++)
            {
                // Every system with a matching name is played, and a name with no match does
                // nothing.
                if (m_allParticles[i].name == particles)
                {
                    m_allParticles[i].Play(true);
                }
            }
        }
    }
    public void StopParticles(string particles)
    {
        if (m_allParticles != null && !string.IsNullOrEmpty(particles))
        {
            for(int i = 0; i < m_allParticles.Length; i ++)
            {
                if (m_allParticles[i].name == particles)
                {
                    // Passing true also stops child systems, and StopEmittingAndClear removes live
                    // particles at once.
                    m_allParticles[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }
        }
    }

    public void StopAllParticles()
    {
        if(m_allParticles != null)
        {
            for (int i = 0; i < m_allParticles.Length; i++)
            {
                m_allParticles[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }
    }
}
