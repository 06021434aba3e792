/*
 * Fills three standings rows during a race with the rank, abbreviated name, gap to the leader, pit
 * stop count and tyre state of the cars around the local player. The refresh override picks three
 * consecutive ranks, then writes each car's values into the same row index of the parallel label
 * arrays. It does nothing while no race mode is set.
 */
using UnityEngine;
using LocKeys = LocalisationKeys;

/// <summary>
/// Compact three-row standings centred on the local player's car.
/// </summary>
public class UILiveRankings : UpdateDuringRace
{
    [SerializeField] private ZalnoviaText[] m_positionLabel = null;
    [SerializeField] private ZalnoviaText[] m_nameLabel = null;
    [SerializeField] private UITyreIcon[] m_tyreIcons = null;
    [SerializeField] private ZalnoviaText[] m_timeLabel = null;
    [SerializeField] private ZalnoviaText[] m_stopsLabel = null;
    [SerializeField] private ZalnoviaImage[] m_rowbgd = null;
    /// <summary>
    /// Index 0 tints ordinary rows and index 1 tints the local player's row.
    /// </summary>
    [SerializeField] private Color[] m_colors = null;

    protected override void refresh()
    {
        if (Game.RaceMode == QuaroLia.RaceMode.None )
        {
            return;
        }

        var playerCar = Game.Race.Cars.GetLocalPlayerCar(RaceManager.SelectedDriver);
        var leaderCar = Game.Race.Cars.GetCarAtRaceRank(1);
        // numCars is one less than the car count and is used as the last rank.
        int numCars = Game.Race.Cars.NumCars - 1;
                    
        int[] displayRanks;

        // The leader sees ranks 1-3 and the last car sees the final three; anyone else sees the
        // cars directly ahead and behind.
        if (playerCar.RaceRank == 1)
        {
            displayRanks = new[] { 1, 2, 3 };
        }
        else if (playerCar.RaceRank == numCars)
        {
            // For example, with 20 cars numCars is 19, so a player at rank 19 sees ranks 17, 18
            // and 19.
            displayRanks = new[] { numCars - 2, numCars - 1, numCars };                        
        }
        else
        {
            displayRanks = new[] { playerCar.RaceRank - 1, playerCar.RaceRank, playerCar.RaceRank + 1 };
        }
                    
        // Every label, icon and background array must hold at least three entries, one per
        // displayed row.
        for (int i = 0; i < 3; ++i)
        {
            m_positionLabel[i].text = displayRanks[i].ToString();
            var ccar = Game.Race.Cars.GetCarAtRaceRank(displayRanks[i]);
            if (ccar != null)
            {
                m_nameLabel[i].text = ccar.DriverNameAbbreviated;
                m_rowbgd[i].color = ccar.CarIndex == playerCar.CarIndex ? m_colors[1] : m_colors[0];

                // race hasn't started yet...
                if (ccar.CurrentLap > 0 || ccar.CurrentSectorInLap > 0)
                {
                    float gap = ccar.GetGap(leaderCar);
                    // A gap of 1.5 seconds becomes "+1.500"; the checks below can replace it, with
                    // a retirement taking precedence over the pit lane and the leader label.
                    string time = "+" + gap.ToString("0.000");

                    if (ccar.Retired)
                    {
                        time = "RET";
                    }
                    else if (ccar.InPitLane && Game.RaceMode == QuaroLia.RaceMode.Race)
                    {
                        // PIT is shown only in the Race mode, so in other modes a car in the pit
                        // lane keeps its gap text.
                        time = "PIT";
                    }
                    else if (leaderCar == null || ccar.CarIndex == leaderCar.CarIndex)
                    {
                        time = Game.Localise(LocKeys.HUD_DRIVER_LEADER);
                    }

                    m_timeLabel[i].text = time;
                    m_stopsLabel[i].text = ccar.NumPitStops.ToString();
                    m_tyreIcons[i].TyreType = ccar.CurrentTyres;
                    m_tyreIcons[i].TyreWear = ccar.TyreCondition;
                }
            }
        }
    }
}
