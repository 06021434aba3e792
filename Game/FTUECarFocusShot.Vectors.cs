using UnityEngine;

public partial class FTUECarFocusShot
{
    /// <summary>
    /// The focus point from the middle of the two cars.
    /// </summary>
    [SerializeField] private Vector3 m_offset;

    [SerializeField] private Vector3 m_driveImageOffset;
    [SerializeField] private Vector3 m_drive2ImageOffset;
}
