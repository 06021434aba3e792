using UnityEngine;

/// <summary>
/// The three qualifying rounds of a race weekend, each marked as over, running or to come.
/// </summary>
public class UIRaceWeekendQualifyingRounds : MonoBehaviour
{
    // Qualifying 1, 2 and 3, in order.
    [SerializeField] private Animator[] m_rounds = null;

    public void Show(RaceWeekendData raceWeekend)
    {
        var currentRound = raceWeekend.CurrentRound;
        var now = Game.ServerTime;

        for (int i = 0; i < m_rounds.Length; i++)
        {
            var round = ERaceWeekendRound.Qualifying1 + i;
            var roundData = raceWeekend.GetRound(round);

            m_rounds[i].SetBool("IsCurrent", currentRound == round && raceWeekend.IsStarted);
            m_rounds[i].SetBool("IsOver", roundData != null && now >= roundData.EndDate);
        }
    }
}
