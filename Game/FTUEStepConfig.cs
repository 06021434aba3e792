/*
 * Serializable per-step FTUE data, edited in the inspector. Steps link to their next and resume
 * steps through string Ids wrapped in FTUEStepConfigId. A caller polls IsReadyToShow and
 * ShouldPauseRace with an elapsed timer, then calls Show, which opens the configured UI and drives
 * the FakeServer race mode, the server flag and analytics. Hide shows the configured HUD widget
 * and closes any overlay or popup this step opens. Most checks read global state through Game,
 * ScreenManager and GestureController.
 */
using UI.Screens;
using UnityEngine;

/// <summary>
/// Wraps a step Id string so it can be serialized as its own field; an empty Value matches no step
/// in the FTUEConfiguration lookup methods.
/// </summary>
[System.Serializable]
public class FTUEStepConfigId
{
    public string Value = string.Empty;
}

[System.Serializable]
public class FTUEStepConfig
{
    /// <summary>
    /// Key used by FTUEConfiguration's step lookups, which return the first step with a matching
    /// Id.
    /// </summary>
    [SerializeField] private string m_id = string.Empty;

    [Tooltip("If quit during this step, which step should it fall back to when restarting")]
    [SerializeField] private FTUEStepConfigId m_resumeStep;
    [Tooltip("Which step to continue to")]
    [SerializeField] private FTUEStepConfigId m_nextStep;

    [Tooltip("Automatically open a screen when this step is reached")]
    [SerializeField] private ScreenNamesClass m_openScreen;
    [Tooltip("Automatically show an overlay when this step is reached")]
    [SerializeField] private OverlayNamesClass m_openOverlay;
    [Tooltip("Automatically open a popup when this step is reached")]
    [SerializeField] private PopupNamesClass m_openPopup;

    [Tooltip("Wait for this screen to be visible to show this step")]
    [SerializeField] private ScreenNamesClass m_shownOnScreen;
    [Tooltip("Wait for this overlay to be visible to show this step")]
    [SerializeField] private OverlayNamesClass m_shownOnOverlay;
    [Tooltip("Wait for this popup to be visible to show this step")]
    [SerializeField] private PopupNamesClass m_shownOnPopup;

    [SerializeField]
    private bool m_shouldControlAudio;

    [Tooltip("Delay in seconds before showing this step")]
    [SerializeField] private float m_delay;
    [Tooltip("Should the race pause when this step is shown")]
    [SerializeField] private bool m_pauseRace;
    [SerializeField]
    [Tooltip("What event, when fired, unblocks this step")]
    MultiplayerEventCode m_unblockEvent = MultiplayerEventCode.None;
    [SerializeField]
    [Tooltip("If true, the FTUE will not auto-advance once last text is tapped")]
    private bool m_userHasActionToPerform;

    [SerializeField]
    [Tooltip("Block input to everything except this part of the screen")]
    private string m_inputBlockerUITag;
    [SerializeField]
    [Tooltip("Block input to the entire screen")]
    private bool m_blockEntireScreen;

    [SerializeField]
    [Tooltip("If we want to darken around a bit of UI _without_ blocking")]
    private string m_nonBlockerDarkenUITag;

    [SerializeField]
    [Tooltip("Should the input blocker also darken the screen?")]
    private bool m_darkenInputBlocker;

    [SerializeField]
    [Tooltip("Which (if any) UI indicator graphics to use")]
    private EFTUEGestureType m_uiGesture;

    [Tooltip("How (if at all) show the FTUE character")]
    [SerializeField]
    private EFTUECharacterType m_uiCharacter;

    [Tooltip("Which (if any) local flag to set - for special behaviours")]
    [SerializeField]
    private EFTUELocalFlag m_localFTUEFlag;

    [Tooltip("Which HUD widget to show at this point (only applies to practice race)")]
    [SerializeField]
    private UIRaceScreen.EWidgetType m_hudWidgetToShow;

    [SerializeField]
    [Range(0, 1)]
    [Tooltip("If quit during this step, which step should it fall back to when restarting")]
    private float m_textViewportY = 0.5f;

    [SerializeField]
    private bool m_keepBlockerFadedIn;

    [Tooltip("Texts to show in the main FTUE text box")]
    [SerializeField]
    private LocalisationKeysClass[] m_texts;

    [Tooltip("Should this step set a server flag to save progression")]
    [SerializeField]
    private bool m_setServerFlag;

