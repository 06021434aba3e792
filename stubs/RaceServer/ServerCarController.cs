// Stand-in for the game's race simulation (the race server's library is not here): how fast a car
// goes, as plain factors of its stats, tyres, driving style, weather and boost.
using System;
using QuaroLia;
using UnityEngineNetStandard;

public static class ServerCarController
{
    /// <summary>
    /// How far ahead of a car, in metres, its racing line is looked at.
    /// </summary>
    public static readonly float[] RACING_LINE_DISTANCES = { 5f, 10f, 20f, 40f };

    /// <summary>
    /// Sharpest turn, in degrees over the next 40 m, still counted as a straight.
    /// </summary>
    public const float StraightTurnDegrees = 10f;

    /// <summary>
    /// Metres per second of an average car on fresh hard tyres in the dry.
    /// </summary>
    public const float BaseSpeed = 50f;

    public const float PitLaneSpeed = 22f;
    public const float Acceleration = 10f;
    public const float Braking = 20f;

    public static float GetTargetSpeed(ServerCar car, ETyreType tyres, EDrivingStyle style, float tyreCondition, float wetness)
    {
        DriverData driver = car.Driver;
        float speed = BaseSpeed * (0.92f + 0.12f * car.Stats.ComponentPerformance());

        float skill = CarStats.Normalise((driver.Overtaking + driver.Blocking + driver.Smoothness) / 3f);
        speed *= 0.98f + 0.04f * skill;

        float wetSkill = CarStats.Normalise(driver.WetnessAbility) + (car.ActiveBoost != null ? car.ActiveBoost.WetnessModifier : 0f);
        speed *= GetTyreGrip(tyres, wetness, wetSkill) + (car.ActiveBoost != null ? car.ActiveBoost.GripModifier : 0f);
        speed *= 0.9f + 0.1f * tyreCondition;
        speed *= GetStyleFactor(style);

        if (car.ActiveBoost != null)
        {
            speed *= 1f + car.ActiveBoost.SpeedModifier;
            // An overtake boost takes the car past one close ahead.
            if (car.m_carToOvertake != null)
            {
                speed *= 1f + car.ActiveBoost.OvertakeModifier;
            }
        }
        if (car.Breakdown)
        {
            speed *= 0.85f;
        }
        return speed;
    }

    /// <summary>
    /// Softs grip best in the dry, inters lose little in the wet; a driver good in the wet (0 to 1)
    /// loses less on dry tyres.
    /// </summary>
    public static float GetTyreGrip(ETyreType tyres, float wetness, float wetSkill)
    {
        switch (tyres)
        {
            case ETyreType.Soft:
                return 1.02f - 0.3f * wetness * (1f - 0.5f * wetSkill);
            case ETyreType.Inter:
                return 0.96f + 0.02f * wetness;
            default:
                return 1f - 0.3f * wetness * (1f - 0.5f * wetSkill);
        }
    }

    /// <summary>
    /// Whether the track runs straight for the next 40 m from a distance.
    /// </summary>
    public static bool IsStraight(TrackLayout layout, float distance)
    {
        HVector3 here = layout.GetDirectionAtDistance(distance);
        HVector3 ahead = layout.GetDirectionAtDistance(distance + 40f);
        float cos = (here.x * ahead.x + here.z * ahead.z) / Math.Max(0.0001f, (float)Math.Sqrt((here.x * here.x + here.z * here.z) * (ahead.x * ahead.x + ahead.z * ahead.z)));
        return cos >= Math.Cos(StraightTurnDegrees * Math.PI / 180.0);
    }

    public static float GetStyleFactor(EDrivingStyle style)
    {
        switch (style)
        {
            case EDrivingStyle.Eco:
                return 0.97f;
            case EDrivingStyle.Push:
                return 1.03f;
            default:
                return 1f;
        }
    }
}
