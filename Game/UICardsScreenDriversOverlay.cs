/*
 * Shows the two drivers assigned in the loadout, their stats, the driver list and how many unique
 * drivers the player owns. It refreshes on loadout and inventory events and on the first opening.
 * When the public static DriverChangedIndex is set, it scrolls to the top if needed and plays the
 * equip animation on that driver's card. During the tutorial, manual scrolling is disabled, and
 * m_ftueAssignStep drives scripted scrolls that route FTUENext events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UICardsScreenDriversOverlay : ZalnoviaScreenBase
{
    /// <summary>
    /// -1 means no pending change; 0 animates the driver 1 card and 1 the driver 2 card, and
    /// ActualPingEquippedCard resets it.
    /// </summary>
    public static int DriverChangedIndex = -1;

    [Header("Cards Screen - Drivers Overlay")]
    [SerializeField] private GameObject m_cardPrefab;
    [SerializeField] private ScrollRect m_driversScrollRect;
    [SerializeField] private UIDriverList m_driverList;
    [SerializeField] private Transform m_scrollViewContent;
    [SerializeField] private ZalnoviaText m_amount;
    [SerializeField] private ScrollRectAnimator m_scrollRectAnimator;

    [Header("Driver 1")]
    [SerializeField] private Transform m_anchorDriver1;
    [SerializeField] private UICardStats m_driver1Stats;


    [Header("Driver 2")]
    [SerializeField] private Transform m_anchorDriver2;
    [SerializeField] private UICardStats m_driver2Stats;

    [Header("FTUE")]
    [SerializeField] private Transform m_driver1Tag;
    [SerializeField] private Transform m_driver2Tag;

    private List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();
    private UILootCard m_equippedDriver1;
    private UILootCard m_equippedDriver2;

    private bool m_didRefreshFirstTime = false;
    /// <summary>
    /// Tutorial progress: 0 before the first scripted scroll, 1 once it has started, and 2 after
    /// the second scroll finishes, from which point each equip ping routes FTUENext.
    /// </summary>
    private int m_ftueAssignStep = 0;

    protected override void Awake()
    {
        base.Awake();

        m_equippedDriver1 = UILootCard.CreateCard(m_cardPrefab, m_anchorDriver1);
        m_equippedDriver2 = UILootCard.CreateCard(m_cardPrefab, m_anchorDriver2);

        // The names count from 0, matching the values of DriverChangedIndex.
        m_equippedDriver1.gameObject.name = "Assigned Driver 0 Card";
        m_equippedDriver2.gameObject.name = "Assigned Driver 1 Card";

        m_subscriptions.Add(EventRouter.Global.Subscribe(Refresh, F1EventCode.LoadoutChanged));
        m_subscriptions.Add(EventRouter.Global.Subscribe(Refresh, F1EventCode.InventoryChanged));
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        m_subscriptions.ForEach(subscription => subscription.Dispose());
        m_subscriptions.Clear();
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        if (!m_didRefreshFirstTime)
        {
            m_didRefreshFirstTime = true;

            Refresh();
        }

        // While the tutorial wants to scroll to new drivers, user scrolling is disabled so that
        // only the scroll animator moves the list.
        m_driversScrollRect.enabled = !Game.FTUE.ShouldScrollToNewDrivers;
    }

    public void Refresh(object payload = null)
    {
        TeamLoadout loadout = Game.SeriesList.GetPlayerLoadout();

        CardManager cardManager = Game.CardManager;
        DriverCard[] driverCards = cardManager.GetUniqueDrivers();
        int total = driverCards.Length;
        // Counts owned drivers by summing 1 or 0 per card; e.g. 5 owned out of 12 unique is shown
        // as "<b>5</b> / 12" with the owned number in bold.
        int owned = driverCards.Sum(card => cardManager.DoesOwnCard(card.GUID) ? 1 : 0);

        m_amount.text = string.Format("<b>{0}</b> / {1}", owned, total);
        m_driverList.Refresh();

        refreshDriver(m_equippedDriver1, loadout.Driver1);
        refreshDriver(m_equippedDriver2, loadout.Driver2);

        m_driver1Stats.ShowOwned(loadout.Driver1);
        m_driver2Stats.ShowOwned(loadout.Driver2);

        m_driversScrollRect.enabled = !Game.FTUE.ShouldScrollToNewDrivers;
        // Pings and scripted scrolls happen only while the screen is open; a refresh while it is
        // closed leaves DriverChangedIndex set for a later refresh.
        if (IsOpen)
        {
            PingEquippedCard();

            if (Game.FTUE.ShouldScrollToNewDrivers)
            {
                // Step 0 scrolls 200 units quickly (0.4s) and moves to step 1 at once. Step 1
                // scrolls over 2s and reaches step 2 only when that scroll completes. Both routes
                // FTUENext when their scroll ends.
                if (m_ftueAssignStep == 0)
                {
                    m_scrollRectAnimator.ScrollTo(Vector3.up * 200f, 0.4f, () => EventRouter.Global.RouteEvent(MultiplayerEventCode.FTUENext));
                    m_ftueAssignStep = 1;
                }
                else if (m_ftueAssignStep == 1)
                {
                    m_scrollRectAnimator.ScrollTo(Vector3.up * 200f, 2f, () => {
                        EventRouter.Global.RouteEvent(MultiplayerEventCode.FTUENext);
                        m_ftueAssignStep = 2;
                    });
                }
            }
        }
    }

    private void PingEquippedCard()
    {
        if (DriverChangedIndex >= 0)
        {
            // If the list is already at the top, the card animates immediately; otherwise it
            // scrolls to zero over 0.2s and animates when the scroll completes.
            if (m_scrollRectAnimator.IsAtTop)
            {
                ActualPingEquippedCard();
            }
            else
            {
                m_scrollRectAnimator.ScrollTo(Vector3.up * 0f, 0.2f, ActualPingEquippedCard);
            }
        }
    }

    private void ActualPingEquippedCard()
    {
        if (DriverChangedIndex == 0)
        {
            m_equippedDriver1.PlayEquip();
        }
        else if (DriverChangedIndex == 1)
        {
            m_equippedDriver2.PlayEquip();
        }
        // Reset even when the index matched neither driver, so a stale value cannot trigger again.
        DriverChangedIndex = -1;

        if (m_ftueAssignStep == 2)
        {
            EventRouter.Global.RouteEvent(MultiplayerEventCode.FTUENext);
        }
    }

    private void refreshDriver(UILootCard lootCard, DriverCard driver)
    {
        if (driver != null)
        {
            int cardAmount = Game.CardManager.GetCardRecordAmount(driver.GUID);
            int cardLevel = Game.CardManager.GetCardRecordLevel(driver.GUID);
            DriverCard card = Game.CardManager.GetPlayerCard<DriverCard>(driver.GUID);

            // The player's card record is passed as is, and the displayed name is taken from the
            // loadout's driver.
            lootCard.SetDriver(card, cardAmount, cardLevel, false);
            lootCard.SetCardName(driver.ShortFirstLongLastName);
        }
        else
        {
            // An empty slot clears the card and its name.
            lootCard.SetDriver(null, 0, 0);
            lootCard.SetCardName();
        }
    }
}
