using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the behaviours that listen to routed events: Awake calls Subscribe, where the
/// subclass names its events with SubscribeTo, and OnDestroy unsubscribes them all.
/// </summary>
public abstract class EventSubscriber : MonoBehaviour
{
    private readonly List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();

    protected virtual void Awake()
    {
        Subscribe();
    }

    protected virtual void OnDestroy()
    {
        foreach (RouterSubscription subscription in m_subscriptions)
        {
            subscription.Dispose();
        }
        m_subscriptions.Clear();
    }

    /// <summary>
    /// Names the events to listen to; a subclass overrides it and may call the base.
    /// </summary>
    protected virtual void Subscribe()
    {
    }

    protected void SubscribeTo(Enum code, Action handler)
    {
        m_subscriptions.Add(EventRouter.Global.Subscribe(handler, code));
    }

    protected void SubscribeTo(Enum code, Action<Enum, object> handler)
    {
        m_subscriptions.Add(EventRouter.Global.Subscribe(handler, code));
    }
}
