using UnityEngine;

/// <summary>
/// Start-light countdown: lights come on in pairs as the count falls, with a beep and haptic on
/// each step.
/// </summary>
public class UICountdownScreen : ZalnoviaScreenBase
{
    [SerializeField]
    private ZalnoviaImage[] lights;
    const int kLights = 5;

    // If we receive a countdown event that we just recieved then we might for some reason have
    // restarted the countdown if we returned from the pause menu. Can't figure out the reason for it,
    // but we can at least avoid spamming the beeping sound.
    private int m_lastCountdownReceived = -1;

    //--------------------------------------------------
    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        // Force no popups if we are transitiong into the screen (we really don't want a browser popup coming up)
        Game.ScreenManager.CloseAllPopups();

        // Reset here so the first countdown number after entry is never skipped as a repeat.
        m_lastCountdownReceived = -1;

        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].color = Color.white;
            lights[i].gameObject.SetActive(false);
        }

        Game.Race.OnRaceCountDown += OnRaceCountDown;
        Game.Race.OnRaceStarted += OnRaceStarted;

        Game.Race.TrackData.UnloadQualifying();
    }

    //--------------------------------------------------
    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        // The race may already be gone when the screen closes, so handlers are only removed if it
        // exists.
        if (Game.Race != null)
        {
            Game.Race.OnRaceCountDown -= OnRaceCountDown;
            Game.Race.OnRaceStarted -= OnRaceStarted;
        }
    }

    //--------------------------------------------------
    private void OnRaceCountDown(int countdownNumber)
    {
        // Avoid spamming this event. 
        if (m_lastCountdownReceived == countdownNumber)
        {
            return;
        }
        m_lastCountdownReceived = countdownNumber;


        // Numbers below 5 beep and vibrate; higher numbers are silent.
        if (countdownNumber < kLights)
        {
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.RaceCountdownBeep);
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.HapticFeedback, HapticFeedbackType.ImpactLight);
        }

        if (countdownNumber == 1)
        {
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.Race_Car_StartLine);
        }

        for (int i = 0; i < lights.Length; i += 2)
        {
            // With countdownNumber 3, 2 pairs are lit, so lights 0 to 3 show; count 0 or lower
            // lights all 5 pairs.
            int numLightsToTurnOn = Mathf.Max(kLights - countdownNumber, 0);
            // The lights array is read in pairs, so it needs an even length of at least 10 to show
            // all five pairs.
            if (numLightsToTurnOn * 2 > i)
            {
                lights[i].gameObject.SetActive(true);
                lights[i+1].gameObject.SetActive(true);
            }
        }
    }

    //--------------------------------------------------
    private void OnRaceStarted()
    {
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.HapticFeedback, HapticFeedbackType.ImpactMedium);
    }
}
