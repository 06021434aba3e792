/*
 * Rotates the transform every frame by a rate times frame time.
 */
using UnityEngine;

public partial class SimpleRotation : MonoBehaviour
{
    void Update()
    {
        transform.Rotate(m_rotationRate * Time.deltaTime);
    }
}
