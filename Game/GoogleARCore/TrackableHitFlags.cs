/*
 * Bit flags for hit tests that combine with |; Default (17) equals PlaneWithinPolygon (1) |
 * FeaturePointWithSurfaceNormal (16).
 */
namespace GoogleARCore
{
    [System.Flags]
    public enum TrackableHitFlags
    {
        None                            = 0,
        PlaneWithinPolygon              = 1,
        PlaneWithinBounds               = 2,
        PlaneWithinInfinity             = 4,
        FeaturePoint                    = 8,
        FeaturePointWithSurfaceNormal   = 16,
        Default                         = 17,
    }
}
