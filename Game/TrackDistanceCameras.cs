/*
 * Switches among virtual cameras by how far around the track the target is, as a normalised
 * progress from 0 to 1. Each entry covers a progress range that may wrap past the start line.
 * UpdateCamera deactivates every camera, then activates the one GetCamera picks, or the fallback
 * when no range matches. SetTargets points all of them at the same transform. Because of
 * ExecuteInEditMode, Awake also runs in the editor.
 */
using Cinemachine;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class TrackDistanceCameras : MonoBehaviour
{
    [System.Serializable]
    public class TrackDistanceCamera
    {
        public CinemachineVirtualCamera m_virtualCamera;
        [Range(0.0f, 1.0f)]
        public float m_startDistance = 0.0f;
        [Range(0.0f, 1.0f)]
        public float m_endDistance = 0.1f;

        /// <summary>
        /// Length of the range as a fraction of the lap; for a wrapping range, start 0.9 and end
        /// 0.1 gives 1 - 0.8 = 0.2.
        /// </summary>
        public float GetRange() { return m_startDistance < m_endDistance ? m_endDistance - m_startDistance : 1.0f - (m_startDistance - m_endDistance); }
    }

    [Range(0.0f, 1.0f)]
    public float m_currentDistance;

    public Transform m_target;
    public CinemachineVirtualCamera m_fallbackCamera;
    public List<TrackDistanceCamera> m_cameras = new List<TrackDistanceCamera>();

    private void Awake()
    {
        if (m_cameras.Count > 0)
        {
            for (int i = 0; i < m_cameras.Count; i++)
            {
                if (m_cameras[i].m_virtualCamera != null)
                {
                    // Aim damping is zeroed so a camera points at the target immediately when it
                    // becomes active instead of easing towards it.
                    CinemachineComposer composer = m_cameras[i].m_virtualCamera.GetCinemachineComponent(CinemachineCore.Stage.Aim) as CinemachineComposer;
                    if (composer != null)
                    {
                        composer.m_HorizontalDamping = 0;
                        composer.m_VerticalDamping = 0;
                    }
                }
            }
        }
    }

    public CinemachineVirtualCamera GetCamera(float progress)
    {
        CinemachineVirtualCamera activeCam = m_fallbackCamera;
        if (m_cameras.Count > 0)
        {
            // All entries are checked and the last match wins, so later entries override earlier
            // overlapping ones; bounds are exclusive, so progress equal to a start or end distance
            // does not match.
            for (int i = 0; i < m_cameras.Count; i++)
            {
                // Equal start and end distances take the wrapping branch, which matches every
                // progress except that exact value.
                if (m_cameras[i].m_startDistance < m_cameras[i].m_endDistance)
                {
                    //standard track sector layout [start -> end]
                    if (progress > m_cameras[i].m_startDistance && progress < m_cameras[i].m_endDistance)
                        activeCam = m_cameras[i].m_virtualCamera;
                }
                else
                {
                    //special sector layout [start -> ] + [ -> end], which starts at the end of the track and goes into the start point of the track
                    if (progress > m_cameras[i].m_startDistance || progress < m_cameras[i].m_endDistance)
                        activeCam = m_cameras[i].m_virtualCamera;
                }
            }
        }

        return activeCam;
    }

    public void SetTargets(Transform target)
    {
        if (m_fallbackCamera != null)
        {
            // The fallback and every listed camera both follow and look at the same target.
            m_fallbackCamera.LookAt = m_fallbackCamera.Follow = target;
        }

        if (m_cameras.Count > 0)
        {
            for (int i = 0; i < m_cameras.Count; i++)
            {
                if (m_cameras[i].m_virtualCamera != null)
                {
                    m_cameras[i].m_virtualCamera.LookAt = m_cameras[i].m_virtualCamera.Follow = target;
                }
            }
        }
    }

    public void UpdateCamera(float progress)
    {
        DisableAllCameras();

        CinemachineVirtualCamera activeCam = GetCamera(progress);

        // A matching entry with no camera, or a missing fallback, leaves every camera inactive.
        if (activeCam == null)
            return;

        activeCam.gameObject.SetActive(true);	
    }

    private void DisableAllCameras()
    {
        if (m_fallbackCamera != null)
        {
            m_fallbackCamera.gameObject.SetActive(false);
        }

        if (m_cameras.Count > 0)
        {
            for (int i = 0; i < m_cameras.Count; i++)
            {
                if (m_cameras[i].m_virtualCamera != null)
                {
                    m_cameras[i].m_virtualCamera.gameObject.SetActive(false);
                }
            }
        }
    }

    public bool HasCamera( CinemachineVirtualCamera cam )
    {
        // The null check on the fallback keeps a null argument from matching a missing fallback
        // camera.
        if (m_fallbackCamera != null && m_fallbackCamera == cam)
            return true;

        if (m_cameras.Count > 0)
        {
            for (int i = 0; i < m_cameras.Count; i++)
            {
                if (m_cameras[i].m_virtualCamera != null && m_cameras[i].m_virtualCamera == cam)
                    return true;
            }
        }

        return false;
    }
}
