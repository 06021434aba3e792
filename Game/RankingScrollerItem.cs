/*
 * Fills one leaderboard row from the live race every frame and whenever the scroller gives the row
 * a new index. The index becomes a 1-based rank. The car at that rank comes from qualifying or
 * race order, depending on Game.RaceMode. Its name, points, gap, last lap, tyres and indicators
 * are written to the labels. Rows with no car show dashes and hide the profile picture, team icon
 * and indicators. The local player and the rival show a profile picture; other cars show a
 * team-coloured icon instead.
 */
using QuaroLia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Represents an entry on the qualifying and race leaderboards
/// </summary>
// ReSharper disable once CheckNamespace
public class RankingScrollerItem : ZalnoviaScrollerItem
{
    /// <summary>
    /// Supplies ProfilePic for the local player's row; m_rival supplies it for the rival's row.
    /// </summary>
    [SerializeField] private PlayerProfile m_player;
    [SerializeField] private PlayerProfile m_rival;
    [SerializeField] private ZalnoviaText m_driverName;
    [SerializeField] private ZalnoviaText m_points;
    [SerializeField] private ZalnoviaText m_gapTime;
    [SerializeField] private ZalnoviaText m_lastTime;
    [SerializeField] private ZalnoviaImage m_teamIcon;
    [SerializeField] private ZalnoviaImage m_profileImage;
    [SerializeField] private UITyreIcon m_tyreIcon;
    [SerializeField] private GameObject m_playerIndicator;
    [SerializeField] private GameObject m_rivalIndicator;

    /// <summary>
    /// Redrawing every frame lets gaps and lap times follow the race without any change event.
    /// </summary>
    private void Update()
    {
        refresh(Index);
    }

    protected override void OnIndexChanged(int index)
    {
        base.OnIndexChanged(index);
        refresh(index);
    }

    private void refresh(int index)
    {
        if(Game.Race == null)
        {
            return;
        }

        // Scroller indices start at 0 and ranks at 1, so index 0 shows rank 1 and index 9 shows
        // rank 10.
        int rank = index + 1;

        ClientCar car;
        if(Game.RaceMode == RaceMode.Qualifying)
        {
            car = Game.Race.Cars.GetCarAtQualifyingRank(rank);
        }
        else
        {
            car = Game.Race.Cars.GetCarAtRaceRank(rank);
        }

        // Default values for each field, to be changed, if necessary for that row.
        string rankStr = rank.ToString();
        string points = "-";
        string driverName = "-";
        string lastTime = "-";
        string gapTime = "-";

        // Every field is reset here because the same row object is refreshed for other indices.
        // Without the reset, a driver from an earlier rank would stay visible.
        if(null == car)
        {
            setText(m_driverName, driverName);
            setText(m_itemText, rankStr);
            setText(m_points, points);
            setText(m_gapTime, gapTime);
            setText(m_lastTime, lastTime);

            m_profileImage.transform.parent.gameObject.SetActive(false);

            m_tyreIcon.TyreType = ETyreType.None;

            m_playerIndicator.SetActive(false);
            m_rivalIndicator.SetActive(false);

            if(null != m_teamIcon)
            {
                m_teamIcon.gameObject.SetActive(false);
            }
            
            return;
        }

        if(car.IsLocalPlayer)
        {
            // For the local player the car's driver name is followed by the profile name in
            // brackets, e.g. "Driver (Name)".
            driverName = string.Format("{0} ({1})", car.DriverName, ZalnoviaSingleton<Game>.Get.PlayerProfile.name);
        }
        else
        {
            driverName = car.DriverName;
        }

        int raceScore = car.Score;
        points = string.Format("{0} PTS", raceScore);
        
        // Order matters: a retired car shows RET even when it is in the pit lane. PIT appears only
        // in race mode, so a car in the pit lane during qualifying falls through to a numeric gap.
        if(car.Retired)
        {
            gapTime = "RET";
        }
        else if(car.InPitLane && Game.RaceMode == RaceMode.Race)
        {
            gapTime = "PIT";
        }
        else
        {
            // This lookup uses rank, so it reads the same rank base as the client
            // lookup above.
            ServerCar serverCar = FakeServer.Race.Cars.GetCarAtRaceRank(rank);
            // Formatted to three decimals, so a gap of 1.23456 shows as "1.235".
            gapTime = serverCar.GapTime.ToString("0.000");
        }

        lastTime = car.LastLapTime.ToString("0.000");
        
        setText(m_driverName, driverName);
        setText(m_itemText, rankStr);
        setText(m_points, points);
        setText(m_gapTime, gapTime);
        setText(m_lastTime, lastTime);
        
        m_tyreIcon.TyreType = car.CurrentTyres;

        m_playerIndicator.SetActive(car.IsLocalPlayer);
        m_rivalIndicator.SetActive(car.IsRival);
        
        if(car.IsPlayerOrRival)
        {
            if(null != m_teamIcon)
            {
                m_teamIcon.gameObject.SetActive(false);
            }

            m_profileImage.transform.parent.gameObject.SetActive(true);
            m_profileImage.sprite = car.IsLocalPlayer ? m_player.ProfilePic : m_rival.ProfilePic;
        }
        else
        {
            m_profileImage.transform.parent.gameObject.SetActive(false);
            if(null != m_teamIcon)
            {
                m_teamIcon.gameObject.SetActive(true);
                m_teamIcon.color = Game.Palette.TeamColor(car);
            }
        }
    }

    private void setText(ZalnoviaText label, string text)
    {
        if(null != label)
        {
            label.text = text;
        }
    }
}
