/*
 * Cloud anchor switch with Disabled as 0, the default value.
 */
namespace GoogleARCoreInternal.CrossPlatform
{
    internal enum ApiCloudAnchorMode
    {
        Disabled                        = 0,
        Enabled                         = 1,
    }
}
