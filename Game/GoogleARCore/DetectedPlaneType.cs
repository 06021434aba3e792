/*
 * Plane orientations, numbered the same as ApiPlaneType member for member.
 */
namespace GoogleARCore
{
    public enum DetectedPlaneType
    {
        HorizontalUpwardFacing          = 0,
        HorizontalDownwardFacing        = 1,
        Vertical                        = 2,
    }
}
