// Stand-in for Unity's engine (UnityEngine.AnimationCurve, Keyframe): a curve through keys, each
// with a time, a value and in/out tangents, evaluated as a cubic Hermite spline between keys and
// held at the first and last values outside them.
using System;

namespace UnityEngine
{
    public partial struct Keyframe
    {
        float m_Time;
        float m_Value;
        float m_InTangent;
        float m_OutTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    [Serializable]
    public partial class AnimationCurve
    {
        Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_keys = (Keyframe[])(keys ?? new Keyframe[0]).Clone();
            Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
        }

        /// <summary>
        /// A straight line from (timeStart, valueStart) to (timeEnd, valueEnd): both tangents are
        /// the slope.
        /// </summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public float Evaluate(float time)
        {
            int count = m_keys.Length;
            if (count == 0)
            {
                return 0f;
            }
            if (time <= m_keys[0].time)
            {
                return m_keys[0].value;
            }
            if (time >= m_keys[count - 1].time)
            {
                return m_keys[count - 1].value;
            }
            int i = 0;
            while (time >= m_keys[i + 1].time)
            {
                i++;
            }
            Keyframe k0 = m_keys[i], k1 = m_keys[i + 1];
            float dt = k1.time - k0.time;
            float m0 = k0.outTangent * dt;
            float m1 = k1.inTangent * dt;
            if (float.IsInfinity(m0) || float.IsInfinity(m1))
            {
                // An infinite tangent is a step: the value holds until the next key.
                return k0.value;
            }
            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * k0.value
                + (t3 - 2f * t2 + t) * m0
                + (-2f * t3 + 3f * t2) * k1.value
                + (t3 - t2) * m1;
        }
    }
}
