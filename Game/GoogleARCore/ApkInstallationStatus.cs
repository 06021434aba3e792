/*
 * States are banded by number: 0 and 1 come before a result, 100 is success, and 200 and above are
 * errors; 202 is obsolete and merged into 201.
 */
namespace GoogleARCore
{
    public enum ApkInstallationStatus
    {
        Uninitialized                   = 0,
        Requested                       = 1,
        Success                         = 100,
        Error                           = 200,
        ErrorDeviceNotCompatible        = 201,
        [System.Obsolete("Merged with ErrorDeviceNotCompatible. Use that instead.")]
        ErrorAndroidVersionNotSupported = 202,
        ErrorUserDeclined               = 203,
    }
}
