/*
 * On Start, subscribes the subclass's UpdateInfo to the rival-info-updated event and refreshes at
 * once if a rival profile already exists; the subscription is disposed on destroy.
 */
using UnityEngine;

public abstract class RaceRivalBase : MonoBehaviour
{
	private RouterSubscription m_eventSubscriber;

	private void Start()
	{
		m_eventSubscriber = EventRouter.Global.Subscribe(UpdateInfo, MultiplayerEventCode.RivalInfoUpdated);
		if (ZalnoviaSingleton<Game>.Exists && Game.Get.RivalProfile != null)
		{
			UpdateInfo();
		}
	}

	private void OnDestroy()
	{
		m_eventSubscriber?.Dispose();
		m_eventSubscriber = null;
	}

	protected abstract void UpdateInfo();
}
