/*
 * Turns touch input, or a held mouse button and the scroll wheel, into an orbit camera by writing
 * the follow offset and field of view of the Cinemachine virtual camera on the same GameObject.
 * Each GameUpdate call matches this frame's unblocked touches against last frame's by finger id.
 * It reads one finger as a yaw or pitch drag, two fingers as a pinch zoom, and a short released
 * touch as a tap. The resulting rates are smoothed by a frame-rate-adjusted filter into normalised
 * zoom, yaw and pitch factors, which are then mapped onto their configured ranges.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Cinemachine;
using DG.Tweening;

public class CameraTouch : MonoBehaviour
{
	public float CurrentYaw		{ get; private set; }
	public float CurrentZoom	{ get; private set; }
	/// <summary>
	/// This is the raw 0..1 zoom factor before the zoom blend curve, while CurrentZoom is the
	/// distance after it.
	/// </summary>
	public float CurrentZoomFactor { get { return ZoomFactor; } }

	public float				ZoomMin = 100.0f;
	public float				ZoomMax = 1000.0f;
	public float				ZoomDefault = 200.0f;
	public float				ZoomForce = 0.003f;
	public float				ZoomDamping = 0.7f;
	public AnimationCurve		m_zoomBlend = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f));

	/// <summary>
	/// YawDefault is a 0..1 fraction of a full turn, not degrees: Restart copies it into YawFactor,
	/// which GameUpdate maps onto -180..180, so 0.5 gives a yaw of 0.
	/// </summary>
	[Space]
	public float				YawDefault;
	public float				YawForce = 0.005f;
	public float				YawDamping;

	[Space]
	public float				PitchMin = -85.0f;
	public float				PitchMax = -25.0f;
	/// <summary>
	/// This is the upper pitch limit at full zoom-out; GetPitchMax blends from PitchMax at the
	/// closest zoom to this value at the farthest.
	/// </summary>
	public float				PitchMaxFar = -35.0f;
	public float				PitchDefault = -70.0f;
	public float				PitchForce = 0.01f;
	public float				PitchDamping;

	[Space]
	public float				m_fovMin = 25.0f;
	public float				m_fovMax = 45.0f;
	public AnimationCurve		m_fovBlend = new AnimationCurve( new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f));
	
	protected float PPIScale;

	/// <summary>
	/// ZoomFactor and PitchFactor are clamped to 0..1 and YawFactor wraps within 0..1; each Vel
	/// field is the smoothed rate of change per second of its factor, carried across frames.
	/// </summary>
	protected float ZoomVel;
	protected float ZoomFactor;
	protected float YawVel;
	protected float YawFactor;
	protected float PitchVel;
	protected float PitchFactor;

	/// <summary>
	/// Finger ids are matched between last frame's list and this frame's list to get per-frame
	/// movement.
	/// </summary>
	protected List<Touch> LastTouches = new List<Touch>();
	protected List<Touch> FilteredTouches = new List<Touch>();
	/// <summary>
	/// TouchMove sums absolute pixel movement since the current touch began; it picks the drag axis
	/// lock and decides whether a release counts as a tap.
	/// </summary>
	protected Vector2	TouchMove;
	
	protected bool			m_lockRotate = false;
	protected bool			m_lockPitch = false;

	protected CinemachineVirtualCamera cineCamera;

	/// <summary>
	/// While this is positive, GameUpdate counts it down and ignores input; it is reset to 0.3 on
	/// every frame in which a popup is open.
	/// </summary>
	private float m_popupOpenGravePeriod;

	private void Start()
	{
		PPIScale = 1.0f;

		if (Screen.dpi > 0)
		{ 
			// Pixel motion is scaled so denser screens give the same force per physical distance.
			// Example: a 450 dpi screen gives 300 / 450 ≈ 0.667. An unknown dpi of 0 keeps 1.
			PPIScale = 300.0f / Screen.dpi;
		}
		
		Restart();
	}
	/// <summary>
	/// Applies the defaults, zeroes all velocities, then forces one GameUpdate so the offset and
	/// FOV match. ZoomFactor must be set before PitchFactor because GetPitchMax reads it. With the
	/// defaults, ZoomFactor is (200-100)/(1000-100) ≈ 0.111, the pitch limit is ≈ -26.1, and
	/// PitchFactor is (-70+85)/(-26.1+85) ≈ 0.255.
	/// </summary>
	public void Restart()
	{
		cineCamera = gameObject.GetComponent<CinemachineVirtualCamera>();

		PitchVel = 0.0f;
		YawVel = 0.0f;
		ZoomVel = 0.0f;

		ZoomFactor = (ZoomDefault - ZoomMin) / (ZoomMax - ZoomMin);
		YawFactor = YawDefault;
		PitchFactor = (PitchDefault - PitchMin) / (GetPitchMax() - PitchMin);

		GameUpdate(true);
	}
	
	/// <summary>
	/// Returns the share of the old velocity to keep. At exactly 1/60 s it equals damping, and
	/// longer frames lower it. Example: damping 0.7 gives baseDamp ≈ 0.0389, so the result is 0.7
	/// at 60 fps and ≈ 0.54 at 30 fps. Frames shorter than 1/60 s count as 1/60 s, so the result
	/// never exceeds damping.
	/// </summary>
	public static float GetTimeAdjustedFilterDamping( float damping )
	{
		// create a frame rate independant filter damping
		float baseDamp = (1.0f / 60.0f) * damping / (1.0f - damping);
		return baseDamp / (baseDamp + (Mathf.Max(Time.deltaTime, (1.0f / 60.0f))));
	}

	/// <summary>
	/// Takes a position normalised to 0..1 and counts it as blocked only if a UI raycast hit sits
	/// under a ZalnoviaScreenBase, not on any UI at all.
	/// </summary>
	private bool IsTouchBlockedByUI(Vector2 pos)
	{
		EventSystem ui = EventSystem.current;
		bool blocked = false;
		if ( ui != null )
		{
			List<RaycastResult> raycasts = new List<RaycastResult>();
			PointerEventData ped = new PointerEventData(ui);
			ped.position = new Vector2(Screen.width * pos.x, Screen.height * pos.y);
			ui.RaycastAll( ped, raycasts );
			for (int i = 0, ni = raycasts.Count; i < ni; ++i)
			{
				RaycastResult result = raycasts[i];
				ZalnoviaScreenBase screen = result.gameObject.GetComponentInParent<ZalnoviaScreenBase>();
				if (screen != null)
				{
					blocked = true;
					break;
				}
			}
		}
		return blocked;
	}

	/// <summary>
	/// ZoomFactor 0 gives PitchMax and 1 gives PitchMaxFar; with the defaults, 0.5 gives -30.
	/// </summary>
	private float GetPitchMax()
	{
		return Mathf.Lerp(PitchMax, PitchMaxFar, ZoomFactor);
	}
	
	/// <summary>
	/// With force set, the race, race-mode and popup checks are skipped, but a missing Game
	/// singleton or a running popup grace period still return before anything is applied.
	/// </summary>
	public void GameUpdate(bool force = false)
	{		
		if (!ZalnoviaSingleton<Game>.Exists)
		{
			return;
		}

        // The gesture flags zero their gesture's input rather than skipping the update, so
        // velocities still decay.
        var canRotateCamera = Game.FTUE.CanRotateRaceCamera;
        var canZoomCamera = Game.FTUE.CanZoomRaceCamera;
        var canToggleCamera = Game.FTUE.CanToggleRaceCamera;

        {
            float zoomDir = 0.0f;
            float yawDir = 0.0f;
            float pitchDir = 0.0f;

            // An early return below leaves FilteredTouches empty, so the next frame sees a fresh
            // touch start.
            LastTouches.Clear();

            foreach (Touch t in FilteredTouches)
            {
                LastTouches.Add(t);
            }

            FilteredTouches.Clear();

            if (!force)
			{
				if ( !RaceManager.HasInstance || RaceManager.CameraController == null || RaceManager.CameraController.TouchDisabled )
				{
					return;
				}
                if (Game.RaceMode < ERaceMode.FreePractice || Game.RaceMode > ERaceMode.QualifyingRace)
                {
                    return;
                }
            
				if (Game.ScreenManager.IsAnyPopupOpen())
				{
					m_popupOpenGravePeriod = 0.3f;
					return;
				}
			}

			if (m_popupOpenGravePeriod > 0f)
			{
				m_popupOpenGravePeriod -= Time.deltaTime;
				return;
			}

			Touch[] touches = Input.touches;
			// With no real touches, a held left mouse button becomes one synthetic touch whose
			// default fingerId matches every frame, so a drag behaves like one finger. Because
			// touches is then non-empty, wheel zoom is skipped while the button is held.
			if (touches.Length == 0 && Input.GetMouseButton(0))
			{
				Touch testerTouch = new Touch();
				testerTouch.position = Input.mousePosition;
				touches = new Touch[] { testerTouch };
			}

            for (int i = 0; i < touches.Length; ++i)
            {
                Touch t = touches[i];
                Vector2 pos = new Vector2(t.position.x / Screen.width, t.position.y / Screen.height);

				bool blocked = IsTouchBlockedByUI(pos);
                if (!blocked)
                {
                    FilteredTouches.Add(t);
                }
            }

            //Detect touch starting
            if (LastTouches.Count == 0 && FilteredTouches.Count > 0)
            {
                TouchMove = Vector2.zero;
				m_lockRotate = false;
				m_lockPitch = false;
            }

			// A pinch uses only the first two filtered touches and does nothing on a frame in
			// which either finger id was absent last frame.
			if (FilteredTouches.Count >= 2 && LastTouches.Count >= 2)
			{
				// Check that the finger id hasn't changed. It sometimes is a little mental that way.
				Touch touch1 = FilteredTouches[0];
				Touch touch2 = FilteredTouches[1];
				int fingerId1 = LastTouches.FindIndex(t => t.fingerId == touch1.fingerId);
				int fingerId2 = LastTouches.FindIndex(t => t.fingerId == touch2.fingerId);

				if (fingerId1 != -1 && fingerId2 != -1)
				{
					Touch lastTouch1 = LastTouches[fingerId1];
					Touch lastTouch2 = LastTouches[fingerId2];

					// mobile zoom

					float lastMag = (touch2.position - touch1.position).magnitude;
					float mag = (lastTouch2.position - lastTouch1.position).magnitude;

					// lastMag holds this frame's spread and mag holds last frame's, so spreading
					// the fingers lowers ZoomFactor and brings the camera closer. Example: a
					// spread going from 300 to 310 px in 1/60 s gives -10 × 0.003 × 60 = -1.8 per
					// second before smoothing.
					zoomDir = (mag - lastMag) * ZoomForce * PPIScale / Time.deltaTime;

					if (!canZoomCamera)
					{
						zoomDir = 0.0f;
					}

					// Adding the spread change to both axes pushes a pinch past the tap threshold.
					TouchMove.x += Mathf.Abs((mag - lastMag));
					TouchMove.y += Mathf.Abs((mag - lastMag));
				}
			}
			else if (FilteredTouches.Count == 1 && LastTouches.Count == 1)
			{
				// mobile yaw/pitch

				Touch touch1 = FilteredTouches[0];
				int fingerId1 = LastTouches.FindIndex(t => t.fingerId == touch1.fingerId);
				if (fingerId1 != -1)
				{
					{
						Touch lastTouch1 = LastTouches[fingerId1];
						Vector2 move = touch1.position - lastTouch1.position;
					
						if (!canRotateCamera)
						{
							// Zeroing move also stops TouchMove from growing, so lifting the
							// finger can still count as a tap.
							move = Vector3.zero;
						}

						TouchMove.x += Mathf.Abs(move.x);
						TouchMove.y += Mathf.Abs(move.y);
						
						// Past 5 pixels of total movement, the drag commits to its dominant axis.
						// Example: TouchMove (6, 2) has a squared length of 40 and x > y, so pitch
						// locks and only yaw moves until the touch ends.
						if (!m_lockRotate && !m_lockPitch && TouchMove.sqrMagnitude > 25.0f)
						{
							if (TouchMove.x > TouchMove.y)
							{
								m_lockPitch = true;
							}
							else
							{
								m_lockRotate = true;
							}
						}
						
						yawDir = !m_lockRotate ? move.x * YawForce / Time.deltaTime : 0.0f;

						pitchDir = !m_lockPitch ? move.y * PitchForce / Time.deltaTime : 0.0f;
					}
				}
			}
			else if (FilteredTouches.Count == 0 && LastTouches.Count == 1 && TouchMove.x < 15.0f && TouchMove.y < 15.0f )
			{
				// A tap is a single touch released after under 15 pixels of movement on each axis.
				if (canToggleCamera)
				{
					RaceManager.CameraController.OnTapScreen();
				}
			}

			//mouse zoom if no touches currently
			if (canZoomCamera && touches.Length == 0 && Input.mouseScrollDelta != Vector2.zero)
			{
				// mouse wheel zoom
				zoomDir = -Input.mouseScrollDelta.y * 10.0f * ZoomForce * PPIScale / Time.deltaTime;
			}

			// Each axis keeps filterAlpha of its old velocity, takes the rest from this frame's
			// target rate, and integrates it over Time.deltaTime.
			float filterAlphaZoom = GetTimeAdjustedFilterDamping( ZoomDamping );

			ZoomVel = ZoomVel*filterAlphaZoom + zoomDir * (1.0f-filterAlphaZoom);
			ZoomFactor = Mathf.Clamp(ZoomFactor + ZoomVel * Time.deltaTime, 0.0f, 1.0f);

			float filterAlphaYaw = GetTimeAdjustedFilterDamping( YawDamping );
		
			YawVel = YawVel*filterAlphaYaw + yawDir * (1.0f-filterAlphaYaw);
			YawFactor += YawVel * Time.deltaTime;
			// A single add or subtract wraps yaw. Example: 0.98 + 0.05 becomes 0.03.
			if ( YawFactor < 0.0f )
			{
				YawFactor += 1.0f;
			}	
			else if (YawFactor >= 1.0f )
			{
				YawFactor -= 1.0f;
			}

			float filterAlphaPitch = GetTimeAdjustedFilterDamping( PitchDamping );

			PitchVel = PitchVel*filterAlphaPitch + pitchDir * (1.0f-filterAlphaPitch);
			PitchFactor = Mathf.Clamp(PitchFactor + PitchVel * Time.deltaTime, 0.0f, 1.0f);

			if (cineCamera != null)
			{
				CinemachineOrbitalTransposer cineData = cineCamera.GetCinemachineComponent(CinemachineCore.Stage.Body) as CinemachineOrbitalTransposer;
				if (cineData != null)
				{
					// The pitch limit uses the updated ZoomFactor, so zooming alone can shift the
					// pitch.
					float pitch = Mathf.Lerp(PitchMin, GetPitchMax(), PitchFactor);
					float yaw = Mathf.Lerp(-180.0f, 180.0f, YawFactor);
					float zoom = Mathf.Lerp(ZoomMin, ZoomMax, m_zoomBlend.Evaluate(ZoomFactor));

					// Example: pitch -70, yaw 0 and zoom 200 give an offset of roughly (0, 188,
					// 68), above the target.
					cineData.m_FollowOffset = Quaternion.Euler(pitch, yaw, 0.0f) * new Vector3(0.0f, 0.0f, zoom);

					CurrentYaw = yaw;
					CurrentZoom = zoom;
				}

				cineCamera.m_Lens.FieldOfView = Mathf.Lerp(m_fovMin, m_fovMax, m_fovBlend.Evaluate(ZoomFactor));
			}
		}
	}
}
