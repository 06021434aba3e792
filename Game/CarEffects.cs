/*
 * Drives a car's per-frame visual effects: attack and qualifying trails, skid smoke, rain spray,
 * engine smoke or crash effect, sparks, flashing brake lights, safety car lights and a pit stop
 * icon. Awake caches components, stops every particle system and subscribes the instance to a
 * static callback, so ShowAll hides or shows every car at once. Init, given a track layout,
 * records the span of the first pit stop point. Update then reads the ClientCar and race state
 * each frame and turns each effect on or off through ToggleParticles. It ends with SetVisible,
 * which hides the car model in favour of the pit icon near the pit stop.
 */
using UnityEngine;
using QuaroLia;
using System;

[RequireComponent(typeof(ClientCar))]
public class CarEffects : MonoBehaviour
{
    [SerializeField]
    protected GameObject    m_model = null;

    [SerializeField]
    protected TrailRenderer m_attackTrail = null;
    [SerializeField]
    protected SplineTrailRenderer m_qualifyingTrail = null;
    [SerializeField]
    protected ParticleSystem m_skidSmokeEffect = null;
    [SerializeField]
    protected ParticleSystem m_engineSmokeEffect = null;
    [SerializeField]
    protected ParticleSystem m_engineCrashedEffect = null;
    [SerializeField]
    protected ParticleSystem m_engineFireEffect = null;
    [SerializeField]
    protected ParticleSystem m_rainWheelSprayEffectLight = null;
    [SerializeField]
    protected ParticleSystem m_rainWheelSprayEffectHeavy = null;
    [SerializeField]
    protected ParticleSystem m_sparksEffect = null;
    [SerializeField]
    protected float m_sparksSpeedThreshold = 100f;
    [SerializeField]
    protected float m_sparksEmitChance = 0.05f;
    /// <summary>
    /// Lower and upper bounds in seconds of a spark burst's length; each burst picks a length
    /// uniformly between them.
    /// </summary>
    [SerializeField]
    protected float m_sparksDurationMin = 0.02f;
    [SerializeField]
    protected float m_sparksDurationMax = 0.1f;

    [SerializeField]
    protected GameObject    m_brakeLight= null;
    [SerializeField]
    protected GameObject    m_safetyCarLights = null;

    [SerializeField]
    protected Canvas        m_pitStopIconCanvas = null;
    [SerializeField]
    protected ZalnoviaAnimatedUI m_pitStopIconAnimator = null;
    [SerializeField]
    protected Transform     m_pitStopIconTransform = null;
    [SerializeField]
    protected ZalnoviaImage    m_pitStopIcon = null;
    /// <summary>
    /// True while the qualifying trail object is active; only ToggleQualifyingTrail sets it, and
    /// Update turns the trail off whenever it finds this set after passing the qualifying checks.
    /// </summary>
    public bool QualifyingTrailActive { get; protected set; }

    const float k_brakeLightFlashSpeed = 0.3f;
    const float k_skidSmokeDisableDelay = 0.2f;
    const float k_sparksSpeedThresholdDelay = 0.2f;
    const float k_engineFireChance = 0.1f;
    const float k_rainWheelSprayDelay = 1f;
    /// <summary>
    /// Number of spans either side of the pit stop span within which the car counts as around the
    /// pit lane.
    /// </summary>
    const int k_pitSpanRange = 15;


    private ClientCar   m_car;
    private bool        m_show = true;
    /// <summary>
    /// Seconds of skid smoke left; refilled while skidding so the smoke lingers briefly after the
    /// skid ends.
    /// </summary>
    private float       m_skidTime;
    private float       m_sparksTime;
    /// <summary>
    /// Countdown of how long the car has held sparking speed; -1 means the car is below the
    /// threshold and the countdown has not started.
    /// </summary>
    private float       m_sparksSpeedTime = -1f;
    private ParticleSystem[] m_allParticles;


    /// <summary>
    /// Time until the next brake light toggle; starting at -1 makes the first toggle happen on the
    /// first flashing frame.
    /// </summary>
    private float       m_brakeLightTimer = -1f;
    private float       m_brakeLightWeatherDelay;
    private MeshRenderer[] m_brakeLightRenderers = null;
    private bool        m_brakeLightOn;
    /// <summary>
    /// First span of the track's pit stop point, or -1 if Init found none.
    /// </summary>
    private int         m_pitStopSpan = -1;
    
