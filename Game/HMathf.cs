/// <summary>
/// Maths helpers for the race code.
/// </summary>
public static class HMathf
{
    public static float Max(float a, float b)
    {
        return a > b ? a : b;
    }
}
