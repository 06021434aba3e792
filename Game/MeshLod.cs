/*
 * Builds three-level mesh switching from one object by cloning it. On Awake the first instance
 * puts the high mesh on its own filter. It then instantiates two child copies, gives them the
 * medium and low meshes and copies its lightmap data to them. Every set-up instance subscribes to
 * one static event. SetCameraTypeAll broadcasts a camera type, and each instance enables at most
 * one of its three renderers, picked per camera and capped by the quality level.
 */
using UnityEngine;

public class MeshLod : MonoBehaviour
{
    [Header("Meshes")]
    public Mesh m_meshHigh;
    public Mesh m_meshMedium;
    public Mesh m_meshLow;

    public enum Quality
    {
        Low,
        Medium,
        High
    }

    [Header("Camera Quality Settings")]
    public Quality m_aerialCameraQuality;
    public Quality m_entireTrackCameraQuality;
    public Quality m_raceFinishCameraQuality;
    public Quality m_raceStartCameraQuality;
    public Quality m_pitStopCameraQuality;
   
    MeshRenderer m_highRenderer;
    MeshRenderer m_mediumRenderer;
    MeshRenderer m_lowRenderer;

    /// <summary>
    /// Hidden but serialized, so clones made by Instantiate carry the value set below.
    /// </summary>
    [SerializeField] [HideInInspector]
    bool m_master;

    /// <summary>
    /// Static, so one broadcast reaches every subscribed MeshLod; each instance unsubscribes in
    /// OnDestroy.
    /// </summary>
    static System.Action<CameraController.CameraType> onSetCameraType;

    void Awake()
    {
        // Delete self if this is a duplicated clone
        if (m_master)
        {
            // Only the component is removed, so the clone keeps its mesh and renderer as a plain
            // LOD child.
            Destroy(this);
            return;
        }

        // Must be set before the Instantiate calls so both copies arrive with true and remove
        // their own MeshLod.
        m_master = true;

        // Get initial mesh
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            Debug.LogWarning("No MeshFilter found. Disabling MeshLod script for " + name);
            enabled = false;
            return;
        }

        meshFilter.sharedMesh = m_meshHigh;
        m_highRenderer = GetComponent<MeshRenderer>();

        if (m_highRenderer == null)
        {
            Debug.LogWarning("No MeshRenderer found. Disabling MeshLod script for " + name);
            enabled = false;
            return;
        }

        // Create other meshes
        onSetCameraType -= SetLod;
        onSetCameraType += SetLod;
        // The copy takes the world position and rotation but keeps this object's local scale
        // value, which would compound under the parent; that is why the scale is reset to one
        // below.
        GameObject m = Instantiate(gameObject, transform.position, transform.rotation, transform);
        // Copied from m before m's mesh is swapped, and still parented to this transform rather
        // than to m.
        GameObject l = Instantiate(m, transform.position, transform.rotation, transform);
        m.name = name + "_Medium";
        l.name = name + "_Low";
        m.transform.localScale = Vector3.one;
        l.transform.localScale = Vector3.one;
        m.GetComponent<MeshFilter>().sharedMesh = m_meshMedium;
        l.GetComponent<MeshFilter>().sharedMesh = m_meshLow;
        m_mediumRenderer = m.GetComponent<MeshRenderer>();
        m_lowRenderer = l.GetComponent<MeshRenderer>();

        // Set Lightmap Index and Scale Offset
        m_mediumRenderer.lightmapIndex = m_lowRenderer.lightmapIndex = m_highRenderer.lightmapIndex;
        m_mediumRenderer.lightmapScaleOffset = m_lowRenderer.lightmapScaleOffset = m_highRenderer.lightmapScaleOffset;
    }

    void Start()
    {
        // Until the first SetLod call only the high renderer shows.
        m_mediumRenderer.enabled = false;
        m_lowRenderer.enabled = false;
    }

    void OnDestroy()
    {
        onSetCameraType -= SetLod;
    }

    public void SetLod(CameraController.CameraType cameraType)
    {
        // Camera types not listed here leave all three renderers unchanged.
        switch (cameraType)
        {
            case CameraController.CameraType.aerial:
                SetRenderer(m_aerialCameraQuality);
                break;
            case CameraController.CameraType.entireTrack:
                SetRenderer(m_entireTrackCameraQuality);
                break;
            case CameraController.CameraType.raceFinish:
                SetRenderer(m_raceFinishCameraQuality);
                break;
            case CameraController.CameraType.raceStart:
                SetRenderer(m_raceStartCameraQuality);
                break;
            case CameraController.CameraType.pitStop:
                SetRenderer(m_pitStopCameraQuality);
                break;
        }
    }

    void SetRenderer(Quality quality)
    {
        // Set Requested Quality level to a capped quality level (These meshes have corresponding quality levels)
        quality = (Quality)Mathf.Min((int)quality, QualitySettings.GetQualityLevel());
        m_highRenderer.enabled = quality == Quality.High;
        m_mediumRenderer.enabled = quality == Quality.Medium;
        m_lowRenderer.enabled = quality == Quality.Low;
    }

    /// <summary>
    /// Does nothing when no instance is subscribed.
    /// </summary>
    public static void SetCameraTypeAll(CameraController.CameraType cameraType)
    {
        if (onSetCameraType != null)
        {
            onSetCameraType(cameraType);
        }
    }

    /// <summary>
    /// Editor menu shortcut that applies the pit-stop setting to this instance only.
    /// </summary>
    [ContextMenu("SetPitStopCamera")]
    public void SetPitStopCamera()
    {
        SetLod(CameraController.CameraType.pitStop);
    }

    [ContextMenu("SetAerialCamera")]
    public void SetAerialCamera()
    {
        SetLod(CameraController.CameraType.aerial);
    }
}
