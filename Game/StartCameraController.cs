/*
 * Runs the race-start camera sequence. Init picks one establishing camera and one start camera at
 * random, plays the establishing camera's timeline and aims a start-line target at the track's
 * first sector point. Callers poll GetCamera, which returns the establishing camera until
 * OnCountdown reports a count of 4 or less. From then on it stops the establishing timeline and
 * drives the start camera's timeline from the time elapsed since that count. LateUpdate only
 * records when the establishing timeline starts and stops playing.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using System;
using QuaroLia;

public class StartCameraController : MonoBehaviour
{
    public CinemachineVirtualCamera[] m_establishingCameras;
    public CinemachineVirtualCamera[] m_startCameras;
    public AnimationCurve m_blendedStartCamCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

    public Transform m_targetStartline;

    private CinemachineVirtualCamera[] m_allVirtualCameras;

    private CinemachineVirtualCamera m_establishingCameraRandom;
    private CinemachineVirtualCamera m_startCameraRandom;

    private PlayableDirector m_establishingCameraTimeline;
    private PlayableDirector m_startCameraTimeline;

    private bool m_establishingStarted = false;
    private bool m_establishingFinished = false;

    /// <summary>
    /// Last countdown value received; starts at int.MaxValue so that no count has yet triggered
    /// anything.
    /// </summary>
    private int m_countdownCount = int.MaxValue;
    /// <summary>
    /// Time when the countdown reached m_startCamCount; negative infinity until then, and GetCamera
    /// switches cameras once it is non-negative.
    /// </summary>
    private float m_startCamStartTime = float.NegativeInfinity;

    private const int m_startCamCount = 4;

    private void Awake()
    {
        // Init runs before m_allVirtualCameras is filled, so this first call's DisableAllCameras
        // finds no list and disables nothing.
        Init();

        m_allVirtualCameras = GetComponentsInChildren<CinemachineVirtualCamera>(true);
    }

    private void LateUpdate()
    {
        if (!m_establishingStarted)
        {
            if (m_establishingCameraTimeline.state == PlayState.Playing)
            {
                m_establishingStarted = true;
            }
        }
        else if (!m_establishingFinished)
        {
            if (m_establishingCameraTimeline.state != PlayState.Playing)
            {
                m_establishingFinished = true;
            }
        }
    }

    public void Init()
    {
        DisableAllCameras();

        // Random.value can return 1, so the index is clamped: with 3 cameras, 1 × 3 = 3 becomes 2.
        int randEstCam = Mathf.Min(Mathf.FloorToInt(UnityEngine.Random.value * m_establishingCameras.Length), m_establishingCameras.Length - 1);
        m_establishingCameraRandom = m_establishingCameras[randEstCam];

        int randStartCam = Mathf.Min(Mathf.FloorToInt(UnityEngine.Random.value * m_startCameras.Length), m_startCameras.Length - 1);
        m_startCameraRandom = m_startCameras[randStartCam];

        // The timelines come from PlayableDirector components on the chosen cameras.
        m_establishingCameraTimeline = m_establishingCameraRandom.GetComponent<PlayableDirector>();
        m_startCameraTimeline = m_startCameraRandom.GetComponent<PlayableDirector>();

        m_establishingCameraTimeline.Play();

        m_establishingStarted = false;
        m_establishingFinished = false;

        // Without a RaceManager instance or a target, the start-line target keeps its scene
        // placement.
        if (RaceManager.HasInstance && m_targetStartline != null)
        {
            var trackLayout = RaceManager.ClientTrack.Layout;
            var startPoints = trackLayout.GetSectorPoints();
            var startPos  = trackLayout.GetPointPosition(startPoints[0]);
            var startDir  = trackLayout.GetPointDir(startPoints[0]);
            m_targetStartline.SetPositionAndRotation(startPos.Convert(), Quaternion.LookRotation(startDir.Convert(), Vector3.up));
        }
    }

    public CinemachineVirtualCamera GetCamera()
    {
        CinemachineVirtualCamera activeCam = m_establishingCameraRandom;

        if (m_startCamStartTime >= 0)
        {
            if (m_establishingCameraTimeline.state == PlayState.Playing)
                m_establishingCameraTimeline.Stop();

            // The start timeline's time is set from elapsed clock time on every call, so it keeps
            // pace with the countdown even if GetCamera is not called every frame.
            m_startCameraTimeline.time = Time.time - m_startCamStartTime;
            if (m_startCameraTimeline.state != PlayState.Playing)
                m_startCameraTimeline.Play();

            activeCam = m_startCameraRandom;
        }

        return activeCam;
    }

    public void OnCountdown(int count)
    {
        m_countdownCount = count;

        // Only the first count at or below 4 records the time; for example, counts 5, 4, 3 set it
        // when 4 arrives, and later counts leave it unchanged.
        if (m_countdownCount <= m_startCamCount && m_startCamStartTime < 0f)
            m_startCamStartTime = Time.time;
    }

    public bool HasCamera(CinemachineVirtualCamera cam)
    {
        if (m_allVirtualCameras != null)
        {
            for (int i = 0; i < m_allVirtualCameras.Length; i++)
            {
                if (cam == m_allVirtualCameras[i])
                    return true;
            }
        }
        return false;
    }

    private void DisableAllCameras()
    {
        if (m_allVirtualCameras != null)
        {
            for (int i = 0; i < m_allVirtualCameras.Length; i++)
            {
                m_allVirtualCameras[i].gameObject.SetActive(false);
            }
        }
    }
}
