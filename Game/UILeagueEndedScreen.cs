/*
 * Shows the final standings of the event whose prize was just claimed: the player's division icon
 * and name, the event's leaderboard entries, and the scroller centred on the player's position.
 * Continue moves on to the division results screen.
 */
using UnityEngine;

public class UILeagueEndedScreen : ZalnoviaScreenBase
{
	[Header("League Ended Screen")]
	[SerializeField]
	private LeagueResults m_leagueResults = null;

	[SerializeField]
	private PlayerProfile m_playerProfile = null;

	[SerializeField]
	private F1ScrollRect m_leagueEndedScrollRect = null;

	[SerializeField]
	[Header("Player Division")]
	private UIGenericItem m_playerDivision = null;
	
	WeeklyEventPrizeDetails m_prizeDetails = null;
	
	protected override void Awake()
	{
		base.Awake();
	}

	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);

		m_prizeDetails = Game.LeaderboardManager.GetClaimedPrizeDetails();
		int divisionPromotionCount = m_prizeDetails.GetDivisionChangeInRewards();

		// subtract from old division index
		int oldDivisionIndex = (int)Game.LeaderboardManager.CurrentDivision;
		// The lookup index is CurrentDivision minus the change, so a current index of 3 with a
		// change of +1 looks up division 2.
		DivisionData divisionData = Game.LeaderboardManager.GetDivisionData(oldDivisionIndex - divisionPromotionCount);

		// Beginner is shown when the lookup returns no data.
		Division division = Division.Beginner;
		if (divisionData != null)
		{
			division = divisionData.DivisionID;
		}

		m_playerDivision.Set("Icon", Game.Palette.GetDivisionIcon(division));
		m_playerDivision.Set("Name", Game.LeaderboardManager.GetDivisionName(division));
		
		m_leagueEndedScrollRect.SpawnItems(m_prizeDetails.LeaderboardEntries.Count);
		m_leagueEndedScrollRect.SnapToIndex(m_prizeDetails.GetPlayerPosition(), ScrollSnapAlignment.SnapToCenter);
	}

	public void ClickContinue()
	{
		ZalnoviaScreenManager.GoToScreen(ScreenNames.LeagueDivisionResultsScreen);
	}
}
