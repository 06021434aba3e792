/*
 * Orientation modes whose values match ApiFeaturePointOrientationMode member for member.
 */
namespace GoogleARCore
{
    public enum FeaturePointOrientationMode
    {
        Identity                        = 0,
        SurfaceNormal                   = 1,
    }
}
