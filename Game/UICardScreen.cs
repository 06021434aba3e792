/*
 * Runs the cards screen's three tabs: components, drivers and boosts. Each tab is a serialisable
 * Screen that bundles a button, an animated tab, a notification badge and an overlay name. Show
 * switches tabs by hiding the current one, showing the new one and writing its overlay into the
 * last entry of Overlays. Badge counts are recomputed on entry and whenever inventory or
 * card-notification events arrive, and each tab button also raises the card-notification event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UICardScreen : ZalnoviaScreenBase
{
    //--------------------------------------------------
    [Header("Cards Screen")]
    [SerializeField]
    private Screen m_components;
    [SerializeField]
    private Screen m_drivers;
    [SerializeField]
    private Screen m_boosts;

    /// <summary>
    /// Kept across visits, so reopening the screen returns to the last tab; it is null until the
    /// first Show.
    /// </summary>
    private Screen m_currentScreen;

    [Serializable]
    private class Screen
    {
        public ZalnoviaButton      Button;
        public ZalnoviaAnimatedUI  Tab;
        public NotificationBadge Notifications;
        public OverlayNamesClass Overlay = new OverlayNamesClass(OverlayNames.None);

        public void Show()
        {
            // Disables the visible tab's button so it cannot be pressed again, and opens the tab's
            // overlay through the global event router.
            Button.interactable = false;

            Tab.SetBool("On", true);

            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenOverlay, Overlay.Value);
        }

        public void Hide()
        {
            Button.interactable = true;

            Tab.SetBool("On", false);

            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.CloseOverlay, Overlay.Value);
        }
    }

    //--------------------------------------------------
    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        // Both events recompute every badge count.
        SubscribeToEvent(UpdateNotificationBadges, F1EventCode.InventoryChanged);
        SubscribeToEvent(UpdateNotificationBadges, F1EventCode.CardsNotificationsChange);

        UpdateNotificationBadges();

        // When the first-time flow asks for new drivers, the drivers tab is shown again even if it
        // is already current. Show skips a tab that is already current, so it is shown directly
        // first.
        if (Game.FTUE.ShouldScrollToNewDrivers == true)
        {
            if (m_currentScreen == m_drivers)
            {
                m_drivers.Show();
            }
            ShowDrivers();
        }
        else if (m_currentScreen == null)
        {
            ShowDrivers();
        }
        else
        {
            m_currentScreen.Show();
        }
    }

    //--------------------------------------------------
    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        if (m_currentScreen == null)
        {
            // Do nothing.
        }
        else
        {
            m_currentScreen.Hide();
        }
    }

    //--------------------------------------------------
    private void UpdateNotificationBadges()
    {
        // The components badge is the sum of the six part groups, and the boosts badge is always
        // zero.
        m_components.Notifications.Count =
            ZalnoviaSingleton<UINotificationManager>.Get.GetBadgeCountByGroup(UINotificationGroup.GEARBOX) +
            ZalnoviaSingleton<UINotificationManager>.Get.GetBadgeCountByGroup(UINotificationGroup.BRAKES) +
            ZalnoviaSingleton<UINotificationManager>.Get.GetBadgeCountByGroup(UINotificationGroup.ENGINE) +
            ZalnoviaSingleton<UINotificationManager>.Get.GetBadgeCountByGroup(UINotificationGroup.SUSPENSION) +
            ZalnoviaSingleton<UINotificationManager>.Get.GetBadgeCountByGroup(UINotificationGroup.FRONTWING) +
            ZalnoviaSingleton<UINotificationManager>.Get.GetBadgeCountByGroup(UINotificationGroup.REARWING);

        m_drivers.Notifications.Count = ZalnoviaSingleton<UINotificationManager>.Get.GetBadgeCountByGroup(UINotificationGroup.DRIVERS);

        m_boosts.Notifications.Count = 0;
    }

    //--------------------------------------------------
    public void ShowDrivers()
    {
        Show(m_drivers);

        EventRouter.Global.RouteEvent(F1EventCode.CardsNotificationsChange);
    }

    //--------------------------------------------------
    public void ShowVehicles()
    {
        Show(m_components);

        EventRouter.Global.RouteEvent(F1EventCode.CardsNotificationsChange);
    }

    //--------------------------------------------------
    public void ShowBoosts()
    {
        Show(m_boosts);

        EventRouter.Global.RouteEvent(F1EventCode.CardsNotificationsChange);
    }

    //--------------------------------------------------
    private void Show(Screen screenToShow)
    {
        // Reselecting the current tab does nothing.
        if (m_currentScreen == screenToShow)
        {
            return;
        }

        if (m_currentScreen != null)
        {
            m_currentScreen.Hide();
        }

        screenToShow.Show();

        m_currentScreen = screenToShow;

        // Replaces the last Overlays entry with the active tab's overlay; Overlays must have at
        // least one entry.
        Overlays[Overlays.Length - 1] = m_currentScreen.Overlay;
    }
}
