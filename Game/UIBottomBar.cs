using System;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// The UI component that appears at the bottom of the screen is a share component between almost all of
/// the main app screens.
/// </summary>
public partial class UIBottomBar : ZalnoviaScreenBase
{
	#region Inspector Fields
	[Header("Bottom Bar")]
	[SerializeField]
	private ZalnoviaButton m_buttonStore;
	[SerializeField]
	private ZalnoviaButton m_buttonHome;
	[SerializeField]
	private ZalnoviaButton m_buttonCards;
	[SerializeField]
	private ZalnoviaAnimatedUI m_highlightAnimator;
	[SerializeField]
	private NotificationBadge m_cardsNotificationBadge;
	[SerializeField]
	private GameObject m_storeNewCardsMessage = null;
	#endregion

	private ScreenNames currentScreenName;
	private bool isSwiping = false;
	private bool m_didUpdateStoreCardsBadge = false;
	private AudioEventRouter m_audioRouter;

	protected override void Awake()
	{
		base.Awake();
		m_audioRouter = GetComponent<AudioEventRouter>();
	}

	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn ();

		m_eventSubscriptions.Add(EventRouter.Global.Subscribe(updateNotificationCount, F1EventCode.InventoryChanged));
		m_eventSubscriptions.Add(EventRouter.Global.Subscribe(updateNotificationCount, F1EventCode.CardsNotificationsChange));

		// The store badge is checked again each time this screen comes in, once the store is
		// ready.
		m_didUpdateStoreCardsBadge = false;
		m_storeNewCardsMessage.SetActive(false);
	}

	/// <summary>
	/// Needs to run on update because we don't control when the different UI components will become enabled.
	/// In this case, Unity's lifecycle methods like OnStart won't work as this code needs to run when we transition
	/// from one screen to another, at which point all the methods would be invoked
	/// </summary>
	private void Update()
	{
		ZalnoviaScreenBase screen = Game.ScreenManager.CurrentScreen;

		// The buttons and highlight only change when the current screen changes. On any other
		// screen the last state stays in place.
		if(screen != null && screen.ScreenName != currentScreenName)
		{
			currentScreenName = screen.ScreenName;
			if(currentScreenName == ScreenNames.HomeScreen)
			{
				m_buttonStore.interactable = true;
				m_buttonHome.interactable = false;
				m_buttonCards.interactable = true;
				m_highlightAnimator.SetTrigger("Home");
			}
			else if(currentScreenName == ScreenNames.CardsScreen)
			{
				m_buttonStore.interactable = true;
				m_buttonHome.interactable = true;
				m_buttonCards.interactable = false;
				m_highlightAnimator.SetTrigger("Team");
			}
			else if(currentScreenName == ScreenNames.StoreScreen)
			{
				m_buttonStore.interactable = false;
				m_buttonHome.interactable = true;
				m_buttonCards.interactable = true;
				m_highlightAnimator.SetTrigger("Store");
			}
		}

		// This runs only once per transition in, and only after the store reports that it is
		// ready.
		if(!m_didUpdateStoreCardsBadge && ZalnoviaSingleton<StoreManager>.Get.IsReady)
		{
			UpdateStoreCardsBadge();
			m_didUpdateStoreCardsBadge = true;
		}

		UpdateSwipeToNavigate();
	}
	private void UpdateStoreCardsBadge()
	{
		// The new-cards sign is hidden both while an FTUE is in progress and while it is running.
		var hasNewCards = ZalnoviaSingleton<StoreManager>.Get.HasNewCardsInStore() && !Game.FTUE.IsFTUEInProgress;

		// Don't show the "new shop cards" sign while the FTUE is running
		if (Game.FTUE.IsFtueRunning)
		{
			m_storeNewCardsMessage.SetActive(false);
		}
		else
		{
			m_storeNewCardsMessage.SetActive(hasNewCards);
		}
	}

	private void UpdateSwipeToNavigate()
	{
		// Swipes are ignored during the FTUE or while a popup is open. A swipe that is already
		// under way is dropped.
		if (Game.FTUE.IsFTUEInProgress == true || Game.ScreenManager.IsAnyPopupOpen() == true )
		{
			isSwiping = false;
			return;
		}

		if (Input.GetMouseButtonDown(0))
		{
			inputPosition = Input.mousePosition;
			isSwiping = true;
		}

		if (isSwiping && Input.GetMouseButtonUp(0))
		{
			Vector3 endPos = Input.mousePosition;

			Vector3 delta = endPos - inputPosition;

			// A swipe must cover more than 30% of the screen width. On a 1080 px wide screen that
			// is more than 324 px.
			float threshold = (float)Screen.width * 0.3f;

			// Only the upward movement is limited. A downward drag of any length still counts.
			if (delta.y < 50)
			{
				// A right swipe moves Cards to Home and Home to Store. A left swipe goes the other
				// way, and the far ends do nothing.
				if(delta.x > threshold)
				{
					if(currentScreenName == ScreenNames.CardsScreen)
					{
						ZalnoviaScreenManager.GoToScreen(ScreenNames.HomeScreen);
						m_audioRouter.PlayOneShotSound("HomescreenTabPress");
					}
					else if(currentScreenName == ScreenNames.HomeScreen)
					{
						ZalnoviaScreenManager.GoToScreen(ScreenNames.StoreScreen);
						m_audioRouter.PlayOneShotSound("HomescreenTabPress");
					}
				}
				else if(delta.x < -threshold)
				{
					if(currentScreenName == ScreenNames.StoreScreen)
					{
						ZalnoviaScreenManager.GoToScreen(ScreenNames.HomeScreen);
						m_audioRouter.PlayOneShotSound("HomescreenTabPress");
					}
					else if(currentScreenName == ScreenNames.HomeScreen)
					{
						ZalnoviaScreenManager.GoToScreen(ScreenNames.CardsScreen);
						m_audioRouter.PlayOneShotSound("HomescreenTabPress");
					}
				}

			}
		}
	}

	/// <summary>
	/// Just refresh the notification bar state with the latest of the notification counts.
	/// </summary>
	/// <param name="payload"></param>
	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);
		updateNotificationCount();
	}

	/// <summary>
	/// UI Callback for when the user clicks the Home button
	/// </summary>
	public void ClickHomeButton()
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.HomeScreen);
	}

	/// <summary>
	/// UI Callback for when the user clicks the My Cards button
	/// </summary>
	public void ClickCardsButton()
	{
		// The badge count is refreshed before going to Cards, so it shows the latest new-card
		// total.
		updateNotificationCount();
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.CardsScreen);
	}

	/// <summary>
	/// UI Callback for when the user clicks the Store button
	/// </summary>
	public void ClickStoreButton()
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.StoreScreen);
	}

	/// <summary>
	/// Refreshes the notification component when new cards arrive
	/// </summary>
	/// <param name="payload"></param>
	private void updateNotificationCount(object payload = null)
	{
		m_cardsNotificationBadge.Count = ZalnoviaSaveManager< Save >.Current.GetTotalNewCards();

		UpdateStoreCardsBadge();
	}
}