    private ParticleSystem m_crashedEffectRandom;
    private Camera      m_mainCamera = null;
    /// <summary>
    /// Shared by all instances; each adds its ShowCar in Awake and removes it in OnDestroy, so
    /// destroyed cars are no longer called.
    /// </summary>
    private static Action<bool>         onToggleAll;

    /// <summary>
    /// Base attack trail lifetime in seconds at a race speed of 1; SetTrailTime divides it by the
    /// race speed.
    /// </summary>
    float trailTime = 0.2f;

    public void Awake()
    {
        m_car = GetComponent<ClientCar>();

        // Passing true includes particle systems on inactive children, so all of them are stopped
        // below and toggled by SetVisible.
        m_allParticles = GetComponentsInChildren<ParticleSystem>(true);

        // Random per-car delay into rainy weather before this car's brake lights start flashing,
        // so cars do not all start blinking together.
        m_brakeLightWeatherDelay = UnityEngine.Random.Range(0.5f, 5f);
        if (m_brakeLight)
        {
            m_brakeLightRenderers = m_brakeLight.GetComponentsInChildren<MeshRenderer>(true);
        }

        EnableBrakeLight(false);

        m_sparksSpeedTime = -1f;


        foreach (var item in m_allParticles)
        {
            item.Stop();
        }
        ToggleQualifyingTrail(false);
        
        // Picked once per car: with k_engineFireChance of 0.1, about one car in ten shows the fire
        // effect instead of the crashed effect when it crashes.
        m_crashedEffectRandom = UnityEngine.Random.value < k_engineFireChance ? m_engineFireEffect :  m_engineCrashedEffect;

        onToggleAll += ShowCar;
    }

    public void Init(ClientCar car, TrackLayout layout)
    {
        if (m_pitStopIcon != null && ZalnoviaSingleton<Game>.Exists)
        {
            // Only cars other than the player and rival get the team icon, matching Update, which
            // shows the pit canvas only for those cars.
            if( !car.IsPlayerOrRival )
                m_pitStopIcon.sprite = Game.Palette.TeamIcon(car.Team);
        }

        if (layout != null)
        {
            // Only the first pit stop point is used; its FirstSpan is compared with the car's
            // NextSpan in Update.
            for (int i = 0; i < layout.NumPoints; ++i)
            {
                var pt = layout.TrackPoints[i];
                if (pt.Type == AITrackPoint.EType.PitStop)
                {
                    m_pitStopSpan = pt.FirstSpan;
                    break;
                }
            }
        }
    }

    void OnDestroy()
    {
        onToggleAll -= ShowCar;
    }

	void ShowCar( bool show )
	{
		m_show = show;
	}
    void UpdateQualifyingTrailColor()
    {
        m_qualifyingTrail.vertexColor = Game.Palette.TeamColor(m_car);
    }

    private void SetTrailTime(float time)
    {
        if (m_attackTrail != null)
        {
            // Example: at a race speed of 2 the trail lasts 0.2 / 2 = 0.1 s, so a faster race
            // speed gives a shorter-lived trail.
            m_attackTrail.time = trailTime / time;
        }
    }

