/*
 * Drives which Cinemachine virtual camera is live during a race. Start, aerial, whole-track,
 * pit-stop and finish cameras are instantiated once, and the brain follows whichever camera holds
 * priority 10 while every other camera sits at 0. Race events (qualifying end, countdown, race
 * start) build the cameras and pick the opening shot. Update then chooses a camera each frame from
 * race state, and LateUpdate moves a shared follow-target object that the aerial, finish and
 * pit-stop cameras track. Each switch broadcasts the camera type to shaders, track groups and
 * several renderers, and screen taps toggle between the aerial and whole-track views.
 */
using UnityEngine;
using System.Collections.Generic;
using QuaroLia;
using Cinemachine;
using UnityEngineNetStandard;

public class CameraController : MonoBehaviour
{
    #region Fields
    // instances of cameras for different race stages
    [SerializeField] CinemachineBrain m_raceCameraPrefab;
    [SerializeField] CarFocusShot m_startingFocusShotPrefab1;
    [SerializeField] CarFocusShot m_startingFocusShotPrefab2;
    [SerializeField] FTUECarFocusShot m_startingFTUEFocusShotPrefab;
    [SerializeField, Tooltip("The race's default Aerial camera"), Header("Prefabs - Specific Race Cameras")] CinemachineVirtualCameraBase m_aerialCameraPrefab;
    [SerializeField, Tooltip("The \"Track Overview\" Camera - showing the entire track from above")] CinemachineVirtualCameraBase m_entireTrackCameraPrefab;
    [SerializeField, Tooltip("Cameras to show when the race is over")] GameObject m_raceFinishCamerasPrefab;
    [SerializeField, Tooltip("Cameras to show during a pit stop")] GameObject m_pitStopCamerasPrefab;
    [SerializeField, Tooltip("Cameras to show during the intro and countdown")] GameObject m_startCamerasPrefab = null;
    [SerializeField] bool m_animatedStartCam;

    // cached references
    Camera m_camera;
    CinemachineVirtualCameraBase m_currentCamera;
    CameraType m_currentCameraType;
    CinemachineVirtualCameraBase m_aerialCamera;
    CinemachineVirtualCameraBase m_entireTrackCamera;
    StartCameraController m_raceStartCameras;
    TrackDistanceCameras m_raceFinishCameras;
    PitStopCameraController m_pitStopCameras;
    CarFocusShot m_startingFocusShotInstance;
    FTUECarFocusShot ftueFocusShot;
    CameraTouch m_touch;
    List<RouterSubscription> m_eventSubscriptions = new List<RouterSubscription>();

    // camera switching
    bool m_didRaceStart;
    bool m_didCreateCameras;
    /// <summary>
    /// Starts at negative infinity so the focus blend in LateUpdate counts as finished (blendTime
    /// 1) until OnSwitchDrivers stamps a real start.
    /// </summary>
    float m_cameraFocusChangeStartTime = -Mathf.Infinity;
    float m_cameraFocusChangeDuration = k_switchDriverBlendDuration;
    /// <summary>
    /// Stays at infinity until OnRaceStarted sets it, so Update keeps the start cameras for as long
    /// as the race has not begun; after that they hold for k_raceStartCameraTime.
    /// </summary>
    float m_raceStartTime = Mathf.Infinity;
    /// <summary>
    /// Infinity until the countdown reaches k_countdownSwitchToAerial; while it is infinite, the
    /// invitational start blend in LateUpdate evaluates its curve at 0.
    /// </summary>
    float m_establishingEndTime = Mathf.Infinity;

    // camera controls
    bool m_footageCaptureMode;
    /// <summary>
    /// Index into m_allCameras that tapping cycles through in footage capture mode; it starts at 0
    /// and is incremented before use, so the first tap shows index 1.
    /// </summary>
    int m_footageCaptureOverrideIndex;
    public System.Action OnReady;

    // the common interface of cameras
    Transform m_cameraFollowTarget;
    Transform m_cameraFocus;
    Transform m_cameraFocusPrev;
    /// <summary>
    /// Point above the start grid used as the blend origin for invitational race starts; it is only
    /// created when a RaceManager exists.
    /// </summary>
    Transform m_cameraFocusStartGrid;

