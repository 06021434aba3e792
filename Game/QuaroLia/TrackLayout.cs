namespace QuaroLia
{
    using System;
    using System.Collections.Generic;
    using QuaroLia.Helpers;
    using UnityEngineNetStandard;

    ///<summary>

        /// The shape of a circuit as the race code sees it: a closed loop of track points, span i
        /// running from point i to the next. Distances along a lap are measured from the first
        /// sector point, the start/finish line; Bake must run before they can be read.
        ///
        ///</summary>
    [Serializable]
    public class TrackLayout
    {
        private const int c_DefaultSectors = 3;

        public List<AITrackPoint> TrackPoints = new List<AITrackPoint>();

        /// <summary>
        /// The points where the sectors begin, in lap order; the first is the start/finish line.
        /// Bake splits the lap in three when none are given.
        /// </summary>
        public List<int> SectorPoints = new List<int>();

        public bool PitGarageOnLeft;

        /// <summary>
        /// Metres between one grid slot and the next behind it.
        /// </summary>
        public float GridSpacing = 8f;

        [NonSerialized] private float[] m_pointDistances;
        [NonSerialized] private float[] m_sectorDistances;
        [NonSerialized] private float m_trackDistance;

        /// <summary>
        /// Length of a lap in metres; 0 until baked.
        /// </summary>
        public float TrackDistance
        {
            get { return m_trackDistance; }
        }

        public int NumPoints
        {
            get { return TrackPoints.Count; }
        }

        public int NumMainLoopSpans
        {
            get { return TrackPoints.Count; }
        }

        public int NumSectors
        {
            get { return SectorPoints.Count; }
        }

        public void Bake()
        {
            int count = TrackPoints.Count;
            if (SectorPoints.Count == 0)
            {
                for (int i = 0; i < c_DefaultSectors; i++)
                {
                    SectorPoints.Add(i * count / c_DefaultSectors);
                }
            }

            int start = SectorPoints[0];
            m_pointDistances = new float[count];
            float distance = 0f;
            for (int i = 0; i < count; i++)
            {
                int point = (start + i) % count;
                m_pointDistances[point] = distance;
                TrackPoints[point].FirstSpan = point;
                distance += (GetPointPosition(point + 1) - GetPointPosition(point)).Length();
            }
            m_trackDistance = distance;

            m_sectorDistances = new float[SectorPoints.Count];
            for (int i = 0; i < SectorPoints.Count; i++)
            {
                m_sectorDistances[i] = m_pointDistances[wrapPoint(SectorPoints[i])];
            }
        }

        public List<int> GetSectorPoints()
        {
            return SectorPoints;
        }

        public HVector3 GetPointPosition(int point)
        {
            return TrackPoints[wrapPoint(point)].Position;
        }

        public HVector3 GetPointDir(int point)
        {
            return (GetPointPosition(point + 1) - GetPointPosition(point)).Normalized();
        }

        /// <summary>
        /// The direction of the track at a point; flat leaves out the climb, fromPrevious measures
        /// it from the point before instead of towards the point after.
        /// </summary>
        public HVector3 GetPointDir(int point, bool flat, bool fromPrevious)
        {
            HVector3 dir = fromPrevious ? GetPointPosition(point) - GetPointPosition(point - 1) : GetPointPosition(point + 1) - GetPointPosition(point);
            if (flat)
            {
                dir.y = 0f;
            }
            return dir.Normalized();
        }

        /// <summary>
        /// The pit box of a point: its edge on the garage side.
        /// </summary>
        public HVector3 GetPitStopPosition(AITrackPoint point)
        {
            return PitGarageOnLeft ? point.PositionLeft : point.PositionRight;
        }

        /// <summary>
        /// The index of the sector a lap distance lies in.
        /// </summary>
        public int GetSectorAtDistance(float lapDistance)
        {
            float distance = MathHelpers.Wrap(lapDistance, m_trackDistance);
            int sector = 0;
            for (int i = 1; i < m_sectorDistances.Length; i++)
            {
                if (distance >= m_sectorDistances[i])
                {
                    sector = i;
                }
            }
            return sector;
        }

        /// <summary>
        /// The span a lap distance lies on (any distance, it wraps round the lap).
        /// </summary>
        public int GetSpanAtDistance(float lapDistance)
        {
            float distance = MathHelpers.Wrap(lapDistance, m_trackDistance);
            int start = SectorPoints[0];
            int span = start;
            for (int i = 0; i < TrackPoints.Count; i++)
            {
                int point = (start + i) % TrackPoints.Count;
                if (m_pointDistances[point] > distance)
                {
                    break;
                }
                span = point;
            }
            return span;
        }

        /// <summary>
        /// The span whose middle a car at this distance drives towards.
        /// </summary>
        public int GetNextSpanAtDistance(float lapDistance)
        {
            int span = GetSpanAtDistance(lapDistance);
            float distance = MathHelpers.Wrap(lapDistance, m_trackDistance);
            return distance >= spanMiddleDistance(span) ? wrapPoint(span + 1) : span;
        }

        /// <summary>
        /// How far round the lap a point is from the start/finish line.
        /// </summary>
        public float GetPointDistance(int point)
        {
            return m_pointDistances[wrapPoint(point)];
        }

        /// <summary>
        /// The point at a lap distance across the track: line 0 is the left edge, 1 the right.
        /// </summary>
        public HVector3 GetPositionAtDistance(float lapDistance, float line)
        {
            float t;
            int span = getSpanAndFraction(lapDistance, out t);
            AITrackPoint a = TrackPoints[span];
            AITrackPoint b = TrackPoints[wrapPoint(span + 1)];
            HVector3 left = HVector3.Lerp(a.PositionLeft, b.PositionLeft, t);
            HVector3 right = HVector3.Lerp(a.PositionRight, b.PositionRight, t);
            return HVector3.Lerp(left, right, line);
        }

        /// <summary>
        /// The direction of travel at a lap distance.
        /// </summary>
        public HVector3 GetDirectionAtDistance(float lapDistance)
        {
            return GetPointDir(GetSpanAtDistance(lapDistance));
        }

        public HVector3 GetPositionFromProgress(float progress)
        {
            return GetPositionAtDistance(progress * m_trackDistance, 0.5f);
        }

        public void GetWorldCoordinatesFromLapProgressAndLine(float progress, float line, out HVector3 position, out HQuaternion rotation)
        {
            float distance = progress * m_trackDistance;
            position = GetPositionAtDistance(distance, line);
            rotation = HQuaternion.LookRotationFlat(GetDirectionAtDistance(distance));
        }

        /// <summary>
        /// Grid slot 1 is pole, GridSpacing behind the line; the slots alternate between the left
        /// and right of the track.
        /// </summary>
        public void GetGridPositionAndRotation(int slot, out HVector3 position, out HQuaternion rotation)
        {
            float distance = -slot * GridSpacing;
            position = GetPositionAtDistance(distance, GetGridLine(slot));
            rotation = HQuaternion.LookRotationFlat(GetDirectionAtDistance(distance));
        }

        public float GetGridLine(int slot)
        {
            return slot % 2 == 1 ? 0.35f : 0.65f;
        }

        public Span GetSpan(int span)
        {
            int start = wrapPoint(span);
            int end = wrapPoint(span + 1);
            return new Span(start, start, end, HVector3.Lerp(GetPointPosition(start), GetPointPosition(end), 0.5f));
        }

        public int GetSpanStartTrackPoint(short span)
        {
            return wrapPoint(span);
        }

        public int GetSpanEndTrackPoint(short span)
        {
            return wrapPoint(span + 1);
        }

        /// <summary>
        /// The pit boxes lie on the loop, so a car going to the pits takes the same next span.
        /// </summary>
        public int getNextSpan(short span, bool pitting)
        {
            return wrapPoint(span + 1);
        }

        public int GetPrevSpan(short span, bool isSafetyCar)
        {
            return wrapPoint(span - 1);
        }

        public float GetAltitudeAtCenterOfSpan(int span)
        {
            return (GetPointPosition(span).y + GetPointPosition(span + 1).y) * 0.5f;
        }

        /// <summary>
        /// The lap distance of a position between the middles of two spans (the span behind the car
        /// and the one ahead); with unknown spans (-1) the whole loop is searched.
        /// </summary>
        public float GetTrackDistanceFromPosition(int prevSpan, int nextSpan, HVector2 position)
        {
            if (prevSpan < 0 || nextSpan < 0)
            {
                int best = 0;
                float bestDistance = float.MaxValue;
                for (int span = 0; span < TrackPoints.Count; span++)
                {
                    float t;
                    float distance = distanceToSegment(spanMiddle(span), spanMiddle(span + 1), position, out t);
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = span;
                    }
                }
                prevSpan = best;
                nextSpan = wrapPoint(best + 1);
            }

            float fraction;
            distanceToSegment(spanMiddle(prevSpan), spanMiddle(nextSpan), position, out fraction);
            float from = spanMiddleDistance(prevSpan);
            float to = spanMiddleDistance(nextSpan);
            if (to < from)
            {
                to += m_trackDistance;
            }
            return MathHelpers.Wrap(from + (to - from) * fraction, m_trackDistance);
        }

        /// <summary>
        /// Of three spans in a row, the two whose middles the position lies between, and how far
        /// from the first middle to the second it is (0 to 1).
        /// </summary>
        public void PickClosestSpansFromWorldPos(HVector2 position, short prev, short next, short nextNext, out int prevSpan, out int nextSpan, out float prevFactor)
        {
            float t;
            distanceToSegment(spanMiddle(prev), spanMiddle(next), position, out t);
            if (t < 1f || nextNext < 0)
            {
                prevSpan = wrapPoint(prev);
                nextSpan = wrapPoint(next);
                prevFactor = t;
                return;
            }

            distanceToSegment(spanMiddle(next), spanMiddle(nextNext), position, out t);
            prevSpan = wrapPoint(next);
            nextSpan = wrapPoint(nextNext);
            prevFactor = t;
        }

        private int getSpanAndFraction(float lapDistance, out float fraction)
        {
            float distance = MathHelpers.Wrap(lapDistance, m_trackDistance);
            int span = GetSpanAtDistance(distance);
            float length = (GetPointPosition(span + 1) - GetPointPosition(span)).Length();
            fraction = length > 0f ? Math.Min(1f, (distance - m_pointDistances[span]) / length) : 0f;
            return span;
        }

        private HVector2 spanMiddle(int span)
        {
            return MathHelpers.Vector3dTo2d(HVector3.Lerp(GetPointPosition(span), GetPointPosition(span + 1), 0.5f));
        }

        private float spanMiddleDistance(int span)
        {
            int point = wrapPoint(span);
            return m_pointDistances[point] + (GetPointPosition(point + 1) - GetPointPosition(point)).Length() * 0.5f;
        }

        private int wrapPoint(int point)
        {
            int count = TrackPoints.Count;
            return ((point % count) + count) % count;
        }

        /// <summary>
        /// Distance from a position to the segment a-b, and where along it (0 to 1) the closest
        /// point is.
        /// </summary>
        private static float distanceToSegment(HVector2 a, HVector2 b, HVector2 position, out float t)
        {
            float dx = b.x - a.x;
            float dy = b.y - a.y;
            float lengthSquared = dx * dx + dy * dy;
            t = lengthSquared > 0f ? ((position.x - a.x) * dx + (position.y - a.y) * dy) / lengthSquared : 0f;
            t = Math.Max(0f, Math.Min(1f, t));
            float px = a.x + dx * t - position.x;
            float py = a.y + dy * t - position.y;
            return (float)Math.Sqrt(px * px + py * py);
        }
    }
}
