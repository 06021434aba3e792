/*
 * Two focus modes; Fixed is 0 and so the default value.
 */
namespace GoogleARCore
{
    public enum CameraFocusMode
    {
        Fixed                           = 0,
        Auto                            = 1,
    }
}