    protected bool m_entireTrackCameraWasActive;
    /// <summary>
    /// True while the start cameras own the view; it is cleared only through DisableStartCameras,
    /// which also deactivates their object.
    /// </summary>
    bool m_startCamerasActive;

    Cinemachine.CinemachineVirtualCamera[] m_allCameras;

    private Cinemachine.CinemachineBrain m_brain;

    const float k_raceStartCameraTime = 2.0f;
    const int k_countdownSwitchToAerial = 4;
    /// <summary>
    /// Aerial zoom factor above which car sprites replace the cars; UpdateSprites maps zoom above
    /// this onto a scale between k_spriteScaleMin and k_spriteScaleMax.
    /// </summary>
    const float k_raceSpriteThreshold = 0.7f;
    const float k_spriteScaleMin = 1.0f;
    const float k_spriteScaleMax = 1.50f;
    /// <summary>
    /// Multiplies the whole-track camera's height to get the sprite scale; for example, a camera at
    /// y = 500 gives 1.2.
    /// </summary>
    const float k_spriteScaleConvertCamY = 0.0024f;
    const float k_switchDriverBlendDuration = 0.3f;
    const float k_entireTrackCamBlendDuration = 0.8f;
    #endregion

#region Properties
    /// <summary>
    /// Reads false until PrepareCameras has found the brain's Camera, and any value set before then
    /// is ignored.
    /// </summary>
    public bool CameraEnabled
    { 
        set
        { 
            if(m_camera != null)
            {
                m_camera.enabled = value;
            }
        }
        get
        {
            if(m_camera == null)
                return false;
            else
                return m_camera.enabled;
        }
    }

    public bool TouchDisabled { get; set; }
    public bool IsEntireTrackCameraActive { get; protected set; }
    public bool IsAerialCameraActive { get; protected set; }

