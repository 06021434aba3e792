// Stand-in for Unity's engine: the player loop. A host program or a test builds its objects,
// then calls RunFrame once per frame; each call runs Start, FixedUpdate, Update, coroutines,
// Invoke calls, LateUpdate, OnGUI, end-of-frame coroutines and pending destroys, in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<InvokeCall> s_invokes = new List<InvokeCall>();
        static readonly List<KeyValuePair<Object, float>> s_pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        class InvokeCall
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        /// <summary>
        /// Runs one frame of the given length in seconds (unscaled).
        /// </summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            CompletePendingLoads();
            SceneManagement.SceneManager.CompletePendingBuilds();
            CallStart();
            Time.s_inFixedStep = true;
            try
            {
                while (Time.NextFixedStep())
                {
                    // No physics step runs here, so no collision or trigger messages are sent
                    // between FixedUpdate and the WaitForFixedUpdate coroutines, as Unity's fixed
                    // step would send them.
                    ForEachRunning(b => Send(b, "FixedUpdate"));
                    ResumeCoroutines(c => c.m_waitingFor is WaitForFixedUpdate);
                }
            }
            finally
            {
                Time.s_inFixedStep = false;
            }
            CallStart();
            ForEachRunning(b => Send(b, "Update"));
            ResumeCoroutines(IsDueInUpdate);
            RunInvokes();
            UpdateAnimators();
            ForEachRunning(b => Send(b, "LateUpdate"));
            // OnGUI is sent once per frame here; Unity sends it once per GUI event, which means at
            // least a layout pass and a repaint pass each frame.
            ForEachRunning(b => Send(b, "OnGUI"));
            ResumeCoroutines(c => c.m_waitingFor is WaitForEndOfFrame);
            // Due destroys run last, after OnGUI and the end-of-frame coroutines, so both can
            // still see an object destroyed earlier in this frame; Unity completes such a destroy
            // before rendering, ahead of both.
            RunPendingDestroys();
        }

        /// <summary>
        /// Completes the loads started in an earlier frame (Resources.LoadAsync); in Resources.cs.
        /// </summary>
        static partial void CompletePendingLoads();

        /// <summary>
        /// Plays the animators' clips on by a frame; in Animation.cs.
        /// </summary>
        static partial void UpdateAnimators();

        /// <summary>
        /// Destroys every object and clears the clocks, as if the player had been restarted.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (go.transform.m_parent == null)
                {
                    DestroyNow(go);
                }
            }
            s_gameObjects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_pendingDestroys.Clear();
            Time.Reset();
        }

        /// <summary>
        /// Calls OnApplicationPause(paused) on every running behaviour, as the player does when the
        /// app goes to the background or comes back.
        /// </summary>
        public static void SendApplicationPause(bool paused)
        {
            ForEachRunning(b => Send(b, "OnApplicationPause", paused));
        }

        public static void SendApplicationFocus(bool focused)
        {
            ForEachRunning(b => Send(b, "OnApplicationFocus", focused));
        }

        public static void SendApplicationQuit()
        {
            // Only OnApplicationQuit is sent here; Unity goes on to call OnDisable and OnDestroy
            // as it quits, and here those come only through Destroy or Reset.
            ForEachRunning(b => Send(b, "OnApplicationQuit"));
        }

        internal static List<GameObject> LiveGameObjects()
        {
            return s_gameObjects.FindAll(go => !go.m_destroyed);
        }

        internal static void Register(GameObject go)
        {
            s_gameObjects.Add(go);
        }

        static void ForEachRunning(Action<MonoBehaviour> action)
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (b.m_started && b.isActiveAndEnabled)
                {
                    action(b);
                }
            }
        }

        static void CallStart()
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (!b.m_started && b.isActiveAndEnabled)
                {
                    b.m_started = true;
                    if (Send(b, "Start") is IEnumerator routine)
                    {
                        StartCoroutine(b, routine, null);
                    }
                }
            }
        }

        #region Messages

        static MethodInfo FindMethod(Type type, string name)
        {
            var key = (type, name);
            if (!s_methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                        .OrderBy(m => m.GetParameters().Length)
                        .FirstOrDefault();
                }
                s_methods[key] = method;
            }
            return method;
        }

        /// <summary>
        /// Calls the method of that name, public or not, as Unity sends a message; an exception is
        /// logged and does not stop the frame.
        /// </summary>
        internal static object Send(Object target, string name, params object[] args)
        {
            MethodInfo method = FindMethod(target.GetType(), name);
            if (method == null)
            {
                return null;
            }
            object[] parameters = method.GetParameters().Length == 0 ? null : args.Length > 0 ? args : new object[] { null };
            try
            {
                return method.Invoke(target, parameters);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        #endregion

        #region Components and activation

        internal static Component CreateComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            InitSerializedDefaults(component, 0);
            return component;
        }

        /// <summary>
        /// As Unity's serializer leaves a new object: its serialized strings empty rather than
        /// null, its arrays and lists empty, its serializable objects created.
        /// </summary>
        internal static void InitSerializedDefaults(object target, int depth)
        {
            for (Type type = target.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field) || field.GetValue(target) != null)
                    {
                        continue;
                    }
                    Type fieldType = field.FieldType;
                    if (fieldType == typeof(string))
                    {
                        field.SetValue(target, string.Empty);
                    }
                    else if (fieldType.IsArray)
                    {
                        field.SetValue(target, Array.CreateInstance(fieldType.GetElementType(), 0));
                    }
                    else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        field.SetValue(target, Activator.CreateInstance(fieldType));
                    }
                    else if (depth < 7 && fieldType.IsClass && !typeof(Object).IsAssignableFrom(fieldType) && fieldType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        object value = Activator.CreateInstance(fieldType, true);
                        InitSerializedDefaults(value, depth + 1);
                        field.SetValue(target, value);
                    }
                }
            }
        }

        /// <summary>
        /// A component added to an active object is awoken and enabled at once.
        /// </summary>
        internal static void OnComponentAdded(Component component)
        {
            if (component is MonoBehaviour b)
            {
                s_behaviours.Add(b);
                if (component.gameObject.activeInHierarchy)
                {
                    Awaken(b);
                }
            }
        }

        static void Awaken(MonoBehaviour b)
        {
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.m_destroyed && !b.m_enabledCalled && b.gameObject.activeInHierarchy)
            {
                b.m_enabledCalled = true;
                Send(b, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour b)
        {
            if (b.m_enabledCalled)
            {
                b.m_enabledCalled = false;
                Send(b, "OnDisable");
            }
        }

        internal static void OnEnabledChanged(Behaviour behaviour)
        {
            if (behaviour is MonoBehaviour b && b.m_awoken && b.gameObject.activeInHierarchy)
            {
                if (b.enabled)
                {
                    Awaken(b);
                }
                else
                {
                    Disable(b);
                }
            }
        }

        /// <summary>
        /// After SetActive or SetParent: wakes or disables the components of the subtree whose
        /// active-in-hierarchy state changed.
        /// </summary>
        internal static void OnHierarchyActivityChanged(GameObject root, bool wasActive)
        {
            bool isActive = root.activeInHierarchy;
            if (isActive == wasActive)
            {
                return;
            }
            foreach (GameObject go in Subtree(root))
            {
                if (go.m_destroyed || (go != root && !go.activeSelf))
                {
                    continue;
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    if (c is MonoBehaviour b && !b.m_destroyed)
                    {
                        if (isActive)
                        {
                            if (go.activeInHierarchy)
                            {
                                Awaken(b);
                            }
                        }
                        else
                        {
                            Disable(b);
                            StopCoroutines(b, co => true);
                        }
                    }
                }
            }
        }

        static IEnumerable<GameObject> Subtree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.m_children.ToArray())
            {
                foreach (GameObject go in Subtree(child.gameObject))
                {
                    yield return go;
                }
            }
        }

        #endregion

        #region Destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if ((object)obj != null)
            {
                s_pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
            }
        }

        static void RunPendingDestroys()
        {
            var due = s_pendingDestroys.Where(p => p.Value <= Time.time).ToList();
            s_pendingDestroys.RemoveAll(p => p.Value <= Time.time);
            foreach (var pair in due)
            {
                DestroyNow(pair.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    DestroyComponent(c);
                }
                go.m_destroyed = true;
                Transform parent = go.transform.m_parent;
                if (parent != null)
                {
                    parent.m_children.Remove(go.transform);
                }
                go.transform.m_destroyed = true;
                s_gameObjects.Remove(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
            }
            else if (obj is Component component)
            {
                DestroyComponent(component);
                component.gameObject.m_components.Remove(component);
            }
            else
            {
                Send(obj, "OnDisable");
                Send(obj, "OnDestroy");
                obj.m_destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed || c is Transform)
            {
                return;
            }
            if (c is MonoBehaviour b)
            {
                Disable(b);
                StopCoroutines(b, co => true);
                CancelInvoke(b, null);
                if (b.m_awoken)
                {
                    Send(b, "OnDestroy");
                }
                s_behaviours.Remove(b);
            }
            c.m_destroyed = true;
        }

        #endregion

        #region Coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { m_owner = owner, m_root = routine, m_methodName = methodName };
            coroutine.m_stack.Push(routine);
            s_coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_owner == (object)owner && which(c))
                {
                    c.m_done = true;
                    s_coroutines.Remove(c);
                }
            }
        }

        static bool IsDueInUpdate(Coroutine c)
        {
            object wait = c.m_waitingFor;
            if (wait is WaitForFixedUpdate || wait is WaitForEndOfFrame)
            {
                return false;
            }
            if (wait is WaitForSeconds)
            {
                return Time.time >= c.m_resumeTime;
            }
            if (wait is Coroutine other)
            {
                return other.m_done;
            }
            if (wait is AsyncOperation operation)
            {
                return operation.isDone;
            }
            if (wait is CustomYieldInstruction custom)
            {
                return !custom.keepWaiting;
            }
            return true;
        }

        static void ResumeCoroutines(Func<Coroutine, bool> due)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (!c.m_done && due(c))
                {
                    Step(c);
                }
            }
        }

        /// <summary>
        /// Runs the coroutine until its next wait, entering nested enumerators as Unity does.
        /// </summary>
        static void Step(Coroutine c)
        {
            while (!c.m_done)
            {
                if (c.m_owner.m_destroyed)
                {
                    Finish(c);
                    return;
                }
                IEnumerator top = c.m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.m_done)
                {
                    return;
                }
                if (!more)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    c.m_stack.Push(nested);
                    continue;
                }
                c.m_waitingFor = current;
                if (current is WaitForSeconds seconds)
                {
                    c.m_resumeTime = Time.time + seconds.m_seconds;
                }
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.m_done = true;
            s_coroutines.Remove(c);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_invokes.Add(new InvokeCall { Owner = owner, Method = method, Time = Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_invokes.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_invokes.Exists(i => i.Owner == (object)owner && i.Method == method);
        }

        static void RunInvokes()
        {
            foreach (InvokeCall call in s_invokes.ToArray())
            {
                if (call.Time > Time.time || !s_invokes.Contains(call))
                {
                    continue;
                }
                if (call.Repeat > 0f)
                {
                    call.Time += call.Repeat;
                }
                else
                {
                    s_invokes.Remove(call);
                }
                // A call whose owner is disabled or inactive is skipped, though a repeating call
                // keeps its schedule; Unity still runs an Invoke on a behaviour that is only
                // disabled.
                if (call.Owner.isActiveAndEnabled)
                {
                    Send(call.Owner, call.Method);
                }
            }
        }

        #endregion

        #region Instantiate

        /// <summary>
        /// Instantiate: copies a GameObject with its children and components (or the object of a
        /// component, answering the copied component), or a ScriptableObject or other asset.
        /// Serialized fields are copied as Unity does; references to objects inside the copied
        /// hierarchy point at their copies.
        /// </summary>
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is GameObject || original is Component)
            {
                GameObject source = original is Component sc ? sc.gameObject : (GameObject)original;
                var map = new Dictionary<Object, Object>();
                GameObject copy = CopyHierarchy(source, map);
                foreach (var pair in map)
                {
                    if (pair.Key is Component from)
                    {
                        CopyFields(from, pair.Value, map, 0);
                    }
                }
                copy.name = source.name + "(Clone)";
                Transform t = copy.transform;
                if (parent != null)
                {
                    t.m_parent = parent;
                    parent.m_children.Add(t);
                    if (worldPositionStays)
                    {
                        t.position = source.transform.position;
                        t.rotation = source.transform.rotation;
                    }
                }
                if (position.HasValue)
                {
                    t.position = position.Value;
                }
                if (rotation.HasValue)
                {
                    t.rotation = rotation.Value;
                }
                if (copy.activeInHierarchy)
                {
                    foreach (GameObject go in Subtree(copy).ToList())
                    {
                        if (go.activeInHierarchy)
                        {
                            foreach (Component c in go.m_components.ToArray())
                            {
                                if (c is MonoBehaviour b && !b.m_destroyed)
                                {
                                    Awaken(b);
                                }
                            }
                        }
                    }
                }
                return original is Component ? map[original] : copy;
            }
            if (original is ScriptableObject)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                Send(copy, "Awake");
                Send(copy, "OnEnable");
                return copy;
            }
            Object clone = original.CloneObject();
            clone.name = original.name + "(Clone)";
            return clone;
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var transform = (Transform)Activator.CreateInstance(source.transform.GetType(), true);
            var copy = new GameObject(source.name, transform);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.SetActiveSilently(source.activeSelf);
            map[source] = copy;
            map[source.transform] = transform;
            foreach (Component c in source.m_components)
            {
                if (c.m_destroyed || c is Transform)
                {
                    continue;
                }
                Component component = CreateComponent(c.GetType());
                copy.Attach(component);
                if (c is Behaviour behaviour)
                {
                    ((Behaviour)component).SetEnabledSilently(behaviour.enabled);
                }
                if (component is MonoBehaviour b)
                {
                    s_behaviours.Add(b);
                }
                map[c] = component;
            }
            foreach (Transform child in source.transform.m_children)
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.m_parent = transform;
                transform.m_children.Add(childCopy.transform);
            }
            return copy;
        }

        static bool IsStandIn(Type type)
        {
            string ns = type.Namespace ?? "";
            return ns == "UnityEngine" || ns.StartsWith("UnityEngine.") || ns == "TMPro" || ns == "Cinemachine";
        }

        /// <summary>
        /// Whether Unity would serialize the field: public or [SerializeField], not static,
        /// readonly or [NonSerialized], of a type Unity can store. The stand-in's own components
        /// keep their state in private fields, which count as serialized.
        /// </summary>
        static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsNotSerialized || field.IsLiteral)
            {
                return false;
            }
            if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null && !IsStandIn(field.DeclaringType))
            {
                return false;
            }
            return IsSerializableType(field.FieldType);
        }

        static bool IsSerializableType(Type type)
        {
            // Arrays of arrays, lists of lists and multidimensional arrays all pass this check,
            // whereas Unity serializes none of them.
            if (type.IsArray)
            {
                return IsSerializableType(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(type.GetGenericArguments()[0]);
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract || type.IsGenericTypeDefinition)
            {
                return false;
            }
            return type.IsSerializable || IsStandIn(type);
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            for (Type type = from.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(field))
                    {
                        field.SetValue(to, CopyValue(field.GetValue(from), map, depth));
                    }
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            if (value is Object unityObject)
            {
                return map.TryGetValue(unityObject, out Object mapped) ? mapped : value;
            }
            if (depth > 10)
            {
                return null;
            }
            Type type = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map, depth + 1));
                }
                return copy;
            }
            if (!IsSerializableType(type))
            {
                return value;
            }
            object instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : FormatterServices.GetUninitializedObject(type);
            CopyFields(value, instance, map, depth + 1);
            return instance;
        }

        #endregion
    }
}
