/*
 * Keeps local notifications in memory. Both AddLocalNotification overloads end by logging and then
 * appending to one static list. Scheduled exposes that list read-only, and
 * RemoveAllLocalNotifications empties it. Because the list is static, every instance of the
 * singleton shares it, and nothing in this class removes an entry when its fire time passes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Local notifications. The device's notification service is not here: a notification is kept in
/// the list of scheduled ones (Scheduled) until removed.
/// </summary>
public class ZalnoviaNotifications : ZalnoviaSingleton<ZalnoviaNotifications>
{
    /// <summary>
    /// One key and value pair of a notification's parameters; the string overload builds one of
    /// these per dictionary entry.
    /// </summary>
    [Serializable]
    public class ZalnoviaHashEntryDef
    {
        public string m_sKey;
        public string m_sValue;
    }

    public class ZalnoviaNotificationDef
    {
        public string m_sNotificationName;
        public string m_sTitle;
        public string m_sBody;
        public int m_nFireSecondsFromNow;
        public int m_nBadgeNumber;
        public ZalnoviaHashEntryDef[] m_parameters;
    }

    private static readonly List<ZalnoviaNotificationDef> s_scheduled = new List<ZalnoviaNotificationDef>();

    public static IList<ZalnoviaNotificationDef> Scheduled
    {
        // AsReadOnly wraps the live list rather than copying it, so a caller holding the result
        // sees later additions and clears but cannot change the list through it.
        get { return s_scheduled.AsReadOnly(); }
    }

    public static void AddLocalNotification(ZalnoviaNotificationDef notification)
    {
        // A null notification throws NullReferenceException here, before anything is added to the
        // list.
        ZalnoviaCore.Log("[ZalnoviaNotifications] - Scheduled " + notification.m_sNotificationName + " in " + notification.m_nFireSecondsFromNow + "s");
        // Duplicates are kept: scheduling the same name twice leaves two entries.
        s_scheduled.Add(notification);
    }

    public static void AddLocalNotification(string name, string title, string body, long fireSecondsFromNow, Dictionary<string, string> parameters)
    {
        var entries = new List<ZalnoviaHashEntryDef>();
        // A null parameters dictionary throws here; an empty one gives an empty m_parameters
        // array.
        foreach (KeyValuePair<string, string> pair in parameters)
        {
            entries.Add(new ZalnoviaHashEntryDef { m_sKey = pair.Key, m_sValue = pair.Value });
        }
        // The long delay is cast to int without a check, so a value above int.MaxValue wraps:
        // 2147483648 becomes -2147483648. m_nBadgeNumber is never set by this overload and stays
        // 0.
        AddLocalNotification(new ZalnoviaNotificationDef
        {
            m_sNotificationName = name,
            m_sTitle = title,
            m_sBody = body,
            m_nFireSecondsFromNow = (int)fireSecondsFromNow,
            m_parameters = entries.ToArray()
        });
    }

    public static void RemoveAllLocalNotifications()
    {
        s_scheduled.Clear();
    }

    /// <summary>
    /// Handles the notifications the app was opened from; none arrive without a device.
    /// </summary>
    public static void ProcessReceivedNotifications()
    {
    }
}
