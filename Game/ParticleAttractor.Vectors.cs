using UnityEngine;

public partial class ParticleAttractor
{
    /// <summary>
    /// Where the particles are drawn to, from the target (in the target's space when Self).
    /// </summary>
    public Vector3 m_offset;
}
