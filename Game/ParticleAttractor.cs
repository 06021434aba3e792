/*
 * Runs in edit mode as well as play mode. Each LateUpdate it reads the living particles and moves
 * each one toward the target position plus m_offset. The blend weight comes from
 * m_blendOverLifetime, evaluated at the fraction of that particle's life already spent. Rotation
 * can optionally be blended toward the target's Euler angles too. The changed particles are then
 * written back.
 */
using UnityEngine;

[ExecuteInEditMode]
public partial class ParticleAttractor : MonoBehaviour
{
    public AnimationCurve m_blendOverLifetime = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    public Transform m_target;
    public Space m_space;
    public bool m_blendRotation;

    ParticleSystem m_particleSystem;
    ParticleSystem.Particle[] m_particles;
    
    void Awake()
    {
        m_particleSystem = GetComponent<ParticleSystem>();
        if(m_particleSystem == null)
        {
            enabled = false;
        }
    }

    private void LateUpdate()
    {
        // Skips frames with no target or a stopped system, leaving particles untouched.
        if (m_target == null || m_particleSystem == null || !m_particleSystem.isPlaying)
        {
            return;
        }

        InitializeIfNeeded();

        int numParticlesAlive = m_particleSystem.GetParticles(m_particles);

        // Change only the particles that are alive
        for (int i = 0; i < numParticlesAlive; i++)
        {
            // Fraction of life elapsed: startLifetime 2 with remainingLifetime 0.5 gives 0.75.
            float lifetimePercentage = Mathf.Clamp01((m_particles[i].startLifetime - m_particles[i].remainingLifetime) / m_particles[i].startLifetime);
            // In Self space the offset is turned, scaled and moved with the target; in World space
            // it is added as a plain world vector.
            Vector3 targetPosition = m_space == Space.Self ? m_target.TransformPoint(m_offset) : m_target.position + m_offset;
            // Particles in Local simulation space store local positions, so the target is
            // converted into the system's space first.
            if (m_particleSystem.main.simulationSpace == ParticleSystemSimulationSpace.Local)
                targetPosition = m_particleSystem.transform.InverseTransformPoint(targetPosition);
            // The blend is applied every frame to the already moved position, so the pull
            // compounds. A weight of 1 places the particle exactly on the target.
            m_particles[i].position = Vector3.Lerp(m_particles[i].position, targetPosition, m_blendOverLifetime.Evaluate(lifetimePercentage));

            if (m_blendRotation)
            {
                m_particles[i].rotation3D = Vector3.Lerp(m_particles[i].rotation3D, m_target.eulerAngles, m_blendOverLifetime.Evaluate(lifetimePercentage));
            }
        }

        // Apply the particle changes to the particle system
        m_particleSystem.SetParticles(m_particles, numParticlesAlive);
    }

    void InitializeIfNeeded()
    {
        // The buffer grows when maxParticles rises above its length and is never shrunk.
        if (m_particles == null || m_particles.Length < m_particleSystem.main.maxParticles)
            m_particles = new ParticleSystem.Particle[m_particleSystem.main.maxParticles];
    }
}
