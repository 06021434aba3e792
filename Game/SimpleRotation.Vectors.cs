using UnityEngine;

public partial class SimpleRotation
{
    /// <summary>
    /// Degrees per second about each axis.
    /// </summary>
    [SerializeField] private Vector3 m_rotationRate;
}
