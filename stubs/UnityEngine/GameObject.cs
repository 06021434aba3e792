// Stand-in for Unity's engine (UnityEngine.GameObject): a named node with a Transform and
// components, active or not; activation calls Awake/OnEnable/OnDisable as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_components = new List<Component>();
        [NonSerialized] bool m_activeSelf = true;

        public string tag = "Untagged";
        /// <summary>
        /// Any int is kept here, while Unity's layer setter accepts only 0 to 31.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_components.Add(new Transform { m_gameObject = this });
            EngineHost.Register(this);
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        /// <summary>
        /// Builds the object without registering components' Awake; used by Instantiate.
        /// </summary>
        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            transform.m_gameObject = this;
            m_components.Add(transform);
            EngineHost.Register(this);
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return (Transform)m_components[0]; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf)
                {
                    return false;
                }
                Transform parent = transform.m_parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            EngineHost.OnHierarchyActivityChanged(this, wasActive);
        }

        /// <summary>
        /// Sets the flag without calling anything; for objects being built.
        /// </summary>
        internal void SetActiveSilently(bool value)
        {
            m_activeSelf = value;
        }

        public bool CompareTag(string value)
        {
            return tag == value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component component = EngineHost.CreateComponent(componentType);
            Attach(component);
            EngineHost.OnComponentAdded(component);
            return component;
        }

        /// <summary>
        /// Puts the component on this object; a Transform (or RectTransform) replaces the current
        /// one, keeping its place in the hierarchy.
        /// </summary>
        internal void Attach(Component component)
        {
            component.m_gameObject = this;
            if (component is Transform newTransform)
            {
                Transform old = transform;
                newTransform.TakePlaceOf(old);
                m_components[0] = newTransform;
                old.m_destroyed = true;
            }
            else
            {
                m_components.Add(component);
            }
        }

        public T GetComponent<T>()
        {
            object found = GetComponent(typeof(T));
            return found == null ? default(T) : (T)found;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            CollectInChildren(this, includeInactive, found);
            return found.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                CollectInChildren(child.gameObject, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.m_parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.m_parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    found.AddRange(t.gameObject.GetComponents<T>());
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// An active object by name, or by a path of names separated by '/'.
        /// </summary>
        public static GameObject Find(string name)
        {
            // The leading '/' is trimmed off, and the first name in the path is never checked for
            // having no parent. So "/A/B" also finds a B under an A that is not a root object,
            // which Unity does not do.
            string[] path = name.TrimStart('/').Split('/');
            foreach (GameObject go in EngineHost.LiveGameObjects())
            {
                if (go.activeInHierarchy && go.name == path[path.Length - 1] && MatchesPath(go.transform, path))
                {
                    return go;
                }
            }
            return null;
        }

        static bool MatchesPath(Transform t, string[] path)
        {
            for (int i = path.Length - 1; i >= 0; i--)
            {
                if (t == null || t.name != path[i])
                {
                    return false;
                }
                t = t.m_parent;
            }
            return true;
        }

        public void SendMessage(string methodName)
        {
            foreach (Component c in m_components.ToArray())
            {
                if (c is MonoBehaviour b && !b.m_destroyed)
                {
                    EngineHost.Send(b, methodName);
                }
            }
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in m_components.ToArray())
            {
                if (c is MonoBehaviour b && !b.m_destroyed)
                {
                    EngineHost.Send(b, methodName, value);
                }
            }
        }
    }
}
