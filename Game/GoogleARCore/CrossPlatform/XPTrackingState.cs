/*
 * Tracking states whose values match TrackingState member for member.
 */
namespace GoogleARCore.CrossPlatform
{
    public enum XPTrackingState
    {
        Tracking                        = 0,
        Paused                          = 1,
        Stopped                         = 2,
    }
}
