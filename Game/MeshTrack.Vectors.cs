using UnityEngine;

public partial class MeshTrack
{
    /// <summary>
    /// Lifts the run-off gizmos above the track mesh.
    /// </summary>
    public static Vector3 kRunoffGizmosOffset;

    public partial class TrackPoint
    {
        public Vector3 Left;
        public Vector3 Right;
    }
}
