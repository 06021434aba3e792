/*
 * Drives the in-race HUD for the player's two local cars. Transition in sets every widget on or
 * off depending on the practice-race tutorial, hooks race start and finish, subscribes to
 * feedback, pit and widget-toggle events, and enables the race manager. Transition out hides the
 * widgets and unhooks the race events. While the race mode is AI_PRACTICE or REAL, Update hides
 * retired drivers' controls, feeds animator flags and stops the leaderboard, the pit panels and
 * driver feedback from showing at once.
 */
using System;
using UnityEngine;

public class UIRaceScreen : ZalnoviaScreenBase
{
    [SerializeField]
    private GameObject[] m_objectsToTurnOn;

    [SerializeField]
    private ZalnoviaAnimatedUI m_raceStateAnimator;
    [SerializeField]
    private GameObject m_waitingForRival;

    [Header("Widgets")]
    [SerializeField]
    private ZalnoviaAnimatedUI m_speedControlsWidget;
    [SerializeField]
    private ZalnoviaAnimatedUI m_driversWidget;
    [SerializeField]
    private ZalnoviaAnimatedUI m_pitControlsWidget;
    [SerializeField]
    private ZalnoviaAnimatedUI m_driversFeedbackWidget;

    [Header("Driver 1 UI")]
    [SerializeField]
    private UIDriverFeedback m_driver1Feedback;
    [SerializeField]
    private UIPitControls m_driver1PitControls;
    [SerializeField]
    private UIDrivingStyleControls m_driver1EngineMode;
    [SerializeField]
    private ZalnoviaButton m_driver1PitStopButton;
    [SerializeField]
    private UIRaceBoost m_driver1Boost;

    [Header("Driver 2 UI")]
    [SerializeField]
    private UIDriverFeedback m_driver2Feedback;
    [SerializeField]
    private UIPitControls m_driver2PitControls;
    [SerializeField]
    private UIDrivingStyleControls m_driver2EngineMode;
    [SerializeField]
    private ZalnoviaButton m_driver2PitStopButton;
    [SerializeField]
    private UIRaceBoost m_driver2Boost;

    public const float kWidgetRefreshDate  = 0.5f;

    /// <summary>
    /// ToggleAllWidgets walks every value of this enum, including NONE and LeaderboardButton, which
    /// ToggleWidget ignores.
    /// </summary>
    public enum EWidgetType
    {
        NONE = 0,
        Commentary,
        WeatherWidget,
        SpeedControls,
        DriversWidgets,
        PitControls,
        DriversFeedback,
        LeaderboardButton,
        GeneralRaceControls,
        DriverIndicators
    }

    protected override void Awake()
    {
        base.Awake();

        // Turn on any game objects that were disabled in the editor
        foreach(GameObject obj in m_objectsToTurnOn)
        {
            obj.SetActive(true);
        }
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        // Widgets stay hidden during the tutorial practice race, and the same toggle is repeated
        // once transition in has finished.
        ToggleAllWidgets(!Game.FTUE.IsFTUEInPracticeRace);

        // These handlers are added on every transition in and removed in OnWillTransitionOut. The
        // two must stay paired, or handlers pile up on the race.
        Game.Race.OnRaceStarted += OnRaceStarted;
        Game.Race.OnRaceFinished += OnRaceFinished;

        SubscribeToEvent(OnReceivedDriverFeedback, MultiplayerEventCode.ShowDriverFeedback);
        SubscribeToEvent(OnHideDriverFeedback, MultiplayerEventCode.EndDriverFeedback);

        SubscribeToEvent(OnGotPitMessage, F1EventCode.OpenPitOptions);

        SubscribeToEvent(OnToggleWidgetEvent, ZalnoviaUIEventCode.ToggleHUDWidget);

        // Retired drivers lose their controls before the first frame, and both pit panels start
        // hidden.
        UpdateDriverControls();

        m_driver1PitControls.Hide(true);
        m_driver2PitControls.Hide(true);

        Game.ScreenManager.CloseAllPopups();

        if(m_waitingForRival != null)
        {
            m_waitingForRival.SetActive(false);
        }

        RaceManager.Instance.gameObject.SetActive(true);
    }

    public override void OnHasTransitionedIn()
    {
        base.OnHasTransitionedIn();

        // Stops the device screen from dimming for as long as the race runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        ToggleAllWidgets(!Game.FTUE.IsFTUEInPracticeRace);

        if (!Game.FTUE.IsFTUEInPracticeRace &&  Game.RaceMode != QuaroLia.RaceMode.AI_PRACTICE) // we don't need this overlay for practice modes
        {
            ZalnoviaScreenManager.OpenOverlay(OverlayNames.CountdownOverlay);
        }
    }

    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        Game.ScreenManager.CloseAllPopups();

