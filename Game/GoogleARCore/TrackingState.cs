/*
 * Tracking states with the same values as XPTrackingState and ApiTrackingState.
 */
namespace GoogleARCore
{
    public enum TrackingState
    {
        Tracking                        = 0,
        Paused                          = 1,
        Stopped                         = 2,
    }
}
