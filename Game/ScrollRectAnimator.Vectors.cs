/*
 * Gives ScrollRectAnimator private start and target Vector3 positions.
 */
using UnityEngine;

public partial class ScrollRectAnimator
{
    private Vector3 m_startPosition;
    private Vector3 m_targetPosition;
}
