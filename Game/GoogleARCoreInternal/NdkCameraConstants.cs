/*
 * Internal enums for camera metadata value types and status codes.
 */
namespace GoogleARCoreInternal
{
    internal enum NdkCameraMetadataType
    {
        Byte                            = 0,
        Int32                           = 1,
        Float                           = 2,
        Int64                           = 3,
        Double                          = 4,
        Rational                        = 5,
        /// <summary>
        /// NumTypes counts the six types above it rather than naming one.
        /// </summary>
        NumTypes                        = 6,
    }

    internal enum NdkCameraStatus
    {
        Ok                              = 0,
        ErrorBase                       = -10000,
        /// <summary>
        /// Equal to ErrorBase at -10000; the two compare equal and ToString may print either name.
        /// </summary>
        ErrorUnknown                    = -10000,
        ErrorInvalidParameter           = -10001,
        ErrorMetadataNotFound           = -10004,
    }
}