    public CinemachineVirtualCameraBase EntireTrackCamera { get { return m_entireTrackCamera; } }
    public CameraTouch TouchCamera { get { return m_touch; } }
    public PitStopAnimationController PitStopAnimationPlayer { get; set; }
    #endregion

#region Monobehaviour functions
    void OnEnable()
    {
        // Both router subscriptions are kept in the list so OnDestroy can dispose them; their
        // handlers have empty bodies.
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnTrackSet, F1EventCode.TrackSet));
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnResultsFinished, MultiplayerEventCode.ResultsFinished));

        // These race events drive the camera setup: qualifying end builds the cameras, the
        // countdown retires the start cameras and race start picks the racing view.
        Game.Race.OnQualifyingFinished += OnQualifyingFinished;
        Game.Race.OnRaceStarted += OnRaceStarted;
        Game.Race.OnRaceCountDown += OnCountdown;
    }

    void OnDestroy()
    {
        foreach(var subscription in m_eventSubscriptions)
            subscription.Dispose();
        
        m_eventSubscriptions.Clear();

        // Game.Race may already be gone when this object is destroyed, so the handlers are only
        // detached while it still exists.
        if(Game.Race != null)
        {
            Game.Race.OnQualifyingFinished -= OnQualifyingFinished;
            Game.Race.OnRaceStarted -= OnRaceStarted;
            Game.Race.OnRaceCountDown -= OnCountdown;
        }
    }

    /// <summary>
    /// Guarded by m_didCreateCameras so that qualifying end, the FTUE focus shot and FakeStartRace
    /// build the camera rig only once; Update skips its camera logic until this has run.
    /// </summary>
    void PrepareCameras()
    {
        if(m_didCreateCameras)
            return;

        // Creating cameras

        m_cameraFollowTarget = new GameObject("Camera Follow Target").transform;
        m_cameraFollowTarget.gameObject.AddComponent<RaceCarFollowTarget>();
        m_cameraFollowTarget.gameObject.AddComponent<AudioListener>();

        // Instantiating with worldPositionStays true keeps each prefab's world placement while
        // parenting it under this controller, which lets GetComponentsInChildren collect the
        // cameras later.
        m_brain = Instantiate(m_raceCameraPrefab, transform, true);
        m_aerialCamera = Instantiate(m_aerialCameraPrefab, transform, true);
        m_entireTrackCamera = Instantiate(m_entireTrackCameraPrefab, transform, true);

        var raceFinishCam = Instantiate(m_raceFinishCamerasPrefab, transform, true);
        if(raceFinishCam != null)
        {
            m_raceFinishCameras = raceFinishCam.GetComponent<TrackDistanceCameras>();
        }

        if(m_pitStopCamerasPrefab != null)
        {
            var pitStopCam = Instantiate(m_pitStopCamerasPrefab, transform, true);
            if(pitStopCam != null)
            {
                m_pitStopCameras = pitStopCam.GetComponent<PitStopCameraController>();
            }
        }
        else
        {
            // the circuit doesn't have specific pit stop cameras, so instantiate the generic cameras instead.
            var genericPitStopCamsPrefab = Resources.Load("Generic - Pit Stop Cameras") as GameObject;
            // If the generic prefab cannot be loaded, m_pitStopCameras stays null; the Target
            // assignment below expects one of the two paths to have produced it.
            if(genericPitStopCamsPrefab != null)
            {
                var genericPitStopCams = Instantiate(genericPitStopCamsPrefab, transform, true);
                if(genericPitStopCams != null)
                {
                    m_pitStopCameras = genericPitStopCams.GetComponent<PitStopCameraController>();
                }
            }
        }

        if(m_startCamerasPrefab != null)
        {
            var startCams = Instantiate(m_startCamerasPrefab, transform, true);
            if(startCams != null)
            {
                m_raceStartCameras = startCams.GetComponent<StartCameraController>();
            }
        }
        else
        {
            // the circuit doesn't have specific start cameras, so instantiate the generic cameras instead.
            var genericStartCamsPrefab = Resources.Load("Generic - Start Cameras") as GameObject;
            if(genericStartCamsPrefab != null)
            {
                var genericStartCams = Instantiate(genericStartCamsPrefab, transform, true);
                if(genericStartCams != null)
                {
                    m_raceStartCameras = genericStartCams.GetComponent<StartCameraController>();
                }
            }
        }

        // Preparing the cameras

        m_aerialCamera.Follow = m_cameraFollowTarget;
        m_aerialCamera.LookAt = m_cameraFollowTarget;
        // The finish and pit-stop rigs get the same follow target, so they track whichever car
        // LateUpdate is blending towards.
        m_raceFinishCameras.SetTargets(m_cameraFollowTarget);
        m_pitStopCameras.Target = m_cameraFollowTarget;

        // The Unity Camera lives on the brain instance and touch control lives on the aerial
        // camera, so neither is available before instantiation.
        m_camera = m_brain.GetComponent<Camera>();
        m_touch = m_aerialCamera.GetComponent<CameraTouch>();

        // Disabling Cameras

        m_allCameras = GetComponentsInChildren<CinemachineVirtualCamera>(true);

        // For rendering purposes, all cameras are enabled so their gameobject is baked onto the Render-texture
        foreach(var camera in m_allCameras)
        {
            camera.gameObject.SetActive(true);
            // Giving every virtual camera priority 0 leaves switchCamera's priority 10 as the only
            // choice the brain makes.
            camera.Priority = 0;
        }

        // Setting up Camera Touch

        if(RaceManager.HasInstance)
        {
            // The track direction at the first sector point sets the default touch yaw. Atan2 of
            // its x and z gives an angle in −π..π, which is mapped to 0..1 and offset by 0.03; a
            // direction along +z gives (0/π + 1)/2 + 0.03 = 0.53.
            var layout = RaceManager.ClientTrack.Layout;
            var sectors = layout.GetSectorPoints();
            if(m_touch != null)
            {
                var firstSectorDir = HClass.Convert(layout.GetPointDir(sectors[0]));
                m_touch.YawDefault = (Mathf.Atan2(firstSectorDir.x, firstSectorDir.z) / Mathf.PI + 1.0f) / 2.0f + 0.03f;
            }

            // cache the start-grid focus-position to make the lights-focus transition smoother

            m_cameraFocusStartGrid = new GameObject("Camera Focus Start Grid").transform;
            HVector3 pos1, pos2;
            HQuaternion rot1, rot2;
            // The point sits 40% of the way from grid slot 1 to slot 24 and is raised 15 units,
            // with a rotation halfway between the two slots.
            layout.GetGridPositionAndRotation(1, out pos1, out rot1);
            layout.GetGridPositionAndRotation(24, out pos2, out rot2);
            m_cameraFocusStartGrid.position = Vector3.Lerp(HClass.Convert(pos1), HClass.Convert(pos2), 0.4f) + Vector3.up * 15.0f;
            m_cameraFocusStartGrid.rotation = Quaternion.Lerp(HClass.Convert(rot1), HClass.Convert(rot2), 0.5f);
        }

        // Marks the rig as built; from the next frame on, Update runs its full camera selection.
        m_didCreateCameras = true;

        // A start camera opens the race view if the start rig offers one; otherwise the start rig
        // is hidden and the aerial view takes over at once.
        var startCam = m_raceStartCameras.GetCamera();
        if(startCam != null)
        {
            m_startCamerasActive = true;
            switchCamera(startCam);
        }
        else
        {
            DisableStartCameras(); 
            SwitchToAerialCamera();
        }

        // OnReady fires after the first camera has been chosen.
        if(OnReady != null)
        {
            OnReady();
        }
    }

    /// <summary>
    /// Outside the FTUE practice race, qualifying end builds the rig and aims the follow target at
    /// the selected car; the touch camera is restarted in every case.
    /// </summary>
    void OnQualifyingFinished()
    {
        if(!Game.FTUE.IsFTUEInPracticeRace)
        {
            PrepareCameras();
            FocusOnSelectedCar();
        }

        if(m_touch)
        {
            m_touch.Restart();
        }
    }

    /// <summary>
    /// Assigns the two local cars to the pit-stop rig. It then either stamps the start time, so
    /// Update keeps the start camera for k_raceStartCameraTime, or drops straight to the aerial
    /// view if the current camera is not a start camera.
    /// </summary>
    void OnRaceStarted()
    {
        m_didRaceStart = true;

        if(m_pitStopCameras != null)
        {
            m_pitStopCameras.Car1 = Game.Race.Cars.GetLocalPlayerCar(0);
            m_pitStopCameras.Car2 = Game.Race.Cars.GetLocalPlayerCar(1);
        }

        if(!Game.FTUE.IsFTUEInPracticeRace) // the FTUE practice race keeps its own camera
        {
            FocusOnSelectedCar();

            if(m_raceStartCameras.HasCamera((CinemachineVirtualCamera)m_currentCamera))
            {
                m_raceStartTime = Time.time;
            }
            else
            {
                DisableStartCameras(); 
                SwitchToAerialCamera();
            }
        }
    }

    public void FocusOnSelectedCar()
    {
        OnSwitchDrivers(RaceManager.GetSelectedCar());
    }

    public void SwitchToAerialCamera()
    {
        switchCamera(m_aerialCamera);
    }

    void OnResultsFinished(System.Enum enumvalue, object parameter)
    {
    }

    void OnTrackSet(System.Enum enumvalue, object parameter)
    {   
    }

    /// <summary>
    /// With an animated start camera, each count is handed to the start rig. Otherwise the start
    /// cameras are dropped once the count reaches k_countdownSwitchToAerial (4), and the time is
    /// recorded for the invitational start blend in LateUpdate.
    /// </summary>
    void OnCountdown(int count)
    {
        if(m_animatedStartCam)
        {
            m_raceStartCameras.OnCountdown(count);
        }
        else
        {
            if(count <= k_countdownSwitchToAerial && m_startCamerasActive)
            {
                DisableStartCameras();
                m_establishingEndTime = Time.time;
            }
        }
    }

    /// <summary>
    /// Builds the rig if needed, hides the start cameras and makes a newly instantiated FTUE focus
    /// shot live.
    /// </summary>
    public void FTUEFocusShot()
    {
        PrepareCameras();
        DisableStartCameras();

        ftueFocusShot = Instantiate(m_startingFTUEFocusShotPrefab);
        ftueFocusShot.FocusOnCars();

        switchCamera(ftueFocusShot.m_camera);
    }

    /// <summary>
    /// Returns to the aerial view on the selected car and destroys the shot created by
    /// FTUEFocusShot, which must have run first.
    /// </summary>
    public void FTUEResumeCameras()
    {
        OnSwitchDrivers(RaceManager.GetSelectedCar());
        SwitchToAerialCamera();
       
        Destroy(ftueFocusShot.gameObject);
    }

    /// <summary>
    /// Only replaces the prefabs that PrepareCameras instantiates, so it has no effect once the rig
    /// has been built.
    /// </summary>
    public void SetCameras(CinemachineVirtualCameraBase entireTrack, GameObject finishLine, Camera diagram)
    {
        m_entireTrackCameraPrefab = entireTrack;
        m_raceFinishCamerasPrefab = finishLine;
    }
    #endregion

