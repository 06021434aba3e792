namespace UnityEngineNetStandard
{
    using System;

    ///<summary>

        /// A 2D vector for the race code that has no engine behind it
        ///
        ///</summary>
    public struct HVector2
    {
        public float x;
        public float y;

        public HVector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float Length()
        {
            return (float)Math.Sqrt(x * x + y * y);
        }
    }
}
