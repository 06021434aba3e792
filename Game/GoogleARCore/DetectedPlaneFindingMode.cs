/*
 * Plane finding choices; the order differs from ApiPlaneFindingMode, so map by name.
 */
namespace GoogleARCore
{
    public enum DetectedPlaneFindingMode
    {
        Disabled                        = 0,
        HorizontalAndVertical           = 1,
        Horizontal                      = 2,
        Vertical                        = 3,
    }
}
