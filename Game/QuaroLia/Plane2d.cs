namespace QuaroLia
{
    using System;
    using UnityEngineNetStandard;

    ///<summary>

        /// A line on the track plane with the side its normal points to counted as inside
        ///
        ///</summary>
    public struct Plane2d
    {
        private float m_normalX;
        private float m_normalY;
        private float m_offset;

        public Plane2d(HVector2 point, HVector2 normal)
        {
            float length = normal.Length();
            m_normalX = length > 0f ? normal.x / length : 0f;
            m_normalY = length > 0f ? normal.y / length : 0f;
            m_offset = m_normalX * point.x + m_normalY * point.y;
        }

        /// <summary>
        /// Signed distance from the line, positive on the side the normal points to.
        /// </summary>
        public float PointDistance(HVector2 point)
        {
            return m_normalX * point.x + m_normalY * point.y - m_offset;
        }

        /// <summary>
        /// The same line moved by distance along its normal (negative moves it outwards).
        /// </summary>
        public Plane2d Moved(float distance)
        {
            Plane2d moved = this;
            moved.m_offset += distance;
            return moved;
        }
    }
}
