/*
 * Subscribes a handler to a single event code by wrapping the code in a one-element array.
 */
using System;

public static class RouterSubscriptionEventRouterExtensions
{
    public static RouterSubscription Subscribe(this EventRouter router, Action<Enum, object> handler, Enum code)
    {
        return router.Subscribe(handler, new[] { code });
    }
}
