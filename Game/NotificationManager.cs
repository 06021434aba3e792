/*
 * Schedules the game's local device notifications from serialized definitions. When the app loses
 * focus, RefreshNotifications clears pending notifications and schedules a fresh set: an
 * inactivity reminder, free and supply crate reminders, weekly league reminders and a Sunday event
 * reminder. When the app regains focus, received notifications are processed and all pending ones
 * are removed. Every scheduling path first checks the player's notification setting in the save.
 * Timed reminders change the delay on a copy of their template, and LocaliseNotificationDef turns
 * the localisation keys into text just before the definition goes to ZalnoviaNotifications.
 */
using System;
using UnityEngine;
using Zalnovia;

/// <summary>
/// Designer-facing notification template. The title and body are localisation keys resolved at
/// scheduling time, and the fire delay counts seconds from the moment of scheduling.
/// </summary>
[Serializable]
public class ZalnoviaLocalisedNotificationDef
{
    public string m_sNotificationName;
    public LocalisationKeysClass m_sTitle;
    public LocalisationKeysClass m_sBody;
    public int m_nFireSecondsFromNow = 60 * 60 * 24; //default to a day
    public int m_nBadgeNumber = 1;
    public ZalnoviaNotifications.ZalnoviaHashEntryDef[] m_parameters;
}

public class NotificationManager : MonoBehaviour {
    [SerializeField] private ZalnoviaLocalisedNotificationDef m_notLoggedInForAWhile;

    [Header("Crates")]
    [SerializeField] private ZalnoviaLocalisedNotificationDef m_freeCrateReadyToOpen;
    [SerializeField] private ZalnoviaLocalisedNotificationDef m_supplyCrateUnlocked;
    [SerializeField] private ZalnoviaLocalisedNotificationDef m_noSupplyCrateUnlocking;

    [SerializeField] ZalnoviaLocalisedNotificationDef m_leagueEndingNotification;
    [SerializeField] ZalnoviaLocalisedNotificationDef m_leagueEndedNotification;
    [SerializeField] ZalnoviaLocalisedNotificationDef m_sundayMadnessNotification;

    /// <summary>
    /// Unity calls this when the app gains or loses focus. With notifications turned off, neither
    /// processing nor clearing happens.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (!ZalnoviaSaveManager<Save>.Current.m_showLocalNotifications)
        {
            Debug.Log("[Notifications] Skip scheduling notifications, turned off by user");
            return;
        }

