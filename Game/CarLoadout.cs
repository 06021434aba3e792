/*
 * Describes a car's six fitted components and combines their integer stats into car-wide values.
 * Power, Aero and Grip treat each stat as a percentage, scale and sum them, and clamp the result
 * to 0..1. Pit stop time, total reliability and power level are plain sums.
 */
using System;
using UnityEngine;

[System.Serializable]
public class CarLoadout
{
    public CarComponent m_frontWing;
    public CarComponent m_rearWing;
    public CarComponent m_suspension;
    public CarComponent m_brakes;
    public CarComponent m_engine;
    public CarComponent m_gearbox;

    public float Power( float scale = 1.0f ) { return ScaleAndSum(scale, m_frontWing.Power, m_rearWing.Power, m_suspension.Power, m_brakes.Power, m_engine.Power, m_gearbox.Power); }
    public float Aero( float scale = 1.0f ) { return ScaleAndSum(scale, m_frontWing.Aero, m_rearWing.Aero, m_suspension.Aero, m_brakes.Aero, m_engine.Aero, m_gearbox.Aero); }
    public float Grip( float scale = 1.0f ) { return ScaleAndSum(scale, m_frontWing.Grip, m_rearWing.Grip, m_suspension.Grip, m_brakes.Grip, m_engine.Grip, m_gearbox.Grip); }
    public float PitStopTime() { return m_frontWing.PitStopTime + m_rearWing.PitStopTime + m_suspension.PitStopTime + m_brakes.PitStopTime + m_engine.PitStopTime + m_gearbox.PitStopTime; }
    public float TotalReliability() { return m_frontWing.Reliability + m_rearWing.Reliability + m_suspension.Reliability + m_brakes.Reliability + m_engine.Reliability + m_gearbox.Reliability; }

    /// <summary>
    /// Each reliability stat is read as a percentage, so 85 gives a factor of 0.85.
    /// </summary>
    public float FrontWingReliabilityFactor { get { return m_frontWing.Reliability * 0.01f; } }
    public float RearWingReliabilityFactor { get { return m_rearWing.Reliability * 0.01f; } }
    public float SuspensionReliabilityFactor { get { return m_suspension.Reliability * 0.01f; } }
    public float BrakesReliabilityFactor { get { return m_brakes.Reliability * 0.01f; } }
    public float EngineReliabilityFactor { get { return m_engine.Reliability * 0.01f; } }
    public float GearboxReliabilityFactor { get { return m_gearbox.Reliability * 0.01f; } }
    /// <summary>
    /// Unlike Power, Aero and Grip, this is neither scaled nor clamped.
    /// </summary>
    public int PowerLevel { get { return GetComponentPowerLevel( m_frontWing) + GetComponentPowerLevel(m_rearWing) + GetComponentPowerLevel(m_suspension) + GetComponentPowerLevel(m_brakes) + GetComponentPowerLevel(m_engine) + GetComponentPowerLevel(m_gearbox) ; } }

    /// <summary>
    /// Reads exactly six values, one per component. Example: stats of 10 each at scale 1 give 6 ×
    /// 0.1 = 0.6; at scale 2 they give 1.2, which is clamped to 1.
    /// </summary>
    private float ScaleAndSum(float scale, params int[] values)
    {
        float result = values[0] * 0.01f * scale + values[1] * 0.01f * scale + values[2] * 0.01f * scale + values[3] * 0.01f * scale + values[4] * 0.01f * scale + values[5] * 0.01f * scale;
        return Math.Max( Math.Min( result, 1f), 0f);
    }
    
    private int GetComponentPowerLevel( CarComponent component ){ return component.Aero + component.Grip + component.Power + component.Reliability; }
}
