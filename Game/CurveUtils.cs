/*
 * Maps a progress value t through an easing curve. Linear returns t, and sine in-out returns 0.5 -
 * 0.5·cos(πt), so 0 gives 0, 0.5 gives 0.5 and 1 gives 1.
 */
using System;

/// <summary>
/// Easing curves over t in [0, 1].
/// </summary>
public static class CurveUtils
{
    public enum CurveType
    {
        kLinear,
        kSineInOut
    }

    public static float ApplyCurve(CurveType type, float t)
    {
        return type == CurveType.kSineInOut ? SineInOut(t) : t;
    }

    public static float SineInOut(float t)
    {
        return (float)(0.5 - 0.5 * Math.Cos(t * Math.PI));
    }
}