        ToggleAllWidgets(false);

        m_driver1Feedback.EndFeedback();
        m_driver2Feedback.EndFeedback();

        // Game.Race may already be gone at this point, hence the null check before unhooking.
        if (Game.Race != null)
        {
            Game.Race.OnRaceStarted -= OnRaceStarted;
            Game.Race.OnRaceFinished -= OnRaceFinished;
        }
    }

    private void OnGotPitMessage(Enum enumvalue, object parameter)
    {
        // The payload is a boxed driver index; any other payload makes the cast throw.
        int driver = (int)parameter;
        OpenStrategyMenu(driver);
    }

    public override void OnBackButton()
    {
        base.OnBackButton();

        ZalnoviaScreenManager.OpenPopup(PopupNames.RaceForfeitPopup);
    }

    void Update()
    {
        if (Game.RaceMode != QuaroLia.RaceMode.AI_PRACTICE && Game.RaceMode != QuaroLia.RaceMode.REAL)
        {
            // only reason for updating this screen... is the race real/fake
            return;
        }

        UpdateDriverControls();

        bool isPractice = Game.FTUE.IsFTUEInPracticeRace;
        bool isLeaderboardOpen = Game.ScreenManager.IsPopupOpen(PopupNames.RankingPopup);
        
        // Index 0 is the left car and index 1 the right one, matching the driver 1 and driver 2
        // widgets.
        var leftDriver = Game.Race.Cars.GetLocalPlayerCar(0);
        var rightDriver = Game.Race.Cars.GetLocalPlayerCar(1);

        // In the tutorial practice race, the leaderboard, feedback and pit flags are forced false,
        // so those states never reach the animator.
        m_raceStateAnimator.SetBool("IsLeadboardOpen", !isPractice && isLeaderboardOpen);
        m_raceStateAnimator.SetBool("IsRaceOver", Game.RaceMode == QuaroLia.RaceMode.RACE_FINISHED);

        m_raceStateAnimator.SetBool("LeftDriverFeedback", !isPractice && m_driver1Feedback.IsVisible);
        m_raceStateAnimator.SetBool("LeftDriverPitControlsOpen", !isPractice && m_driver1PitControls.IsVisible);
        m_raceStateAnimator.SetBool("LeftDriverFinishedRace", leftDriver.FinishedRace);

        m_raceStateAnimator.SetBool("RightDriverFeedback", !isPractice && m_driver2Feedback.IsVisible);
        m_raceStateAnimator.SetBool("RightDriverPitControlsOpen", !isPractice && m_driver2PitControls.IsVisible);
        m_raceStateAnimator.SetBool("RightDriverFinishedRace", rightDriver.FinishedRace);

        // The leaderboard takes priority: an open ranking popup closes any visible pit panel.
        if (isLeaderboardOpen)
        {
            if (m_driver1PitControls.IsVisible)
            {
                m_driver1PitControls.Hide(false);
            }

            if(m_driver2PitControls.IsVisible)
            {
                m_driver2PitControls.Hide(false);
            }
        }

        // Feedback bubbles hide while the leaderboard or either pit panel is up. Otherwise a
        // driver with a pending line is shown only while the other driver's feedback is not
        // visible, and driver 1 is checked first.
        if (isLeaderboardOpen || m_driver1PitControls.IsVisible || m_driver2PitControls.IsVisible)
        {
            if (m_driver1Feedback.IsVisible)
            {
                m_driver1Feedback.Hide();
            }

            if (m_driver2Feedback.IsVisible)
            {
                m_driver2Feedback.Hide();
            }
        }
        else
        {
            if (m_driver1Feedback.HasLine && !m_driver2Feedback.IsVisible)
            {
                m_driver1Feedback.Show();
            }

            if (m_driver2Feedback.HasLine && !m_driver1Feedback.IsVisible)
            {
                m_driver2Feedback.Show();
            }
        }

        // We do not want to show driver indicator if leaderboard is open
        ToggleWidget(EWidgetType.DriverIndicators, !isLeaderboardOpen);

        if (m_waitingForRival == null)
            return;

        // Shown outside the tutorial when both cars are done, meaning finished or crashed, but not
        // both crashed. For example, left finished and right crashed shows it; both crashed hides
        // it; either car still racing hides it.
        m_waitingForRival.SetActive(
            (leftDriver.FinishedRace || leftDriver.Crashed) && (rightDriver.FinishedRace || rightDriver.Crashed) && (!leftDriver.Crashed || !rightDriver.Crashed) && !Game.FTUE.IsFtueRunning
            );
    }

    private void UpdateDriverControls()
    { 
        // Called from OnWillTransitionIn and from every Update, and the null guard covers a race
        // that no longer exists.
        if (Game.Race == null)
        {
            return;
        }

        ClientCar driver1 = Game.Race.Cars.GetLocalPlayerCar(0);
        ClientCar driver2 = Game.Race.Cars.GetLocalPlayerCar(1);

        // A retired car's feedback, pit panel, engine mode control and pit button are all
        // deactivated. They come back on any frame where Retired reads false.
        bool driver1Retired = driver1.Retired;
        bool driver2Retired = driver2.Retired;

        m_driver1Feedback.gameObject.SetActive(!driver1Retired);
        m_driver1PitControls.gameObject.SetActive(!driver1Retired);
        m_driver1EngineMode.gameObject.SetActive(!driver1Retired);
        m_driver1PitStopButton.gameObject.SetActive(!driver1Retired);

        m_driver2Feedback.gameObject.SetActive(!driver2Retired);
        m_driver2PitControls.gameObject.SetActive(!driver2Retired);
        m_driver2EngineMode.gameObject.SetActive(!driver2Retired);
        m_driver2PitStopButton.gameObject.SetActive(!driver2Retired);
    }

    private void OnToggleWidgetEvent(Enum enumvalue, object parameter)
    {
        // The payload must be an object array holding an EWidgetType and then a bool, or the casts
        // throw.
        object[] parameters = (object[])parameter;
        EWidgetType widget = (EWidgetType)parameters[0];
        bool newState = (bool)parameters[1];

        ToggleWidget(widget, newState);
    }

    private void ToggleAllWidgets(bool isOn)
    {
        EWidgetType[] widgetTypes = (EWidgetType[])Enum.GetValues(typeof(EWidgetType));
        foreach (EWidgetType widgetType in widgetTypes)
        {
            ToggleWidget(widgetType, isOn);
        }
    }

    /// <summary>
    /// DriverIndicators and GeneralRaceControls both drive the driver-indicator overlay, so turning
    /// one off closes it for the other. Update also sets DriverIndicators every frame from the
    /// leaderboard state.
    /// </summary>
    private void ToggleWidget(EWidgetType widgetType, bool isOn)
    {
        switch(widgetType)
        {
            case EWidgetType.SpeedControls:
                m_speedControlsWidget.SetBool("Visible", isOn);
                break;

            case EWidgetType.DriversWidgets:
                m_driversWidget.SetBool("Visible", isOn);
                m_driver1Boost.gameObject.SetActive(isOn);
                m_driver2Boost.gameObject.SetActive(isOn);
                break;

            case EWidgetType.PitControls:
                m_pitControlsWidget.SetBool("Visible", isOn);
                break;

            case EWidgetType.DriversFeedback:
                m_driversFeedbackWidget.SetBool("Visible", isOn);
                break;

            case EWidgetType.Commentary:
                ToggleOverlay(OverlayNames.RaceHUDCommentaryOverlay, isOn);
                ToggleOverlay(OverlayNames.RaceHUDSafetyCarOverlay, isOn);
                break;

            case EWidgetType.GeneralRaceControls:
                ToggleOverlay(OverlayNames.RaceHUDPlayerBarOverlay, isOn);
                ToggleOverlay(OverlayNames.RaceHUDDriverIndicatorsOverlay, isOn);
                break;

            case EWidgetType.WeatherWidget:
                ToggleOverlay(OverlayNames.RaceHUDWeatherOverlay, isOn);
                break;

            case EWidgetType.LeaderboardButton:
                break;

            case EWidgetType.DriverIndicators:
                ToggleOverlay(OverlayNames.RaceHUDDriverIndicatorsOverlay, isOn);
                break;

            default:
                break;

        }
    }

    /// <summary>
    /// Opens or closes only when the current state differs, so repeated calls never open an overlay
    /// twice, including the one shared by two widget types. None is ignored.
    /// </summary>
    private void ToggleOverlay(OverlayNames overlay, bool isOn)
    {
        if(overlay == OverlayNames.None)
        {
            return;
        }

        if(isOn)
        {
            if (!Game.ScreenManager.IsOverlayOpen(overlay))
            {
                ZalnoviaScreenManager.OpenOverlay(overlay);
            }
        }
        else
        {
            if (Game.ScreenManager.IsOverlayOpen(overlay))
            {
                ZalnoviaScreenManager.CloseOverlay(overlay);
            }
        }

    }

    private void OnRaceStarted()
    {
        // The countdown overlay opened on transition in is closed once the race actually starts.
        ZalnoviaScreenManager.CloseOverlay(OverlayNames.CountdownOverlay);
    }

    private void OnRaceFinished()
    {
        // The branches are checked in order. The tutorial practice race goes straight to winnings,
        // skipping the finished screen. A local fake race or a live session goes to the finished
        // screen. Anything else logs an error and raises a disconnect.
        var sessionInfo = Game.MatchMaking.GetSessionInfo();

        // mode for training.. fast forward bugfix
        if (Game.FTUE.IsFTUEInPracticeRace)
        {
            // all popups should be closed
            Game.ScreenManager.CloseAllPopups();
            GoToScreen(ScreenNames.RaceWinningsScreen);
        }
        else if(FakeServer.Race != null) // FAKE LOCAL SERVER - not training
        {
            Game.ScreenManager.CloseAllPopups();
            GoToScreen(ScreenNames.RaceFinishedScreen);
        }
        else if (sessionInfo != null)
        {
            GoToScreen(ScreenNames.RaceFinishedScreen);
            Game.ScreenManager.CloseAllPopups();
        }
        else
        {
            Debug.LogError("RaceFinished received while game is in unexpected state");
            EventRouter.Global.RouteEvent(MultiplayerEventCode.DisconnectedFromMatch);
        }
    }

    private void OnHideDriverFeedback(Enum enumvalue, object payload)
    {
        // The payload is a boxed driver index, and only 0 and 1 are acted on.
        int driver = (int)payload;
        if(driver == 0)
        {
            m_driver1Feedback.EndFeedback();
        }

        if(driver == 1)
        {
            m_driver2Feedback.EndFeedback();
        }
    }

    private void OnReceivedDriverFeedback(Enum enumvalue, object payload)
    {
        // The payload is an object array holding the feedback and then the driver index. Indices
        // other than 0 and 1 are ignored.
        object[] payloadList = (object[])payload;
        DriverFeedback feedback = (DriverFeedback)payloadList[0];
        int driver = (int)payloadList[1];

        if(driver == 0)
        {
            m_driver1Feedback.DisplayFeedback(feedback);
        }

        if(driver == 1)
        {
            m_driver2Feedback.DisplayFeedback(feedback);
        }
    }

    public void SelectDriver(int driver)
    {
        // Switching is refused while the tutorial disallows it or the chosen car has retired.
        // Otherwise the switch is routed as an event carrying the index.
        if (!Game.FTUE.CanSwitchDrivers)
        {
            return;
        }

        // choose default driver, vs which driver to toggle
        var info = Game.Race.Cars.GetLocalPlayerCar(driver);
        if (info.Retired)
        {
            return;
        }

        EventRouter.Global.RouteEvent(MultiplayerEventCode.SwitchDriver, driver);
    }

    public void OpenStrategyMenu(int driver)
    {
        // The pit panel opens even when SelectDriver refused the switch. Any index other than 0 is
        // treated as driver 2, and opening one panel hides the other.
        SelectDriver(driver);

        if (driver == 0)
        {
            m_driver1PitControls.Show();
            // close driver2 if it was opened
            if (m_driver2PitControls.IsVisible)
            {
                m_driver2PitControls.Hide();
            }
        }
        else
        {
            m_driver2PitControls.Show();
            // close driver1 if it was opened
            if (m_driver1PitControls.IsVisible)
            {
                m_driver1PitControls.Hide();
            }
        }
    }

    public void TogglePitOptions(int driver)
    {
        // Any index other than 0 toggles driver 2's panel.
        if (driver == 0)
        {
            m_driver1PitControls.Toggle();

        }
        else
        {
            m_driver2PitControls.Toggle();
        }

        // notify server the player opened the pitstop menu
        if (m_driver1PitControls.IsVisible || m_driver2PitControls.IsVisible)
        {
            // close leaderboard
            EventRouter.Global.RouteEvent(MultiplayerEventCode.OpenPitStopMenu, driver);
            // The event fires whenever either panel ends up visible, even if this toggle closed
            // one of them. The ranking popup is closed because Update hides the pit panels while
            // the leaderboard is open.
            if (Game.ScreenManager.IsPopupOpen(PopupNames.RankingPopup))
            {
                ZalnoviaScreenManager.ClosePopup(PopupNames.RankingPopup);
            }
        }
    }
}
