using GoogleARCore;
using UnityEngine;

public partial class UIARVehicleViewer
{
    /// <summary>
    /// Whether a ray from the screen point hits a detected plane, and where.
    /// </summary>
    private bool DoHitTest(Vector3 screenPosition, out Vector3 hitPosition)
    {
        if (Frame.Raycast(screenPosition.x, screenPosition.y, TrackableHitFlags.PlaneWithinPolygon, out TrackableHit hit))
        {
            hitPosition = hit.Position;
            return true;
        }

        hitPosition = Vector3.zero;
        return false;
    }
}