    public void Update()
    {
        // Runs before the race mode checks so the trail time follows the race speed in every mode.
        SetTrailTime(ClientRace.RaceSpeed);

        // Spectate and fly-around modes leave every effect in whatever state it was last set.
        if (Game.RaceMode == RaceMode.SPECTATE || Game.RaceMode == RaceMode.FLYAROUND)
            return;

        // In qualifying, or with no race, the attack trail is cleared, and every car except the
        // player and rival is hidden; no other effect runs.
        if (Game.RaceMode == RaceMode.QUALIFYING || Game.RaceMode == RaceMode.Invalid)
        {
            if (m_attackTrail)
            {
                m_attackTrail.enabled = false;
                m_attackTrail.Clear();
            }

            if(!m_car.IsPlayerOrRival)
                SetVisible(false);

            return;
        }

        if (QualifyingTrailActive)
        {
            ToggleQualifyingTrail(false);
        }

        var inPitLane           = m_car.InPitLane;
        // Example: with the pit stop at span 40, a NextSpan from 25 to 55 counts as around the pit
        // lane.
        var aroundPitLane       = Mathf.Abs(m_car.NextSpan - m_pitStopSpan) <= k_pitSpanRange;
        var showPitStopIcon     = aroundPitLane && !m_car.IsPlayerOrRival;

        if (m_car.IsSafetyCar)
        {
            // For the safety car, visibility follows race state each frame and overrides any value
            // set through ShowAll; its lights follow it, and activeSelf is compared first so
            // SetActive runs only on a change.
            m_show = Game.Race.IsSafetyCarOnTrack && m_car.PitState == EPitState.Racing;
            if (m_safetyCarLights.activeSelf != m_show)
                m_safetyCarLights.SetActive(m_show);
        }

        // While hidden, effects are stopped and cleared at once rather than left to fade, and the
        // skid and spark timers are reset so nothing resumes mid-burst when the car reappears.
        if (!m_show)
        {
            ToggleParticles(m_skidSmokeEffect, false, true);
            ToggleParticles(m_engineSmokeEffect, false, true);
            ToggleParticles(m_crashedEffectRandom, false, true);
            ToggleParticles(m_sparksEffect, false, true);
            EnableBrakeLight(false);
            m_skidTime = 0f;
            m_sparksTime = 0f;
            if (m_model != null && m_model.activeSelf)
                m_model.SetActive(false);
            if (m_pitStopIconCanvas != null)
                m_pitStopIconCanvas.enabled = false;
            return;
        }

        if (m_pitStopIconCanvas != null)
        {
            // The canvas is on only in the pit lane for cars other than the player and rival,
            // while the animator's Show flag follows the span check instead.
            m_pitStopIconCanvas.enabled = inPitLane && !m_car.IsPlayerOrRival;

            if( m_pitStopIconCanvas.enabled )
            {
                if (m_pitStopIconAnimator != null)
                {
                    m_pitStopIconAnimator.SetBool("Show", showPitStopIcon);
                    m_pitStopIconAnimator.SetBool("TyreChange", m_car.PitState == EPitState.Changing || m_car.PitState == EPitState.PostChanging);
                }

                // The camera's forward is flattened to the horizontal before LookAt, so the icon
                // faces the camera but stays upright.
                if (m_pitStopIconTransform != null && GetMainCamera())
                {
                    var forward = m_mainCamera.transform.forward;
                    forward.y = 0f;
                    m_pitStopIconTransform.LookAt(m_pitStopIconTransform.position + forward);
                }
            }
        }



        // Cars near the pit stop span or removed from the track get no skid, spray, smoke, crash,
        // spark or attack trail effects.
        bool participatingCar = !(aroundPitLane || m_car.RemovedFromTrack);
        //switch on/off appropriate particle systems
        {
            // Skid smoke is suppressed in rain and in replays; m_skidTime keeps it on for 0.2 s
            // after skidding stops.
            if (m_car.Skidding && !Game.Race.IsRaining)
                m_skidTime = k_skidSmokeDisableDelay;
            else
                m_skidTime = Mathf.Max(0f, m_skidTime - Time.deltaTime);
            ToggleParticles(m_skidSmokeEffect, Game.RaceMode != RaceMode.REPLAY && participatingCar && m_skidTime > 0f, false);

            ToggleParticles(m_rainWheelSprayEffectLight, participatingCar && Game.Race.AITrackWetness == AITrackWetness.Damp, false);
            ToggleParticles(m_rainWheelSprayEffectHeavy, participatingCar && Game.Race.AITrackWetness == AITrackWetness.Wet, false);
            ToggleParticles(m_engineSmokeEffect, participatingCar && !m_car.Crashed && m_car.IsBrokenDown, false);
            ToggleParticles(m_crashedEffectRandom, participatingCar && m_car.Crashed, false);

            bool speedOverDelay = false;
            if (m_car.Speed > m_sparksSpeedThreshold)
            {
                // The first fast frame sets the countdown to 0.2 s and later fast frames count it
                // down. Once it reaches 0 it is held there, so every further fast frame qualifies,
                // while any slow frame resets it to -1.
                if (m_sparksSpeedTime <= -1f)
                {
                    m_sparksSpeedTime = k_sparksSpeedThresholdDelay;
                }
                else
                {
                    m_sparksSpeedTime -= Time.deltaTime;
                    if (m_sparksSpeedTime <= 0f)
                    {
                        speedOverDelay = true;
                        m_sparksSpeedTime = 0f;
                    }
                }
            }
            else
            {
                m_sparksSpeedTime = -1f;
            }

            // A new burst can start only after the previous one has run out; with the defaults,
            // each qualifying frame has a 5% chance.
            if (participatingCar && speedOverDelay && m_sparksTime <= 0f && Game.Race.AITrackWetness == AITrackWetness.Dry)
            {
                if (UnityEngine.Random.value < m_sparksEmitChance)
                {
                    // Example: with bounds 0.02 and 0.1 and a random value of 0.5, the burst lasts
                    // 0.06 s.
                    m_sparksTime = Mathf.Lerp(m_sparksDurationMin, m_sparksDurationMax, UnityEngine.Random.value);
                }
            }
            else
            {
                m_sparksTime = Mathf.Max(0f, m_sparksTime - Time.deltaTime);
            }

            ToggleParticles(m_sparksEffect, m_sparksTime > 0f, false);
        }

        //blink brake lights in pitlane or weather
        if (m_brakeLight && m_brakeLightRenderers != null)
        {
            bool brakesOn = false;
            // In the pit lane the lights always flash; in rain they flash only after this car's
            // random delay into the current weather.
            if ( m_car.InPitLane )
            {
                brakesOn = true;
            }
            else if ( Game.Race.IsRaining )
            {
                brakesOn = Game.Race.TimeInCurrentWeather >= m_brakeLightWeatherDelay;
            }

            if (brakesOn)
            {
                m_brakeLightTimer -= Time.deltaTime;
                if (m_brakeLightTimer <= 0f)
                {
                    // Every 0.3 s the lights invert, giving a blink; while the pit icon is shown
                    // the argument is always false, so they stay off.
                    EnableBrakeLight(!m_brakeLightOn && !showPitStopIcon);
                    m_brakeLightTimer = k_brakeLightFlashSpeed;
                }
            }
            else
            {
                EnableBrakeLight(false);
                m_brakeLightTimer = -1f;
            }
        }

        //turn attack trail on and off
        if (m_attackTrail)
        {
            // The attack trail shows only for participating cars driving in the attacking style.
            m_attackTrail.enabled = participatingCar && m_car.DrivingStyle == EDrivingStyle.Attacking;
        }

        // Near the pit stop, cars other than the player and rival have their model and particles
        // hidden so the pit icon stands in for them.
        SetVisible(true, showPitStopIcon);
    }

