/*
 * Tracks badge notifications as a guid-to-group map. The map is built lazily from the save data on
 * first use and is written back as a new list, then saved, after every add or clear.
 */
using System.Collections.Generic;

/// <summary>
/// Handles UI notification badges.
/// </summary>
public class UINotificationManager : ZalnoviaSingleton<UINotificationManager>
{
	private Dictionary<string, UINotificationGroup> m_notificationLookup;

	private bool isInit;

	/// <summary>
	/// Creates an empty collection in the save when there is none, so the getter never returns
	/// null.
	/// </summary>
	private UINotificationCollection CurrentUINotificationCollection
	{
		get
		{
			if (ZalnoviaSaveManager<Save>.Current.m_uiNotificationCollection == null)
			{
				ZalnoviaSaveManager<Save>.Current.m_uiNotificationCollection = new UINotificationCollection();
			}
			return ZalnoviaSaveManager<Save>.Current.m_uiNotificationCollection;
		}
		set
		{
			ZalnoviaSaveManager<Save>.Current.m_uiNotificationCollection = value;
		}
	}

	public void AddNewNotification(UINotificationGroup notificationGroup, string guid)
	{
		LoadState();
		// Adding an existing guid again overwrites its group instead of adding a duplicate.
		m_notificationLookup[guid] = notificationGroup;
		SaveState();
	}

	/// <summary>
	/// Counts the entries in the group. For example, three guids with two of them in the group
	/// return 2.
	/// </summary>
	public int GetBadgeCountByGroup(UINotificationGroup notificationGroup)
	{
		LoadState();
		int badgeCount = 0;
		foreach (KeyValuePair<string, UINotificationGroup> item in m_notificationLookup)
		{
			if (item.Value == notificationGroup)
			{
				badgeCount++;
			}
		}
		return badgeCount;
	}

	public bool GuidHasNotification(string guid)
	{
		LoadState();
		return m_notificationLookup.ContainsKey(guid);
	}

	public void ClearNotification(string guid)
	{
		LoadState();
		if (m_notificationLookup.ContainsKey(guid))
		{
			m_notificationLookup.Remove(guid);
		}
		SaveState();
	}

	/// <summary>
	/// Only the first call reads the save. Later calls reuse the cached map, and duplicate guids in
	/// the list keep their last group.
	/// </summary>
	private void LoadState()
	{
		if (!isInit)
		{
			m_notificationLookup = new Dictionary<string, UINotificationGroup>();
			foreach (UINotificationEntry entry in CurrentUINotificationCollection.m_uiNotificationList)
			{
				m_notificationLookup[entry.Guid] = entry.NotificationGroup;
			}
			isInit = true;
		}
	}

	/// <summary>
	/// Rebuilds the whole list from the map, so cleared guids disappear from the save.
	/// </summary>
	private void SaveState()
	{
		UINotificationCollection collection = new UINotificationCollection();
		foreach (KeyValuePair<string, UINotificationGroup> item in m_notificationLookup)
		{
			collection.m_uiNotificationList.Add(new UINotificationEntry
			{
				Guid = item.Key,
				NotificationGroup = item.Value
			});
		}
		CurrentUINotificationCollection = collection;
		SaveManager.Save();
	}
}
