using QuaroLia;
using TMPro;
using UnityEngine;

/// <summary>
/// One row of the race's team standings: the team at a standing, its name and its points.
/// </summary>
public class UITeamScrollerItem : MonoBehaviour
{
    [SerializeField] private TMP_Text m_position = null;
    [SerializeField] private TMP_Text m_teamName = null;
    [SerializeField] private TMP_Text m_points = null;
    [SerializeField] private GameObject m_playerHighlight = null;

    private int m_standing;

    /// <summary>
    /// The standing shown, 0 for the leading team.
    /// </summary>
    public int Position
    {
        get { return m_standing; }
        set
        {
            m_standing = value;
            refresh();
        }
    }

    private void refresh()
    {
        if (Game.Race == null)
        {
            return;
        }

        TeamInfo team = Game.Race.Cars.GetTeamAtRank(m_standing + 1);
        if (team == null)
        {
            return;
        }

        bool isPlayer = Game.Race.IsPlayerTeam(team);
        ClientCar car = Game.Race.Cars.GetCar(team.Index, 0);
        if (m_position != null)
        {
            m_position.text = (m_standing + 1).ToString();
        }
        if (m_teamName != null)
        {
            m_teamName.text = car != null ? TeamInfo.GetTeamName(car.Team) : team.Index.ToString();
        }
        if (m_points != null)
        {
            m_points.text = team.Score.ToString();
        }
        if (m_playerHighlight != null)
        {
            m_playerHighlight.SetActive(isPlayer);
        }
    }
}
