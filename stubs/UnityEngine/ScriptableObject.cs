// Stand-in for Unity's engine (UnityEngine.ScriptableObject): a data asset; CreateInstance calls
// its Awake and OnEnable as Unity does.
using System;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineHost.InitSerializedDefaults(instance, 0);
            EngineHost.Send(instance, "Awake");
            EngineHost.Send(instance, "OnEnable");
            return instance;
        }
    }
}
