/*
 * Cloud request outcomes: Success is 0 and every error is 1 to 11, so one comparison with Success
 * separates all failures, and default(CloudServiceResponse) reads as Success, not an error.
 */
namespace GoogleARCore.CrossPlatform
{
    public enum CloudServiceResponse
    {
        Success                             = 0,
        ErrorNotSupportedByConfiguration    = 1,
        ErrorNotTracking                    = 2,
        ErrorServiceUnreachable             = 3,
        ErrorNotAuthorized                  = 4,
        ErrorApiQuotaExceeded               = 5,
        ErrorDatasetInadequate              = 6,
        ErrorCloudIdNotFound                = 7,
        ErrorLocalizationFailed             = 8,
        ErrorSDKTooOld                      = 9,
        ErrorSDKTooNew                      = 10,
        ErrorInternal                       = 11,
    }
}
