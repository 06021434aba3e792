/*
 * Serializable data for one spline point: position, surface index, turn radius and angle, slope
 * angle with its sine and cosine stored as separate fields, ramp angle, a braking flag, a speed
 * limit and a normal. The setters do not keep SlopeSinTheta and SlopeCosTheta in step with
 * SlopeTheta, so callers must set all three. New points default to allowing braking and to an up
 * normal.
 */
using System;
using UnityEngine;

[Serializable]
public partial class SplinePoint
{
    public Vector3 Position
    {
        get { return m_pos; }
        set { m_pos = value; }
    }

    [SerializeField] int m_surfaceIndex;
    [SerializeField] float m_turnCircleRadius;
    [SerializeField] float m_turnAngle;
    [SerializeField] float m_slopeTheta;
    [SerializeField] float m_slopeSinTheta;
    [SerializeField] float m_slopeCosTheta;
    [SerializeField] float m_rampAngle;
    [SerializeField] bool  m_canBrake;
    [SerializeField] float m_speedLimitMPS;

    public int   SurfaceIndex { get { return m_surfaceIndex;     } set{ m_surfaceIndex = value; } }
    public float Radius       { get { return m_turnCircleRadius; } set { m_turnCircleRadius = value; } }
    public float SlopeTheta   { get { return m_slopeTheta;       } set { m_slopeTheta = value; } }
    public float SlopeSinTheta   { get { return m_slopeSinTheta;       } set { m_slopeSinTheta = value; } }
    public float SlopeCosTheta   { get { return m_slopeCosTheta;       } set { m_slopeCosTheta = value; } }
    public float RampAngle { get { return m_rampAngle;       } set { m_rampAngle = value; } }

    public float TurnAngle    { get { return m_turnAngle;        } set { m_turnAngle = value; } }
    public bool CanBrake      { get { return m_canBrake;         } set { m_canBrake = value; } }
    public float SpeedLimit   { get { return m_speedLimitMPS;    } set { m_speedLimitMPS = value; } }

    public Vector3 Normal     { get { return m_normal;           } set { m_normal = value; } }

    public const float k_maxRadius = 9999.9f;

    public SplinePoint()
    {
        m_canBrake = true;
        m_normal = Vector3.up;
    }
}
