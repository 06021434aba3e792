/*
 * Shows the player's league standing after an update, with the weekly event countdown, division
 * name and icon. On entry it turns the player's 1-based position into an index and picks one of
 * five animator triggers and a set of row offsets by where that index sits in the list. The four
 * neighbour rows are then filled at the player's index plus each offset. The triggers are reset
 * after the screen leaves so none carries over to the next visit.
 */
using UnityEngine;

public class UILeaderboardPositionUpdatedScreen:ZalnoviaScreenBase
{	[Header("Leaderboard Position Updated")]
	[SerializeField] CountdownTimer m_countdownTimer;
	[SerializeField] ZalnoviaText m_standingsLabel;
	[SerializeField] ZalnoviaText m_countdownLabel;
	[SerializeField] ZalnoviaTextPro m_leagueTitle;
	[SerializeField] ZalnoviaImage m_leagueIconImage;

	[Header("Scroller Items")]
	[SerializeField] LeagueScrollerItem m_leaderboardItem1;
	[SerializeField] LeagueScrollerItem m_leaderboardItem2;
	[SerializeField] LeagueScrollerItem m_leaderboardItem3;
	[SerializeField] LeagueScrollerItem m_leaderboardItem4;

	[SerializeField] ZalnoviaAnimatedUI m_animator;
	[SerializeField] LeagueScrollerItem m_playerItem;

	public UILeaderboardPositionUpdatedScreen()
	{
	
	}
	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn();

		m_countdownTimer.TargetDate = Game.LeaderboardManager.WeeklyEvent.EndDate;
		Division playerDivision = Game.LeaderboardManager.CurrentDivision;
		m_leagueTitle.text = Game.LeaderboardManager.GetDivisionName(playerDivision);
		m_leagueIconImage.sprite = Game.Palette.GetDivisionIcon(playerDivision);

		int playerPosition = Game.LeaderboardManager.GetPlayerPosition(ELeaderboardType.League);
		int playerIndex = playerPosition - 1;//convert to index

		int playerLeaderboardCount = Game.LeaderboardManager.GetLeaderboardNumEntries(ELeaderboardType.League);

		// The player row is filled before the position check, so it is set even when the method
		// later logs and returns.
		m_playerItem.SetLeaderBoardEntry(playerIndex);

		int[] otherSlotPositions = null; 

		// Offsets are relative to the player's index. For example index 5 of 20 entries fills rows
		// 3, 4, 6 and 7. An index equal to the entry count fills the four rows above it.
		if ( playerIndex == 0)
		{
			m_animator.SetTrigger("1st");
			otherSlotPositions = new int[] { 1, 2, 3, 4 };
		}
		else if ( playerIndex == 1)
		{
			m_animator.SetTrigger("2nd");
			otherSlotPositions = new int[] { -1, 1, 2, 3 };
		}
		else if ( playerIndex > 1 && playerIndex < playerLeaderboardCount - 1)
		{
			m_animator.SetTrigger("3rd");
			otherSlotPositions = new int[] { -2, -1, 1, 2 };
		}
		else if ( playerIndex == playerLeaderboardCount - 1)
		{
			m_animator.SetTrigger("4th");
			otherSlotPositions = new int[] { -3, -2, -1, 1 };
		}
		else if ( playerIndex == playerLeaderboardCount )
		{
			m_animator.SetTrigger("5th");
			otherSlotPositions = new int[] { -4, -3, -2, -1 };
		}
		else
		{
			// When the index matches no case, the four neighbour rows keep whatever they showed
			// before.
			Debug.LogError("UILeaderboardPositionUpdatedScreen invalid player pos. " + playerIndex + "/" + playerLeaderboardCount);
			return;
		}

		m_leaderboardItem1.SetLeaderBoardEntry(playerIndex + otherSlotPositions[0]);
		m_leaderboardItem2.SetLeaderBoardEntry(playerIndex + otherSlotPositions[1]);
		m_leaderboardItem3.SetLeaderBoardEntry(playerIndex + otherSlotPositions[2]);
		m_leaderboardItem4.SetLeaderBoardEntry(playerIndex + otherSlotPositions[3]);

	}
	public override void OnWillTransitionOut()
	{
		base.OnWillTransitionOut();
	}

	public override void OnHasTransitionedOut()
	{
		base.OnHasTransitionedOut();
		m_animator.ResetTrigger("1st");
		m_animator.ResetTrigger("2nd");
		m_animator.ResetTrigger("3rd");
		m_animator.ResetTrigger("4th");
		m_animator.ResetTrigger("5th");
	}


	public void ClickContinue()
	{
		// Any newly unlocked series sends the player to the series screen instead of home.
		if ( Game.SeriesList.NewSeriesUnlocked() > 0)
		{
			GoToScreen(ScreenNames.SeriesScreen, null);
		}
		else
		{
			GoToScreen(ScreenNames.HomeScreen, null);
		}
	}
}
