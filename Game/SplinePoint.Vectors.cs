/*
 * Gives SplinePoint a position and a normal, which Unity serialises even though they are private.
 */
using UnityEngine;

public partial class SplinePoint
{
    [SerializeField] Vector3 m_pos;
    [SerializeField] Vector3 m_normal;
}
