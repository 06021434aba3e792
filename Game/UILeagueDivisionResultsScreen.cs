/*
 * Shows the division outcome of a finished league season: a scroller of all divisions centred
 * between the old and new division, plus one of the promoted, relegated or no-change titles. Awake
 * caches the claimed prize details and subscribes to the crate-animation-finished event, which
 * closes the screen; OnDestroy disposes that subscription. Continue opens the crate popup when
 * crate rewards exist, otherwise it closes directly. Closing claims the next unclaimed prize, if
 * any, which returns to the league-ended screen; otherwise it goes home.
 */
using System;
using TMPro;
using UnityEngine;

public class UILeagueDivisionResultsScreen : ZalnoviaScreenBase
{
	[SerializeField]
	[Header("Division Results Screen")]
	private F1ScrollRect m_leagueScrollRect = null;

	[SerializeField]
	private GameObject m_promotedTitle = null;
	[SerializeField]
	private GameObject m_relegatedTitle = null;
	[SerializeField]
	private GameObject m_noChangeTitle = null;
	
	private WeeklyEventPrizeDetails m_prizeDetails = null;
	private RouterSubscription m_crateOpenedListener = null;

	protected override void Awake()
	{
		base.Awake();

		m_leagueScrollRect.DeleteAllItems();
		m_prizeDetails = Game.LeaderboardManager.GetClaimedPrizeDetails();

		// The crate popup opened by ClickContinue ends with this event, so the screen closes after
		// the crate animation.
		m_crateOpenedListener = EventRouter.Global.Subscribe(() => { CloseScreen(); }, MultiplayerEventCode.CrateRewardsAnimationFinished);
	}

	protected override void OnDestroy()
	{
		if (m_crateOpenedListener != null)
		{
			m_crateOpenedListener.Dispose();
			m_crateOpenedListener = null;
		}

		base.OnDestroy();
	}

	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);
		// Nothing is spawned or shown until division data is ready.
		if (!Game.LeaderboardManager.IsDivisonDataReady())
		{
			return;
		}
		// A positive change means promotion and lowers the division index. The scroller centres on
		// the larger of the old and new indices, so with 5 divisions, old 2 and change +1, it
		// shows index 2 at item 2.
		int divisionPromotionCount = m_prizeDetails.GetDivisionChangeInRewards();
		int oldDivisionIndex = (int)Game.LeaderboardManager.CurrentDivision;
		int newDivisionIndex = oldDivisionIndex - divisionPromotionCount;
		int displayIndex = System.Math.Max(newDivisionIndex, oldDivisionIndex);
		int itemIndex = Game.LeaderboardManager.NumberOfDivisions - 1 - displayIndex;

		m_leagueScrollRect.SpawnItems(Game.LeaderboardManager.NumberOfDivisions);
		m_leagueScrollRect.SnapToIndex(itemIndex, ScrollSnapAlignment.SnapToCenter);

		// Titles match only a change of exactly +1, -1 or 0; a change of 2 sets all three
		// inactive.
		m_promotedTitle.SetActive(divisionPromotionCount == 1);
		m_relegatedTitle.SetActive(divisionPromotionCount == -1);
		m_noChangeTitle.SetActive(divisionPromotionCount == 0);
	}

	public void ClickContinue()
	{
		if ( m_prizeDetails.CrateRewards.Count > 0)
		{
			// All crate rewards go to the popup, while the crate itself is resolved from a single
			// GUID or ID below.
			RewardData[] crateRewards = m_prizeDetails.CrateRewards.ToArray();
			string crateSource = "LeagueEnd";

			// See if there is a crate guid in the rewards
			string guidString = string.Empty;
			foreach (var item in m_prizeDetails.Rewards)
			{
				if (item.RewardType == RewardData.Type.Crate)
				{
					guidString = item.ItemGuid;
					break;
				}
			}

			// No guid, use crate id
			if (guidString == string.Empty)
			{
				guidString = m_prizeDetails.CrateID;
			}

			// This will either be a guid or a crate id
			Crate crate = ZalnoviaSingleton<CrateManager>.Get.GetCrate(guidString);
			UIOpenCratePopup.Data data = new UIOpenCratePopup.Data(crate, crateRewards, crateSource);
			ZalnoviaScreenManager.OpenPopup(PopupNames.OpenCratePopup, data);
		}
		else
		{
			CloseScreen();
		}
	}

	public void CloseScreen()
	{
		// Another prize is claimed only when some remain and divisions exist. A failed claim goes
		// home rather than retrying.
		if (Game.LeaderboardManager.NumUnclaimedWeeklyEventRewards > 0 &&
			Game.LeaderboardManager.NumberOfDivisions > 0)
		{
			ZalnoviaScreenManager.OpenPopup(PopupNames.LoadingPopup);

			Game.LeaderboardManager.ClaimFirstEventPrize((bool success) =>
			{
				ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);

				if (success)
				{
					ZalnoviaScreenManager.GoToScreen(ScreenNames.LeagueEndedScreen);
				}
				else
				{
					ZalnoviaScreenManager.GoToScreen(ScreenNames.HomeScreen);
				}
			});
		}
		else
		{
			ZalnoviaScreenManager.GoToScreen(ScreenNames.HomeScreen);
		}
	}
}
