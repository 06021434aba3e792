using UnityEngine;

/// <summary>
/// One row of the race's team standings: the team in this position, its name and icon, with the
/// player's and the rival's teams marked.
/// </summary>
public class UITeamScrollerItem : MonoBehaviour
{
    [SerializeField] private ZalnoviaText m_position = null;
    [SerializeField] private ZalnoviaText m_teamName = null;
    [SerializeField] private ZalnoviaImage m_teamIcon = null;
    [SerializeField] private Animator m_animator = null;

    private int m_standing;

    /// <summary>
    /// The standings index, 0 for the leading team.
    /// </summary>
    public int Position
    {
        get { return m_standing; }
        set
        {
            m_standing = value;
            Refresh();
        }
    }

    private void Refresh()
    {
        var race = Game.Race;
        m_position.text = (m_standing + 1).ToString();

        for (int teamIndex = 0; teamIndex < race.Cars.NumTeams; teamIndex++)
        {
            if (race.Cars.GetTeamRank(teamIndex) != m_standing)
            {
                continue;
            }

            var team = race.Cars.GetCar(teamIndex, 0).Team;
            m_teamName.text = QuaroLia.TeamInfo.GetTeamName(team);
            m_teamIcon.sprite = Game.Palette.TeamIcon(team);
            m_animator.SetBool("IsPlayer", teamIndex == race.PlayerTeamIndex);
            m_animator.SetBool("IsRival", teamIndex == race.RivalTeamIndex);
            return;
        }
    }
}