#region methods
    /// <summary>
    /// Runs the race-start path without a real race: it builds the rig, drops the start cameras so
    /// OnRaceStarted goes to the aerial view, then switches to the aerial view.
    /// </summary>
    public void FakeStartRace()
    {
        PrepareCameras();
        DisableStartCameras();

        OnRaceStarted();
        SwitchToAerialCamera();
    }

    public void ToggleFootageCaptureMode()
    {
        m_footageCaptureMode = !m_footageCaptureMode;
    }

    /// <summary>
    /// Ignored while the debug panel is open and in race modes ordered before Invitational in the
    /// enum. In footage capture mode each tap steps to the next virtual camera and wraps at the
    /// end; with 5 cameras the index goes 1, 2, 3, 4, 0. Otherwise a tap toggles between the aerial
    /// and whole-track views, announces the toggle, and double-pings the selected car's icon when
    /// entering the whole-track view.
    /// </summary>
    public void OnTapScreen()
    {
        if(ZalnoviaSingleton<DebugPanel>.Exists && DebugPanel.IsOpen) { return; }
        if(Game.RaceMode < QuaroLia.RaceMode.Invitational) { return; }

        if(m_footageCaptureMode)
        {
            m_footageCaptureOverrideIndex++;
            if(m_footageCaptureOverrideIndex == m_allCameras.Length)
                m_footageCaptureOverrideIndex = 0;

            var cam = m_allCameras[m_footageCaptureOverrideIndex];
            Debug.LogFormat("Switch to camera {0} : {1}", m_footageCaptureOverrideIndex, cam.name);
            switchCamera(cam);
            return;
        }

        if(IsEntireTrackCameraActive)
        {
            SwitchToAerialCamera();
            
            EventRouter.Global.RouteEvent(MultiplayerEventCode.PlayerToggledCamera);
        }
        else
        {
            switchCamera(m_entireTrackCamera);
            
            EventRouter.Global.RouteEvent(MultiplayerEventCode.PlayerToggledCamera);

            // Focus on car
            if(RaceManager.HasInstance)
            {
                PingSelectedCarIcon(RaceManager.GetSelectedCar(), true);
            }
        }
    }

    /// <summary>
    /// Makes newCamera live by raising its priority to 10 and dropping the previous camera to 0, so
    /// the Cinemachine brain blends to it. The type, flags and broadcasts are refreshed even when
    /// the camera is unchanged. Null cameras, and calls made before the brain exists, are ignored.
    /// </summary>
    private void switchCamera(CinemachineVirtualCameraBase newCamera)
    {
        if(newCamera != null && m_brain != null)
        {
            if(newCamera != m_currentCamera)
            {
                newCamera.Priority = 10;

                if(m_currentCamera != null)
                {
                    m_currentCamera.Priority = 0;
                }
                else // force camera to refresh when it wouldn't otherwise
                {
                    newCamera.VirtualCameraGameObject.SetActive(false);
                    newCamera.VirtualCameraGameObject.SetActive(true);
                }
            }

            m_currentCamera = newCamera;
            m_currentCameraType = GetCameraType(m_currentCamera);
            // UpdateSprites and tap handling read these flags, so they are recomputed on every
            // switch.
            IsEntireTrackCameraActive = m_currentCamera == m_entireTrackCamera;
            IsAerialCameraActive = m_currentCamera == m_aerialCamera;

            if(ShaderConsts.HasInstance)
            {
                ShaderConsts.Instance.SetEntireTrackCameraActive(IsEntireTrackCameraActive);
            }

            if(RaceManager.HasInstance)
            {
                RaceManager.ClientTrack.EnableEntireTrackCameraGroup(IsEntireTrackCameraActive);
            }

            // Each listed renderer group is told the new camera type through its static
            // SetCameraTypeAll.
            MeshLod.SetCameraTypeAll(m_currentCameraType);
            PitStopAnimationController.SetCameraTypeAll(m_currentCameraType);
            OccludedSilhouette.SetCameraTypeAll(m_currentCameraType);

            CrowdGenerator.SetCameraTypeAll(m_currentCameraType);
        }
    }

    /// <summary>
    /// Starts a k_switchDriverBlendDuration (0.3 s) blend in LateUpdate from the previous focus to
    /// this car. On the first call the previous focus is the car itself, so nothing moves. A null
    /// car only logs a warning and leaves the focus unchanged.
    /// </summary>
    public void OnSwitchDrivers(ClientCar car)
    {
        if(car != null)
        {
            m_cameraFocusPrev = m_cameraFocus != null ? m_cameraFocus : car.transform;
            m_cameraFocus = car.transform;
            m_cameraFocusChangeStartTime = Time.time;
            m_cameraFocusChangeDuration = k_switchDriverBlendDuration;

            if(IsEntireTrackCameraActive)
            {
                PingSelectedCarIcon(car, false);
            }
        }
        else
            Debug.LogWarning("Trying to focus on NULL car");
    }

    private void PingSelectedCarIcon(ClientCar car, bool doublePing)
    {
        if(car != null)
        {
            var icon = car.GetComponent<CarSprite>();
            if(icon != null)
            {
                icon.Ping(doublePing);
            }
        }
    }

    /// <summary>
    /// Shows car sprites in place of car effects when the whole-track view is live or the aerial
    /// view is zoomed past k_raceSpriteThreshold. In the aerial case, zoom 0.85 gives (0.85 − 0.7)
    /// / 0.3 = 0.5 and a scale of 1.25; Lerp clamps, so zoom 1.0 and above gives 1.5.
    /// </summary>
    private void UpdateSprites()
    {
        if(m_touch != null)
        {
            if((IsAerialCameraActive && m_touch.CurrentZoomFactor > k_raceSpriteThreshold) || IsEntireTrackCameraActive)
            {
                float spriteScale = 1.0f;
                if(IsEntireTrackCameraActive)
                {
                    var camPos = m_entireTrackCamera.transform.position;
                    spriteScale = camPos.y * k_spriteScaleConvertCamY;
                }
                else
                {
                    spriteScale = Mathf.Lerp(k_spriteScaleMin, k_spriteScaleMax, ((m_touch.CurrentZoomFactor - k_raceSpriteThreshold) / k_switchDriverBlendDuration));
                }
                CarSprite.ShowAll(true, m_camera.transform.eulerAngles.y, spriteScale, IsEntireTrackCameraActive);
                CarEffects.ShowAll(false);
                // Remembered so that sprites animate away on the frame after the whole-track view
                // is left.
                m_entireTrackCameraWasActive = IsEntireTrackCameraActive;
            }
            else
            {
                // Hiding is animated when coming out of the whole-track view or while a pit-stop
                // camera is live.
                bool animate = m_entireTrackCameraWasActive || m_pitStopCameras.HasCamera((CinemachineVirtualCamera)m_currentCamera);
                CarSprite.ShowAll(false, m_camera.transform.eulerAngles.y, 1.0f, animate);
                CarEffects.ShowAll(true);
                m_entireTrackCameraWasActive = false;
            }
        }
    }
    
    void DisableStartCameras()
    {
        m_startCamerasActive = false;
        m_raceStartCameras.gameObject.SetActive(false);
    }
