namespace QuaroLia
{
    using System;
    using QuaroLia.Helpers;
    using UnityEngineNetStandard;

    ///<summary>

        /// The stretch of track between two consecutive points of a layout
        ///
        ///</summary>
    public class Span
    {
        /// <summary>
        /// How far past a kerb line a wheel still counts as on it.
        /// </summary>
        private const float c_Outlap = 0.25f;

        public readonly int Index;
        public readonly int StartPoint;
        public readonly int EndPoint;

        /// <summary>
        /// The middle of the span on the centre of the track.
        /// </summary>
        public readonly HVector3 LinePosition;

        public Span(int index, int startPoint, int endPoint, HVector3 linePosition)
        {
            Index = index;
            StartPoint = startPoint;
            EndPoint = endPoint;
            LinePosition = linePosition;
        }

        /// <summary>
        /// The left kerb's lines, each seen from the track: the edge of the track, the kerb's outer
        /// edge, and both moved out by the outlap a wheel may hang over them.
        /// </summary>
        public void GetKerbLeft(out Plane2d inner, out Plane2d innerOutlap, out Plane2d outer, out Plane2d outerOutlap, TrackLayout layout)
        {
            AITrackPoint start = layout.TrackPoints[StartPoint];
            AITrackPoint end = layout.TrackPoints[EndPoint];
            getKerb(start.PositionLeft, end.PositionLeft, start.Position, (start.KerbWidthLeft + end.KerbWidthLeft) * 0.5f,
                out inner, out innerOutlap, out outer, out outerOutlap);
        }

        public void GetKerbRight(out Plane2d inner, out Plane2d innerOutlap, out Plane2d outer, out Plane2d outerOutlap, TrackLayout layout)
        {
            AITrackPoint start = layout.TrackPoints[StartPoint];
            AITrackPoint end = layout.TrackPoints[EndPoint];
            getKerb(start.PositionRight, end.PositionRight, start.Position, (start.KerbWidthRight + end.KerbWidthRight) * 0.5f,
                out inner, out innerOutlap, out outer, out outerOutlap);
        }

        private static void getKerb(HVector3 edgeStart, HVector3 edgeEnd, HVector3 centre, float kerbWidth,
            out Plane2d inner, out Plane2d innerOutlap, out Plane2d outer, out Plane2d outerOutlap)
        {
            HVector2 a = MathHelpers.Vector3dTo2d(edgeStart);
            HVector2 b = MathHelpers.Vector3dTo2d(edgeEnd);
            HVector2 c = MathHelpers.Vector3dTo2d(centre);

            // The normal of the edge, turned to face the centre of the track.
            HVector2 normal = new HVector2(-(b.y - a.y), b.x - a.x);
            if (normal.x * (c.x - a.x) + normal.y * (c.y - a.y) < 0f)
            {
                normal = new HVector2(-normal.x, -normal.y);
            }

            inner = new Plane2d(a, normal);
            innerOutlap = inner.Moved(-c_Outlap);
            outer = inner.Moved(-kerbWidth);
            outerOutlap = outer.Moved(-c_Outlap);
        }
    }
}
