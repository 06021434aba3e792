/*
 * Shows player and rival names and pictures and sets animator flags for which team is ahead.
 * UpdateRace repeats every half second from transition in and is cancelled on transition out.
 */
using UnityEngine;

public class UIRaceHUDPlayerBarOverlay : ZalnoviaScreenBase
{
    [SerializeField]
    private ZalnoviaAnimatedUI m_leadingAnimator;

    [SerializeField]
    [Header("Player")]
    private ZalnoviaText m_playerName;

    [SerializeField]
    private ZalnoviaImage m_playerPic;

    [SerializeField]
    [Header("Rival")]
    private GameObject m_rivalGroup;

    [SerializeField]
    private ZalnoviaText m_rivalName;

    [SerializeField]
    private ZalnoviaImage m_rivalPic;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        Game.Get.PlayerProfile.UpdateUI(m_playerName, m_playerPic);

        // Rival widgets are shown and filled only when the race has a rival.
        m_rivalGroup.SetActive(Game.Race.HasRival);

        if(Game.Race.HasRival)
        {
            Game.Get.RivalProfile.UpdateUI(m_rivalName, m_rivalPic);
        }
        InvokeRepeating("UpdateRace", 0.0f, 0.5f);
    }

    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        CancelInvoke("UpdateRace");
    }

    private void UpdateRace()
    {
        int playerTeamRank = Game.Race.Cars.GetTeamRank(Game.Race.PlayerTeamIndex);
        int rivalTeamRank = Game.Race.Cars.GetTeamRank(Game.Race.RivalTeamIndex);

        // A team rank of 99 is treated as no rank, and then neither side is flagged. Otherwise the
        // lower rank leads: ranks 2 and 5 set LeadingPlayer, and equal ranks set LeadingRival.
        if (playerTeamRank != 99 && rivalTeamRank != 99)
        {
            bool playerLeading = playerTeamRank < rivalTeamRank;
            m_leadingAnimator.SetBool("LeadingPlayer", playerLeading);
            m_leadingAnimator.SetBool("LeadingRival", !playerLeading);
        }
        else
        {
            m_leadingAnimator.SetBool("LeadingPlayer", false);
            m_leadingAnimator.SetBool("LeadingRival", false);
        }
    }    
}
