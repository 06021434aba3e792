/*
 * Holds a fraction as two ints; a default instance has Denominator 0.
 */
namespace GoogleARCore
{
    public struct CameraMetadataRational
    {
        public int Numerator;
        public int Denominator;
    }
}
