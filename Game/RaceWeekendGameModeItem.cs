/*
 * Sets up the race weekend widget once, in Start. It hides the widget when Game.RaceWeekend is
 * null or not visible. Otherwise it shows the not-started block or the round blocks, based on
 * IsStarted, IsQualifyingRound and CurrentRound. The start countdown always gets StartDate. The
 * end countdown gets a target only once the weekend has started, since CurrentRoundData is read
 * only then. Start runs once per object, so this code does not update these blocks later.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaceWeekendGameModeItem : MonoBehaviour
{
    [SerializeField] private ZalnoviaText m_roundName = null;

    [SerializeField, Header("Race Weekend Hadn't Started")] private GameObject m_notStartedYet = null;
    [SerializeField] private CountdownTimer m_startCountdown = null;

    [SerializeField, Header("Race Weekend Started")] private GameObject m_roundQualifying = null;
    [SerializeField] private GameObject m_roundOpening = null;
    [SerializeField] private GameObject m_roundAllOut = null;
    [SerializeField] private GameObject m_roundEndCountdownParent = null;
    [SerializeField] private CountdownTimer m_endCountdown = null;

    [SerializeField, Header("Race Weekend Qualifying")] private UIRaceWeekendQualifyingRounds m_qualifyingRounds = null;

    private void Start()
    {
        RaceWeekendData raceWeekend = Game.RaceWeekend;

        // Hide the widget if there is no race weekend or it is not visible.
        if (raceWeekend == null || !raceWeekend.IsVisible)
        {
            gameObject.SetActive(false);
            return;
        }
        
        bool started = raceWeekend.IsStarted;
        ERaceWeekendRound currentRound = raceWeekend.CurrentRound;
        
        m_startCountdown.TargetDate = raceWeekend.StartDate;

        gameObject.SetActive(true);
        m_notStartedYet.SetActive(!started);
        // Qualifying is tested with IsQualifyingRound, not a CurrentRound value like the two rows
        // below. m_qualifyingRounds.Show runs whether or not the weekend has started.
        m_roundQualifying.SetActive(started && raceWeekend.IsQualifyingRound);
        m_roundOpening.SetActive(started && currentRound == ERaceWeekendRound.Opening);
        m_roundAllOut.SetActive(started && currentRound == ERaceWeekendRound.AllOut);

        m_qualifyingRounds.Show(raceWeekend);

        m_roundEndCountdownParent.SetActive(started);
        // Before the weekend starts there is no round, and the countdown's parent is hidden.
        if (started)
        {
            m_endCountdown.TargetDate = raceWeekend.CurrentRoundData.EndDate;
        }
    }
}
