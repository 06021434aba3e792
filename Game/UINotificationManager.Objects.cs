/*
 * Serializable save-data shapes that store UI notifications as a list of guid and group pairs.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UINotificationCollection
{
	public List<UINotificationEntry> m_uiNotificationList = new List<UINotificationEntry>();
}

[Serializable]
public class UINotificationEntry
{
	public UINotificationGroup NotificationGroup;

	public string Guid;
}