    [Tooltip("Name of the server flag to set - this should be setup on the server side first!")]
    [SerializeField]
    private string m_serverFlagName;

    [Tooltip("The state of the above server flag")]
    [SerializeField]
    private EFTUEFlagState m_serverFlagState;

    [Tooltip("The Analytics event name to report")]
    [SerializeField]
    private string m_analyticsEvent;

    [Tooltip("The Analytics step index to report")]
    [SerializeField]
    private int m_analyticsIndex;

    [SerializeField]
    private bool m_textFirst;

    [SerializeField]
    private int m_textFirstDelay;

    [SerializeField]
    private bool m_actionFirst;

    [SerializeField]
    private int m_actionFirstDelay;

    public string Id { get { return m_id; } }
    public string NextStepId { get { return m_nextStep.Value; } }
    public string ResumeStepId { get { return m_resumeStep.Value; } }
    public bool PauseRace { get { return m_pauseRace; } }
    public float Delay { get { return m_delay; } }
    public bool TextFirst { get { return m_textFirst; } }
    public int TextFirstDelay { get { return m_textFirstDelay; } }
    public bool ActionFirst { get { return m_actionFirst; } }
    public int ActionFirstDelay { get { return m_actionFirstDelay; } }
    public bool ShouldControlAudio { get { return m_shouldControlAudio; } }
    public bool UserHasActionToPerform { get { return m_userHasActionToPerform; } }
    public MultiplayerEventCode UnblockEvent { get { return m_unblockEvent; } }
    public string InputBlockerUITag { get { return m_inputBlockerUITag; } }
    public bool BlockEntireScreen { get { return m_blockEntireScreen; } }
    public string NonBlockerUITagDarken { get { return m_nonBlockerDarkenUITag; } }
    public bool InputBlockerDarken { get { return m_darkenInputBlocker; } }
    public EFTUEGestureType UIGesture { get { return m_uiGesture; } }
    public EFTUELocalFlag LocalFlag { get { return m_localFTUEFlag; } }
    public EFTUECharacterType CharacterType { get { return m_uiCharacter; } }
    public LocalisationKeysClass[] Texts { get { return m_texts; } }
    /// <summary>
    /// X is fixed at 0.5, so only the vertical position is configurable.
    /// </summary>
    public Vector2 UIAnchor { get { return new Vector2(0.5f, m_textViewportY); } }
    public bool KeepBlockerFadedIn { get { return m_keepBlockerFadedIn; } }

    public ScreenNamesClass ScreenToShow { get { return m_openScreen; } }
    public OverlayNamesClass OverlayToShow { get { return m_openOverlay; } }
    public PopupNamesClass PopupToShow { get { return m_openPopup; } }

    public ScreenNamesClass ScreenToShowOn { get { return m_shownOnScreen; } }
    public OverlayNamesClass OverlayToShowOn { get { return m_shownOnOverlay; } }
    public PopupNamesClass PopupToShowOn { get { return m_shownOnPopup; } }

    /// <summary>
    /// With PauseRace true and Delay 2, a timer of 1.5 gives false and a timer of 2 gives true.
    /// WaitForTyreWear overrides both settings, and the result then depends only on tyre wear.
    /// </summary>
    public bool ShouldPauseRace(float timer = 0)
    {
        var output = (PauseRace && timer >= Delay);

        if (LocalFlag == EFTUELocalFlag.WaitForTyreWear)
        {
            output = IsTyreWornOut();
        }

        return output;
    }

    /// <summary>
    /// Each gate applies only when it is configured; None values and other flags skip their check.
    /// The delay, the parent UI and the local flag must all pass together.
    /// </summary>
    public bool IsReadyToShow(float timer = 0)
    {
        var output = true;

        // Delay
        if (output && timer < Delay)
        {
            output = false;
        }

        // Parent screen / overlay / popup
        if (output && ScreenToShowOn.Value != ScreenNames.None)
        {
            // A missing screen manager or current screen makes this comparison fail. Every
            // parent-UI check also waits until GestureController is no longer waiting for screens.
            output = output && Game.ScreenManager?.CurrentScreen?.ScreenName == ScreenToShowOn.Value && GestureController.WaitingForScreens == false;
        }

        if (output && OverlayToShowOn.Value != OverlayNames.None)
        {
            output = output && Game.ScreenManager.IsOverlayOpen(OverlayToShowOn.Value) && GestureController.WaitingForScreens == false;
        }

        if (output && PopupToShowOn.Value != PopupNames.None)
        {
            output = output && Game.ScreenManager.IsPopupOpen(PopupToShowOn.Value) && GestureController.WaitingForScreens == false;
        }

        // Local flags
        if (LocalFlag == EFTUELocalFlag.WaitForTyreWear)
        {
            output = output && IsTyreWornOut();
        }
        else if (LocalFlag == EFTUELocalFlag.Matchmaking)
        {
            output = output && UIMatchmakingScreen.FoundMatch;
        }
        else if (LocalFlag == EFTUELocalFlag.WorldMapAnimationComplete)
        {
            output = output && UITrackLoadingScreen.DidFinishAnimation;
        }

        return output;
    }

