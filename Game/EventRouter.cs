using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Routes events, each identified by an enum value, to the handlers subscribed to that value.
/// A persistent event is also kept, so a handler that subscribes to it later still receives it
/// (Game routes the boot codes this way).
/// </summary>
public class EventRouter
{
    private class Handler
    {
        public Enum Code;
        public Delegate Original;
        public Action<Enum, object> Call;
    }

    public static EventRouter Global { get; } = new EventRouter();

    public EventRouter()
    {
        // The boot codes kept are those of the loaded scene's boot: a scene unloaded (Game.Restart)
        // takes them with it, and the next boot routes them again.
        UnityEngine.SceneManagement.SceneManager.sceneUnloaded += scene => m_persistentEvents.Clear();
    }

    private readonly List<Handler> m_handlers = new List<Handler>();
    private readonly Dictionary<Enum, object> m_persistentEvents = new Dictionary<Enum, object>();

    public RouterSubscription Subscribe(Action handler, params Enum[] codes)
    {
        return Subscribe(handler, (code, parameter) => handler(), codes);
    }

    public RouterSubscription Subscribe(Action<object> handler, params Enum[] codes)
    {
        return Subscribe(handler, (code, parameter) => handler(parameter), codes);
    }

    public RouterSubscription Subscribe(Action<Enum, object> handler, params Enum[] codes)
    {
        return Subscribe(handler, handler, codes);
    }

    private RouterSubscription Subscribe(Delegate original, Action<Enum, object> call, Enum[] codes)
    {
        var added = new List<Handler>();
        foreach (Enum code in codes)
        {
            var entry = new Handler { Code = code, Original = original, Call = call };
            m_handlers.Add(entry);
            added.Add(entry);
        }

        foreach (Handler entry in added)
        {
            if (m_persistentEvents.TryGetValue(entry.Code, out object parameter))
            {
                Deliver(entry, parameter);
            }
        }

        return new RouterSubscription(() => m_handlers.RemoveAll(added.Contains));
    }

    public void RouteEvent(Enum code)
    {
        Route(code, null);
    }

    public void RouteEvent(Enum code, object parameter)
    {
        Route(code, parameter);
    }

    /// <summary>
    /// Several arguments are handed on together, as one object array.
    /// </summary>
    public void RouteEvent(Enum code, object first, object second, params object[] more)
    {
        Route(code, Pack(first, second, more));
    }

    /// <summary>
    /// Routes the event named by a string, as inspector-wired calls and animation events name it:
    /// "Member" or "EnumType.Member". It reaches the handlers of every code of that name.
    /// </summary>
    public void RouteEvent(string eventName)
    {
        foreach (Handler entry in m_handlers.ToArray())
        {
            string name = entry.Code.ToString();
            if ((name == eventName || entry.Code.GetType().Name + "." + name == eventName) && m_handlers.Contains(entry))
            {
                Deliver(entry, null);
            }
        }
    }

    private static object[] Pack(object first, object second, object[] more)
    {
        var parameters = new List<object> { first, second };
        parameters.AddRange(more ?? new object[] { null });
        return parameters.ToArray();
    }

    private void Route(Enum code, object parameter)
    {
        foreach (Handler entry in m_handlers.ToArray())
        {
            if (entry.Code.Equals(code) && m_handlers.Contains(entry))
            {
                Deliver(entry, parameter);
            }
        }
    }

    /// <summary>
    /// Routes the event now and keeps it, so handlers subscribing later receive it as they subscribe.
    /// </summary>
    public void RoutePersistentEvent(Enum code, object parameter = null)
    {
        m_persistentEvents[code] = parameter;
        Route(code, parameter);
    }

    public void RemoveHandlerForAll(Action handler)
    {
        m_handlers.RemoveAll(entry => Equals(entry.Original, handler));
    }

    public void RemoveHandlerForAll(Action<object> handler)
    {
        m_handlers.RemoveAll(entry => Equals(entry.Original, handler));
    }

    public void RemoveHandlerForAll(Action<Enum, object> handler)
    {
        m_handlers.RemoveAll(entry => Equals(entry.Original, handler));
    }

    private static void Deliver(Handler entry, object parameter)
    {
        try
        {
            entry.Call(entry.Code, parameter);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
