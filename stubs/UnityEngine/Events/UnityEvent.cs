// Stand-in for Unity's engine (UnityEngine.Events: UnityEvent, UnityEvent<T>, UnityAction,
// UnityAction<T>): an event whose listeners, added at run time, Invoke calls in the order they
// were added. The runtime listeners are not serialized, so Instantiate does not copy them; there
// are no persistent (inspector) listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] readonly List<Delegate> m_listeners = new List<Delegate>();

        internal void Add(Delegate call)
        {
            m_listeners.Add(call);
        }

        internal void Remove(Delegate call)
        {
            m_listeners.RemoveAll(d => d.Equals(call));
        }

        internal Delegate[] Listeners()
        {
            return m_listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        public int GetPersistentEventCount()
        {
            return 0;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            Remove(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in Listeners())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Listeners())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}