    /// <summary>
    /// Returns true outside a race, so the tyre step is not blocked there. A missing local car
    /// gives false. For example, with a trigger of 0.5, a condition of 0.45 returns true.
    /// </summary>
    private bool IsTyreWornOut()
    {
        if (Game.Race != null)
        {
            ClientCar car = Game.Race.Cars.GetLocalPlayerCar(0);
            return car != null && car.TyreCondition <= Game.FTUE.TyreConditionPitStopTrigger;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Each screen, overlay or popup opens only if it is not already current or open, so calling
    /// this again does not reopen them.
    /// </summary>
    public void Show()
    {
        // Open parent screen / overlay / popup
        if (ScreenToShow.Value != ScreenNames.None && Game.ScreenManager.CurrentScreen.Source != ScreenToShow.Value)
        {
            ZalnoviaScreenManager.GoToScreen(ScreenToShow.Value);
        }
        if (OverlayToShow.Value != OverlayNames.None && !Game.ScreenManager.IsOverlayOpen(OverlayToShow.Value))
        {
            ZalnoviaScreenManager.OpenOverlay(OverlayToShow.Value);
        }
        if (PopupToShow.Value != PopupNames.None && !Game.ScreenManager.IsPopupOpen(PopupToShow.Value))
        {
            ZalnoviaScreenManager.OpenPopup(PopupToShow.Value);
        }

        if (Game.Race != null)
        {
            // RaceSetup holds the race in countdown at speed 0. RaceStarted sets the mode to None
            // and then Countdown, shows the countdown overlay, resumes the cameras and restores
            // speed 1.
            if (LocalFlag == EFTUELocalFlag.RaceSetup)
            {
                FakeServer.Race.ChangeMode(QuaroLia.RaceMode.Countdown);
                FakeServer.Race.SetSpeed(0);
            }
            else if (LocalFlag == EFTUELocalFlag.RaceStarted)
            {
                FakeServer.Race.ChangeMode(QuaroLia.RaceMode.None);
                FakeServer.Race.ChangeMode(QuaroLia.RaceMode.Countdown);
                ZalnoviaScreenManager.OpenOverlay(OverlayNames.CountdownOverlay);
                Game.Race.Track.CameraController.FTUEResumeCameras();
                FakeServer.Race.SetSpeed(1f);
            }
        }

        if (m_setServerFlag)
        {
            BackendAPI.SetFTUERaceFlag(m_serverFlagName, m_serverFlagState);
        }

        // Analytics are reported only when an event name is set.
        if (!string.IsNullOrEmpty(m_analyticsEvent))
        {
            ZalnoviaSingleton<AnalyticsCollector>.Get.FTUEStep(m_analyticsIndex, m_analyticsEvent);
        }
    }

    /// <summary>
    /// Sends the toggle with true, so this only shows the widget; NONE sends nothing.
    /// </summary>
    public void ShowHUDWidget()
    {
        if (m_hudWidgetToShow != UIRaceScreen.EWidgetType.NONE)
        {
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.ToggleHUDWidget, m_hudWidgetToShow, true);
        }
    }

    /// <summary>
    /// Shows the widget first. Only the overlay and popup are closed, and a screen switch made by
    /// Show stays in place.
    /// </summary>
    public void Hide()
    {
        ShowHUDWidget();

        // Close parent screen / overlay / popup if required
        if (OverlayToShow.Value != OverlayNames.None)
        {
            ZalnoviaScreenManager.CloseOverlay(OverlayToShow.Value);
        }
        if (PopupToShow.Value != PopupNames.None)
        {
            ZalnoviaScreenManager.ClosePopup(PopupToShow.Value);
        }
    }
}
