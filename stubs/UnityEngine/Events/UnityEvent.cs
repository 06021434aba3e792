// Stand-in for Unity's engine (UnityEngine.Events: UnityEvent, UnityEvent<T>, UnityAction,
// UnityAction<T>): an event whose listeners, added at run time, Invoke calls in the order they
// were added. The runtime listeners are not serialized, so Instantiate does not copy them. The
// persistent (inspector) listeners a prefab's event holds, a method by name on an object, are
// serialized: a host wires them (StandInAddPersistentListener), and Instantiate points them at the
// copy's objects. Invoke calls them before the runtime ones.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [Serializable]
        class PersistentCall
        {
            public Object m_Target;
            public string m_MethodName;
        }

        [NonSerialized] readonly List<Delegate> m_listeners = new List<Delegate>();
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistent(Delegate call)
        {
            m_PersistentCalls.Add(new PersistentCall { m_Target = (Object)call.Target, m_MethodName = call.Method.Name });
        }

        /// <summary>
        /// Calls each persistent listener's method of the given parameters on its target.
        /// </summary>
        internal void InvokePersistent(Type[] parameters, object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                call.m_Target.GetType().GetMethod(call.m_MethodName, parameters).Invoke(call.m_Target, args);
            }
        }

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
            return m_PersistentCalls.Count;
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

        /// <summary>
        /// Wires a method of an object to the event as a prefab's inspector does.
        /// </summary>
        public void StandInAddPersistentListener(UnityAction<T0> call)
        {
            AddPersistent(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new[] { typeof(T0) }, new object[] { arg0 });
            foreach (Delegate call in Listeners())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}
