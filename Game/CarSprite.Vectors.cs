/*
 * Gives CarSprite a private Vector3 field, m_rankRotation.
 */
using UnityEngine;

public partial class CarSprite
{
    private Vector3 m_rankRotation;
}
