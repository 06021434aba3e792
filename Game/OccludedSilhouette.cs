/*
 * Shows a silhouette renderer only while the camera is aerial. Each instance hides its renderer on
 * wake and subscribes to a shared static event. SetCameraTypeAll broadcasts a camera type, and
 * ShaderConsts can veto display when an instance of it exists.
 */
using UnityEngine;

public class OccludedSilhouette : MonoBehaviour
{
    MeshRenderer m_renderer;

    static System.Action<CameraController.CameraType> onSetCameraType;

    void Awake()
    {
        m_renderer = GetComponent<MeshRenderer>();

        if (m_renderer == null)
        {
            enabled = false;
            return;
        }

        // Stays hidden until the first broadcast.
        m_renderer.enabled = false;

        onSetCameraType -= SetVisible;
        onSetCameraType += SetVisible;
    }

    void OnDestroy()
    {
        onSetCameraType -= SetVisible;
    }

    public void SetVisible(CameraController.CameraType cameraType)
    {
        if (m_renderer != null)
        {
            bool visible = cameraType == CameraController.CameraType.aerial;
            // With no ShaderConsts instance, the camera type alone decides.
            if (ShaderConsts.HasInstance && !ShaderConsts.Instance.EnableOccludedSilhouette) visible = false;
            m_renderer.enabled = visible;
        }
    }

    public static void SetCameraTypeAll(CameraController.CameraType cameraType)
    {
        if(onSetCameraType != null)
        {
            onSetCameraType(cameraType);
        }
    }
}
