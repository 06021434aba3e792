/*
 * Drives the qualifying camera rig and keeps the cars, markers and animator in step with one
 * shared progress value. Toggle switches the camera, brain and mixing camera on or off and sets
 * IsActive, which gates all per-frame car work. StartSequence collects up to two local player cars
 * and two rivals, places them, fills the all-cars target group, moves the start/finish and compass
 * markers onto the track layout, loads the track's camera angle curve and fires the animator's
 * "Start" trigger. Each frame Update sets the animator's speed from the slow-motion window and its
 * "Blend" parameter from QualifyingCarsProgress. While active, LateUpdate places the cars,
 * switches on their trails and moves the leading-car marker to a smoothed track position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using QuaroLia;
using UnityEngine;

[ExecuteInEditMode]
public class QualifyingCameraManager : MonoBehaviour
{
	public enum EState
	{
		Idle,
		TrackOverview,
		FlyingLap,
		StartLine,
		StartSector2,
		StartSector3,
		FinishLine
	}

	[SerializeField]
	private Camera m_qualifyCamera;
	[SerializeField]
	private CinemachineBrain m_qualifyCameraBrain;
	[SerializeField]
	private CinemachineMixingCamera m_qualifyMixingCamera;
	[SerializeField]
	private ZalnoviaImage m_transitionFlash;
	[SerializeField]
	private Animator m_mainAnimator;

	[Header("Track Markers")]
	[SerializeField]
	private Transform m_leadingCar;

	[SerializeField]
	private Transform m_startFinishLine;

	[SerializeField]
	private Transform m_north;

	[SerializeField]
	private Transform m_east;

	[SerializeField]
	private Transform m_south;

	[SerializeField]
	private Transform m_west;

	[SerializeField]
	private CinemachineTargetGroup m_allCars;

	/// <summary>
	/// Maps the leading car's normalised progress before its track position is sampled; the default
	/// keys (0,0) and (1,1) leave it unchanged.
	/// </summary>
	public AnimationCurve m_leadingCarProgressRemapping = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	/// <summary>
	/// Number of track positions averaged for the leading-car marker; it must be at least 1,
	/// because the sum is divided by it.
	/// </summary>
	public int m_smoothingSamples = 5;
	/// <summary>
	/// Smoothing span in track distance units; it is divided by TrackDistance to become a span of
	/// normalised progress.
	/// </summary>
	public float m_smoothingRange = 0.05f;
	/// <summary>
	/// Animator speed over the slow-motion window: it falls from 1 to 0.2 at the midpoint and
	/// returns to 1 at the end.
	/// </summary>
	public AnimationCurve m_sloMoCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 0.2f), new Keyframe(1f, 1f));
	public float m_sloMoDuration = 1f;

	/// <summary>
	/// A flat zero curve, so "Blend" stays 0 until StartSequence replaces it with the track's own
	/// curve.
	/// </summary>
	private AnimationCurve m_qualifyingCameraAngleCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));

	/// <summary>
	/// Negative infinity keeps the window check in Update false, because -inf plus the duration is
	/// still -inf, until TriggerSloMo sets a real start time.
	/// </summary>
	private float m_sloMoStartTime = float.NegativeInfinity;

	public Camera Camera
	{
		get
		{
			return m_qualifyCamera;
		}
	}

	public bool IsActive { get; protected set; }

	public EState CurrentState { get; protected set; }

	/// <summary>
	/// Normalised lap progress given to every tracked car. It is clamped to 0..1 only where it
	/// feeds "Blend".
	/// </summary>
	public float QualifyingCarsProgress;
	private ClientCar m_currentLeadingCar;
	private ClientCar m_playerCar0;
	private ClientCar m_playerCar1;
	private ClientCar m_rivalCar0;
	private ClientCar m_rivalCar1;
	private const float m_trailActivateThreshold = -0.1f;

	private void Update()
	{
		if (m_mainAnimator)
		{
			// Uses unscaled time, so changes to Time.timeScale don't stretch the window. With
			// start 10 and duration 1, unscaled time 10.5 gives t = 0.5 and speed 0.2.
			if (Time.unscaledTime > m_sloMoStartTime && Time.unscaledTime < m_sloMoStartTime + m_sloMoDuration)
			{
				float time = (Time.unscaledTime - m_sloMoStartTime) / m_sloMoDuration;
				m_mainAnimator.speed = m_sloMoCurve.Evaluate(time);
			}
			else
			{
				m_mainAnimator.speed = 1f;
			}

			m_mainAnimator.SetFloat("Blend", m_qualifyingCameraAngleCurve.Evaluate(Mathf.Clamp01(QualifyingCarsProgress)));
		}
	}

	private void LateUpdate()
	{
		if (IsActive)
		{
			UpdateCarsProgressAlongTrack();
			UpdateTrails();

			m_currentLeadingCar = GetLeadingCar();
			AlignLeadingCar(m_currentLeadingCar);
		}
	}

	private void UpdateCarsProgressAlongTrack()
	{
		// The guard also applies when StartSequence calls this directly, so cars are not placed
		// unless Toggle(true) ran first.
		if (!IsActive)
		{
			return;
		}

		// Each of the four slots can be null when the race lacks that player or rival, so each one
		// is checked on its own.
		if (m_playerCar0 != null)
		{
			m_playerCar0.SetTrackDistanceNormalised(QualifyingCarsProgress);
		}
		if (m_playerCar1 != null)
		{
			m_playerCar1.SetTrackDistanceNormalised(QualifyingCarsProgress);
		}
		if (m_rivalCar0 != null)
		{
			m_rivalCar0.SetTrackDistanceNormalised(QualifyingCarsProgress);
		}
		if (m_rivalCar1 != null)
		{
			m_rivalCar1.SetTrackDistanceNormalised(QualifyingCarsProgress);
		}
	}

	private void UpdateTrailActivation()
	{
		if (!IsActive)
		{
			return;
		}

		if (m_playerCar0 != null)
		{
			m_playerCar0.SetTrackDistanceNormalised(QualifyingCarsProgress);
		}
		if (m_playerCar1 != null)
		{
			m_playerCar1.SetTrackDistanceNormalised(QualifyingCarsProgress);
		}
		if (m_rivalCar0 != null)
		{
			m_rivalCar0.SetTrackDistanceNormalised(QualifyingCarsProgress);
		}
		if (m_rivalCar1 != null)
		{
			m_rivalCar1.SetTrackDistanceNormalised(QualifyingCarsProgress);
		}

	}

	private void UpdateTrails()
	{
		// Trails are left untouched unless the Game singleton exists and the race has a track with
		// a layout.
		if (ZalnoviaSingleton<Game>.Exists)
		{
			TrackLayout trackLayout = ((Game.Race == null) ? null : Game.Race.Track?.Layout);
			if (trackLayout != null)
			{
				float trackDistance = Game.Race.Track.Layout.TrackDistance;
				UpdateCarTrail(m_playerCar0, trackDistance);
				UpdateCarTrail(m_playerCar1, trackDistance);
				UpdateCarTrail(m_rivalCar0, trackDistance);
				UpdateCarTrail(m_rivalCar1, trackDistance);
			}
		}
	}

	/// <summary>
	/// Switches a trail on once and never off here. Car distance is divided by lap length: -50 on a
	/// 5000 track gives -0.01, which is above -0.1, so the trail turns on; -1000 gives -0.2, so it
	/// stays off.
	/// </summary>
	private void UpdateCarTrail(ClientCar car, float trackDistance)
	{
		if (!(car == null) && !car.Effects.QualifyingTrailActive && car.TrackDistance / trackDistance > m_trailActivateThreshold)
		{
			car.Effects.ToggleQualifyingTrail(visible: true);
		}
	}

	/// <summary>
	/// Only enables the components and the IsActive flag; car placement needs StartSequence to fill
	/// the car slots.
	/// </summary>
	public void Toggle(bool isActive)
	{
		m_qualifyCamera.enabled = isActive;
		m_qualifyCameraBrain.enabled = isActive;
		m_qualifyMixingCamera.enabled = isActive;
		IsActive = isActive;
	}

	/// <summary>
	/// Requires Game.Race with its cars and a track; any of the four car lookups may return null.
	/// </summary>
	public void StartSequence()
	{
		m_playerCar0 = Game.Race.Cars.GetLocalPlayerCar(0);
		m_playerCar1 = Game.Race.Cars.GetLocalPlayerCar(1);
		m_rivalCar0 = Game.Race.Cars.GetRivalCar(0);
		m_rivalCar1 = Game.Race.Cars.GetRivalCar(1);

		UpdateCarsProgressAlongTrack();
		// Null entries are filtered out inside AlignAllCarsFollow.
		AlignAllCarsFollow(new ClientCar[4] { m_playerCar0, m_playerCar1, m_rivalCar0, m_rivalCar1 });
		SetupForTrackLayout(Game.Race.Track.Layout);

		m_qualifyingCameraAngleCurve = Game.Race.Track.QualifyingCameraAngleCurve;

		// Cancels any slow-motion still running from an earlier sequence.
		m_sloMoStartTime = float.NegativeInfinity;

		m_mainAnimator.SetTrigger("Start");
	}

	/// <summary>
	/// Treats the first sector point as the start/finish line. The layout needs at least one sector
	/// point and a valid point after it.
	/// </summary>
	public void SetupForTrackLayout(TrackLayout trackLayout)
	{
		List<int> sectorPoints = trackLayout.GetSectorPoints();
		m_startFinishLine.transform.position = trackLayout.GetPointPosition(sectorPoints[0]).Convert();
		// LookAt is given the next point's position itself.
		m_startFinishLine.transform.LookAt(trackLayout.GetPointPosition(sectorPoints[0] + 1).Convert());

		AlignEntireTrack(trackLayout);
	}

	/// <summary>
	/// Finds the extreme track points along world z (north/south) and x (east/west). The strict
	/// comparisons keep the earliest point on ties, and at least one track point is required.
	/// </summary>
	private void AlignEntireTrack(TrackLayout trackLayout)
	{
		List<AITrackPoint> trackPoints = trackLayout.TrackPoints;
		Vector3 firstPoint = trackPoints[0].Position.Convert();
		Vector3 north = firstPoint;
		Vector3 east = firstPoint;
		Vector3 south = firstPoint;
		Vector3 west = firstPoint;
		for (int i = 1; i < trackPoints.Count; i++)
		{
			Vector3 point = trackPoints[i].Position.Convert();
			north = (point.z > north.z) ? point : north;
			east = (point.x > east.x) ? point : east;
			south = (point.z < south.z) ? point : south;
			west = (point.x < west.x) ? point : west;
		}

		m_north.position = north;
		m_east.position = east;
		m_south.position = south;
		m_west.position = west;
	}

	/// <summary>
	/// Every non-null car gets an equal weight, so the weights sum to 1: with three cars each
	/// weight is 1/3. If all cars are null, the target array ends up empty, and no weight is
	/// computed.
	/// </summary>
	public void AlignAllCarsFollow(ClientCar[] cars)
	{
		List<CinemachineTargetGroup.Target> targets = new List<CinemachineTargetGroup.Target>();
		int carCount = cars.Count((ClientCar car) => car != null);
		foreach (ClientCar clientCar in cars)
		{
			if (!(clientCar == null))
			{
				targets.Add(new CinemachineTargetGroup.Target
				{
					target = clientCar.transform,
					radius = 5f,
					weight = 1f / (float)carCount
				});
			}
		}

		m_allCars.m_Targets = targets.ToArray();
	}

	/// <summary>
	/// Runs only in play mode. Progress is (TrackDistance - QualifyingRank) / lap length, then
	/// remapped: 2500 - 2 on a 5000 track gives 0.4996.
	/// </summary>
	public void AlignLeadingCar(ClientCar car)
	{
		if (!(car == null) && !(m_leadingCar == null) && Application.isPlaying)
		{
			TrackLayout trackLayout = ((Game.Race == null) ? null : Game.Race.Track?.Layout);
			if (trackLayout != null)
			{
				float time = m_leadingCarProgressRemapping.Evaluate((car.TrackDistance - car.QualifyingRank) / trackLayout.TrackDistance);
				m_leadingCar.position = GetSmoothedTrackPositionFromProgress(time, trackLayout);
			}
		}
	}

	/// <summary>
	/// Averages layout positions taken at offsets around the given progress. With range 0.05, a
	/// 5000 track and 5 samples, the span is 0.00001 and the step is 0.000002, so the offsets run
	/// from -0.000005 to +0.000003. The window reaches back by half the span but stops one step
	/// short of the same distance ahead.
	/// </summary>
	private Vector3 GetSmoothedTrackPositionFromProgress(float progress, TrackLayout layout)
	{
		Vector3 positionSum = Vector3.zero;
		float progressRange = m_smoothingRange / layout.TrackDistance;
		// Holds the first, most negative offset; later samples add whole steps to it.
		float progressEnd = -(progressRange / 2f);
		float progressSampleStep = progressRange / (float)m_smoothingSamples;
		for (int i = 0; i < m_smoothingSamples; i++)
		{
			float progressOffset = progressEnd + (float)i * progressSampleStep;
			positionSum += layout.GetPositionFromProgress(progress + progressOffset).Convert();
		}
		return positionSum / m_smoothingSamples;
	}

	/// <summary>
	/// Starts from the first local player car and replaces it only when another car has strictly
	/// greater LapProgress, so ties keep the earlier slot. m_playerCar0 must be set, because its
	/// LapProgress is read.
	/// </summary>
	private ClientCar GetLeadingCar()
	{
		ClientCar clientCar = m_playerCar0;
		if (m_playerCar1 != null && m_playerCar1.LapProgress > clientCar.LapProgress)
		{
			clientCar = m_playerCar1;
		}
		if (m_rivalCar0 != null && m_rivalCar0.LapProgress > clientCar.LapProgress)
		{
			clientCar = m_rivalCar0;
		}
		if (m_rivalCar1 != null && m_rivalCar1.LapProgress > clientCar.LapProgress)
		{
			clientCar = m_rivalCar1;
		}
		return clientCar;
	}

	/// <summary>
	/// Runs only outside play mode. It takes the first ClientCar and AITrack found in the scene and
	/// bakes the layout when its distance isn't positive. It then poses both the car and the
	/// leading-car marker facing a point 0.01 progress ahead.
	/// </summary>
	private void PreviewCameraAnimations()
	{
		if (Application.isPlaying)
		{
			return;
		}

		ClientCar clientCar = UnityEngine.Object.FindObjectOfType<ClientCar>();
		AITrack aiTrack = UnityEngine.Object.FindObjectOfType<AITrack>();
		if (!(clientCar == null) && !(aiTrack == null))
		{
			if (aiTrack.layout.TrackDistance <= 0f)
			{
				aiTrack.layout.Bake();
			}

			Vector3 position = aiTrack.layout.GetPositionFromProgress(QualifyingCarsProgress).Convert();
			Vector3 aheadPosition = aiTrack.layout.GetPositionFromProgress(QualifyingCarsProgress + 0.01f).Convert();
			Quaternion rotation = Quaternion.LookRotation(aheadPosition - position);
			clientCar.transform.SetPositionAndRotation(position, rotation);
			position = GetSmoothedTrackPositionFromProgress(m_leadingCarProgressRemapping.Evaluate(QualifyingCarsProgress), aiTrack.layout);
			aheadPosition = GetSmoothedTrackPositionFromProgress(m_leadingCarProgressRemapping.Evaluate(QualifyingCarsProgress) + 0.01f, aiTrack.layout);
			rotation = Quaternion.LookRotation(aheadPosition - position);
			m_leadingCar.SetPositionAndRotation(position, rotation);
		}
	}

	/// <summary>
	/// Calling this again restarts the slow-motion curve from its beginning.
	/// </summary>
	public void TriggerSloMo()
	{
		m_sloMoStartTime = Time.unscaledTime;
	}
}
