// Stand-in for Unity's engine (UnityEngine.PlayerPrefs): small values kept by key, written to
// PlayerPrefs.json in Application.persistentDataPath on every change and read from it when first
// needed (again if the folder changes).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        public const string FileName = "PlayerPrefs.json";

        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store s_store;
        static string s_loadedFrom;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        static Store Values
        {
            get
            {
                string path = FilePath;
                if (s_store == null || s_loadedFrom != path)
                {
                    s_store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
                    s_loadedFrom = path;
                }
                return s_store;
            }
        }

        static void Set<T>(Dictionary<string, T> values, string key, T value)
        {
            Remove(key);
            values[key] = value;
            // Every change rewrites the whole file at once. Unity keeps changes in memory until
            // Save is called or the application quits.
            Save();
        }

        static T Get<T>(Dictionary<string, T> values, string key, T defaultValue)
        {
            return values.TryGetValue(key, out T value) ? value : defaultValue;
        }

        static bool Remove(string key)
        {
            Store store = Values;
            return store.ints.Remove(key) | store.floats.Remove(key) | store.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            Set(Values.ints, key, value);
        }

        public static void SetFloat(string key, float value)
        {
            Set(Values.floats, key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(Values.strings, key, value ?? "");
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Get(Values.ints, key, defaultValue);
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Get(Values.floats, key, defaultValue);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Get(Values.strings, key, defaultValue);
        }

        public static bool HasKey(string key)
        {
            Store store = Values;
            return store.ints.ContainsKey(key) || store.floats.ContainsKey(key) || store.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Remove(key))
            {
                Save();
            }
        }

        public static void DeleteAll()
        {
            s_store = new Store();
            s_loadedFrom = FilePath;
            Save();
        }

        public static void Save()
        {
            Store store = Values;
            File.WriteAllText(s_loadedFrom, JsonConvert.SerializeObject(store, Formatting.Indented));
        }
    }
}