    void EnableBrakeLight(bool enable)
    {
        if (m_brakeLightRenderers != null)
        {
            for (int i = 0; i < m_brakeLightRenderers.Length; ++i)
            {
                m_brakeLightRenderers[i].enabled = enable;
            }
        }
        m_brakeLightOn = enable;
    }

    void ToggleParticles(ParticleSystem particles, bool isOn, bool clear = false)
    {
        if (particles != null)
        {
            // Play is skipped when already playing so the system is not restarted every frame.
            if (isOn && !particles.isPlaying)
            {
                particles.Play(true);
            }
            else if (!isOn)
            {
                // With clear, existing particles vanish at once; otherwise emission stops and live
                // particles finish their lifetime.
                if (clear)
                    particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                else
                    particles.Stop(true);
            }
        }
    }

    public void SetVisible(bool visible, bool showPitIcon = false)
    {
        if (m_model != null)
        {
            // The model and particle objects are active only when visible and not replaced by the
            // pit icon; activeSelf is compared first so SetActive runs only on a change.
            if (m_model.activeSelf != (visible && !showPitIcon))
                m_model.SetActive(visible && !showPitIcon);
        }

        foreach (ParticleSystem particles in m_allParticles)
        {
            if (particles.gameObject.activeSelf != (visible && !showPitIcon))
                particles.gameObject.SetActive(visible && !showPitIcon);
        }

        // The qualifying trail is disabled when hiding but never re-enabled here;
        // ToggleQualifyingTrail controls turning it on.
        if (!visible && m_qualifyingTrail != null)
        {
            m_qualifyingTrail.enabled = false;
        }
    }

    public void ToggleQualifyingTrail(bool visible)
    {
        if (m_qualifyingTrail != null)
        {
            // Clear drops any points already recorded, so a re-enabled trail starts empty; the
            // colour is set only when turning on.
            m_qualifyingTrail.gameObject.SetActive(visible);
            m_qualifyingTrail.Clear();
            QualifyingTrailActive = visible;
            if (visible)
            {
                UpdateQualifyingTrailColor();
            }
        }
    }

    bool GetMainCamera()
    {
        if (!m_mainCamera)
        {
            m_mainCamera = Camera.main;
        }
        // Camera.main is looked up only when the cached camera is missing or destroyed; returns
        // false if the scene has no main camera.
        return m_mainCamera ? true : false;
    }

    public static void ShowAll(bool show)
    {
        if (onToggleAll != null)
        {
            // Invokes ShowCar on every live CarEffects instance; Update then uses m_show for every
            // car except the safety car.
            onToggleAll(show);
        }
    }
}
