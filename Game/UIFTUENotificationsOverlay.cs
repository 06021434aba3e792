/// <summary>
/// Stores the player's answer to the notification prompt in the save and advances the tutorial.
/// ClickNotify only sets a waiting flag, ignoring repeated clicks; on the next Update the flag is
/// consumed, notifications are switched on and saved, a free crate notification is scheduled and
/// FTUENext is routed. ClickNo saves notifications as off and routes FTUENext at once.
/// </summary>
public class UIFTUENotificationsOverlay : ZalnoviaScreenBase
{
    private bool m_bWaitingForToken;
    private bool m_didAllowNotifications;
    
    public void ClickNotify()
    {
        if (m_bWaitingForToken)
            return;

        m_bWaitingForToken = true;
    }

    private void Update()
    {
        if (m_bWaitingForToken)
        {
            m_bWaitingForToken = false;
            m_didAllowNotifications = true;

            if (!m_bWaitingForToken && m_didAllowNotifications)
            {
                ZalnoviaSaveManager<Save>.Current.m_showLocalNotifications = true;
                SaveManager.Save();

                Game.NotificationManager.ScheduleFreeCrateNotification();
            }

            EventRouter.Global.RouteEvent(MultiplayerEventCode.FTUENext);
        }
    }

    public void ClickNo()
    {
        ZalnoviaSaveManager<Save>.Current.m_showLocalNotifications = false;
        SaveManager.Save();

        EventRouter.Global.RouteEvent(MultiplayerEventCode.FTUENext);
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();
    }
}
