/*
 * Chooses and scrubs pit stop cameras for two tracked cars. Init places the player and rival pit
 * boxes, their midpoint and two sideways offset markers from the track layout's pit points, and
 * records the player's pit span. GetCamera picks the driving-in, tyre change, repairing or
 * driving-out camera from the car's pitting flag and the pit animation state. It then sets that
 * camera's timeline to the elapsed time of the phase and starts it.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;

public class PitStopCameraController : MonoBehaviour
{
	public Transform Target
	{
		set
		{
			m_target = value;
		}
	}

	/// <summary>
	/// PitStopSpan stays 0 until Init finds a PitNearer point.
	/// </summary>
	public int PitStopSpan { get { return m_pitStopSpan; } }
	public int PitStopSpanRange { get { return m_pitStopSpanRange; } }

    public ClientCar Car1 {
        set {
            m_car1 = value;
        }
    }

    public ClientCar Car2 {
        set {
            m_car2 = value;
        }
    }
	
    /// <summary>
    /// These hold Time.time at entry; GetDrivingInTime subtracts them from the current time.
    /// </summary>
    public float TimeEnteredPitRangeCar1 { get; set; }
	public float TimeEnteredPitRangeCar2 { get; set; }

	[Header("Cameras")]
	public CinemachineVirtualCamera m_drivingInCamera;
	public CinemachineVirtualCamera m_tyreChangeCamera;
	public CinemachineVirtualCamera m_tyreChangeCameraRival;
	public CinemachineVirtualCamera m_repairingCamera;
	public CinemachineVirtualCamera m_repairingCameraRival;
	public CinemachineVirtualCamera m_drivingOutCamera;

	[Header("Target Transforms")]
	public Transform m_playerCar;
	public Transform m_playerPitBox;
	public Transform m_rivalPitBox;
	public Transform m_pitBoxesMiddle;
	public Transform m_pitBoxesMiddleOffset;
	public Transform m_pitBoxesMiddleOffsetFar;

	private Transform m_target;

	/// <summary>
	/// These are gathered in Awake; HasCamera and DisableAllCameras treat the array as empty before
	/// then.
	/// </summary>
	private CinemachineVirtualCamera[] m_allVirtualCameras;
	/// <summary>
	/// A director stays null when its camera or the director component is absent, and
	/// SetTimelineTime then does nothing.
	/// </summary>
	private PlayableDirector m_drivingInCameraTimeline;
	private PlayableDirector m_tyreChangeCameraTimeline;
	private PlayableDirector m_tyreChangeCameraRivalTimeline;
	private PlayableDirector m_repairingCameraTimeline;
	private PlayableDirector m_repairingCameraRivalTimeline;
	private PlayableDirector m_drivingOutCameraTimeline;

	[Header("Range")]
	public int m_pitStopSpanRange = 20;
	private int m_pitStopSpan;
	
	/// <summary>
	/// Written when GetCamera runs for the car that is not the animation's active car, and read
	/// when it runs for the active car.
	/// </summary>
	private bool m_rivalIsInPitLane = false;

    private ClientCar m_car1;
    private ClientCar m_car2;

	private void Awake()
	{
		Init();

		m_allVirtualCameras = GetComponentsInChildren<CinemachineVirtualCamera>();

		if (m_drivingInCamera != null)
		{
			m_drivingInCameraTimeline = m_drivingInCamera.GetComponent<PlayableDirector>();
		}

		if (m_tyreChangeCamera != null)
		{
			m_tyreChangeCameraTimeline = m_tyreChangeCamera.GetComponent<PlayableDirector>();
		}

		if (m_tyreChangeCameraRival != null)
		{
			m_tyreChangeCameraRivalTimeline = m_tyreChangeCameraRival.GetComponent<PlayableDirector>();
		}

		if (m_repairingCamera != null)
		{
			m_repairingCameraTimeline = m_repairingCamera.GetComponent<PlayableDirector>();
		}

		if (m_repairingCameraRival != null)
		{
			m_repairingCameraRivalTimeline = m_repairingCameraRival.GetComponent<PlayableDirector>();
		}

		if (m_drivingOutCamera != null)
		{
			m_drivingOutCameraTimeline = m_drivingOutCamera.GetComponent<PlayableDirector>();
		}
	}

	private void LateUpdate()
	{
		if (m_target != null && m_playerCar != null)
		{
			// LateUpdate takes the target's pose after every Update of the frame.
			m_playerCar.position = m_target.position;
			m_playerCar.rotation = m_target.rotation;
		}
	}

	/// <summary>
	/// If a pit point type appears more than once, the last one wins. A missing point leaves its
	/// box where it was, and a missing PitNearer point leaves the span at 0.
	/// </summary>
	public void Init()
	{
		DisableAllCameras();

		if (RaceManager.HasInstance)
		{
			var layout = RaceManager.ClientTrack.Layout;
            var numPoints = layout.NumPoints;
            m_pitStopSpan = 0;

		    for (var i = 0; i < numPoints; i++)
		    {
		        var point = layout.TrackPoints[i];
		        if (point.Type == QuaroLia.AITrackPoint.EType.PitNearer)
		        {
		            var pitDirection = HClass.Convert(layout.GetPointDir(i, true, false));
		            var pitPosition = HClass.Convert(layout.GetPitStopPosition(point));

		            Quaternion pitRotation = Quaternion.LookRotation(pitDirection, Vector3.up);

		            m_playerPitBox.position = pitPosition;
		            m_playerPitBox.rotation = pitRotation;

		            m_pitStopSpan = point.FirstSpan;
		        }
		        else if (point.Type == QuaroLia.AITrackPoint.EType.PitFurther)
		        {
		            var rivalPitDirection = HClass.Convert(layout.GetPointDir(i, true, false));
		            var rivalPitPosition = HClass.Convert(layout.GetPitStopPosition(point));

		            Quaternion rivalPitRotation = Quaternion.LookRotation(rivalPitDirection, Vector3.up);

		            m_rivalPitBox.position = rivalPitPosition;
		            m_rivalPitBox.rotation = rivalPitRotation;
		        }
		    }

		    m_pitBoxesMiddle.position = (m_playerPitBox.position + m_rivalPitBox.position) / 2;
			m_pitBoxesMiddle.rotation = m_playerPitBox.rotation;

			// The markers lie 10 and 20 units along the midpoint's right axis when PitGarageOnLeft
			// is set, and along its left axis otherwise.
			Vector3 dir = layout.PitGarageOnLeft ? m_pitBoxesMiddle.right : -m_pitBoxesMiddle.right;

			m_pitBoxesMiddleOffset.position = m_pitBoxesMiddle.position + dir * 10.0f;
			m_pitBoxesMiddleOffset.rotation = m_pitBoxesMiddle.rotation;

			m_pitBoxesMiddleOffsetFar.position = m_pitBoxesMiddle.position + dir * 20.0f;
			m_pitBoxesMiddleOffsetFar.rotation = m_pitBoxesMiddle.rotation;
		}
	}

	/// <summary>
	/// By default a pitting car gets the driving-in camera, timed from pit range entry, and any
	/// other car gets the driving-out camera, timed from release. For the active car, intro, tyre
	/// change and repairing states swap in a service camera, and any non-None state uses the
	/// state's time. A call for the other car only stores the rival flag.
	/// </summary>
	public CinemachineVirtualCamera GetCamera(ClientCar car, PitStopAnimationController pitAnimation, bool rivalIsInPitLane)
	{		
        CinemachineVirtualCamera cam = car.PittingThisLap ? m_drivingInCamera : m_drivingOutCamera;
        float time = car.PittingThisLap ? GetDrivingInTime(car) : GetDrivingOutTime(car, pitAnimation);

		if (pitAnimation != null)
		{
			if (car == pitAnimation.ActiveCar)
			{
				switch(pitAnimation.State)
				{
				case PitStopAnimationController.AnimationState.Intro:
				case PitStopAnimationController.AnimationState.TyreChange:
				case PitStopAnimationController.AnimationState.TyreChangeOutro:
					cam = !m_rivalIsInPitLane ? m_tyreChangeCamera : m_tyreChangeCameraRival;
					break;

				case PitStopAnimationController.AnimationState.Repairing:
				case PitStopAnimationController.AnimationState.RepairingOutro:
					cam = !m_rivalIsInPitLane ? m_repairingCamera : m_repairingCameraRival;
					break;
				}
			}
			else
			{
				m_rivalIsInPitLane = rivalIsInPitLane;
			}

			if (car == pitAnimation.ActiveCar && pitAnimation.State != PitStopAnimationController.AnimationState.None)
			{
				// For the car being serviced, any state other than None moves the timeline to the
				// animation state's own clock.
				time = pitAnimation.CurrentStateTime;
			}
        }

		SetTimelineTime(cam, time);

		return cam;
	}

	public bool HasCamera(CinemachineVirtualCamera cam)
	{
		if (m_allVirtualCameras != null)
		{
			for (int i = 0; i < m_allVirtualCameras.Length; ++i)
			{
				if (cam == m_allVirtualCameras[i])
				{
					return true;
				}
			}
		}
		return false;
	}

	private void DisableAllCameras()
	{
		if (m_allVirtualCameras != null)
		{
			for (int i = 0; i < m_allVirtualCameras.Length; ++i)
			{
				m_allVirtualCameras[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// A camera with no matching field is left alone. Otherwise the timeline jumps to time on every
	/// call and starts only if it is not already playing.
	/// </summary>
	private void SetTimelineTime(CinemachineVirtualCamera cam, float time)
	{
		PlayableDirector tl = null;
		if (cam == m_drivingInCamera) { tl = m_drivingInCameraTimeline; }
		else if (cam == m_tyreChangeCamera) { tl = m_tyreChangeCameraTimeline; }
		else if (cam == m_tyreChangeCameraRival) { tl = m_tyreChangeCameraRivalTimeline; }
		else if (cam == m_repairingCamera) { tl = m_repairingCameraTimeline; }
		else if (cam == m_repairingCameraRival) { tl = m_repairingCameraRivalTimeline; }
		else if (cam == m_drivingOutCamera) { tl = m_drivingOutCameraTimeline; }

		if (tl != null)
		{
			tl.time = time;
			if (tl.state != PlayState.Playing)
			{
				tl.Play();
			}
		}
	}

	/// <summary>
	/// Only Car1 and Car2 are timed, and any other car gets 0. Example: entering at 12.0 s and
	/// asking at 13.5 s gives 1.5.
	/// </summary>
	private float GetDrivingInTime(ClientCar car)
	{
		if (car == m_car1) { return Time.time - TimeEnteredPitRangeCar1; }
		if (car == m_car2) { return Time.time - TimeEnteredPitRangeCar2; }
		return 0.0f;
	}

	private float GetDrivingOutTime(ClientCar car, PitStopAnimationController pitAnimation)
	{
		// With no pit animation there is no release time.
		if (pitAnimation == null) { return 0.0f; }
		if (car == m_car1) { return Time.time - pitAnimation.TimeReleasedCar1; }
		if (car == m_car2) { return Time.time - pitAnimation.TimeReleasedCar2; }
		return 0.0f;
	}
}