#endregion

#region Monobehaviour Updates
    /// <summary>
    /// Each frame this updates touch input, tracks when the local cars enter pit-stop range, then
    /// picks a camera in priority order: no selected car, start cameras, finished race, pit stop,
    /// and finally a return to aerial from any start, finish or pit-stop camera. Apart from the
    /// start-camera timeout, none of these branches overrides a live whole-track view.
    /// </summary>
    void Update()
    {
        if(m_touch)
        {
            m_touch.GameUpdate();
        }

        // Until PrepareCameras has run, only the sprites are updated.
        if(!m_didCreateCameras)
        {
            UpdateSprites();
            return;
        }
        
        var cam = RaceManager.HasInstance ? RaceManager.GetSelectedCar() : null;

        if(Game.Race != null && Game.Race.Cars != null && m_pitStopCameras != null)
        {
            // Calculate that local players are in range of pitstop cameras.
            var car1 = Game.Race.Cars.GetLocalPlayerCar(0);
            var car2 = Game.Race.Cars.GetLocalPlayerCar(1);

            // entered range?
            if(Mathf.Abs(car1.NextSpan - m_pitStopCameras.PitStopSpan) <= m_pitStopCameras.PitStopSpanRange)
            {
                // The entry time is stamped once, when a car comes within PitStopSpanRange of
                // PitStopSpan, and reset to −1 when it leaves; with PitStopSpan 120 and range 5,
                // NextSpan 117 is in range and 126 is not.
                if(m_pitStopCameras.TimeEnteredPitRangeCar1 < 0.0f)
                    m_pitStopCameras.TimeEnteredPitRangeCar1 = Time.time;
            }
            else
                m_pitStopCameras.TimeEnteredPitRangeCar1 = -1.0f;

            if(Mathf.Abs(car2.NextSpan - m_pitStopCameras.PitStopSpan) <= m_pitStopCameras.PitStopSpanRange)
            {
                if(m_pitStopCameras.TimeEnteredPitRangeCar2 < 0.0f)
                    m_pitStopCameras.TimeEnteredPitRangeCar2 = Time.time;
            }
            else
                m_pitStopCameras.TimeEnteredPitRangeCar2 = -1.0f;

        }

        // Passed to the pit-stop rig so its shot choice can take into account that either rival is
        // in the pit lane.
        bool rivalInPits = false;
        if(m_didRaceStart && Game.Race != null && Game.Race.Cars != null)
        {
            var rivalCar1 = Game.Race.Cars.GetRivalCar(0);
            var rivalCar2 = Game.Race.Cars.GetRivalCar(1);
            rivalInPits |= rivalCar1 != null && rivalCar1.InPitLane;
            rivalInPits |= rivalCar2 != null && rivalCar2.InPitLane;
        }

        // Without a selected car, the aerial view is kept unless the whole-track view is live, and
        // sprites are not updated this frame.
        if(cam == null)
        {
            if(!IsEntireTrackCameraActive)
            {
                switchCamera(m_aerialCamera);
            }
            return;
        }
        else if(m_startCamerasActive)
        {
            // Before the race starts m_raceStartTime is infinity, so the difference is negative
            // infinity and the start camera stays; after the start it holds for 2 s before the
            // aerial view takes over.
            float now = Time.time;
            if(now - m_raceStartTime < k_raceStartCameraTime)
            {
                if(!IsEntireTrackCameraActive)
                {
                    var startCam = m_raceStartCameras.GetCamera();
                    if(startCam != null)
                    {
                        switchCamera(startCam);
                    }
                }
            }
            else
            {
                DisableStartCameras();
                SwitchToAerialCamera();
            }
        }
        else if(cam.FinishedRace)
        {
            if(!IsEntireTrackCameraActive)
            {
                // The finish shot is chosen from the car's lap progress.
                var finishCam = m_raceFinishCameras.GetCamera(cam.LapProgress);
                if(finishCam != null)
                {
                    switchCamera(finishCam);
                }
            }
        }
        else if(m_didRaceStart && cam.InPitLane && Mathf.Abs(cam.NextSpan - m_pitStopCameras.PitStopSpan) <= m_pitStopCameras.PitStopSpanRange)
        {
            if(!IsEntireTrackCameraActive)
            {
                // The pit shot is only used after the start, while the selected car is in the pit
                // lane and within PitStopSpanRange of PitStopSpan.
                var pitStopCam = m_pitStopCameras.GetCamera(cam, PitStopAnimationPlayer, rivalInPits);
                if(pitStopCam != null)
                {
                    switchCamera(pitStopCam);
                }
            }
        }
        else if(m_pitStopCameras.HasCamera((CinemachineVirtualCamera)m_currentCamera) || m_raceStartCameras.HasCamera((CinemachineVirtualCamera)m_currentCamera) || m_raceFinishCameras.HasCamera((CinemachineVirtualCamera)m_currentCamera))
        {
            SwitchToAerialCamera();
        }

        UpdateSprites();
    }

    /// <summary>
    /// Moves the shared follow target toward m_cameraFocus after Update has chosen the camera. If
    /// both local cars have crashed, the focus moves to a rival that has not crashed, or to the
    /// better ranked one (lower RaceRank) if both are running. The previous focus and blend start
    /// are not reset, so once the last blend has run out the target goes straight to the rival.
    /// </summary>
    void LateUpdate()
    {
        if(Game.Race != null && Game.Race.Cars != null)
        {
            var p1Car = Game.Race.Cars.GetLocalPlayerCar(0);
            var p2Car = Game.Race.Cars.GetLocalPlayerCar(1);

            if(p1Car != null && p1Car.Crashed && p2Car != null && p2Car.Crashed)
            {
                var r1Car = Game.Race.Cars.GetRivalCar(0);
                var r2Car = Game.Race.Cars.GetRivalCar(1);

                if(r1Car != null && r2Car != null)
                {
                    if(!r1Car.Crashed && !r2Car.Crashed)
                    {
                        m_cameraFocus = r1Car.RaceRank < r2Car.RaceRank ? r1Car.transform : r2Car.transform;
                    }
                    else if(!r1Car.Crashed)
                    {
                        m_cameraFocus = r1Car.transform;
                    }
                    else if(!r2Car.Crashed)
                    {
                        m_cameraFocus = r2Car.transform;
                    }
                }
            }

            if(m_cameraFocus != null)
            {
                // Fraction of the driver-switch blend that has elapsed, clamped to 0..1 and eased
                // with SmoothStep below; 0.15 s into a 0.3 s blend gives 0.5, which is still 0.5
                // after easing.
                float blendTime = Mathf.Clamp01((Time.time - m_cameraFocusChangeStartTime) / m_cameraFocusChangeDuration);

                // In single-player and invitational modes the blend is skipped while either local
                // car is near the pit-stop span or has finished, so the target snaps onto the
                // focus.
                if((Game.RaceMode == QuaroLia.RaceMode.PlayerSinglePlayer || Game.RaceMode == QuaroLia.RaceMode.Invitational) && 
                (Mathf.Abs(p1Car.NextSpan - m_pitStopCameras.PitStopSpan) <= m_pitStopCameras.PitStopSpanRange ||
                Mathf.Abs(p2Car.NextSpan - m_pitStopCameras.PitStopSpan) <= m_pitStopCameras.PitStopSpanRange ||
                (p1Car != null && p1Car.FinishedRace) || (p2Car != null && p2Car.FinishedRace)))
                {
                    blendTime = 1.0f;
                }

                var pos = Vector3.Lerp(m_cameraFocusPrev.position, m_cameraFocus.position, Mathf.SmoothStep(0.0f, 1.0f, blendTime));

                // Race start changes AFTER the accelleration has fallen off
                if(Game.RaceMode == QuaroLia.RaceMode.Invitational)
                {
                    // In invitational races the target is also blended from the start-grid point
                    // to the car over k_countdownSwitchToAerial seconds after the countdown
                    // switch, shaped by the start rig's curve; 2 s after the switch the curve is
                    // evaluated at 0.5.
                    float startTimeBlend = Mathf.Clamp01((Time.time - m_establishingEndTime) / k_countdownSwitchToAerial);
                    pos = Vector3.Lerp(m_cameraFocusStartGrid.position, pos, m_raceStartCameras.m_blendedStartCamCurve.Evaluate(startTimeBlend));
                }

                m_cameraFollowTarget.transform.position = pos;
            }
        }
    }

    /// <summary>
    /// Matches the camera against the aerial and whole-track instances, then asks the finish, start
    /// and pit-stop rigs in turn; anything unmatched counts as aerial.
    /// </summary>
    CameraType GetCameraType(CinemachineVirtualCameraBase camera)
    {
        if(camera == m_aerialCamera)
        {
            return CameraType.aerial;
        }
        else if(camera == m_entireTrackCamera)
        {
            return CameraType.entireTrack;
        }
        else if(m_raceFinishCameras.HasCamera((CinemachineVirtualCamera)camera))
        {
            return CameraType.raceFinish;
        }
        else if(m_raceStartCameras.HasCamera((CinemachineVirtualCamera)m_currentCamera))
        {
            return CameraType.raceStart;
        }
        else if(m_pitStopCameras.HasCamera((CinemachineVirtualCamera)camera))
        {
            return CameraType.pitStop;
        }

        return CameraType.aerial;
    }

    /// <summary>
    /// switchCamera broadcasts this type to the renderer groups so they can adapt to the live view.
    /// </summary>
    public enum CameraType
    {
        aerial,
        entireTrack,
        raceFinish,
        raceStart,
        pitStop
    }
    #endregion
}
