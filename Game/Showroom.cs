/*
 * Switches the showroom's camera rigs and effects to match the screen being shown. Awake
 * subscribes to two UI transition events, and each one calls ToggleShowroomByScreen with the
 * current screen name and whether the transition has finished. The home rig is set up before the
 * transition and the liveries rig after it. Any other screen deactivates the whole object once it
 * is shown. The home timeline's playhead is saved when leaving and restored on return, but
 * reaching the race screen resets it to the start.
 */
using UnityEngine;
using UnityEngine.Playables;


public class Showroom : EventSubscriber
{

    public GameObject m_homeScreenCameras;
    public GameObject m_cardScreenCameras;
    public GameObject m_liveriesScreenCameras;
    public GameObject m_fadeToBlack;
    public GameObject m_lensEffectsHomeScreen;
    public GameObject m_lensEffectCardScreen;

    public bool m_enableLensEffects = false;

    public bool IsEnabled { get; protected set; }

    PlayableDirector m_homeScreenCamerasDirector;
    /// <summary>
    /// Saved playhead of the home camera timeline, which EnableHomescreenShowroom resumes from.
    /// </summary>
    double m_homeScreenAnimTime;

    enum ScreenState
    {
        Home,
        Cards,
        Liveries,
        Other
    }

    ScreenState m_screenState = ScreenState.Other;

    /// <summary>
    /// Ensures the player car screenshot event fires only on the first activation.
    /// </summary>
    bool m_isFirstShow = true;

    protected override void Awake()
    {
        base.Awake();
        IsEnabled = true;
        
        SubscribeTo(ZalnoviaUIEventCode.OnWillTransitionIn, OnWillTransitionIn);
        SubscribeTo(ZalnoviaUIEventCode.OnHasTransitionedIn, OnHasTransitionedIn);

        m_homeScreenCamerasDirector = m_homeScreenCameras.GetComponent<PlayableDirector>();
        m_homeScreenAnimTime = m_homeScreenCamerasDirector.initialTime;

        m_screenState = ScreenState.Other;
    }

    void OnWillTransitionIn ()
    {
        ToggleShowroomByScreen(Game.ScreenManager.CurrentScreen.ScreenName, false);
    }

    void OnHasTransitionedIn ()
    {
        ToggleShowroomByScreen(Game.ScreenManager.CurrentScreen.ScreenName, true);
    }

    private void Enable ()
    {
        // Skipped when the object is already active, so the screenshot check only runs on a real
        // activation.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);

            if (m_isFirstShow)
            {
                m_isFirstShow = false;
                EventRouter.Global.RouteEvent(F1EventCode.TakePlayerCarScreenshot);
            }
        }
    }

    private void ToggleShowroomByScreen (ScreenNames screen, bool hasTransitioned)
    {
        // IsEnabled is set true in Awake; when it is false, every transition is ignored.
        if(!IsEnabled)
        {
            return;
        }
        if(screen == ScreenNames.HomeScreen)
        {
            // Home is set up only on the will-transition call, and not again if it is already
            // home.
            if(m_screenState != ScreenState.Home && !hasTransitioned)
            {
                EnableHomescreenShowroom();
            }
        }
        else if(screen == ScreenNames.CarCustomisationScreen)
        {
            if(m_screenState != ScreenState.Liveries)
            {
                if( hasTransitioned )
                {
                    EnableLiveriesScreenShowroom();
                }
            }
        }
        else
        {
            // Other screens tear down only after their transition completes, saving the home
            // playhead first.
            if( hasTransitioned )
            {
                m_homeScreenAnimTime = m_homeScreenCamerasDirector.time;

                gameObject.SetActive(false);
                m_screenState = ScreenState.Other;
            }
        }
        // Runs in addition to the branch above, since the race screen is one of the other screens,
        // and replaces the saved playhead with the timeline's initial time.
        if(screen == ScreenNames.RaceScreen)
        {
            m_homeScreenAnimTime = m_homeScreenCamerasDirector.initialTime;
            m_homeScreenCamerasDirector.time = m_homeScreenAnimTime;
        }
    }

    private void EnableHomescreenShowroom ()
    {
        m_homeScreenCameras.SetActive (true);
        m_cardScreenCameras.SetActive (false);
        m_liveriesScreenCameras.SetActive(false);
        m_fadeToBlack.SetActive (true);
        // Lens effects need both the flag and a quality level above index 0.
        m_lensEffectsHomeScreen.SetActive (m_enableLensEffects && QualitySettings.GetQualityLevel() > 0);
        m_lensEffectCardScreen.SetActive (false);
        Enable ();

        // Restores the saved playhead before playing.
        m_homeScreenCamerasDirector.time = m_homeScreenAnimTime;
        m_homeScreenCamerasDirector.Play ();

        m_screenState = ScreenState.Home;
    }

    private void EnableCardScreenShowroom ()
    {
        m_homeScreenCameras.SetActive (false);
        m_cardScreenCameras.SetActive (true);
        m_liveriesScreenCameras.SetActive(false);
        m_fadeToBlack.SetActive (false);
        m_lensEffectsHomeScreen.SetActive (false);
        m_lensEffectCardScreen.SetActive (m_enableLensEffects && QualitySettings.GetQualityLevel() > 0);
        m_homeScreenAnimTime = m_homeScreenCamerasDirector.time;

        Enable ();

        m_screenState = ScreenState.Cards;
    }

    private void EnableLiveriesScreenShowroom ()
    {
        m_homeScreenCameras.SetActive (false);
        m_cardScreenCameras.SetActive (false);
        m_liveriesScreenCameras.SetActive (true);
        m_fadeToBlack.SetActive (false);
        m_lensEffectsHomeScreen.SetActive (false);
        m_lensEffectCardScreen.SetActive (false);
        m_homeScreenAnimTime = m_homeScreenCamerasDirector.time;

        Enable ();

        m_screenState = ScreenState.Liveries;
    }

}
