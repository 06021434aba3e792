/*
 * Internal numeric enums, several paired with public GoogleARCore enums of the same shape. Most
 * pairs share values member for member, so a cast keeps the meaning; the plane finding modes are
 * the exception.
 */
namespace GoogleARCoreInternal
{
    /// <summary>
    /// Has no 202 member, unlike ApkInstallationStatus, so casting ErrorAndroidVersionNotSupported
    /// here gives an unnamed value.
    /// </summary>
    internal enum ApiApkInstallationStatus
    {
        Uninitialized                   = 0,
        Requested                       = 1,
        Success                         = 100,
        Error                           = 200,
        ErrorDeviceNotCompatible        = 201,
        ErrorUserDeclined               = 203,
    }

    internal enum ApiCameraFocusMode
    {
        Fixed                           = 0,
        Auto                            = 1,
    }

    public enum ApiFeaturePointOrientationMode
    {
        Identity                        = 0,
        SurfaceNormal                   = 1,
    }

    internal enum ApiLightEstimateState
    {
        NotValid                        = 0,
        Valid                           = 1,
    }

    public enum ApiLightEstimationMode
    {
        Disabled                        = 0,
        AmbientIntensity                = 1,
    }

    /// <summary>
    /// Horizontal is 1 here but 2 in DetectedPlaneFindingMode; map by name, since casting
    /// Horizontal (2) would give Vertical.
    /// </summary>
    internal enum ApiPlaneFindingMode
    {
        Disabled                        = 0,
        Horizontal                      = 1,
        Vertical                        = 2,
        HorizontalAndVertical           = 3,
    }

    internal enum ApiPlaneType
    {
        HorizontalUpwardFacing          = 0,
        HorizontalDownwardFacing        = 1,
        Vertical                        = 2,
    }

    internal enum ApiTrackableType
    {
        Invalid                         = 0,
        /// <summary>
        /// Plane, Point and AugmentedImage are BaseTrackable plus 1, 2 and 4.
        /// </summary>
        BaseTrackable                   = 1095893248,
        Plane                           = 1095893249,
        Point                           = 1095893250,
        AugmentedImage                  = 1095893252,
    }

    internal enum ApiTrackingState
    {
        Tracking                        = 0,
        Paused                          = 1,
        Stopped                         = 2,
    }

    internal enum ApiUpdateMode
    {
        Blocking                        = 0,
        LatestCameraImage               = 1,
    }
}
