/*
 * Gives LightGlow a private Vector3 field, m_forward.
 */
using UnityEngine;

public partial class LightGlow
{
    private Vector3 m_forward;
}
