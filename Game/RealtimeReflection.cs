using UnityEngine;

/// <summary>
/// The camera that renders the real-time reflections; none in this build.
/// </summary>
public class RealtimeReflection : MonoBehaviour
{
    public static Camera m_realtimeReflectionCamera;
}
