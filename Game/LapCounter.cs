using TMPro;
using UnityEngine;

/// <summary>
/// Shows the lap counter during a race telling the user what lap they're currently on and how many lap in total
/// </summary>
public class LapCounter : UpdateDuringRace
{
    [SerializeField] private ZalnoviaTextPro labelCurrent;
    [SerializeField] private ZalnoviaTextPro labelTotal;

    private int m_previousLapCount;
    private int m_previousCurrentLap;

    /// <summary>
    /// Labels are only rewritten when the lap count or the highest lap changes, so the text is not
    /// rebuilt every frame.
    /// </summary>
    protected override void refresh()
    {
        int totalLaps = Game.Race.LapCount;
        int currentLap = Game.Race.HighestLap;

        if (totalLaps != this.m_previousLapCount ||
            currentLap != this.m_previousCurrentLap)
        {
            this.m_previousLapCount = totalLaps;
            this.m_previousCurrentLap = currentLap;
            // Clamped so the label reads 1 before the first lap begins and never shows more than
            // the total; with 5 laps, a highest lap of 0 shows "1" and 6 shows "5".
            labelCurrent.text = Mathf.Clamp(currentLap, 1, totalLaps).ToString();
            labelTotal.text = totalLaps.ToString();
        }
    }
}