        if (hasFocus)
        {
            //app is open, clear all local notifications
            ZalnoviaNotifications.ProcessReceivedNotifications();
            ZalnoviaNotifications.RemoveAllLocalNotifications();
        }
        else
        {
            //don't bother if showing an ad
            if (ZalnoviaAds.IsShowingAd)
                return;

            //app is closed, schedule local notifications
            RefreshNotifications();
        }
    }

    public void RefreshNotifications()
    {
        if (!ZalnoviaSaveManager<Save>.Current.m_showLocalNotifications)
        {
            Debug.Log("[Notifications] Skip scheduling notifications, turned off by user");
            return;
        }

        // Removing everything first means repeated refreshes replace the pending set instead of
        // adding duplicates.
        ZalnoviaNotifications.RemoveAllLocalNotifications();
        ScheduleNotifications();
    }

    void ScheduleNotifications()
    {
        if (!ZalnoviaSaveManager<Save>.Current.m_showLocalNotifications)
        {
            Debug.Log("[Notifications] Skip scheduling notifications, turned off by user");
            return;
        }

        if (!ZalnoviaSaveManager<Save>.Current.m_showLocalNotifications)
        {
            Debug.Log("[Notifications] Skip scheduling notifications, turned off by user");
            return;
        }

        ScheduleNotification(m_notLoggedInForAWhile);
        ScheduleFreeCrateNotification();
        ScheduleSupplyCrateNotification();
        ScheduleWeeklyLeagueEndingNotification();
        ScheduleWeeklyLeagueEndedNotification();
        ScheduleSundayMandessNotification();
        // Persists local player prefs once all notifications have been added.
        ZalnoviaPlayerPrefs.LocalPrefs.Save(true);
    }

    public void ScheduleWeeklyLeagueEndingNotification()
    {
        if (!ZalnoviaSaveManager<Save>.Current.m_showLocalNotifications)
        {
            Debug.Log("[Notifications] Skip scheduling notifications, turned off by user");
            return;
        }

        if (Game.LeaderboardManager.WeeklyEvent != null)
        {
            // The reminder fires two days before the weekly event ends, measured against server
            // time, and is skipped once that moment has passed. For example, with the event ending
            // at Sunday 00:00 and server time at Wednesday 12:00, the target is Friday 00:00, 36
            // hours or 129600 seconds away.
            DateTime burnoutDate = Game.LeaderboardManager.WeeklyEvent.EndDate.AddDays(-2);
            if (Game.ServerTime < burnoutDate)
            {
                int secondsBeforeEvenEnds = (int)burnoutDate.Subtract(Game.ServerTime).TotalSeconds;
                // The copy is changed so that the serialized template keeps its own delay.
                ZalnoviaLocalisedNotificationDef notDef = GetNotificationDefCopy(m_leagueEndingNotification);
                notDef.m_nFireSecondsFromNow = secondsBeforeEvenEnds;
                ScheduleNotification(notDef);
            }
        }
    }

    public void ScheduleWeeklyLeagueEndedNotification()
    {
        if (!ZalnoviaSaveManager<Save>.Current.m_showLocalNotifications)
        {
            Debug.Log("[Notifications] Skip scheduling notifications, turned off by user");
            return;
        }

        // Only a player registered in the weekly event gets this reminder, which fires at the
        // event's end time.
        if ((Game.LeaderboardManager.WeeklyEvent != null) && Game.LeaderboardManager.IsPlayerRegistered())
        {
            DateTime leagueEnds = Game.LeaderboardManager.WeeklyEvent.EndDate;
            if(Game.ServerTime < leagueEnds)
            {
                int secondsBeforeEvenEnds = (int)leagueEnds.Subtract(Game.ServerTime).TotalSeconds;
                ZalnoviaLocalisedNotificationDef notDef = GetNotificationDefCopy(m_leagueEndedNotification);
                notDef.m_nFireSecondsFromNow = secondsBeforeEvenEnds;
                ScheduleNotification(notDef);
            }
        }
    }

    public void ScheduleSundayMandessNotification()
    {

        if (!ZalnoviaSaveManager<Save>.Current.m_showLocalNotifications)
        {
            Debug.Log("[Notifications] Skip scheduling notifications, turned off by user");
            return;
        }

        DateTime currentDate = DateTime.Today;

        //Zero off
        currentDate.AddHours(-currentDate.Hour);
        currentDate.AddMinutes(-currentDate.Minute);
        currentDate.AddSeconds(-currentDate.Second);
        // Moving at least one day forward and then on to the next Sunday targets the start of the
        // coming Sunday, so on a Sunday the reminder is a week away. From Friday at 15:00 local
        // time, the target is Sunday 00:00, 33 hours or 118800 seconds later.
        currentDate = currentDate.AddDays(1);

        while(currentDate.DayOfWeek != DayOfWeek.Sunday)
        {
            currentDate = currentDate.AddDays(1);
        }
        // Uses local device time, unlike the league reminders, which use server time.
        TimeSpan ts = currentDate - DateTime.Now;

        ZalnoviaLocalisedNotificationDef notDef = GetNotificationDefCopy(m_sundayMadnessNotification);
        notDef.m_nFireSecondsFromNow = (int)ts.TotalSeconds;
        ScheduleNotification(notDef);
    }

    public void ScheduleFreeCrateNotification()
    {
        if (!ZalnoviaSaveManager<Save>.Current.m_showLocalNotifications)
        {
            Debug.Log("[Notifications] Skip scheduling notifications, turned off by user");
            return;
        }

        // When a free crate is already available, the template's own delay is used. Otherwise the
        // delay is the time remaining until the next free crate, truncated to whole seconds.
        if (ZalnoviaSingleton<CrateManager>.Get.IsFreeCrateAvailable)
        {
            //free crates are available right away
            ScheduleNotification(m_freeCrateReadyToOpen);
        }
        else
        {
            // schedule notification and compensate for time already elapsed towards a free crate
            ZalnoviaLocalisedNotificationDef notDef = GetNotificationDefCopy(m_freeCrateReadyToOpen);
            notDef.m_nFireSecondsFromNow = (int)ZalnoviaSingleton<CrateManager>.Get.SecondsUntilNextFreeCrate;
            ScheduleNotification(notDef);
        }
    }

    void ScheduleSupplyCrateNotification()
    {
        if (!ZalnoviaSaveManager<Save>.Current.m_showLocalNotifications)
        {
            Debug.Log("[Notifications] Skip scheduling notifications, turned off by user");
            return;
        }

        //see if a supply crate is unlocking, notify the player about it
        CrateRecord unlockingCrateRecord = ZalnoviaSingleton<CrateManager>.Get.GetUnlockingCrateRecord();
        if (unlockingCrateRecord != null)
        {
            // The definition is localised first so the crate's name can be inserted into the title
            // and body through their format placeholders.
            ZalnoviaNotifications.ZalnoviaNotificationDef notDef = LocaliseNotificationDef(m_supplyCrateUnlocked);

            int unlockRemaining = (int)unlockingCrateRecord.UnlockDuration.TotalSeconds;
            // A remaining unlock time of zero or less falls back to the template's delay.
            if (unlockRemaining <= 0)
                unlockRemaining = notDef.m_nFireSecondsFromNow;

            notDef.m_sTitle = string.Format(notDef.m_sTitle, unlockingCrateRecord.LocalisedName);
            notDef.m_sBody = string.Format(notDef.m_sBody, unlockingCrateRecord.LocalisedName);
            notDef.m_nFireSecondsFromNow = unlockRemaining;
            ScheduleNotification(notDef);
        }
        else if (ZalnoviaSingleton<CrateManager>.Get.NumCrates > 0)
        {
            //no unlocking currently, but they have crates...tell them to unlock some
            ScheduleNotification(m_noSupplyCrateUnlocking);
        }
    }

    /// <summary>
    /// Converts a template to localised text, then hands it to the overload below, which adds it to
    /// the device.
    /// </summary>
    void ScheduleNotification(ZalnoviaLocalisedNotificationDef localised)
    {
        if (!ZalnoviaSaveManager<Save>.Current.m_showLocalNotifications)
        {
            Debug.Log("[Notifications] Skip scheduling notifications, turned off by user");
            return;
        }

        ScheduleNotification(LocaliseNotificationDef(localised));
    }

    void ScheduleNotification(ZalnoviaNotifications.ZalnoviaNotificationDef notificationDef)
    {
        if (!ZalnoviaSaveManager<Save>.Current.m_showLocalNotifications)
        {
            Debug.Log("[Notifications] Skip scheduling notifications, turned off by user");
            return;
        }

        ZalnoviaNotifications.AddLocalNotification(notificationDef);
    }

    /// <summary>
    /// Builds the device-ready definition by looking up the title and body keys with Game.Localise
    /// and copying the other fields. The parameters array reference is shared, not cloned.
    /// </summary>
    private ZalnoviaNotifications.ZalnoviaNotificationDef LocaliseNotificationDef(ZalnoviaLocalisedNotificationDef localisedDef)
    {
        ZalnoviaNotifications.ZalnoviaNotificationDef localised = new ZalnoviaNotifications.ZalnoviaNotificationDef();
        localised.m_sNotificationName = localisedDef.m_sNotificationName;
        localised.m_sTitle = Game.Localise(localisedDef.m_sTitle.Value);
        localised.m_sBody = Game.Localise(localisedDef.m_sBody.Value);
        localised.m_nFireSecondsFromNow = localisedDef.m_nFireSecondsFromNow;
        localised.m_nBadgeNumber = localisedDef.m_nBadgeNumber;
        localised.m_parameters = localisedDef.m_parameters;
        return localised;
    }

    /// <summary>
    /// Copies field by field so a caller can change the delay without touching the serialized
    /// template. The parameters array is still the same array object.
    /// </summary>
    private ZalnoviaLocalisedNotificationDef GetNotificationDefCopy(ZalnoviaLocalisedNotificationDef notificationDef)
    {
        ZalnoviaLocalisedNotificationDef copiedNotDef = new ZalnoviaLocalisedNotificationDef();
        copiedNotDef.m_sNotificationName = notificationDef.m_sNotificationName;
        copiedNotDef.m_sTitle = notificationDef.m_sTitle;
        copiedNotDef.m_sBody = notificationDef.m_sBody;
        copiedNotDef.m_nFireSecondsFromNow = notificationDef.m_nFireSecondsFromNow;
        copiedNotDef.m_nBadgeNumber = notificationDef.m_nBadgeNumber;
        copiedNotDef.m_parameters = notificationDef.m_parameters;

        return copiedNotDef;
    }
}
