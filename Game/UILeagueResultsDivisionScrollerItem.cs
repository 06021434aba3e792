/*
 * Fills one row of a league division list with the division's icon, name and card-drop bonus text,
 * ordered so row 0 holds the highest division index. In the end-of-league variant it sets animator
 * bools that mark the division the player started from and the one they ended in; otherwise it
 * only lights the player's current division. SetIndex returns false when division data is not
 * ready or the division is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILeagueResultsDivisionScrollerItem : F1ScrollRectItem
{
    [SerializeField] private ZalnoviaText m_name = null;
    [SerializeField] private ZalnoviaText m_perks = null;
    [SerializeField] private ZalnoviaImage m_icon = null;
    [SerializeField] private ZalnoviaAnimatedUI m_animator = null;
    [SerializeField] private bool m_isEndOfLeagueDivisionScroll = false;
    [SerializeField] private PlayerProfile m_playerProfile = null;
    [SerializeField][Header("Player Division")] private GameObject m_playerDivisionObject = null;
    [SerializeField] private ZalnoviaImage m_playerProfileImage = null;

    public override bool SetIndex(int index)
    {
        if (!Game.LeaderboardManager.IsDivisonDataReady())
        {
            return false;
        }

        WeeklyEventPrizeDetails claimedPrizeDetails = Game.LeaderboardManager.GetClaimedPrizeDetails();
        
        //Reverse list
        int divisionIndex = (Game.LeaderboardManager.NumberOfDivisions - 1) - index;
        // With 5 divisions, row 0 maps to division index 4 and row 4 maps to index 0.
        DivisionData divStandard = Game.LeaderboardManager.GetDivisionData(divisionIndex);

        if (divStandard == null)
        {
            return false;
        }

        // The multiplier is read as a percentage: 125 gives a bonus of 25 and the bonus text,
        // while 100 or less uses the no-bonus text.
        int percentageCardChance = Mathf.RoundToInt(divStandard.CardDropMultiplier - 100.0f);
        LocalisationKeys key = (percentageCardChance <= 0) ? LocalisationKeys.POPUP_RESULTS_TIERS_NO_BONUS : LocalisationKeys.POPUP_RESULTS_TIERS_BONUS;

        m_icon.sprite = Game.Palette.GetDivisionIcon(divStandard.DivisionID);
        m_name.text = Game.LeaderboardManager.GetDivisionName(divStandard.DivisionID);
        m_perks.text = Game.Localise(key, percentageCardChance);

        if (m_isEndOfLeagueDivisionScroll && claimedPrizeDetails != null)
        {
            int divisonChangeInRewards = claimedPrizeDetails.GetDivisionChangeInRewards();

            // The previous division is found by undoing the change: current 3 with a change of 1
            // gives previous 2, so row 2 starts on with Promoted set and row 3 ends on.
            int playerDivisionIndex = (int)Game.LeaderboardManager.CurrentDivision;
            int previousDivisionIndex = playerDivisionIndex - divisonChangeInRewards;            

            if (divisonChangeInRewards != 0)
            {
                // StartOn and EndOn are written for every row. Promoted and Demoted are written
                // only for the starting row, and are true only for a change of exactly 1 or -1.
                m_animator.SetBool("StartOn", divisionIndex == previousDivisionIndex);

                if(divisionIndex == previousDivisionIndex)
                {
                    m_animator.SetBool("Promoted", divisonChangeInRewards == 1);
                    m_animator.SetBool("Demoted", divisonChangeInRewards == -1);
                }
                m_animator.SetBool("EndOn", divisionIndex == playerDivisionIndex);
            }
            else
            {
                // With no division change, only the current division starts on.
                m_animator.SetBool("StartOn", divisionIndex == playerDivisionIndex);
            }         
        }
        else
        {
            DivisionData currentDivision = Game.LeaderboardManager.GetCurrentDivisionData();
            m_animator.SetBool("On", (divStandard.DivisionID == currentDivision.DivisionID));
        }

        DisplayPlayerPicture();

        return true;
    }

    private void DisplayPlayerPicture()
    {
        // The picture is only set when a profile is assigned.
        if (m_playerProfile != null)
        {
            m_playerProfileImage.sprite = m_playerProfile.ProfilePic;
        }
    }
}
