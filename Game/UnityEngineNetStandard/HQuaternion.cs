namespace UnityEngineNetStandard
{
    using System;

    ///<summary>

        /// A rotation for the race code that has no engine behind it
        ///
        ///</summary>
    [Serializable]
    public struct HQuaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public HQuaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        /// <summary>
        /// The rotation about the up axis that turns forward (0, 0, 1) towards the direction's x and
        /// z, as the engine's LookRotation does for a level direction.
        /// </summary>
        public static HQuaternion LookRotationFlat(HVector3 direction)
        {
            double half = Math.Atan2(direction.x, direction.z) / 2.0;
            return new HQuaternion(0f, (float)Math.Sin(half), 0f, (float)Math.Cos(half));
        }
    }
}
