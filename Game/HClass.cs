using UnityEngine;
using UnityEngineNetStandard;

/// <summary>
/// Converts between the engine's vectors and rotations and the race code's own (UnityEngineNetStandard),
/// called either as HClass.Convert(x) or as x.Convert().
/// </summary>
public static class HClass
{
    public static Vector3 Convert(this HVector3 v)
    {
        return new Vector3(v.x, v.y, v.z);
    }

    public static Quaternion Convert(this HQuaternion q)
    {
        return new Quaternion(q.x, q.y, q.z, q.w);
    }

    public static HVector3 Convert(this Vector3 v)
    {
        return new HVector3(v.x, v.y, v.z);
    }

    public static HVector2 Convert(this Vector2 v)
    {
        return new HVector2(v.x, v.y);
    }
}
