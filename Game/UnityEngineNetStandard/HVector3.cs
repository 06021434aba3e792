namespace UnityEngineNetStandard
{
    using System;

    ///<summary>

        /// A 3D vector for the race code that has no engine behind it; y is up, the track lies in x and z
        ///
        ///</summary>
    [Serializable]
    public struct HVector3
    {
        public float x;
        public float y;
        public float z;

        public HVector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float Length()
        {
            return (float)Math.Sqrt(x * x + y * y + z * z);
        }

        public HVector3 Normalized()
        {
            float length = Length();
            return length > 0f ? this * (1f / length) : this;
        }

        public static HVector3 Lerp(HVector3 a, HVector3 b, float t)
        {
            return a + (b - a) * t;
        }

        public static HVector3 operator +(HVector3 a, HVector3 b)
        {
            return new HVector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static HVector3 operator -(HVector3 a, HVector3 b)
        {
            return new HVector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static HVector3 operator *(HVector3 a, float d)
        {
            return new HVector3(a.x * d, a.y * d, a.z * d);
        }
    }
}
